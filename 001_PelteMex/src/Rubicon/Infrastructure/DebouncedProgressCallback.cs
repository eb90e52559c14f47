using System;
using System.Diagnostics;

namespace PelteMex.Rubicon.Infrastructure
{
    /// <summary>
    /// Passes on at most one report per interval, on the reporting thread, so an exception thrown
    /// by the callback reaches the reporter; a report that arrives too soon is held until the next
    /// one passes or <see cref="FlushLastReport"/> delivers it. Once disposed it passes on nothing.
    /// </summary>
    public class DebouncedProgressCallback<T> : IProgress<T>, IDisposable
    {
        private readonly long _intervalTicks;
        private readonly Action<T> _callback;
        private readonly object _sync = new();
        private long _lastReport;
        private bool _hasPending;
        private bool _disposed;
        private T _pending;

        public DebouncedProgressCallback(int intervalMilliseconds, Action<T> callback)
        {
            _intervalTicks = intervalMilliseconds * Stopwatch.Frequency / 1000;
            _callback = callback;
            _lastReport = Stopwatch.GetTimestamp() - _intervalTicks;
        }

        public void Report(T value)
        {
            lock (_sync)
            {
                if (_disposed)
                    return;
                var now = Stopwatch.GetTimestamp();
                if (now - _lastReport < _intervalTicks)
                {
                    _pending = value;
                    _hasPending = true;
                    return;
                }
                _lastReport = now;
                _hasPending = false;
                _pending = default;
            }
            _callback(value);
        }

        public void FlushLastReport()
        {
            T value;
            lock (_sync)
            {
                if (_disposed || !_hasPending)
                    return;
                value = _pending;
                _hasPending = false;
                _pending = default;
                _lastReport = Stopwatch.GetTimestamp();
            }
            _callback(value);
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
                _hasPending = false;
                _pending = default;
            }
        }
    }
}
