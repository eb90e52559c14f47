/*
 * Draws a line atom as one segment between its two end points, using the theme's border color,
 * width and style.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Rubicon.Drawing.Themes;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class LineRenderer : AtomRendererBase<Line>
	{
		private readonly Line _atom;

		public LineRenderer(Line atom)
			: base(atom)
		{
			_atom = atom;
		}

		protected override void OnDraw(Drawing.AtomDC dc)
		{
			Point p1;
			Point p2;

			_atom.EndPoints(out p1, out p2);
			// A border color that converts to null falls back to black before the state tint is
			// applied.
			Color color = ThemePropConverter.Convert(_atom.BorderColor)
				?? Color.Black;
			// A disabled line gets the Disabled state color instead of the Normal one.
			color = IThemeHelper.StateColor(color,
				_atom.Enabled ? Core.ControlState.Normal : Core.ControlState.Disabled);
			float width = ThemePropConverter.Convert(_atom.BorderWidth);

			CompleteDraw(dc, new LineRenderData
			{
				Line = new LineDrawShape(
					p1,
					p2,
					new Pen(color, width, ThemePropConverter.Convert<ThemeLineStyle>(_atom.BorderStyle)))
			});
		}
	}
}
