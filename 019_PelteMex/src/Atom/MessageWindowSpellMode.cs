/*
 * Spell checking levels: none, show, or show with suggestions.
 */
namespace PelteMex.Atom
{
	public enum MessageWindowSpellMode
	{
		None							= 0,
		Show							= 1,
		ShowAndSuggest					= 2,

	}

}
