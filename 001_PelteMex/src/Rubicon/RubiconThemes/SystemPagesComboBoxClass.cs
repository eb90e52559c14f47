/*
 * Builds a combo-box theme class with one system subclass made of two parts: a background and a
 * drop-down button, each with default colours, border and shape set in its constructor. The
 * subclass makes its parts on request through CreatePart. Its preview draws the background across
 * the middle half of the given area, then the button in a square at that band's right end. The
 * button part draws only a downward triangle, traced inside a shrunken copy of its rectangle.
 */
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Core;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class SystemPagesComboBoxClass:ThemeComboBoxClass
	{
		internal enum ComboBoxSubClassId
		{
			Default = 0,
		}

		public SystemPagesComboBoxClass(Theme theme)
			: base(theme,null)
		{
			AddSubClass(new ComboBox(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ComboBoxSubClassId.Default)));
		}

		class ComboBox:ThemedComboBox
		{
			public ComboBox(ThemeClass themeClass, ThemeSubClassId id)
					: base(themeClass, "Combo Box",id)
			{

			}

			public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state)
			{
				Rectangle r = rect;
				// Keep the middle half of the area: a rect at Y 0 with height 40 becomes Y 10,
				// height 20.
				r.Y += r.Height / 4;
				r.Height /= 2;

				_parts[(int)Part.ComboBackground].Draw(drawer, r, ControlState.Normal);
				// Make the button a square whose side equals the band height, flush with the
				// band's right edge: a band at X 0, width 200, height 20 gives X 180, width 20.
				r.X = r.Right - r.Height;
				r.Width = r.Height;
				_parts[(int)Part.ComboButton].Draw(drawer, r, ControlState.Normal);
			}

			protected override ThemePart CreatePart(Part part)
			{
				switch (part)
				{
					case Part.ComboBackground:
						return new MyBackgroundPart(this);
					case Part.ComboButton:
						return new MyButtonPart(this);
					// Only the background and button parts are built here; any other part id
					// yields null.
					default:
						return null;
				}
			}

			protected class MyBackgroundPart : ComboBackgroundPart
			{
				public MyBackgroundPart(ThemeSubClass subClass)
					: base(subClass)
				{
					_prop.BgColor = Color.FromArgb(0xFF, 0xEC, 0xEC, 0xEC);
					_prop.BgGradient = ThemeGradient.RadialBottomRight;
					_prop.BgGradientColor = Color.FromArgb(0xFF, 0xC3, 0xC3, 0xC3);

					_prop.BorderColor = Color.FromArgb(0xFF, 0xC3, 0xC3, 0xC3);
					_prop.BorderWidth = 1;

					_prop.Shape = ShapeType.RoundedRect1;
				}

				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state)
				{
					ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
				}

			} //end of MyBackgroundPart

			protected class MyButtonPart:ComboButtonPart
			{
				public MyButtonPart(ThemeSubClass subClass)
					:base(subClass)
				{ 
					_prop.BgColor = Color.FromArgb(0xFF, 0x66, 0x66, 0x66);
					_prop.BgGradient = ThemeGradient.None;

					_prop.BorderColor = Color.FromArgb(0xFF, 0x66, 0x66, 0x66);
					_prop.BorderWidth = 1;

					_prop.Shape = ShapeType.RoundedRect1;

				}

				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state)
				{
					Rectangle r=rect;
					// Negative inflation shrinks each side, leaving a small flat box for the
					// arrow: a 20x20 rect is inset 5 horizontally and 8 vertically, giving 10x4.
					r.Inflate(-rect.Width/4,-rect.Height * 2/5);

					DrawingPath path=new DrawingPath();
					// The path runs along the top edge, then to the bottom middle, and closes back
					// to the top-left, forming a downward-pointing triangle.
					path.StartFigure();
					path.AddLine(r.X, r.Y, r.Right, r.Y);
					path.AddLine(r.Right, r.Y, (r.X+r.Right)/2, r.Bottom);
					path.CloseFigure();

					// The brush is sized to the arrow's box, so any gradient spans the triangle
					// rather than the whole button; the background and border colours pass through
					// StateColor with the control state.
					Brush bgBrush = ThemeHelper.CreateBrush(r, _prop.GetBgGradient(props),
							IThemeHelper.StateColor(_prop.GetBgColor(props), state), _prop.GetBgGradientColor(props));

					int borderWidth = _prop.GetBorderWidth(props);
					Pen border = new Pen(IThemeHelper.StateColor(_prop.GetBorderColor(props), state), borderWidth);

					ThemeHelper.DrawShape(drawer, path, bgBrush, border);
				}
			}

		}
	}
}
