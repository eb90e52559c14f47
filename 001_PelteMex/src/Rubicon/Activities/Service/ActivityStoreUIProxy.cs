using PelteMex.Rubicon.Activities.Models;
using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.FileSync.Service;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities.Service;

/// <summary>
/// Builds the list the interface shows: the server's folders and activities, overlaid with local
/// sync states, pending folder changes, pending moves and deletes, locally created activities and
/// pending online-only moves.
/// </summary>
[RubiconObjectProxyable]
public class ActivityStoreUIProxy : IActivityStoreUIProxy
{
    private readonly IActivityStateStore _store;
    private readonly IFileSyncBmoMapProvider _bmoMapProvider;
    private readonly IFolderPendingStore _folderPendingStore;
    private readonly IOnlineActivityMovePendingStore _onlineMovePendingStore;

    public ActivityStoreUIProxy(IActivityStateStore store, IFileSyncBmoMapProvider bmoMapProvider, IFolderPendingStore folderPendingStore, IOnlineActivityMovePendingStore? onlineMovePendingStore = null)
    {
        _store = store;
        _bmoMapProvider = bmoMapProvider;
        _folderPendingStore = folderPendingStore;
        // Without an injected store a private one is created, so moves recorded elsewhere are not
        // seen here.
        _onlineMovePendingStore = onlineMovePendingStore ?? new OnlineActivityMovePendingStore();
    }

    public async Task<ActivitiesAndFoldersResult> GetActivitiesAndFolders()
    {
        var snapshot = await _bmoMapProvider.GetOnlineSnapshot().ConfigureAwait(false);
        var localItems = _store.SnapshotValues();

        var onlineActivities = snapshot.ActivitiesByPath;
        var onlineFolders = snapshot.Folders;
        var pendingFolderOps = _folderPendingStore.Snapshot();

        // Index local status by ActivityId (preferred — stable across moves/renames) and by
        // RelativePath (fallback for offline-created activities that don't have an ActivityId yet).
        var statusByActivityId = new Dictionary<int, SynchronizationStatus>();
        // Case-insensitive so a path differing only in letter case still finds its local status.
        var statusByRelativePath = new Dictionary<string, SynchronizationStatus>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in localItems)
        {
            if (item.ActivityId is { } id)
                statusByActivityId[id] = item.SyncStatus;
            // Every item is also indexed by path; with duplicate paths the last item in the
            // snapshot wins.
            statusByRelativePath[item.RelativePath] = item.SyncStatus;
        }

        // An online activity takes its status by id first, then by its listing path, else null (no
        // local state).
        var activities = onlineActivities.Select(kvp =>
        {
            var view = new ActivitySyncView
            {
                Activity = kvp.Value,
                SyncStatus = statusByActivityId.TryGetValue(kvp.Value.Id, out var byId)
                    ? byId
                    : statusByRelativePath.TryGetValue(kvp.Key, out var byPath)
                        ? byPath
                        : null
            };
            return view;
        }).ToList();

        // Folders are resolved first because both the activity overlays below look up parent
        // folders in the resolved tree, not the raw server one.
        var resolvedFolders = ApplyPendingFolderOperations(onlineFolders, pendingFolderOps);
        // Runs before the locally created activities are added, so its delete filter only touches
        // server-listed entries.
        ApplyPendingActivityOperations(activities, localItems, resolvedFolders);

        // Surface locally-created activities that haven't synced to the server yet, so their
        // sync status (e.g. PendingAdd) is reflected and the user can see them offline.
        // ActivityIds already represented by online activities must be excluded so offline-created
        // activities that later get synced do not appear twice.
        var onlineActivityIds = onlineActivities.Values.Select(a => a.Id).ToHashSet();
        // Locally created entries carry Id 0, so the online-only move step below never matches
        // them.
        AddLocallyCreatedActivities(activities, localItems, onlineActivityIds, resolvedFolders);

        // Apply pending online-only moves locally so the user sees the activity in its new folder
        // immediately, without waiting for the remote delta poll.
        ApplyPendingOnlineOnlyMoves(activities, resolvedFolders);

