using PelteMex.Rubicon.Fonts;

namespace Boardmaker.AppHostServices.Fonts;

/// <summary>
/// The host's font list: the fonts of the registered platform source, by family and then style.
/// </summary>
public class FontProvider : IFontProvider
{
    private readonly IPlatformFontProvider _platformFontProvider;

    public FontProvider(IPlatformFontProvider platformFontProvider)
    {
        _platformFontProvider = platformFontProvider;
    }

    public List<SystemFontDescriptor> LoadSystemFonts()
    {
        return _platformFontProvider.LoadFonts()
            .OrderBy(font => font.FamilyName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(font => font.StyleName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
