namespace PelteMex.Atom;

/// <summary>
/// At the Atom level, the below targeting types are recognized directly and are used to direct input behavior.  Some, namely the "ScanAndPosition" need additional extra information for
/// that scanning manager to use to directly pass behavior.  let's go through all of them in more detail:
///
/// Scan			Target scanning is in effect for any scannable atoms that have this targeting type AND conversely, if not operating in scanning mode, scanning selection has no effect 
///					on atoms that have the this targeting type.
/// 
/// ScanAndPosition	Similar to "Scan" except that the targeted atom needs to receive two positional values -- the x,y coords of the overall screen related to this atoms relevant on screen area
///					passed in through the AdditionalAtomTargetingInfo.  This is used in cases where the given atom is a container which scrolls (like a predictive focus list or console board scroll buttons
///					that "improves accuracy").
/// 
/// Disable			The atom has no targeting available.  When scanning, group scanning will step through and ignore the atom, cursor scanning will not even define a bounding area corresponding to the atom.
///					When mouse clicked, it will be ignored, when touched this atom will not respond to the touch at all.
/// 
/// </summary>
public enum AtomTargetScanType
{
	/// <summary>
	/// Scan is the default and zero value; ScanAndPosition also needs screen coordinates through
	/// additional targeting info.
	/// </summary>
	Scan = 0,
	ScanAndPosition = 1,
	Disable = 2
}
