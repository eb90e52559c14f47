using System;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.Activities.Service;

public interface IActivityStoreUpdater
{
    /// <summary>
    /// Puts the item back to an in-sync state after local and online match.
    /// </summary>
    void MarkInSync(SynchronizationItem item);

    /// <summary>REJECTED / downgraded upload -> DOWNLOAD (basicRevision = online, contentRevision kept).</summary>
    void SetBaselineFromOnline(SynchronizationItem item);

    /// <summary>Called after UploadNewActivity / UploadUpdatedActivity succeed.</summary>
    void MarkUploadStarted(SynchronizationItem item, string uploadFileId);

    /// <summary>Upload success: UPLOADED, FileId cleared, UpdatedBasicRevision.</summary>
    void MarkUploadConfirmed(SynchronizationItem item, int activityId);

    /// <summary>Upload rejected: REJECTED + RejectedContentRevision.</summary>
    void MarkUploadRejected(SynchronizationItem item, string rejectedContentRevision);

    /// <summary>Stale UPLOADING reset to DEFAULT so classification re-derives the intent.</summary>
    void MarkUploadReset(SynchronizationItem item);

    /// <summary>Download success: basicRevision = online, no contentRevision.</summary>
    void MarkDownloadApplied(SynchronizationItem item);

    /// <summary>
    /// Marks the item so that later cycles handle it as a conflict instead of uploading or
    /// downloading it.
    /// </summary>
    void MarkConflict(SynchronizationItem item);

    /// <summary>Activity moved locally, store-only (re-key handled by the caller).</summary>
    void MarkMovedLocally(SynchronizationItem item, string destinationPath);

    /// <summary>
    /// Pair with ClearResolutionInProgress on every path, including failure, so that the item is
    /// never left marked.
    /// </summary>
    void MarkResolutionInProgress(SynchronizationItem item);
    void ClearResolutionInProgress(SynchronizationItem item);

    /// <summary>Conflict resolved by creating a new activity with the same rbb (UPLOADED + FileId).</summary>
    void MarkRecreatedByUpload(SynchronizationItem item, string uploadFileId);

    /// <summary>Download triggered by an online notification; also stores the online lastModified.</summary>
    void MarkDownloadedFromNotification(SynchronizationItem item, DateTime? onlineLastModified);

    /// <summary>
    /// Online moves are recorded with the new relative path. Re-keying the store is still up to the
    /// caller.
    /// </summary>
    void MarkMovedOnline(SynchronizationItem item, string newRelativePath);

    /// <summary>READ_ACTIVITY: robot ids no longer match -> forget the old activity id.</summary>
    void ReleaseMismatchedActivity(SynchronizationItem item);

    /// <summary>
    /// Pending delete and pending move stay until a confirmation, such as MarkMoveConfirmed, moves
    /// the item on.
    /// </summary>
    void MarkPendingDelete(SynchronizationItem item);
    void MarkPendingMove(SynchronizationItem item);

    /// <summary>Push confirm: the move's POST returned -> back to SYNCED.</summary>
    void MarkMoveConfirmed(SynchronizationItem item);
}
