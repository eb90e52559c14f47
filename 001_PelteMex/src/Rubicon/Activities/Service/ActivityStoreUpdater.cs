using System;
using System.Runtime.CompilerServices;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.FileSync.Service;

namespace PelteMex.Rubicon.Activities.Service;

/// <summary>
/// <para>
/// Owns every field assignment and state transition on a
/// <see cref="SynchronizationItem"/>. This is the only place the
/// sync-status state machine is implemented: the updater holds the
/// store reference (needed to notify after every change). Outside the sync
/// service, callers never hit the state machine directly — they go
/// through the metadata setters, the per-event event methods, or
/// the persistence-only proxy operations. An item with no backing
/// activity yet (e.g. a freshly-discovered download at rename time)
/// is the caller's responsibility — call
/// <see cref="IActivityStateStore.GetOrCreate"/> with the full
/// relative path to allocate one before calling any mutation here.
/// </para>
/// <para>
/// Most mutations fire the store's change notification so the
/// auto-flush loop picks them up. External
/// activity deletion still goes through the store directly — no
/// value transition is involved there.
/// </para>
/// <para>
/// Every mutation method takes the item being mutated as its first
/// parameter — that keeps service-level callers (which hand off
/// homogeneous work lists) decoupled from the updater's per-state rules.
/// </para>
/// </summary>
public class ActivityStoreUpdater : IActivityStoreUpdater
{
    /// <summary>
    /// The store is shared, so every change made here is visible to its other users; Notify tells
    /// it that something changed.
    /// </summary>
    private readonly IActivityStateStore _store;
    /// <summary>
    /// This is optional, and when it is absent the lock checks are skipped entirely.
    /// </summary>
    private readonly FileSyncWriterLock? _writerLock;
    public ActivityStoreUpdater(IActivityStateStore store, FileSyncWriterLock? writerLock = null)
    {
        _store = store;
        _writerLock = writerLock;
    }


    /// <summary>
    /// CallerMemberName passes the name of the mutating method, so any lock warning names the
    /// method that made the change.
    /// </summary>
    private void Notify([CallerMemberName] string? caller = null)
    {
        _writerLock?.WarnIfNotHeld(caller);
        _store.NotifyChanged();
    }

    /// <summary>
    /// Snapshots the item's three tracked values into its sync-state
    /// columns, signalling that what's stored on the item is what the
    /// service considers aligned with disk and the cloud.
    /// </summary>
    public void MarkInSync(SynchronizationItem item)
    {
        // The local revision is used for both the sync and expected columns, so the next pass sees
        // no gap between active and synced content.
        item.SyncContentRevision = item.LocalContentRevision;
        item.ExpectedContentRevision = item.LocalContentRevision;
        item.SyncLocalLastModified = item.LocalLastModified;
        item.SyncOnlineLastModified = item.OnlineLastModified;
        item.SyncStatus = SynchronizationStatus.Synced;
        // Any in-flight upload is finished at this point, and a stale id left here would make the
        // item look like it is still uploading.
        item.UploadFileId = null;
        item.ResolutionInProgress = false;
        Notify();
    }

    /// <summary>
    /// Resets the three sync-state columns to the cloud's current view
    /// of the item without changing the sync status. Used after a
    /// merge conflict's metadata-ours variant, which keeps local
    /// authority but reuses cloud bookkeeping.
    /// </summary>
    public void SetBaselineFromOnline(SynchronizationItem item)
    {
        // This method checks the lock but never notifies the store. Its changes are only flushed
        // by a later mutation that does call Notify.
        _writerLock?.WarnIfNotHeld();
        // This takes the online revision rather than the local one, while the timestamps still
        // come from their own sides.
        item.SyncContentRevision = item.OnlineContentRevision;
        item.SyncLocalLastModified = item.LocalLastModified;
        item.SyncOnlineLastModified = item.OnlineLastModified;
    }

