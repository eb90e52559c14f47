/*
 * Holds a smart symbol's optional image shape and disposes it along with the data.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class SmartSymRenderData : AtomRenderData
	{
		public ImageDrawShape Image { get; set; }

		public override void Dispose()
		{
			Image?.Dispose();
		}
	}
}
