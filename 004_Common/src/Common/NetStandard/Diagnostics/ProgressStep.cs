/*
 * Represents one timed unit of work that forwards fractional progress to a parent reporter. When
 * disposed, it marks itself complete and logs its duration at Debug level. The start timestamp is
 * taken in the constructor, so the logged time spans creation to Dispose.
 */
using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Common.NetStandard.Diagnostics;

public sealed partial class ProgressStep : IProgress<double>, IDisposable
{
    public ProgressStep(string description, IProgress<double> progress, ILogger logger)
    {
        _progress = progress;
        _logger = logger;
        _startTimestamp = Stopwatch.GetTimestamp();
        Description = description;
    }

    private readonly IProgress<double> _progress;
    private readonly ILogger _logger;
    private readonly long _startTimestamp;
    public string Description { get; }
    public void Report(double value)
    {
        // Values outside 0..1 throw before reaching the parent, which keeps sums built from child
        // values in range.
        ArgumentOutOfRangeException.ThrowIfLessThan(value, 0);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(value, 1);

        _progress.Report(value);
    }

    public void Dispose()
    {
        // Reporting 1.0 here means a step used in a using block counts as finished even if its
        // work never reported completion.
        Report(1.0);

        // The check avoids computing elapsed time when Debug logging is off.
        if (_logger.IsEnabled(LogLevel.Debug))
        {
            LogStepTime(_logger, Elapsed.TotalSeconds(_startTimestamp), Description);
        }
    }

    [LoggerMessage(
        EventId = 1,
        Level = LogLevel.Debug,
        Message = "ProgressStep: {ElapsedSeconds:0.00} s - {Description}")]
    private static partial void LogStepTime(ILogger logger, double elapsedSeconds, string description);
}
