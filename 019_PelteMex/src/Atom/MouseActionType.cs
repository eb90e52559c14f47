/*
 * Mouse and selection action kinds, starting at Down = 0.
 */
namespace PelteMex.Atom
{
	public enum MouseActionType
	{
		Down = 0,
		Move,
		Up,
		DoubleClick,
		Wheel,
		SelectDown,
		SelectUp,
		SelectCancel,
	}
}
