namespace Boardmaker.Editor.Services.IPC;

/// <summary>
/// Implements exponential backoff with jitter for retry scenarios.
/// </summary>
internal sealed class ExponentialBackoff
{
    private readonly int _initialDelayMs;
    private readonly int _maxDelayMs;
    private int _currentDelayMs;

    /// <summary>
    /// Delays are in milliseconds; nothing checks that the initial delay is positive or below the
    /// maximum.
    /// </summary>
    public ExponentialBackoff(int initialDelayMs, int maxDelayMs)
    {
        _initialDelayMs = initialDelayMs;
        _maxDelayMs = maxDelayMs;
        _currentDelayMs = initialDelayMs;
    }

    public int CurrentDelayMs => _currentDelayMs;

    public void Reset()
    {
        _currentDelayMs = _initialDelayMs;
    }

    /// <summary>
    /// Waits for the current delay (with jitter) then doubles the delay for next retry.
    /// </summary>
    public async Task Delay(CancellationToken cancellationToken = default)
    {
        // Add jitter: ±25% of current delay
        var jitter = Random.Shared.Next(-_currentDelayMs / 4, _currentDelayMs / 4);
        // Jitter spreads retries so clients don't reconnect in lockstep; with 1000 ms the wait
        // falls between 750 and 1249 ms.
        await Task.Delay(_currentDelayMs + jitter, cancellationToken);

        // Double the delay for next retry, up to max
        _currentDelayMs = Math.Min(_currentDelayMs * 2, _maxDelayMs);
    }
}
