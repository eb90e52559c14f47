using System.Threading;

using PelteMex.Rubicon.OnlineStatus;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Bmo.SignalR;

/// <summary>
/// Backstop for a SignalR connection that will not come back on its own while the machine is online.
/// Periodically checks whether the connection has been abandoned and, if so, starts it again.
/// </summary>
internal sealed partial class ConnectionWatchdog : IAsyncDisposable
{
    // Cause stamped on the recovery pass, so the watchdog's start attempts can be told apart in logs.
    internal const string Cause = "watchdog";

    /// <summary>
    /// Each pass waits this base interval plus up to the jitter below, so passes come 30 to 45
    /// seconds apart.
    /// </summary>
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan Jitter = TimeSpan.FromSeconds(15);

    private readonly SignalRConnection _connection;
    private readonly IOnlineStatusService _onlineStatus;
    private readonly ILogger _logger;
    private readonly CancellationTokenSource _cts = new();
    // Injectable so the loop can be driven by tests directly rather than waited on a real timer.
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;
    private readonly Task _loop;

    internal ConnectionWatchdog(SignalRConnection connection, IOnlineStatusService onlineStatus, ILogger logger,
        Func<TimeSpan, CancellationToken, Task>? delay = null)
    {
        _connection = connection;
        _onlineStatus = onlineStatus;
        _logger = logger;
        // Without an injected delay, the real timer is used.
        _delay = delay ?? Task.Delay;
        // Task.Run, so the whole loop runs on the thread pool and the held task covers all of it.
        _loop = Task.Run(RunAsync, CancellationToken.None);
    }

    // Exposed so the loop's run can be awaited and observed.
    internal Task Loop => _loop;

    /// <summary>
    /// One recovery pass, exposed so tests can drive exactly one without the timer. While online
    /// and the connection is abandoned, starts it once.
    /// </summary>
    internal async Task RecoverIfAbandonedAsync()
    {
        // Offline, a start attempt would only fail, and a connection that is not abandoned is left
        // to its own reconnect logic.
        if (!_onlineStatus.IsOnline || !_connection.IsAbandoned)
        {
            return;
        }
        LogRecovering();
        await _connection.StartAsync(Cause).ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelled before the drain so the loop's delay wakes at once instead of running out its
        // interval.
        await _cts.CancelAsync().ConfigureAwait(false);
        // The delay wakes on the token cancelled above, so the drain is bounded.
        await BackgroundTask.DrainAsync(_loop, "The watchdog loop", _logger).ConfigureAwait(false);
        // Disposed only after the drain, so the loop never reads a disposed token source while it
        // is still running.
        _cts.Dispose();
    }

    private async Task RunAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                await _delay(JitteredInterval(), _cts.Token).ConfigureAwait(false);
                // Checked again after the delay, since the token may be cancelled just as the
                // delay completes.
                if (!_cts.IsCancellationRequested)
                {
                    await RecoverIfAbandonedAsync().ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (_cts.IsCancellationRequested)
            {
                // A cancellation only ends the loop when disposal asked for it; any other
                // cancellation falls to the handler below and the loop goes on.
                break;
            }
            catch (Exception ex)
            {
                // A failed recovery must not end the loop; the next pass tries again.
                LogPassFailed(ex);
            }
        }
    }

    // Jitter so clients starting together do not connect in lockstep.
    private static TimeSpan JitteredInterval() => Interval + TimeSpan.FromMilliseconds(Random.Shared.Next((int)Jitter.TotalMilliseconds));

    // The pass that found an abandoned connection is logged; passes that found nothing are not.

    [LoggerMessage(Level = LogLevel.Debug, Message = "SignalR watchdog found an abandoned push path while online; recovering.")]
    private partial void LogRecovering();

    [LoggerMessage(Level = LogLevel.Debug, Message = "SignalR watchdog pass failed; retrying on the next pass.")]
    private partial void LogPassFailed(Exception exception);
}
