using System.Drawing;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Input;

/// <summary>
/// Keeps the position and held buttons of the latest mouse event; each update replaces both.
/// </summary>
public class MouseStateTracker : IMouseStateTracker
{
    public void Update(MouseEvent mouseEvent)
    {
        Position = new Point(mouseEvent.X, mouseEvent.Y);
        MouseButtons = MouseEventConverter.FromButtons(mouseEvent.Buttons);
    }

    public Point Position { get; private set; }

    public MouseButtons MouseButtons { get; private set; }
}
