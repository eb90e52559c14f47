/*
 * Holds a tab control's shapes: the body background, the tab-strip rectangle and its background,
 * and per-tab shapes with each tab's smart symbol data.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Themes;
using System.Collections.Generic;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class TabControlRenderData : AtomRenderData
	{
		public List<IDrawShape> ControlBackground { get; set; }
		public AtomRect TabRect { get; set; }
		public List<IDrawShape> TabBackground { get; set; }
		public List<TabRenderShapeData> TabShapes { get; set; }
		public override void Dispose()
		{
			ControlBackground?.ForEach(x => x.Dispose());
			TabBackground?.ForEach(x => x.Dispose());
			// Only each tab's draw shapes are disposed here; the TabSmartSymbol data is not
			// touched.
			TabShapes?.ForEach(t =>
			{
				t.TabDrawShapes?.ForEach(x => x.Dispose());
			});
		}
	}

	public class TabRenderShapeData
	{
		public List<IDrawShape> TabDrawShapes { get; set; }

		public TabSmartSymRenderData TabSmartSymbol { get; set; }
	}
}
