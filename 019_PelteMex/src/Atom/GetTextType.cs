/*
 * Text output formats: plain, text markup, speaking or document markup.
 */
namespace PelteMex.Atom
{
	public enum GetTextType
	{
		Plain,
		TextMarkup,
		Speaking,
		DocumentMarkup
    }

}
