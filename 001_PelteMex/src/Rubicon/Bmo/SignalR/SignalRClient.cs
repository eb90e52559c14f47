/*
 * Keeps at most one SignalR connection, for one user, with its own watchdog, and re-raises that
 * connection's events as this client's. TryConnect builds a new connection when there is none or
 * it belongs to another user, then starts it; TryDisconnect and disposal tear it down. Every
 * connect and disconnect runs under one async lock, so they never overlap. Push activity lives in
 * a flag that raises PushSubscriptionChanged only when its value changes.
 */
using Boardmaker.Contracts;

using PelteMex.Rubicon.Bmo.Session;
using PelteMex.Rubicon.OnlineStatus;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Bmo.SignalR;

public sealed class SignalRClient : ISignalRClient, IAsyncDisposable
{
    /// <summary>
    /// Builds the connection for a user; the public constructor passes the factory's Create method.
    /// </summary>
    private readonly Func<BmoSessionUser, SignalRConnection> _createConnection;
    private readonly IOnlineStatusService _onlineStatus;
    private readonly ILogger<SignalRClient> _logger;
    private readonly ILogger _watchdogLogger;
    private readonly Func<TimeSpan, CancellationToken, Task>? _watchdogDelay;
    private SignalRConnection? _connection;
    private ConnectionWatchdog? _watchdog;
    private readonly AsyncLock _lock = new();
    /// <summary>
    /// Volatile, since connection events write it while IsPushActive reads it without the lock.
    /// </summary>
    private volatile bool _isPushActive;

    public SignalRClient(SignalRConnectionFactory connectionFactory, IOnlineStatusService onlineStatus, ILoggerFactory loggerFactory)
        : this(connectionFactory.Create, onlineStatus, loggerFactory.CreateLogger<SignalRClient>(), loggerFactory.CreateLogger<ConnectionWatchdog>())
    {
    }

    /// <summary>
    /// A null watchdog logger falls back to the client logger, and a null delay leaves each
    /// watchdog on Task.Delay.
    /// </summary>
    internal SignalRClient(Func<BmoSessionUser, SignalRConnection> createConnection, IOnlineStatusService onlineStatus,
        ILogger<SignalRClient> logger, ILogger? watchdogLogger = null, Func<TimeSpan, CancellationToken, Task>? watchdogDelay = null)
    {
        _createConnection = createConnection;
        _onlineStatus = onlineStatus;
        _logger = logger;
        _watchdogLogger = watchdogLogger ?? logger;
        _watchdogDelay = watchdogDelay;
    }

    public event EventHandler<PushSubscriptionChangedEventArgs>? PushSubscriptionChanged;
    public event EventHandler<OnlineFilesChangedEventArgs>? OnlineFilesChanged;
    public event EventHandler<UploadCompletedEventArgs>? UploadCompleted;
    public bool IsPushActive => _isPushActive;
    internal ConnectionWatchdog? Watchdog => _watchdog;
    internal Task? PendingSubscribeRetry => _connection?.PendingSubscribeRetry;

    public async Task TryConnect(BmoSessionUser user, string cause)
    {
        // The lock is held through StartAsync, so a disconnect waits for a connect in progress.
        using var _ = await _lock.LockAsync().ConfigureAwait(false);
        try
        {
            // A connection for the same user is reused and only started again.
            if (_connection == null || !_connection.IsFor(user))
            {
                // Disposing the old connection first also resets push state before the new one
                // subscribes.
                await DisposeCurrentConnectionAsync().ConfigureAwait(false);
                _connection = _createConnection(user);
                _connection.OnlineFilesChanged += OnConnectionOnlineFilesChanged;
                _connection.UploadCompleted += OnConnectionUploadCompleted;
                _connection.SubscriptionStateChanged += OnConnectionSubscriptionStateChanged;
                // Each connection gets its own watchdog, which is disposed together with it.
                _watchdog = new ConnectionWatchdog(_connection, _onlineStatus, _watchdogLogger, _watchdogDelay);
            }

            await _connection.StartAsync(cause).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Failures are logged, not rethrown; if StartAsync threw, the new connection and
            // watchdog stay in place.
            _logger.LogError(ex, "Failed to (re)connect to SignalR hub. Cause={Cause}.", cause);
        }
    }

    public async Task TryDisconnect()
    {
        using var _ = await _lock.LockAsync().ConfigureAwait(false);
        await DisposeCurrentConnectionAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// A second call finds no connection and returns at once.
    /// </summary>
    public async ValueTask DisposeAsync() => await TryDisconnect().ConfigureAwait(false);

    private async Task DisposeCurrentConnectionAsync()
    {
        if (_connection == null)
        {
            return;
        }
        // Detached before disposal, so nothing the connection raises while closing reaches this
        // client's subscribers.
        _connection.OnlineFilesChanged -= OnConnectionOnlineFilesChanged;
        _connection.UploadCompleted -= OnConnectionUploadCompleted;
        _connection.SubscriptionStateChanged -= OnConnectionSubscriptionStateChanged;
        await _connection.DisposeAsync().ConfigureAwait(false);
        _connection = null;
        if (_watchdog != null)
        {
            // The watchdog's disposal waits a bounded time for its loop.
            await _watchdog.DisposeAsync().ConfigureAwait(false);
            _watchdog = null;
        }
        // Raises PushSubscriptionChanged with false only if push was active.
        SetPushActive(false);
    }

    private void OnConnectionSubscriptionStateChanged(object? sender, PushSubscriptionChangedEventArgs e)
        => SetPushActive(e.IsPushActive);

    private void SetPushActive(bool isPushActive)
    {
        // Two true states in a row raise one event, not two.
        if (_isPushActive == isPushActive)
        {
            return; // No change: avoid notifying subscribers when nothing moved.
        }
        _isPushActive = isPushActive;
        try
        {
            // Handlers run synchronously on the thread that raised the state change.
            PushSubscriptionChanged?.Invoke(this, new PushSubscriptionChangedEventArgs { IsPushActive = isPushActive });
        }
        catch (Exception ex)
        {
            // A subscriber throwing must not propagate through the connection lifecycle.
            _logger.LogError(ex, "A push subscription change handler threw. IsPushActive={IsPushActive}.", isPushActive);
        }
    }

    /// <summary>
    /// Re-raised with this client as sender rather than the connection.
    /// </summary>
    private void OnConnectionOnlineFilesChanged(object? sender, OnlineFilesChangedEventArgs e)
        => OnlineFilesChanged?.Invoke(this, e);

    private void OnConnectionUploadCompleted(object? sender, UploadCompletedEventArgs e)
        => UploadCompleted?.Invoke(this, e);
}
