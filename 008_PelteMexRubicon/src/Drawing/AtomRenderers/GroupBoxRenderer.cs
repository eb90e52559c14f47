using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Draws a group box from its theme, with optional gridlines, a header border and header text.
	/// </summary>
	public class GroupBoxRenderer : AtomOpenRenderer<GroupBox>
	{
		private readonly GroupBox _atom;

		public GroupBoxRenderer(GroupBox atom)
			: base(atom)
		{
			_atom = atom;
		}

		protected override void OnDraw(Drawing.AtomDC dc)
		{
			GroupBoxRenderData data = new GroupBoxRenderData();

			//Draw gridlines for group boxes unless number below threshold, or
			//scan mode is enabled.
			if (AtomOpenHelper.ShouldDrawGridLines(_atom, dc))
			{
				data.GridLines = AtomOpenHelper.DrawGridLines(_atom);
			}

			data.ClientRect = _atom.ClientRect;

			//Text
			//Yes, group boxes actually use the header portions of parts. They weren't
			//intended to, and only use part 0 instead of separate parts, but it is what it is.
			data.HeaderBorder = ThemePropHelperRenderer.Draw(_atom.ThemePropHelper, _atom.LocalRect, _atom.Disabled ? Core.ControlState.Disabled : Core.ControlState.Normal);

			// The theme font is converted to pixels before it is passed to the text drawing.
			var themeFont = ThemeFontHelper.ConvertThemePropFontToPixels(_atom.ThemePropHelper);
			data.HeaderText = ThemePropHelperRenderer.DrawText(
				_atom.ThemePropHelper,
				_atom.LocalRect,
				themeFont,
				_atom.Disabled ? Core.ControlState.Disabled : Core.ControlState.Normal,
				_atom.Text);

			// CompleteDraw receives the data even if nothing was set on it.
			CompleteDraw(dc, data);
		}
	}
}
