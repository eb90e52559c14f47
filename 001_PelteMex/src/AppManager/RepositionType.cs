namespace PelteMex.AppManager;

/// <summary>
/// Do not change existing values unless you know what you're doing, because of an existing serialization tie-in!
/// </summary>
public enum RepositionType
{
	// "Center in page".  If Ctrl is pressed, "center in group".  (Only applicable if one selected).
	HCenter = 0,

	VCenter = 1,

	Center = 2,

	// potential for fixed width
	Width = 3,

	// potential for fixed height
	Height = 4,

	// potential for fixed width and height
	Size = 5,

	// "Place selected content on another selected item."  (Will take order into 
	// acct for 2-3 items)
	SwapContents = 6,

	// "Place this item in the position of the other selected item." (Will take 
	// order into acct for 2-3 items)
	SwapPositions = 7,

	// Alphabetizes in contents
	AlphabetizeContents = 8,

	// Alphabetizes in positions
	AlphabetizePositions = 9,

	ShuffleContents = 10,

	ShufflePositions = 11,

	BringToFront = 12,
	SendToBack,
	BringForward,
	SendBackward,

	// fill inside parent as neatly as possible.
	FillInParent,

	// activity grid size compatible ops
	Gridify,
	GridifyInParent
}
