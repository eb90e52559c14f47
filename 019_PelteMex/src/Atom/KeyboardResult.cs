/*
 * Outcome of keyboard entry: set, submit or ignore the text.
 */
namespace PelteMex.Atom
{
	public enum KeyboardResult
	{
		SetText = 0,
		SubmitText,
		IgnoreText,

	}

}
