/*
 * Grid snapping choices, Fill or Center; Fill is the default value.
 */
namespace PelteMex.Atom
{
	public enum AtomGridSnapType
	{
		Fill,
		Center
	}

}
