using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Bmo.Session;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>Interface that defines an object who owns and provides the user for FileSync.</summary>
// ReSharper disable once InconsistentNaming
public interface IFileSyncUserProvider : IDisposable
{
	#region Public Properties

	/// <summary>Currently active Boardmaker Online user, or null until sync initialization.</summary>
	BmoSessionUser? CurrentUser { get; }
	
	/// <summary>Root personal activity folder path for the current user.</summary>
	string CurrentUserPath { get; }

	#endregion

	#region Public Methods

	/// <summary>
	/// Sets CurrentUser. Path helpers depend on it, so call this first.
	/// </summary>
	void Initialize(BmoSessionUser user);
	
	/// <summary>Reset resolver state for a sync restart. Keeps CurrentUser and folder id caches when unchanged.</summary>
	void Cleanup();
	
	/// <summary>Resolve a relative activity path to an absolute path under the current user folder.</summary>
	string AbsUserPath(string relativePath);

	/// <summary>Resolve an absolute path to a relative path under the current user folder.</summary>
	string RelativePath(string absolutePath);
	
	/// <summary>
	/// Loads the item map stored under the given key.
	/// </summary>
	Task<Dictionary<string, SynchronizationItem>> LoadStorageValue(string key);
	Task SaveStorageValue(string key, Dictionary<string, SynchronizationItem> value);

	/// <summary>
	/// Pending folder operations are keyed by BMO folder id.
	/// </summary>
	Task<Dictionary<int, PendingFolderOperation>> LoadFolderOperations(string key);
	Task SaveFolderOperations(string key, Dictionary<int, PendingFolderOperation> value);
	#endregion
}
