/*
 * Draws every placeholder atom, in any mode, as its client rectangle filled with ghost white and
 * outlined by a gray two-pixel dash-dot pen, then passes that to CompleteDraw.
 */
using PelteMex.Atom;
using Atom = PelteMex.Atom.Atom;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class PlaceholderAtomRenderer : AtomOpenRenderer<PlaceholderAtom>
	{
		/// <summary>
		/// Hides the base class's _atom with the typed placeholder.
		/// </summary>
		private readonly new PlaceholderAtom _atom;

		public PlaceholderAtomRenderer(PlaceholderAtom atom)
			: base(atom)
		{
			_atom = atom;
		}

		protected override void OnDraw(Drawing.AtomDC dc)
		{
			PlaceholderAtomRenderData data = new PlaceholderAtomRenderData();

			data.RectShape = new RectDrawShape(
				_atom.ClientRect,
				new Pen(Color.Gray, 2.0f, ThemeLineStyle.SquareDashDot),
				new Brush(Color.GhostWhite));

			CompleteDraw(dc, data);
		}
	}
}
