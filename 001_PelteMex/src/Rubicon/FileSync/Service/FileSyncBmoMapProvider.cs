using System.Collections.Frozen;
using System.Diagnostics;
using PelteMex.Rubicon.Bmo.Api;
using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.Utils;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.FileSync.Service;

public partial class FileSyncBmoMapProvider : DisposableBase, IFileSyncBmoMapProvider
{
    private readonly ILogger<FileSyncBmoMapProvider> _logger;
    private readonly IBmoApiClient _bmoApiClient;

    // Maps are fetched from BMO with an ETag. Null until BMO returns a body, so we fetch at least once.
    private string? _lastFoldersETag;
    private string? _lastActivitiesETag;

    /// <summary>
    /// Paths compare case-insensitively everywhere, so names differing only in case clash in the
    /// path maps.
    /// </summary>
    private static StringComparer PathComparer => StringComparer.OrdinalIgnoreCase;
    /// <summary>
    /// These hold ids already warned about, so repeated fetches don't log the same invalid entry
    /// again; Cleanup clears them.
    /// </summary>
    private readonly HashSet<int> _alreadyLoggedActivities = [];
    private readonly HashSet<int> _alreadyLoggedFolders = [];

    /// <summary>The immutable maps. Replaced wholesale (behind a lock) on every change.</summary>
    private volatile OnlineMaps _state = OnlineMaps.Empty;

    /// <summary>Serializes <see cref="Publish"/>, so that concurrent folder and activity updates don't overwrite each other.</summary>
    private readonly Lock _publishGate = new();

    /// <summary>Raised after every change that produces a complete snapshot.</summary>
    public event Action? MapsChanged;

    internal TimeSpan OnlineSnapshotTimeout { get; init; } = TimeSpan.FromSeconds(10);

    public FileSyncBmoMapProvider(IBmoApiClient bmoApiClient, ILogger<FileSyncBmoMapProvider> logger)
    {
        _bmoApiClient = bmoApiClient;
        _logger = logger;
        _logger.LogDebug("FileSyncBmoMapProvider created.");
    }

    #region IFileSyncBmoMapProvider

    /// <inheritdoc cref="IFileSyncBmoMapProvider.CurrentBmoFolderIds"/>
    public IReadOnlySet<int> CurrentBmoFolderIds => _state.FolderIds;

    /// <inheritdoc cref="IFileSyncBmoMapProvider.CurrentBmoFolders"/>
    public IReadOnlyList<BmoFolder> CurrentBmoFolders => _state.Folders;

    /// <inheritdoc cref="IFileSyncBmoMapProvider.CurrentBmoFolderPathsById"/>
    public IReadOnlyDictionary<int, string> CurrentBmoFolderPathsById => _state.FolderPathsById;

    /// <inheritdoc cref="IFileSyncBmoMapProvider.CurrentBmoFolderIdsByPath"/>
    public IReadOnlyDictionary<string, int> CurrentBmoFolderIdsByPath => _state.FolderIdsByPath;

    /// <inheritdoc cref="IFileSyncBmoMapProvider.CurrentBmoActivitiesByPath"/>
    public IReadOnlyDictionary<string, BmoActivity> CurrentBmoActivitiesByPath => _state.ActivitiesByPath;

    /// <inheritdoc cref="IFileSyncBmoMapProvider.CurrentBmoActivitiesById"/>
    public IReadOnlyDictionary<int, BmoActivity> CurrentBmoActivitiesById => _state.ActivitiesById;

    /// <inheritdoc cref="IFileSyncBmoMapProvider.FoldersCreatedSinceFetch"/>
    public bool FoldersCreatedSinceFetch => _state.FoldersCreatedSinceFetch;

