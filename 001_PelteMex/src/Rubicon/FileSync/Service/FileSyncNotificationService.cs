/*
 * Turns notifications about local file events into changes to the activity state store and into
 * requests for sync cycles. Each notification that changes the store goes through UpdateStore.
 * UpdateStore stops when no user is signed in, maps the local path to the store's relative key,
 * and runs the change through the writer lock's RunExclusive. A sync cycle follows only when the
 * change ran and a reason was given. NotifyDownloaded requests its sync itself, and NotifySaved
 * only requests a sync. The public void methods start the work without awaiting it, while the
 * internal async variants let callers await completion.
 */
using PelteMex.Rubicon.Activities.Service;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Implements <see cref="IFileSyncNotificationService"/> by updating the <see cref="IActivityStateStore"/>
/// via <see cref="IActivityStoreUpdater"/> under the <see cref="FileSyncWriterLock"/> and requesting sync cycles.
/// </summary>
[RubiconObjectProxyable]
public class FileSyncNotificationService : IFileSyncNotificationService
{
    private readonly IFileSyncUserProvider userProvider;
    private readonly IActivityStateStore store;
    private readonly IActivityStoreUpdater storeUpdater;
    private readonly FileSyncWriterLock writerLock;
    private readonly ISyncEngine syncEngine;
    private readonly ILogger<FileSyncNotificationService> logger;

    public FileSyncNotificationService(
        IFileSyncUserProvider userProvider,
        IActivityStateStore store,
        IActivityStoreUpdater storeUpdater,
        FileSyncWriterLock writerLock,
        ISyncEngine syncEngine,
        ILogger<FileSyncNotificationService> logger)
    {
        this.userProvider = userProvider;
        this.store = store;
        this.storeUpdater = storeUpdater;
        this.writerLock = writerLock;
        this.syncEngine = syncEngine;
        this.logger = logger;
        logger.LogDebug("FileSyncNotificationService created.");
    }

    /// <summary>
    /// Returns at once, and the download bookkeeping runs on the task handed to FireAndForget.
    /// </summary>
    public void NotifyDownloaded(string localPath, DateTime? onlineLastModified)
    {
        NotifyDownloadedAsync(localPath, onlineLastModified).FireAndForget(logger);
    }

    internal async Task NotifyDownloadedAsync(string localPath, DateTime? onlineLastModified)
    {
        // An item is added only when the key is new, so a repeated notification for the same file
        // does not replace the state already tracked for it.
        await UpdateStore(nameof(NotifyDownloaded), localPath, relativePath =>
        {
            if (store.Items.ContainsKey(relativePath))
            {
                logger.LogDebug(
                    "NotifyDownloaded: item already in index. Not adding it again. LocalPath=[{LocalPath}], Key=[{RelativePath}]",
                    localPath, relativePath);
                return;
            }

            var item = new SynchronizationItem { RelativePath = relativePath };
            // The download state is set before the item is added, so the item is complete when it
            // enters the store.
            storeUpdater.MarkDownloadedFromNotification(item, onlineLastModified);

            store.Add(relativePath, item);

            logger.LogDebug(
                "NotifyDownloaded: added downloaded item to index. LocalPath=[{LocalPath}], Key=[{RelativePath}], OnlineLastModified=[{OnlineLastModified:O}]",
                localPath, relativePath, onlineLastModified);
        }).ConfigureAwait(false);

        // Requested after UpdateStore finishes, even when it returned early because no user was
        // signed in or the lock was not obtained.
        syncEngine.RequestSync("download-completed");
    }

    public void NotifySaved(string localPath)
    {
        logger.LogDebug(
            "NotifySaved: requesting a sync cycle. LocalPath=[{LocalPath}]",
            localPath);
        syncEngine.RequestSync("local-change");
    }

    public void NotifyConflictResolving(string localPath)
    {
        // No sync reason is passed, so marking a resolution as in progress does not start a sync
        // cycle.
        UpdateStore(nameof(NotifyConflictResolving), localPath, relativePath =>
        {
            if (store.Items.TryGetValue(relativePath, out var item))
            {
                storeUpdater.MarkResolutionInProgress(item);
                logger.LogInformation(
                    "NotifyConflictResolving: marked in-progress. LocalPath=[{LocalPath}], Key=[{RelativePath}]",
                    localPath, relativePath);
            }
            else
            {
                // A missing key is only logged, and nothing is added for an untracked path.
                logger.LogWarning("NotifyConflictResolving: no tracked item. Key=[{RelativePath}]", relativePath);
            }
        }).FireAndForget(logger);
    }

