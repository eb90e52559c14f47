/*
 * Window theme class whose single system subclass, "Blank Window", answers every part request with
 * the same plain frame part. That part is a white rectangle with no gradient and a zero-width
 * border. CreatePart ignores which part is asked for, so each request returns a new frame part
 * with identical settings.
 */
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Rubicon.Themes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Core;
using ShapeDrawer = PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer;
using Theme = PelteMex.Rubicon.Themes.Theme;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasWindowClass : ThemeWindowClass
    {
        public AtlasWindowClass(Theme theme)
            : base(theme, null)
        {
            AddSubClass(new BlankWindow(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
        }

        class BlankWindow : ThemedWindow
        {
            protected override Themes.ThemePart CreatePart(ThemedWindowPart part)
            {
                return new mainPart(this);
            }

            public BlankWindow(Themes.ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Blank Window", id)
            {
            }

            class mainPart : Themes.ThemePart
            {

                public mainPart(Themes.ThemeSubClass subClass)
                    : base(subClass, "Frame")
                {
                    _prop.BgColor = new ThemeColorRef(Color.White, null, 0);
                    _prop.BgGradient = ThemeGradient.None;
                    // Passes null where the background reference passes White, so the border
                    // carries no color, and its width is set to 0 below.
                    _prop.BorderColor = new ThemeColorRef(null, null, 0);
                    _prop.BorderWidth = 0;
                    _prop.Shape = ShapeType.Rectangle;
                }
            }
        }
    }
}
