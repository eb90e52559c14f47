/*
 * Pairs an atom id with the list of render data used to draw it; the list reference is stored as
 * passed in, and Dispose does nothing.
 */
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	public class AtomDrawShape : IDrawShape
	{
		public ShapeDrawType Type => ShapeDrawType.Atom;

		public List<AtomRenderData> RenderData { get; set; }
		public string AtomId { get; set; }

		public AtomDrawShape(string atomId, List<AtomRenderData> renderData)
		{
			AtomId = atomId;
			RenderData = renderData;
		}

		public void Dispose()
		{
		}
	}
}
