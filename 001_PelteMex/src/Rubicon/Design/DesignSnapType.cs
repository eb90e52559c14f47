/*
 * Snap choices for design: the top-right corner, bottom-left, or nearest.
 */
namespace PelteMex.Rubicon.Design;

public enum DesignSnapType
{
	TopRight,
	BottomLeft,
	Nearest
}