    public void MarkUploadStarted(SynchronizationItem item, string uploadFileId)
    {
        // The revision is stamped before the upload runs, so confirmation does not need to record
        // it again.
        item.ExpectedContentRevision = item.LocalContentRevision;
        item.SyncStatus = SynchronizationStatus.Processing;
        item.UploadFileId = uploadFileId;
        Notify();
    }

    /// <summary>
    /// <para>
    /// Writes back the server-assigned ActivityId and returns the item to
    /// the Synced state. Covers both the normal finish of a version-bump
    /// upload and a content-level dedup resolution: for both, the local
    /// sync-state columns were already snapshot at upload start (which
    /// bumps match now that the server agrees), so there is nothing more
    /// to record beyond the link and the status flip.
    /// </para>
    /// <para>
    /// This is the single place an item acquires an ActivityId. On a first
    /// upload (ActivityId still unset) the value is claimed; on an
    /// overwrite (ActivityId already set) the existing value is preserved
    /// and the incoming one is a no-op. Callers don't need to know which
    /// case applies — calling here unconditionally keeps the invariant
    /// simple: once an item is in the Synced state it has a valid
    /// ActivityId.
    /// </para>
    /// </summary>
    public void MarkUploadConfirmed(SynchronizationItem item, int activityId)
    {
        // The ??= operator keeps an existing ActivityId. For example, an item with id 7 that is
        // confirmed with 9 stays at 7.
        item.ActivityId ??= activityId;
        item.SyncStatus = SynchronizationStatus.Synced;
        item.UploadFileId = null;
        Notify();
    }

    /// <summary>
    /// Ends an upload attempt the server rejected. Clears the in-flight
    /// upload path and moves the item to Rejected. When the upload used the
    /// overwrite branch,
    /// <paramref name="rejectedContentRevision"/> carries the bogus hash of
    /// the skipped content and is restamped onto <c>ExpectedContentRevision</c>
    /// — without it the item would dirty-loop against the existing server
    /// revision forever, since <c>LocalContentRevision</c> was never updated
    /// to match. Pass null when the caller already repopulated the local
    /// hash to the server's view (dedup rejection path), which collapses
    /// the next-round active-vs-sync hash gap to zero.
    /// </summary>
    public void MarkUploadRejected(
        SynchronizationItem item,
        string? rejectedContentRevision)
    {
        // Null is assigned here as well, which clears any expected revision that was stored
        // earlier.
        item.ExpectedContentRevision = rejectedContentRevision;
        item.SyncStatus = SynchronizationStatus.Rejected;
        item.UploadFileId = null;
        Notify();
    }

    /// <summary>
    /// Returns an item to the <see cref="SynchronizationStatus.Default"/>
    /// state without changing its <see cref="SynchronizationItem.ActivityId"/>.
    /// Used by the service's forward path to prepare an item for a fresh
    /// upload after an external rename or similar transition — the caller
    /// hasn't finished its work yet, so the item can't be guaranteed to be
    /// in a state holding its share of the invariant (ActivityId ⇒ Synced).
    /// </summary>
    public void MarkUploadReset(SynchronizationItem item)
    {
        // ActivityId is left alone, so an item can sit in Default while it still holds an id.
        item.SyncStatus = SynchronizationStatus.Default;
        item.UploadFileId = null;
        Notify();
    }

    /// <summary>
    /// Snapshots the applied upstream revision into the baseline so the
    /// next reconciliation pass sees the item as already reconciled. The
    /// parallel of <see cref="MarkInSync"/> but for downloads instead of
    /// uploads: the new local bytes already came down from the cloud, so
    /// there's nothing local to upload.
    /// </summary>
    public void MarkDownloadApplied(SynchronizationItem item)
    {
        // Both baseline revisions take the online value. SyncLocalLastModified is not touched
        // here.
        item.SyncContentRevision = item.OnlineContentRevision;
        item.ExpectedContentRevision = item.OnlineContentRevision;
        item.SyncOnlineLastModified = item.OnlineLastModified;
        item.SyncStatus = SynchronizationStatus.Synced;
        Notify();
    }

