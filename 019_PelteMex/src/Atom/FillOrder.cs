/*
 * Fill order choices: RowCol, which is the default, or ColRow.
 */
namespace PelteMex.Atom
{
	public enum FillOrder
	{
		RowCol,
		ColRow
	}

}