        return new ActivitiesAndFoldersResult
        {
            Folders = resolvedFolders,
            Activities = activities.ToArray()
        };
    }

    /// <summary>
    /// Local activities (and only activities — folders rarely originate locally) that have an
    /// active sync intent but don't yet exist on the server are added to the activity list so
    /// the user sees their state. The virtual <see cref="BmoActivity.Id"/> is <c>0</c>; consumers
    /// that need a real id should fall back to <see cref="BmoActivity.RelativePath"/>.
    /// </summary>
    private static void AddLocallyCreatedActivities(
        List<ActivitySyncView> activities,
        IReadOnlyList<SynchronizationItem> localItems,
        IReadOnlySet<int> onlineActivityIds,
        BmoFolder[] folders)
    {
        // Keeps items with no id, or whose id is absent from the server list, and skips new items
        // with no sync intent yet (Default) and pending deletes.
        var localOnlyItems = localItems
            .Where(item => (item.ActivityId is not int activityId || !onlineActivityIds.Contains(activityId))
                           && item.SyncStatus is not (SynchronizationStatus.Default or SynchronizationStatus.PendingDelete))
            .ToList();

        if (localOnlyItems.Count == 0)
            return;

        var folderIdsByPath = BuildFolderIdsByPath(folders);

        foreach (var item in localOnlyItems)
        {
            // A top-level file gives an empty directory, which maps to the root folder's
            // empty-path key.
            var directoryRelative = Path.GetDirectoryName(item.RelativePath) ?? string.Empty;
            if (!folderIdsByPath.TryGetValue(directoryRelative, out var parentFolderId))
                continue; // Parent folder isn't known yet — skip; will resurface after the next poll syncs folders.

            activities.Add(new ActivitySyncView
            {
                SyncStatus = item.SyncStatus,
                Activity = new BmoActivity
                {
                    Id = 0,
                    Name = Path.GetFileNameWithoutExtension(item.RelativePath),
                    ParentFolderId = parentFolderId,
                    LastUpdated = item.LocalLastModified,
                    ContentRevision = item.LocalContentRevision,
                    Extension = Path.GetExtension(item.RelativePath).TrimStart('.'),
                    RelativePath = item.RelativePath
                }
            });
        }
    }

    /// <summary>
    /// Overrides/removes activities from the online-only list based on pending mutations:
    /// pending deletes are dropped, pending moves are shown at their new location (with proper ActivityId).
    /// </summary>
    private static void ApplyPendingActivityOperations(
        List<ActivitySyncView> activities,
        IReadOnlyList<SynchronizationItem> localItems,
        BmoFolder[] folders)
    {
        // Drops entries whose status came from a PendingDelete local item.
        activities.RemoveAll(view => view.SyncStatus == SynchronizationStatus.PendingDelete);

        var movedItems = localItems
            .Where(item => item.SyncStatus == SynchronizationStatus.PendingMove && item.ActivityId is int)
            .ToList();

        if (movedItems.Count == 0)
            return;

        // Pending moves are rebuilt from local state with their real id, replacing the server
        // entry at the old place.
        var movedActivityIds = movedItems.Select(item => item.ActivityId!.Value).ToHashSet();
        // Drop the online version of each moved activity (it's now elsewhere).
        activities.RemoveAll(view => view.Activity.Id != 0 && movedActivityIds.Contains(view.Activity.Id));

        var folderIdsByPath = BuildFolderIdsByPath(folders);
        foreach (var item in movedItems)
        {
            var directoryRelative = Path.GetDirectoryName(item.RelativePath) ?? string.Empty;
            // A move into a folder not in the resolved tree is skipped, so the activity vanishes
            // until that folder is known.
            if (!folderIdsByPath.TryGetValue(directoryRelative, out var parentFolderId))
                continue;

            activities.Add(new ActivitySyncView
            {
                SyncStatus = item.SyncStatus,
                Activity = new BmoActivity
                {
                    Id = item.ActivityId!.Value,
                    Name = Path.GetFileNameWithoutExtension(item.RelativePath),
                    ParentFolderId = parentFolderId,
                    LastUpdated = item.LocalLastModified,
                    ContentRevision = item.LocalContentRevision,
                    Extension = Path.GetExtension(item.RelativePath).TrimStart('.'),
                    RelativePath = item.RelativePath
                }
            });
        }
    }

    /// <summary>
    /// Re-applies any active online-only move operations on top of fresh server data, so the
    /// UI stays consistent with the in-flight move until the next poll/retry settles it.
    /// When the server has caught up (parent matches), the pending entry is removed.
    /// </summary>
    private void ApplyPendingOnlineOnlyMoves(
        List<ActivitySyncView> activities,
        BmoFolder[] folders)
    {
        var pending = _onlineMovePendingStore.Snapshot();
        if (pending.Count == 0)
            return;

        // Inverts path-to-id into id-to-path; ids are unique per folder, so this cannot hit a
        // duplicate key.
        var folderPaths = BuildFolderIdsByPath(folders).ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

        foreach (var (activityId, move) in pending)
        {
            // Only the first entry with that id is updated.
            var index = activities.FindIndex(view => view.Activity.Id == activityId);
            if (index < 0)
            {
                // Activity no longer exists server-side — drop the pending move.
                _onlineMovePendingStore.Remove(activityId);
                continue;
            }

            var view = activities[index];
            // If the server-side state already matches the pending move, we're done.
            if (view.Activity.ParentFolderId == move.TargetFolderId
                && string.Equals(view.Activity.Name, move.Name, StringComparison.Ordinal))
            {
                _onlineMovePendingStore.Remove(activityId);
                continue;
            }

            // The pending entry is kept when the target is unknown, so it is tried again on the
            // next listing.
            if (!folderPaths.TryGetValue(move.TargetFolderId, out var basePath))
                continue; // Target folder unknown — leave the server-reported state.

            // Rebuilt paths always use the ".bpf" extension; the root's empty base gives just the
            // file name, e.g. "Plan.bpf".
            var newRelativePath = string.IsNullOrEmpty(basePath)
                ? move.Name + ".bpf"
                : Path.Combine(basePath, move.Name + ".bpf");

            activities[index] = view with
            {
                Activity = view.Activity with
                {
                    Name = move.Name,
                    ParentFolderId = move.TargetFolderId,
                    RelativePath = newRelativePath
                }
            };
        }
    }

    private static Dictionary<string, int> BuildFolderIdsByPath(BmoFolder[] folders)
    {
        var idsByPath = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // The first folder with ParentFolderId 0 is the root; with none, no paths resolve and
        // every lookup by path fails.
        var rootFolder = folders.FirstOrDefault(folder => folder.ParentFolderId == 0);
        if (rootFolder is null)
            return idsByPath;

        var pathsById = new Dictionary<int, string>
        {
            [rootFolder.Id] = string.Empty
        };
        idsByPath[string.Empty] = rootFolder.Id;

        var queue = new Queue<int>([rootFolder.Id]);

        while (queue.Count > 0)
        {
            var parentId = queue.Dequeue();
            // Scans all folders per dequeued parent, so cost grows with folder count squared.
            foreach (var childFolder in folders.Where(f => f.ParentFolderId == parentId))
            {
                // Unnamed folders and their whole subtree get no path, since their children never
                // find a parent path.
                if (string.IsNullOrWhiteSpace(childFolder.Name))
                    continue;

                if (!pathsById.TryGetValue(parentId, out var parentPath))
                    continue;

                // E.g. root "" then "A" then "B" gives "A" then "A\B" on Windows; keys use the
                // platform separator.
                var pathSoFar = Path.Combine(parentPath, childFolder.Name);
                pathsById[childFolder.Id] = pathSoFar;
                idsByPath[pathSoFar] = childFolder.Id;
                queue.Enqueue(childFolder.Id);
            }
        }

        return idsByPath;
    }

    /// <summary>
    /// Applies local pending folder mutations (delete/rename/move) on top of the server folder snapshot.
    /// Pending deletes remove the folder *and* hide all descendants (so they don't appear orphaned).
    /// Pending renames/moves rewrite the folder's <c>Name</c>/<c>ParentFolderId</c> in the projection,
    /// so the UI sees the user's locally-issued change until the next online poll catches up.
    /// </summary>
    private static BmoFolder[] ApplyPendingFolderOperations(
        IReadOnlyList<BmoFolder> onlineFolders,
        IReadOnlyDictionary<int, PendingFolderOperation> pending)
    {
        if (pending.Count == 0)
            return onlineFolders.ToArray();

        var pendingDeleted = CollectPendingDeletedIds(onlineFolders, pending);

        var result = new List<BmoFolder>(onlineFolders.Count);
        foreach (var folder in onlineFolders)
        {
            if (pendingDeleted.Contains(folder.Id))
                continue;

            if (pending.TryGetValue(folder.Id, out var op))
            {
                switch (op.Kind)
                {
                    case PendingFolderOperationKind.Rename:
                        // A null new name keeps the server name.
                        result.Add(folder with { Name = op.NewName ?? folder.Name });
                        continue;
                    // A move can also rename; either field left null keeps the server value.
                    case PendingFolderOperationKind.Move:
                        result.Add(folder with
                        {
                            Name = op.NewName ?? folder.Name,
                            ParentFolderId = op.TargetParentId ?? folder.ParentFolderId
                        });
                        continue;
                }
            }

            result.Add(folder);
        }

        return result.ToArray();
    }

    /// <summary>
    /// Walks descendants of every pending-deleted folder so the result includes the deleted folder
    /// and all of its descendant ids — used to filter them out of the projection in one pass.
    /// </summary>
    private static HashSet<int> CollectPendingDeletedIds(
        IReadOnlyList<BmoFolder> folders,
        IReadOnlyDictionary<int, PendingFolderOperation> pending)
    {
        var deleted = pending
            .Where(kvp => kvp.Value.Kind == PendingFolderOperationKind.Delete)
            .Select(kvp => kvp.Key)
            .ToHashSet();

        if (deleted.Count == 0)
            return deleted;

        var childrenByParent = folders.GroupBy(folder => folder.ParentFolderId)
            .ToDictionary(group => group.Key, group => group.ToArray());

        // Breadth-first over the parent index; deleted.Add returning false stops revisits, so
        // cycles in the parent links cannot loop forever.
        var queue = new Queue<int>(deleted);
        while (queue.Count > 0)
        {
            var parentId = queue.Dequeue();
            if (!childrenByParent.TryGetValue(parentId, out var children))
                continue;

            foreach (var child in children)
                if (deleted.Add(child.Id))
                    queue.Enqueue(child.Id);
        }

        return deleted;
    }
}