    public async Task<OnlineSnapshot> GetOnlineSnapshot()
    {
        OnlineMaps state = _state;

        // Once any snapshot exists, the last complete one is returned at once, even while newer
        // folder data waits for activities.
        if (state.Snapshot is { } ready)
        {
            return ready;
        }

        if (state.FirstSnapshot is not { } pending)
        {
            throw new OnlineSnapshotNotReadyException("No online activities snapshot is loading.");
        }

        try
        {
            // The wait is capped by OnlineSnapshotTimeout (10 seconds by default). On timeout the
            // pending source is left in place for later callers.
            return await pending.Task.WaitAsync(OnlineSnapshotTimeout).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            throw new OnlineSnapshotNotReadyException("The online activities snapshot has not finished loading.");
        }
    }

    /// <inheritdoc cref="IFileSyncBmoMapProvider.Cleanup"/>
    public void Cleanup()
    {
        Publish(state =>
        {
            _alreadyLoggedActivities.Clear();
            _alreadyLoggedFolders.Clear();

            // Waiters on a pending first load are failed, not left hanging, because Empty has no
            // FirstSnapshot to complete them later.
            state.FirstSnapshot?.TrySetException(
                new OnlineSnapshotNotReadyException("The online maps were reset."));

            return OnlineMaps.Empty;
        });

        // The ETags are cleared only after the maps are emptied, so the next fetches ask for full
        // bodies instead of getting not-modified against empty maps.
        _lastFoldersETag = null;
        _lastActivitiesETag = null;
    }

    /// <inheritdoc cref="IFileSyncBmoMapProvider.UpdateBmoFoldersMap"/>
    public async Task<bool> UpdateBmoFoldersMap()
    {
        Publish(state =>
        {
            // A completion source is created only before the first snapshot, and only one at a
            // time. Later calls reuse the pending one or rely on the stored Snapshot.
            return state.Snapshot is not null || state.FirstSnapshot is not null
                ? state
                : state with
                {
                    FirstSnapshot = new TaskCompletionSource<OnlineSnapshot>(TaskCreationOptions.RunContinuationsAsynchronously)
                };
        });

        try
        {
            return await FetchFoldersMap().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            FailFirstLoad(ex);
            throw;
        }
    }

    /// <inheritdoc cref="IFileSyncBmoMapProvider.UpdateBmoActivitiesMap"/>
    public async Task<bool> UpdateBmoActivitiesMap()
    {
        try
        {
            return await FetchActivitiesMap().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            FailFirstLoad(ex);
            throw;
        }
    }

    #endregion // IFileSyncBmoMapProvider

    private async Task<bool> FetchFoldersMap()
    {
        long start = Stopwatch.GetTimestamp();

        // Fetch the current folders from BMO, skipping the transfer when our copy is still current
        ConditionalApiResponse<BmoFolder[]> foldersResult = await _bmoApiClient.GetOnlineFolders(_lastFoldersETag);
        if (foldersResult.NotModified)
        {
            // No changes - keep the current maps
            LogUpToDate("UpdateBmoFoldersMap", Common.NetStandard.Diagnostics.Elapsed.Milliseconds(start));
            return false;
        }

        BmoFolder[] bmoFolders = foldersResult.Data
            ?? throw new OnlineSnapshotNotReadyException("No folders response was received/deserializable from BMO.");

        MapBmoFolders(bmoFolders);
        // The ETag is set only after the map is published. If mapping throws, the next call sends
        // the old ETag and gets the full body again, not a not-modified answer over a stale map.
        _lastFoldersETag = foldersResult.ETag; // Only advance once the new folders are actually in use.

        _logger.LogTrace(
            "UpdateBmoFoldersMap: Folders count=[{FoldersCount}]. Duration=[{Duration:N0}].",
            bmoFolders.Length,
            Common.NetStandard.Diagnostics.Elapsed.Milliseconds(start));

        return true;
    }

