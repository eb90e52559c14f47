using System;
using System.Collections.Generic;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>Abstracts local activity filesystem discovery and file metadata access.</summary>
public interface IFileSyncLocalFilesProvider
{
	/// <summary>
	/// Accepts null, so call it even before a user path exists.
	/// </summary>
	void EnsureFolderExists(string? currentUserPath);
	/// <summary>
	/// Lists the activity files under the given user root.
	/// </summary>
	IEnumerable<LocalFileInfo> GetLocalActivities(string userPath);
	DateTime GetLastModified(string absolutePath);
	
	/// <summary>Enumerate direct child .mouserubiti folder id files for a parent folder path.</summary>
	IEnumerable<FolderIdFileInfo> GetFolderIdFiles(string currentUserPath);
	
	/// <summary>Create a folder id file with the provided BMO folder id in the given folder path.</summary>
	void CreateFolderIdFile(int folderId, string absoluteFolderPath);
	
	/// <summary>
	/// The result reports whether the file was deleted.
	/// </summary>
	bool DeleteFile(string absolutePath);
	
	/// <summary>Check if folder exists.</summary>
	bool FolderExists(string absolutePath);
	
	/// <summary>Delete a folder and all of its files and subfolders</summary>
	void DeleteFolder(string absolutePath);
	
	/// <summary>Move a folder and all of its files and subfolders to the new given path.</summary>
	void RenameFolder(string oldAbsPath, string newAbsPath);
	
	/// <summary>
	/// Moves a single file. Folders go through RenameFolder.
	/// </summary>
	void MoveFile(string sourcePath, string destPath);
}
