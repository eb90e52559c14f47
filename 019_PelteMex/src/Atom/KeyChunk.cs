/*
 * Shows the keyboard key label assigned to the owning atom; it is written in markup as
 * `{:keyboardKey}`. `Evaluate` runs in the constructor and whenever callers request it. In show
 * mode the text is a `[key]` placeholder. Otherwise the main window's `KeyboardManager` supplies
 * the label, and a missing manager, missing owner or empty label gives "".
 */
using PelteMex.LWData;
using PelteMex.Core;
using drawing = System.Drawing;

namespace PelteMex.Atom
{
	/// <summary>
	/// A chunk that shows the keyboard key label of its owning atom.
	/// </summary>
	public class KeyChunk : ContentChunk
	{
		private string _text;
		private bool _showKey;

        public static string EncodeMarkup()
        {
            return "{:keyboardKey}";
        }

        public KeyChunk(TextLine line, TextFormatting format, SpeechStyle style, bool showKey)
			: base(line, format, style)
		{
			_showKey = showKey;

			Evaluate();
		}

		public override bool CanEvaluate()
		{
			return true;
		}

		public override void Evaluate()
		{
			// Show mode needs no owner and always gives the placeholder.
			if (_showKey)
			{
				_text = "[key]";
			}
			else if (OwningTextContent != null && OwningTextContent.Owner != null && OwningTextContent.Owner.MainWindow != null && OwningTextContent.Owner.MainWindow.KeyboardManager != null)
			{
				Atom atom = OwningTextContent.Owner;
				// The label is looked up for the atom that owns this text.
				_text = atom.MainWindow.KeyboardManager.GetKeyLabelFromAtom(atom);
			}
			else
			{
				_text = "";
			}
			// A null label from the keyboard manager becomes "" so `GetText` never returns null.
			if (_text == null || _text.Length == 0)
			{
				_text = "";
			}
		}

		public override ContentChunk DeepCopyOf()
		{
			return new KeyChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), _showKey);
		}

		public override bool IsSelectable()
		{
			return false;
		}

		public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
		{
            string markup = EncodeMarkup();
            if (!includeFormatting)
            {
                return markup;
            }
            // Formatting markup is computed relative to `prevFormat` and comes before the tag.
            return _format.GetMarkup(prevFormat) + markup;
        }

        public override string GetText(int pos1, int pos2)
        {
            return _text;
        }
    }
}
