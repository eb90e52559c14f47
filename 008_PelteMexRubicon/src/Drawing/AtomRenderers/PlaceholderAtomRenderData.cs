/*
 * Carries the single rectangle shape drawn for a placeholder atom.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class PlaceholderAtomRenderData : AtomRenderData
	{
		public RectDrawShape RectShape { get; set; }
	}
}
