using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using PelteMex.Rubicon.Activities.Service;
using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.Utils.Extensions;
using Common.NetStandard.Storage;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.FileSync.Service
{
    /// <summary>
    /// Brings the state store into line with a full listing of local files and the current online
    /// activities, and flags online moves for later handling.
    /// </summary>
    public class LocalFileReconciler : ILocalFileReconciler
    {
        private readonly IFileSyncBmoMapProvider _bmoMapProvider;
        private readonly IFileOperations _fileOperations;
        private readonly PelteMex.Rubicon.Activities.Service.IActivityStateStore _store;
        private readonly PelteMex.Rubicon.Activities.Service.IActivityStoreUpdater _storeUpdater;
        private readonly ILogger<LocalFileReconciler> _logger;

        public LocalFileReconciler(IFileSyncBmoMapProvider bmoMapProvider, IFileOperations fileOperations,
            PelteMex.Rubicon.Activities.Service.IActivityStateStore store, PelteMex.Rubicon.Activities.Service.IActivityStoreUpdater storeUpdater, ILogger<LocalFileReconciler> logger)
        {
            _bmoMapProvider = bmoMapProvider;
            _fileOperations = fileOperations;
            _store = store;
            _storeUpdater = storeUpdater;
            _logger = logger;
        }

        public void Reconcile(IEnumerable<LocalFileInfo> currentLocalFiles, IReadOnlyList<FolderRename>? appliedFolderRenames = null)
        {
            // The folder renames already applied locally. A file under a renamed folder's new
            // path that is still listed online at its old path is that folder's not-yet-applied
            // online rename - not a genuine online move, so it must not be flagged MovedOnline.
            var appliedRenames = appliedFolderRenames ?? Array.Empty<FolderRename>();
            // Materialised once, because the listing is walked several times: for the path set,
            // the ownership claims and the main loop.
            var files = currentLocalFiles.ToList();

            // Relative paths of all local files on disk. Lets us detect that an online
            // move or rename would overwrite another local file before we perform it.
            var localRelativePaths = files.Select(f => f.RelativePath)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Despite its name, this map is keyed by activity ID; path lookups go through
            // CurrentBmoActivitiesByPath.
            var onlineByPath = _bmoMapProvider.CurrentBmoActivitiesById;

            // An activity must not be matched by ID to two local files at once. The file with
            // the matching path has the claim, otherwise the first one wins.
            var activityOwners = ClaimTrackedActivityIds(files, onlineByPath);

            // Relative paths of all processed local files.
            var foundActivityPaths = new List<string>();

            // Create or update sync items for all current local files
            foreach (var localFile in files)
            {
                var relativePath = localFile.RelativePath;
                foundActivityPaths.Add(relativePath);

                var syncItem = GetOrCreateSyncItem(relativePath);

                // Items with a pending move skip matching, so an online state that is still
                // catching up cannot override the locally started move.
                if (syncItem.SyncStatus == SynchronizationStatus.PendingMove)
                {
                    // Pending move: only refresh the local file state.
                    if (ShouldRefreshLocalContentRevision(localFile, syncItem))
                    {
                        syncItem.LocalContentRevision = _fileOperations.TryCalculateMD5(localFile.FilePath);
                    }
                    syncItem.LocalLastModified = localFile.LastModified;
                    syncItem.LocalFilePath = localFile.FilePath;
                }
                else
                {
                    var bmoActivity = FindBmoActivity(syncItem, relativePath, onlineByPath, activityOwners, out var pathTakenBy);

                    // Warns only when the flag goes from clear to set, so a lasting conflict is
                    // logged once rather than on every run.
                    if (pathTakenBy != null && !syncItem.OnlinePathTaken)
                    {
                        _logger.LogWarning("Reconcile: Path is taken online by an activity another local file tracks. Not uploading this file. " +
                            "Path=[{Path}] Id=[{Id}] TrackedBy=[{TrackedBy}]", relativePath, pathTakenBy.Id, activityOwners[pathTakenBy.Id]);
                    }

                    // Remember whether the path is taken online by an activity another file tracks.
                    syncItem.OnlinePathTaken = pathTakenBy != null;

                    var hasActivity = bmoActivity != null;
                    var onlinePath = bmoActivity?.RelativePath;

                    // A differing online path counts as an online move unless it is exactly what a
                    // locally applied folder rename would explain.
                    if (onlinePath != null && !IsSamePath(onlinePath, relativePath) && !IsStaleFolderRenameArtifact(relativePath, onlinePath, appliedRenames))
                    {
                        // A move only happens once the destination is free of other local files.
                        if (localRelativePaths.Contains(onlinePath))
                        {
                            _logger.LogWarning("Reconcile: Activity moved online, but its new path is occupied by another local file. Not moved. " +
                                "Id=[{Id}] Path=[{Path}] OnlinePath=[{OnlinePath}]", bmoActivity!.Id, relativePath, onlinePath);
                        }
                        else
                        {
                            _logger.LogDebug("Reconcile: Activity moved online. Id=[{Id}] OldPath=[{OldPath}] NewPath=[{NewPath}]",
                                bmoActivity!.Id, relativePath, onlinePath);
                            _storeUpdater.MarkMovedOnline(syncItem, onlinePath);
                        }
                    }

                    // Only hash the file when the revision could actually have changed.
                    if (ShouldRefreshLocalContentRevision(localFile, syncItem))
                    {
                        syncItem.LocalContentRevision = _fileOperations.TryCalculateMD5(localFile.FilePath);
                    }
                    syncItem.LocalLastModified = localFile.LastModified;
                    syncItem.LocalFilePath = localFile.FilePath;

                    // With no online match, the online fields are reset to MinValue and null
                    // instead of keeping values from an earlier run.
                    syncItem.OnlineLastModified = hasActivity ? bmoActivity!.LastUpdated.ToLocalTime() : DateTime.MinValue;
                    syncItem.OnlineContentRevision = hasActivity ? bmoActivity!.ContentRevision : null;
                    if (hasActivity)
                    {
                        syncItem.ActivityId = bmoActivity!.Id;
                        // After a conflict-free upload we can catch up the sync revision right away,
                        // so we don't risk seeing this online file change as coming from BMO.
                        if (syncItem.ExpectedContentRevision != null &&
                            syncItem.OnlineContentRevision == syncItem.ExpectedContentRevision &&
                            syncItem.SyncContentRevision != syncItem.OnlineContentRevision)
                        {
                            syncItem.SyncContentRevision = syncItem.OnlineContentRevision;
                            syncItem.SyncOnlineLastModified = syncItem.OnlineLastModified;
                        }
                    }
                }
            }

            // Remove all sync items that are not in the current state anymore.
            RemoveStale(foundActivityPaths);

            // Re-key the items that were moved online to their new relative paths.
            ReKeyMovedActivities();

            _logger.LogTraceWithValueToJsonObject("SynchronizationItems=[{SynchronizationItems}].", _store.Values);
        }

        // Get the sync item for the path, or create and add a new one.
        private SynchronizationItem GetOrCreateSyncItem(string relativePath)
        {
            if (_store.Items.TryGetValue(relativePath, out var syncItem))
            {
                return syncItem;
            }

            syncItem = new SynchronizationItem { RelativePath = relativePath };
            _store.Add(relativePath, syncItem);
            return syncItem;
        }

        // Remove the sync items that are not in the current list of local files anymore.
        private void RemoveStale(IReadOnlyCollection<string> processedRelativePaths)
        {
            // Except compares keys with default, case-sensitive equality, so a key that differs
            // from the disk listing only in case counts as stale.
            var stale = _store.Items.Keys.Except(processedRelativePaths).ToArray();
            if (stale.Length == 0)
            {
                return;
            }

            _logger.LogTraceWithValueToJsonObject("RemoveStale: [{StaleItems}].", stale);

            foreach (var staleRelativePath in stale)
            {
                // Keep items that still await synchronization.
                var removeStale = _store.Items[staleRelativePath].SyncStatus is not
                    (SynchronizationStatus.PendingDelete or SynchronizationStatus.PendingMove);
                if (removeStale)
                {
                    _store.Remove(staleRelativePath);
                }
            }
        }

        // Re-key SynchronizationItems for online moved activities to their new relative paths
        private void ReKeyMovedActivities()
        {
            // Materialised into a list because Rekey changes the store being enumerated.
            var toReKey = _store.Items
                .Where(kvp => kvp.Value.SyncStatus == SynchronizationStatus.MovedOnline
                              && !string.Equals(kvp.Key, kvp.Value.RelativePath, StringComparison.OrdinalIgnoreCase))
                .ToList();

            foreach (var (oldKey, item) in toReKey)
            {
                var newKey = item.RelativePath!;

                // If we can't rekey (store conflict), restore the item to its old path and status.
                if (!_store.Rekey(oldKey, newKey, item))
                {
                    item.RelativePath = oldKey;
                    item.SyncStatus = SynchronizationStatus.Default;
                }
                else
                {
                    _logger.LogDebug("ReKeyMovedActivities: Re-keyed item Id=[{Id}] OldKey=[{OldKey}] NewKey=[{NewKey}].",
                        item.ActivityId, oldKey, newKey);
                }
            }
        }
        

        // The costly MD5 of a local file only has to be recalculated when its modification time or path changed.
        private static bool ShouldRefreshLocalContentRevision(LocalFileInfo localFile, SynchronizationItem syncItem)
        {
            // A null revision always forces hashing, so a new item gets its first MD5 even when
            // the timestamps match.
            return syncItem.LocalContentRevision == null
                || syncItem.LocalLastModified != localFile.LastModified
                || !string.Equals(syncItem.LocalFilePath, localFile.FilePath, StringComparison.OrdinalIgnoreCase);
        }

        // A local file under a locally renamed folder's new path that is still listed online
        // at the matching old path is an artifact of the folder rename not yet applied online -
        // not a genuine online move that must be reversed.
        private static bool IsStaleFolderRenameArtifact(string localRelativePath, string onlineRelativePath, IReadOnlyList<FolderRename> appliedFolderRenames)
        {
            foreach (var rename in appliedFolderRenames)
            {
                // The file is under a renamed folder's new path.
                if (!localRelativePath.IsUnder(rename.NewRelativePath)) continue;

                // Maps the local path back under the old folder; for example local "New/a.txt"
                // with rename Old to New gives "Old/a.txt", which is then compared with the online
                // path.
                var rebasedOldPath = RelativePathExtensions.Rebase(localRelativePath, rename.NewRelativePath, rename.OldRelativePath);
                if (string.Equals(onlineRelativePath, rebasedOldPath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsSamePath(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        // Decides which local file "owns" each tracked activity ID, so one online activity
        // is matched by at most one local file. A matching path is the strongest claim;
        // without one, the first file in the (stable) enumeration order wins.
        private Dictionary<int, string> ClaimTrackedActivityIds(IReadOnlyList<LocalFileInfo> localFiles,
            IReadOnlyDictionary<int, BmoActivity> bmoActivitiesById)
        {
            var candidates = new List<(int Id, string RelativePath, bool MatchesPath)>();
            foreach (var localFile in localFiles)
            {
                if (!_store.Items.TryGetValue(localFile.RelativePath, out var syncItem) || syncItem.ActivityId == null)
                {
                    continue;
                }

                var activityId = syncItem.ActivityId.Value;
                // Pending moves track the activity at the destination path.
                var matchesPath = syncItem.SyncStatus == SynchronizationStatus.PendingMove
                    || (bmoActivitiesById.TryGetValue(activityId, out var online) && IsSamePath(online.RelativePath, localFile.RelativePath));
                candidates.Add((activityId, localFile.RelativePath, matchesPath));
            }

            var activityOwners = new Dictionary<int, string>();
            // OrderByDescending is stable, so ties keep the enumeration order.
            foreach (var (id, relativePath, _) in candidates.OrderByDescending(t => t.MatchesPath))
            {
                activityOwners.TryAdd(id, relativePath);
            }

            return activityOwners;
        }

        private BmoActivity? FindBmoActivity(SynchronizationItem syncItem, string relativePath,
            IReadOnlyDictionary<int, BmoActivity> bmoActivitiesById, Dictionary<int, string> activityOwners,
            out BmoActivity? pathTakenBy)
        {
            pathTakenBy = null;

            // Association by ID takes precedence.
            if (syncItem.ActivityId != null)
            {
                var activityId = syncItem.ActivityId.Value;

                // A tracked activity is matched by at most one local file. Which file
                // has the claim is decided before the reconcile loop, so it does not
                // depend on the enumeration order.
                if (OwnsActivityId(activityId))
                {
                    if (bmoActivitiesById.TryGetValue(activityId, out var onlineById))
                    {
                        return onlineById;
                    }

                    // The activity is no longer listed online, but another activity may be
                    // listed at this path in the meantime, so log it.
                    if (_bmoMapProvider.CurrentBmoActivitiesByPath.TryGetValue(relativePath, out var unluckyNeighbor)
                        && unluckyNeighbor.Id != activityId)
                    {
                        _logger.LogWarning("Reconcile: Tracked activity is no longer listed online, but another activity is listed at its path. " +
                            "Id=[{Id}] OtherId=[{OtherId}] Path=[{Path}]", activityId, unluckyNeighbor.Id, relativePath);
                    }
                    return null;
                }

                // Claimed by another local file.
                _logger.LogWarning("Reconcile: Activity is already tracked by another local file (sync state from an earlier version?). Releasing it from this one, " +
                    "which will be uploaded as a new activity. Id=[{Id}] Path=[{Path}] TrackedBy=[{TrackedBy}]",
                    activityId, relativePath, activityOwners[activityId]);
                // After release, the file falls through to path and content matching below and may
                // still find another activity.
                _storeUpdater.ReleaseMismatchedActivity(syncItem);
            }

            // Association by path is the next most important.
            if (_bmoMapProvider.CurrentBmoActivitiesByPath.TryGetValue(relativePath, out var onlineByPath))
            {
                if (OwnsActivityId(onlineByPath.Id))
                {
                    return onlineByPath;
                }
                // Occupied by an online activity another local file tracks.
                pathTakenBy = onlineByPath;
            }

			// The activity may have changed path online: look for an online activity with the
			// same file name and the last synchronized content revision.
			if (syncItem.SyncContentRevision != null)
			{
				var fileName = Path.GetFileName(relativePath);
				var activity = bmoActivitiesById.Values.FirstOrDefault(a =>
					a.RelativePath != null && 
					a.ContentRevision == syncItem.SyncContentRevision && 
					string.Equals(Path.GetFileName(a.RelativePath), fileName, StringComparison.OrdinalIgnoreCase) &&	
                    !activityOwners.ContainsKey(a.Id)); // Not tracked by another local file.

				if (activity != null && OwnsActivityId(activity.Id))
				{
					pathTakenBy = null;
					return activity;
				}
			}

            return null;

            // True when an activity is unclaimed or already tracked by this very file.
            bool OwnsActivityId(int id) => activityOwners.TryAdd(id, relativePath) || IsSamePath(activityOwners[id], relativePath);
        }
    }
}
