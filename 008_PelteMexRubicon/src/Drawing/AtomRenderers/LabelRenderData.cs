/*
 * Holds a label's text shapes and disposes each one; a null Shapes is treated as empty rather than
 * throwing.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class LabelRenderData : AtomRenderData
	{
		public IEnumerable<IDrawShape> Shapes { get; set; }

		public override void Dispose()
		{
			foreach (IDrawShape shape in Shapes ?? Enumerable.Empty<IDrawShape>())
			{
				shape.Dispose();
			}
		}
	}
}
