/*
 * Commands for an in-place edit session: Start, Cancel or Finish.
 */
namespace PelteMex.Atom;

public enum EditInPlaceCmd
{
	Start,
	Cancel,
	Finish
}
