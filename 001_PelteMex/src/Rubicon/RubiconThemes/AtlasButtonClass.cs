/*
 * Button theme class with a null base name and style sets enabled.
 */
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes;

public class AtlasButtonClass : ThemeButtonClass
{
	public AtlasButtonClass(Theme theme)
		: base(theme, null)
    {
        _supportsStyleSet = true;
	}
}
