using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.Helpers
{
	/// <summary>
	/// The parts of a state-control theme subclass that a check box draws, by part index: the
	/// square frame and check for a check box, the round frame and dot for a radio button.
	/// </summary>
	public enum CheckboxThemePart
	{
		Background = ThemeStateControlClassPart.Background,
		Frame = ThemeStateControlClassPart.CheckFrame,
		Check = ThemeStateControlClassPart.CheckCheck,
		FrameRB = ThemeStateControlClassPart.RadioFrame,
		Dot = ThemeStateControlClassPart.RadioRadio,
	}
}
