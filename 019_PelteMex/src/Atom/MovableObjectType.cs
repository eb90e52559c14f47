/*
 * Movable object actions: None, Move or Copy.
 */
namespace PelteMex.Atom
{
	public enum MovableObjectType
	{
		None,
		Move,
		Copy
	}
}
