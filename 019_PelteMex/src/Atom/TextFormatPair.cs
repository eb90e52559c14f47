

/*
 * Holds a text fragment with its formatting plus word and punctuation flags, all set by the
 * constructor.
 */
namespace PelteMex.Atom
{
    public class TextFormatPair
    {
		public string Text { get; set; }
		public TextFormatting Format { get; set; }
		public bool IsWord { get; set; }
		public bool HasPunc { get; set; }
		
		public TextFormatPair(string text, TextFormatting format, bool isWord, bool hasPunc)
		{
			Text = text; Format = format; IsWord = isWord; HasPunc = hasPunc;
		}
    }
}
