/*
 * Image wrap modes: actual size, stretch or tile; Actual is the default.
 */
namespace PelteMex.Atom;

public enum AtomImageWrap
{
	Actual,
	Stretch,
	Tile
}
