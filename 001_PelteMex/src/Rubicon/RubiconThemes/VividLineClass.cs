/*
 * Registers one line style, a plain ThemedLine named "Line" under System ID 0, with no overrides
 * of its own.
 */
using Common.Base.DataTypes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class VividLineClass : ThemeLineClass
	{
		public VividLineClass(Themes.Theme theme) : base(theme, null)
		{
			this.AddSubClass(new DfltLine(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0)));
		}

		private class DfltLine : ThemedLine
		{
			public DfltLine(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Line", id)
			{
			}
		}
	}
}