    private async Task<bool> FetchActivitiesMap()
    {
        long start = Stopwatch.GetTimestamp();

        ConditionalApiResponse<BmoActivity[]> activitiesResult = await _bmoApiClient.GetOnlineActivities(_lastActivitiesETag);

        BmoActivity[] activities;
        // Not-modified only means the activity list is unchanged. If folders were remapped since,
        // the held paths are stale, so they are rebuilt from the held activities rather than
        // refetched.
        if (activitiesResult.NotModified)
        {
            OnlineMaps held = _state;
            if (held.ActivityPathsCurrent)
            {
                LogUpToDate("UpdateBmoActivitiesMap", Common.NetStandard.Diagnostics.Elapsed.Milliseconds(start));
                return false;
            }

            // The list is unchanged but folders have been renamed since the paths were built, so rebuild them from the list we already hold
            _logger.LogTrace(
                "UpdateBmoActivitiesMap: Up to date, but folders changed; rebuilding paths for {Count} known activities.", held.ActivitiesById.Count);
            // ActivitiesById holds every activity, including invalid ones, so the rebuild sees the
            // same set the last body had, except for activities hidden by a path clash, whose
            // later owner replaced them in ActivitiesById too.
            activities = [.. held.ActivitiesById.Values];
        }
        else
        {
            if (activitiesResult.Data is null)
            {
                throw new OnlineSnapshotNotReadyException("No activities response was received/deserializable from BMO.");
            }

            activities = activitiesResult.Data;
            // The ETag is set before MapBmoActivities runs. If mapping then throws, the next
            // not-modified answer falls back to the held activities.
            _lastActivitiesETag = activitiesResult.ETag; // Only advance once the new activities are actually in use.

            if (_logger.IsEnabled(LogLevel.Trace))
            {
                _logger.LogTrace(
                    "UpdateBmoActivitiesMap: Activities=[{Activities}]. Duration=[{Duration:N0}].",
                    activities.ToJson(), Common.NetStandard.Diagnostics.Elapsed.Milliseconds(start));
            }
        }

        MapBmoActivities(activities);

        return true;
    }

    public void RegisterCreatedFolder(BmoFolder folder, string relativePath)
    {
        Publish(state =>
        {
            OnlineMaps next = state with
            {
                Folders = [.. state.Folders.Where(f => f.Id != folder.Id), folder],
                FolderIds = state.FolderIds.Append(folder.Id).ToFrozenSet(),
                FolderPathsById = state.FolderPathsById
                    .Where(kvp => kvp.Key != folder.Id)
                    .Append(new KeyValuePair<int, string>(folder.Id, relativePath))
                    .ToFrozenDictionary(),
                FolderIdsByPath = state.FolderIdsByPath
                    .Where(kvp => !PathComparer.Equals(kvp.Key, relativePath))
                    .Append(new KeyValuePair<string, int>(relativePath, folder.Id))
                    .ToFrozenDictionary(PathComparer),
                FoldersCreatedSinceFetch = true,
            };

            return next;
        });
    }

    public async Task<BmoActivityBpf?> GetBmoActivityData(int bmoActivityId)
    {
        _logger.LogTrace("GetBmoActivityData: Start. Id=[{BmoActivityId}]", bmoActivityId);

        BmoActivityBpf? activityData = await _bmoApiClient.GetOnlineActivityData(bmoActivityId);

        _logger.LogTraceWithValueToJsonObject("GetBmoActivityData: Activity=[{ActivityBpf}].", activityData);

        return activityData;
    }

    protected override void Dispose(bool disposeManaged)
    {
        _logger.LogDebug("FileSyncBmoMapProvider disposing...");

        base.Dispose(disposeManaged);

        if (!disposeManaged)
        {
            return;
        }

        Cleanup();
    }

    #region Publishing

    /// <summary>A failed first load must inform those already waiting, not wait forever.</summary>
    private void FailFirstLoad(Exception error)
    {
        Publish(state =>
        {
            if (state.Snapshot is null && state.FirstSnapshot is { } pending)
            {
                pending.TrySetException(
                    new OnlineSnapshotNotReadyException("The online activities snapshot could not be loaded: " + error.Message));

                // The failed source is removed, so the next UpdateBmoFoldersMap creates a fresh
                // one for new waiters.
                return state with { FirstSnapshot = null };
            }

            return state;
        });
    }

