/*
 * Supplies the flat theme's tab control, group box and line classes. Each class constructor
 * registers its drawable subclasses through AddSubClass under a ThemeSubClassId. Each subclass
 * draws with ThemeProp objects read from its owning FlatTheme through a cast of _theme. These
 * classes therefore work only with a FlatTheme whose constructor has already filled those props.
 * Tab controls are drawn piece by piece by nested part objects (background strip, tab segments,
 * body) that clone the shared props before changing them. Group boxes draw a title strip over a
 * body frame, and they place the text and client area from the title font size.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;

using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The two tab subclasses share one fill color and differ only in whether the strip behind the
    /// tabs is filled.
    /// </summary>
    public class FlatTabControlClass : ThemeTabControlClass
    {
        public FlatTabControlClass(Theme theme) :
            base(theme, null)
        {
            AddSubClass(new DfltTabControl(this, new ThemeSubClassId(0, 0, 0)));
            AddSubClass(new PageBgTabControl(this, new ThemeSubClassId(0, 0, 1)));
        }

        /// <summary>
        /// Shared by both tab subclasses. It pushes the color and highlight choice into its parts
        /// and supplies the tab geometry and metrics.
        /// </summary>
        private class BaseTabControl : ThemedTabControl
        {
            private bool _bHighlightBg = false;
            private Color _bgColor = Color.Transparent;
            /// <summary>
            /// -1 means unset. Any value of 0 or more replaces the theme's TabRadius or the props'
            /// BorderWidth in MiddlePart.Draw, so 0 counts as a real override.
            /// </summary>
            public int OverrideBorderRadius = -1;
            public int OverrideBorderWidth = -1;
            public BaseTabControl(ThemeClass themeClass, ThemeSubClassId id, string name, Color bgColor, bool bHighlightBg) :
                base(themeClass, name, id)
            {
                _bgColor = bgColor;
                _bHighlightBg = bHighlightBg;
                // The subclass props are the theme's own TabSelectProps object, not a copy. The
                // as-casts below depend on CreatePart having produced BackgroundPart, MiddlePart
                // and BodyPart at those indexes; any other part type gives null, and the
                // assignment then throws.
                _prop = ((FlatTheme)_theme).TabSelectProps;

                (_parts[(int)ThemedTabControlPart.Background] as BackgroundPart).BgColor = bgColor;
                (_parts[(int)ThemedTabControlPart.Background] as BackgroundPart).HightlightBg = bHighlightBg;

                (_parts[(int)ThemedTabControlPart.TabLeft] as MiddlePart).BgColor = bgColor;

                (_parts[(int)ThemedTabControlPart.TabMiddle] as MiddlePart).BgColor = bgColor;

                (_parts[(int)ThemedTabControlPart.TabRight] as MiddlePart).BgColor = bgColor;

                (_parts[(int)ThemedTabControlPart.Body] as BodyPart).BgColor = bgColor;
            }

            /// <summary>
            /// For the client rect, the inset is the larger of half the TabRadius and the tab
            /// border width, with a fixed 2 in the third InsetRect slot. With the defaults (0 and
            /// 0), the inset is 0 and only that 2 applies. Other rect types pass through unchanged.
            /// </summary>
            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                if (rectType == ThemeRect.Client)
                {
                    int nRadius = ((FlatTheme)_theme).TabRadius;
                    int nBorder = (int)((FlatTheme)_theme).TabProps.BorderWidth;
                    int nInset = Math.Max(nRadius / 2, nBorder);
                    return ThemeHelper.InsetRect(rect, nInset, nInset, 2, nInset);
                }
                else
                    return rect;
            }

            /// <summary>
            /// TabLeft, TabMiddle and TabRight all get a MiddlePart, so every tab segment is drawn
            /// the same way. Any other part comes from the base class.
            /// </summary>
            protected override ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
            {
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
                    default:
                        return base.CreatePart(themedTabControlPart);
                }
            }

            /// <summary>
            /// Tabs do not overlap and do not indent from the edge, and they sit 1 apart. Any
            /// metric not listed also returns 0.
            /// </summary>
            public override int GetTabMetric(ThemedTabControlMetrics controlMetric)
            {
                switch (controlMetric)
                {
                    case ThemedTabControlMetrics.LeftOverlap:
                        return 0;
                    case ThemedTabControlMetrics.RightOverlap:
                        return 0;
                    case ThemedTabControlMetrics.FirstTabInset:
                        return 0;
                    case ThemedTabControlMetrics.TabSpacing:
                        return 1;
                    default:
                        return 0;
                }
            }

            //---------------------------------------------------------
            //Background 
            private class BackgroundPart : TabControlBackgroundPart
            {
                public Color BgColor = Color.Transparent;
                /// <summary>
                /// Selects TabBackgroundProps (filled) when true and TabNoBackgroundProps
                /// (transparent) when false.
                /// </summary>
                public bool HightlightBg = false;

                public BackgroundPart(ThemeSubClass subClass) : base(subClass)
                { }
                /// <summary>
                /// The chosen props are cloned, and the clone is drawn together with the caller's
                /// props through DrawThemeShape.
                /// </summary>
                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    ThemeProp props2;
                    if (HightlightBg)
                        props2 = (ThemeProp)((FlatTheme)_theme).TabBackgroundProps.Clone();
                    else
                        props2 = (ThemeProp)((FlatTheme)_theme).TabNoBackgroundProps.Clone();

                    ThemeHelper.DrawThemeShape(drawer, rect, props2, props, state);

                    // A 2-wide black rule is drawn after the shape, across the full width and one
                    // pixel below the top. It therefore appears whether or not the strip is
                    // filled.
                    Point point = new Point(rect.X, rect.Y + 1);
                    Point point2 = new Point(rect.X + rect.Width, rect.Y + 1);
                    drawer.DrawLine(point, point2, new Pen(Color.Black, 2, ThemeLineStyle.Solid));
                }
            }

            //Body
            private class BodyPart : TabControlBodyPart
            {
                public Color BgColor = Color.Transparent;

                public BodyPart(BaseTabControl subClass) : base(subClass)
                { }
                /// <summary>
                /// Draws nothing, so this theme gives the page body no fill or border.
                /// </summary>
                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                }
            }

            //---------------------------------------------------------
            //Middle 
            private class MiddlePart : TabControlTabMiddlePart
            {
                public Color BgColor = Color.Transparent;
                public MiddlePart(BaseTabControl subClass) : base(subClass)
                {
                }
                /// <summary>
                /// Focus and HoverFocus use the selected-tab props with BgColor replaced by this
                /// part's color; every other state uses TabProps. Cloning first keeps that
                /// replacement off the theme's shared TabSelectProps.
                /// </summary>
                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    ThemeProp props2 = null;
                    if (state == ControlState.Focus || state == ControlState.HoverFocus)
                    {
                        props2 = (ThemeProp)((FlatTheme)_theme).TabSelectProps.Clone();
                        props2.BgColor = BgColor;
                    }
                    else
                        props2 = (ThemeProp)((FlatTheme)_theme).TabProps.Clone();

                    // An override of 0 or more wins. For example, OverrideBorderWidth 3 draws a
                    // 3-wide border even though TabProps.BorderWidth is 0.
                    int thickness = ((BaseTabControl)_subClass).OverrideBorderWidth >= 0 ? ((BaseTabControl)_subClass).OverrideBorderWidth : (int)props2.BorderWidth;
                    int radius = ((BaseTabControl)_subClass).OverrideBorderRadius >= 0 ? ((BaseTabControl)_subClass).OverrideBorderRadius : ((FlatTheme)_theme).TabRadius;
                    // The fill and border colors both pass through IThemeHelper.StateColor with
                    // the current state. Any radius is applied only at the top of the shape.
                    Brush brush = ThemeHelper.CreateBrush(rect, props2.BgGradient, IThemeHelper.StateColor(props2.BgColor, state), props2.BgGradientColor);
                    ThemeHelper.DrawShape(drawer, rect, ThemeHelper.RoundRectLocation.Top, radius, brush, new Pen(IThemeHelper.StateColor(props2.BorderColor, state), thickness, props2.BorderStyle));
                }
            }
        }

        private class DfltTabControl : BaseTabControl
        {
            /// <summary>
            /// 255, 255, 204 is the same RGB as TabSelectProps' fill (0xFF, 0xFF, 0xCC). Passing
            /// true fills the strip behind the tabs.
            /// </summary>
            public DfltTabControl(ThemeClass themeClass, ThemeSubClassId id) :
                base(themeClass, id, "Default Tab Control", Color.FromArgb(255, 255, 204), true)
            {
            }
        }

        private class PageBgTabControl : BaseTabControl
        {
            /// <summary>
            /// Same color, but false leaves the strip behind the tabs transparent.
            /// </summary>
            public PageBgTabControl(ThemeClass themeClass, ThemeSubClassId id) :
                base(themeClass, id, "Page Background Tab Control", Color.FromArgb(255, 255, 204), false)
            {
            }
        }
    }

    /// <summary>
    /// Registers a framed group box at id (0,0,0) and a group box that draws nothing at (0,1,0).
    /// </summary>
    public class FlatGroupboxClass : ThemeGroupboxClass
    {
        public FlatGroupboxClass(Theme theme) :
            base(theme, null)
        {
            AddSubClass(new DfltGroupbox(this, new ThemeSubClassId(0, 0, 0)));
            AddSubClass(new HiddenGroupbox(this, new ThemeSubClassId(0, 1, 0)));
        }

        //---------------------------------------------------------

        private class DfltGroupbox : ThemedGroupbox
        {
            const int _margin = 5;
            /// <summary>
            /// Title-strip props. _prop holds the body frame props, and both are the theme's shared
            /// objects.
            /// </summary>
            ThemeProp _titleProp;
            public DfltGroupbox(ThemeClass themeClass, ThemeSubClassId id) :
                base(themeClass, "Default Group Box", id)
            {
                _prop = ((FlatTheme)_theme).GroupboxBodyProps;
                _titleProp = ((FlatTheme)_theme).GroupboxProps;
            }
            /// <summary>
            /// The title height is 2.5 times the text size, rounded down: size 14 gives 28 + 7 =
            /// 35. The body starts borderWidth above the title's bottom edge, so the two borders
            /// overlap. With border 2, the body starts 33 below rect.Y and is 33 shorter. The body
            /// is drawn first, so the title strip paints over the overlap.
            /// </summary>
            private void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, int txtSize, int borderWidth, int borderRadius)
            {
                //Title Rect                
                int titleHeight = txtSize * 2 + txtSize / 2;
                Rectangle titleRect = rect;
                titleRect.Height = titleHeight;

                //Body Rect
                Rectangle bodyRect = rect;
                bodyRect.Y = bodyRect.Y + titleHeight - borderWidth;
                bodyRect.Height = bodyRect.Height - (titleHeight - borderWidth);

                //Draw the shapes
                ThemeHelper.DrawThemeShape(drawer, bodyRect, _prop, props, state);
                ThemeHelper.DrawThemeShape(drawer, titleRect, _titleProp, props, state);
            }

            /// <summary>
            /// Text size comes from the title props and border width from the body props, each
            /// resolved against the caller's props.
            /// </summary>
            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                int txtSize = _titleProp.GetFontSize(props);
                int borderWidth = _prop.GetBorderWidth(props);
                int borderRadius = ((FlatTheme)_theme).GroupboxRadius;
                Draw(drawer, rect, props, state, txtSize, borderWidth, borderRadius);
            }

            /// <summary>
            /// Uses fixed small values for previews: size 5 gives a title 12 high and a body
            /// starting 11 below the top.
            /// </summary>
            public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                Draw(drawer, rect, props, state, 5, 1, 2);
            }

            /// <summary>
            /// Text is inset horizontally by GroupboxRadius on each side, which is none at 0.
            /// Vertically it moves down a quarter of the text size and loses half of it from the
            /// height. For size 14, integer division gives 3 at the top and 7 off the height.
            /// </summary>
            public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text)
            {
                //The title
                int txtSize = _titleProp.GetFontSize(props);
                int borderRadius = ((FlatTheme)_theme).GroupboxRadius;

                rect.X += borderRadius;
                rect.Width -= borderRadius * 2;

                rect.Y += txtSize / 4;
                rect.Height -= txtSize / 2;

                ThemeHelper.DrawThemeText(drawer, text, rect, _titleProp, props, state);
            }

            /// <summary>
            /// The client area sits below the title. The third InsetRect value is the title height
            /// plus 2, and the other sides use the larger of half the GroupboxRadius and the title
            /// border width. With size 14 and border 2, that gives 2, 2, 37, 2.
            /// </summary>
            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                if (rectType == ThemeRect.Client)
                {
                    int theight = _titleProp.GetFontSize(props) * 2 + _titleProp.GetFontSize(props) / 2;
                    int border = _titleProp.GetBorderWidth(props);
                    int inset = Math.Max(((FlatTheme)_theme).GroupboxRadius / 2, border);
                    return ThemeHelper.InsetRect(rect, inset, inset, theight + 2, inset);
                }
                else
                    return rect;
            }
        }

        /// <summary>
        /// Keeps the group box type but draws neither frame nor title. Its constructor does not set
        /// _prop.
        /// </summary>
        private class HiddenGroupbox : ThemedGroupbox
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

    /// <summary>
    /// Registers a single line subclass at id (0,0,0) that adds nothing to ThemedLine's drawing.
    /// </summary>
    public class FlatLineClass : ThemeLineClass
    {
        public FlatLineClass(Theme theme) : base(theme, null)
        {
            AddSubClass(new DfltLine(this, new ThemeSubClassId(0, 0, 0)));
        }

        private class DfltLine : ThemedLine
        {
            public DfltLine(ThemeClass themeClass, ThemeSubClassId id) :
                base(themeClass, "Line", id)
            {
            }
        }
    }
}
