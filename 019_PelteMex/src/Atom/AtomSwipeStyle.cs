/*
 * Swipe behaviour with explicit values: None (0, the default), Free or Page.
 */
namespace PelteMex.Atom
{
	public enum AtomSwipeStyle
	{
		None		= 0,
		Free		= 1,
		Page		= 2

	}

}