    /// <summary>
    /// Change the state over <see cref="_state"/>. Effectively all state change should go through
    /// here, because concurrent updates would interfere with each other, since folders and their paths
    /// and activities and their paths feed into each other.
    /// </summary>
    private void Publish(Func<OnlineMaps, OnlineMaps> change)
    {
        OnlineSnapshot? ready;

        lock (_publishGate)
        {
            OnlineMaps current = _state;
            OnlineMaps next = change(current);
            // Returning the same instance signals "no change": nothing is published and
            // MapsChanged is not raised.
            if (ReferenceEquals(next, current))
            {
                return;
            }

            ready = TryCreateSnapshot(next);
            // The snapshot is stored in the same swap as the maps, so readers never see complete
            // maps without their snapshot. If the state is incomplete, Snapshot is cleared because
            // `next` was built from `current` and any old Snapshot is dropped only when ready is
            // null... in fact the copied Snapshot survives in `next`, so GetOnlineSnapshot keeps
            // returning the last complete one.
            _state = ready is not null ? next with { Snapshot = ready } : next;

            if (ready is not null)
            {
                // The first snapshot's waiters are released inside the lock.
                // RunContinuationsAsynchronously keeps their continuations from running on this
                // thread while it holds the gate.
                next.FirstSnapshot?.TrySetResult(ready);
            }
        }

        // The event is raised outside the lock, so handlers that call back into Publish cannot
        // deadlock on _publishGate.
        if (ready is not null)
        {
            MapsChanged?.Invoke();
        }
    }

    /// <returns>The snapshot iff the maps are complete, otherwise <c>null</c>.</returns>
    private static OnlineSnapshot? TryCreateSnapshot(OnlineMaps state)
    {
        if (!state.FoldersLoaded || !state.ActivityPathsCurrent)
        {
            return null;
        }

        // Invalid activities look as if they don't exist for FileSync.
        FrozenDictionary<string, BmoActivity> withPath = state.ActivitiesByPath
            .Where(kvp => kvp.Value.RelativePath is not null)
            .ToFrozenDictionary(PathComparer);

        return new OnlineSnapshot(state.Folders, withPath);
    }

    #endregion Publishing

    #region Map builders

    // BMO activities are keyed by id, so multiple activities may share a name — on disk they can't.
    private void MapBmoFolders(BmoFolder[] currentBmoFolders)
    {
        Publish(state =>
        {
            (Dictionary<int, string> pathsById, Dictionary<string, int> idsByPath) =
                BuildFolderPathMaps(currentBmoFolders);

            // Mapping folders always marks activity paths stale, so no snapshot is published until
            // the activities are mapped again against these folder paths.
            return state with
            {
                // Do not hold on to the passed-in list, because the caller may modify it afterwards.
                Folders = [.. currentBmoFolders],

                FolderIds = currentBmoFolders.Select(x => x.Id).ToFrozenSet(),

                FolderPathsById = pathsById.ToFrozenDictionary(),
                FolderIdsByPath = idsByPath.ToFrozenDictionary(comparer: PathComparer),

                FoldersLoaded = true,
                FoldersCreatedSinceFetch = false,
                ActivityPathsCurrent = false,
            };
        });
    }

