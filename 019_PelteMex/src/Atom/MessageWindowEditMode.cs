/*
 * Message window modes with explicit values: play, design, or both.
 */
namespace PelteMex.Atom
{
	public enum MessageWindowEditMode
	{
		PlayMode		= 0,
		DesignMode		= 1,
		PlayAndDesignMode = 2
	}

}
