/*
 * Reconciles the current local files, with optional already-applied folder renames that default to
 * null.
 */
using System.Collections.Generic;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

public interface ILocalFileReconciler
{
	void Reconcile(IEnumerable<LocalFileInfo> currentLocalFiles, IReadOnlyList<FolderRename>? appliedFolderRenames = null);
}
