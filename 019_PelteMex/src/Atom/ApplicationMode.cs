namespace PelteMex.Atom;

/// <summary>
/// MAX_APP_MODE shares None's value and marks the end of the real modes.
/// </summary>
public enum ApplicationMode
{
	Use = 0,
	Design,
	Modify,
	Swap,
	None,
	MAX_APP_MODE = None,
	// Named by the drag handlers, which take no drops in it; not one of the real modes above.
	Preview = MAX_APP_MODE + 1
}
