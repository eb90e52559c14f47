/*
 * Pairs a base archive version with a list of pending packages.
 */
namespace Boardmaker.ContentUpdate;

internal sealed record PendingContentUpdates
{
    public string BaseArchiveVersion { get; init; } = string.Empty;

    public List<ContentPackage> Packages { get; set; } = [];
}