    private (Dictionary<int, string> Paths, Dictionary<string, int> Ids) BuildFolderPathMaps(BmoFolder[] currentBmoFolders)
    {
        Dictionary<int, string> pathsById = [];
        Dictionary<string, int> idsByPath = new(PathComparer);

        if (currentBmoFolders.Length == 0)
        {
            return (pathsById, idsByPath); // Nothing is here.
        }

        // The first folder with ParentFolderId 0 is the root. Any other folder with parent 0 is
        // never visited, because the walk only starts from this one.
        BmoFolder? root = currentBmoFolders.FirstOrDefault(x => x.ParentFolderId == 0);
        if (root is null)
        {
            _logger.LogWarning("BuildFolderPathMaps: No root folder found. Folders=[{Folders}].", (object)currentBmoFolders);
            return (pathsById, idsByPath);
        }

        int id = root.Id;
        // The empty string is the root's key in FolderIdsByPath.
        string path = string.Empty; // Root of BMO = FileSync root.
        pathsById[id] = path;
        idsByPath[path] = id;

        Queue<int> queue = new([id]);
        while (queue.Count != 0)
        {
            int parentFolderId = queue.Dequeue();
            // A folder whose parent id is never reached from the root, including one caught in a
            // parent cycle, is never dequeued here, so it gets no path and is not logged as
            // invalid.
            foreach (BmoFolder folder in currentBmoFolders.Where(x => x.ParentFolderId == parentFolderId))
            {
                if (string.IsNullOrWhiteSpace(folder.Name) || !pathsById.ContainsKey(parentFolderId))
                {
                    // A nameless folder, or one whose parent has no path, can't be placed on disk.
                    if (!_alreadyLoggedFolders.Contains(folder.Id))
                    {
                        _alreadyLoggedFolders.Add(folder.Id);
                        _logger.LogWarning(
                            "BuildFolderPathMaps: Folder is invalid. FolderName=[{FolderName}]. ParentFolderId=[{ParentFolderId}]",
                            folder.Name, parentFolderId);
                    }

                    continue;
                }

                int folderId = folder.Id;
                // Breadth-first order means a parent's path is always set before its children are
                // visited, so the ContainsKey check above only fails for folders whose parent was
                // itself rejected. Example: root "" with child "A" and grandchild "B" gives "A"
                // and then "A/B" (with the platform separator).
                path = Path.Combine(pathsById[parentFolderId], folder.Name);
                pathsById[folderId] = path;
                // If two folders share a path the later one wins, like for activities.
                idsByPath[path] = folderId;

                queue.Enqueue(folderId);
            }
        }

        return (pathsById, idsByPath);
    }

    private void MapBmoActivities(BmoActivity[] bmoActivities)
    {
        Publish(state =>
        {
            (
                FrozenDictionary<string, BmoActivity> byPath,
                FrozenDictionary<int, BmoActivity> byId
            ) = BuildActivityMaps(bmoActivities, state.FolderPathsById);

            return state with
            {
                ActivitiesByPath = byPath,
                ActivitiesById = byId,
                ActivityPathsCurrent = true,
            };
        });
    }

    private (
        FrozenDictionary<string, BmoActivity> ByPath,
        FrozenDictionary<int, BmoActivity> ById
        ) BuildActivityMaps(BmoActivity[] bmoActivities, FrozenDictionary<int, string> folderPathsById)
    {
        Dictionary<string, BmoActivity> byPath = new(PathComparer);
        Dictionary<int, BmoActivity> byId = [];

        foreach (BmoActivity bmoActivity in bmoActivities)
        {
            bool hasParentPath = folderPathsById.TryGetValue(bmoActivity.ParentFolderId, out string? parentPath);

            string relativePath;
            if (string.IsNullOrWhiteSpace(bmoActivity.Name) || string.IsNullOrWhiteSpace(bmoActivity.OriginalFileName) || !hasParentPath)
            {
                if (!_alreadyLoggedActivities.Contains(bmoActivity.Id))
                {
                    _alreadyLoggedActivities.Add(bmoActivity.Id);
                    _logger.LogWarning(
                        "MapBmoActivities: Activity is invalid. Name=[{Name}]. OriginalFileName=[{OriginalFileName}]. ParentFolderId=[{ParentFolderId}]. HasParentPath=[{HasParentPath}]",
                        bmoActivity.Name, bmoActivity.OriginalFileName, bmoActivity.ParentFolderId, hasParentPath);
                }

                // Invalid activities stay in both maps under a per-id key, so ActivitiesById still
                // lists every activity for the not-modified rebuild, while TryCreateSnapshot drops
                // them because RelativePath is null.
                string invalidKey = InvalidActivityKey(bmoActivity.Id);
                byPath[invalidKey] = byId[bmoActivity.Id] = bmoActivity with { RelativePath = null };
                continue;
            }

            relativePath = Path.Combine(parentPath!, bmoActivity.GetLocalFileName());
            // Activities listed later take the path; the earlier one stays in byId but loses its
            // path entry. Add returns false once the hidden id is logged, so each clash warns only
            // once per id until Cleanup.
            if (byPath.TryGetValue(relativePath, out BmoActivity? pathOwner))
            {
                if (_alreadyLoggedActivities.Add(pathOwner.Id))
                {
                    _logger.LogWarning(
                        "MapBmoActivities: Two activities are listed at the same path. The first is hidden from the path map. Path=[{Path}] HiddenId=[{HiddenId}] UsedId=[{UsedId}]",
                        relativePath, pathOwner.Id, bmoActivity.Id);
                }
            }

            byPath[relativePath] = byId[bmoActivity.Id] = bmoActivity with { RelativePath = relativePath };
        }

        return (byPath.ToFrozenDictionary(comparer: PathComparer), byId.ToFrozenDictionary());
    }

