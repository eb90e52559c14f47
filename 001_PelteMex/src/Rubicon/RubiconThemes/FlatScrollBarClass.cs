/*
 * Registers one default scroll-bar style in the System group with id component 0. It sets no
 * props, so its look comes entirely from ThemedScrollBar.
 */
using PelteMex.Themes;
using PelteMex.Core;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class FlatScrollBarClass : ThemeScrollBarClass
	{
		public FlatScrollBarClass(Theme theme) : base(theme)
		{
			AddSubClass(new DfltScrollBar(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		private class DfltScrollBar : ThemedScrollBar
		{
			public DfltScrollBar(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default ScrollBar", id)
			{
			}
		}
	}
}
