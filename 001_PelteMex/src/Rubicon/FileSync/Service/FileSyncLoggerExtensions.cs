/*
 * Declares source-generated logging methods for sync results: one line per resolved item at
 * Information or Trace level, and a timing line for sync engine methods with a count of sync
 * items.
 */
using PelteMex.Rubicon.FileSync.Models;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Source-generated high-performance logging via [LoggerMessage].
/// Used by FileSyncResolver and SyncEngine.
/// </summary>
public static partial class FileSyncLoggerExtensions
{
    [LoggerMessage(EventId = 1, Level = LogLevel.Information, Message = "Resolve SynchronizationItem=[{ItemPath}]: {State}")]
    public static partial void InfoItemProcessed(this ILogger logger, string itemPath, SyncPlan state);


    /// <summary>
    /// Same message text as event 1 but at Trace level, so routine outcomes such as skipped items
    /// or upload status checks stay out of normal logs.
    /// </summary>
    [LoggerMessage(EventId = 2, Level = LogLevel.Trace, Message = "Resolve SynchronizationItem=[{ItemPath}]: {State}")]
    public static partial void TraceItemProcessed(this ILogger logger, string itemPath, SyncPlan state);


    [LoggerMessage(EventId = 3, Level = LogLevel.Trace, Message = "SyncEngine.{Method} completed in {DurationMs:N0} ms. SyncItems=[{SyncItems}]")]
    public static partial void TraceComplete(this ILogger logger, string method, double durationMs, int syncItems);
}
