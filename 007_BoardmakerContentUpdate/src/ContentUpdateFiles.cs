using Common.NetStandard.Resources;
using System.Text.Json;

namespace Boardmaker.ContentUpdate;

/// <summary>
/// Reads and writes the JSON files of content updates (state, pending list, preferences). A missing
/// file reads as a new, empty object.
/// </summary>
internal static class ContentUpdateFiles
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    internal static T Read<T>(string path) where T : new() =>
        File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options) ?? new T() : new T();

    internal static void Write<T>(string path, T value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(value, Options));
    }

    internal static ContentUpdatePackageSummary ToSummary(ContentPackage package) => new()
    {
        Id = package.Id,
        Kind = package.Kind,
        Revision = package.Revision,
        Version = package.Version,
    };
}
