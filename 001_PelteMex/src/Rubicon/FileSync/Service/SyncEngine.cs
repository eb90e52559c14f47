/*
 * Runs background file synchronization for the active session user, driven by session, network and
 * realtime-hub events. Session changes pass through ApplySession under _lifecycleGate, which loads
 * the per-user stores and then starts or pauses a single consumer loop depending on whether an
 * access token exists. Every trigger calls RequestSync, which releases a semaphore capped at one,
 * so a burst of triggers collapses into one pending cycle. The consumer loop wakes on that signal,
 * or when the backstop interval elapses, and runs Synchronize under the shared writer lock.
 * Stopping cancels the loop, disconnects the hub, flushes both stores while the user is still set,
 * and then resets all per-session state.
 */
using System.Diagnostics;
using Autofac;
using Boardmaker.InteropServices.Telemetry;
using Common.NetStandard;
using Common.NetStandard.Diagnostics;
using PelteMex.Rubicon.Activities.Service;
using PelteMex.Rubicon.Bmo.Session;
using PelteMex.Rubicon.Bmo.SignalR;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.OnlineStatus;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.FileSync.Service;

public sealed partial class SyncEngine : ISyncEngine, IAsyncDisposable
{
    /// <summary>
    /// Injected collaborators, assigned once by the constructor. ApplySession compares
    /// _userProvider.CurrentUser against the incoming user to decide whether the session must be
    /// rebuilt.
    /// </summary>
    private readonly IFileSyncUserProvider _userProvider;
    private readonly IFileSyncBmoMapProvider _bmoMapProvider;
    private readonly IFileSyncLocalFilesProvider _localFilesProvider;
    private readonly IFileSyncFolderService _folderSync;
    private readonly IActivityStateStore _store;
    private readonly IFolderPendingStore _folderPendingStore;
    private readonly ILocalFileReconciler _reconciler;
    private readonly IFileSyncResolver _resolver;
    /// <summary>
    /// Serializes Synchronize with PersistStateForShutdown. AcquireAsync yields null when the lock
    /// times out, and both callers check for that before touching the stores.
    /// </summary>
    private readonly FileSyncWriterLock _writerLock;
    private readonly IBmoSessionService _bmoUserSession;
    private readonly IOnlineStatusService _onlineStatus;
    private readonly ISignalRClient _signalRClient;
    private readonly ILogger<SyncEngine> _logger;

    // Backstop cadence while the backend can push changes.
    private const int BackstopPushActiveMs = 5 * 60 * 1_000;

    // Backstop cadence used when hub pushes are not active.
    // It's the safety polling interval that file sync falls back on so syncs still run
    // when realtime notifications are unavailable.
    private const int BackstopFallbackMs = 1 * 60 * 1_000;

    /// <summary>
    /// RequestSync writes the reason just before releasing _wake, and the consumer swaps it back to
    /// null when it wakes. The value it holds is therefore normally the reason of the request that
    /// produced the pending signal.
    /// </summary>
    private string? _pendingSyncReason;
    /// <summary>
    /// Created in RunSyncInternal and torn down in StopConsumerLoop. Both stay null while the loop
    /// is not running.
    /// </summary>
    private CancellationTokenSource? _cts;
    private Task? _consumerTask;
    /// <summary>
    /// The maximum count of 1 means at most one wake signal can be pending at a time, which is what
    /// makes extra requests coalesce.
    /// </summary>
    private readonly SemaphoreSlim _wake = new(0, 1);
    /// <summary>
    /// Lets only one of ApplySession or Stop run at a time, so a start, a pause, a user switch and
    /// a stop never interleave.
    /// </summary>
    private readonly SemaphoreSlim _lifecycleGate = new(1, 1);
    // Wait interval of the consumer loop when no sync is requested.
    private volatile int _backstopIntervalMs = BackstopFallbackMs;

    // Sync-cycle activity name.
    internal const string SyncCycleActivityName = "ClientFileSync";
    // Span tag key for the cycle's trigger reason.
    internal const string SyncCycleReasonTag = "filesync.reason";

    // Exposed for tests so backstop cadence transitions can be observed.
    internal int CurrentBackstopIntervalMs => _backstopIntervalMs;

