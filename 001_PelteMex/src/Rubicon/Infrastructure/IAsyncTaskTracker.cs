using System;
using System.Threading;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Infrastructure;

/// <summary>
/// Tracks async tasks and allows cancellation of all pending tasks.
/// </summary>
public interface IAsyncTaskTracker
{
	/// <summary>Track a task without returning a value.</summary>
	Task TrackTask(Func<CancellationToken, Task> startTask);

	/// <summary>Track a task and returning a value.</summary>
	Task<T> TrackTask<T>(Func<CancellationToken, Task<T>> startTask);

	/// <summary>Cancel all pending tracked tasks.</summary>
	void CancelPendingTasks();
}
