/*
 * Draws the theme's state controls (check boxes, radio buttons and toggle-set segments) on system
 * pages. The constructor registers four subclasses. The default subclass draws radio dots and
 * check marks in fixed colours, with a grey fallback for unchecked radios. Three toggle-set
 * subclasses draw the left, middle and right segments of a button group. Each subclass picks its
 * parts in CreatePart. The toggle-set background parts build a border path and then call back into
 * their owning subclass's DrawBorder, which chooses the colours from the On or Off props that the
 * subclass holds.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class SystemPagesStateControlClass : ThemeStateControlClass
    {
        public SystemPagesStateControlClass(Theme theme)
            : base(theme)
        {

            // Each id uses the System group, a zero middle value and the enum member as the last
            // value, so Default gets 0 and the left, middle and right toggle segments get 1, 2 and
            // 3.
            AddSubClass(new DefaultStateControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)StateControlSubClassId.Default)));

            AddSubClass(new ToggleSetRadioLeftControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)StateControlSubClassId.ToggleLeft)));
            AddSubClass(new ToggleSetRadioMiddleControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)StateControlSubClassId.ToggleMiddle)));
            AddSubClass(new ToggleSetRadioRightControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)StateControlSubClassId.ToggleRight)));
        }

        /// <summary>
        /// Only Default has an explicit value and the rest count up from it, so reordering members
        /// changes the ids passed to AddSubClass.
        /// </summary>
        internal enum StateControlSubClassId
        {
            Default = 0,
            ToggleLeft,
            ToggleMiddle,
            ToggleRight
        }

        /// <summary>
        /// Subclass for ordinary check boxes and radio buttons; it replaces all four check and
        /// radio parts with its own drawing.
        /// </summary>
        class DefaultStateControl : ThemedStateControl
        {
            /// <summary>
            /// Read by the radio parts through a cast of their subclass for every state that is not
            /// checked or Mixed; the check parts never read it.
            /// </summary>
            protected ThemeProp _uncheckProp;

            public DefaultStateControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default", id)
            {
                _uncheckProp = new ThemeProp(_theme);
                // we need a unchecked prop to display the off state 
                _uncheckProp.BorderColor = Color.FromArgb(255, 164, 164, 164);
                // Border and background use the same grey, so the off ring and the off dot share
                // one colour.
                _uncheckProp.BgColor = Color.FromArgb(255, 164, 164, 164);
                _uncheckProp.BgGradient = ThemeGradient.None;
                _uncheckProp.Shape = ShapeType.Circle;
            }

            /// <summary>
            /// Returns this subclass's own part for each of the four radio and check part ids; any
            /// other id falls through to the base class.
            /// </summary>
            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                switch (themeStateControlClassPart)
                {
                    case ThemeStateControlClassPart.RadioRadio:
                        return new MyRadioRadioPart(this);
                    case ThemeStateControlClassPart.RadioFrame:
                        return new MyRadioFramePart(this);
                    case ThemeStateControlClassPart.CheckCheck:
                        return new MyCheckCheckPart(this);
                    case ThemeStateControlClassPart.CheckFrame:
                        return new MyCheckFramePart(this);
                }
                return base.CreatePart(themeStateControlClassPart);
            }

            /// <summary>
            /// Draws the inner dot of a radio button, with a down-left gradient from light to dark
            /// blue when checked.
            /// </summary>
            protected class MyRadioRadioPart : ThemePart
            {
                public MyRadioRadioPart(ThemeSubClass subClass) : base(subClass, "RadioRadioPart")
                {
                    _prop.BorderColor = Color.FromArgb(255, 21, 95, 147);
                    _prop.BgColor = Color.FromArgb(255, 112, 190, 218);
                    _prop.BgGradientColor = Color.FromArgb(255, 21, 95, 147);
                    _prop.BgGradient = ThemeGradient.DownLeft;
                    _prop.Shape = ShapeType.Circle;
                }
                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    ThemeProp drawProp;
                    // As in the check part, CheckedNormal, CheckedHot, CheckedPressed and Mixed use the
                    // checked colours. Every other state falls back to the grey unchecked prop.
                    if (state == ControlState.CheckedNormal || state == ControlState.Mixed ||
                        state == ControlState.CheckedHot || state == ControlState.CheckedPressed)
                    {
                        drawProp = _prop;
                    }
                    else
                    {
                        // The cast relies on this part having been created by
                        // DefaultStateControl.CreatePart, whose subclass owns the grey prop.
                        drawProp = ((DefaultStateControl)_subClass)._uncheckProp;
                    }
                    // For a 20 pixel wide rect this gives 20*2/10 = 4; with integer division any
                    // rect under 5 pixels wide gets no inset at all.
                    int borderWidth = rect.Width * 2 / 10; //magic
                    Rectangle insetRect = ThemeHelper.InsetRect(rect, borderWidth);
                    // Only the background colour goes through StateColor with the current state;
                    // the gradient colour is taken from the prop as it is.
                    Brush gradientBrush = ThemeHelper.CreateBrush(insetRect, drawProp.GetBgGradient(props),
                                                                  IThemeHelper.StateColor(drawProp.GetBgColor(props), state),
                                                                  drawProp.GetBgGradientColor(props));
                    drawer.DrawEllipse(insetRect, gradientBrush);
                }
            }

            /// <summary>
            /// Strokes the radio ring; it sets no colours of its own, so checked states use its
            /// default prop and the others use the grey unchecked border.
            /// </summary>
            protected class MyRadioFramePart : ThemePart
            {
                public MyRadioFramePart(ThemeSubClass subClass) : base(subClass, "RadioFramePart")
                {
                }
                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    ThemeProp drawProp;
                    // Same state test as the dot, so the ring and the dot always switch between
                    // the checked and unchecked props together.
                    if (state == ControlState.CheckedNormal || state == ControlState.Mixed ||
                        state == ControlState.CheckedHot || state == ControlState.CheckedPressed)
                    {
                        drawProp = _prop;
                    }
                    else
                    {
                        drawProp = ((DefaultStateControl)_subClass)._uncheckProp;
                    }
                    // The pen width comes from whichever prop was chosen, so the checked and
                    // unchecked rings can differ in thickness.
                    int borderWidth = drawProp.GetBorderWidth(props);
                    Pen borderPen = new Pen(IThemeHelper.StateColor(drawProp.GetBorderColor(props), state),
                                            borderWidth, ThemeLineStyle.Solid);
                    // The ring uses the full rect while the dot uses the inset one, which places
                    // the dot inside the ring.
                    drawer.DrawEllipse(rect, borderPen);
                }
            }

            /// <summary>
            /// Draws the check mark as a filled shape inside the check box frame, in green with no
            /// border by default.
            /// </summary>
            protected class MyCheckCheckPart : ThemePart
            {
                public MyCheckCheckPart(ThemeSubClass subClass)
                    : base(subClass, "CheckCheckPart")
                {
                    _prop.BorderWidth = 0;
                    _prop.BgColor = Color.Green;
                    _prop.BgGradient = ThemeGradient.None;
                }
                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    // This part draws the mark for the checked states and Mixed. All other
                    // states leave the box empty.
                    if (state != ControlState.CheckedNormal && state != ControlState.Mixed &&
                        state != ControlState.CheckedHot && state != ControlState.CheckedPressed)
                        return;

                    // Insets the mark by a sixth of the width and an eighth of the height; an 18
                    // by 16 box gives a size of 3 by 2 for InsetRect.
                    Size borderSize = new Size(rect.Width / 6, rect.Height / 8);
                    Rectangle insetRect = ThemeHelper.InsetRect(rect, borderSize);
                    // The mark is the theme's registered heart shape, looked up by shape type on
                    // every draw.
                    ThemeShape shape = _theme.Shapes[ShapeType.Heart];

                    int borderWidth = _prop.GetBorderWidth(props);
                    Pen borderPen = new Pen(IThemeHelper.StateColor(_prop.GetBorderColor(props), state),
                                            borderWidth, ThemeLineStyle.Solid);
                    // The brush is laid out over the whole rect rather than the inset one, which
                    // only matters when props supply a gradient, since the constructor sets none.
                    Brush bodyBrush = ThemeHelper.CreateBrush(rect, _prop.GetBgGradient(props),
                                                              IThemeHelper.StateColor(_prop.GetBgColor(props), state),
                                                              _prop.GetBgGradientColor(props));

                    shape.Draw(drawer, insetRect, bodyBrush, borderPen);
                }
            }


            /// <summary>
            /// Draws the box behind the check mark: a rounded white square with a one pixel black
            /// border.
            /// </summary>
            protected class MyCheckFramePart : ThemePart
            {
                public MyCheckFramePart(ThemeSubClass subClass)
                    : base(subClass, "CheckFramePart")
                {
                    _prop.BorderWidth = 1;
                    _prop.BorderColor = Color.Black;
                    _prop.BgColor = Color.White;
                    _prop.BgGradient = ThemeGradient.None;
                }
                /// <summary>
                /// Unlike the check part, this has no state test, so the frame is drawn in every
                /// state, including unchecked.
                /// </summary>
                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    // The corner radius is fixed here and is not read from the props.
                    int cornerRadius = 3;

                    int borderWidth = _prop.GetBorderWidth(props);
                    Pen borderPen = new Pen(IThemeHelper.StateColor(_prop.GetBorderColor(props), state),
                                            borderWidth, ThemeLineStyle.Solid);
                    Brush bodyBrush = ThemeHelper.CreateBrush(rect, _prop.GetBgGradient(props),
                                                              IThemeHelper.StateColor(_prop.GetBgColor(props), state),
                                                              _prop.GetBgGradientColor(props));

                    ThemeHelper.DrawShape(drawer, rect, cornerRadius, bodyBrush, borderPen);
                }
            }
        }

        /// <summary>
        /// Shared base for the three toggle-set segments. It holds the On and Off colours and the
        /// corner radius that the segments' background parts read through a cast of their subclass.
        /// </summary>
        class BaseToggleSetStateControl : ThemedStateControl
        {
            /// <summary>
            /// These fields are public so that the nested background parts and DrawBorder can reach
            /// them.
            /// </summary>
            public ThemeProp ToggleSetOnProps;
            public ThemeProp ToggleSetOffProps;
            public int ToggleSetRadius;

            public BaseToggleSetStateControl(ThemeClass themeClass, string name, ThemeSubClassId id)
                : base(themeClass, name, id)
            {
                ToggleSetOnProps = new ThemeProp(_theme);
                ToggleSetOffProps = new ThemeProp(_theme);

                // This is a virtual call made from the base constructor, so a derived override
                // such as the middle segment's runs before its own constructor body. It can work
                // only because both props are created just above.
                SetToggleSetProps();
            }

            /// <summary>
            /// Hot fills with a flat grey (188). Other states fill white fading down to light grey.
            /// Both use a one pixel grey (153) border, and the radius is 6.
            /// </summary>
            protected virtual void SetToggleSetProps()
            {
                ToggleSetOnProps.BgColor = new ThemeColorRef(Color.FromArgb(255, 188, 188, 188));
                ToggleSetOnProps.BgGradient = ThemeGradient.None;
                ToggleSetOnProps.BorderColor = new ThemeColorRef(Color.FromArgb(255, 153, 153, 153));
                ToggleSetOnProps.BorderWidth = 1;

                ToggleSetOffProps.BgColor = new ThemeColorRef(Color.FromArgb(255, 253, 253, 253));
                ToggleSetOffProps.BgGradient = ThemeGradient.Down;
                ToggleSetOffProps.BgGradientColor = new ThemeColorRef(Color.FromArgb(255, 231, 231, 231));
                ToggleSetOffProps.BorderColor = new ThemeColorRef(Color.FromArgb(255, 153, 153, 153));
                ToggleSetOffProps.BorderWidth = 1;

                ToggleSetRadius = 6;
            }

            /// <summary>
            /// Fills and strokes a path that the caller has already built; rect only lays out the
            /// gradient brush.
            /// </summary>
            public virtual void DrawBorder(ShapeDrawer drawer, Rectangle rect, DrawingPath path, ThemeProp props, ControlState state)
            {
                ThemeProp drawProp;
                // Only Hot uses the On colours. Every other state, including CheckedNormal,
                // draws with the Off props, so hover is the only state that shows the darker fill
                // here.
                if (state == ControlState.Hot)
                {
                    drawProp = ToggleSetOnProps;
                }
                else
                {
                    drawProp = ToggleSetOffProps;
                }
                // Both the fill and the border colour pass through StateColor with the real state,
                // even though the prop choice itself depends only on Hot.
                Brush gradientBrush = ThemeHelper.CreateBrush(rect, drawProp.GetBgGradient(props),
                                                              IThemeHelper.StateColor(drawProp.GetBgColor(props), state),
                                                              drawProp.GetBgGradientColor(props));
                int borderWidth = drawProp.GetBorderWidth(props);
                Pen borderPen = new Pen(IThemeHelper.StateColor(drawProp.GetBorderColor(props), state),
                                        borderWidth, ThemeLineStyle.Solid);
                ThemeHelper.DrawShape(drawer, path, gradientBrush, borderPen);
            }

            /// <summary>
            /// Background gets a segment-specific part, and the four check and radio ids get
            /// EmptyPart, so a toggle segment shows only its shaped background.
            /// </summary>
            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                switch (themeStateControlClassPart)
                {
                    case ThemeStateControlClassPart.Background:
                        return new BaseBackgroundPart(this);
                    case ThemeStateControlClassPart.CheckFrame:
                    case ThemeStateControlClassPart.CheckCheck:
                    case ThemeStateControlClassPart.RadioFrame:
                    case ThemeStateControlClassPart.RadioRadio:
                        return new EmptyPart(this);
                }
                return base.CreatePart(themeStateControlClassPart);
            }

            /// <summary>
            /// Draws the first entry of _parts in the Normal state, ignoring the state and props
            /// passed in.
            /// </summary>
            public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                _parts[0].Draw(drawer, rect, ControlState.Normal);
            }

            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                switch (rectType)
                {
                    // Only the client rect is handed to the base class for adjustment.
                    case ThemeRect.Client:
                        return base.GetRect(rectType, rect, props);
                    default:
                        // we don't need the text rect adjustment stuff.
                        return rect;
                }
            }

            /// <summary>
            /// Transparent by default. It draws only when a derived class returns a border path,
            /// and it hands the colour choice to the owning subclass.
            /// </summary>
            protected class BaseBackgroundPart : ThemePart
            {
                public BaseBackgroundPart(ThemeSubClass subClass)
                    : base(subClass, "BackgroundPart")
                {
                    _prop.BgColor = Color.Transparent;
                    _prop.BorderColor = Color.Transparent;
                }

                /// <summary>
                /// The null default makes Draw do nothing, so each segment must override this to
                /// appear.
                /// </summary>
                protected virtual DrawingPath GetBorderPath(Rectangle rect, ThemeProp props)
                {
                    return null;
                }

                protected virtual DrawingPath GetShadowPath(Rectangle rect, ThemeProp props)
                {
                    return null;
                }

                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    DrawingPath borderPath = GetBorderPath(rect, props);
                    // The cast requires this part to belong to a BaseToggleSetStateControl, which
                    // holds because only those subclasses create it.
                    if (borderPath != null)
                        ((BaseToggleSetStateControl)_subClass).DrawBorder(drawer, rect, borderPath, props, state);
                }
            }

            /// <summary>
            /// Used for parts that a toggle segment must not show; its Draw does nothing in any
            /// state.
            /// </summary>
            protected class EmptyPart : ThemePart
            {
                public EmptyPart(ThemeSubClass subClass)
                    : base(subClass, "EmptyPart")
                {
                }
                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                }

            }
        }

        /// <summary>
        /// Leftmost segment: rounded corners on the left side and square corners on the right.
        /// </summary>
        class ToggleSetRadioLeftControl : BaseToggleSetStateControl
        {
            public ToggleSetRadioLeftControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Toggle Set - left", id)
            {
            }

            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                switch (themeStateControlClassPart)
                {
                    case ThemeStateControlClassPart.Background:
                        return new MyBackgroundPart(this);
                }
                return base.CreatePart(themeStateControlClassPart);
            }

            protected class MyBackgroundPart : BaseBackgroundPart
            {
                public MyBackgroundPart(ThemeSubClass subClass) : base(subClass)
                {
                }

                protected override DrawingPath GetBorderPath(Rectangle rect, ThemeProp props)
                {
                    int borderWidth = _prop.GetBorderWidth(props);
                    int radius = ((BaseToggleSetStateControl)_subClass).ToggleSetRadius * 2; // because it's a radius, but we need diameter
                    int left, top, width, height;
                    // AdjustBorderRect turns rect and the border width into the coordinates the
                    // path is built on.
                    IThemeHelper.AdjustBorderRect(rect, borderWidth, out left, out top, out width, out height);

                    DrawingPath borderPath = new DrawingPath();
                    borderPath.StartFigure();
                    // The arc angles are in degrees. With left 0, top 0, width 40, height 20 and a
                    // diameter of 12, this arc sits in box (0, 8, 12, 12) and runs from the bottom
                    // round to the left. The next arc in (0, 0, 12, 12) runs from the left up to
                    // the top. The line then drops down the right edge at x 40, and CloseFigure
                    // returns along the bottom to the first arc's start.
                    borderPath.AddArc(left, top + height - radius, radius, radius, 90, 90);
                    borderPath.AddArc(left, top, radius, radius, 180, 90);
                    borderPath.AddLine(left + width, top, left + width, top + height);
                    borderPath.CloseFigure();
                    return borderPath;
                }
            }
        }

        /// <summary>
        /// Middle segment: square on all four corners.
        /// </summary>
        class ToggleSetRadioMiddleControl : BaseToggleSetStateControl
        {
            public ToggleSetRadioMiddleControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Toggle Set - middle", id)
            {
            }

            /// <summary>
            /// Keeps the base colours but sets the radius to 0. This runs from the base
            /// constructor, before this class's constructor body.
            /// </summary>
            protected override void SetToggleSetProps()
            {
                base.SetToggleSetProps();
                ToggleSetRadius = 0;
            }

            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                switch (themeStateControlClassPart)
                {
                    case ThemeStateControlClassPart.Background:
                        return new MyBackgroundPart(this);
                }
                return base.CreatePart(themeStateControlClassPart);
            }

            protected class MyBackgroundPart : BaseBackgroundPart
            {
                public MyBackgroundPart(ThemeSubClass subClass)
                    : base(subClass)
                {
                }

                protected override DrawingPath GetBorderPath(Rectangle rect, ThemeProp props)
                {
                    int borderWidth = _prop.GetBorderWidth(props);
                    int radius = ((BaseToggleSetStateControl)_subClass).ToggleSetRadius * 2; // because it's a radius, but we need diameter
                    int left, top, width, height;
                    IThemeHelper.AdjustBorderRect(rect, borderWidth, out left, out top, out width, out height);

                    DrawingPath borderPath = new DrawingPath();
                    borderPath.StartFigure();
                    // Goes up the left edge, across the top and down the right edge; CloseFigure
                    // supplies the bottom edge, giving a plain rectangle.
                    borderPath.AddLine(left, top + height, left, top);
                    borderPath.AddLine(left, top, left + width, top);
                    borderPath.AddLine(left + width, top, left + width, top + height);
                    borderPath.CloseFigure();
                    return borderPath;
                }
            }
        }

        /// <summary>
        /// Rightmost segment: rounded corners on the right side and square corners on the left.
        /// </summary>
        class ToggleSetRadioRightControl : BaseToggleSetStateControl
        {
            public ToggleSetRadioRightControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Toggle Set - right", id)
            {
            }

            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                switch (themeStateControlClassPart)
                {
                    case ThemeStateControlClassPart.Background:
                        return new MyBackgroundPart(this);
                }
                return base.CreatePart(themeStateControlClassPart);
            }

            protected class MyBackgroundPart : BaseBackgroundPart
            {
                public MyBackgroundPart(ThemeSubClass subClass) : base(subClass)
                {
                }

                protected override DrawingPath GetBorderPath(Rectangle rect, ThemeProp props)
                {
                    int borderWidth = _prop.GetBorderWidth(props);
                    int radius = ((BaseToggleSetStateControl)_subClass).ToggleSetRadius * 2; // because it's a radius, but we need diameter
                    int left, top, width, height;
                    IThemeHelper.AdjustBorderRect(rect, borderWidth, out left, out top, out width, out height);

                    DrawingPath borderPath = new DrawingPath();
                    borderPath.StartFigure();
                    // With left 0, top 0, width 40, height 20 and a diameter of 12, the top-right
                    // arc in box (28, 0, 12, 12) runs from the top round to the right. The
                    // bottom-right arc in (28, 8, 12, 12) runs from the right down to the bottom.
                    // The line then climbs the left edge, and CloseFigure joins the top back to
                    // the first arc.
                    borderPath.AddArc(left + width - radius, top, radius, radius, 270, 90);
                    borderPath.AddArc(left + width - radius, top + height - radius, radius, radius, 0, 90);
                    borderPath.AddLine(left, top + height, left, top);
                    borderPath.CloseFigure();
                    return borderPath;
                }
            }
        }
    }

}
