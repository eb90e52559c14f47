using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Resolves persisted folder ids into local folder renames and executes queued folder operations online.
/// </summary>
public interface IFileSyncFolderService
{
	/// <summary>
	/// For each folder with a PendingFolderOperation, find its current local relative path
	/// (cache key is folderId) and emit a FolderRename when the path has changed.
	/// </summary>
	IReadOnlyList<FolderRename> ResolveFolderChanges();

	/// <summary>
	/// Union applied renames with a fresh ResolveFolderChanges(), dropping pairs
	/// whose OldPathPrefix == NewPathPrefix (mirrors v0.1 appliedFolderRenames.Concat(...)).
	/// </summary>
	IReadOnlyList<FolderRename> CombineFolderRenameGuards(IReadOnlyList<FolderRename> appliedFolderRenames);

	/// <summary>
	/// Execute queued folder operations
	/// - DELETE_FOLDER auto after DOWNLOAD_CONFLICT (§2.4),
	/// - UPDATE_FOLDER new direction: remap pending ops' TargetPathPrefix through the user's own
	///   applied local renames, then rename mirror + children (§2.2(c), the round 9 fix), and
	/// - DELETE_FOLDER refused unless the folder is an exact mirror of local (§2.5).
	///
	/// Missing remote folder -> drop the pending operation and pass.
	/// Errors -> keep queued and pass.
	/// Returns the number of folder operations completed.
	/// </summary>
    Task<int> ResolvePendingFolderOperations();
}
