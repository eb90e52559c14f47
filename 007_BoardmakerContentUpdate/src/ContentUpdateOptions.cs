using System.Text.Json;

namespace Boardmaker.ContentUpdate;

/// <summary>
/// Settings read from appconfig.json's "ContentUpdateConfig" section.
/// </summary>
public sealed record ContentUpdateOptions
{
    private const string SectionName = "ContentUpdateConfig";
    private const string ManifestUriKey = "ManifestUri";

    public Uri ManifestUri { get; init; } = null!;

    /// <summary>
    /// A missing or unreadable file, a missing section or key, or a value that is not an absolute URI
    /// leaves the default manifest address.
    /// </summary>
    public static ContentUpdateOptions Load(string appConfigPath, Uri defaultManifestUri)
    {
        var options = new ContentUpdateOptions { ManifestUri = defaultManifestUri };
        try
        {
            if (!File.Exists(appConfigPath))
            {
                return options;
            }

            using var document = JsonDocument.Parse(File.ReadAllText(appConfigPath));
            if (document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty(SectionName, out var section)
                && section.ValueKind == JsonValueKind.Object
                && section.TryGetProperty(ManifestUriKey, out var value)
                && value.ValueKind == JsonValueKind.String
                && Uri.TryCreate(value.GetString(), UriKind.Absolute, out var manifestUri))
            {
                return options with { ManifestUri = manifestUri };
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // An unreadable config must not stop the start; the default address is used.
        }

        return options;
    }
}