    // The path-map key an invalid activity is stored under, which no real path matches.
    private static string InvalidActivityKey(int activityId) => $"<invalid:{activityId}>";

    #endregion

    #region Logs

    [LoggerMessage(Level = LogLevel.Trace, Message = "{Method}: Up to date. Duration=[{Duration:N0}].")]
    private partial void LogUpToDate(string method, double duration);

    #endregion // Logs

    /// <summary>
    /// Everything observable on this.
    /// A new value is published whenever BMO data is mapped; a published value is never changed.
    /// </summary>
    private sealed record OnlineMaps
    {
        /// <summary>The folders set in <see cref="MapBmoFolders"/>.</summary>
        public IReadOnlyList<BmoFolder> Folders { get; init; }

        /// <summary>The folder ids set in <see cref="MapBmoFolders"/>.</summary>
        public FrozenSet<int> FolderIds { get; init; }

        /// <summary>The folder paths by id set in <see cref="MapBmoFolders"/>.</summary>
        public FrozenDictionary<int, string> FolderPathsById { get; init; }

        /// <summary>The folder ids by path set in <see cref="MapBmoFolders"/>.</summary>
        public FrozenDictionary<string, int> FolderIdsByPath { get; init; }

        /// <summary>The activities by path set in <see cref="MapBmoActivities"/>.</summary>
        public FrozenDictionary<string, BmoActivity> ActivitiesByPath { get; init; }

        /// <summary>The activities by id set in <see cref="MapBmoActivities"/>.</summary>
        public FrozenDictionary<int, BmoActivity> ActivitiesById { get; init; }

        /// <summary>True if all the above maps for folders are loaded.</summary>
        public bool FoldersLoaded { get; init; }

        /// <summary>True if the above maps for activities are loaded and are current with the folders maps.</summary>
        public bool ActivityPathsCurrent { get; init; }

        /// <summary>True if folders were created locally since the last fetch. Reset by the next fetch.</summary>
        public bool FoldersCreatedSinceFetch { get; init; }

        /// <summary>The latest complete snapshot, if one was published.</summary>
        public OnlineSnapshot? Snapshot { get; init; }

        /// <summary>
        /// Task awaited by <see cref="GetOnlineSnapshot"/> callers while there is no snapshot yet, completed by the next complete publishing.
        /// </summary>
        public TaskCompletionSource<OnlineSnapshot>? FirstSnapshot { get; init; }

        public OnlineMaps()
        {
            Folders = [];
            FolderIds = FrozenSet<int>.Empty;
            FolderPathsById = FrozenDictionary<int, string>.Empty;
            FolderIdsByPath = EmptyByPath<int>();
            ActivitiesByPath = EmptyByPath<BmoActivity>();
            ActivitiesById = FrozenDictionary<int, BmoActivity>.Empty;
        }

        public static readonly OnlineMaps Empty = new();

        private static FrozenDictionary<string, T> EmptyByPath<T>() =>
            new Dictionary<string, T>(PathComparer).ToFrozenDictionary(comparer: PathComparer);
    }
}
