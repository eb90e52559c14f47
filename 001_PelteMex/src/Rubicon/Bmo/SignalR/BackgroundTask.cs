using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Bmo.SignalR;

/// <summary>
/// Waits out in-flight background work during disposal, for a bounded time, and logs how that
/// work ended: by throwing, by outlasting the wait, or by throwing after it was abandoned.
/// </summary>
internal static partial class BackgroundTask
{
    /// <summary>
    /// How long a disposer waits for in-flight background work before abandoning it.
    /// </summary>
    internal static readonly TimeSpan DrainTimeout = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Reads the pending task under the same lock its writer uses, so the task drained is the
    /// latest one set, then waits outside the lock so the writer is never blocked for the drain.
    /// </summary>
    internal static Task DrainAsync(object gate, Func<Task?> read, string subject, ILogger logger)
    {
        Task? pending;
        lock (gate)
        {
            pending = read();
        }
        return DrainAsync(pending, subject, logger);
    }

    internal static async Task DrainAsync(Task? pending, string subject, ILogger logger)
    {
        // No work in flight, so there is nothing to wait for or log.
        if (pending == null)
        {
            return;
        }
        try
        {
            // WaitAsync bounds only this wait; the work itself keeps running past the timeout.
            await pending.WaitAsync(DrainTimeout).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Reading the exception observes it, so it is not reported as unobserved later.
            if (pending.Exception is { } thrown)
            {
                // The work has already stopped, so a throw is logged rather than rethrown, and
                // disposal carries on.
                LogEndedByThrowing(logger, subject, thrown.GetBaseException());
            }
            else if (!pending.IsCompleted)
            {
                // The wait timed out while the work is still running.
                LogAbandoned(logger, subject, DrainTimeout.TotalSeconds);
                // Logs the abandoned work's failure should it throw after disposal has returned.
                _ = pending.ContinueWith(abandoned => LogAbandonedThenThrew(logger, subject, abandoned.Exception!.GetBaseException()),
                    CancellationToken.None,
                    TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
            }
        }
    }

    /// <summary>
    /// TimeoutSeconds is formatted with no decimals, so the two-second timeout reads as "2s".
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "{Subject} did not finish within {TimeoutSeconds:N0}s of disposal; abandoning it so teardown can finish.")]
    private static partial void LogAbandoned(ILogger logger, string subject, double timeoutSeconds);

    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "{Subject} ended by throwing rather than by returning. Teardown carried on, since it has stopped either way.")]
    private static partial void LogEndedByThrowing(ILogger logger, string subject, Exception exception);

    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "{Subject} ended by throwing, after teardown had abandoned it. Teardown had already finished by then.")]
    private static partial void LogAbandonedThenThrew(ILogger logger, string subject, Exception exception);
}
