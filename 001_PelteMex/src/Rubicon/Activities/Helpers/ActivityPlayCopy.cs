using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Activities.Helpers;

/// <summary>
/// A disposable temporary copy of an activity file, used while the user is playing
/// a read-only activity.
///
/// Opening the copy rather than the original leaves the original unlocked.
/// </summary>
internal sealed class ActivityPlayCopy : IDisposable
{
	/// <summary>
	/// Every play copy lives under this one temp folder so the stale sweep can find leftovers from
	/// earlier runs.
	/// </summary>
	public static readonly string DefaultFolder =
		Path.Combine(Path.GetTempPath(), "Boardmaker", "PlayCopies");

	internal static readonly TimeSpan StaleAge = TimeSpan.FromDays(1);

	private readonly ILogger _logger;
	private bool _disposed;

	private ActivityPlayCopy(string copyPath, string sourcePath, ILogger logger)
	{
		CopyPath = copyPath;
		SourcePath = sourcePath;
		_logger = logger;
	}

	public string CopyPath { get; }

	public string SourcePath { get; }

	public static ActivityPlayCopy Create(string sourcePath, string folder, ILogger logger)
	{
		// The sweep runs before each new copy, which is the only time orphans from crashed or
		// locked sessions get removed.
		DeleteStaleCopies(folder, logger);
		Directory.CreateDirectory(folder);

		// A fresh GUID name keeps several copies of the same source from colliding, and the
		// extension is kept.
		var copyPath = Path.Combine(folder, $"{Guid.NewGuid():N}{Path.GetExtension(sourcePath)}");
		File.Copy(sourcePath, copyPath);
		try
		{
			// Clear any read-only attribute carried over from the source, and stamp the copy
			// so the stale sweep measures its age from now.
			File.SetAttributes(copyPath, FileAttributes.Normal);
			File.SetLastWriteTimeUtc(copyPath, DateTime.UtcNow);
		}
		catch
		{
			// If the copy cannot be prepared it is removed before rethrowing, so no half-set-up
			// file is left behind.
			TryDelete(copyPath, logger);
			throw;
		}

		logger.LogDebug("Playing read-only activity {FileName} from copy {CopyPath}.", sourcePath, copyPath);
		return new ActivityPlayCopy(copyPath, sourcePath, logger);
	}

	public void Dispose()
	{
		// Repeated Dispose calls are ignored, so the delete is tried at most once.
		if (_disposed)
			return;
		_disposed = true;

		// Deleting while the file is still locked only leaves an orphan in the temp folder.
		// The next run will sweep it up.
		TryDelete(CopyPath, _logger);
	}

	private static void TryDelete(string copyPath, ILogger logger)
	{
		try
		{
			File.Delete(copyPath);
		}
		catch (Exception ex)
		{
			logger.LogWarning(ex, "Could not delete play copy {CopyPath}.", copyPath);
		}
	}

	private static void DeleteStaleCopies(string folder, ILogger logger)
	{
		if (!Directory.Exists(folder))
			return;

		try
		{
			foreach (var file in Directory.EnumerateFiles(folder))
			{
				try
				{
					// Files are deleted once their last write time is more than a day old, for
					// example a copy stamped 25 hours ago.
					if (DateTime.UtcNow - File.GetLastWriteTimeUtc(file) > StaleAge)
						File.Delete(file);
				}
				catch (Exception ex)
				{
					// A file that cannot be deleted is only logged, so one locked copy never
					// blocks the sweep or the new play session.
					logger.LogDebug(ex, "Could not delete stale play copy {CopyPath}.", file);
				}
			}
		}
		catch (Exception ex)
		{
			logger.LogDebug(ex, "Could not look for stale play copies in {Folder}.", folder);
		}
	}
}
