using System.Diagnostics;

namespace Boardmaker.InteropServices.Telemetry;

/// <summary>
/// The source of the app's own activities; its name is the one the tracer listens to
/// (<c>AddSource(nameof(Boardmaker))</c>).
/// </summary>
public static class TelemetryActivitySource
{
    public static ActivitySource Instance { get; } = new(nameof(Boardmaker));
}
