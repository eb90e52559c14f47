/*
 * Keyboard input kinds; Text is 0 and None is last.
 */
namespace PelteMex.Atom
{
	public enum KeyboardIntent
	{
		Text = 0,
		RichText,
		Number,
		Internet,
		Phone,
		Datetime,
		None
	}

}
