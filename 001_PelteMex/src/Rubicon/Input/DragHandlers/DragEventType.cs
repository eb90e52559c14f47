/*
 * Stages of a drag: enter, over, drop and leave.
 */
namespace PelteMex.Rubicon.Input.DragHandlers;

public enum DragEventType
{
	Enter,
	Over,
	Drop,
	Leave
}
