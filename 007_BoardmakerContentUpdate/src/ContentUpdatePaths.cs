namespace Boardmaker.ContentUpdate;

/// <summary>
/// The folders content updates are applied to (shared data, symbol library, shared templates), the
/// per-user folder that holds downloaded packages and the pending list, and the preferences file.
/// </summary>
public sealed record ContentUpdatePaths(
    string BoardmakerSharedDataPath,
    string SymbolLibraryFolderPath,
    string SharedTemplatesPath,
    string UpdatesFolderPath,
    string PreferencesFilePath)
{
    /// <summary>
    /// The installed state and its lock sit beside the shared content they describe, so every user's
    /// instance sees the same installed packages and waits on the same lock.
    /// </summary>
    internal string StatePath => Path.Combine(BoardmakerSharedDataPath, "content-update-state.json");

    internal string LockPath => Path.Combine(BoardmakerSharedDataPath, "content-update.lock");

    internal string PendingPath => Path.Combine(UpdatesFolderPath, "pending.json");

    /// <summary>
    /// Written by the archive extraction at start (ResourceRegistry.VersionFileName): the version of the
    /// archives bundled with the app.
    /// </summary>
    internal string BundledVersionPath => Path.Combine(BoardmakerSharedDataPath, "ArchiveVersions.txt");

    internal string PackageFilePath(ContentPackage package) =>
        Path.Combine(UpdatesFolderPath, "packages", $"{package.Id}-{package.Revision}.zip");

    /// <summary>
    /// Symbol and template packages go to their folders; any other kind to the shared data root.
    /// </summary>
    internal string TargetFolder(string kind) => kind.ToLowerInvariant() switch
    {
        "symbols" => SymbolLibraryFolderPath,
        "templates" => SharedTemplatesPath,
        _ => BoardmakerSharedDataPath,
    };
}
