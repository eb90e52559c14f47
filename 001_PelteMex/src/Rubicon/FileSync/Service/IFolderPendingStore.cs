using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Single production store for <see cref="PendingFolderOperation"/> keyed by BMO folder id.
/// The persistence/storage-binding layer is tested separately; here we only need a backing store sufficient for the
/// drain loop (round 19: poisoned renames/deletes stay pending and are reevaluated next cycle).
/// </summary>
public interface IFolderPendingStore
{
	/// <summary>Raised after the pending operation set changes.</summary>
	event Action? PendingChanged;

	/// <summary>All currently pending folder operations keyed by BMO folder id.</summary>
	IReadOnlyDictionary<int, PendingFolderOperation> Items { get; }

	/// <summary>Snapshot of all pending folder operations keyed by BMO folder id.</summary>
	IReadOnlyDictionary<int, PendingFolderOperation> Snapshot();

	/// <summary>Try to read a pending operation for a folder id.</summary>
	bool TryGet(int folderId, out PendingFolderOperation operation);

	/// <summary>Insert or overwrite a pending folder operation for a folder id.</summary>
	void Set(PendingFolderOperation operation);

	/// <summary>Remove a pending folder operation for a folder id.</summary>
	void Remove(int folderId);
	
	/// <summary>Load pending folder operations from the state store.</summary>
	Task LoadAsync();

	/// <summary>Save current pending folder operations to the state store as a JSON object keyed by folder id.
	/// The file key is "pendingFolderOperations" and the file content is the dictionary of folderId->operation converted to JSON.
	/// </summary>
	Task SaveAsync();

	/// <summary>Drop pending folder operations and delete the state file.</summary>
	void Clear();
}
