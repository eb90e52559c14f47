using PelteMex.Atom;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.Helpers
{
	/// <summary>
	/// Draws a tab's smart symbol for the tab control, which draws it in place of the symbol's own
	/// renderer: the symbol image and the label text, in the symbol's space.
	/// </summary>
	public class TabControlSmartSymRenderHelper
	{
		private readonly Tab.TabSmartSym _smartSym;

		public TabControlSmartSymRenderHelper(Tab.TabSmartSym smartSym)
		{
			_smartSym = smartSym;
		}

		public TabSmartSymRenderData DrawTabSmartSym(AtomDC dc)
		{
			var data = new TabSmartSymRenderData { Text = new List<IDrawShape>() };
			if (_smartSym == null)
			{
				return data;
			}

			data.AtomId = _smartSym.UniqueId;
			data.Visible = _smartSym.Visible;
			data.Enabled = _smartSym.Enabled;
			data.Rect = _smartSym.BoundingBox;
			data.ClientRect = _smartSym.ClientRect;

			if (_smartSym.SymbolVisible && _smartSym.SymbolRef != null)
			{
				data.Image = SmartSymAtomHelper.GetImageDrawShape(_smartSym, dc);
			}

			// Each visible label's text goes where the label sits in the symbol's client area.
			foreach (Label label in _smartSym.Children.OfType<Label>().Where(l => l.Visible && !l.SuppressDraw))
			{
				Rectangle box = label.BoundingBox;
				Rectangle client = _smartSym.ClientRect;
				data.Text.AddRange(label.TextContent.Draw(dc, client.X + box.X, client.Y + box.Y, label.StartLine, label.EndLine, label.Highlights?.ToList()));
			}
			return data;
		}
	}
}
