/*
 * Keeps an expression that is embedded in markup as `{:code='...'}` and caches the text it
 * produces. The constructor runs `Evaluate`, and callers may run it again because `CanEvaluate`
 * returns true. In show-code mode the text is the code in brackets. Otherwise the owning atom's
 * main window evaluates the code against that atom. `GetText` returns the cached result, and
 * `GetMarkedUpText` writes the code back out, optionally after formatting markup.
 */
using System.Linq;
using System.Text;
using System.Drawing;
using PelteMex.LWData;
using PelteMex.Core;
using drawing = System.Drawing;

namespace PelteMex.Atom
{
	/// <summary>
	/// A chunk that evaluates code embedded in markup.
	/// </summary>
	public class CodeChunk : ContentChunk
	{
		private string _code;
		private string _text;
		private Color _codeColor;
		private bool _showCode;

		public string Code { get { return _code; } set { _code = value; } }

		public static string EncodeMarkup(string code)
		{
			return "{:code='" + EscapeQuotes(code) + "'}";
		}

		/// <summary>
		/// This buffer is reused: `GetMarkedUpText` clears it on each call instead of allocating a
		/// new one.
		/// </summary>
		private StringBuilder _markedUpTextBuilder = new StringBuilder();

		public CodeChunk(TextLine line, TextFormatting format, SpeechStyle style, string code, bool showCode)
			: base(line, format, style)
		{
			_code = code;
			_codeColor = Color.Red;
			_showCode = showCode;

			// Runs at construction so `GetText` has a value at once; a chunk not yet attached to
			// content ends up with "".
			Evaluate();
		}

		public override bool CanEvaluate()
		{
			return true;
		}

		public override void Evaluate()
		{
			if (_showCode)
			{
				// Example: code `1+2` is shown as `[1+2]`.
				_text = "[" + _code + "]";
			}
			else
			{
				try
				{
					Atom atom = null;
					// A detached chunk keeps its previous `_text`; on the first run that is null,
					// and the check below turns it into "".
					if (OwningTextContent != null && OwningTextContent.Owner != null)
					{
						atom = OwningTextContent.Owner;
						object result = atom.MainWindow.EvaluateExpression(_code, atom);
						if (result == null)
						{
							_text = null;
						}
						else
						{
							_text = result.ToString();
						}
					}
					// A null result, or no evaluation at all, becomes an empty string so `GetText`
					// never returns null.
					if (_text == null)
					{
						_text = "";
					}
				}
				catch
				{
					// Any exception from evaluation shows as `<Error>` instead of propagating.
					_text = "<Error>";
				}
			}
		}

		public override ContentChunk DeepCopyOf()
		{
			// Format and speech style are copied, and the new chunk evaluates again in its
			// constructor.
			return new CodeChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), _code, _showCode);
		}

		public override bool IsSelectable()
		{
			return false;
		}

		public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
		{
			_markedUpTextBuilder.Length = 0;
			if (includeFormatting)
			{
				// Formatting markup is computed relative to `prevFormat` and comes before the code
				// tag.
				_markedUpTextBuilder.Append(_format.GetMarkup(prevFormat));
			}
			_markedUpTextBuilder.Append(EncodeMarkup(_code));
			return _markedUpTextBuilder.ToString();
		}

        public override string GetText(int pos1, int pos2)
        {
            return _text;
        }
    }
}
