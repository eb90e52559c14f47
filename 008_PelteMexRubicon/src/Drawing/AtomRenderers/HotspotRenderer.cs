/*
 * Draws a hotspot as a gray, two-pixel, square-dashed outline of its client rectangle and hands
 * the data to CompleteDraw.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Shapes;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class HotspotRenderer : AtomOpenRenderer<Hotspot>
	{
		private readonly Hotspot _atom;

		public HotspotRenderer(Hotspot atom)
			: base(atom)
		{
			_atom = atom;
		}

		protected override void OnDraw(Drawing.AtomDC dc)
		{
			HotspotRenderData data = new HotspotRenderData();

			// In Use mode RectShape stays null, so the hotspot draws nothing visible.
			if (_atom.Mode != ApplicationMode.Use)
			{
				data.RectShape = new RectDrawShape(
					_atom.ClientRect,
					new Pen(Color.Gray, 2.0f, ThemeLineStyle.SquareDash));
			}
			CompleteDraw(dc, data);
		}
	}
}
