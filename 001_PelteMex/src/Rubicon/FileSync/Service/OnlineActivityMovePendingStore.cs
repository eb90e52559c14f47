using System.Collections.Generic;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// In-memory pending intent registry for locally initiated online activity moves.
/// Keyed by activity id; the value is the latest (folder, name) target.
/// Dictionary guarded by a lock for safe access from several threads.
/// </summary>
public class OnlineActivityMovePendingStore : IOnlineActivityMovePendingStore
{
	/// <summary>
	/// Holds one entry per activity; a new Record for the same ID replaces the earlier target.
	/// </summary>
	private readonly Dictionary<int, OnlineActivityMove> _items = new();
	private readonly object _gate = new();

	/// <summary>Registers or replaces the pending online move for the activity id.</summary>
	public void Record(int activityId, int targetFolderId, string name)
	{
		lock (_gate)
		{
			_items[activityId] = new OnlineActivityMove(targetFolderId, name);
		}
	}

	/// <summary>Removes the pending record for the activity id, if any.</summary>
	public void Remove(int activityId)
	{
		lock (_gate)
		{
			_items.Remove(activityId);
		}
	}

	/// <summary>Returns a copy of all current pending move records.</summary>
	public IReadOnlyDictionary<int, OnlineActivityMove> Snapshot()
	{
		lock (_gate)
		{
			// Copies the entries under the lock, so callers can enumerate the result while other
			// threads change the store.
			return new Dictionary<int, OnlineActivityMove>(_items);
		}
	}
}
