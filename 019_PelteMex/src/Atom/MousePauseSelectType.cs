/*
 * Ways a mouse-pause selection is made: by pausing or by an external switch.
 */
namespace PelteMex.Atom
{
	public enum MousePauseSelectType
	{
		Pause,
		ExternalSwitch,
	}
}
