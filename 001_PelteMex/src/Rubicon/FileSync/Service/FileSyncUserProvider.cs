using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Bmo.Session;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.Files;
using PelteMex.Rubicon.Utils;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Provides user-specific context and local path information for the FileSync service.
/// </summary>
public class FileSyncUserProvider : DisposableBase, IFileSyncUserProvider
{
    private readonly ILogger<FileSyncUserProvider> _logger;
    private readonly IUserPathConfig _pathConfig;
    private readonly IStorageService _storageService;

    public FileSyncUserProvider(
        IUserPathConfig pathConfig,
        IStorageService storageService,
        ILogger<FileSyncUserProvider> logger)
    {
        _logger = logger;
        _pathConfig = pathConfig;
        _storageService = storageService;
        CurrentUserPath = string.Empty;
    }

    /// <summary>
    /// Gets the currently logged-in user.
    /// </summary>
    public BmoSessionUser? CurrentUser { get; private set; }

    /// <summary>
    /// Gets the absolute root path for the current user's data directory (e.g., "Projects/ParentApp/[email]").
    /// </summary>
    public string CurrentUserPath { get; private set; }

    /// <summary>
    /// Converts a relative path (stored in <see cref="IFileSyncStateProvider"/>) to a path 
    /// relative to <see cref="CurrentUserPath"/> (for reading and uploading local files).
    /// </summary>
    public string AbsUserPath(string relativePath)
    {
        // An empty CurrentUserPath (before Initialize or after Cleanup) leaves relativePath
        // unchanged, so the result is not rooted under any user folder.
        return Path.Combine(CurrentUserPath, relativePath);
    }

    /// <summary>
    /// Converts an absolute local file path back to a persistent relative path.
    /// </summary>
    public string RelativePath(string absolutePath)
    {
        // Normalizing separators first keeps mixed-separator input from being treated as outside
        // the base path by the equality check below.
        string normalized = absolutePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

        // GetRelativePath returns the original (normalized) path unchanged when
        // normalized shares no root with CurrentUserPath, and a path climbing out with ".." when it
        // lies elsewhere on the same root.
        string relativePath = Path.GetRelativePath(CurrentUserPath, normalized);

        // An unchanged or climbing result is the signal that the path is outside the user folder.
        // A path equal to CurrentUserPath itself yields "." and is accepted.
        if (!relativePath.Equals((normalized)) && relativePath != ".." && !relativePath.StartsWith(".." + Path.DirectorySeparatorChar))
        {
            return relativePath;
        }

        throw new InvalidOperationException("Path is not a subfolder to current users base path: " + absolutePath + ".");
    }

    /// <summary>
    /// Configures the provider with the user's session information and path.
    /// </summary>
    public void Initialize(BmoSessionUser user)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentException.ThrowIfNullOrWhiteSpace(user.Email);

        CurrentUser = user;
        // The email is used as a folder name, so CurrentUserPath depends on it being a valid path
        // segment.
        CurrentUserPath = Path.Combine(_pathConfig.UserProjectsPath, user.Email);
    }

    /// <summary>
    /// Resets the provider's context to unauthenticated/uninitialized state.
    /// </summary>
    public void Cleanup()
    {
        CurrentUser = null;
        CurrentUserPath = string.Empty;
    }

    public async Task<Dictionary<string, SynchronizationItem>> LoadStorageValue(string key)
    {
        // Both storage keys are scoped by the user's email, so every load and save needs an
        // initialized user.
        var user = CurrentUser ?? throw new InvalidFileSyncStateException("CurrentUser is null. Not initialized or Cleanup has been called.");

        var jsonString = await _storageService.Get(key, [user.Email])
            .ConfigureAwait(false);

        if (string.IsNullOrWhiteSpace(jsonString))
        {
            // Missing or blank stored state means a fresh start, not an error.
            return [];
        }

        var states = jsonString.FromJson<Dictionary<string, SynchronizationItemState>>() ?? [];
        // Keys compare case-insensitively, so two stored paths differing only in case collapse
        // into one entry, and the later one wins.
        var items = new Dictionary<string, SynchronizationItem>(states.Count, StringComparer.OrdinalIgnoreCase);

        foreach (var (key2, state) in states)
        {
            // Older entries without RelativePath fall back to their dictionary key. LocalFilePath
            // is always rebuilt from the current user root, never read from storage.
            string relativePath = state.RelativePath ?? key2;
            items[relativePath] = new SynchronizationItem
            {
                ActivityId = state.ActivityId,
                RelativePath = relativePath,
                LocalFilePath = AbsUserPath(relativePath),
                SyncLocalLastModified = state.SyncLocalLastUpdated,
                SyncOnlineLastModified = state.SyncOnlineLastUpdated,
                SyncContentRevision = state.SyncContentRevision,
                ExpectedContentRevision = state.ExpectedContentRevision,
                SyncStatus = state.SyncStatus,
                UploadFileId = state.UploadFileId,
                PendingTargetRelativePath = state.PendingTargetRelativePath,
            };
        }

        return items;
    }

    public async Task SaveStorageValue(string key, Dictionary<string, SynchronizationItem> value)
    {
        var user = CurrentUser ?? throw new InvalidFileSyncStateException("CurrentUser is null.");

        // Entries are saved under their dictionary keys, which may differ from item.RelativePath.
        // Loading prefers RelativePath.
        var dictState = new Dictionary<string, SynchronizationItemState>(value.Count, StringComparer.OrdinalIgnoreCase);
        foreach (var (k, item) in value)
        {
            dictState[k] = new SynchronizationItemState
            {
                ActivityId = item.ActivityId,
                RelativePath = item.RelativePath,
                SyncLocalLastUpdated = item.SyncLocalLastModified,
                SyncOnlineLastUpdated = item.SyncOnlineLastModified,
                SyncContentRevision = item.SyncContentRevision,
                ExpectedContentRevision = item.ExpectedContentRevision,
                SyncStatus = item.SyncStatus,
                UploadFileId = item.UploadFileId,
                PendingTargetRelativePath = item.PendingTargetRelativePath,
            };
        }

        await _storageService.Set(key, [user.Email], dictState.ToJson())
            .ConfigureAwait(false);
    }

    public async Task<Dictionary<int, PendingFolderOperation>> LoadFolderOperations(string key)
    {
        var user = CurrentUser ?? throw new InvalidFileSyncStateException("CurrentUser is null. Not initialized or Cleanup has been called.");
        var jsonString = await _storageService.Get(key, [user.Email])
            .ConfigureAwait(false);
        // A JSON null payload also yields an empty set instead of null.
        return string.IsNullOrWhiteSpace(jsonString)
            ? []
            : jsonString.FromJson<Dictionary<int, PendingFolderOperation>>() ?? [];
    }

    public async Task SaveFolderOperations(string key, Dictionary<int, PendingFolderOperation> value)
    {
        var user = CurrentUser ?? throw new InvalidFileSyncStateException("CurrentUser is null.");
        await _storageService.Set(key, [user.Email], value.ToJson())
            .ConfigureAwait(false);
    }

    protected override void Dispose(bool disposeManaged)
    {
        _logger.LogDebug("FileSyncUserProvider disposing...");
        base.Dispose(disposeManaged);
        // The user context is only reset on explicit disposal, not from a finalizer path.
        if (!disposeManaged)
        {
            return;
        }
        Cleanup();
    }
}
