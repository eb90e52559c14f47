/*
 * Registers a single scroll bar look at system ID (0, 0). It adds nothing to ThemedScrollBar, so
 * the scroll bar draws with its base behavior.
 */
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class CompassScrollBarClass : ThemeScrollBarClass
	{
		public CompassScrollBarClass( Theme theme )
			: base( theme )
		{
			AddSubClass( new DfltScrollBar( this, new ThemeSubClassId( ThemeSubClassGroup.System, 0, 0 ) ) );
		}

		class DfltScrollBar : ThemedScrollBar
		{
			public DfltScrollBar( ThemeClass themeClass, ThemeSubClassId id )
				: base( themeClass, "Default ScrollBar", id )
			{}
		}
	}
}
