using Common.NetStandard;
using DataManager;
using PelteMex.AppManager;
using PelteMex.Rubicon.Exceptions;
using Microsoft.Extensions.Logging;
using ProjectSys;

namespace PelteMex.Rubicon.Activities.Helpers;

/// <summary>
/// MPS-flavored implementation. If the activity is already open in this app instance
/// (e.g. it is the activity being edited/imported into, or a page is open from it),
/// returns a wrapper around the existing manager so its in-memory state is used and
/// not disposed here; otherwise opens a fresh manager and disposes it afterwards.
/// </summary>
public class ActivityLoader(IAppMngr appMngr, ILogger<MpsManager> mpsLogger) : IActivityLoader
{
	private readonly IAppMngr _appMngr = appMngr;
	private readonly ILogger<MpsManager> _mpsLogger = mpsLogger;

	/// <summary>
	/// Uses the already-open manager when one exists for this file, so the caller sees in-memory
	/// edits rather than what is on disk.
	/// </summary>
	public Disposer<MpsManager> LoadProjectPropertiesReadOnly(string filename)
	{
		return FindOrOpen(filename, manager => manager.OpenForProjectPropertiesReadOnly(filename));
	}

	public Disposer<MpsManager> LoadProjectReadOnly(string filename)
	{
		return FindOrOpen(filename, manager => manager.OpenReadOnly(filename));
	}

	/// <summary>
	/// Returns a do-nothing disposable when the file is not open here, so callers can always wrap
	/// the work in a using block.
	/// </summary>
	public IDisposable AcquireWriteLockIfOpen(string filename)
	{
		return GetOpenManager(filename)?.AcquireWriteLock() ?? NoOpDisposable.Instance;
	}

	private Disposer<MpsManager> FindOrOpen(string filename, Action<MpsManager> open)
	{
		var existingManager = GetOpenManager(filename);
		if (existingManager != null)
			return new Disposer<MpsManager>(existingManager, _ => { });

		var manager = new MpsManager(_mpsLogger);
		try
		{
			open(manager);
			return new Disposer<MpsManager>(manager, m => m.Dispose());
		}
		catch (Exception ex)
		{
			// A manager that failed to open is disposed here because no wrapper will ever own it.
			manager.Dispose();
			throw new ActivityOpenException($"Error loading file '{filename}'.", ex);
		}
	}

	/// <summary>
	/// The open manager for this activity in this app instance (an editor open on the activity,
	/// a page opened from it, ...), or null.
	/// </summary>
	private MpsManager GetOpenManager(string filename)
	{
		// Paths are compared ignoring case in the current culture, and windows with no project
		// manager are skipped.
		return _appMngr.AppUI.OpenWindows
			.Select(f => f.ProjectManager)
			.FirstOrDefault(f => string.Equals(f?.FullPath, filename, StringComparison.CurrentCultureIgnoreCase));
	}

	private sealed class NoOpDisposable : IDisposable
	{
		public static readonly NoOpDisposable Instance = new();
		public void Dispose() { }
	}
}
