/*
 * Message window scroll modes: Scroll (0) or Page (1).
 */
namespace PelteMex.Atom
{
	public enum MessageWindowScrollMode
	{
		Scroll = 0,
		Page = 1
	}

}
