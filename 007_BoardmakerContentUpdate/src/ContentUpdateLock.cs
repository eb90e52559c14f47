/*
 * Takes an exclusive file lock so that only one app instance at a time processes content updates.
 * TryAcquire creates the lock's parent folder, opens the file with no sharing, and returns the
 * open stream, which serves as the lock until the caller disposes it. It returns null when another
 * holder has the file open or the folder cannot be written.
 */
using Microsoft.Extensions.Logging;
using System.IO;

namespace Boardmaker.ContentUpdate;

internal static class ContentUpdateLock
{
    internal static FileStream? TryAcquire(string lockPath, ILogger logger, bool isShared = false)
    {
        try
        {
            var directory = Path.GetDirectoryName(lockPath)
                            ?? throw new InvalidOperationException($"No parent directory for lock '{lockPath}'.");

            if (isShared)
            {
                SharedFilePermissions.CreateSharedDirectory(directory, logger);
            }
            else
            {
                Directory.CreateDirectory(directory);
            }

            // With FileShare.None, any second open fails with IOException while this stream stays
            // open, and that failure is what makes the file act as a lock.
            var stream = new FileStream(lockPath,
                FileMode.OpenOrCreate,
                FileAccess.ReadWrite,
                FileShare.None);

            if (isShared)
            {
                // The shared-mode file permissions are changed only after the open has created the
                // file.
                SharedFilePermissions.MakeSharedFileWritable(lockPath, logger);
            }

            return stream;
        }
        catch (IOException exception)
        {
            logger.LogInformation(exception, "Another app instance is currently processing content updates.");
            return null;
        }
        catch (UnauthorizedAccessException exception)
        {
            logger.LogWarning(exception, "The content-update folder is not writable.");
            return null;
        }
    }
}
