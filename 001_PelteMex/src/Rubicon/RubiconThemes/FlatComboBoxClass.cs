/*
 * Registers one default combo-box style in the System group with id component 0. Its subclass sets
 * no props, so its look comes entirely from ThemedComboBox.
 */
using PelteMex.Themes;
using PelteMex.Core;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class FlatComboBoxClass : ThemeComboBoxClass
	{
		public FlatComboBoxClass(Theme theme) : base(theme)
		{
			AddSubClass(new DfltComboBox(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		private class DfltComboBox : ThemedComboBox
		{
			public DfltComboBox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Combo Box", id)
			{
			}
		}
	}
}
