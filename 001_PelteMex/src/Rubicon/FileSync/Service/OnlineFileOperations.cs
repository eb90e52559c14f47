using PelteMex.Rubicon.Activities.Service;
using PelteMex.Rubicon.Bmo.Api;
using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.Bmo.SignalR;
using PelteMex.Rubicon.Bmo.SignalR.IncomingMessages;
using PelteMex.Rubicon.Bmo.Session;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.Utils;
using Microsoft.Extensions.Logging;
using RubiconInterface.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.FileSync.Service
{
    /// <summary>
    /// Performs all file operations for the RTI FileSync service for synchronizing local files with online BMO server files.
    /// </summary>
    /// <inheritdoc />
    public class OnlineFileOperations : DisposableBase, IOnlineFileOperations
    {
        /// <summary>
        /// Used to make activity services calls, upload/download, and to query activity server data.
        /// </summary>
        private readonly IBmoApiClient _bmoApiClient;

        /// <summary>
        /// Provides access to the current user's mirrored server activities (the BMO map).
        /// </summary>
        private readonly IFileSyncBmoMapProvider _bmoMapProvider;

        /// <summary>
        /// Provides access to the current user and their file paths.
        /// </summary>
        private readonly IFileSyncUserProvider _userProvider;

        /// <summary>
        /// Handles FileSync server folder operations via the BMO API.
        /// </summary>
        private readonly IOnlineFolderOperations _folderOperations;

        /// <summary>
        /// Persists BMO API results into the shared Activities store.
        /// </summary>
        private readonly IActivityStoreUpdater _storeUpdater;

        /// <summary>
        /// Exposes read-only access to the shared Activities store for decisions.
        /// </summary>
        private readonly IActivityStateStore _store;

        /// <summary>
        /// Raises server upload processing completion events.
        /// </summary>
        private readonly ISignalRClient _signalRClient;

        /// <summary>
        /// Serializes upload completion callbacks with event/gap processing.
        /// </summary>
        private readonly FileSyncWriterLock _writerLock;

        /// <summary>
        /// Used to log file synchronization events.
        /// </summary>
        private readonly ILogger<OnlineFileOperations> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="OnlineFileOperations"/> class.
        /// </summary>
        /// <param name="bmoApiClient">Used to make activity services calls.</param>
        /// <param name="bmoMapProvider">Used to obtain bmo activities.</param>
        /// <param name="userProvider">Used to obtain current user information.</param>
        /// <param name="storeUpdater">Persists BMO API results into the shared store.</param>
        /// <param name="store">Provides synchronized activity item storage.</param>
        /// <param name="folderOperations">Used to create server folders.</param>
        /// <param name="signalRClient">Notifies upload completion callbacks.</param>
        /// <param name="writerLock">Serializes upload callbacks with event/gap processing.</param>
        /// <param name="logger">Used to log file synchronization events.</param>
        public OnlineFileOperations(IBmoApiClient bmoApiClient, IFileSyncBmoMapProvider bmoMapProvider, IFileSyncUserProvider userProvider, IActivityStoreUpdater storeUpdater, IActivityStateStore store, IOnlineFolderOperations folderOperations,
            ISignalRClient signalRClient, FileSyncWriterLock writerLock, ILogger<OnlineFileOperations> logger)
        {
            _bmoApiClient = bmoApiClient;
            _bmoMapProvider = bmoMapProvider;
            _userProvider = userProvider;
            _folderOperations = folderOperations;
            _storeUpdater = storeUpdater;
            _store = store;
            _signalRClient = signalRClient;
            _writerLock = writerLock;
            _logger = logger;

            // This subscription is undone in Dispose; without that, the client would keep this
            // instance alive and call into it after disposal.
            _signalRClient.UploadCompleted += OnUploadCompleted;
        }

        private IReadOnlyDictionary<string, BmoActivity> CurrentBmoActivitiesByPath => _bmoMapProvider.CurrentBmoActivitiesByPath;

        /// <inheritdoc />
        public async Task UploadUpdatedActivity(SynchronizationItem item)
        {
            ArgumentNullException.ThrowIfNull(item.RelativePath);

            // The item must already be tracked against a server activity; the update reuses that
            // activity's id, owner and parent folder.
            var bmoActivity = _bmoMapProvider.GetTrackedBmoActivity(item);
            var localFilePath = _userProvider.AbsUserPath(item.RelativePath);
            // The name is taken from the tracked server activity, not from the local path, so an
            // update keeps the activity's server name.
            var localFileName = bmoActivity.GetLocalFileName();

            var uploadData = new ActivityUploadData
            {
                ActivityName = localFileName,
                BmoId = bmoActivity.Id,
                ClientId = bmoActivity.UserId,
                FolderId = bmoActivity.ParentFolderId,
                UpdateTime = item.LocalLastModified,
            };

            BmoUploadActivityResponse response;
            try
            {
                response = await _bmoApiClient.UploadUpdatedActivity(bmoActivity.Id, localFilePath, localFileName, uploadData).ConfigureAwait(false);
            }
            catch (HttpResponseException ex) when (IsPermanentUploadRejection(ex))
            {
                // The server refused the file contents outright (e.g. it is not a valid .speak package). Retrying
                // can never succeed, so the content revision is recorded as permanently rejected; the item is
                // excluded from further uploads until the local content changes.
                MarkRejected(item, ex);
                return;
            }

            // The FileId is stored so that either polling or the SignalR completion event can find
            // this item later.
            _storeUpdater.MarkUploadStarted(item, response.FileId);
            _logger.LogDebug("UploadActivity: stored UploadFileId=[{FileId}] for polling. Path=[{Path}]", response.FileId, item.RelativePath);

            // For an update, the activity id is logged as the identifier because the record
            // already exists; a new upload logs the FileId instead, since no ActivityId exists
            // yet.
            LogIfMismatch(nameof(UploadUpdatedActivity), item, bmoActivity.Id.ToString(), response.ContentRevision);
        }

        /// <inheritdoc />
        public async Task UploadNewActivity(SynchronizationItem item, BmoSessionUser currentUser)
        {
            ArgumentNullException.ThrowIfNull(item.LocalFilePath);
            ArgumentNullException.ThrowIfNull(item.RelativePath);

            // A new upload on an item that already has an ActivityId would create a second server
            // record, so this throws instead.
            if (item.ActivityId != null)
            {
                throw new InvalidOperationException($"{nameof(UploadNewActivity)}: the item already has an ActivityId. " +
                    $"ActivityId=[{item.ActivityId}] Path=[{item.RelativePath}].");
            }

            var localFilePath = _userProvider.AbsUserPath(item.RelativePath);
            var fileName = Path.GetFileName(item.RelativePath);
            // The server folder must exist before the upload, because the upload data carries its
            // id.
            var destinationFolderId = await _folderOperations.EnsureDestinationFolderExists(item.RelativePath).ConfigureAwait(false);

            var uploadData = new ActivityUploadData
            {
                ActivityName = fileName,
                ClientId = currentUser.BmoId,
                FolderId = destinationFolderId,
                UpdateTime = item.LocalLastModified,
            };

            BmoUploadActivityResponse response;
            try
            {
                response = await _bmoApiClient.UploadNewActivity(localFilePath, fileName, uploadData).ConfigureAwait(false);
            }
            catch (HttpResponseException ex) when (IsPermanentUploadRejection(ex))
            {
                MarkRejected(item, ex);
                return;
            }

            _storeUpdater.MarkUploadStarted(item, response.FileId);
            _logger.LogDebug("UploadNewActivity: stored UploadFileId=[{FileId}] for polling. Path=[{Path}]", response.FileId, item.RelativePath);

            LogIfMismatch(nameof(UploadNewActivity), item, response.FileId, response.ContentRevision);
        }

        /// <inheritdoc />
        public async Task CheckUploadStatus(SynchronizationItem item)
        {
            // Without an UploadFileId there is nothing to poll, so the item is reset and the
            // upload starts again.
            if (item.UploadFileId == null)
            {
                _logger.LogWarning("CheckUploadStatus: no UploadFileId (legacy item). Resetting to Default. Path=[{RelativePath}]", item.RelativePath);
                _storeUpdater.MarkUploadReset(item);
                return;
            }

            _logger.LogDebug("CheckUploadStatus: polling upload status. FileId=[{FileId}] Path=[{RelativePath}]", item.UploadFileId, item.RelativePath);

            var result = await _bmoApiClient.GetUploadStatus(item.UploadFileId).ConfigureAwait(false);

            // A null result counts as not found and re-queues the upload rather than failing it.
            if (result == null)
            {
                // The proxy reports 404 when the file id is unknown to the server (e.g. the server restarted
                // and lost its in-memory tracking record). Treat this as a dead-ended poll and re-queue the upload.
                _logger.LogInformation("CheckUploadStatus: status not found (404). Resetting to Default. FileId=[{FileId}] Path=[{RelativePath}]", item.UploadFileId, item.RelativePath);
                _storeUpdater.MarkUploadReset(item);
            }
            else if (result.Error)
            {
                _logger.LogWarning("CheckUploadStatus: server reported error. FileId=[{FileId}] ErrorCode=[{ErrorCode}] Retryable=[{Retryable}] Message=[{Message}] Path=[{RelativePath}]",
                    item.UploadFileId, result.ErrorCode, result.Retryable, result.Message, item.RelativePath);
                ResetOrRejectFailedUpload(item, result.Retryable);
            }
            else if (result.IsCompleted)
            {
                _logger.LogDebug("CheckUploadStatus: processing complete. FileId=[{FileId}] ActivityId=[{ActivityId}] Path=[{RelativePath}]", item.UploadFileId, result.ActivityId, item.RelativePath);
                // int.Parse throws if a completed status carries an ActivityId that is missing or
                // not numeric; the item's state is then left unchanged.
                var uploadedActivityId = int.Parse(result.ActivityId);

                // This runs before MarkUploadConfirmed, so the warning sees the ActivityId the
                // item had before confirmation; on a new upload that is null, which is the only
                // case the check covers.
                WarnIfTrackedByAnotherItem(item, uploadedActivityId);
                _storeUpdater.MarkUploadConfirmed(item, uploadedActivityId);
            }
            else
            {
                _logger.LogDebug("CheckUploadStatus: still in progress. FileId=[{FileId}] Task=[{Task}] Value=[{Value}] Path=[{Path}]",
                    item.UploadFileId, result.Task, result.Value, item.RelativePath);
            }
        }

        /// <inheritdoc />
        public async Task DeleteActivity(SynchronizationItem item)
        {
            ArgumentNullException.ThrowIfNull(item.RelativePath);

            if (item.ActivityId == null)
            {
                // The activity was never created online, so there is nothing to delete.
                _logger.LogWarning("DeleteActivity: item has no ActivityId; removing from store. Path=[{Path}]", item.RelativePath);
                _store.Remove(item.RelativePath);
                return;
            }

            // The map is keyed by path, so finding the activity by id means a linear scan of all
            // tracked online activities. If none matches, the activity is absent from the map and
            // the delete goes ahead.
            var onlineActivity = CurrentBmoActivitiesByPath.Values.FirstOrDefault(a => a.Id == item.ActivityId.Value);
            // The online delete is skipped only when both the online revision and a baseline are
            // known and they differ. An empty baseline means there is nothing to compare, so the
            // delete proceeds.
            if (onlineActivity != null
                && !string.IsNullOrEmpty(item.SyncContentRevision)
                && !string.Equals(onlineActivity.ContentRevision, item.SyncContentRevision, StringComparison.Ordinal))
            {
                _logger.LogWarning("DeleteActivity: online copy diverged from the synced baseline since the delete was queued; " +
                    "skipping the online delete to preserve the change. ActivityId=[{ActivityId}] Baseline=[{Baseline}] Online=[{Online}] Path=[{Path}]",
                    item.ActivityId, item.SyncContentRevision, onlineActivity.ContentRevision, item.RelativePath);
                // The store entry is still removed so the local delete is not retried; the changed
                // online copy remains on the server.
                _store.Remove(item.RelativePath);
                return;
            }

            try
            {
                await _bmoApiClient.DeleteActivity(item.ActivityId.Value).ConfigureAwait(false);
                _logger.LogDebug("DeleteActivity: deleted online. ActivityId=[{ActivityId}] Path=[{RelativePath}]", item.ActivityId, item.RelativePath);
            }
            catch (HttpResponseException ex) when (ex.StatusCode == HttpStatusCode.NotFound || ex.StatusCode == HttpStatusCode.Gone)
            {
                // Already gone on the server — the desired end state.
                _logger.LogInformation("DeleteActivity: activity already gone online ({Status}). ActivityId=[{ActivityId}] Path=[{RelativePath}]", ex.StatusCode, item.ActivityId, item.RelativePath);
            }

            // Reached after a successful delete or a 404/410. Any other failure propagates before
            // this line, so the store item stays and the delete can be retried.
            _store.Remove(item.RelativePath);
        }

        /// <inheritdoc />
        public async Task MoveOrRenameActivity(SynchronizationItem item)
        {
            ArgumentNullException.ThrowIfNull(item.RelativePath);

            if (item.ActivityId == null)
            {
                _logger.LogWarning("MoveOrRenameActivity: item has no ActivityId; nothing to move online. Path=[{Path}]", item.RelativePath);
                // Confirming the move with no server call keeps an item that was never uploaded
                // from retrying a move it cannot perform.
                _storeUpdater.MarkMoveConfirmed(item);
                return;
            }

            // The folder is ensured before the move call, so the destination folder id is valid
            // when the activity is moved.
            int destinationFolderId = await _folderOperations.EnsureDestinationFolderExists(item.RelativePath).ConfigureAwait(false);
            string newName = Path.GetFileNameWithoutExtension(item.RelativePath);

            // ActivityName takes the file name with its extension; FileName takes the name without
            // the extension.
            await _bmoApiClient.MoveOrRenameActivity(item.ActivityId.Value, new ActivityMutationData
            {
                ActivityName = Path.GetFileName(item.RelativePath),
                FileName = newName,
                FolderId = destinationFolderId,
            }).ConfigureAwait(false);

            _logger.LogDebug("MoveOrRenameActivity: moved online. ActivityId=[{ActivityId}] Path=[{RelativePath}]", item.ActivityId, item.RelativePath);
            _storeUpdater.MarkMoveConfirmed(item);
        }

        /// <summary>
        /// Determines whether an upload rejection means the file contents themselves are invalid and retrying can
        /// never succeed, as opposed to a transient session/network failure that a retry should recover from.
        /// </summary>
        /// <param name="ex">The rejection returned by the BMO API.</param>
        /// <returns>True when the rejection is permanent; otherwise false.</returns>
        /// <remarks>
        /// 400 covers the server's bad-request responses (e.g. a non-package file), 413 an oversized file, and 422
        /// an unprocessable entity. Authentication, authorization, throttling, and 5xx responses are transient.
        /// </remarks>
        private static bool IsPermanentUploadRejection(HttpResponseException ex)
            => ex.StatusCode == HttpStatusCode.BadRequest
                || ex.StatusCode == HttpStatusCode.RequestEntityTooLarge
                || ex.StatusCode == HttpStatusCode.UnprocessableEntity;

        /// <summary>
        /// Records a permanent upload rejection so the item stops uploading until its local content changes.
        /// </summary>
        /// <param name="item">The synchronization item that was rejected.</param>
        /// <param name="ex">The rejection returned by the BMO API.</param>
        private void MarkRejected(SynchronizationItem item, HttpResponseException ex)
        {
            _logger.LogWarning(ex, "Upload rejected by the server; it will not be retried until the local content changes. StatusCode=[{StatusCode}] Path=[{Path}] Body=[{Body}]",
                ex.StatusCode, item.RelativePath, ex.Body);
            // Recording the revision, not just a flag, lets a later local edit produce a new
            // revision that is no longer excluded.
            _storeUpdater.MarkUploadRejected(item, item.LocalContentRevision);
        }

        /// <summary>
        /// Handles a failed server-side upload processing result.
        /// </summary>
        /// <param name="item">The synchronization item whose upload failed.</param>
        /// <param name="retryable">Whether the server reported the failure as retryable.</param>
        /// <remarks>
        /// A failure with <c>retryable == false</c> means the server rejected the file itself and will never accept
        /// it, so the content revision is recorded as permanently rejected instead of looping forever. A failure
        /// with <c>retryable == true</c>, or an unknown retryable flag (older server), re-queues the upload to
        /// Default for another attempt.
        /// </remarks>
        private void ResetOrRejectFailedUpload(SynchronizationItem item, bool? retryable)
        {
            // Only an explicit false rejects. A null flag, where the server sent none, falls
            // through to a reset, the same as true.
            if (retryable == false)
            {
                // Rejection is keyed to ExpectedContentRevision, the revision the server was
                // processing; the synchronous rejection in MarkRejected uses LocalContentRevision
                // instead, because there the rejected bytes are the current local ones.
                _storeUpdater.MarkUploadRejected(item, item.ExpectedContentRevision);
            }
            else
            {
                _storeUpdater.MarkUploadReset(item);
            }
        }

        /// <summary>
        /// Logs a warning if the local content revision and the content revision returned by the server do not match.
        /// </summary>
        /// <param name="action">The action that just completed (e.g. nameof(UploadUpdatedActivity)).</param>
        /// <param name="item">The item used to make the call.</param>
        /// <param name="responseId">The id used to identify the returned content (ActivityId/FileId).</param>
        /// <param name="responseContentRevision">The content revision returned by the server.</param>
        private void LogIfMismatch(string action, SynchronizationItem item, string responseId, string responseContentRevision)
        {
            // The null-conditional makes a missing local revision count as a mismatch:
            // null?.Equals(...) yields null, which is not true. The comparison ignores case, so a
            // revision that differs only in letter case is not reported.
            if (item.LocalContentRevision?.Equals(responseContentRevision, StringComparison.InvariantCultureIgnoreCase) != true)
            {
                _logger.LogWarning("{Action}: Content revision mismatch. ActivityId/FileId=[{Id}] Local=[{LocalContentRevision}] Response=[{ResponseContentRevision}]",
                    action, responseId, item.LocalContentRevision, responseContentRevision);
            }
        }

        /// <summary>
        /// Event handlers must be async void, so every exception is caught and logged here; an
        /// exception escaping this method would be raised on the SignalR client's callback context
        /// instead of being observed.
        /// </summary>
        private async void OnUploadCompleted(object? sender, UploadCompletedEventArgs e)
        {
            try
            {
                await FinalizeUpload(e).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "OnUploadCompleted: failed to finalize upload. UploadId=[{UploadId}]", e.UploadId);
            }
        }

        /// <summary>
        /// Runs under the writer lock so an upload completion cannot interleave with event or gap
        /// processing that reads and writes the same store items.
        /// </summary>
        internal async Task FinalizeUpload(UploadCompletedEventArgs eventArgs)
        {
            // AcquireAsync returns null when the lock is not obtained in time; the completion is
            // then dropped without touching the store, so the item stays in its upload state and
            // is settled later by polling in CheckUploadStatus.
            using var writerLock = await _writerLock.AcquireAsync(nameof(FinalizeUpload)).ConfigureAwait(false);
            if (writerLock == null)
            {
                _logger.LogWarning("FinalizeUpload: writer lock timed out. UploadId=[{UploadId}]", eventArgs.UploadId);
                return;
            }

            // The item is looked up by UploadId, not by Path.
            var item = _store.Values
                .FirstOrDefault(storeItem => string.Equals(storeItem.UploadFileId, eventArgs.UploadId, StringComparison.Ordinal));

            if (item == null)
            {
                _logger.LogDebug("FinalizeUpload: no tracked item for UploadId=[{UploadId}] (Status=[{Status}]). Ignoring.",
                    eventArgs.UploadId, eventArgs.Status);
                return;
            }

            // Both this handler and CheckUploadStatus can settle the same upload, and each ends in
            // a MarkUpload call; the item is found by UploadFileId, so whichever runs first
            // decides what the later one sees.
            switch (eventArgs.Status)
            {
                case UploadCompletionStatus.Done:
                    _logger.LogDebug("FinalizeUpload: upload complete. UploadId=[{UploadId}] ActivityId=[{ActivityId}] Path=[{RelativePath}]",
                        eventArgs.UploadId, eventArgs.ActivityId, item.RelativePath);

                    // ActivityId is assumed present for a Done status; a Done event without it
                    // throws here, and the exception is logged by OnUploadCompleted with the item
                    // left unchanged.
                    WarnIfTrackedByAnotherItem(item, (int)eventArgs.ActivityId!.Value);
                    _storeUpdater.MarkUploadConfirmed(item, (int)eventArgs.ActivityId.Value);
                    break;

                case UploadCompletionStatus.Failed:
                    _logger.LogWarning("FinalizeUpload: upload failed. UploadId=[{UploadId}] ErrorCode=[{ErrorCode}] Retryable=[{Retryable}] Path=[{RelativePath}].",
                        eventArgs.UploadId, eventArgs.ErrorCode, eventArgs.Retryable, item.RelativePath);
                    ResetOrRejectFailedUpload(item, eventArgs.Retryable);
                    break;

                default:
                    _logger.LogWarning("FinalizeUpload: ignoring unexpected UploadCompletionStatus=[{Status}] for UploadId=[{UploadId}].",
                        eventArgs.Status, eventArgs.UploadId);
                    break;
            }
        }

        /// <summary>
        /// Warns when a newly uploaded activity receives an ActivityId already tracked by another synchronized item.
        /// </summary>
        /// <param name="item">The synchronized item receiving the upload confirmation.</param>
        /// <param name="activityId">The server activity id reported for the uploaded file.</param>
        /// <remarks>
        /// The ActivityId uniquely identifies a server record. This mismatch can occur when an additional file
        /// with identical content exists in the same synchronization folder and connection settings.
        /// </remarks>
        private void WarnIfTrackedByAnotherItem(SynchronizationItem item, int activityId)
        {
            // An item that already has an ActivityId is a re-upload of its own record, so a
            // matching id elsewhere is not reported.
            if (item.ActivityId != null)
            {
                return;
            }

            var trackedByAnotherItem = _store.Values.FirstOrDefault(
                storeItem => storeItem.ActivityId == activityId && !ReferenceEquals(storeItem, item));
            if (trackedByAnotherItem != null)
            {
                _logger.LogWarning("New upload confirmed with an ActivityId already tracked by another local file. Id=[{Id}] Path=[{Path}] TrackedBy=[{TrackedBy}]",
                    activityId, item.RelativePath, trackedByAnotherItem.RelativePath);
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);
            if (!disposeManaged)
            {
                return;
            }

            // This runs only when disposing managed resources, because the handler references a
            // managed object.
            _signalRClient.UploadCompleted -= OnUploadCompleted;
        }
    }
}
