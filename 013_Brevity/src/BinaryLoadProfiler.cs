using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Brevity.Diagnostics;

/// <summary>
/// Adds up the time and count of named sections of a load (Track returns a scope that times one
/// section until disposed). Scopes may be tracked from several threads at once.
/// </summary>
internal sealed class BinaryLoadProfiler
{
    internal sealed class Total
    {
        public long Count;
        public long Ticks;
    }

    private readonly ConcurrentDictionary<string, Total> _totals = new();

    /// <summary>Stopwatch timestamp of the profiler's creation.</summary>
    public long TotalStart { get; } = Stopwatch.GetTimestamp();

    public Scope Track(string name) => new Scope(_totals.GetOrAdd(name, _ => new Total()));

    /// <summary>One entry per section, slowest first: "name: N x, T ms", joined by "; ".</summary>
    public string ToSummary() =>
        string.Join("; ", _totals.OrderByDescending(entry => Interlocked.Read(ref entry.Value.Ticks))
            .Select(entry => $"{entry.Key}: {Interlocked.Read(ref entry.Value.Count)} x, " +
                             $"{Stopwatch.GetElapsedTime(0, Interlocked.Read(ref entry.Value.Ticks)).TotalMilliseconds:0.00} ms"));

    public sealed class Scope : IDisposable
    {
        private readonly Total _total;
        private readonly long _start = Stopwatch.GetTimestamp();
        private int _disposed;

        internal Scope(Total total) => _total = total;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;
            Interlocked.Add(ref _total.Ticks, Stopwatch.GetTimestamp() - _start);
            Interlocked.Increment(ref _total.Count);
        }
    }
}
