using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// A tab page: its themed page background and, for grid layouts, the grid lines. The tab
	/// itself (the header) is drawn by the tab control.
	/// </summary>
	public class TabRenderData : AtomRenderData
	{
		public List<IDrawShape> Background { get; set; }
		public List<IDrawShape> GridLines { get; set; }

		public override void Dispose()
		{
			Background?.ForEach(s => s.Dispose());
			GridLines?.ForEach(s => s.Dispose());
		}
	}
}
