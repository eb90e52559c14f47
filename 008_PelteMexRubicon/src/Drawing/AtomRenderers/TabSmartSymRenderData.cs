using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// The symbol and label text on a tab header. The tab control draws it, so the shapes are in
	/// the smart symbol's own space and TabSpaceSymbolRect places that space on the tab.
	/// </summary>
	public class TabSmartSymRenderData : SmartSymRenderData
	{
		public AtomRect TabSpaceSymbolRect { get; set; }
		public List<IDrawShape> Text { get; set; }

		public override void Dispose()
		{
			base.Dispose();
			Text?.ForEach(s => s.Dispose());
		}
	}
}
