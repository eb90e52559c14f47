/*
 * Moves, renames and deletes activities and folders on disk, working from synchronization items,
 * folder ids and relative paths.
 */
using System;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>Disk helpers for §4 folder processes.</summary>
public interface ILocalFileOperations
{
	void MoveActivity(SynchronizationItem item);
	void RenameFolder(int folderId, string oldRelativePath, string newRelativePath);
	void DeleteActivity(SynchronizationItem item);
	void MoveActivityLocal(SynchronizationItem item, string newRelativePath);
	/// <summary>
	/// onMoved may be null; when it is given, it receives a SynchronizationItem.
	/// </summary>
	void MergeFoldersLocal(string sourceRelativePath, string targetRelativePath, Action<SynchronizationItem>? onMoved);
	bool MoveOrRenameFolderLocal(int folderId, string oldRelativePath, string newRelativePath, string newName, int targetParentId);
	void DeleteFolderLocal(int folderId, string relativePath);
}
