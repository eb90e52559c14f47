namespace PelteMex.Atom;

/// <summary>
/// MAX_SelectionMethod is one past the last and acts as a count.
/// </summary>
public enum InputMethodType
{
	Null = 0,
	TouchEnter = 1,
	TouchExit = 2,
	Scanning = 3,
	MousePause = 4,
	EyeTracking = 5,

	MAX_SelectionMethod = 6,

	// The host's own state with no input method object (design mode, or passing through to force a reload).
	Standard = -1
}
