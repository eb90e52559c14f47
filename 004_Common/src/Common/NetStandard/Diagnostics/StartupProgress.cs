/*
 * Drives a startup splash screen from a sequence of steps. CreateChild first awaits the
 * splash-text callback with the step's description. It then registers a new child at 0 with the
 * aggregator and wraps it in a ProgressStep. Each child report yields an average that flows
 * through _aggregatedPercentage to the progress-value callback. Dispose finishes the aggregator
 * and logs total time, step count and managed memory.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Common.NetStandard.Diagnostics;

public sealed class StartupProgress : IDisposable
{
    // Aggregated progress from all child progress steps.
    // Every child has value between 0.0 and 1.0 where 1 means that we are ready.
    // So aggregated is sum of all child values divided by number of children.
    private readonly ProgressAggregator<double, double> _aggregatedProgress;
    private readonly Func<string, Task> _updateSplashText;
    private readonly Action<double> _updateProgressValue;
    private readonly ILogger _logger;
    private readonly long _startTime;
    private readonly Progress<double> _aggregatedPercentage;
    public StartupProgress(
        Func<string, Task> updateSplashText,
        Action<double> updateProgressValue,
        int expectedStepCount, ILogger logger)
    {
        // A positive count also keeps the averaging divisor at least 1, so no division by zero
        // occurs before any child exists.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(expectedStepCount, 0, nameof(expectedStepCount));
        _updateSplashText = updateSplashText;
        _updateProgressValue = updateProgressValue;
        _logger = logger;
        _startTime = Stopwatch.GetTimestamp();

        _aggregatedPercentage = new();
        _aggregatedPercentage.ProgressChanged += Percentage_ProgressChanged;
        // Dividing by the larger of the expected and actual counts keeps early values low. With 4
        // expected steps and children at 1.0 and 0.5, the result is 1.5 / 4 = 0.375. If 5 children
        // exist, the divisor becomes 5.
        _aggregatedProgress = new(_aggregatedPercentage, values => values.Sum(v => v) / Math.Max(expectedStepCount, values.Count())
                    );
    }

    /// <summary>
    /// Builds an instance that sends step descriptions to the Debug log and ignores progress
    /// values, for callers without a splash screen.
    /// </summary>
    public static StartupProgress NoProgress(ILogger? logger = null) => new(s =>
    {
        logger?.LogDebug(s);
        return Task.CompletedTask;
    }, _ => { }, 1, logger ?? NullLogger.Instance);

    private void Percentage_ProgressChanged(object? sender, double e) => _updateProgressValue(e);

    public async Task<ProgressStep> CreateChild(string description)
    {
        await _updateSplashText(description);
        var child = _aggregatedProgress.CreateChild(0);
        return new(description, child, _logger);
    }
    public void Dispose()
    {
        var stepCount = _aggregatedProgress.Finish(1.0);
        _aggregatedPercentage.ProgressChanged -= Percentage_ProgressChanged;

        // Integer division truncates to whole megabytes, so 157,286,400 bytes reports 150.
        var fullMemory = GC.GetTotalMemory(false) / 1024L / 1024L;
        var dur = Elapsed.TotalSeconds(_startTime);
        _logger.LogInformation("StartupProgress: Total of {ElapsedSeconds:0.00}s in {StepCount} steps, memory {MB:N0} MB.",
            dur, stepCount, fullMemory);
    }
}
