/*
 * Each change event from the activity state store, the map provider or the folder pending store
 * restarts a one-shot timer, and the JS callback runs only once the events have stopped for the
 * whole interval. The task it returns is not awaited; the logger is passed to FireAndForget.
 * Disposal unhooks all four handlers and disposes the timer.
 */
using PelteMex.Rubicon.FileSync.Service;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Utils;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Activities.Service;

/// <summary>
/// Notifies the UI (via JS callback) whenever the activity state store changes,
/// debounced at 300ms to batch rapid changes in a single refresh cycle.
/// </summary>
public class ActivityStoreUIProxyNotifier : DisposableBase, IActivityStoreUIProxyNotifier
{
    private const string ActivitiesAndFoldersChangedCallback = "activitiesAndFoldersChanged";
    private const int DebounceIntervalMs = 300;

    private readonly IActivityStateStore _store;
    private readonly IFileSyncBmoMapProvider _bmoMapProvider;
    private readonly IFolderPendingStore _folderPendingStore;
    private readonly IJsCallbackService _jsCallbackService;
    private readonly ILogger<ActivityStoreUIProxyNotifier> _logger;
    private readonly System.Timers.Timer _debounceTimer;

    public ActivityStoreUIProxyNotifier(
        IActivityStateStore store,
        IFileSyncBmoMapProvider bmoMapProvider,
        IFolderPendingStore folderPendingStore,
        IJsCallbackService jsCallbackService,
        ILogger<ActivityStoreUIProxyNotifier> logger)
    {
        _store = store;
        _bmoMapProvider = bmoMapProvider;
        _folderPendingStore = folderPendingStore;
        _jsCallbackService = jsCallbackService;
        _logger = logger;

        // With AutoReset off, the timer fires once per quiet period. For example, changes at 0,
        // 100 and 250 ms give one callback at about 550 ms.
        _debounceTimer = new System.Timers.Timer(DebounceIntervalMs) { AutoReset = false };
        _debounceTimer.Elapsed += OnDebounceElapsed;

        _store.StateChanged += OnSourceChanged;
        _bmoMapProvider.MapsChanged += OnSourceChanged;
        _folderPendingStore.PendingChanged += OnSourceChanged;
        _logger.LogDebug("ActivityStoreUIProxyNotifier created and subscribed.");
    }

    private void OnSourceChanged()
    {
        // Stop followed by Start restarts the countdown from the full 300 ms, so a steady stream
        // of changes keeps pushing the callback back.
        _debounceTimer.Stop();
        _debounceTimer.Start();
    }

    private void OnDebounceElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Elapsed is raised on a timer thread, not on the thread that raised the change event.
        _jsCallbackService.RunCallback(ActivitiesAndFoldersChangedCallback).FireAndForget(_logger);
    }

    protected override void Dispose(bool disposeManaged)
    {
        _logger.LogDebug("ActivityStoreUIProxyNotifier disposing...");
        base.Dispose(disposeManaged);
        // When managed disposal is not requested, only the base disposal runs, and the
        // subscriptions and timer are left in place.
        if (!disposeManaged)
            return;

        _store.StateChanged -= OnSourceChanged;
        _bmoMapProvider.MapsChanged -= OnSourceChanged;
        _folderPendingStore.PendingChanged -= OnSourceChanged;
        _debounceTimer.Elapsed -= OnDebounceElapsed;
        _debounceTimer.Dispose();
    }
}
