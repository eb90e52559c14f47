namespace PelteMex.Rubicon.RubiconThemes
{
	/// <summary>
	/// Names of the colours in the built-in themes' palettes. A theme keys each ThemeColor by
	/// the member's name (ToString), so every member needs its own value and the names must stay
	/// as they are.
	/// </summary>
	public enum AtlasThemeColor
	{
		// The compass theme indexes its ten-colour palette by these members' values, so they come first.
		Gray, Black, LightYellow, White, PromptOrange, LightBlue, DarkBlue, LightGreen, DarkRed, Yellow,
		Background, Text, BackgroundSecondary, TextAccent,
		Accent1, Accent2, Accent3, Accent4, Accent5, Accent6,
		Default, DefaultText, BackgroundText, Active, Inactive,
		AddAttention, RemoveAttention, SubtleBorders, WindowBorders,
		WhiteBlueTone, WhitishYellow1, Brown, Green, Blue, Orange, SoftLavender, DarkScarlet,
		kColor_3DDark, kColor_3DMiddle, kColor_3DShadow,
		kColor_White, kColor_Red, kColor_Orange, kColor_Yellow, kColor_Green, kColor_Blue, kColor_Pink,
		Background1, Text1, Background2, Text2,
	}
}
