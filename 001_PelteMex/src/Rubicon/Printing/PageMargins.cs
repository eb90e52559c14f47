/*
 * Immutable margins for the four page sides, with summed totals; Default is 50 per side.
 */
namespace PelteMex.Rubicon.Printing;

public struct PageMargins
{
    public const int Default = 50;

    public PageMargins(int top, int left, int bottom, int right)
    {
        Top = top;
        Left = left;
        Bottom = bottom;
        Right = right;
    }

    public int Top { get; }
    public int Left { get; }
    public int Bottom { get; }
    public int Right { get; }
    /// <summary>
    /// For example, the default 50 on each side gives 100 here and in VerticalTotal.
    /// </summary>
    public int HorizontalTotal => Left + Right;
    public int VerticalTotal => Top + Bottom;
    public static PageMargins Empty = new PageMargins(0, 0, 0, 0);
}
