/*
 * Supplies the default theme's tab control look, whose parts read colors, border widths and radii
 * from a BmsDfltTheme. The sub-class picks a part object for each part kind: the background and
 * every tab kind draw rounded shapes, while the body part draws nothing. Two public override
 * fields on the sub-class are shared with the parts. A value of zero or more replaces the theme's
 * border width or radius, and -1 means the theme value is used. DrawPreview sets both fields
 * before drawing and puts back -1 afterwards, so the parts read them at draw time.
 */
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class BmsDfltTabControlClass : ThemeTabControlClass
    {
        public BmsDfltTabControlClass(Theme theme) :
            base(theme, null)
        {
            AddSubClass(new DfltTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
        }

        class DfltTabControl : ThemedTabControl
        {
            /// <summary>
            /// -1 is the "no override" value; any value of 0 or more, including 0, takes precedence
            /// over the theme.
            /// </summary>
            public int OverrideBorderRadius = -1;
            public int OverrideBorderWidth = -1;

            public DfltTabControl(ThemeClass themeClass, ThemeSubClassId id) :
                base(themeClass, "Default Tab Control", id)
            {
                _prop = ((BmsDfltTheme)_theme).TabSelectProps;
            }

            /// <summary>
            /// For a 120x60 rect, partHeight is 15 and tabWidth is 20, since tab width is taken
            /// from the height. The part at index 0 fills the lower 45 pixels, and three tabs sit
            /// side by side at X, X+20 and X+40. The first tab is drawn in Focus state so it uses
            /// the selected properties.
            /// </summary>
            public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                int partHeight = rect.Height / 4;
                int tabWidth = rect.Height / 3;

                OverrideBorderWidth = 1;
                OverrideBorderRadius = 2;
                _parts[0].Draw(drawer, new Rectangle(rect.X, rect.Y + partHeight, rect.Width, rect.Height - partHeight));
                _parts[(int)ThemedTabControlPart.TabMiddle].Draw(drawer, new Rectangle(rect.X, rect.Y, tabWidth, partHeight), ControlState.Focus);
                _parts[(int)ThemedTabControlPart.TabMiddle].Draw(drawer, new Rectangle(rect.X + tabWidth, rect.Y, tabWidth, partHeight));
                _parts[(int)ThemedTabControlPart.TabMiddle].Draw(drawer, new Rectangle(rect.X + tabWidth * 2, rect.Y, tabWidth, partHeight));
                // Restoring -1 lets later normal draws use the theme's values again.
                OverrideBorderWidth = -1;
                OverrideBorderRadius = -1;
            }

            #region Support Functions

            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                if (rectType == ThemeRect.Client)
                {                    
                    // Uses the theme radius and the TabProps border width directly, ignoring the
                    // override fields. For radius 8 and width 2 the margin is 4, and 3 is passed
                    // as the remaining inset.
                    int radius = ((BmsDfltTheme)_theme).TabRadius;
                    int borderWidth = (int)((BmsDfltTheme)_theme).TabProps.BorderWidth;
                    int margin = Math.Max(radius / 2, borderWidth);
                    return ThemeHelper.InsetRect(rect, margin, margin, 3, margin);
                }
                return rect;
            }

            #endregion

            protected override ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
            {
                // TabLeft, TabRight and TabMiddle all get a MiddlePart, so every tab position
                // draws the same way; unlisted kinds fall back to the base.
                switch (themedTabControlPart)
                {
                    case ThemedTabControlPart.Background:
                        return new BackgroundPart(this);
                    case ThemedTabControlPart.TabLeft:
                        return new MiddlePart(this);
                    case ThemedTabControlPart.TabRight:
                        return new MiddlePart(this);
                    case ThemedTabControlPart.TabMiddle:
                        return new MiddlePart(this);
                    case ThemedTabControlPart.Body:
                        return new BodyPart(this);
                }
                return base.CreatePart(themedTabControlPart);
            }

            class BackgroundPart : TabControlBackgroundPart
            {
                public BackgroundPart(ThemeSubClass subClass) :
                    base(subClass)
                {
                }

                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    ThemeProp prop = ((BmsDfltTheme)_theme).TabBackgroundProps;
                    Brush brush = ThemeHelper.CreateBrush(rect, (ThemeGradient)prop.BgGradient, ((Color)prop.BgColor).StateColor(state), (Color)prop.BgGradientColor);

                    // Each override field is checked separately, so a preview can replace the
                    // radius and the width independently.
                    int radius = ((DfltTabControl)_subClass).OverrideBorderRadius >= 0 ? ((DfltTabControl)_subClass).OverrideBorderRadius : ((BmsDfltTheme)_theme).TabRadius;
                    int borderWidth = ((DfltTabControl)_subClass).OverrideBorderWidth >= 0 ? ((DfltTabControl)_subClass).OverrideBorderWidth : (int)prop.BorderWidth;

                    // Rounded at the bottom, while tabs are rounded at the top, so the strip of
                    // tabs sits on the background's square upper edge.
                    ThemeHelper.DrawShape(drawer, rect, ThemeHelper.RoundRectLocation.Bottom, radius, brush,
                        new Pen(((Color)prop.BorderColor).StateColor(state), borderWidth, ThemeLineStyle.Solid));
                }
            }

            class BodyPart : TabControlBodyPart
            {
                public BodyPart(DfltTabControl subClass) :
                    base(subClass)
                {
                }

                /// <summary>
                /// Left empty, so the body area shows whatever the background part drew.
                /// </summary>
                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                }
            }

            class MiddlePart : TabControlTabMiddlePart
            {
                public MiddlePart(DfltTabControl subClass) :
                    base(subClass)
                {
                }

                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    ThemeProp prop;
                    if (state == ControlState.Focus || state == ControlState.Focus)
                    {
                        // the selected prop
                        prop = ((BmsDfltTheme)_theme).TabSelectProps;
                    }
                    else
                    {
                        // Any state other than Focus uses the unselected tab properties.
                        prop = ((BmsDfltTheme)_theme).TabProps;
                    }

                    int borderWidth = ((DfltTabControl)_subClass).OverrideBorderWidth >= 0 ? ((DfltTabControl)_subClass).OverrideBorderWidth : (int)prop.BorderWidth;
                    int radius = ((DfltTabControl)_subClass).OverrideBorderRadius >= 0 ? ((DfltTabControl)_subClass).OverrideBorderRadius : ((BmsDfltTheme)_theme).TabRadius;

                    ThemeHelper.RoundRect(rect, ThemeHelper.RoundRectLocation.Bottom, radius, borderWidth);
                    Brush brush = ThemeHelper.CreateBrush(rect, (ThemeGradient)prop.BgGradient, ((Color)prop.BgColor).StateColor(state), (Color)prop.BgGradientColor);                    
                    // The pen style comes from the tab properties, while the background part
                    // always uses a solid pen.
                    ThemeHelper.DrawShape(drawer, rect, ThemeHelper.RoundRectLocation.Top, radius, brush,
                        new Pen(((Color)prop.BorderColor).StateColor(state), borderWidth, (ThemeLineStyle)prop.BorderStyle));
                }

            }
        }

    }
}
