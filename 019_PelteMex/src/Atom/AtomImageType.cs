namespace PelteMex.Atom;

/// <summary>
/// Atom can specify separate images for each of these image states.
/// </summary>
public enum AtomImageType
{
	Normal,
	Pressed,
	Hot,
	/// <summary>
	/// Count of image states, usable as an array length; not a real state.
	/// </summary>
	_Max
}
