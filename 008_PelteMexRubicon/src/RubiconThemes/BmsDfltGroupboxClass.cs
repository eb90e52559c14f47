/*
 * Registers two group box looks for the default theme: a drawn one with a title band stacked on a
 * body, and a hidden one that draws nothing. The drawn look reads its body and title properties
 * and its corner radius from the theme, so the theme must be a BmsDfltTheme or the casts throw
 * InvalidCastException. Draw and GetRect both size the title band as the title font size times
 * 5/2, and DrawText places the text inside that band. Changing the band height in one method
 * without the others puts the text or client area out of line with what is drawn.
 */
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class BmsDfltGroupboxClass : ThemeGroupboxClass
    {
        /// <summary>
        /// The two sub-classes differ only in the second id value: 0 for the drawn look and 1 for
        /// the hidden one.
        /// </summary>
        public BmsDfltGroupboxClass(Theme theme) :
            base(theme, null)
        {
            AddSubClass(new DfltGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));           
            AddSubClass(new HiddenGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.System, 1, 0)));
        }

        class DfltGroupbox : ThemedGroupbox
        {
            private const int _margin = 5;
            private ThemeProp _titleProp;
            public DfltGroupbox(ThemeClass themeClass, ThemeSubClassId id) :
                base(themeClass, "Default Group Box", id)
            {
                // _prop holds the body properties and _titleProp the title-band properties.
                _prop = ((BmsDfltTheme)_theme).GroupboxBodyProps;
                _titleProp = ((BmsDfltTheme)_theme).GroupboxProps;
            }

            /// <summary>
            /// For example, with rect Y 0 and height 100, txtSize 10 and borderWidth 2, the title
            /// band is 25 high (10*5/2). The body starts at Y 23 and is 77 high, so the two shapes
            /// overlap by one border width and share a single border line.
            /// </summary>
            void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, int txtSize, int borderWidth, int borderRadius)
            {
                int textRectHeight = txtSize * 5 / 2;

                Rectangle textRect = rect;
                textRect.Height = textRectHeight;

                Rectangle bodyRect = rect;
                bodyRect.Y += textRectHeight - borderWidth;
                bodyRect.Height -= (textRectHeight - borderWidth);

                
                // The body is drawn before the title, so the title band's border paints over the
                // overlap.
                DrawingPath path = ThemeHelper.RoundRect(bodyRect, ThemeHelper.RoundRectLocation.Bottom, borderRadius, borderWidth);
                ThemeHelper.DrawThemeShape(drawer, path, _prop, props, state);

                path = ThemeHelper.RoundRect(textRect, ThemeHelper.RoundRectLocation.Top, borderRadius, borderWidth);
                ThemeHelper.DrawThemeShape(drawer, path, _titleProp, props, state);
            }
            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {                
                int txtSize = _titleProp.GetFontSize(props);
                int borderWidth = _prop.GetBorderWidth(props);
                int borderRadius = ((BmsDfltTheme)_theme).GroupboxRadius;

                Draw(drawer, rect, props, state, txtSize, borderWidth, borderRadius);
            }

            public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                // Uses fixed values (text size 5, border 1, radius 2), so the preview does not
                // depend on theme settings; the title band comes out 12 high (5*5/2 in integer
                // math).
                Draw(drawer, rect, props, state, _margin, 1, 2);                
            }

            public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text)
            {
                int txtSize = _titleProp.GetFontSize(props);
                int borderRadius = ((BmsDfltTheme)_theme).GroupboxRadius;
                                
                // The radius is kept clear on both sides and a quarter of the font size at top and
                // bottom; for txtSize 12 and radius 4 the rect moves 4 right, narrows by 8, moves
                // 3 down and shrinks by 6.
                rect.X += borderRadius;
                rect.Width -= borderRadius * 2;
                rect.Y += txtSize / 4;
                rect.Height -= txtSize / 2;

                ThemeHelper.DrawThemeText(drawer, text, rect, _titleProp, props, state);
            }

            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                if (rectType == ThemeRect.Client)
                {
                    int txtHeight = _titleProp.GetFontSize(props) * 5 / 2;
                    
                    int margin = _titleProp.GetBorderWidth(props);
                    int groupBoxRadius = ((BmsDfltTheme)_theme).GroupboxRadius;

                    // The margin is the larger of the title border width and half the radius; for
                    // radius 6 and border 2 it is 3. The title height plus 2 is passed as one of
                    // the insets, so child content clears the band.
                    margin = Math.Max(groupBoxRadius / 2, margin);
                    return ThemeHelper.InsetRect(rect, margin, margin, txtHeight + 2, margin);
                }
                // Rect types other than Client are returned unchanged.
                return rect;
            }
        }

        /// <summary>
        /// Both overrides have empty bodies, so nothing is painted; DrawPreview and GetRect are not
        /// overridden here.
        /// </summary>
        class HiddenGroupbox : ThemedGroupbox
        {
            
            public HiddenGroupbox(ThemeClass themeClass, ThemeSubClassId id) :
                base(themeClass, "Hidden Group Box", id)
            {
            }

            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {                

            }

            public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text)
            {

            }
        }

    }
}
