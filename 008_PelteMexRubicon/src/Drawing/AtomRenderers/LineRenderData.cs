using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Holds the single line shape, which Dispose disposes.
	/// </summary>
	public class LineRenderData : AtomRenderData
	{
		public LineDrawShape Line { get; set; }

		public override void Dispose()
		{
			Line?.Dispose();
		}
	}
}
