/*
 * Frame styles, each in a plain and a resize form, plus None.
 */
namespace PelteMex.AppManager;

public enum SelectionFrameStyle
{
	None,
	Ghost,
	GhostResize,
	FirstSelection,
	FirstSelectionResize,
	Selection,
	SelectionResize
}
