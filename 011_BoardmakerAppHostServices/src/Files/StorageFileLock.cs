using System.Collections.Concurrent;
using System.IO;

namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// An in-process async lock per file: the key file's secure value and its
/// invariant plaintext are one token generation, so reads, migrations and
/// writes of the same storage file serialize. The lock is process-scoped.
/// </summary>
internal static class StorageFileLock
{
    /// <summary>
    /// Gates are never removed from the dictionary, so each distinct file keeps one semaphore for
    /// the life of the process.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Gates =
        new(StoragePaths.Comparer);

    public static async Task<IDisposable> AcquireAsync(string directory, string name)
    {
        // The NUL separator cannot appear in a path, so two different directory and name pairs
        // cannot join into the same key.
        var gate = Gates.GetOrAdd(
            Path.GetFullPath(directory) + "\0" + name.ToLowerInvariant(), _ => new(1, 1));
        // There is no timeout or cancellation here; the semaphore is not re-entrant, so a holder
        // that acquires again deadlocks.
        await gate.WaitAsync();
        return new Releaser(gate);
    }

    private sealed class Releaser(SemaphoreSlim gate) : IDisposable
    {
        public void Dispose() => gate.Release();
    }
}
