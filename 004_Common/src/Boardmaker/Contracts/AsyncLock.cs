/*
 * Provides a non-reentrant lock for async code. LockAsync waits on a one-slot semaphore and yields
 * a disposable whose Dispose frees the slot, so callers hold the lock inside a using block.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Boardmaker.Contracts;

public sealed class AsyncLock
{
    private readonly Task<IDisposable> _releaser;
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public AsyncLock()
    {
        // One releaser is created per lock and shared by every acquisition, because it holds no
        // per-holder state.
        _releaser =
            Task.FromResult((IDisposable)new Releaser(this));
    }

    public Task<IDisposable> LockAsync()
    {
        Task wait = _semaphore.WaitAsync();


        // When the wait has already finished, the cached completed task is returned without adding
        // a continuation; otherwise the continuation hands back that same releaser once the slot
        // is granted.
        return wait.IsCompleted ?
                    _releaser :
                    wait.ContinueWith(
                            (_, state) => (IDisposable)state!,
                            _releaser.Result,
                            CancellationToken.None,
                            TaskContinuationOptions.ExecuteSynchronously,
                            TaskScheduler.Default);
    }

    private sealed class Releaser : IDisposable
    {
        private readonly AsyncLock _owner;
        internal Releaser(AsyncLock toRelease) { _owner = toRelease; }
        public void Dispose()
        {
            _owner._semaphore.Release();
        }
    }
}
