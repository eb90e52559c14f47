using NLog;
using NLog.Config;
using NLog.Filters;
using NLog.Targets;
using System.Diagnostics;

namespace Boardmaker.AppHostBase.Logging;

/// <summary>
/// Sets up NLog file targets for the dotnet, JS and diagnostics output, plus a debugger target or a
/// trace listener depending on whether a debugger is attached.
/// </summary>
public static class NLogFileLogging
{
    // Log line format to make parsing easier.
    // Pipe '|' delimited fields:
    //      Timestamp
    //      Log Level
    //      Thread Id
    //      Logger Name
    //      Log Message
    //      Exception
    private const string LogFileLayout = "${longdate}|${pad:padding=-5:inner=${level:uppercase=true}}|${pad:padding=2:inner=${threadid}}|${logger}|${message}|${exception:format=toString,stackTrace}";

    // Layout used by the debugger target,
    // intentionally aligned with the existing log file layout to make parsing the two formats easier and more consistent.
    private const string DebugLayout = "${pad:padding=-5:inner=${level:uppercase=true}}|${pad:padding=2:inner=${threadid}}|${logger}|${message}|${exception:format=toString,stackTrace}";

    // When logging from non NLog sources,
    // redirect to the system target if a debugger is attached, otherwise use our NLog listener.
    private const bool RedirectNlogRecordsToDebugWrite = true;

    internal const string DiagnosticsLoggerName = "DiagnosticsLogger";

    public static void Configure(string logsPath, string jsLoggerName)
    {
        // Loggers in this set are kept out of dotnet.log because they have their own files.
        HashSet<string> specialLoggers = [DiagnosticsLoggerName, jsLoggerName];

        if (!Directory.Exists(logsPath))
        {
            Directory.CreateDirectory(logsPath);
        }

        LoggingConfiguration config = new();

        LogLevel dotnetLogLevel = LogLevel.Warn;
        LogLevel jsLogLevel = LogLevel.Warn;

        // Dedicated dotnet log file for all loggers except JS logger (and diagnostics logger),
        // so that these messages don't mix with other kinds of messages and become easier to parse with monitoring tools.
        FileTarget dotnetTarget = config.AddFileTarget("dotnetTarget", logsPath, "dotnet.log");

        // The "*" pattern matches every logger, so the filter is what keeps the JS and diagnostics
        // loggers out of dotnet.log.
        config.AddRule(dotnetTarget, "*", new WhenMethodFilter(logEvent => specialLoggers.Contains(logEvent.LoggerName)
                                                                          ? FilterResult.Ignore      // Skip all JS template loggers and diagnostics loggers
                                                                          : FilterResult.Log),
                dotnetLogLevel);

        // Only the logger named jsLoggerName reaches js.log.
        FileTarget jsTarget = config.AddFileTarget("jsTarget", logsPath, "js.log");

        // Dedicated log file for JS Logger so that these messages don't mix with other kinds of messages
        // and become easier to parse with monitoring tools.
        config.AddRule(jsTarget, jsLoggerName, null, jsLogLevel);

        // Diagnostic target for unexpected runtime diagnostics that are not tied to a specific NLog logger.
        jsTarget = config.AddFileTarget("diagnosticsTarget", logsPath, "diagnostics.log");

        // The JS log level is reused for the diagnostics file, so trace Debug and Trace output is
        // dropped there unless that level is lowered.
        config.AddRule(jsTarget, DiagnosticsLoggerName, null, jsLogLevel);

        if (Debugger.IsAttached)
        {
            // If we have a debugger attached use the debugger target.
            config.AddDebuggerTarget(LogLevel.Trace);
        }
        else
        {
            // Without a debugger, System.Diagnostics.Trace output is routed through NLog into
            // diagnostics.log.
            Trace.Listeners.Add(new NLogTraceListener() { Name = DiagnosticsLoggerName });
        }

        // An existing configuration is kept, so calling this again does not replace it. The
        // targets built above are then discarded.
        LogManager.Configuration ??= config;
        LogManager.GetCurrentClassLogger().Info("Logging Started. LogsPath={LogsPath}", logsPath);
    }

    private static void AddDebuggerTarget(this LoggingConfiguration config, LogLevel logLevel)
    {
        DebugSystemTarget debuggerTarget = new("DebuggerTarget") { Layout = DebugLayout };

        config.AddTarget(debuggerTarget);
        // Every logger at Trace and above goes to the debugger, with no filter for the special
        // loggers.
        config.LoggingRules.Add(new LoggingRule("*", logLevel, debuggerTarget));
    }

    private static FileTarget AddFileTarget(this LoggingConfiguration config, string targetName, string logsPath, string logFilename)
    {
        // The file is archived daily or when it passes about 10 MB. The suffix is the date and
        // then a two-digit sequence, for example dotnet_20240101_00.log, and at most 7 archives
        // are kept per file.
        FileTarget target = new(targetName)
        {
            FileName = Path.Combine(logsPath, logFilename),
            Layout = LogFileLayout,

            ArchiveSuffixFormat = "_{1:yyyyMMdd}_{0:00}",
            ArchiveEvery = FileArchivePeriod.Day,
            ArchiveAboveSize = 10_000_000,
            MaxArchiveFiles = 7
        };

        config.AddTarget(target);
        return target;
    }

    private static void AddRule(this LoggingConfiguration config, Target target, string loggerPattern
                                            , Filter? filter, LogLevel logLevel)
    {
        LoggingRule rule = new(loggerPattern, logLevel, target);

        if (filter is not null)
        {
            rule.Filters.Add(filter);
        }

        config.LoggingRules.Add(rule);
    }
}
