/*
 * Combo box theme class that registers one system subclass with id System 0 0. That subclass is a
 * themed combo box named "Windows Combo Box", and it adds nothing to its base type.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using ShapeDrawer = PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer;
using Theme = PelteMex.Rubicon.Themes.Theme;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasComboBoxClass : ThemeComboBoxClass
    {
        public AtlasComboBoxClass(Theme theme)
            : base(theme, null)
        {
            AddSubClass(new WinComboBox(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
        }

        class WinComboBox : ThemedComboBox
        {

            public WinComboBox(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Windows Combo Box", id)
            {
            }
        }
    }
}
