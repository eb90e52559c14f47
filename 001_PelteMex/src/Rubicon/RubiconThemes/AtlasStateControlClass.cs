/*
 * Themes check boxes and radio buttons. The class overrides part creation so that the check frame,
 * check mark, radio frame and radio dot each get an Atlas part, and other parts are left to the
 * base class. It also registers one system subclass that has only a transparent background part.
 * The check frame paints nothing but reports a thickness of 5. The radio frame draws a gray ring
 * around a white disc, and the radio dot is dark blue when active and light gray when disabled.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using ShapeDrawer = PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer;
using Theme = PelteMex.Rubicon.Themes.Theme;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasStateControlClass : ThemeStateControlClass
    {
        public AtlasStateControlClass(Theme theme)
            : base(theme, null)
        {
            _supportsStyleSet = true;
            AddSubClass(new AtlasStateControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
        }

        /// <summary>
        /// Only the four check and radio parts are replaced; any other part value falls through to
        /// the base class and keeps its default look.
        /// </summary>
        protected override Themes.ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
        {
            switch (themeStateControlClassPart)
            {
                case ThemeStateControlClassPart.CheckFrame:
                    return new AtlasStateCheckFramePart(this);
                case ThemeStateControlClassPart.CheckCheck:
                    return new AtlasStateCheckPart(this);
                case ThemeStateControlClassPart.RadioFrame:
                    return new AtlasStateRadioFramePart(this);
                case ThemeStateControlClassPart.RadioRadio:
                    return new AtlasStateRadioPart(this);
            }

            return base.CreatePart(themeStateControlClassPart);
        }


        class AtlasStateControl : ThemedStateControl
        {

            class AtlasBackgroundPart : Themes.ThemePart
            {


                public AtlasBackgroundPart(Themes.ThemeSubClass subClass)
                    : base(subClass, "SysCheckBackgroundPart")
                {
                    // These aren't overriden in the theme file, so we'll set them manually.
                    _prop.BgColor = Color.Transparent;
                    _prop.BorderColor = Color.Transparent;
                }
            }

            public AtlasStateControl(Themes.ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "System Check Box", id)
            {
            }

            /// <summary>
            /// Returns a part only for Background; every other part value yields null, so this
            /// subclass supplies just the one part.
            /// </summary>
            protected override Themes.ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                if (themeStateControlClassPart == ThemeStateControlClassPart.Background)
                {
                    return new AtlasBackgroundPart(this);
                }

                return null;
            }

            /// <summary>
            /// Draws only Parts[0] and passes the default ControlState instead of the given state,
            /// so the output does not vary with state. Parts must hold at least one entry for this
            /// to work.
            /// </summary>
            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                Parts[0].Draw(drawer, rect, props, default(ControlState));
            }
        }
        class AtlasStateCheckFramePart : Themes.ThemePart
        {
            public AtlasStateCheckFramePart(Themes.ThemeClass themeClass)
                : base(themeClass, "SysCheckFramePart")
            {
            }

            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                // Don't color this rect
            } // end Draw

            /// <summary>
            /// Reports 5 even though Draw paints nothing, so any layout that uses part thickness
            /// still reserves room for the frame.
            /// </summary>
            public override int GetPartThickness()
            {
                return 5;
            }

        }

        /// <summary>
        /// Adds nothing beyond its name, so the check mark keeps the base part's drawing.
        /// </summary>
        class AtlasStateCheckPart : Themes.ThemePart
        {
            public AtlasStateCheckPart(Themes.ThemeClass themeClass)
                : base(themeClass, "SysCheckCheckPart")
            {
            }
        }

        class AtlasStateRadioFramePart : Themes.ThemePart
        {
            int BorderWidth = 2; // the width of the off circle keep the off cirle thinner than the selected circle
            int FrameThickness = 10; // the thickness of the highlight on the off circle. This is used to lay out highlight rect thickness in context state
            Color FillColor = Color.White;
            Color BorderColor = Color.Gray;
            public AtlasStateRadioFramePart(Themes.ThemeClass themeClass)
                : base(themeClass, "SysRadioFramePart")
            {
            }

            /// <summary>
            /// Strokes a gray ring BorderWidth wide on the full rect, then fills a white disc inset
            /// by BorderWidth on every side. For example, rect {0,0,20,20} gives an inner disc of
            /// {2,2,16,16}. The props and state arguments are ignored, so the frame looks the same
            /// in every state.
            /// </summary>
            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                Rectangle outedge = rect;
                Rectangle inedge = Rectangle.Inflate(outedge, -BorderWidth, -BorderWidth);

                drawer.DrawEllipse(outedge, new Pen(BorderColor, BorderWidth, ThemeLineStyle.Solid));
                drawer.DrawEllipse(inedge, new Brush(FillColor));

            } // end Draw

            /// <summary>
            /// Returns FrameThickness (10), not BorderWidth (2), so the reported thickness is
            /// larger than the ring that is drawn.
            /// </summary>
            public override int GetPartThickness()
            {
                return FrameThickness;
            }


        }

        class AtlasStateRadioPart : Themes.ThemePart
        {
            Color FillColor = Color.DarkBlue;
            Color DisabledColor = Color.LightGray;
            public AtlasStateRadioPart(Themes.ThemeClass themeClass)
                : base(themeClass, "SysRadioButtonPart")
            {
            }

            /// <summary>
            /// Normal, Hot and Pressed fill the rect with dark blue, and Disabled fills it with
            /// light gray; any other state draws nothing.
            /// </summary>
            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                if (state == ControlState.Normal || state == ControlState.Hot || state == ControlState.Pressed)
                {
                    drawer.DrawEllipse(rect, new Brush(FillColor));
                }

                if (state == ControlState.Disabled)
                {
                    drawer.DrawEllipse(rect, new Brush(DisabledColor));
                }

            }

        }
    }

}
