using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Mobile.Services;

/// <summary>
/// Whether the page's UI is up. The page calls <see cref="SetReady"/> once the board is rendered;
/// a timeout set by the host counts as ready too, so waiting work is never left behind.
/// </summary>
[RubiconObjectProxyable]
public class UIStateService
{
    private static readonly object Sync = new();
    private static List<Action> _whenReady = [];
    private static Timer? _timeout;

    public static bool IsReady { get; private set; }

    /// <summary>
    /// Runs the action now when ready, otherwise once ready, in the order queued.
    /// </summary>
    public static void WhenReady(Action action)
    {
        lock (Sync)
        {
            if (!IsReady)
            {
                _whenReady.Add(action);
                return;
            }
        }

        action();
    }

    /// <summary>
    /// Counts as ready after the given time unless ready before; a later call replaces the timeout.
    /// </summary>
    public static void SetTimeout(TimeSpan timeout)
    {
        lock (Sync)
        {
            if (IsReady)
                return;

            _timeout?.Dispose();
            _timeout = new Timer(_ => MarkReady(), null, timeout, Timeout.InfiniteTimeSpan);
        }
    }

    public void SetReady()
    {
        MarkReady();
    }

    private static void MarkReady()
    {
        List<Action> whenReady;
        lock (Sync)
        {
            if (IsReady)
                return;

            IsReady = true;
            _timeout?.Dispose();
            _timeout = null;
            whenReady = _whenReady;
            _whenReady = [];
        }

        foreach (var action in whenReady)
            action();
    }
}
