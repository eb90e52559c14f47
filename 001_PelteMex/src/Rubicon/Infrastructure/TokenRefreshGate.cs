using System;
using System.Threading;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Infrastructure;

/// <summary>
/// Thread safe gate for the access token refresh: a refresher claims the pending state for the version it
/// observed, and concurrent requests wait (with a timeout) until that refresh completes.
/// </summary>
internal sealed class TokenRefreshGate
{
    private readonly Lock _lock = new();
    /// <summary>
    /// Goes up by one on each successful claim, so a refresher holding an older version knows
    /// someone else already refreshed.
    /// </summary>
    private long _version;
    private TaskCompletionSource? _pending;

    /// <summary>The current refresh version.</summary>
    public long Version
    {
        get { lock (_lock) return _version; }
    }

    /// <summary>True while the current version's refresh is still in flight.</summary>
    public bool IsPending
    {
        // A completed or absent task means no refresh is running.
        get { lock (_lock) return _pending is { Task.IsCompleted: false }; }
    }

    /// <summary>Claims the pending state for this version (bumping it) so concurrent requests wait for it.
    /// Returns a disposable that completes the claim — call after the token is stored. Returns null when the
    /// observed version is stale or another refresh is still pending.</summary>
    public IDisposable? TryBegin(long observedVersion)
    {
        lock (_lock)
        {
            // Refuses a stale version or a second concurrent refresh, so only one caller refreshes
            // per version.
            if (observedVersion != _version || _pending is { Task.IsCompleted: false })
                return null;

            _version++;
            // Continuations run asynchronously so that completing the attempt does not run waiters
            // inline on the refresher's thread.
            _pending = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            return new Attempt(_pending);
        }
    }

    /// <summary> caps waits way under the request timeout: ongoing request should not painfully wait(and fail as exception after), rather just continue without freshly refreshed token </summary>
    public async Task WaitAsync(TimeSpan timeout)
    {
        Task? pending;
        lock (_lock)
            pending = _pending?.Task;

        if (pending is { IsCompleted: false })
        {
            try
            {
                // A timeout is swallowed so callers go on; any other exception would still
                // propagate.
                await pending.WaitAsync(timeout).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                // ongoing request continues without freshly refreshed token
            }
        }
    }

    /// <summary>Completes the claimed attempt, releasing the waiting requests.</summary>
    private sealed class Attempt : IDisposable
    {
        private readonly TaskCompletionSource _completion;
        public Attempt(TaskCompletionSource completion) => _completion = completion;

        /// <summary>
        /// TrySetResult makes a double Dispose harmless.
        /// </summary>
        public void Dispose() => _completion.TrySetResult();
    }
}
