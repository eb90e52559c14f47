/*
 * Builds a smart symbol's image shape through SmartSymAtomHelper and hands it to CompleteDraw.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class SmartSymRenderer : AtomOpenRenderer<SmartSym>
	{
		private readonly SmartSym _atom;

		public SmartSymRenderer(SmartSym atom)
			: base(atom)
		{
			_atom = atom;
		}

		protected override void OnDraw(Drawing.AtomDC dc)
		{
			SmartSymRenderData data = new SmartSymRenderData();

			// A hidden symbol or a null SymbolRef leaves Image null, so only empty data is
			// completed.
			if (_atom.SymbolVisible && _atom.SymbolRef != null)
			{
				data.Image = SmartSymAtomHelper.GetImageDrawShape(_atom, dc);
			}
			CompleteDraw(dc, data);
		}	
	}
}
