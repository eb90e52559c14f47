using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Bmo.Api.Model;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>Interface that defines an object who can provide BMO folder map and BMO activity maps.</summary>
public interface IFileSyncBmoMapProvider : IDisposable
{
	#region Public events

	/// <summary>Raised after folder/activity maps are refreshed.</summary>
	event Action MapsChanged;

	#endregion

	#region Public Properties
	
	/// <summary>BMO folder ids currently visible in the BMO folder map. Online truth while live.</summary>
	IReadOnlySet<int> CurrentBmoFolderIds { get; }

	/// <summary>Folder metadata currently used to resolve BMO folder ids and relative activity paths.</summary>
	IReadOnlyList<BmoFolder> CurrentBmoFolders { get; }
	
	/// <summary>Folder id -> relative folder path.</summary>
	IReadOnlyDictionary<int, string> CurrentBmoFolderPathsById { get; }
	
	/// <summary>Relative folder path -> folder id, like a local filepath to folder id map</summary>
	IReadOnlyDictionary<string, int> CurrentBmoFolderIdsByPath { get; }

	/// <summary>Relative activity path -> activity metadata currently visible in the BMO maps.</summary>
	IReadOnlyDictionary<string, BmoActivity> CurrentBmoActivitiesByPath { get; }

	/// <summary>BMO activity id -> activity metadata. Holds the active RBB in MirroredId.</summary>
	IReadOnlyDictionary<int, BmoActivity> CurrentBmoActivitiesById { get; }

	/// <summary>True once this client created folders since the last map fetch: the next folder fetch must revalidate.</summary>
	bool FoldersCreatedSinceFetch { get; }

	#endregion

	#region Public Methods

	/// <summary>
	/// Record a folder created by CREATE_FOLDER: map it by relative path and known id.
	/// Named contract is "path folder ids map updated". Activity intents guard against a null id.
	/// </summary>
	void RegisterCreatedFolder(BmoFolder folder, string relativePath);
	
	/// <summary>
	/// Refresh online folder/activity maps and return fail-closed enumeration booleans:
	/// true only if the folders endpoint succeeded, true only if the activities endpoint succeeded.
	/// </summary>
	/// <remarks>
	/// Wraps the existing RefreshOnlineMaps(updateFolders, updateActivities).
	/// RefreshOnlineMaps stays the implementation; the service calls it,
	/// observes both the legacy void path and the RefreshOnlineMapsOrThrow path, and folds
	/// failures through RecordFetchFailure so the circuit breaker and stale flags stay intact.
	/// </remarks>
	Task<OnlineSnapshot> GetOnlineSnapshot();

	/// <summary>Stop timers/in-flight requests, clear all maps, create-confirmation records, and classifier state.</summary>
	void Cleanup();

	/// <summary>
	/// Fetch the /api/folders list, check the result, remap any
	/// affected SynchronizationItems in activityStore, and fire MapsChanged
	/// </summary>
	Task<bool> UpdateBmoFoldersMap();

	/// <summary>
	/// Fetch the /api/activities list, check the result, remap any
	/// affected SynchronizationItems, and fire MapsChanged
	/// </summary>
	Task<bool> UpdateBmoActivitiesMap();

	/// <summary>Fetches activity content for read-activity intents. Does not merge activity store changes.</summary>
	Task<BmoActivityBpf?> GetBmoActivityData(int bmoActivityId);
	#endregion
}
