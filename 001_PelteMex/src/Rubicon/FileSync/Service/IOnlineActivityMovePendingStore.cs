/*
 * Keeps pending online activity moves keyed by activity id, with target folder and name.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.FileSync.Service;

public interface IOnlineActivityMovePendingStore
{
	void Record(int activityId, int targetFolderId, string name);
	void Remove(int activityId);
	IReadOnlyDictionary<int, OnlineActivityMove> Snapshot();
}
