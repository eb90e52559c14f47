namespace PelteMex.AppManager;

/// <summary>
/// Why an in-progress operation was cancelled.
/// </summary>
public enum OpCancelReason
{
	ToolChange,
	EscapePressed,
	DragDropCanceled,
	NewOpSpawned,
	PageChanged,
	ModeChanged,
	ObjectInvalid,
	// The edit in place finished normally; UiEditInPlaceOp keeps the edit.
	EditComplete
}
