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
	ObjectInvalid
}
