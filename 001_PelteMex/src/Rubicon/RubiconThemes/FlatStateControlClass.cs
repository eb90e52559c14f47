/*
 * Supplies flat-theme drawing for check boxes and radio buttons. The class-level CreatePart builds
 * four parts: check frame, check mark, radio frame and radio mark. Any other part falls back to
 * the base class. Each part's constructor replaces its _prop with a props object read from the
 * owning FlatTheme, so _theme must be a FlatTheme or the casts throw InvalidCastException. All
 * four parts get their brush and pen from DfltStatePart.GetCheckBrushAndPen, which returns nulls
 * to skip drawing marks in unlisted states. The subclass draws nothing itself and supplies only a
 * transparent background part.
 */
using PelteMex.Themes;
using System.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Core;
using PelteMex.Rubicon.Themes;
using System.Drawing.Drawing2D;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class FlatStateControlClass : ThemeStateControlClass
	{
		public FlatStateControlClass(Theme theme) : base(theme)
		{
			_supportsStyleSet = true;
			AddSubClass(new DfltStateControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		/// <summary>
		/// Only these four parts are built here; each new part object reads its props from the
		/// theme at construction.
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
			/// The subclass supplies only the Background part and returns null for every other
			/// part.
			/// </summary>
			protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
			{
				switch (themeStateControlClassPart)
				{
					case ThemeStateControlClassPart.Background:
						return new BackgroundPart(this);
				}
				return null;
			}

			/// <summary>
			/// Draws nothing; this subclass paints no shape of its own.
			/// </summary>
			public override void Draw(PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
			}

			private class BackgroundPart : ThemePart
			{
				public BackgroundPart(ThemeSubClass subClass)
					: base(subClass, "BackgroundPart")
				{
					// Both colors are transparent.
					_prop.BgColor = Color.Transparent;
					_prop.BorderColor = Color.Transparent;
				}
			}
		}

		/// <summary>
		/// Shared base of the four check and radio parts; the name argument becomes the part's name
		/// in ThemePart.
		/// </summary>
		private class DfltStatePart : ThemePart
		{
			public DfltStatePart(ThemeClass themeClass, string name)
				: base(themeClass, name)
			{
			}

			/// <summary>
			/// Frames always get a brush and pen; marks get them only in the CheckedNormal, Mixed,
			/// Disabled and MixedDisabled states.
			/// </summary>
			public void GetCheckBrushAndPen(ControlState state, bool isFrame, Rectangle rect,
				out PelteMex.Rubicon.Drawing.Shapes.Brush bgBrush, out PelteMex.Rubicon.Drawing.Shapes.Pen borderPen)
			{
				// Frames always pass. A mark passes only in the four listed states. For example, a
				// mark in ControlState.Normal gets null brush and pen, while a frame in Normal
				// goes on to build both.
				if (!isFrame && state != ControlState.CheckedNormal && state != ControlState.Mixed &&
					state != ControlState.Disabled && state != ControlState.MixedDisabled)
				{
					bgBrush = null;
					borderPen = null;
					return;
				}

				Color bgColor = _prop.BgColor;
				Color borderColor = _prop.BorderColor;
				ThemeGradient bgGradient = _prop.BgGradient;

				// Both colors are adjusted for the state before any brush or pen is made.
				bgColor = IThemeHelper.StateColor(bgColor, state);
				borderColor = IThemeHelper.StateColor(borderColor, state);
				// Without a gradient the brush is solid. With one, it spans rect from the
				// state-adjusted bgColor to BgGradientColor, and only the start color is adjusted.
				if (bgGradient == ThemeGradient.None)
				{
					bgBrush = new PelteMex.Rubicon.Drawing.Shapes.Brush(bgColor);
				}
				else
				{
					bgBrush = ThemeHelper.CreateBrush(rect, bgGradient, bgColor, _prop.BgGradientColor);
				}
				// The pen is always solid and takes its width from the part's props.
				borderPen = new PelteMex.Rubicon.Drawing.Shapes.Pen(borderColor, _prop.BorderWidth, ThemeLineStyle.Solid);
			}
		}

		private class DfltCheckFramePart : DfltStatePart
		{
			/// <summary>
			/// The constructor swaps _prop for FlatTheme.CheckFrameProps; this needs _theme to be a
			/// FlatTheme.
			/// </summary>
			public DfltCheckFramePart(ThemeClass themeClass)
				: base(themeClass, "CheckFramePart")
			{
				// from _theme
				_prop = ((FlatTheme)_theme).CheckFrameProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// The corner radius comes from the theme, not from the part's props.
				int radius = ((FlatTheme)_theme).CheckFrameRadius;

				PelteMex.Rubicon.Drawing.Shapes.Brush bgBrush;
				PelteMex.Rubicon.Drawing.Shapes.Pen borderPen;
				// Passing true means the state never suppresses the frame.
				GetCheckBrushAndPen(state, true, rect, out bgBrush, out borderPen);
				if (bgBrush == null)
					return;

				ThemeHelper.DrawShape(drawer, rect, radius, bgBrush, borderPen);
			}

			public override int GetPartThickness()
			{
				// Thickness is border width plus 3; for example, a border width of 1 gives 4.
				return ((FlatTheme)_theme).CheckFrameProps.BorderWidth + 3;
			}
		}

		private class DfltCheckCheckPart : DfltStatePart
		{
			public DfltCheckCheckPart(ThemeClass themeClass)
				: base(themeClass, "CheckCheckPart")
			{
				// from _theme
				_prop = ((FlatTheme)_theme).CheckCheckProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// The checkmark outline is looked up in the theme's shape table, keyed by
				// ShapeType.Checkmark.
				ThemeShape themeShape = _theme.Shapes[ShapeType.Checkmark];
				// not drawn when Normal
				PelteMex.Rubicon.Drawing.Shapes.Brush bgBrush;
				PelteMex.Rubicon.Drawing.Shapes.Pen borderPen;
				// Passing false means only CheckedNormal, Mixed, Disabled and MixedDisabled draw
				// the mark.
				GetCheckBrushAndPen(state, false, rect, out bgBrush, out borderPen);
				if (bgBrush == null)
					return;

				themeShape.Draw(drawer, rect, bgBrush, borderPen);
			}
		}

		private class DfltRadioFramePart : DfltStatePart
		{
			public DfltRadioFramePart(ThemeClass themeClass)
				: base(themeClass, "RadioFramePart")
			{
				// from _theme
				_prop = ((FlatTheme)_theme).RadioFrameProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// The radio frame reuses CheckFrameRadius; no radius specific to radio buttons is
				// read.
				int radius = ((FlatTheme)_theme).CheckFrameRadius;

				PelteMex.Rubicon.Drawing.Shapes.Brush bgBrush;
				PelteMex.Rubicon.Drawing.Shapes.Pen borderPen;
				GetCheckBrushAndPen(state, true, rect, out bgBrush, out borderPen);
				if (bgBrush == null)
					return;

				// Capsule can yield null, and then nothing is drawn.
				var shape = ThemeHelper.Capsule(rect, radius);
				if (shape == null)
					return;
				ThemeHelper.DrawShape(drawer, shape, bgBrush, borderPen);
			}

			public override int GetPartThickness()
			{
				// Border width plus 5; for example, width 1 gives 6, two more than the check
				// frame.
				return ((FlatTheme)_theme).RadioFrameProps.BorderWidth + 5;
			}
		}

		private class DfltRadioCheckPart : DfltStatePart
		{
			/// <summary>
			/// Passed to Capsule as its second argument. The pen width still comes from
			/// RadioCheckProps.BorderWidth.
			/// </summary>
			private const int BorderWidth = 1;

			public DfltRadioCheckPart(ThemeClass themeClass)
				: base(themeClass, "RadioCheckPart")
			{
				// from _theme
				_prop = ((FlatTheme)_theme).RadioCheckProps;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// not drawn when Normal
				PelteMex.Rubicon.Drawing.Shapes.Brush bgBrush;
				PelteMex.Rubicon.Drawing.Shapes.Pen borderPen;
				GetCheckBrushAndPen(state, false, rect, out bgBrush, out borderPen);
				if (bgBrush == null)
					return;

				// The mark's capsule uses the constant instead of the theme's frame radius, and a
				// null shape skips drawing.
				var shape = ThemeHelper.Capsule(rect, BorderWidth);
				if (shape == null)
					return;
				ThemeHelper.DrawShape(drawer, shape, bgBrush, borderPen);
			}
		}
	}
}