    public void NotifyConflictResolutionFailed(string localPath)
    {
        UpdateStore(nameof(NotifyConflictResolutionFailed), localPath, relativePath =>
        {
            if (store.Items.TryGetValue(relativePath, out var item))
            {
                // Clearing the in-progress mark and then requesting a sync lets the next cycle
                // look at the item again.
                storeUpdater.ClearResolutionInProgress(item);
                logger.LogDebug(
                    "NotifyConflictResolutionFailed: cleared in-progress. LocalPath=[{LocalPath}], Key=[{RelativePath}]",
                    localPath, relativePath);
            }
            else
            {
                logger.LogWarning("NotifyConflictResolutionFailed: no tracked item. Key=[{RelativePath}]", relativePath);
            }
        }, syncReason: "conflict-resolution-failed").FireAndForget(logger);
    }

    public void NotifyConflictResolvedByRename(string localPath)
    {
        NotifyConflictResolvedByRenameAsync(localPath).FireAndForget(logger);
    }

    /// <summary>
    /// Returns the UpdateStore task directly, so the public wrapper can hand it off and other
    /// callers can await it.
    /// </summary>
    internal Task NotifyConflictResolvedByRenameAsync(string localPath)
    {
        return UpdateStore(nameof(NotifyConflictResolvedByRename), localPath, relativePath =>
        {
            if (store.Items.ContainsKey(relativePath))
            {
                // Only the store entry is removed and no file is touched here, so the sync
                // requested afterwards resolves the store without this key.
                store.Remove(relativePath);
                logger.LogDebug(
                    "NotifyConflictResolvedByRename: dropped local tracking for renamed conflict original; online copy retained. LocalPath=[{LocalPath}], Key=[{RelativePath}]",
                    localPath, relativePath);
            }
            else
            {
                logger.LogWarning("NotifyConflictResolvedByRename: no tracked item. Key=[{RelativePath}]", relativePath);
            }
        }, syncReason: "conflict-rename-detach");
    }

    public void NotifyConflictResolvedByUpload(string localPath, string uploadFileId)
    {
        UpdateStore(nameof(NotifyConflictResolvedByUpload), localPath, relativePath =>
        {
            if (store.Items.TryGetValue(relativePath, out var item))
            {
                storeUpdater.MarkRecreatedByUpload(item, uploadFileId);
                logger.LogDebug(
                    "NotifyConflictResolvedByUpload: reset delete-conflict re-create to local-only. UploadFileId=[{UploadFileId}], LocalPath=[{LocalPath}], Key=[{RelativePath}]",
                    uploadFileId, localPath, relativePath);
            }
            else
            {
                logger.LogWarning("NotifyConflictResolvedByUpload: no tracked item. Key=[{RelativePath}]", relativePath);
            }
        }, syncReason: "conflict-upload-recreate").FireAndForget(logger);
    }

    /// <summary>
    /// Shared path for notifications that change the store. For example,
    /// NotifyConflictResolutionFailed passes "conflict-resolution-failed" and gets one sync request
    /// once its update has run, while NotifyConflictResolving passes no reason and gets none.
    /// </summary>
    private async Task UpdateStore(
        string operation,
        string localPath,
        Action<string> update,
        string? syncReason = null)
    {
        if (userProvider.CurrentUser is null)
        {
            logger.LogWarning("{Operation}: Notification without a current Bmo user. (Just signed-out? If this happens often, there is likely something wrong).", operation);
            return;
        }

        // The store is keyed by relative paths, so the absolute local path is converted before the
        // lock is taken.
        var relativePath = userProvider.RelativePath(localPath);

        // A false result from RunExclusive is treated as a lock timeout and skips the sync
        // request.
        var updated = await writerLock.RunExclusive(operation, () => update(relativePath)).ConfigureAwait(false);
        if (!updated)
        {
            logger.LogWarning("{Operation}: Writer lock timed out.", operation);
            return;
        }

        if (syncReason is not null)
        {
            syncEngine.RequestSync(syncReason);
        }
    }
}
