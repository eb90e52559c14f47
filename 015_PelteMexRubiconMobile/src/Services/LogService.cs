/*
 * Forwards each severity-level call to the injected Microsoft.Extensions.Logging logger, adding
 * the caller-supplied file name in front of every message. All six public methods share one
 * formatting helper, so messages look the same at every level.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Mobile.Services;

public class LogService : ILogService
{
    private readonly ILogger<LogService> _logger;

    public LogService(ILogger<LogService> logger)
    {
        _logger = logger;
        logger.LogDebug("LogService created with logger.");
    }

    public void LogTrace(string fileName, string message)
    {
        _logger.LogTrace(FormatLogMessage(fileName, message));
    }

    public void LogDebug(string fileName, string message)
    {
        _logger.LogDebug(FormatLogMessage(fileName, message));
    }

    public void LogInformation(string fileName, string message)
    {
        _logger.LogInformation(FormatLogMessage(fileName, message));
    }

    public void LogWarning(string fileName, string message)
    {
        _logger.LogWarning(FormatLogMessage(fileName, message));
    }

    public void LogError(string fileName, string message)
    {
        _logger.LogError(FormatLogMessage(fileName, message));
    }

    public void LogCritical(string fileName, string message)
    {
        _logger.LogCritical(FormatLogMessage(fileName, message));
    }

    /// <summary>
    /// Joins the two parts with a pipe, so ("Main.cs", "started") becomes "Main.cs|started". A null
    /// part becomes empty text in the interpolation.
    /// </summary>
    static string FormatLogMessage(string fileName, string message) => $"{fileName}|{message}";
}
