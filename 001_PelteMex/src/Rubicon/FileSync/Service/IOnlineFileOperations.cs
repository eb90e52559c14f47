/*
 * Online operations for a sync item: uploads, upload status checks, delete, and move or rename;
 * only new uploads take the session user.
 */
using System.Threading.Tasks;
using PelteMex.Rubicon.Bmo.Session;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

public interface IOnlineFileOperations
{
	Task UploadNewActivity(SynchronizationItem item, BmoSessionUser currentUser);
	Task UploadUpdatedActivity(SynchronizationItem item);
	Task CheckUploadStatus(SynchronizationItem item);

	Task DeleteActivity(SynchronizationItem item);
	Task MoveOrRenameActivity(SynchronizationItem item);
}
