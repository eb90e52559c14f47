using System;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

public static class FileSyncComparer
{
    // Key point: treat date comparison per whole second to avoid
    // false conflicts due to minor differences (such as ms or NTFS truncation).
    public static SyncPlan Decide(SynchronizationItem item)
    {
        // Pending local deletes and moves win over any other state.
        if (item.SyncStatus == SynchronizationStatus.PendingDelete) return SyncPlan.DeleteOnline;
        if (item.SyncStatus == SynchronizationStatus.PendingMove) return SyncPlan.MoveOnline;
        // A blank local revision means the local state is unknown, so nothing later in this method
        // is trusted; this check sits after the pending delete and move checks so those still win.
        if (string.IsNullOrWhiteSpace(item.LocalContentRevision)) return SyncPlan.Skipped;
        if (item.SyncStatus == SynchronizationStatus.MovedOnline) return SyncPlan.MoveLocal;
        if (item.LocalContentRevision == item.OnlineContentRevision) return SyncPlan.InSync;
        // Checked only after the equal-revision test, so a resolution in progress never hides an
        // item that is already in sync.
        if (item.ResolutionInProgress) return SyncPlan.Skipped;
        if (item.SyncStatus == SynchronizationStatus.Processing) return SyncPlan.CheckUploadStatus;
        if (item.SyncStatus == SynchronizationStatus.Rejected)
        {
            // The local change was rejected server-side; retrying would send the same revision
            // every run. Leave it skipped until the local revision changes.
            if (item.LocalContentRevision == item.ExpectedContentRevision
                    && (item.OnlineContentRevision == item.SyncContentRevision
                        || item.OnlineContentRevision == null))
                return SyncPlan.Skipped;
        }
        // From here on the local revision is known and differs from the online one, or the online
        // one is missing.
        if (item.OnlineContentRevision == null)
        {
            // Was synced before: the online copy was deleted.
            if (item.SyncContentRevision != null) return SyncPlan.DeletedConflict;
            // Never uploaded (or rejected): upload as new unless the online path is taken.
            if (item.ExpectedContentRevision == null || item.SyncStatus == SynchronizationStatus.Rejected)
                return item.OnlinePathTaken ? SyncPlan.Skipped : SyncPlan.UploadNew;
            // A recorded expected revision with no online copy means an upload is still
            // outstanding, so nothing is sent again.
            return SyncPlan.Skipped;
        }

        // Downloaded without a recorded sync revision: decide by comparing modification
        // times at whole-second precision.
        if (item.SyncStatus == SynchronizationStatus.Downloaded
                && string.IsNullOrWhiteSpace(item.SyncContentRevision))
        {
            var hasRecordedOnlineCreateTime = item.SyncOnlineLastModified != default;
            var pairingCreateTime = hasRecordedOnlineCreateTime
                ? item.SyncOnlineLastModified
                : item.LocalLastModified;
            // The names read inverted: this is true when the online time is not in the same second
            // as the pairing time, so the online side moved on since the pairing.
            var verticalCreateTimeMatches = !IsSameSecond(item.OnlineLastModified, pairingCreateTime);
            // Without a recorded online time the pairing time is the local time itself, so this is
            // forced true and the download branch below cannot be taken.
            var horizontalCreateTimeMatches = !hasRecordedOnlineCreateTime
                || !IsSameSecond(item.LocalLastModified, pairingCreateTime);
            // Online time equals the pairing time: the online copy is unchanged since the
            // download, so the local edit is uploaded.
            if (!verticalCreateTimeMatches)
                return SyncPlan.UploadAfterDownload;
            // Online changed but the local time still equals the recorded online time: only online
            // moved, so download.
            if (!horizontalCreateTimeMatches)
                return SyncPlan.Download;
            return SyncPlan.Conflict;
        }

        // Uploaded, but the local content differs from what the upload expected.
        if (item.SyncStatus == SynchronizationStatus.Uploaded
                && item.LocalContentRevision != item.ExpectedContentRevision)
        {
            return SyncPlan.UploadAgain;
        }

        // A download whose expected revision no longer matches online has to be fetched again.
        if (item.SyncStatus == SynchronizationStatus.Download
                && item.OnlineContentRevision != item.ExpectedContentRevision)
        {
            return SyncPlan.DownloadAgain;
        }

        // Only Local changed relative to what was last synced: upload it if the local copy
        // is newer than at the last sync, otherwise report a conflict.
        if (item.OnlineContentRevision == item.SyncContentRevision
                && item.LocalContentRevision != item.SyncContentRevision)
            return item.LocalLastModified > item.SyncLocalLastModified ? SyncPlan.Upload : SyncPlan.UploadConflict;

        // Only Online changed relative to what was last synced: download it if the online copy
        // is newer than at the last sync, otherwise report a conflict.
        if (item.LocalContentRevision == item.SyncContentRevision
                && item.OnlineContentRevision != item.SyncContentRevision)
            return item.OnlineLastModified > item.SyncOnlineLastModified ? SyncPlan.Download : SyncPlan.DownloadConflict;

        // Both sides changed relative to what was last synced, and neither side matches
        // the content of the other: a real conflict that someone must resolve.
        return SyncPlan.Conflict;
    }

    // Treats two times as equal if they fall in the same second (normalized to UTC).
    private static bool IsSameSecond(DateTime a, DateTime b)
    {
        var au = a.ToUniversalTime();
        var bu = b.ToUniversalTime();
        // Truncate to seconds (NTFS may not preserve ms; protects against tiny skew).
        var aTrunc = TruncateToSeconds(au);
        var bTrunc = TruncateToSeconds(bu);
        return aTrunc == bTrunc;
    }

    private static DateTime TruncateToSeconds(DateTime value)
    {
        var ticks = value.Ticks;
        // Subtracts the sub-second remainder of the ticks, for example 12:00:05.700 becomes
        // 12:00:05.000, and the Kind is kept.
        return value.AddTicks(-(ticks % TimeSpan.TicksPerSecond));
    }
}
