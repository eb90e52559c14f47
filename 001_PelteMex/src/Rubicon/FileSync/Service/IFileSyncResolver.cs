using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PelteMex.Rubicon.Activities.Service;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Resolves file sync. Pure classification (BmoOnlineSnapshot+SynchronizationItem -> SyncPlan) run by the
/// forward-diff cycle. No transport calls. The caller (IFileSyncMonitor) applies the plan.
/// The §4 file processes (folder create/rename/delete, move, rename, delete, merge) are authored by the
/// activity store and executed by IFileSyncMonitor's drain loop, serialized with dispatch through the monitor's
/// disk mutex, each confirmed with the forward-diff's own absolute-expected-revision compare (§5.1).
/// </summary>
public interface IFileSyncResolver
{
	/// <summary>
	/// Returns how many items fell into each plan. The token stops classification early.
	/// </summary>
	Task<Dictionary<SyncPlan, int>> ResolveSynchronizationItems(IActivityStateStore store, CancellationToken cancellationToken);
}
