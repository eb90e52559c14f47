using PelteMex.Rubicon.Fonts;

namespace Boardmaker.AppHostServices.Fonts;

/// <summary>
/// Platform-backed system font source.
/// </summary>
public interface IPlatformFontProvider
{
    /// <summary>
    /// Returns the fonts the platform reports, with each entry described by a SystemFontDescriptor.
    /// </summary>
    List<SystemFontDescriptor> LoadFonts();
}
