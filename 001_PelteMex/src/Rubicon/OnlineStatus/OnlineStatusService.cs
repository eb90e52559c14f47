/*
 * Holds the current online flag, which starts as online, and raises OnlineStatusChanged only when
 * SetOnlineStatus receives a value that differs from the stored one. The flag is updated and
 * logged before handlers run, so handlers that read IsOnline see the new value.
 */
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.OnlineStatus;

/// <summary>
/// Event args for online status changes.
/// </summary>
public sealed class OnlineStatusChangedEventArgs : EventArgs
{
    public OnlineStatusChangedEventArgs(bool isOnline)
    {
        IsOnline = isOnline;
    }

    public bool IsOnline { get; }
}

public class OnlineStatusService : IOnlineStatusService
{
    private readonly ILogger<OnlineStatusService> _logger;

    public OnlineStatusService(
        ILogger<OnlineStatusService> logger)
    {
        _logger = logger;
        IsOnline = true; // Default assumption; UI or host can update later.
    }

    public bool IsOnline { get; private set; }

    public event EventHandler<OnlineStatusChangedEventArgs>? OnlineStatusChanged;

    public void SetOnlineStatus(bool isOnline)
    {
        // Repeating the current value is a no-op: nothing is logged and no event is raised.
        if (IsOnline == isOnline)
        {
            return;
        }

        IsOnline = isOnline;
        _logger.LogDebug("Online status changed. IsOnline=[{IsOnline}].", isOnline);

        OnlineStatusChanged?.Invoke(this, new OnlineStatusChangedEventArgs(isOnline));
    }
}
