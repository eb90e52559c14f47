/*
 * Pushes pending folder renames, deletes and merges to the online (BMO) side, and creates any
 * missing online folders on an activity's destination path. Each operation first checks the
 * current online map from the map provider to decide whether the pending entry is already
 * confirmed, still blocked, or needs an API call. Entries are removed from the folder pending
 * store once they are settled or can never succeed; entries that are still blocked are kept for a
 * later pass. EnsureDestinationFolderExists builds the folder chain from the top down, and each
 * created folder is registered in the map before its child is uploaded.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using PelteMex.Rubicon.Activities.Service;
using PelteMex.Rubicon.Bmo.Api;
using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;
using Path = System.IO.Path;

namespace PelteMex.Rubicon.FileSync.Service
{
    /// <summary>
    /// Applies folder rename / delete / merge operations on the online (BMO) side.
    /// </summary>
    public class OnlineFolderOperations : IOnlineFolderOperations
    {
        private readonly IFileSyncLocalFilesProvider _localFiles;
        private readonly IFileSyncUserProvider _userProvider;
        private readonly IBmoApiClient _bmoApiClient;
        private readonly IFileSyncBmoMapProvider _bmoMapProvider;
        /// <summary>
        /// Holds the pending folder entries; the operations below remove an entry when it is
        /// confirmed, dropped or finished, and leave it in place to be retried.
        /// </summary>
        private readonly IFolderPendingStore _folderPending;
        /// <summary>
        /// Used only by MergeFolder, to skip online activities that local still tracks.
        /// </summary>
        private readonly IActivityStateStore _store;
        private readonly ILogger<OnlineFolderOperations> _logger;

        public OnlineFolderOperations(
            IFileSyncLocalFilesProvider localFiles,
            IFileSyncUserProvider userProvider,
            IBmoApiClient bmoApiClient,
            IFileSyncBmoMapProvider bmoMapProvider,
            IFolderPendingStore folderPending,
            IActivityStateStore store,
            ILogger<OnlineFolderOperations> logger)
        {
            _localFiles = localFiles;
            _userProvider = userProvider;
            _bmoApiClient = bmoApiClient;
            _bmoMapProvider = bmoMapProvider;
            _folderPending = folderPending;
            _store = store;
            _logger = logger;
        }

        /// <summary>
        /// Returns true when the rename was pushed or the folder is already gone online, and false
        /// when nothing was sent. On success with a target path, the entry stays until a later call
        /// sees the new name in the map.
        /// </summary>
        public async Task<bool> UpdateFolder(PendingFolderOperation operation)
        {
            // A rename with no name or no parent can never be sent, so it is dropped rather than
            // retried.
            if (!operation.TargetParentId.HasValue || string.IsNullOrWhiteSpace(operation.NewName))
            {
                _logger.LogWarning("UpdateFolder: pending rename is missing NewName/TargetParentId; dropping. FolderId=[{FolderId}]", operation.FolderId);
                _folderPending.Remove(operation.FolderId);
                return false;
            }

            // Online already shows the new name — confirmed, nothing to do.
            if (OnlineReflectsRename(operation))
            {
                _logger.LogDebug("UpdateFolder: online now shows the new name; clearing confirmed pending rename. FolderId=[{FolderId}]", operation.FolderId);
                _folderPending.Remove(operation.FolderId);
                return false;
            }

            // The entry is kept here, not removed, so the rename is tried again once the new
            // parent appears in the online map.
            if (!_bmoMapProvider.CurrentBmoFolderPathsById.ContainsKey(operation.TargetParentId.Value))
            {
                _logger.LogInformation("UpdateFolder: target parent [{ParentId}] not known online yet; will retry. FolderId=[{FolderId}]", operation.TargetParentId, operation.FolderId);
                return false;
            }

            try
            {
                await _bmoApiClient.UpdateFolder(
                    operation.FolderId,
                    new FolderUploadData { Name = operation.NewName, ParentId = operation.TargetParentId.Value })
                    .ConfigureAwait(false);
                _logger.LogInformation("UpdateFolder: renamed/moved online. FolderId=[{FolderId}] NewName=[{Name}] ParentId=[{ParentId}]", operation.FolderId, operation.NewName, operation.TargetParentId);
            }
            catch (RubiconInterface.Http.HttpResponseException ex) when (ex.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.Gone)
            {
                _logger.LogInformation("UpdateFolder: folder already gone online ({Status}). Clearing pending. FolderId=[{FolderId}]", ex.StatusCode, operation.FolderId);
                _folderPending.Remove(operation.FolderId);
                return true;
            }
            catch (RubiconInterface.Http.HttpResponseException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("UpdateFolder: online naming conflict renaming FolderId=[{FolderId}] to [{Name}] under parent [{ParentId}]; dropping pending rename.", operation.FolderId, operation.NewName, operation.TargetParentId);
                _folderPending.Remove(operation.FolderId);
                return false;
            }

            // Without a target path the rename cannot be path-confirmed, so the
            // entry is cleared at once.
            if (string.IsNullOrEmpty(operation.TargetRelativePath))
            {
                _folderPending.Remove(operation.FolderId);
                return true;
            }

            // On a later call, OnlineReflectsRename matches the target path and removes the entry,
            // which keeps the rename guard in place until then.
            _logger.LogDebug("UpdateFolder: pushed; keeping the rename guard until the online map confirms the new name. FolderId=[{FolderId}]", operation.FolderId);
            return true;
        }

        /// <summary>
        /// True when the online folder map shows this folder at its pending rename
        /// target path (case-insensitive).
        /// </summary>
        private bool OnlineReflectsRename(PendingFolderOperation operation)
        {
            // An empty target path always gives false, so a rename pushed without a path is never
            // confirmed here and relies on the early removal in UpdateFolder.
            return !string.IsNullOrEmpty(operation.TargetRelativePath)
                   && _bmoMapProvider.CurrentBmoFolderPathsById.TryGetValue(operation.FolderId, out var onlinePath)
                   && string.Equals(onlinePath, operation.TargetRelativePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// After a successful delete the entry is not removed. It stays until a later call finds
        /// the folder missing from CurrentBmoFolderIds, which returns false and clears it.
        /// </summary>
        public async Task<bool> DeleteFolder(PendingFolderOperation operation)
        {
            if (!_bmoMapProvider.CurrentBmoFolderIds.Contains(operation.FolderId))
            {
                _logger.LogDebug("DeleteFolder: online no longer lists the folder; clearing confirmed pending delete. FolderId=[{FolderId}]", operation.FolderId);
                _folderPending.Remove(operation.FolderId);
                return false;
            }

            try
            {
                await _bmoApiClient.DeleteFolder(operation.FolderId).ConfigureAwait(false);
                _logger.LogDebug("DeleteFolder: deleted online. FolderId=[{FolderId}]", operation.FolderId);
            }
            catch (RubiconInterface.Http.HttpResponseException ex) when (ex.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.Gone)
            {
                _logger.LogInformation("DeleteFolder: folder already gone online ({Status}). FolderId=[{FolderId}]", ex.StatusCode, operation.FolderId);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Takes several passes. A pass either moves children or, once the map lists no children
        /// under the source, deletes the source and clears the entry. The return value tells
        /// whether any online change was made or confirmed.
        /// </summary>
        public async Task<bool> MergeFolder(PendingFolderOperation operation)
        {
            if (!operation.MergeTargetId.HasValue)
            {
                _logger.LogWarning("MergeFolder: pending merge is missing MergeTargetId; dropping. FolderId=[{FolderId}]", operation.FolderId);
                _folderPending.Remove(operation.FolderId);
                return false;
            }
            var targetId = operation.MergeTargetId.Value;

            // Move the online activities under the source folder into the target,
            // skipping any that local still tracks.
            var underSource = _bmoMapProvider.CurrentBmoActivitiesByPath.Values
                .Where(a => a.ParentFolderId == operation.FolderId && a.Name != null).ToArray();
            var movedSomething = false;
            foreach (var activity in underSource)
            {
                // Tracked activities are left under the source, so the source keeps a non-empty
                // list and its deletion waits until they leave. For example, with 3 children of
                // which 1 is tracked, 2 are moved, the call returns true and the entry stays.
                if (_store.Values.Any(i => i.ActivityId == activity.Id))
                    continue;
                await _bmoApiClient.MoveOrRenameActivity(activity.Id, new ActivityMutationData
                {
                    ActivityName = activity.GetNameWithExtension(),
                    FileName = activity.Name,
                    FolderId = targetId,
                }).ConfigureAwait(false);
                movedSomething = true;
            }

            // The entry is removed only on this branch, whether the delete succeeded or the folder
            // was already gone.
            if (underSource.Length == 0)
            {
                try
                {
                    await _bmoApiClient.DeleteFolder(operation.FolderId).ConfigureAwait(false);
                    _logger.LogDebug("MergeFolder: source emptied and deleted online. FolderId=[{FolderId}] TargetId=[{TargetId}]", operation.FolderId, targetId);
                    movedSomething = true;
                }
                catch (RubiconInterface.Http.HttpResponseException ex) when (ex.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.Gone)
                {
                    _logger.LogInformation("MergeFolder: source folder already gone online ({Status}). FolderId=[{FolderId}]", ex.StatusCode, operation.FolderId);
                    movedSomething = true;
                }

                _folderPending.Remove(operation.FolderId);
            }
            else
            {
                _logger.LogInformation("MergeFolder: {Count} child activit(ies) still under source; will retry. FolderId=[{FolderId}]", underSource.Length, operation.FolderId);
            }

            return movedSomething;
        }

        /// <summary>
        /// Returns the online id of the activity's parent folder, creating any missing folders from
        /// the top down. For example, "a/b/c.txt" checks "a" and then "a/b", uploading whichever is
        /// missing.
        /// </summary>
        public async Task<int> EnsureDestinationFolderExists(string activityRelativePath)
        {
            // GetDirectoryName gives null for a null or root path, which maps to "". A bare file
            // name also gives "", so the root folder must be keyed by "" in the map.
            var folderPath = Path.GetDirectoryName(activityRelativePath) ?? string.Empty;
            if (_bmoMapProvider.CurrentBmoFolderIdsByPath.TryGetValue(folderPath, out var id))
            {
                return id;
            }

            var folderParts = GetFolderList(activityRelativePath);
            _logger.LogTraceWithValuesToJsonObjects("EnsureDestinationFolderExists: SynchronizationItem=[{Item}]. folderParts=[{FolderParts}]", activityRelativePath, folderParts);

            var currentPath = string.Empty;
            foreach (var folderPart in folderParts)
            {
                var tempPath = Path.Combine(currentPath, folderPart);
                // The loop relies on RegisterCreatedFolder making the new path visible in
                // CurrentBmoFolderIdsByPath, because the next part's UploadFolder looks up its
                // parent by currentPath.
                if (!_bmoMapProvider.CurrentBmoFolderIdsByPath.ContainsKey(tempPath))
                {
                    await UploadFolder(folderPart, currentPath).ConfigureAwait(false);
                }
                currentPath = tempPath;
            }

            // Resolve by the full target folder path.
            if (!_bmoMapProvider.CurrentBmoFolderIdsByPath.TryGetValue(folderPath, out var activityParentFolder))
            {
                throw new ArgumentException("BMO FolderPath could not be created!");
            }

            return activityParentFolder;
        }

        private async Task UploadFolder(string folderPart, string currentPath)
        {
            // The parent lookup sits outside the try, so an unknown parent path throws a
            // KeyNotFoundException without the wrapping below.
            var data = new FolderUploadData
            {
                Name = folderPart,
                ParentId = _bmoMapProvider.CurrentBmoFolderIdsByPath[currentPath],
            };
            try
            {
                _logger.LogTraceWithValuesToJsonObjects("Upload Folder. folderPart=[{FolderPart}] currentPath=[{CurrentPath}] data=[{Data}]", folderPart, currentPath, data);

                var folderJson = await _bmoApiClient
                    .UploadFolder(data)
                    .ConfigureAwait(false);

                var folder = folderJson.FromJson<BmoFolder>(false);
                var path = Path.Combine(currentPath, folderPart);
                if (folder is null)
                {
                    throw new ArgumentException("BmoFolder is null!");
                }

                // The registered record takes Name and ParentFolderId from the request rather than
                // from the parsed response.
                _bmoMapProvider.RegisterCreatedFolder(folder with { Name = folderPart, ParentFolderId = data.ParentId }, path);
                // Marks the local folder with its online id, at the absolute path for the current
                // user.
                _localFiles.CreateFolderIdFile(folder.Id, _userProvider.AbsUserPath(path));
                _logger.LogTraceWithValueToJsonObject("Upload Folder. [{BmoFolder}]", folder);
            }
            catch (Exception e)
            {
                // Wraps every failure, including API errors and a null parse result, so callers
                // see the folder part and parent path.
                throw new InvalidOperationException($"Upload Folder failed: folderPart=[{folderPart}] currentPath=[{currentPath}]", e);
            }
        }

        /// <summary>Splits a relative path into its folder parts, dropping the file name.</summary>
        private static string[] GetFolderList(string filePath)
        {
            // Splits on both separator kinds and drops the last segment. For example, "a/b/c.txt"
            // gives ["a","b","c.txt"] and then ["a","b"], while "c.txt" or "" gives an empty
            // array.
            return filePath.Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar])[..^1];
        }
    }
}
