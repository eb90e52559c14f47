/*
 * Maps one package entry of the manifest JSON: its identity, revision, version text, SHA-256 text,
 * size, optional platform and channel.
 */
using System.Text.Json.Serialization;

namespace Boardmaker.ContentUpdate;

internal sealed record ContentPackage
{
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    [JsonPropertyName("kind")]
    public string Kind { get; init; } = string.Empty;

    [JsonPropertyName("revision")]
    public long Revision { get; init; }

    [JsonPropertyName("version")]
    public string Version { get; init; } = string.Empty;

    [JsonPropertyName("sha256")]
    public string Sha256 { get; init; } = string.Empty;

    [JsonPropertyName("sizeBytes")]
    public long SizeBytes { get; init; }

    /// <summary>
    /// Platform is the only nullable property, so an entry without this key reads as null, while
    /// missing string keys read as empty.
    /// </summary>
    [JsonPropertyName("platform")]
    public string? Platform { get; init; }

    [JsonPropertyName("channel")]
    public string Channel { get; init; } = string.Empty;
}