    /// <summary>
    /// _isInitialized guards the one-time event subscription. _isSessionInitialized is true from
    /// the end of InitializeSession until ResetState. _isStarted is volatile because event handlers
    /// and the consumer thread read it without taking the gate.
    /// </summary>
    private bool _isInitialized;
    private bool _isSessionInitialized;
    private volatile bool _isStarted;
    private bool _isDisposed;

    /// <summary>
    /// Only stores its dependencies. No events are subscribed until Initialize runs.
    /// </summary>
    public SyncEngine(
        IFileSyncUserProvider userProvider,
        IFileSyncBmoMapProvider bmoMapProvider,
        IFileSyncLocalFilesProvider localFilesProvider,
        IFileSyncFolderService folderSyncService,
        IActivityStateStore store,
        IFolderPendingStore folderPendingStore,
        ILocalFileReconciler reconciler,
        IFileSyncResolver resolver,
        FileSyncWriterLock writerLock,
        IBmoSessionService bmoUserSession,
        IOnlineStatusService onlineStatus,
        ISignalRClient signalRClient,
        ILogger<SyncEngine> logger)
    {
        _userProvider = userProvider;
        _bmoMapProvider = bmoMapProvider;
        _localFilesProvider = localFilesProvider;
        _folderSync = folderSyncService;
        _store = store;
        _folderPendingStore = folderPendingStore;
        _reconciler = reconciler;
        _resolver = resolver;
        _writerLock = writerLock;
        _bmoUserSession = bmoUserSession;
        _onlineStatus = onlineStatus;
        _signalRClient = signalRClient;
        _logger = logger;

        _logger.LogDebug("SyncEngine created.");
    }

    /// <summary>
    /// One-shot setup that ignores any second call. It subscribes first and then applies a session
    /// that is already active, because that session raised no change event before the subscription
    /// existed.
    /// </summary>
    public async Task Initialize()
    {
        if (_isInitialized)
        {
            _logger.LogWarning("SyncEngine initialize ignored because it is already initialized.");
            return;
        }

        // Set before ApplySession, which throws when this flag is false.
        _isInitialized = true;

        _bmoUserSession.SessionChanged += OnSessionChanged;
        _onlineStatus.OnlineStatusChanged += OnNetworkConnectionChanged;
        _signalRClient.OnlineFilesChanged += OnOnlineFilesChanged;
        _signalRClient.UploadCompleted += OnUploadCompleted;
        _signalRClient.PushSubscriptionChanged += OnPushSubscriptionChanged;

        if (_bmoUserSession.IsSessionActive)
            await ApplySession(_bmoUserSession.CurrentUser, _bmoUserSession.HasAccessToken).ConfigureAwait(false);

        _logger.LogDebug("SyncEngine initialized.");
    }

    /// <summary>
    /// For the same user with an initialized session, it skips the reload and only switches between
    /// running and paused. For a different user, StopInternal first flushes the old user's stores.
    /// Any failure inside the try marks the engine stopped, resets state, and is logged rather than
    /// rethrown. A null user throws before the gate is taken.
    /// </summary>
    private async Task ApplySession(BmoSessionUser user, bool hasAccessToken)
    {
        if (!_isInitialized)
            throw new InvalidOperationException("Service is not initialized.");

        ArgumentNullException.ThrowIfNull(user);

        await _lifecycleGate.WaitAsync().ConfigureAwait(false);

        try
        {
            if (!_isSessionInitialized || _userProvider.CurrentUser != user)
            {
                if (_isSessionInitialized)
                {
                    _logger.LogDebug("Restarting file sync for user change. UserId=[{UserId}].", user.BmoId);
                    await StopInternal().ConfigureAwait(false);
                }

                await InitializeSession(user).ConfigureAwait(false);
            }

            // A session without a token keeps its loaded stores but runs no cycles, so restoring
            // the token later resumes without a reload.
            if (hasAccessToken)
            {
                await RunSyncInternal(user).ConfigureAwait(false);
                return;
            }

            await PauseSyncInternal().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _isStarted = false;
            _logger.LogError(e, "Failed to start file sync for user [{UserId}].",
                user.BmoId);
            ResetState();
        }
        finally
        {
            _lifecycleGate.Release();
        }
    }

