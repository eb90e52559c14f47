/*
 * Registers one combo box look, named Default Combo Box, with the default group and numbers 0 and
 * 0. It sets no properties and overrides nothing, so its behaviour is whatever ThemedComboBox
 * provides.
 */
using PelteMex.Core;
using PelteMex.Atom;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.RubiconThemes;

namespace PelteMex.Rubicon.RubiconThemes;

	public class BmsDfltComboBoxClass : ThemeComboBoxClass
	{
		public BmsDfltComboBoxClass(Theme theme)
			: base(theme)
		{
			AddSubClass(new DfltComboBox(this, new ThemeSubClassId(default(ThemeSubClassGroup), 0, 0)));
		}

		private class DfltComboBox : ThemedComboBox
		{
			public DfltComboBox(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Default Combo Box", id)
			{

			}
		}
	}
