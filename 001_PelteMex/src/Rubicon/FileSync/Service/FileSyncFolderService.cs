/*
 * Reconciles local folders with the online folder map and pushes locally recorded folder
 * operations online. ResolveFolderChanges scans the hidden folder-id marker files, deletes the
 * stale and duplicated ones, then renames each remaining local folder to its online path. Only the
 * kept markers are passed on, so a deleted duplicate never triggers a rename. All steps read the
 * same shared state: the pending store's items and the online id and path maps. A folder with an
 * unpushed pending operation is left untouched locally. CombineFolderRenameGuards adds the renames
 * still implied by pending Rename operations to the renames actually applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using PelteMex.Rubicon.FileSync.Models;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// The online folder map comes from bmoMapProvider and the unpushed local folder operations from
/// folderPending; both are only read here.
/// </summary>
public class FileSyncFolderService(
    IFileSyncUserProvider userProvider,
    IFileSyncBmoMapProvider bmoMapProvider,
    IFileSyncLocalFilesProvider localFilesProvider,
    ILocalFileOperations localFileOps,
    IFolderPendingStore folderPending,
    IOnlineFolderOperations onlineFolderOps,
    ILogger<FileSyncFolderService> logger) : IFileSyncFolderService
{
    // Order of resolution:
    // 1. remove stale or duplicated local .bmofolder markers
    // 2. rename local folders to match their online paths
    public IReadOnlyList<FolderRename> ResolveFolderChanges()
    {
        // ToArray materializes the lazily produced markers, because the array is enumerated again
        // for every marker in the duplicate and multiple-marker checks.
        var folderIdFiles = localFilesProvider.GetFolderIdFiles(userProvider.CurrentUserPath).ToArray();
        var cleanedFolderIdFiles = CleanupStaleFolderIdFiles(folderIdFiles);
        return RenameFolders(cleanedFolderIdFiles);
    }

    // Pushes the persisted pending folder operations online; returns how many succeeded.
    public async Task<int> ResolvePendingFolderOperations()
    {
        // With nothing pending, this returns 0 before the online map is consulted.
        if (folderPending.Items.Count == 0)
            return 0;

        // An empty online map pushes nothing and leaves every operation pending.
        if (bmoMapProvider.CurrentBmoFolderIds.Count == 0)
        {
            logger.LogWarning(
                "ResolvePendingFolderOperations: online folder map is empty; skipping {Count} pending op(s).",
                folderPending.Items.Count);
            return 0;
        }

        var pushed = 0;
        // Snapshot the pending operations before pushing them. Failures stay pending.
        foreach (var op in folderPending.Items.Values.ToArray())
        {
            try
            {
                bool ok;
                switch (op.Kind)
                {
                    case PendingFolderOperationKind.Rename:
                        // ConfigureAwait(false) resumes without the captured context, because
                        // nothing after the await depends on it.
                        ok = await onlineFolderOps.UpdateFolder(op).ConfigureAwait(false);
                        break;
                    case PendingFolderOperationKind.Delete:
                        ok = await onlineFolderOps.DeleteFolder(op).ConfigureAwait(false);
                        break;
                    case PendingFolderOperationKind.Merge:
                        ok = await onlineFolderOps.MergeFolder(op).ConfigureAwait(false);
                        break;
                    default:
                        logger.LogWarning(
                            "ResolvePendingFolderOperations: unhandled pending op kind [{Kind}] for FolderId=[{FolderId}].",
                            op.Kind, op.FolderId);
                        // An unknown kind is logged and skipped without being counted; this loop
                        // does not remove it from the store.
                        continue;
                }

                // A false result is not counted, the same as a thrown exception.
                if (ok)
                    pushed++;
            }
            catch (Exception ex)
            {
                // A failure is logged and the loop moves on, so one bad operation does not block
                // the ones after it.
                logger.LogWarning(ex,
                    "ResolvePendingFolderOperations: failed to push {Kind} for FolderId=[{FolderId}]; leaving pending and continuing.",
                    op.Kind, op.FolderId);
            }
        }

        return pushed;
    }

    // Deletes folder marker files that are stale (folder id no longer online) or duplicated
    // (the same folder id also has a marker at its online path); returns the markers kept.
    private FolderIdFileInfo[] CleanupStaleFolderIdFiles(FolderIdFileInfo[] folderIdFiles)
    {
        var cleaned = new List<FolderIdFileInfo>(folderIdFiles.Length);
        foreach (var folderIdFile in folderIdFiles)
        {
            // reason is only set when the marker is to be deleted, and it feeds the log messages
            // below.
            if (ShouldKeepMarkerFile(folderIdFile, folderIdFiles, out var reason))
            {
                cleaned.Add(folderIdFile);
                continue;
            }

            try
            {
                // A false return means the file was already gone; the exception sends that case to
                // the error log. Either way the marker is left out of the returned array.
                if (!localFilesProvider.DeleteFile(folderIdFile.FilePath))
                    throw new InvalidOperationException("File not found");

                logger.LogDebug(
                    "CleanupStaleFolderIdFiles: Deleted {Reason} folder marker. FolderId=[{FolderId}] Path=[{Path}]",
                    reason,
                    folderIdFile.FolderId,
                    folderIdFile.FilePath);
            }
            catch (Exception ex)
            {
                logger.LogError(ex,
                    "CleanupStaleFolderIdFiles: Failed to delete {Reason} folder marker. FolderId=[{FolderId}] Path=[{Path}]",
                    reason,
                    folderIdFile.FolderId,
                    folderIdFile.FilePath);
            }
        }

        return cleaned.ToArray();
    }

    private bool ShouldKeepMarkerFile(
        FolderIdFileInfo folderIdFile,
        FolderIdFileInfo[] folderIdFiles,
        out string reason)
    {
        // Kept markers carry an empty reason.
        reason = string.Empty;

        // A marker whose folder still has an unpushed pending operation is kept.
        if (folderPending.Items.ContainsKey(folderIdFile.FolderId))
            return true;

        // An id missing from the online id set marks the marker as stale.
        if (!bmoMapProvider.CurrentBmoFolderIds.Contains(folderIdFile.FolderId))
        {
            reason = "stale";
            return false;
        }

        // An id known online but with no path entry is kept, since there is no path to compare
        // against.
        if (!bmoMapProvider.CurrentBmoFolderPathsById.TryGetValue(folderIdFile.FolderId, out var onlineRelativePath))
            return true;

        // Example: id 12 has markers at "A/Old" and "A/New", the online path is "A/New", and that
        // folder exists. The "A/Old" marker is dropped as duplicated. The "A/New" one matches its
        // online path case-insensitively and is kept.
        if (!string.Equals(folderIdFile.RelativeFolderPath, onlineRelativePath, StringComparison.OrdinalIgnoreCase)
                && localFilesProvider.FolderExists(userProvider.AbsUserPath(onlineRelativePath))
                && folderIdFiles.Any(x => x.FolderId == folderIdFile.FolderId
                                          && string.Equals(x.RelativeFolderPath, onlineRelativePath, StringComparison.OrdinalIgnoreCase)))
        {
            reason = "duplicated";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns only the renames that actually succeeded, as old and new relative paths.
    /// </summary>
    private List<FolderRename> RenameFolders(FolderIdFileInfo[] folderIdFiles)
    {
        var appliedFolderRenames = new List<FolderRename>();
        foreach (var folderIdFile in folderIdFiles)
        {
            var folderId = folderIdFile.FolderId;
            var localRelativePath = folderIdFile.RelativeFolderPath;
            // Skip the root folder, folders with an unpushed pending operation, and folders
            // below a pending rename target.
            if (localRelativePath == ".") continue;
            // A pending operation for this folder takes precedence over the online path.
            if (folderPending.Items.ContainsKey(folderId)) continue;
            // A folder below a pending rename target is skipped, because its online path may not
            // yet reflect that rename.
            if (HasAncestorWithPendingRename(localRelativePath)) continue;

            // Ids with no online path are logged and skipped.
            if (!bmoMapProvider.CurrentBmoFolderPathsById.TryGetValue(folderId, out var onlineRelativePath))
            {
                logger.LogWarning(
                    "RenameFolders: ignoring folder id marker for unresolved online folder. FolderId=[{FolderId}] Path=[{RelativePath}]",
                    folderId, localRelativePath);
                continue;
            }

            // The comparison ignores case, so a rename that only changes letter case is never
            // applied.
            if (string.Equals(localRelativePath, onlineRelativePath, StringComparison.OrdinalIgnoreCase))
                continue;

            // Skip folders that hold more than one marker file.
            if (folderIdFiles.Count(x => string.Equals(x.RelativeFolderPath, localRelativePath, StringComparison.OrdinalIgnoreCase)) > 1)
            {
                logger.LogWarning("RenameFolders: folder has multiple marker files. Not handled yet. Path=[{Path}]", localRelativePath);
                continue;
            }

            // AbsUserPath turns both relative paths into absolute ones for the existence checks.
            var oldAbsPath = userProvider.AbsUserPath(localRelativePath);
            var newAbsPath = userProvider.AbsUserPath(onlineRelativePath);
            // A marker whose folder no longer exists locally is logged and skipped.
            if (!localFilesProvider.FolderExists(oldAbsPath))
            {
                logger.LogWarning("RenameFolders: Local folder does not exist. FolderId=[{FolderId}] Path=[{Path}]", folderId, oldAbsPath);
                continue;
            }

            // If the new path already exists, skip renaming to avoid merging folders.
            if (localFilesProvider.FolderExists(newAbsPath))
            {
                // The only difference is the log level. If another id's marker already occupies
                // the target, this is logged as information; otherwise it is a warning. Both cases
                // skip the rename.
                if (folderIdFiles.Any(x => x.FolderId != folderIdFile.FolderId
                                           && string.Equals(x.RelativeFolderPath, onlineRelativePath, StringComparison.OrdinalIgnoreCase)))
                {
                    logger.LogInformation(
                        "RenameFolder: new folder already exists with another marker id. Skipped. FolderId=[{FolderId}] OldPath=[{OldPath}] NewPath=[{NewPath}]",
                        folderId, localRelativePath, onlineRelativePath);
                }
                else
                {
                    logger.LogWarning(
                        "RenameFolder: new folder already exists. Skipped. FolderId=[{FolderId}] OldPath=[{OldPath}] NewPath=[{NewPath}]",
                        folderId, localRelativePath, onlineRelativePath);
                }

                continue;
            }

            try
            {
                // The rename is recorded only if this call returns without throwing. A failure is
                // logged, and the remaining markers are still processed.
                localFileOps.RenameFolder(folderId, localRelativePath, onlineRelativePath);
                appliedFolderRenames.Add(new FolderRename(localRelativePath, onlineRelativePath));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "RenameFolders: Failed to rename folder [{FolderId}]. OldPath=[{OldPath}] NewPath=[{NewPath}]",
                    folderId, localRelativePath, onlineRelativePath);
            }
        }

        return appliedFolderRenames;
    }

    // True when any unpushed pending Rename op has a target path that `localRelativePath` is under.
    private bool HasAncestorWithPendingRename(string localRelativePath)
    {
        // Only Rename operations with a non-empty target take part; the path test is delegated to
        // IsUnder.
        foreach (var pending in folderPending.Items.Values)
        {
            if (pending.Kind != PendingFolderOperationKind.Rename)
                continue;
            if (string.IsNullOrEmpty(pending.TargetRelativePath))
                continue;
            if (RelativePathExtensions.IsUnder(localRelativePath, pending.TargetRelativePath))
                return true;
        }

        return false;
    }

    // Adds a rename from the online path to the target path for every pending Rename op
    // whose online path still differs from its target.
    public IReadOnlyList<FolderRename> CombineFolderRenameGuards(IReadOnlyList<FolderRename> appliedFolderRenames)
    {
        // The list is created only when the first guard is found, so nothing is allocated in the
        // common case.
        List<FolderRename>? renameGuardFolders = null;
        foreach (var pending in folderPending.Items.Values)
        {
            if (pending.Kind != PendingFolderOperationKind.Rename)
                continue;
            if (string.IsNullOrEmpty(pending.TargetRelativePath))
                continue;
            // Pending renames whose folder has no usable online path produce no guard.
            if (!bmoMapProvider.CurrentBmoFolderPathsById.TryGetValue(pending.FolderId, out var bmoPath))
                continue;
            if (string.IsNullOrEmpty(bmoPath))
                continue;
            // A folder whose online path already equals its target needs no guard.
            if (string.Equals(bmoPath, pending.TargetRelativePath, StringComparison.OrdinalIgnoreCase))
                continue;

            renameGuardFolders ??= [];
            renameGuardFolders.Add(new FolderRename(bmoPath, pending.TargetRelativePath));
        }

        // With no guards, the caller's own list is returned unchanged.
        if (renameGuardFolders is null)
            return appliedFolderRenames;

        // Applied renames come first, followed by the guards. Example: applied ("A","B") plus a
        // pending rename of a folder online at "C" with target "D" gives ("A","B"), ("C","D").
        // AsSpan lets the spread read the list's backing storage directly.
        return appliedFolderRenames.Count == 0
            ? renameGuardFolders
            : [.. appliedFolderRenames, .. CollectionsMarshal.AsSpan(renameGuardFolders)];
    }
}