    /// <summary>
    /// Returns early when the loop is already running. DrainWake clears a signal left over from an
    /// earlier run before the new loop starts waiting.
    /// </summary>
    private async Task RunSyncInternal(BmoSessionUser user)
    {
        if (_isStarted)
            return;

        await _signalRClient.TryConnect(user, "session-start").ConfigureAwait(false);
        DrainWake();

        _cts = new CancellationTokenSource();
        // Must be set before the RequestSync below, because RequestSync drops every request while
        // _isStarted is false. That request gives the new session an immediate first cycle.
        _isStarted = true;
        _consumerTask = Task.Run(
            () => RunConsumerLoop(_cts.Token),
            CancellationToken.None);

        _logger.LogDebug("File sync started for user [{UserId}].", user.BmoId);
        RequestSync("session-start");
    }

    /// <summary>
    /// Stops the loop and flushes the stores but leaves the session initialized, unlike
    /// StopInternal, which also calls ResetState.
    /// </summary>
    private async Task PauseSyncInternal()
    {
        if (!_isStarted)
            return;

        await StopConsumerLoop().ConfigureAwait(false);
        await PersistStateForShutdown().ConfigureAwait(false);
        _logger.LogDebug("File sync paused because there is no access token.");
    }

    /// <summary>
    /// Takes the gate and runs StopInternal. It is used when the session ends, on dispose, and
    /// after a storage error.
    /// </summary>
    private async Task Stop()
    {
        await _lifecycleGate.WaitAsync().ConfigureAwait(false);

        try
        {
            await StopInternal().ConfigureAwait(false);
        }
        finally
        {
            _lifecycleGate.Release();
        }
    }

    /// <summary>
    /// Returns early only when the engine is neither started nor holding a session. The order is
    /// required: the loop stops first so no Synchronize is in flight, the stores are persisted
    /// while the user is still set, and only then does ResetState clear the user.
    /// </summary>
    private async Task StopInternal()
    {
        if (!_isStarted && !_isSessionInitialized)
        {
            _logger.LogDebug("SyncEngine stop ignored because it is already stopped.");
            return;
        }

        await StopConsumerLoop().ConfigureAwait(false);
        await PersistStateForShutdown().ConfigureAwait(false);
        ResetState();
        _logger.LogDebug("SyncEngine stopped.");
    }

    private async Task StopConsumerLoop()
    {
        if (!_isStarted)
            return;

        // Cleared before cancelling, so RequestSync and RunSynchronizationCycle both bail out
        // while the teardown runs.
        _isStarted = false;

        if (_cts is not null)
            await _cts.CancelAsync().ConfigureAwait(false);

        await _signalRClient.TryDisconnect().ConfigureAwait(false);

        if (_consumerTask is not null)
        {
            try
            {
                // Waits for any in-flight cycle to observe the cancellation. An exception from the
                // loop is only logged here, so the stop still completes.
                await _consumerTask.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Consumer loop ended with an exception during stop.");
            }

            _consumerTask = null;
        }

        _cts?.Dispose();
        _cts = null;
    }

