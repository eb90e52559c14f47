using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Input;

/// <summary>
/// Converts host mouse events to the engine's mouse event args.
/// </summary>
public static class MouseEventConverter
{
    /// <summary>
    /// With useButton the args carry the button that changed (down, up, double click); without it
    /// they carry the buttons held, as a move reports no changed button.
    /// </summary>
    public static MouseEventArgs ToEventArgs(MouseEvent e, bool useButton = true)
    {
        var buttons = useButton ? FromButton(e.Button) : FromButtons(e.Buttons);
        return new MouseEventArgs(buttons, useButton ? 1 : 0, e.X, e.Y, 0);
    }

    public static MouseButtons FromButton(int button) => button switch
    {
        0 => MouseButtons.Left,
        1 => MouseButtons.Middle,
        2 => MouseButtons.Right,
        3 => MouseButtons.XButton1,
        4 => MouseButtons.XButton2,
        _ => MouseButtons.None
    };

    public static MouseButtons FromButtons(int buttons)
    {
        var result = MouseButtons.None;
        if ((buttons & 1) != 0) result |= MouseButtons.Left;
        if ((buttons & 2) != 0) result |= MouseButtons.Right;
        if ((buttons & 4) != 0) result |= MouseButtons.Middle;
        if ((buttons & 8) != 0) result |= MouseButtons.XButton1;
        if ((buttons & 16) != 0) result |= MouseButtons.XButton2;
        return result;
    }
}
