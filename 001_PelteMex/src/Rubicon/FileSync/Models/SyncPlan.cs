/*
 * Classification results per item, tallied by the resolver: skips, transfers, moves, conflicts,
 * deletes, errors.
 */
namespace PelteMex.Rubicon.FileSync.Models;

public enum SyncPlan
{
	Skipped,
	InSync,
	CheckUploadStatus,
	UploadNew,
	UploadAfterDownload,
	Upload,
	Download,
	MoveLocal,
	Conflict,
	DownloadConflict,
	UploadConflict,
	DeletedConflict,
	DownloadAgain,
	UploadAgain,
	DeleteOnline,
	MoveOnline,
	Error
}