    /// <summary>
    /// Marks an item as having unresolved divergence from both sides since
    /// its baseline. Detection lives in higher-level reconciliation logic;
    /// this method is just the state change.
    /// </summary>
    public void MarkConflict(SynchronizationItem item)
    {
        item.SyncStatus = SynchronizationStatus.Conflict;
        Notify();
    }

    /// <summary>
    /// Moves a user-chosen resolution into its in-flight state: the item
    /// goes to <see cref="SynchronizationStatus.Processing"/> and is flagged
    /// with <c>ResolutionInProgress</c> so the resolution cycle can advance it.
    /// Genuine conflicts (engine-detected, no user action yet) stay in
    /// <see cref="SynchronizationStatus.Conflict"/> and only transition here
    /// after the caller has resolved them into <c>LocalFilePath</c> /
    /// <c>UploadFileId</c> on the item.
    /// </summary>
    public void MarkResolutionInProgress(SynchronizationItem item)
    {
        // ResolutionInProgress is what tells a resolution's Processing state apart from an
        // ordinary upload's Processing state.
        item.SyncStatus = SynchronizationStatus.Processing;
        item.ResolutionInProgress = true;
        Notify();
    }

    /// <summary>
    /// Rolls the resolution back when the cycle decides against acting —
    /// most commonly a user drag-and-drop that lands the file back at its
    /// original path, in which case the upload would replace the cloud
    /// bytes with themselves and burn a server round-trip. Restoring to
    /// <see cref="SynchronizationStatus.Default"/> is safe because the
    /// caller's gesture confirms there's no actual divergence, and the
    /// engine's reconciliation cycle observes the no-op on its next pass
    /// and snapshots the baseline naturally.
    /// </summary>
    public void ClearResolutionInProgress(SynchronizationItem item)
    {
        item.ResolutionInProgress = false;
        item.SyncStatus = SynchronizationStatus.Default;
        Notify();
    }

    /// <summary>
    /// First-observation transition for an item whose activity was deleted
    /// externally and resurrected by an upload. Releases the ActivityId and
    /// the synced content revision and records the in-flight upload.
    /// The ActivityId must be released back to null — the old value was
    /// pointing at a row that no longer exists, so keeping it would leave
    /// the item in an invalid "has an ActivityId but no activity" shape.
    /// </summary>
    public void MarkRecreatedByUpload(
        SynchronizationItem item,
        string uploadFileId)
    {
        // ActivityId is cleared before the upload id is recorded, and confirming the upload later
        // will assign the new server id through ??=.
        item.ActivityId = null;
        item.SyncContentRevision = null;
        item.ExpectedContentRevision = item.LocalContentRevision;
        item.UploadFileId = uploadFileId;
        item.SyncStatus = SynchronizationStatus.Processing;
        item.ResolutionInProgress = false;
        Notify();
    }

    /// <summary>
    /// Records a synced file landing at a new path on disk. The caller
    /// owns the filesystem move and hands the new path in explicitly.
    /// The item returns to Synced when it has an ActivityId and its local
    /// content matches the cloud's, otherwise to Default.
    /// </summary>
    public void MarkMovedLocally(SynchronizationItem item, string destinationPath)
    {
        item.LocalFilePath = destinationPath;
        // Synced needs both a tracked id and a local revision equal to the online one. A null
        // local revision always falls back to Default.
        item.SyncStatus = item is { ActivityId: not null, LocalContentRevision: not null } &&
                          item.LocalContentRevision == item.OnlineContentRevision
            ? SynchronizationStatus.Synced
            : SynchronizationStatus.Default;
        Notify();
    }

    /// <summary>
    /// Inbound-download counterpart of <see cref="MarkDownloadApplied"/>:
    /// snapshots the upstream timestamp from the cloud notification (in
    /// local time) and marks the item as downloaded.
    /// </summary>
    public void MarkDownloadedFromNotification(
        SynchronizationItem item,
        DateTime? onlineLastModified)
    {
        // A null timestamp is stored as default(DateTime) instead of null.
        item.SyncOnlineLastModified = onlineLastModified?.ToLocalTime() ?? default;
        item.SyncStatus = SynchronizationStatus.Downloaded;
        Notify();
    }

