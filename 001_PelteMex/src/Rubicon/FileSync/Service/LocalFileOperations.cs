using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelteMex.Rubicon.Activities.Service;
using PelteMex.Rubicon.FileSync.Models;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.FileSync.Service
{
    /// <summary>
    /// Applies online-side changes to the local disk and keeps the state store keyed by each item's
    /// relative path, so every disk move here must be followed by a matching re-key.
    /// </summary>
    public class LocalFileOperations : ILocalFileOperations
    {
        private readonly IFileSyncUserProvider _userProvider;
        private readonly IFileSyncLocalFilesProvider _localFiles;
        private readonly IActivityStateStore _store;
        private readonly PelteMex.Rubicon.Activities.Service.IActivityStoreUpdater _storeUpdater;
        private readonly IFolderPendingStore _folderPending;
        private readonly ILogger<LocalFileOperations> _logger;

        public LocalFileOperations(IFileSyncUserProvider userProvider, IFileSyncLocalFilesProvider localFiles,
            IActivityStateStore store, PelteMex.Rubicon.Activities.Service.IActivityStoreUpdater storeUpdater,
            IFolderPendingStore folderPending, ILogger<LocalFileOperations> logger)
        {
            _userProvider = userProvider;
            _localFiles = localFiles;
            _store = store;
            _storeUpdater = storeUpdater;
            _folderPending = folderPending;
            _logger = logger;
        }

        // Move an activity locally, because it was moved online, deleted online, or a file conflict has been resolved locally.
        public void MoveActivity(SynchronizationItem item)
        {
            System.ArgumentNullException.ThrowIfNull(item.LocalFilePath);
            System.ArgumentNullException.ThrowIfNull(item.RelativePath);

            // item.LocalFilePath can become outdated as a consequence of rename/move operations,
            // always use a calculated local path.
            var toPath = _userProvider.AbsUserPath(item.RelativePath!);
            // The comparison ignores case, so a change of case alone is treated as no move, yet
            // the item is still marked as moved below.
            if (string.Equals(item.LocalFilePath, toPath, System.StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogWarning("MoveActivity: Source and destination are the same. Not moved. " +
                                   "Id=[{Id}] Path=[{Path}]", item.ActivityId, toPath);
            }
            else
            {
                _localFiles.MoveFile(item.LocalFilePath, toPath);
                _logger.LogDebug("MoveActivity: Moved file. From=[{OldPath}] To=[{NewPath}]", item.LocalFilePath, toPath);
            }
            // Runs whether or not the file was moved, so the item's move state is settled even
            // when source and destination coincide.
            _storeUpdater.MarkMovedLocally(item, toPath);
        }

        // Delete the local file of an activity that was deleted in BMO.
        public void DeleteActivity(SynchronizationItem item)
        {
            System.ArgumentNullException.ThrowIfNull(item.RelativePath);

            // Fall back to the calculated local path when no local file path is known.
            var path = item.LocalFilePath ?? _userProvider.AbsUserPath(item.RelativePath);
            // A false result means the file was already gone; that is logged as a warning and not
            // raised as an error.
            if (_localFiles.DeleteFile(path))
            {
                _logger.LogDebug("DeleteActivity: Deleted local file. Path=[{Path}]", path);
            }
            else
            {
                _logger.LogWarning("DeleteActivity: local file already removed. (Ignored. JS flow/sync race?). " +
                                   "Path=[{Path}]", path);
            }
        }

        // Move a file locally to a new relative path and re-key it in the state store.
        public void MoveActivityLocal(SynchronizationItem item, string newRelativePath)
        {
            System.ArgumentNullException.ThrowIfNull(item.RelativePath);

            var currentRelativePath = item.RelativePath;
            // Falls back to the calculated path when LocalFilePath is null, as DeleteActivity
            // does.
            var currentLocalFilePath = item.LocalFilePath ?? _userProvider.AbsUserPath(currentRelativePath);
            var newLocalFilePath = _userProvider.AbsUserPath(newRelativePath);

            // Checked before the disk move, so a taken key stops the operation before any file
            // changes place.
            _store.EnsureKeyIsFree(newRelativePath, item);

            _localFiles.MoveFile(currentLocalFilePath, newLocalFilePath);
            _logger.LogDebug("MoveActivityLocal: Moved file. From=[{OldPath}] To=[{NewPath}]", currentLocalFilePath, newLocalFilePath);

            item.RelativePath = newRelativePath;
            item.LocalFilePath = newLocalFilePath;
            // Rekey runs after RelativePath and LocalFilePath are updated, so the item stored
            // under the new key already carries its new paths.
            _store.Rekey(currentRelativePath, newRelativePath, item);
        }
        
        
        // Move or rename a folder locally, if the folder exists locally, and persist a pending rename operation.
        // Return false if the destination already exists.
		public bool MoveOrRenameFolderLocal(int folderId, string oldRelativePath, string newRelativePath, string newName, int targetParentId)
		{
			// The destination is checked first, so an existing target folder returns false with
			// nothing moved and nothing recorded.
			var newAbsoluteFolderPath = _userProvider.AbsUserPath(newRelativePath);
			if (_localFiles.FolderExists(newAbsoluteFolderPath))
			{
				_logger.LogWarning("MoveOrRenameFolderLocal: destination already exists; conflict. FolderId=[{FolderId}] New=[{New}]", folderId, newRelativePath);
				return false;
			}
			var oldAbsoluteFolderPath = _userProvider.AbsUserPath(oldRelativePath);
			// A missing source folder is not an error: the store is left unchanged and only the
			// pending operation is recorded.
			if (_localFiles.FolderExists(oldAbsoluteFolderPath))
			{
				RenameFolder(folderId, oldRelativePath, newRelativePath);
			}
			else
			{
				_logger.LogWarning("MoveOrRenameFolderLocal: local folder does not exist; queueing online rename only. FolderId=[{FolderId}] Old=[{Old}]", folderId, oldRelativePath);
			}
			// Always persist the pending rename operation.
			_folderPending.Set(new PendingFolderOperation
			{
				FolderId = folderId,
				Kind = PendingFolderOperationKind.Rename,
				NewName = newName,
				TargetParentId = targetParentId,
				TargetRelativePath = newRelativePath,
			});
			return true;
		}

        // Move all tracked files of the source folder locally into the target folder.
        //
        // Filter matches by the store key (the relative path), not LocalFilePath.
        public void MergeFoldersLocal(string sourceRelativePath, string targetRelativePath, Action<SynchronizationItem> onMoved)
        {
            // Snapshot the keys to avoid iterating while we rekey them.
            var moves = _store.Items
                .Where(kvp => RelativePathExtensions.IsUnder(kvp.Key, sourceRelativePath))
                .Select(kvp => (Item: kvp.Value, NewKey: Path.Combine(targetRelativePath, Path.GetFileName(kvp.Key))))
                .ToList();

            // All destination keys are checked before any file moves, so a conflict on a later
            // item cannot leave the merge half done.
            var seenKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var (item, newKey) in moves)
            {
                _store.EnsureKeyIsFree(newKey, item);
                if (!seenKeys.Add(newKey))
                {
                    throw new LocalPathConflictException($"MergeFoldersLocal: more than one tracked file would move to [{newKey}].");
                }
            }

            foreach (var (item, newKey) in moves)
            {
                // Each file keeps only its file name, so a nested source file lands directly in
                // the target folder; for example "A/sub/x.txt" merged into "B" becomes "B/x.txt".
                MoveActivityLocal(item, newKey);
                // item.RelativePath is already the new key after MoveActivityLocal's rekey.
                onMoved?.Invoke(item);
            }

            _logger.LogDebug("MergeFoldersLocal: moved {Count} tracked activity(ies). Source=[{Source}] Target=[{Target}]",
                moves.Count, sourceRelativePath, targetRelativePath);
        }

		// Delete a local folder by its path, remove the SynchronizationItems of the folder's subtree
		// from the store and record the deletion as a pending folder operation.
		public void DeleteFolderLocal(int folderId, string relativePath)
		{
			var absolutePath = _userProvider.AbsUserPath(relativePath);
			// The folder is deleted on disk before the store is cleaned, and the pending delete is
			// recorded even when no store keys match.
			_localFiles.DeleteFolder(absolutePath);
			_logger.LogDebug("DeleteFolderLocal: deleted local folder. FolderId=[{FolderId}] Path=[{Path}]", folderId, relativePath);

			// Remove all items under the deleted folder from the store.
			var keysInDeletedFolderPath = _store.Items.Keys.Where(k => RelativePathExtensions.IsUnder(k, relativePath)).ToList();
			foreach (var oneKey in keysInDeletedFolderPath)
			{
				_store.Remove(oneKey);
			}

			_folderPending.Set(new PendingFolderOperation
			{
				FolderId = folderId,
				Kind = PendingFolderOperationKind.Delete,
			});
		}

		// Applies a folder rename locally: the folder is renamed on disk and every
		// sync item under it is re-keyed with the matching path prefix.
		//
		// A destination key that is already in use in the store is treated as a conflict.
        public void RenameFolder(int folderId, string oldRelativePath, string newRelativePath)
        {
			string oldRootAbsoluteFolderPath = _userProvider.AbsUserPath(oldRelativePath);
			string newRootAbsoluteFolderPath = _userProvider.AbsUserPath(newRelativePath);
			var validationItems = ChildKeysUnderRenamedFolder(oldRelativePath, newRelativePath);

			// Check that none of the destination relative paths is already in use in the store
			// before anything is renamed.
			foreach (var (oldKey, newKey) in validationItems)
			{
				// Each destination key is checked against the item it will hold before the folder
				// is touched, so a conflict leaves both the disk and the store unchanged.
				_store.EnsureKeyIsFree(newKey, _store.Items[oldKey]);
			}

            // The on-disk rename comes before the re-key, because the re-key derives LocalFilePath
            // from the new folder path.
            _localFiles.RenameFolder(oldRootAbsoluteFolderPath, newRootAbsoluteFolderPath);
            _logger.LogDebug("RenameFolder: Renamed folder [{FolderId}]. OldPath=[{OldPath}] NewPath=[{NewPath}]", folderId, oldRelativePath, newRelativePath);

            // Re-key the items under the folder in the state store.
            ReKeyItemsUnderFolder(oldRelativePath, newRelativePath, _userProvider.CurrentUserPath);
        }

        // Re-key the tracked items under a renamed/moved folder to the matching new path. The keys
        // are snapshot first so the store is not mutated while enumerating it. The caller is
        // responsible for moving the files on disk.
        private void ReKeyItemsUnderFolder(string oldRelativePath, string newRelativePath, string currentUserPath)
        {
            var toReKey = ChildKeysUnderRenamedFolder(oldRelativePath, newRelativePath);

            foreach (var (oldKey, newKey) in toReKey)
            {
                var item = _store.Items[oldKey];
                item.RelativePath = newKey;
                // Builds the path from the user root and the new key instead of keeping the old
                // LocalFilePath, which would still point into the old folder.
                item.LocalFilePath = Path.Combine(currentUserPath, newKey);
                _store.Rekey(oldKey, newKey, item);
            }
        }

        // Pairs each store key under the old folder path with its key under the new folder path.
        private List<(string OldKey, string NewKey)> ChildKeysUnderRenamedFolder(string oldRelativePath, string newRelativePath)
        {
            return _store.Items.Keys
                .Where(k => RelativePathExtensions.IsUnder(k, oldRelativePath))
                .Select(k => (OldKey: k, NewKey: RelativePathExtensions.Rebase(k, oldRelativePath, newRelativePath)))
                .ToList();
        }
    }
}
