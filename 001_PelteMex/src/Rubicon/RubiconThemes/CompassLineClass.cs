/*
 * Registers the Compass theme's line class with a single system subclass called "Line", which adds
 * no drawing of its own.
 */
using PelteMex.Themes;

using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;

using PelteMex.Core;

namespace PelteMex.Rubicon.RubiconThemes {
	public class CompassLineClass : ThemeLineClass {
		public CompassLineClass(Theme theme) : base(theme, null) {
			AddSubClass(new DfltLine(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		private class DfltLine : ThemedLine {
			public DfltLine(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Line", id) {
			}
		}
	}
}
