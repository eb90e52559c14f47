using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Async writer lock guarding FileSync state-mutation entry points such as
/// <see cref="FolderPendingStore.Set"/>/<see cref="FolderPendingStore.Remove"/>.
/// </summary>
/// <remarks>
/// Callers must hold the lock exactly for a complete read-modify-write, snapshot
/// fields inside it, and release it before awaited writes or events.
///
/// The primitive is a capacity-1 <see cref="SemaphoreSlim"/> acquired with a
/// timeout. A .NET <see cref="Lock"/> is not usable: async continuations may resume
/// on a different thread after any await. Locks are not re-entrant; a nested acquire
/// on the same task blocks until the timeout. Critical sections must stay synchronous.
///
/// Timeout => "lock unavailable": <see cref="AcquireAsync"/> returns null. Callers must
/// never mutate without holding the scope.
/// </remarks>
public class FileSyncWriterLock
{
    private readonly ILogger<FileSyncWriterLock> _logger;

    /// <summary>Hard upper bound for a single acquire wait. 60 seconds, no backoff.</summary>
    public const int TimeoutMs = 60_000;

    /// <summary>Capacity-1, so at most one writer holds the guarded state at a time.</summary>
    private readonly SemaphoreSlim _semaphore = new(initialCount: 1, maxCount: 1);

    public FileSyncWriterLock(ILogger<FileSyncWriterLock>? logger = null)
    {
        _logger = logger ?? NullLogger<FileSyncWriterLock>.Instance;
    }

    /// <summary>Releases the lock. Called only by <see cref="WriterLockScope.Dispose"/>.</summary>
    internal void Release()
    {
        _semaphore.Release();
    }

    /// <summary>
    /// Acquires the lock, waiting up to <see cref="TimeoutMs"/>. Returns null when
    /// the wait times out (lock unavailable). The returned scope releases on Dispose.
    /// </summary>
    public async Task<WriterLockScope?> AcquireAsync(string operation)
    {
        // WaitAsync with a timeout returns false instead of throwing, which becomes the null "lock
        // unavailable" result.
        var acquired = await _semaphore.WaitAsync(TimeoutMs)
            .ConfigureAwait(false);

        return acquired ? new WriterLockScope(this, operation, _logger) : null;
    }

    /// <summary>
    /// Convenience wrapper that runs <paramref name="criticalSection"/> while holding
    /// the lock. Returns false (and does NOT run the action) when the lock times out.
    /// Async lambdas must never be supplied to this overload; use the scoped
    /// <see cref="AcquireAsync"/> form around awaits.
    /// </summary>
    public async Task<bool> RunExclusive(string operation, Action criticalSection)
    {
        // If an exception escapes criticalSection, the using declaration still disposes the scope,
        // so the lock is released.
        using var scope = await AcquireAsync(operation)
            .ConfigureAwait(false);

        if (scope == null)
        {
            return false;
        }

        // Only the synchronous part of the action runs under the lock. With an async lambda, the
        // code after its first await would run after release.
        criticalSection();

        return true;
    }

    /// <summary>
    /// Best-effort probe: true when some caller currently holds the guarded state.
    /// Not a synchronization primitive; never use it to decide whether to mutate.
    /// </summary>
    public bool IsHeldBySomeone => _semaphore.CurrentCount == 0;

    /// <summary>
    /// Logs a warning when a guarded state mutation was attempted without the
    /// writer lock held. This is a diagnostic aid only; it does not fail.
    /// </summary>
    public void WarnIfNotHeld([System.Runtime.CompilerServices.CallerMemberName] string? caller = null)
    {
        // The warning is skipped when any caller holds the lock, even one other than this caller.
        if (IsHeldBySomeone)
        {
            return;
        }

        _logger.LogWarning(
            "FileSync state mutation without the writer lock held. Member=[{Member}].",
            caller);
    }
}

/// <summary>
/// RAII scope for <see cref="FileSyncWriterLock"/>. Dispose releases the lock
/// exactly once; duplicate disposes are logged at debug level and ignored so a
/// scope can be disposed on both an early-continue path and the normal exit without
/// any risk of double-releasing the semaphore (which would silently corrupt its
/// count and let two writers hold the lock at once).
/// </summary>
public sealed class WriterLockScope : IDisposable
{
    private readonly FileSyncWriterLock _owner;
    private readonly string _operation;
    private readonly ILogger _logger;
    private bool _released;

    internal WriterLockScope(FileSyncWriterLock owner, string operation, ILogger logger)
    {
        _owner = owner;
        _operation = operation;
        _logger = logger;
    }

    public void Dispose()
    {
        // Disposal is not thread-safe. This guard only covers sequential duplicate disposes.
        if (_released)
        {
            _logger.LogDebug(
                "WriterLockScope: duplicate dispose ignored. Operation=[{Operation}].",
                _operation);
            return;
        }

        // The scope is marked released before Release is called, so a throwing Release still
        // counts as released.
        _released = true;
        _owner.Release();
    }
}
