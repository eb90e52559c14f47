using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// A group box: its themed frame (drawn with the header part), its title text and, for grid
	/// layouts, the grid lines. The content area is the base ClientRect.
	/// </summary>
	public class GroupBoxRenderData : AtomRenderData
	{
		public List<IDrawShape> HeaderBorder { get; set; }
		public List<IDrawShape> HeaderText { get; set; }
		public List<IDrawShape> GridLines { get; set; }

		public override void Dispose()
		{
			HeaderBorder?.ForEach(s => s.Dispose());
			HeaderText?.ForEach(s => s.Dispose());
			GridLines?.ForEach(s => s.Dispose());
		}
	}
}
