using Microsoft.Extensions.Logging;
using PelteMex.Rubicon.Fonts;
using SkiaSharp;

namespace Boardmaker.AppHostServices.Fonts;

/// <summary>
/// Lists the font files in the system and user font folders, one entry per face of each file.
/// </summary>
public class FileSystemFontProvider : IPlatformFontProvider
{
    private static readonly string[] FontExtensions = [".ttf", ".otf", ".ttc", ".otc"];

    private readonly ILogger<FileSystemFontProvider> _logger;

    public FileSystemFontProvider(ILogger<FileSystemFontProvider> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// The folders of each platform; only those that exist are read.
    /// </summary>
    private static IEnumerable<string> FontFolders =>
    [
        Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "Fonts"),
        "/Library/Fonts", "/System/Library/Fonts",
        "/usr/share/fonts", "/usr/local/share/fonts",
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "fonts"),
    ];

    public List<SystemFontDescriptor> LoadFonts()
    {
        var fonts = new List<SystemFontDescriptor>();
        foreach (var file in FontFolders.Where(Directory.Exists).Distinct()
                     .SelectMany(folder => Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                     .Where(file => FontExtensions.Contains(Path.GetExtension(file).ToLowerInvariant())))
        {
            try
            {
                // A collection holds several faces; FromFile gives null past the last one.
                for (var index = 0; SKTypeface.FromFile(file, index) is { } face; index++)
                {
                    using (face)
                        fonts.Add(new SystemFontDescriptor { FamilyName = face.FamilyName, StyleName = StyleName(face), FilePath = file });
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Skipping font file {File} that could not be read.", file);
            }
        }

        return fonts;
    }

    /// <summary>
    /// The weight and slant in words, e.g. "Bold Italic"; a normal upright face is "Regular".
    /// </summary>
    private static string StyleName(SKTypeface face)
    {
        var weight = (SKFontStyleWeight)face.FontWeight;
        var name = weight == SKFontStyleWeight.Normal || !Enum.IsDefined(weight) ? "" : weight.ToString();
        if (face.FontSlant != SKFontStyleSlant.Upright)
            name = (name + " " + face.FontSlant).Trim();
        return name.Length == 0 ? "Regular" : name;
    }
}
