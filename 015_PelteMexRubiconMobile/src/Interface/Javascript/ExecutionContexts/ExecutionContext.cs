using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;

/// <summary>
/// A context is one background thread working through a queue. Code running on it sees the context
/// as <see cref="Current"/>; work queued from its own thread runs at once, so it cannot wait on
/// itself. The thread has a plain synchronization context (as SettingsService sets on a calling
/// thread): engine code that captures the caller's context (PagePrintManager, the atoms' timers)
/// gets one, and awaits inside the work resume on the thread pool.
/// </summary>
public sealed class ExecutionContext : IExecutionContext, IDisposable
{
    [ThreadStatic]
    private static ExecutionContext? _current;

    private readonly BlockingCollection<Action> _queue = new();

    public ExecutionContext(string name, bool isJsThread, ILogger logger)
    {
        Name = name;
        IsJsThread = isJsThread;
        new Thread(() =>
        {
            _current = this;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            foreach (var work in _queue.GetConsumingEnumerable())
                work();
            logger.LogDebug("Execution context {Name} stopped", name);
        })
        { IsBackground = true, Name = "ExecutionContext " + name }.Start();
    }

    public static ExecutionContext? Current => _current;

    public string Name { get; }

    /// <summary>
    /// True for the context that takes the page's answers to .NET's calls: code on it must not
    /// block waiting for the page.
    /// </summary>
    public bool IsJsThread { get; }

    public Task RunAsync(Action action)
    {
        return RunAsync<object?>(() =>
        {
            action();
            return (object?)null;
        });
    }

    public Task<T> RunAsync<T>(Func<T> func)
    {
        return RunAsync(() => Task.FromResult(func()));
    }

    public Task<T> RunAsync<T>(Func<Task<T>> func)
    {
        var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        async void Work()
        {
            try
            {
                completion.SetResult(await func().ConfigureAwait(false));
            }
            catch (OperationCanceledException)
            {
                completion.SetCanceled();
            }
            catch (Exception ex)
            {
                completion.SetException(ex);
            }
        }

        if (_current == this)
        {
            Work();
        }
        else if (!TryQueue(Work))
        {
            completion.SetException(new ObjectDisposedException(nameof(ExecutionContext), $"Execution context '{Name}' has shut down."));
        }

        return completion.Task;
    }

    /// <summary>
    /// Work already queued still runs; nothing more is taken.
    /// </summary>
    public void Dispose()
    {
        _queue.CompleteAdding();
    }

    private bool TryQueue(Action work)
    {
        try
        {
            return _queue.TryAdd(work);
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }
}
