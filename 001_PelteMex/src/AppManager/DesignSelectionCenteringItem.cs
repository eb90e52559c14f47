/*
 * Carries a design selection into centering; the base receives the selection's atom, so selection
 * must be non-null.
 */
namespace PelteMex.AppManager
{
	public class DesignSelectionCenteringItem : CenteringItem
	{
		public DesignSelection	Selection;

		public DesignSelectionCenteringItem( DesignSelection selection ) : base( selection.Atom )
		{
			Selection = selection;
		}
	}
}
