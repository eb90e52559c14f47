namespace PelteMex.Atom;

public enum AtomLayoutType
{
	/// <summary>
	/// Only FreeForm is given an explicit value; later members follow in declared order, so
	/// reordering changes stored values.
	/// </summary>
	FreeForm = 0,
	Fill,
	AutoCenter,
	AutoGrid,
	AutoCircular,
	Grid,
	// Children flow with the text of a rich-text container.
	RichText
}