    // Flush the activity store and the pending folder store while the current user is still set.
    private async Task PersistStateForShutdown()
    {
        // There is nothing to flush once ResetState has run or when no user is set.
        if (!_isSessionInitialized || _userProvider.CurrentUser is null)
            return;

        // A null scope means the lock wait timed out. The flush is then skipped, not forced, and
        // any save failure is only logged.
        var scope = await _writerLock.AcquireAsync("PersistStateForShutdown").ConfigureAwait(false);
        try
        {
            if (scope is null)
            {
                _logger.LogWarning("PersistStateForShutdown: writer lock timed out; skipping flush.");
                return;
            }
            await _store.SaveAsync().ConfigureAwait(false);
            await _folderPendingStore.SaveAsync().ConfigureAwait(false);
            _logger.LogDebug("PersistStateForShutdown: flushed sync state on stop.");
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "PersistStateForShutdown: failed to flush sync state on stop.");
        }
        finally
        {
            scope?.Dispose();
        }
    }

    /// <summary>
    /// Clears any previous session before setting the user, then loads both stores. This mirrors
    /// PersistStateForShutdown, which saves them while the user is still set.
    /// </summary>
    internal async Task InitializeSession(BmoSessionUser user)
    {
        ResetState();

        _userProvider.Initialize(user);

        await _store.LoadAsync().ConfigureAwait(false);
        await _folderPendingStore.LoadAsync().ConfigureAwait(false);

        _isSessionInitialized = true;
    }

    /// <summary>
    /// Also restores the 1-minute fallback cadence, so a new session polls every minute until the
    /// hub reports that push is active.
    /// </summary>
    private void ResetState()
    {
        _isSessionInitialized = false;
        _backstopIntervalMs = BackstopFallbackMs;
        _store.Clear();
        _folderPendingStore.Clear();
        _userProvider.Cleanup();
        _bmoMapProvider.Cleanup();
    }

    /// <summary>
    /// Performs one full sync pass and returns the resolver summary as JSON. Cancellation is
    /// checked between steps, and the token is passed only to the resolver.
    /// </summary>
    internal async Task<string> Synchronize(CancellationToken cancellationToken = default)
    {
        if (!_isSessionInitialized)
            throw new InvalidFileSyncStateException("Synchronize called before the session was initialized.");

        var scope = await _writerLock.AcquireAsync("Synchronize").ConfigureAwait(false);
        try
        {
            if (scope is null)
                throw new TimeoutException("Synchronize: Writer lock timed out.");

            try
            {
                // Checked again after acquiring the lock, because a stop may have reset the
                // session while this call was waiting for it.
                if (!_isSessionInitialized)
                    throw new InvalidFileSyncStateException("Synchronize called before the session was initialized.");

                _localFilesProvider.EnsureFolderExists(_userProvider.CurrentUserPath);

                // Refresh the folder map, then apply folder changes.
                await _bmoMapProvider.UpdateBmoFoldersMap().ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                // The folder renames applied here become guards in the Reconcile call below.
                var appliedFolderRenames = _folderSync.ResolveFolderChanges();

                // Refresh the activity map.
                await _bmoMapProvider.UpdateBmoActivitiesMap().ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();

                _reconciler.Reconcile(
                        _localFilesProvider.GetLocalActivities(_userProvider.CurrentUserPath),
                        _folderSync.CombineFolderRenameGuards(appliedFolderRenames));

                // Per-item routing; the summary returns counts per SyncPlan.
                var summary = await _resolver.ResolveSynchronizationItems(_store, cancellationToken).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();

                // Push pending folder operations.
                var pushedFolderOperationCount = await _folderSync.ResolvePendingFolderOperations().ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();

                // Refresh the folder map when folder operations were pushed or folders were created online.
                var createdFoldersOnline = _bmoMapProvider.FoldersCreatedSinceFetch;
                var foldersChangedDuringResolve = false;
                // For example, 0 pushed operations and no online-created folders skip this second
                // folder fetch entirely.
                if (pushedFolderOperationCount > 0 || createdFoldersOnline)
                {
                    _logger.LogDebug(
                        "Refreshing folder map after online folder changes. PushedOps=[{Pushed}] CreatedOnline=[{Created}].",
                        pushedFolderOperationCount,
                        createdFoldersOnline);
                    // The result reports whether the folder map changed, and it feeds the
                    // activity-map refresh decision below.
                    foldersChangedDuringResolve = await _bmoMapProvider.UpdateBmoFoldersMap().ConfigureAwait(false);
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Refresh the activity map only when an item move/delete was pushed or folders changed mid-resolve.
                if (summary.GetValueOrDefault(SyncPlan.MoveOnline) > 0 ||
                    summary.GetValueOrDefault(SyncPlan.DeleteOnline) > 0 ||
                    foldersChangedDuringResolve)
                {
                    _logger.LogDebug(
                        "Refreshing activities map after online changes. MoveOnline=[{Move}] DeleteOnline=[{Delete}] FoldersChangedDuringResolve=[{FoldersChangedDuringResolve}].",
                        summary.GetValueOrDefault(SyncPlan.MoveOnline),
                        summary.GetValueOrDefault(SyncPlan.DeleteOnline),
                        foldersChangedDuringResolve);
                    await _bmoMapProvider.UpdateBmoActivitiesMap().ConfigureAwait(false);
                }

                // The stores are saved only after every step succeeds. On failure the in-memory
                // state is kept and the next cycle retries.
                await _store.SaveAsync().ConfigureAwait(false);
                await _folderPendingStore.SaveAsync().ConfigureAwait(false);

                return summary.ToJson();
            }
            catch (Exception e) when (e is not InvalidFileSyncStateException and not OperationCanceledException)
            {
                _logger.LogWarning(e, "Synchronization cycle failed; keeping in-memory state and retrying next cycle.");
                throw;
            }
        }
        finally
        {
            scope?.Dispose();
        }
    }


    // Never let async-void exceptions escape — they would crash the process.
    private async void OnSessionChanged(object? sender, BmoSessionChangedEventArgs e)
    {
        try
        {
            if (e.IsSessionActive)
            {
                await ApplySession(e.CurrentUser!, e.HasAccessToken).ConfigureAwait(false);
                return;
            }

            _logger.LogDebug("Stopping file sync because Bmo user session ended.");
            await Stop().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to handle file sync session change. IsSessionActive=[{IsSessionActive}]", e.IsSessionActive);
        }
    }

    /// <summary>
    /// Going offline does nothing here, because each cycle itself checks IsOnline. Coming back
    /// online requests a sync first and then reconnects the hub.
    /// </summary>
    private async void OnNetworkConnectionChanged(object? sender, OnlineStatusChangedEventArgs e)
    {
        _logger.LogDebug("File sync online status updated. IsOnline=[{IsOnline}].", e.IsOnline);

        if (e.IsOnline && _isStarted && _bmoUserSession.CurrentUser is not null)
        {
            RequestSync("network-regain");
            await _signalRClient.TryConnect(_bmoUserSession.CurrentUser, "network-regain").ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Any pushed online change triggers a full sync rather than a targeted update.
    /// </summary>
    private void OnOnlineFilesChanged(object? sender, OnlineFilesChangedEventArgs e)
    {
        _logger.LogDebug("SyncEngine: online files changed (MessageType=[{MessageType}] Changes=[{Count}]). Requesting sync.",
            e.MessageType, e.Changes.Count);
        RequestSync("online-change");
    }

    private void OnUploadCompleted(object? sender, UploadCompletedEventArgs e)
    {
        RequestSync("upload-completed");
    }

    /// <summary>
    /// Push-active flips the backstop cadence (5 min while pushing, 1 min
    /// when push is lost). Losing push also schedules one catch-up cycle
    /// within a random delay of up to 1 min, unless push is restored meanwhile.
    /// </summary>
    private void OnPushSubscriptionChanged(object? sender, PushSubscriptionChangedEventArgs e)
    {
        // Push active gives 300000 ms, push lost gives 60000 ms. The consumer reads the field on
        // each wait, so a wait already in progress keeps its old timeout.
        _backstopIntervalMs = e.IsPushActive ? BackstopPushActiveMs : BackstopFallbackMs;
        _logger.LogDebug("File sync backstop cadence updated. IsPushActive=[{IsPushActive}] IntervalMs=[{IntervalMs}].",
            e.IsPushActive, _backstopIntervalMs);

        if (e.IsPushActive)
            return;

        // Jitter the catch-up so clients do not all sync at the same moment.
        var catchUpDelayMs = Random.Shared.Next(BackstopFallbackMs);
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(catchUpDelayMs).ConfigureAwait(false);
                // Reads the client's live state instead of the event argument, so a restore during
                // the delay cancels the catch-up.
                if (_signalRClient.IsPushActive)
                {
                    _logger.LogDebug("Push-lost catch-up skipped because push was restored during the delay.");
                    return;
                }
                RequestSync("push-lost");
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Push-lost catch-up sync request failed.");
            }
        });
    }

    /// <summary>
    /// For example, three requests arriving during a running cycle: the first releases _wake and
    /// raises its count to 1, and the next two see the count above 0 and are logged as coalesced.
    /// After the cycle the loop wakes once, with the first reason.
    /// </summary>
    public void RequestSync(string reason)
    {
        if (!_isStarted)
        {
            _logger.LogDebug("Sync request ignored because file sync is not started. Reason=[{Reason}].", reason);
            return;
        }

        // CurrentCount > 0 means a wake signal is already pending; releasing again would throw SemaphoreFullException (max count is 1).
        var busy = _wake.CurrentCount > 0;
        if (!busy)
        {
            try
            {
                Volatile.Write(ref _pendingSyncReason, reason);
                _wake.Release();
            }
            catch (SemaphoreFullException)
            {
                // Concurrent request landed between the count check and the release; coalesce as if busy.
                busy = true;
            }
        }

        if (busy)
            LogSyncRequestCoalesced(reason);
    }

    /// <summary>
    /// Wait(0) returns true until the count reaches zero, so this loop removes every pending signal
    /// without blocking.
    /// </summary>
    private void DrainWake()
    {
        // Drain any stale signal so the next RequestSync starts from a clean semaphore.
        while (_wake.Wait(0))
        { }

        _pendingSyncReason = null;
    }

    /// <summary>
    /// Single consumer: wake on a sync-trigger event (or the backstop timer if no event for a while), run one cycle, loop.
    /// </summary>
    private async Task RunConsumerLoop(CancellationToken ct)
    {
        // Detach ambient Activity state so cycle Activities do not nest under the caller's activity.
        Activity.Current = null;
        while (!ct.IsCancellationRequested)
        {
            string cycleReason;
            try
            {
                cycleReason = await _wake.WaitAsync(_backstopIntervalMs, ct).ConfigureAwait(false)
                    ? Interlocked.Exchange(ref _pendingSyncReason, null) ?? "concurrent-request"
                    : "backstop";
            }
            catch (OperationCanceledException)
            {
                break;
            }

            // Cancellation can arrive right after a signal. This exit prevents a cycle from
            // starting during a stop.
            if (ct.IsCancellationRequested)
                return;

            await RunSynchronizationCycle(cycleReason, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Skips the cycle silently when the engine is stopped, the user is gone or the app is offline.
    /// Cancellation is treated as normal only when this loop's own token was cancelled.
    /// </summary>
    private async Task RunSynchronizationCycle(string reason, CancellationToken ct)
    {
        if (!_isStarted || _bmoUserSession.CurrentUser is null)
            return;

        if (!_onlineStatus.IsOnline)
        {
            _logger.LogDebug("Skipping synchronization cycle because the app is disconnected. Reason=[{Reason}].", reason);
            return;
        }

        // Per-cycle activity tagged with the trigger reason.
        using var cycleActivity = TelemetryActivitySource.Instance.StartActivity(SyncCycleActivityName, ActivityKind.Internal);
        cycleActivity?.SetTag(SyncCycleReasonTag, reason);

        var start = Stopwatch.GetTimestamp();

        try
        {
            _logger.LogDebug("Synchronization started. Reason=[{Reason}].", reason);
            var resultJson = await Synchronize(ct).ConfigureAwait(false);
            _logger.LogDebug("Synchronization completed in {Duration:N0} ms: {Summary}.", Elapsed.Milliseconds(start), resultJson);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _logger.LogDebug("Synchronization cancelled because file sync stopped or paused. Duration=[{Duration:N0}].",
                Elapsed.Milliseconds(start));
        }
        catch (InvalidFileSyncStateException e)
        {
            cycleActivity?.SetStatus(ActivityStatusCode.Error, e.Message);
            _logger.LogError(e, "Synchronization stopped due to storage error. Duration=[{Duration:N0}].",
                Elapsed.Milliseconds(start));
            // Run on the thread pool rather than awaited, because Stop awaits this very consumer
            // task and awaiting it here would deadlock.
            _ = Task.Run(Stop);
        }
        catch (Exception e)
        {
            cycleActivity?.SetStatus(ActivityStatusCode.Error, e.Message);
            _logger.LogWarning(e, "Synchronization failed. Duration=[{Duration:N0}].", Elapsed.Milliseconds(start));
        }
    }

    /// <summary>
    /// Unsubscribes only when Initialize subscribed. The semaphores are disposed only after Stop
    /// has ended the loop that waits on _wake.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;
        _logger.LogDebug("SyncEngine disposing...");

        if (_isInitialized)
        {
            _bmoUserSession.SessionChanged -= OnSessionChanged;
            _onlineStatus.OnlineStatusChanged -= OnNetworkConnectionChanged;
            _signalRClient.OnlineFilesChanged -= OnOnlineFilesChanged;
            _signalRClient.UploadCompleted -= OnUploadCompleted;
            _signalRClient.PushSubscriptionChanged -= OnPushSubscriptionChanged;
        }

        await Stop().ConfigureAwait(false);
        _wake.Dispose();
        _lifecycleGate.Dispose();
    }

    /// <summary>
    /// The LoggerMessage attribute has the logging source generator implement this partial method.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Debug, Message = "Sync request coalesced into the pending cycle. Reason=[{Reason}].")]
    private partial void LogSyncRequestCoalesced(string reason);
}
