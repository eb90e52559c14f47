/*
 * Registers a single combo box look at system ID (0, 0). It adds nothing to ThemedComboBox, so it
 * uses the base drawing and defaults.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class CompassComboBoxClass : ThemeComboBoxClass
	{
		public CompassComboBoxClass( Theme theme )
			: base( theme )
		{
			AddSubClass( new DfltComboBox( this, new ThemeSubClassId( ThemeSubClassGroup.System, 0, 0 ) ) );
		}

		class DfltComboBox : ThemedComboBox
		{
			public DfltComboBox( ThemeClass themeClass, ThemeSubClassId id )
				: base( themeClass, "Default Combo Box", id )
			{}
		}
	}
}
