/*
 * Turns a label into text shapes. A blank label in Design mode gets a translated placeholder, laid
 * out at the label's own size and alignment. Any other label draws its TextContent from StartLine
 * to EndLine with its current highlights.
 */
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Core;
using System.Collections.Generic;
using System.Linq;
using Common.NetStandard.RubiconInterface;
namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	internal class LabelRenderer : AtomRendererBase<Label>
	{
		private new readonly Label _atom;
		public LabelRenderer(Label atom) 
			: base(atom)
		{
			_atom = atom;
		}

		protected override void OnDraw(Drawing.AtomDC dc)
		{
			LabelRenderData data = new LabelRenderData();

			// SuppressDraw only hides the result; the shapes below are still built.
			if (_atom.SuppressDraw)
				data.Visible = false;
			if (_atom.IsBlank() && _atom.Mode == ApplicationMode.Design)
			{
				var labelTranslation = TranslationService.Instance.Translate(new TranslatableString("editor.atoms.label.placeholder", "Label"));
				var textContent = new TextContent(_atom, labelTranslation, _atom.LocalRect.Width, _atom.LocalRect.Height, _atom.GetTextFormattingStyle(), new ParaFormatting(0, 0, _atom.HorzJust, 0), _atom.VertJust, false, false);
				data.Shapes = textContent.Draw(dc, _atom.LocalRect, textContent.GetFirstLine(), textContent.GetLastLine(), new List<TextHighlightRange>());
			}
			else
			{
				if (_atom.ShowSelectedText)
				{
					// Clearing first leaves only the whole-text SelectedText range, so it does not
					// pile up on earlier highlights.
					_atom.ClearHighlights();
					_atom.AddToHighlights(_atom.TextContent.StartPositionOf(), _atom.TextContent.EndPositionOf(), TTSRangeHighlightType.SelectedText, System.Drawing.Color.Transparent);
				}

				// When Highlights is null, the null-conditional passes null as the highlight list.
				data.Shapes = _atom.TextContent.Draw(dc, _atom.LocalRect.X, _atom.LocalRect.Y, _atom.StartLine, _atom.EndLine, _atom.Highlights?.ToList());
			}

			CompleteDraw(dc, data);
		}
	}
}
