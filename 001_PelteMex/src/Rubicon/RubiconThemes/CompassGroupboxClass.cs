/*
 * Supplies the Compass theme's group box looks. The default style paints a rounded body and a
 * rounded title band on top of it. It places the caption text and the client area using sizes
 * derived from the title font. The hidden style paints neither frame nor caption. The public Draw
 * reads the font size, border width and theme radius and passes them to a private Draw, while
 * DrawPreview passes fixed small values instead. GetRect changes only the client rectangle.
 */
using System;
using System.Drawing;

using PelteMex.Themes;

using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;

using PelteMex.Core;

namespace PelteMex.Rubicon.RubiconThemes {
	public class CompassGroupboxClass : ThemeGroupboxClass {
		public CompassGroupboxClass(Theme theme) : base(theme, null) {
			AddSubClass(new DfltGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
			AddSubClass(new HiddenGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.System, 1, 0)));
		}

		private class DfltGroupbox : ThemedGroupbox {
			const int _margin = 5;
			ThemeProp _titleProp;

			public DfltGroupbox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Group Box", id) {
				_prop = ((CompassTheme)_theme).GroupboxBodyProps;
				_titleProp = ((CompassTheme)_theme).GroupboxProps;
			}

			private void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, int txtSize, int borderWidth, int borderRadius) {
				// The title band's height grows with the font size using integer math; for
				// example, font size 12 gives 12 * 5 / 2 = 30.
				int titleHeight = txtSize * _margin / 2;

				Rectangle titleRect = rect;
				titleRect.Height = titleHeight;

				Rectangle bodyRect = rect;
				// The body starts one border width above the title band's bottom, so their
				// outlines overlap. With a title height of 30 and a border of 1, the body starts
				// 29 down. Reducing the height by the same amount keeps the body's bottom at
				// rect.Bottom.
				bodyRect.Y += titleHeight - borderWidth;
				bodyRect.Height -= titleHeight - borderWidth;

				// The body is drawn first and the title band second, so the title band's outline
				// is painted over the overlapping border.
				DrawingPath path = ThemeHelper.RoundRect(bodyRect, ThemeHelper.RoundRectLocation.Bottom, borderRadius, borderWidth);
				ThemeHelper.DrawThemeShape(drawer, path, _prop, props, state);

				path = ThemeHelper.RoundRect(titleRect, ThemeHelper.RoundRectLocation.Top, borderRadius, borderWidth);
				ThemeHelper.DrawThemeShape(drawer, path, _titleProp, props, state);
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) {
				int txtSize = _titleProp.GetFontSize(props);
				int borderWidth = _prop.GetBorderWidth(props);
				int borderRadius = ((CompassTheme)_theme).GroupboxRadius;

				Draw(drawer, rect, props, state, txtSize, borderWidth, borderRadius);
			}

			public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) {
				// The preview uses font size 5, border 1 and radius 2 instead of theme values, so
				// the title band is 5 * 5 / 2 = 12 high.
				Draw(drawer, rect, props, state, 5, 1, 2);
			}

			public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text) {
				int txtSize = _titleProp.GetFontSize(props);

				int borderRadius = ((CompassTheme)_theme).GroupboxRadius;

				// The text keeps one radius clear of the rounded corners on each side. It is also
				// inset by a quarter of the font size at the top and again at the bottom.
				rect.X += borderRadius;
				rect.Width -= borderRadius * 2;

				rect.Y += txtSize / 4;
				rect.Height -= txtSize / 2;

				// The caption always draws in the Normal state, whatever state the group box is
				// in.
				ThemeHelper.DrawThemeText(drawer, text, rect, _titleProp, props, ControlState.Normal);
			}

			public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props) {
				if(rectType == ThemeRect.Client) {
					int titleHeight = _titleProp.GetFontSize(props) * _margin / 2;
					int borderWidth = _titleProp.GetBorderWidth(props);

					// Three sides use the larger of half the theme radius and the border width,
					// and the remaining side uses the title height plus 2. For example, radius 6,
					// border 1 and font 12 give insets of 3 and 32.
					int inset = Math.Max(((CompassTheme)_theme).GroupboxRadius / 2, borderWidth);
					return ThemeHelper.InsetRect(rect, inset, inset, titleHeight + 2, inset);
				}

				return rect;
			}
		}

		private class HiddenGroupbox : ThemedGroupbox {
			public HiddenGroupbox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Hidden Group Box", id) {
			}

			/// <summary>
			/// Both overrides are empty, so this style draws no frame and no caption.
			/// </summary>
			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) {
			}

			public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text) {
			}
		}
	}
}