    /// <summary>
    /// Inbound-move variant: records the new path that arrived from the
    /// cloud feed. Mirrors <see cref="MarkMovedLocally"/> on the other
    /// side — the caller owns the filesystem move.
    /// </summary>
    public void MarkMovedOnline(SynchronizationItem item, string newRelativePath)
    {
        item.RelativePath = newRelativePath;
        item.SyncStatus = SynchronizationStatus.MovedOnline;
        Notify();
    }

    /// <summary>
    /// Disproofs a prior activity-specific stamp because the cloud reported
    /// a different activity at the same <c>RelativePath</c>. Detached
    /// classifiers branch on <c>ActivityId == null</c> to drive
    /// find-dest / find-source-by-stamp, and clearing the other
    /// columns drops them to their defaults — what the cloud is telling us
    /// about <c>RelativePath</c> now is unrelated to what we tracked
    /// before, so the prior hash bookkeeping shouldn't influence the
    /// following round. <c>SynchronizationStatus.Default</c> is the
    /// explicit cold-import baseline; a detached row whose <c>ActivityId</c>
    /// was reset to match is indistinguishable from a fresh cloud
    /// observation. The previously-stamped activity — still in the cloud
    /// at its own path — reconciles as a fresh-online download on its
    /// next round.
    /// </summary>
    public void ReleaseMismatchedActivity(SynchronizationItem item)
    {
        // This resets every sync column to what a fresh, untracked row would hold.
        item.ActivityId = null;
        item.SyncContentRevision = null;
        item.ExpectedContentRevision = null;
        item.SyncLocalLastModified = default;
        item.SyncOnlineLastModified = default;
        item.UploadFileId = null;
        item.ResolutionInProgress = false;
        item.SyncStatus = SynchronizationStatus.Default;
        // This method does not notify the store, so these changes wait for the next mutation that
        // calls Notify before they are flushed.
        _writerLock?.WarnIfNotHeld();
    }

    /// <summary>
    /// Marks the item as a queued local-source delete intent, e.g. from
    /// the user dragging a row to Trash. Reconciliation then dispatches
    /// the item to the delete-cloud work item.
    /// </summary>
    public void MarkPendingDelete(SynchronizationItem item)
    {
        item.SyncStatus = SynchronizationStatus.PendingDelete;
        Notify();
    }

    /// <summary>
    /// Marks the item as a queued local-source move intent: the item's
    /// current <c>RelativePath</c> is recorded as
    /// <c>PendingTargetRelativePath</c>. Distinct from
    /// <see cref="MarkPendingDelete"/> in that the move semantically
    /// preserves the tracked activity (now pointed at the new path)
    /// rather than torching it, so every share and cloud-side history
    /// entry that referenced the activity survives the move.
    /// </summary>
    public void MarkPendingMove(SynchronizationItem item)
    {
        // The target is copied from the current RelativePath, so the caller has to update
        // RelativePath to the destination before calling this.
        item.PendingTargetRelativePath = item.RelativePath;
        item.SyncStatus = SynchronizationStatus.PendingMove;
        Notify();
    }

    /// <summary>
    /// Final confirmation of a queued move once cloud agrees the move
    /// is committed. Distinct from
    /// <see cref="ActivityStoreUpdater.MarkDownloadApplied"/> because
    /// the optimistic local bytes are already on disk — there is
    /// nothing to download. Drops the pending-target marker, and falls back to
    /// <see cref="SynchronizationStatus.Synced"/> when the activity is
    /// tracked or <see cref="SynchronizationStatus.Default"/> otherwise
    /// (e.g. the source activity ended up deleted during cloud-down
    /// and the move was treated as fresh).
    /// </summary>
    public void MarkMoveConfirmed(SynchronizationItem item)
    {
        // The marker is cleared before the status is chosen, so the item is never Synced while a
        // stale target is still recorded.
        item.PendingTargetRelativePath = null;
        item.SyncStatus = item.ActivityId != null
            ? SynchronizationStatus.Synced
            : SynchronizationStatus.Default;
        Notify();
    }
}
