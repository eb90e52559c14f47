/*
 * Tab control theme class that registers one system subclass, a themed tab control named "Windows
 * Tab Control". Unlike the other Atlas classes, its subclass id uses 2 rather than 0 as the second
 * value.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using ShapeDrawer = PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer;
using Theme = PelteMex.Rubicon.Themes.Theme;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasTabControlClass : ThemeTabControlClass
    {
        public AtlasTabControlClass(Theme theme)
            : base(theme, null)
        {
			AddSubClass(new WinTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 2, 0)));
        }

        class WinTabControl : ThemedTabControl
        {
            public WinTabControl(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Windows Tab Control", id)
            {
            }
        }
    }
}
