/*
 * Gives the line class one system subclass named "Line" at ID (0, 0). It adds nothing to
 * ThemedLine, so it draws exactly as its base does.
 */
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasLineClass : ThemeLineClass
	{
		public AtlasLineClass(Theme theme)
			: base(theme)
		{
			AddSubClass(new NornalLine(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		class NornalLine : ThemedLine
		{
			public NornalLine(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Line", id)
			{}
		}
	}
}
