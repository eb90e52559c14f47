/*
 * Scroll bar theme class that registers one system subclass with id System 0 0. That subclass is a
 * themed scroll bar named "Windows ScrollBar", and it adds nothing to its base type.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using ShapeDrawer = PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer;
using Theme = PelteMex.Rubicon.Themes.Theme;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasScrollBarClass : ThemeScrollBarClass
    {
        public AtlasScrollBarClass(Theme theme)
            : base(theme, null)
        {
            AddSubClass(new WinScrollBar(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
        }

        class WinScrollBar : ThemedScrollBar
        {

            public WinScrollBar(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Windows ScrollBar", id)
            {
            }
        }
    }
}
