/*
 * Displays activity-store notices for a local path: downloads with an optional online
 * last-modified time, saves, and conflict-resolution stages through to rename or upload.
 */
using System;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>Abstracts displayed activity-store save notifications.</summary>
public interface IFileSyncNotificationService
{
	void NotifyDownloaded(string localPath, DateTime? onlineLastModified);

	void NotifySaved(string localPath);
	void NotifyConflictResolving(string localPath);
	void NotifyConflictResolutionFailed(string localPath);
	void NotifyConflictResolvedByRename(string localPath);
	void NotifyConflictResolvedByUpload(string localPath, string uploadFileId);
}
