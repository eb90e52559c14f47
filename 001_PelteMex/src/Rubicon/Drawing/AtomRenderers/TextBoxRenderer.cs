/*
 * Draws exactly like MessageWindowRenderer and only swaps in its own translated design-mode title
 * after the base constructor has set one.
 */
using Common.NetStandard.RubiconInterface;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class TextBoxRenderer : MessageWindowRenderer
    {
        public TextBoxRenderer(MessageWindow atom) : base(atom)
        {
            _titleText = TranslationService.Instance.Translate(new TranslatableString("editor.atoms.textBox.designModeTitle", "Text Box"));
        }
    }
}
