using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Themes;
using System.Drawing;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// A freeform hot spot is the polygon of a freeform button without a fill. Like a hot spot it
	/// is invisible at runtime and shows a grey dashed outline in the other modes.
	/// </summary>
	public class FreeformHotspotRenderer : FreeformButtonRenderer
	{
		private readonly FreeformHotspot _atom;

		public FreeformHotspotRenderer(FreeformHotspot atom)
			: base(atom)
		{
			_atom = atom;
		}

		protected override void SetBrushAndPen(FreeformButtonRenderData data, ControlState state)
		{
			data.Brush = null;
			data.Pen = _atom.Mode != ApplicationMode.Use
				? new Pen(Color.Gray, 2.0f, ThemeLineStyle.SquareDash)
				: null;
		}
	}
}
