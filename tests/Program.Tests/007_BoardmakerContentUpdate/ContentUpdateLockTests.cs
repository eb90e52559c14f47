/*
 * Exercises ContentUpdateLock.TryAcquire. While one lock is held, a second attempt returns null
 * until the held stream is disposed. A shared lock leaves both the lock file and its folder
 * writable by other users on Unix.
 */
using Boardmaker.ContentUpdate;
using Microsoft.Extensions.Logging.Abstractions;

namespace Program.Tests.ContentUpdate;

public class ContentUpdateLockTests
{
    [Fact]
    public void LockIsExclusiveUntilReleased()
    {
        string lockPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "updates", "content.lock");

        // Disposing this stream releases the lock, which the acquisition after the block relies
        // on.
        using (FileStream? held = ContentUpdateLock.TryAcquire(lockPath, NullLogger.Instance))
        {
            Assert.NotNull(held);
            Assert.Null(ContentUpdateLock.TryAcquire(lockPath, NullLogger.Instance));
        }

        using FileStream? again = ContentUpdateLock.TryAcquire(lockPath, NullLogger.Instance);
        Assert.NotNull(again);
    }

    [Fact]
    public void SharedLockIsWritableByEveryUser()
    {
        string lockPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "shared", "content.lock");

        using FileStream? held = ContentUpdateLock.TryAcquire(lockPath, NullLogger.Instance, isShared: true);

        Assert.NotNull(held);
        // Unix file modes apply only off Windows, so the permission checks are skipped there.
        if (!OperatingSystem.IsWindows())
        {
            Assert.True(File.GetUnixFileMode(lockPath).HasFlag(UnixFileMode.OtherWrite));
            Assert.True(File.GetUnixFileMode(Path.GetDirectoryName(lockPath)!).HasFlag(UnixFileMode.OtherWrite));
        }
    }
}
