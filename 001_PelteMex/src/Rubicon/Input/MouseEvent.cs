namespace PelteMex.Rubicon.Input;

/// <summary>
/// A host mouse event in page terms: Button is the button that changed (0 left, 1 middle,
/// 2 right, 3 back, 4 forward) and Buttons the bit set of buttons held (1 left, 2 right, 4 middle,
/// 8 back, 16 forward); X and Y are in window client coordinates.
/// </summary>
public class MouseEvent : KeyStateEvent
{
    public int Button { get; set; }

    public int Buttons { get; set; }

    public int X { get; set; }

    public int Y { get; set; }
}
