/*
 * Edit box theme class that registers one system subclass, "User Edit", with id System 0 0. That
 * subclass sets its own default properties in its constructor: a white background and a black
 * border one unit wide.
 */
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Drawing;
using ShapeDrawer = PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer;
using Theme = PelteMex.Rubicon.Themes.Theme;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasEditClass : ThemeEditClass
    {
        public AtlasEditClass(Theme theme)
            : base(theme, null)
        {
            AddSubClass(new UserEdit(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
        }

        /// <summary>
        /// Derives from plain ThemeSubClass, unlike the combo box, scroll bar and tab subclasses,
        /// which derive from themed control types.
        /// </summary>
        class UserEdit : ThemeSubClass
        {
            public UserEdit(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "User Edit", id)
            {
                // Default for the text entry boxes in login.
                _prop.BgColor = Color.White;
                _prop.BorderColor = Color.Black;
                _prop.BorderWidth = 1;
            }
        }
    }
}
