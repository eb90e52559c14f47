/*
 * Redraw modes: normal, reset, or a forced full redraw.
 */
namespace PelteMex.Rubicon.Drawing
{
    public enum RedrawType
    {
        Normal,
        Reset,
        ForceFullRedraw
    }
}
