/*
 * Accent kinds, with None first as the default, followed by six accents.
 */
namespace PelteMex.Atom
{
	public enum AccentKey
	{
		None,
		Acute,
		Grave,
		Cedilla,
		Umlaut,
		Tilde,
		Circumflex
	}
}
