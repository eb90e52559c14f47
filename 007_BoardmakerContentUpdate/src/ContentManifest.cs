/*
 * Maps the JSON content manifest: a schema number, the base archive version, and its package
 * entries, each read as a ContentPackage.
 */
using System.Text.Json.Serialization;

namespace Boardmaker.ContentUpdate;

internal sealed record ContentManifest
{
    [JsonPropertyName("schemaVersion")]
    public int SchemaVersion { get; init; }

    [JsonPropertyName("baseArchiveVersion")]
    public string BaseArchiveVersion { get; init; } = string.Empty;

    [JsonPropertyName("packages")]
    public List<ContentPackage> Packages { get; init; } = [];
}
