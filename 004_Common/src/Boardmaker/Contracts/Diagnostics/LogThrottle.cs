/*
 * Rate-limits log output per key: ShouldLog returns true at most once per window for each key, and
 * a lock guards the shared map of last-logged tick counts.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Boardmaker.Contracts.Diagnostics;

public sealed class LogThrottle
{
    private readonly long _windowMilliseconds;
    private readonly Lock _ticksLock;
    private readonly Dictionary<string, long> _lastLoggedTicks;

    public LogThrottle(TimeSpan window)
    {
        _windowMilliseconds = (long)window.TotalMilliseconds;
        _ticksLock = new();
        _lastLoggedTicks = [];
    }

    public bool ShouldLog(string key)
    {
        long tickCount = Environment.TickCount64;

        using (Lock.Scope scope = _ticksLock.EnterScope())
        {
            // Only a permitted call records its time, so suppressed calls don't extend the window.
            // With a 1 s window, calls at 0, 600 and 1000 ms give true, false, true.
            if (_lastLoggedTicks.TryGetValue(key, out long lastTickCount) &&
                tickCount - lastTickCount < _windowMilliseconds)
                return false;

            _lastLoggedTicks[key] = tickCount;
            return true;
        }
    }
}
