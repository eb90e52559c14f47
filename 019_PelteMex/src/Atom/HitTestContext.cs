/*
 * Input event behind a hit test; Unspecified is the default.
 */
namespace PelteMex.Atom;

public enum HitTestContext
{
	Unspecified,
	MouseDown,
	MouseMove,
	MouseUp,
	MouseDoubleClick,
	SelectDown,
	SelectUp
}
