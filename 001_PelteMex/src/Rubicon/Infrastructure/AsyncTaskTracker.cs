using System.Collections.Concurrent;

namespace PelteMex.Rubicon.Infrastructure;

/// <summary>Tracks started tasks so that pending ones can be cancelled.</summary>
public class AsyncTaskTracker : IDisposable, IAsyncTaskTracker
{
    private ConcurrentDictionary<int, TaskState> _tasks = new();

    /// <summary>Starts and tracks a task.</summary>
    /// <param name="startTask">Factory given a cancellation token the task should observe.</param>
    public Task TrackTask(Func<CancellationToken, Task> startTask)
    {
        var cts = new CancellationTokenSource();
        // The factory runs synchronously before tracking, so a cancellation requested during the
        // factory call is not seen.
        var task = startTask(cts.Token);
        TrackTask(task, cts);
        return task;
    }

    /// <summary>Starts and tracks a task.</summary>
    /// <param name="startTask">Factory given a cancellation token the task should observe.</param>
    public Task<T> TrackTask<T>(Func<CancellationToken, Task<T>> startTask)
    {
        var cts = new CancellationTokenSource();
        var task = startTask(cts.Token);
        TrackTask(task, cts);
        return task;
    }

    private void TrackTask(Task task, CancellationTokenSource cts)
    {
        // Keyed by Task.Id; when the key is already present the new source is not tracked and is
        // never cancelled or disposed.
        if (_tasks.TryAdd(task.Id, new TaskState { CancellationToken = cts }))
            task.ContinueWith(t =>
            {
                // Removes the entry and disposes its source on completion. After
                // CancelPendingTasks swaps the dictionary, this lookup misses, so those sources
                // are not disposed here.
                if (_tasks.TryRemove(t.Id, out var state))
                    state.CancellationToken.Dispose();
            });
    }

    public void CancelPendingTasks()
    {
        // Swaps in a fresh dictionary atomically so tasks started afterwards are not cancelled by
        // this call.
        var oldTasks = Interlocked.Exchange(
            ref _tasks,
            new());

        foreach (var task in oldTasks.Values)
        {
            task.CancellationToken.Cancel();
        }
    }

    /// <summary>
    /// Only cancels the tasks; their sources are disposed by the completion continuations.
    /// </summary>
    public void Dispose()
    {
        foreach (var task in _tasks.Values)
        {
            task.CancellationToken.Cancel();
        }
    }

    private class TaskState
    {
        public CancellationTokenSource CancellationToken { get; set; }
    }
}
