/*
 * Carries a hotspot's optional outline shape and disposes it along with the data.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class HotspotRenderData : AtomRenderData
	{
		public RectDrawShape RectShape { get; set; }

		public override void Dispose()
		{
			RectShape?.Dispose();
		}
	}
}
