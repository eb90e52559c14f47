/*
 * Routes System.Diagnostics Trace output into the NLog logger named
 * NLogFileLogging.DiagnosticsLoggerName. Write and WriteLine become Debug entries, and each
 * TraceEvent overload maps the trace event type to an NLog level before logging.
 */
using NLog;
using System.Diagnostics;

namespace Boardmaker.AppHostBase.Logging;

public class NLogTraceListener : TraceListener
{
    private readonly NLog.Logger _logger;

    public NLogTraceListener()
    {
        _logger = LogManager.GetLogger(NLogFileLogging.DiagnosticsLoggerName);
    }

    public override void Write(string? message)
    {
        // Each Write call becomes its own entry, because partial writes are not buffered into
        // lines. Null or empty text is dropped.
        if (!string.IsNullOrEmpty(message))
        {
            _logger.Debug(message);
        }
    }

    public override void WriteLine(string? message)
    {
        if (!string.IsNullOrEmpty(message))
        {
            _logger.Debug(message);
        }
    }

    public override void TraceEvent(
        TraceEventCache? eventCache,
        string source,
        TraceEventType eventType,
        int id,
        string? message)
    {
        // Critical maps to Fatal, Error to Error, Warning to Warn, Information to Info and Verbose
        // to Trace. Any other type, such as Start or Stop, maps to Debug.
        LogLevel nlogLevel = eventType switch
                                {
                                    TraceEventType.Critical => LogLevel.Fatal,
                                    TraceEventType.Error => LogLevel.Error,
                                    TraceEventType.Warning => LogLevel.Warn,
                                    TraceEventType.Information => LogLevel.Info,
                                    TraceEventType.Verbose => LogLevel.Trace,
                                    _ => LogLevel.Debug
                                };

        // A null message is replaced by text naming the source, so the entry is never empty.
        _logger.Log(nlogLevel, message ?? $"No message from '{source}'.");
    }
    public override void TraceEvent(
        TraceEventCache? eventCache,
        string source,
        TraceEventType eventType,
        int id,
        string? format,
        params object?[]? args)
    {
        LogLevel nlogLevel = eventType switch
        {
            TraceEventType.Critical => LogLevel.Fatal,
            TraceEventType.Error => LogLevel.Error,
            TraceEventType.Warning => LogLevel.Warn,
            TraceEventType.Information => LogLevel.Info,
            TraceEventType.Verbose => LogLevel.Trace,
            _ => LogLevel.Debug
        };

        // Arguments are passed only when at least one exists. A null format becomes an empty
        // string.
        if (args is { Length: > 0 })
        {
            _logger.Log(nlogLevel, format ?? string.Empty, args);
        }
        else
        {
            _logger.Log(nlogLevel, format ?? string.Empty);
        }
    }
}
