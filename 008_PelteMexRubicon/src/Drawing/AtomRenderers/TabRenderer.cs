using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Draws a tab page: its page background from the tab's window theme and its grid lines. The
	/// tab header and symbol are drawn by the tab control.
	/// </summary>
	public class TabRenderer : AtomOpenRenderer<Tab>
	{
		private readonly Tab _atom;

		public TabRenderer(Tab atom)
			: base(atom)
		{
			_atom = atom;
		}

		protected override void OnDraw(AtomDC dc)
		{
			var data = new TabRenderData();
			if (AtomOpenHelper.ShouldDrawGridLines(_atom, dc))
			{
				data.GridLines = AtomOpenHelper.DrawGridLines(_atom);
			}

			// Part 0 is the page body, as for a page; a disabled tab draws it disabled.
			if (_atom.ThemePropHelper != null)
			{
				data.Background = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, 0, _atom.LocalRect,
					_atom.Enabled ? Core.ControlState.Normal : Core.ControlState.Disabled);
			}

			CompleteDraw(dc, data);
		}
	}
}
