namespace Boardmaker.InteropServices.Telemetry;

/// <summary>
/// Who and which run the telemetry belongs to: one session id for the life of the process, and
/// the signed-in user (null until set), read by the processors as each item leaves.
/// </summary>
public sealed class TelemetryContext
{
    public static TelemetryContext Shared { get; } = new();

    private volatile string? userId;

    public string SessionId { get; } = Guid.NewGuid().ToString();

    public string? UserId
    {
        get => userId;
        set => userId = value;
    }
}
