/*
 * Turns front-end file intents into changes on the local mirror of activities and folders, or into
 * direct Bmo API calls, and answers each one with a FileIntentResult. SubmitIntent takes the
 * FileSync writer lock, checks for an active user and the online state, and dispatches by kind to
 * one handler. After a successful local-first intent it saves the activity store and the folder
 * pending store. Handlers read folder paths and online activities from the map provider, change
 * files through the local file operations, mark items pending in the stores, and then request a
 * sync that carries the change to the authority.
 */
using PelteMex.Rubicon.Activities.Service;
using PelteMex.Rubicon.Bmo.Api;
using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.OnlineStatus;
using PelteMex.Rubicon.Rubicon;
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
    /// The proxyable entry point the front-end calls for every file operation (create/rename/move/
    /// delete/merge folder, move/rename/delete activity). Local-first intents are applied immediately
    /// on the local mirror and a sync is requested; creating a folder and moving or renaming an
    /// activity that exists only online call the authority directly.
    /// The whole intent runs while holding the FileSync writer lock.
    /// </summary>
    [RubiconObjectProxyable]
    public class FileIntentService : IFileIntentService
    {
        /// <summary>
        /// Used only for the direct authority calls: creating a folder, the folder lookup after a
        /// 409, and moving or renaming an online-only activity.
        /// </summary>
        readonly IBmoApiClient _bmoApiClient;
        /// <summary>
        /// Supplies the folder-id-to-relative-path map and the online activities keyed by path;
        /// every handler resolves ids to paths through it.
        /// </summary>
        readonly IFileSyncBmoMapProvider _bmoMapProvider;
        readonly IFileSyncUserProvider _userProvider;
        readonly IOnlineStatusService _onlineStatusService;
        /// <summary>
        /// The tracked local items, keyed by relative path; ResolveTrackedItem searches it by
        /// ActivityId or by path.
        /// </summary>
        readonly IActivityStateStore _store;
        readonly IActivityStoreUpdater _storeUpdater;
        readonly IFolderPendingStore _folderPendingStore;
        readonly ILocalFileOperations _localFileOps;
        readonly ISyncEngine _syncEngine;
        readonly IOnlineActivityMovePendingStore _onlineMovePendingStore;
        /// <summary>
        /// Every intent holds this lock from before validation until the finally block in
        /// SubmitIntent releases it.
        /// </summary>
        readonly FileSyncWriterLock _writerLock;
        readonly ILogger<FileIntentService> _logger;

        public FileIntentService(
            IBmoApiClient bmoApiClient,
            IFileSyncBmoMapProvider bmoMapProvider,
            IFileSyncUserProvider userProvider,
            IOnlineStatusService onlineStatusService,
            IActivityStateStore store,
            IActivityStoreUpdater storeUpdater,
            IFolderPendingStore folderPendingStore,
            ILocalFileOperations localFileOps,
            ISyncEngine syncEngine,
            IOnlineActivityMovePendingStore onlineMovePendingStore,
            FileSyncWriterLock writerLock,
            ILogger<FileIntentService> logger)
        {
            _bmoApiClient = bmoApiClient;
            _bmoMapProvider = bmoMapProvider;
            _userProvider = userProvider;
            _onlineStatusService = onlineStatusService;
            _store = store;
            _storeUpdater = storeUpdater;
            _folderPendingStore = folderPendingStore;
            _localFileOps = localFileOps;
            _syncEngine = syncEngine;
            _onlineMovePendingStore = onlineMovePendingStore;
            _writerLock = writerLock;
            _logger = logger;
        }

        /// <summary>
        /// Holds nothing that needs releasing, so the body is empty.
        /// </summary>
        public void Cleanup() { }

        /// <summary>
        /// Applies an intent and returns its result. Local-first intents only touch the local mirror
        /// and request a sync; the authority is written by the sync that follows.
        /// </summary>
        public async Task<FileIntentResult> SubmitIntent(FileIntent intent)
        {
            // Serialize all sync-state reads/mutations through the writer lock. The lock is acquired
            // here, before dispatch, and held across the awaits below so the whole intent is atomic.
            // If the lock cannot be acquired, the caller gets a retryable Transient failure.
            WriterLockScope scope = await _writerLock.AcquireAsync("SubmitIntent").ConfigureAwait(false);
            try
            {
                // A null scope is treated as a lock timeout. The finally block uses a
                // null-conditional Dispose, so this early return releases nothing.
                if (scope == null)
                {
                    _logger.LogWarning("SubmitIntent {Kind}: Writer lock timed out.", intent.Kind);
                    return Failed(FileIntentErrorCode.Transient, "FileSync writer is busy.", retryable: true);
                }

                // Checked before dispatch because handlers convert between local and user-relative
                // paths through this provider.
                if (_userProvider.CurrentUser == null)
                {
                    _logger.LogWarning("SubmitIntent {Kind}: Ignored because no Bmo user is active.", intent.Kind);
                    return Failed(FileIntentErrorCode.Validation, "No active Bmo user.", retryable: false);
                }

                // Example: CreateFolder is not local-first, so while offline it returns Offline
                // (retryable) here. RenameFolder passes through even offline. Move and rename of
                // an online-only activity pass this gate and check online state again inside their
                // handler.
                if (!IsLocalFirst(intent.Kind) && !_onlineStatusService.IsOnline)
                {
                    _logger.LogDebug("SubmitIntent {Kind}: Offline.", intent.Kind);
                    return Failed(FileIntentErrorCode.Offline, "App is offline.", retryable: true);
                }

                // Any exception a handler throws is turned into a result by the catch blocks
                // below, so the caller never sees it raw.
                FileIntentResult result = await DispatchOperation(intent).ConfigureAwait(false);

                // Persist straight away after a successful local-first intent so a quick kill/restart
                // cannot lose it. The save is non-critical: if it fails, the change is re-persisted
                // by a later cycle.
                if (result.Status == FileIntentStatus.Succeeded && IsLocalFirst(intent.Kind))
                {
                    try
                    {
                        // The activity store is saved first. If it throws, the folder pending
                        // store save is skipped and only the warning below is logged.
                        await _store.SaveAsync().ConfigureAwait(false);
                        await _folderPendingStore.SaveAsync().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning(e, "SubmitIntent {Kind}: failed to persist sync state after a successful local-first intent; it will be re-persisted next cycle.", intent.Kind);
                    }
                }

                return result;
            }
            catch (LocalPathConflictException ex)
            {
                // Refused safely; nothing changed. The UI surfaces this.
                _logger.LogWarning("SubmitIntent {Kind}: refused, nothing changed. {Message}", intent.Kind, ex.Message);
                // The exception message becomes the conflict message, and the result is not
                // retryable.
                return Conflict(ex.Message);
            }
            catch (HttpResponseException ex)
            {
                _logger.LogWarning(ex, "SubmitIntent HTTP error {Status}. Kind=[{Kind}] ActivityId=[{ActivityId}] FolderId=[{FolderId}] TargetFolderId=[{TargetFolderId}] Name=[{Name}].",
                    ex.StatusCode, intent.Kind, intent.ActivityId, intent.FolderId, intent.TargetFolderId, intent.Name);
                // Reached by HTTP failures from the direct API calls, including the original 409
                // rethrown by HandleCreateFolder when no matching folder is found.
                return MapHttpError(ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SubmitIntent failed. Kind=[{Kind}] ActivityId=[{ActivityId}] FolderId=[{FolderId}] TargetFolderId=[{TargetFolderId}] Name=[{Name}].",
                    intent.Kind, intent.ActivityId, intent.FolderId, intent.TargetFolderId, intent.Name);
                // Any other exception is reported as Unknown and not retryable, with the raw
                // exception message passed to the caller.
                return Failed(FileIntentErrorCode.Unknown, ex.Message, retryable: false);
            }
            finally
            {
                // Runs on every return path, including the early validation returns, so the lock
                // is always released once it was acquired.
                scope?.Dispose();
            }
        }

        /// <summary>
        /// Intents that apply to the local mirror + pending pipeline: they are allowed while
        /// offline and never gated by <c>IsOnline</c>. CreateFolder still requires the
        /// authority to be reachable (the new folder's id is needed immediately).
        /// </summary>
        static bool IsLocalFirst(FileIntentKind kind)
        {
            // CreateFolder is the only dispatched kind missing from this list, which is why it
            // alone is refused while offline.
            return kind == FileIntentKind.RenameFolder
                   || kind == FileIntentKind.MoveActivity
                   || kind == FileIntentKind.RenameActivity
                   || kind == FileIntentKind.DeleteActivity
                   || kind == FileIntentKind.DeleteFolder
                   || kind == FileIntentKind.MergeFolders;
        }

        /// <summary>
        /// Returns the handler's task without awaiting it. Synchronous handlers wrap their results
        /// in Task.FromResult so every path has the same shape.
        /// </summary>
        Task<FileIntentResult> DispatchOperation(FileIntent intent)
        {
            _logger.LogDebug("Dispatching intent Kind=[{Kind}] ActivityId=[{ActivityId}] FolderId=[{FolderId}] TargetFolderId=[{TargetFolderId}] Name=[{Name}].",
                intent.Kind, intent.ActivityId, intent.FolderId, intent.TargetFolderId, intent.Name);

            switch (intent.Kind)
            {
                case FileIntentKind.CreateFolder:
                    // HandleCreateFolder() issues an immediate outbound create-folder request and
                    // returns the new folder id. This is a direct authority write, not a queued one.
                    return HandleCreateFolder(intent);
                case FileIntentKind.RenameFolder:
                    return HandleRenameFolder(intent);
                case FileIntentKind.DeleteFolder:
                    return HandleDeleteFolder(intent);
                // MoveActivity and RenameActivity share one handler, and TryResolveTargetPath
                // branches on the kind to build the destination path.
                case FileIntentKind.MoveActivity:
                    return HandleMoveOrRenameActivity(intent);
                case FileIntentKind.RenameActivity:
                    return HandleMoveOrRenameActivity(intent);
                case FileIntentKind.DeleteActivity:
                    return HandleDeleteActivity(intent);
                case FileIntentKind.MergeFolders:
                    return HandleMergeFolders(intent);
                default:
                    // An unknown kind is not local-first, so while offline SubmitIntent answers
                    // Offline before this Validation result can be reached.
                    return Task.FromResult(Failed(FileIntentErrorCode.Validation, $"Unknown intent kind '{intent.Kind}'.", retryable: false));
            }
        }

        /// <summary>
        /// Not local-first, so the stores are not saved afterwards. The returned FolderId is either
        /// the newly created folder or an existing folder with the same name under the same parent.
        /// </summary>
        async Task<FileIntentResult> HandleCreateFolder(FileIntent intent)
        {
            if (string.IsNullOrWhiteSpace(intent.Name) || !intent.ParentFolderId.HasValue)
            {
                return Failed(FileIntentErrorCode.Validation, "CreateFolder requires Name and ParentFolderId.", retryable: false);
            }

            BmoFolder folder;
            try
            {
                folder = await _bmoApiClient
                    .CreateFolder(new FolderUploadData { Name = intent.Name, ParentId = intent.ParentFolderId.Value })
                    .ConfigureAwait(false);
            }
            catch (HttpResponseException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
            {
                // The name is already taken in that parent. Whoever created it first wins; we adopt
                // its id rather than erroring, keeping the operation idempotent.
                folder = await ResolveExistingFolder(intent.ParentFolderId.Value, intent.Name).ConfigureAwait(false);
                if (folder == null)
                {
                    _logger.LogWarning("CreateFolder Name=[{Name}] ParentFolderId=[{ParentFolderId}] returned 409 but no matching online folder was found; surfacing conflict.",
                        intent.Name, intent.ParentFolderId);
                    // A bare throw rethrows the original 409 HttpResponseException, which
                    // SubmitIntent maps through MapHttpError.
                    throw;
                }
                _logger.LogDebug("CreateFolder Name=[{Name}] ParentFolderId=[{ParentFolderId}] already exists (409); reusing existing FolderId=[{FolderId}].",
                    intent.Name, intent.ParentFolderId, folder.Id);
            }

            // A sync is requested on both the created path and the adopted-after-409 path.
            _syncEngine.RequestSync("intent-create-folder");
            return Succeeded(new FileIntentResultData { FolderId = folder?.Id });
        }

        /// <summary>
        /// Finds an already-created online folder by name + parent after a 409 CreateFolder.
        /// A not-modified response or no match yields null, which the caller surfaces as the original conflict.
        /// </summary>
        async Task<BmoFolder> ResolveExistingFolder(int parentFolderId, string name)
        {
            // The match requires the exact parent id but ignores case in the name, and the first
            // matching folder is used.
            ConditionalApiResponse<BmoFolder[]> onlineFolders = await _bmoApiClient.GetOnlineFolders(null).ConfigureAwait(false);
            BmoFolder[] folders = onlineFolders.NotModified ? null : onlineFolders.Data;
            return folders?.FirstOrDefault(f =>
                f.ParentFolderId == parentFolderId
                && string.Equals(f.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Handles moves as well as renames: the new path is built from ParentFolderId plus Name,
        /// so changing the parent moves the folder.
        /// </summary>
        Task<FileIntentResult> HandleRenameFolder(FileIntent intent)
        {
            if (!intent.FolderId.HasValue || string.IsNullOrWhiteSpace(intent.Name) || !intent.ParentFolderId.HasValue)
            {
                return Task.FromResult(Failed(FileIntentErrorCode.Validation, "RenameFolder requires FolderId, Name and ParentFolderId.", retryable: false));
            }

            IReadOnlyDictionary<int, string> folderPaths = _bmoMapProvider.CurrentBmoFolderPathsById;
            if (!folderPaths.TryGetValue(intent.FolderId.Value, out string oldRelative))
            {
                return Task.FromResult(Failed(FileIntentErrorCode.Transient, "Folder is not known yet; retry after the next sync.", retryable: true));
            }

            // A top-level folder's parent maps to "" (the user root), so the new path is then just
            // the name; an unknown parent is a genuine Transient: the parent is not tracked yet.
            if (!folderPaths.TryGetValue(intent.ParentFolderId.Value, out string parentRelative))
            {
                return Task.FromResult(Failed(FileIntentErrorCode.Transient, "Target parent folder is not known yet; retry after the next sync.", retryable: true));
            }
            // Example: a parent mapped to "Projects" and the name "Q3" give "Projects" combined
            // with "Q3" using the platform separator. A parent mapped to "" gives just "Q3".
            string newRelativeFolder = string.IsNullOrEmpty(parentRelative) ? intent.Name : Path.Combine(parentRelative, intent.Name);

            // Idempotency guard: the folder is already at the requested path, so there is nothing to move.
            if (string.Equals(oldRelative, newRelativeFolder, System.StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(Succeeded(new FileIntentResultData { FolderId = intent.FolderId }));
            }

            // A false return from the local move is reported as a folder already existing at the
            // destination. No sync is requested in that case.
            if (!_localFileOps.MoveOrRenameFolderLocal(intent.FolderId.Value, oldRelative, newRelativeFolder, intent.Name, intent.ParentFolderId.Value))
            {
                return Task.FromResult(Conflict($"A folder already exists at '{newRelativeFolder}'."));
            }

            _syncEngine.RequestSync("intent-rename-folder");
            return Task.FromResult(Succeeded(new FileIntentResultData { FolderId = intent.FolderId }));
        }

        /// <summary>
        /// Unlike activity deletion, an unknown folder id is not a no-op success; it is a retryable
        /// Transient failure until the map knows the folder.
        /// </summary>
        Task<FileIntentResult> HandleDeleteFolder(FileIntent intent)
        {
            if (!intent.FolderId.HasValue)
            {
                return Task.FromResult(Failed(FileIntentErrorCode.Validation, "DeleteFolder requires FolderId.", retryable: false));
            }
            IReadOnlyDictionary<int, string> folderPaths = _bmoMapProvider.CurrentBmoFolderPathsById;
            if (!folderPaths.TryGetValue(intent.FolderId.Value, out string relative))
            {
                return Task.FromResult(Failed(FileIntentErrorCode.Transient, "Folder is not known yet; retry after the next sync.", retryable: true));
            }
            // The return value of the local delete is not inspected; success is returned once the
            // call completes without throwing.
            _localFileOps.DeleteFolderLocal(intent.FolderId.Value, relative);
            _syncEngine.RequestSync("intent-delete-folder");
            // No result data is returned, so the caller gets no FolderId back.
            return Task.FromResult(Succeeded(null));
        }

        /// <summary>
        /// Name is the bare activity name; ".bpf" is appended when building the file name locally
        /// and when calling the API for an online-only activity.
        /// </summary>
        async Task<FileIntentResult> HandleMoveOrRenameActivity(FileIntent intent)
        {
            if (string.IsNullOrWhiteSpace(intent.Name)) return Failed(FileIntentErrorCode.Validation, $"{intent.Kind} requires Name.", retryable: false);

            if (!intent.ActivityId.HasValue && string.IsNullOrWhiteSpace(intent.LocalPath))
            {
                return Failed(FileIntentErrorCode.Validation, $"{intent.Kind} requires ActivityId or LocalPath.", retryable: false);
            }

            if (intent.Kind == FileIntentKind.MoveActivity && !intent.TargetFolderId.HasValue)
            {
                return Failed(FileIntentErrorCode.Validation, "MoveActivity requires TargetFolderId.", retryable: false);
            }

            // Refuse if the caller carries an expected parent or content revision that no longer matches.
            if (TryDetectConflict(intent, out FileIntentResult conflict))
            {
                return conflict;
            }

            // A tracked local item takes the local-first path. Only when none is found does the
            // online-only branch below run.
            SynchronizationItem item = ResolveTrackedItem(intent);
            if (item != null)
            {
                if (!TryResolveTargetPath(intent, item, out string newRelativePath2, out FileIntentResult pathError))
                {
                    return pathError;
                }
                // This comparison is case-sensitive, unlike the folder rename check, so renaming
                // "Plan" to "plan" still moves the local file.
                if (string.Equals(item.RelativePath, newRelativePath2, System.StringComparison.Ordinal))
                {
                    return Succeeded(new FileIntentResultData { ActivityId = intent.ActivityId });
                }
                // The file is moved first, and then the item is marked pending so the following
                // sync pushes the move to the authority.
                _localFileOps.MoveActivityLocal(item, newRelativePath2);
                MarkPendingOnlineMove(item);
                _syncEngine.RequestSync("intent-move");
                // ActivityId comes from the intent, so it is null when the item was found by
                // LocalPath alone.
                return Succeeded(new FileIntentResultData { ActivityId = intent.ActivityId });
            }

            // With no tracked item and no ActivityId, there is nothing online to act on either.
            if (!intent.ActivityId.HasValue) return Failed(FileIntentErrorCode.NotFound, $"{intent.Kind}: no tracked local activity at '{intent.LocalPath}' (and no ActivityId passed).", retryable: false);

            // Pure-online rename/move: the activity has no tracked item on disk. Issue the authority op
            // directly and record it as a pending online move. Offline: fail fast.
            int? targetFolderId = intent.TargetFolderId ?? CurrentOnlineParentFolderId(intent.ActivityId);
            if (!targetFolderId.HasValue) return Failed(FileIntentErrorCode.NotFound, $"{intent.Kind}: no local activity at '{intent.LocalPath}'.", retryable: false);
            // Needed here because MoveActivity and RenameActivity are local-first and were not
            // gated on online state in SubmitIntent.
            if (!_onlineStatusService.IsOnline) return Failed(FileIntentErrorCode.Offline, "App is offline.", retryable: true);

            // ActivityName gets the ".bpf" suffix, while FileName is sent as the bare name.
            await _bmoApiClient.MoveOrRenameActivity(intent.ActivityId.Value, new ActivityMutationData
            {
                ActivityName = $"{intent.Name}.bpf",
                FileName = intent.Name,
                FolderId = targetFolderId
            }).ConfigureAwait(false);
            // Recorded only after the API call returns. If the call throws, nothing is recorded
            // and SubmitIntent maps the HTTP error.
            _onlineMovePendingStore.Record(intent.ActivityId.Value, targetFolderId.Value, intent.Name);

            _syncEngine.RequestSync("intent-move-online");
            return Succeeded(new FileIntentResultData { ActivityId = intent.ActivityId });
        }

        /// <summary>
        /// Items without an ActivityId are skipped, so for them only the local move happens. Also
        /// passed as a callback to MergeFoldersLocal for each moved activity.
        /// </summary>
        void MarkPendingOnlineMove(SynchronizationItem movedActivity)
        {
            if (!movedActivity.ActivityId.HasValue)
            {
                return;
            }

            _storeUpdater.MarkPendingMove(movedActivity);
        }

        /// <summary>
        /// Example: renaming "Projects/Old.bpf" to "New" gives "Projects/New.bpf". Moving it to a
        /// target folder mapped to "" gives "New.bpf".
        /// </summary>
        bool TryResolveTargetPath(FileIntent intent, SynchronizationItem item, out string newRelativePath, out FileIntentResult failure)
        {
            newRelativePath = string.Empty;
            failure = null;
            string fileName = $"{intent.Name}.bpf";
            if (intent.Kind == FileIntentKind.RenameActivity)
            {
                // Same folder, new name.
                string parentRel = Path.GetDirectoryName(item.RelativePath) ?? string.Empty;
                newRelativePath = string.IsNullOrEmpty(parentRel) ? fileName : Path.Combine(parentRel, fileName);
                return true;
            }

            // MoveActivity Branch
            if (!_bmoMapProvider.CurrentBmoFolderPathsById.TryGetValue(intent.TargetFolderId.Value, out string targetFolderRelative))
            {
                failure = Failed(FileIntentErrorCode.Transient, "Target folder is not known yet; retry after the next sync.", retryable: true);
                return false;
            }

            newRelativePath = string.IsNullOrEmpty(targetFolderRelative) ? fileName : Path.Combine(targetFolderRelative, fileName);
            return true;
        }

        int? CurrentOnlineParentFolderId(int? activityId)
        {
            // Returns null when no ActivityId is given or the activity is absent from the online
            // mirror; the caller turns that into NotFound.
            if (!activityId.HasValue) return null;
            int id = activityId.Value;
            // A linear scan over the online activities, where the first id match wins.
            return _bmoMapProvider.CurrentBmoActivitiesByPath.Values
                .FirstOrDefault(a => a.Id == id)?.ParentFolderId;
        }

        // Resolve the tracked item by ActivityId, else by LocalPath.
        SynchronizationItem ResolveTrackedItem(FileIntent intent)
        {
            // Searching by ActivityId is a linear scan over all tracked items. If the id misses,
            // LocalPath is still tried as a fallback.
            SynchronizationItem item = null;

            if (intent.ActivityId.HasValue)
            {
                int id = intent.ActivityId.Value;
                item = _store.Values.FirstOrDefault(i => i.ActivityId == id);
                if (item != null)
                {
                    return item;
                }
            }
            if (string.IsNullOrWhiteSpace(intent.LocalPath))
            {
                return null;
            }
            // The absolute LocalPath is converted to the user-relative key that the store's Items
            // dictionary is indexed by.
            string relative = _userProvider.RelativePath(intent.LocalPath);
            if (_store.Items.TryGetValue(relative, out item))
            {
                return item;
            }
            return null;
        }

        Task<FileIntentResult> HandleDeleteActivity(FileIntent intent)
        {
            // Resolve by ActivityId first, then by LocalPath.
            bool ValidStatusTransition(SynchronizationItem item)
            {
                // Only these statuses allow a delete. PendingDelete is included, so pressing
                // delete again on a tombstoned item repeats the local delete and still succeeds.
                switch (item.SyncStatus)
                {
                    case SynchronizationStatus.Synced:
                    case SynchronizationStatus.Default:
                    case SynchronizationStatus.PendingDelete:
                    case SynchronizationStatus.Conflict:
                        return true;
                    default:
                        return false;
                }
            }

            if (!intent.ActivityId.HasValue && string.IsNullOrWhiteSpace(intent.LocalPath))
            {
                return Task.FromResult(Failed(FileIntentErrorCode.Validation, "DeleteActivity requires ActivityId or LocalPath.", retryable: false));
            }

            SynchronizationItem item = ResolveTrackedItem(intent);
            if (item != null)
            {
                if (!ValidStatusTransition(item))
                {
                    _logger.LogWarning("DeleteActivity: unexpected status [{SyncStatus}] for activity [{ActivityId}] [{LocalPath}]. Failing intent.",
                        item.SyncStatus, intent.ActivityId, intent.LocalPath);
                    return Task.FromResult(Failed(FileIntentErrorCode.Validation, $"Unexpected status {item.SyncStatus} for activity.", retryable: false));
                }

                // The local file is deleted before the store changes, so a throw here leaves the
                // tracked item as it was.
                _localFileOps.DeleteActivity(item);
                // An item with an ActivityId exists online and becomes a pending delete for the
                // sync. An item without one is simply dropped from the store, and no sync is
                // requested for it.
                if (item.ActivityId.HasValue)
                {
                    _storeUpdater.MarkPendingDelete(item);
                    _syncEngine.RequestSync("intent-delete(tracked)");
                }
                else
                {
                    _store.Remove(item.RelativePath);
                }
                return Task.FromResult(Succeeded(new FileIntentResultData { ActivityId = intent.ActivityId }));
            }

            if (!intent.ActivityId.HasValue)
            {
                // LocalPath resolved nothing and there's no ActivityId to fall back to. Genuinely nothing
                // to delete - treat as already in the desired state, so this is observably idempotent.
                _logger.LogWarning("DeleteActivity: no tracked local activity at [{LocalPath}] and no ActivityId passed; nothing to delete.", intent.LocalPath);
                return Task.FromResult(Succeeded(new FileIntentResultData { ActivityId = intent.ActivityId }));
            }

            // No local file (online-only entry, deleted off-process, or a second press):
            // synthesize a PendingDelete tombstone from the online mirror and request a sync.
            SynchronizationItem deleteItemFromActivity = CreateOnlineOnlyTombstone(intent.ActivityId.Value);
            if (deleteItemFromActivity == null)
            {
                // No online mirror either - most likely already removed. Treat as a no-op success.
                _logger.LogWarning("DeleteActivity: activity [{ActivityId}] [{LocalPath}] not found locally or online; nothing to delete.",
                    intent.ActivityId, intent.LocalPath);
                return Task.FromResult(Succeeded(new FileIntentResultData { ActivityId = intent.ActivityId }));
            }
            // The tombstone is keyed by the online relative path, so the next sync sees a
            // PendingDelete item that has no local file.
            _store.Add(deleteItemFromActivity.RelativePath, deleteItemFromActivity);
            _syncEngine.RequestSync("intent-delete(online only)");
            return Task.FromResult(Succeeded(new FileIntentResultData { ActivityId = intent.ActivityId }));
        }

        /// <summary>
        /// Returns null when the activity is missing from the online mirror or has no relative
        /// path. Otherwise it builds a PendingDelete item that carries the online content revision
        /// and the absolute user path.
        /// </summary>
        SynchronizationItem CreateOnlineOnlyTombstone(int activityId)
        {
            BmoActivity online = _bmoMapProvider.CurrentBmoActivitiesByPath.Values
                .FirstOrDefault(a => a.Id == activityId);
            if (online?.RelativePath == null) return null;

            return new SynchronizationItem
            {
                RelativePath = online.RelativePath,
                ActivityId = activityId,
                LocalFilePath = _userProvider.AbsUserPath(online.RelativePath),
                SyncContentRevision = online.ContentRevision,
                SyncStatus = SynchronizationStatus.PendingDelete
            };
        }

        /// <summary>
        /// FolderId is the merge source and TargetFolderId is the target. Both must be present in
        /// the folder path map before anything is touched on disk.
        /// </summary>
        Task<FileIntentResult> HandleMergeFolders(FileIntent intent)
        {
            // Source: FolderId. Target: TargetFolderId.
            if (!intent.FolderId.HasValue || !intent.TargetFolderId.HasValue)
            {
                return Task.FromResult(Failed(FileIntentErrorCode.Validation, "MergeFolders requires FolderId (source) and TargetFolderId.", retryable: false));
            }

            int sourceId = intent.FolderId.Value;
            int targetId = intent.TargetFolderId.Value;

            // Snapshot the BMO folder id -> relative path map once.
            IReadOnlyDictionary<int, string> folderPaths = _bmoMapProvider.CurrentBmoFolderPathsById;

            if (!folderPaths.TryGetValue(sourceId, out string sourceRelative))
            {
                return Task.FromResult(Failed(FileIntentErrorCode.Transient, "Source folder is not known yet; retry after the next sync.", retryable: true));
            }
            if (!folderPaths.TryGetValue(targetId, out string targetRelative))
            {
                return Task.FromResult(Failed(FileIntentErrorCode.Transient, "Target folder is not known yet; retry after the next sync.", retryable: true));
            }

            // MarkPendingOnlineMove is handed to the local merge so that each activity it moves is
            // marked for an online move.
            _localFileOps.MergeFoldersLocal(sourceRelative, targetRelative, MarkPendingOnlineMove);

            // Record the merge as a pending folder operation so it survives a restart.
            _folderPendingStore.Set(new PendingFolderOperation { FolderId = sourceId, Kind = PendingFolderOperationKind.Merge, MergeTargetId = targetId });
            _syncEngine.RequestSync("intent-merge-folders");
            // Returns no result data, so no folder or activity id is sent back.
            return Task.FromResult(Succeeded());
        }

        /// <summary>
        /// Opt-in check: it runs only when the intent carries an expected parent or content
        /// revision. A null ActivityId never equals an online id, so no activity is found and no
        /// conflict is reported.
        /// </summary>
        bool TryDetectConflict(FileIntent intent, out FileIntentResult conflict)
        {
            conflict = null;
            if (!intent.ExpectedParentId.HasValue && intent.ExpectedContentRevision == null)
            {
                return false; // caller opted out of the check
            }

            BmoActivity onlineActv = _bmoMapProvider.CurrentBmoActivitiesByPath.Values
                .FirstOrDefault(act => act.Id == intent.ActivityId);
            if (onlineActv == null)
            {
                return false; // online mirror has no view of this row yet; treat as no conflict
            }

            if (intent.ExpectedParentId.HasValue)
            {
                int expected = intent.ExpectedParentId.Value;
                // Example: ExpectedParentId 7 while the online parent is 9 produces the conflict
                // "(expected 7, found 9)".
                if (onlineActv.ParentFolderId != expected)
                {
                    conflict = Conflict($"Activity {intent.ActivityId} parent changed (expected {expected}, found {onlineActv.ParentFolderId}).");
                    return true;
                }
            }

            if (intent.ExpectedContentRevision != null)
            {
                string expected = intent.ExpectedContentRevision;
                // The string comparison is ordinal and case-sensitive, and a null online revision
                // also counts as changed.
                if (onlineActv.ContentRevision != expected)
                {
                    conflict = Conflict($"Source Activity {intent.ActivityId} content revision changed. Please try again.");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With no argument the result carries null data, as HandleMergeFolders uses it.
        /// </summary>
        static FileIntentResult Succeeded(FileIntentResultData result = null)
        {
            return new FileIntentResult { Status = FileIntentStatus.Succeeded, Result = result };
        }

        /// <summary>
        /// Conflicts are always non-retryable, whichever path produced them.
        /// </summary>
        static FileIntentResult Conflict(string message)
        {
            return new FileIntentResult
            {
                Status = FileIntentStatus.Conflict,
                Error = new FileIntentError { Code = FileIntentErrorCode.Conflict, Message = message, Retryable = false }
            };
        }

        static FileIntentResult Failed(FileIntentErrorCode code, string message, bool retryable)
        {
            return new FileIntentResult
            {
                Status = FileIntentStatus.Failed,
                Error = new FileIntentError { Code = code, Message = message, Retryable = retryable }
            };
        }

        /// <summary>
        /// The classifier chooses the status, code and retryability from the HTTP status code
        /// alone, and the exception message is passed through unchanged.
        /// </summary>
        static FileIntentResult MapHttpError(HttpResponseException ex)
        {
            (FileIntentStatus status, FileIntentErrorCode code, bool retryable) = FileIntentErrorClassifier.FromHttpStatus(ex.StatusCode);
            return new FileIntentResult
            {
                Status = status,
                Error = new FileIntentError { Code = code, Message = ex.Message, Retryable = retryable }
            };
        }
    }
}
