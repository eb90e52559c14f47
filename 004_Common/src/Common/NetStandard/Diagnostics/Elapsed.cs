using System.Diagnostics;

namespace Common.NetStandard.Diagnostics;

/// <summary>
/// Helper class for calculating elapsed time in seconds or milliseconds.
/// Just because writing Stopwatch.GetTimestamp() and ... is annoying.
/// Use static methods are ended with Milliseconds or TotalSeconds respectively.
/// </summary>
public static class Elapsed
{
    /// <summary>
    /// Gets the elapsed time since the specified start timestamp in milliseconds.
    /// </summary>
    /// <param name="startTimestamp">The timestamp marking the start of the interval, as returned by Stopwatch.GetTimestamp().</param>
    /// <returns>The elapsed time, in milliseconds, between the specified timestamp and the current time.</returns>
    public static double Milliseconds(long startTimestamp)
    {
        // Difference in raw Stopwatch ticks; dividing by Frequency turns it into seconds before
        // scaling to milliseconds.
        var lapsed = Stopwatch.GetTimestamp() - startTimestamp;
        // The cast to double keeps fractions, since integer division would truncate anything under
        // one second to zero.
        var timeSpan = lapsed / (double)Stopwatch.Frequency;
        // For example 2,500,000 ticks at a frequency of 10,000,000 gives 0.25 s, returned as 250.0
        // ms.
        return timeSpan * 1000.0;
    }
    /// <summary>
    /// Gets the total number of seconds elapsed since the specified starting timestamp.
    /// </summary>
    /// <remarks>Use this method to measure elapsed time intervals in seconds, such as for profiling or
    /// monitoring code execution duration.</remarks>
    /// <param name="startTimestamp">The timestamp, in Stopwatch ticks, marking the start of the elapsed time measurement. Must be a value
    /// previously obtained from Stopwatch.GetTimestamp().</param>
    /// <returns>The elapsed time, in seconds, between the specified starting timestamp and the current time.</returns>
    public static double TotalSeconds(long startTimestamp) => Stopwatch.GetElapsedTime(startTimestamp).TotalSeconds;
}
