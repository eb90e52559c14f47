using System.Threading.Tasks;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

public interface IOnlineFolderOperations
{
	/// <summary>
	/// Ensure the activity's relative folder exists by walking each ancestor path in order.
	/// reuse the BMO folder-id map when available, otherwise materialize missing folders via MATERIALIZED_FOLDER,
	/// and create local folder-id files for existing or profile-root BMO ancestors whose files are missing.
	/// </summary>
	Task<int> EnsureDestinationFolderExists(string activityRelativePath);

	/// <summary>
	/// The result reports whether the operation completed. A false result keeps it queued.
	/// </summary>
	Task<bool> UpdateFolder(PendingFolderOperation operation);
	Task<bool> DeleteFolder(PendingFolderOperation operation);
	Task<bool> MergeFolder(PendingFolderOperation operation);
}
