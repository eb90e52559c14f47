/*
 * Draws the Compass theme's check boxes and radio buttons. The class creates the check-frame,
 * check-mark, radio-frame and radio-dot parts itself. Its single subclass only supplies a
 * transparent background and has an empty Draw. Each part takes its props from CompassTheme and
 * gets its brush and pen from the shared GetCheckBrushAndPen. Marks get a brush only in pressed,
 * checked or mixed states. Check frames are rounded shapes, radio frames and dots are capsules,
 * and the check mark uses the theme's Checkmark shape.
 */
using System.Drawing;

using PelteMex.Themes;

using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Rubicon.Themes;

using PelteMex.Core;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes {
	public class CompassStateControlClass : ThemeStateControlClass {
		public CompassStateControlClass(Theme theme) : base(theme, null) {
			_supportsStyleSet = true;
			AddSubClass(new DfltStateControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		/// <summary>
		/// Any part other than these four is left to the base class.
		/// </summary>
		protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart) {
			switch(themeStateControlClassPart) {
				case ThemeStateControlClassPart.CheckFrame:
					return new DfltCheckFramePart(this);

				case ThemeStateControlClassPart.CheckCheck:
					return new DfltCheckCheckPart(this);

				case ThemeStateControlClassPart.RadioFrame:
					return new DfltRadioFramePart(this);

				case ThemeStateControlClassPart.RadioRadio:
					return new DfltRadioCheckPart(this);

				default:
					return base.CreatePart(themeStateControlClassPart);
			}
		}

		private class DfltStateControl : ThemedStateControl {
			public DfltStateControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Check Box", id) {
			}

			protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart) {
				// Only the background part is created here, and null is returned for every other
				// part.
				if(themeStateControlClassPart == ThemeStateControlClassPart.Background) {
					return new BackgroundPart(this);
				}

				return null;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) {
			}

			private class BackgroundPart : ThemePart {
				public BackgroundPart(ThemeSubClass subClass) : base(subClass, "BackgroundPart") {
					// A transparent fill and border leave whatever lies behind the control
					// visible.
					_prop.BgColor = new ThemeColorRef(Color.Transparent);
					_prop.BorderColor = new ThemeColorRef(Color.Transparent);
				}
			}
		}

		private class DfltStatePart : ThemePart {
			public DfltStatePart(ThemeClass themeClass, string name) : base(themeClass, name) {
			}

			/// <summary>
			/// Gives null for both outputs when a mark (isFrame false) is in any state other than
			/// Pressed, CheckedNormal, Mixed or MixedPressed. Callers treat null as "draw nothing".
			/// Otherwise both colours pass through StateColor for the state. The fill is solid when
			/// there is no gradient, or a gradient across rect from BgColor to BgGradientColor. The
			/// pen is solid at the prop's border width.
			/// </summary>
			public void GetCheckBrushAndPen(ControlState state, bool isFrame, Rectangle rect, out Brush bgBrush, out Pen borderPen) {
				if(!isFrame && (state != ControlState.Pressed) && (state != ControlState.CheckedNormal)
				&& (state != ControlState.Mixed) && (state != ControlState.MixedPressed)) {
					bgBrush = null;
					borderPen = null;
					return;
				}

				Color bgColor = _prop.BgColor;
				Color borderColor = _prop.BorderColor;
				ThemeGradient bgGradient = _prop.BgGradient;

				bgColor = IThemeHelper.StateColor(bgColor, state);
				borderColor = IThemeHelper.StateColor(borderColor, state);

				if(bgGradient == ThemeGradient.None) {
					bgBrush = new Brush(bgColor);
				} else {
					bgBrush = ThemeHelper.CreateBrush(rect, bgGradient, bgColor, _prop.BgGradientColor);
				}

				borderPen = new Pen(borderColor, _prop.BorderWidth, ThemeLineStyle.Solid);
			}
		}

		private class DfltCheckFramePart : DfltStatePart {
			public DfltCheckFramePart(ThemeClass themeClass) : base(themeClass, "CheckFramePart") {
				_prop = ((CompassTheme)_theme).CheckFrameProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) {
				int radius = ((CompassTheme)_theme).CheckFrameRadius;

				GetCheckBrushAndPen(state, true, rect, out Brush bgBrush, out Pen borderPen);
				if(bgBrush == null) {
					return;
				}

				ThemeHelper.DrawShape(drawer, rect, radius, bgBrush, borderPen);
			}

			public override int GetPartThickness() {
				// The thickness is the frame's border width, truncated to int, plus 3; for
				// example, border 1 gives 4. Radio frames add 5 instead.
				return (int)((CompassTheme)_theme).CheckFrameProps.BorderWidth + 3;
			}
		}

		private class DfltCheckCheckPart : DfltStatePart {
			public DfltCheckCheckPart(ThemeClass themeClass) : base(themeClass, "CheckCheckPart") {
				_prop = ((CompassTheme)_theme).CheckCheckProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) {
				ThemeShape themeShape = _theme.Shapes[ShapeType.Checkmark];

				// In an unchecked state no brush is returned, so no check mark is drawn.
				GetCheckBrushAndPen(state, false, rect, out Brush bgBrush, out Pen borderPen);
				if(bgBrush == null) {
					return;
				}

				themeShape.Draw(drawer, rect, bgBrush, borderPen);
			}
		}

		private class DfltRadioFramePart : DfltStatePart {
			public DfltRadioFramePart(ThemeClass themeClass) : base(themeClass, "RadioFramePart") {
				_prop = ((CompassTheme)_theme).RadioFrameProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) {
				int radius = ((CompassTheme)_theme).CheckFrameRadius;

				GetCheckBrushAndPen(state, true, rect, out Brush bgBrush, out Pen borderPen);
				if(bgBrush == null) {
					return;
				}

				// When Capsule returns null, the frame is skipped and nothing is drawn.
				DrawingPath path = ThemeHelper.Capsule(rect, radius);
				if(path == null) {
					return;
				}

				ThemeHelper.DrawShape(drawer, path, bgBrush, borderPen);
			}

			public override int GetPartThickness() {
				return (int)((CompassTheme)_theme).RadioFrameProps.BorderWidth + 5;
			}
		}

		private class DfltRadioCheckPart : DfltStatePart {
			const int BorderWidth = 1;

			public DfltRadioCheckPart(ThemeClass themeClass) : base(themeClass, "RadioCheckPart") {
				_prop = ((CompassTheme)_theme).RadioCheckProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) {
				GetCheckBrushAndPen(state, false, rect, out Brush bgBrush, out Pen borderPen);
				if(bgBrush == null) {
					return;
				}

				// The dot follows the same rule: no path means nothing is drawn.
				DrawingPath path = ThemeHelper.Capsule(rect, BorderWidth);
				if(path == null) {
					return;
				}

				ThemeHelper.DrawShape(drawer, path, bgBrush, borderPen);
			}
		}
	}
}
