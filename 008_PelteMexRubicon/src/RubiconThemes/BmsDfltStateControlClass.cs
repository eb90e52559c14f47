/*
 * Supplies the check box and radio button look: one subclass with a transparent background part,
 * plus class-level parts for the check frame, check mark, radio frame and radio dot. The four
 * class parts take their properties from BmsDfltTheme and share one routine that builds a
 * state-adjusted brush and pen. Frames are drawn in every state, while the mark and dot are drawn
 * only in checked states.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Atom;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.RubiconThemes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.RubiconThemes;

	public class BmsDfltStateControlClass : ThemeStateControlClass
	{
		public BmsDfltStateControlClass(Theme theme)
			: base(theme)
		{
			_supportsStyleSet = true;
			AddSubClass(new DfltStateControl(this, new ThemeSubClassId(default(ThemeSubClassGroup), 0, 0)));
		}

		/// <summary>
		/// Maps the four check and radio parts to the classes below and sends every other part
		/// value to the base implementation.
		/// </summary>
		protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
		{
			switch (themeStateControlClassPart)
			{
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

		private class DfltStateControl : ThemedStateControl
		{
			public DfltStateControl(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Default Check Box", id)
			{
			}

			/// <summary>
			/// Only the Background part is created for the subclass; every other part value gets
			/// null here.
			/// </summary>
			protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
			{
				if (themeStateControlClassPart == ThemeStateControlClassPart.Background)
					 return new BackgroundPart(this);

				return null;
			}

			/// <summary>
			/// Draws nothing for the control as a whole, so any visible output has to go through
			/// the parts.
			/// </summary>
			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
			}

			private class BackgroundPart : ThemePart
			{
				public BackgroundPart(ThemeSubClass subClass) : base(subClass, "BackgroundPart")
				{
					// Both fill and border are transparent, so the background part paints nothing
					// visible.
					_prop.BgColor = (ThemeColorRef)Color.Transparent;
					_prop.BorderColor = (ThemeColorRef)Color.Transparent;
				}
			}
		}

		private class DfltStatePart : ThemePart
		{
			public DfltStatePart(ThemeClass themeClass, string name)
				: base(themeClass, name)
			{
			}

			/// <summary>
			/// Builds the fill brush and border pen for a part, or sets both to null when nothing
			/// should be drawn; each Draw below returns early on a null brush.
			/// </summary>
			protected void GetCheckBrushAndPen(ControlState state, bool isFrame, Rectangle rect, out Brush bgBrush, out Pen borderPen)
			{
				// Frames always get a brush. Marks get one only in CheckedNormal, CheckedHot or
				// CheckedFocus, so for example a Normal state yields nulls and no mark.
				if (!isFrame && state != ControlState.CheckedNormal && state != ControlState.CheckedHot && state != ControlState.CheckedNormal && state != ControlState.CheckedFocus)
				{
					bgBrush = null;
					borderPen = null;
					return;
				}

				Color color = (Color)_prop.BgColor;
				Color color2 = (Color)_prop.BorderColor;
				ThemeGradient gradient = (ThemeGradient)_prop.BgGradient;

				// Only fill and border colors are adjusted for the state; the gradient's second
				// color below is used as stored.
				color = IThemeHelper.StateColor(color, state);
				color2 = IThemeHelper.StateColor(color2, state);

				// With a gradient, the brush spans rect from the state-adjusted fill color to
				// BgGradientColor.
				if (gradient == ThemeGradient.None)
					bgBrush = new Brush(color);
				else
					bgBrush = ThemeHelper.CreateBrush(rect, gradient, color, (Color)_prop.BgGradientColor);

				// The cast truncates a fractional BorderWidth to a whole pixel count.
				borderPen = new Pen(color2, (int)_prop.BorderWidth, ThemeLineStyle.Solid);
			}
		}

		private class DfltCheckFramePart : DfltStatePart
		{
			public DfltCheckFramePart(ThemeClass themeClass)
				: base(themeClass, "CheckFramePart")
			{
				// Replaces the property object made by the base constructor with the one
				// BmsDfltTheme exposes. The cast throws InvalidCastException if the theme is any
				// other type.
				_prop = ((BmsDfltTheme)_theme).CheckFrameProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				int cornerRadius = ((BmsDfltTheme)_theme).CheckFrameRadius;
				Brush bgBrush;
				Pen borderPen;

				GetCheckBrushAndPen(state, true, rect, out bgBrush, out borderPen);

				if (bgBrush == null)
					return;

				ThemeHelper.DrawShape(drawer, rect, cornerRadius, bgBrush, borderPen);
			}

			public override int GetPartThickness()
			{
				// Border width plus 3; a 2-wide border gives 5.
				return (int)(((BmsDfltTheme)_theme).CheckFrameProps.BorderWidth) + 3;
			}
		}

		private class DfltCheckCheckPart : DfltStatePart
		{
			public DfltCheckCheckPart(ThemeClass themeClass)
				: base(themeClass, "CheckCheckPart")
			{
				_prop = ((BmsDfltTheme)_theme).CheckCheckProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// The check mark outline comes from the theme's shape table, not from _prop.
				ThemeShape shape = _theme.Shapes[ShapeType.Checkmark];
				Brush bgBrush;
				Pen borderPen;

				GetCheckBrushAndPen(state, false, rect, out bgBrush, out borderPen);

				if (bgBrush == null)
					return;

				shape.Draw(drawer, rect, bgBrush, borderPen);
			}
		}

		private class DfltRadioFramePart : DfltStatePart
		{
			public DfltRadioFramePart(ThemeClass themeClass)
				: base(themeClass, "RadioFramePart")
			{
				_prop = ((BmsDfltTheme)_theme).RadioFrameProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// The radio frame uses CheckFrameRadius as its capsule radius.
				int cornerRadius = ((BmsDfltTheme)_theme).CheckFrameRadius;
				Brush bgBrush;
				Pen borderPen;
				GetCheckBrushAndPen(state, true, rect, out bgBrush, out borderPen);

				if (bgBrush == null)
					return;

				DrawingPath path = ThemeHelper.Capsule(rect, cornerRadius);

				// When Capsule returns no path, nothing is drawn.
				if (path == null)
					 return;
				ThemeHelper.DrawShape(drawer, path, bgBrush, borderPen);
			}

			public override int GetPartThickness()
			{
				// Border width plus 5; a 2-wide border gives 7.
				return (int)(((BmsDfltTheme)_theme).RadioFrameProps.BorderWidth) + 5;
			}
		}

		private class DfltRadioCheckPart : DfltStatePart
		{
			private const int BorderWidth = 1;

			public DfltRadioCheckPart(ThemeClass themeClass)
				: base(themeClass, "RadioCheckPart")
			{
				_prop = ((BmsDfltTheme)_theme).RadioCheckProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				Brush bgBrush;
				Pen borderPen;

				GetCheckBrushAndPen(state, false, rect, out bgBrush, out borderPen);

				if (bgBrush == null)
					return;

				// The constant 1 goes where the radio frame passes its corner radius.
				DrawingPath path = ThemeHelper.Capsule(rect, DfltRadioCheckPart.BorderWidth);
				
				if (path == null)
					 return;
				ThemeHelper.DrawShape(drawer, path, bgBrush, borderPen);
			}
		}
	}
