/*
 * Event object kinds; MAX_OBJECT_TYPE is ActivityName + 1 = 6, one past the last kind.
 */
namespace PelteMex.Atom
{
	public enum EventObjectType
	{
		ThisObject = 0,
		DragObject = 1,
		TargetObject = 2,
		IsMouse = 3,
		IsHighlight = 4,
		ActivityName = 5,
		MAX_OBJECT_TYPE = ActivityName + 1

	}
}
