/*
 * Provides the file-system operations the sync needs under a user folder. It finds .bpf files and
 * hidden folder-id marker files recursively, builds path information for each, creates and deletes
 * markers, and moves files and folders. Deletion and directory creation for the user path go
 * through the injected IFileOperations, while every other operation calls System.IO directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.NetStandard.Storage;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.Utils;
using PelteMex.Rubicon.Utils.Extensions;

namespace PelteMex.Rubicon.FileSync.Service;

public class FileSyncLocalFilesProvider(IFileOperations fileOperations) : DisposableBase, IFileSyncLocalFilesProvider
{
    /// <summary>
    /// Markers are named ".&lt;id&gt;.bmofolder". GetFolderIdFiles and CreateFolderIdFile both rely
    /// on this shape.
    /// </summary>
    private const string BmoFolderIdExt = ".bmofolder";

    public void EnsureFolderExists(string currentUserPath)
    {
        fileOperations.EnsureDirectoryCreated(currentUserPath!);
    }

    public IEnumerable<LocalFileInfo> GetLocalActivities(string userPath)
    {
        var files = GetFilesRecursive(userPath, "*.bpf");

        // Select is deferred, so each file's last-write time is read only when the caller
        // enumerates the result.
        return files.Select(filePath => new LocalFileInfo
        {
            FileName = Path.GetFileName(filePath),
            FilePath = filePath,
            RelativePath = filePath.GetRelativePath(userPath),
            LastModified = GetLastModified(filePath)
        });
    }

    public DateTime GetLastModified(string filePath)
    {
        var info = new FileInfo(filePath);
        return info.LastWriteTime;
    }

    public IEnumerable<FolderIdFileInfo> GetFolderIdFiles(string currentUserPath)
    {
        // Scan the entire user tree for hidden folder id marker files (.<id>.bmofolder).
        var folderIdFiles = Directory.GetFiles(currentUserPath, $".*{BmoFolderIdExt}", SearchOption.AllDirectories);

        // The method is an iterator, so the directory scan runs only once the caller starts
        // enumerating.
        foreach (var folderIdFile in folderIdFiles)
        {
            var fileName = Path.GetFileName(folderIdFile);
            // Example: ".12.bmofolder" becomes ".12" without its extension, then "12" after the
            // trim, and parses to 12. Names that do not parse as an int are skipped.
            var folderId = Path.GetFileNameWithoutExtension(fileName).TrimStart('.');
            if (!int.TryParse(folderId, out var id))
                continue;

            // The marker's containing directory is the folder it identifies, so the relative path
            // is taken from that directory.
            var folderPath = Path.GetDirectoryName(folderIdFile)!;
            var relativeFolderPath = folderPath.GetRelativePath(currentUserPath);
            yield return new FolderIdFileInfo
            {
                FolderId = id,
                FilePath = folderIdFile,
                FolderPath = folderPath,
                RelativeFolderPath = relativeFolderPath
            };
        }
    }

    public void CreateFolderIdFile(int folderId, string absoluteFolderPath)
    {
        // The name uses the same shape the scan pattern matches, so GetFolderIdFiles will find the
        // marker.
        var fileName = $".{folderId}{BmoFolderIdExt}";
        var folderIdFile = Path.Combine(absoluteFolderPath, fileName);
        // The file body holds the id, but GetFolderIdFiles reads the id only from the file name.
        File.WriteAllText(folderIdFile, folderId.ToString());
        // OR-ing in Hidden preserves the attributes the file already has.
        File.SetAttributes(folderIdFile, File.GetAttributes(folderIdFile) | FileAttributes.Hidden);    // Hide the file
    }

    public bool DeleteFile(string absolutePath)
    {
       // Returns false only when no file exists at the path.
       if (File.Exists(absolutePath))
       {
            fileOperations.Delete(absolutePath);
            return true;
        }
        return false; // File does not exist, nothing to delete
    }

    public bool FolderExists(string absolutePath)
    {
        return Directory.Exists(absolutePath);
    }

    public void DeleteFolder(string absolutePath)
    {
        if (Directory.Exists(absolutePath))
            Directory.Delete(absolutePath, true); // Recursively delete folder and all its contents
    }

    public void RenameFolder(string oldAbsPath, string newAbsPath)
    {
        // Creating the parent first lets the move succeed when the target's parent folder is
        // missing.
        Directory.CreateDirectory(Path.GetDirectoryName(newAbsPath)!);
        Directory.Move(oldAbsPath, newAbsPath);
    }

    public void MoveFile(string sourcePath, string destPath)
    {
        // The parent is created as for folders; File.Move without an overwrite flag throws if
        // destPath already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(destPath)!);
        File.Move(sourcePath, destPath);
    }

    #region Private Methods

    // Returns all files matching the pattern in the folder and its subfolders.
    private static string[] GetFilesRecursive(string filePath, string fileFilter = "*.*")
    {
        // SearchOption.AllDirectories includes files in every nested subfolder.
        return Directory.GetFiles(filePath, fileFilter, SearchOption.AllDirectories);
    }

    #endregion
}
