/*
 * Holds what persists between update runs: a baseline version, the time of the last successful
 * check, and installed package details keyed by string.
 */
namespace Boardmaker.ContentUpdate;

internal sealed record ContentUpdateState
{
    public string? BaselineVersion { get; set; }

    public DateTimeOffset? LastSuccessfulCheckUtc { get; set; }

    /// <summary>
    /// Ordinal comparison keeps keys that differ only in case as separate entries.
    /// </summary>
    public Dictionary<string, InstalledContentPackage> InstalledPackages { get; set; } =
        new(StringComparer.Ordinal);
}

internal sealed record InstalledContentPackage
{
    public long Revision { get; init; }

    public string Version { get; init; } = string.Empty;

    public string Sha256 { get; init; } = string.Empty;
}
