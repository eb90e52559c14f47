/*
 * Adds Application Insights logging using a fixed connection string, a Warning level, a buffer
 * folder named telemetry under the app cache, and an endpoint store kept in MAUI Preferences.
 */
using Boardmaker.InteropServices.Telemetry.ApplicationInsights;
using Common.NetStandard;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace Boardmaker.AppHostServices.Telemetry;

public static class ApplicationInsightsLoggingBuilderExtensions
{
    public static ILoggingBuilder AddApplicationInsights(this ILoggingBuilder logging)
    {
        var configured = ApplicationInsightsEndpoint.TryParse(
            "InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint=https://telemetry.example/");
        var store = new PreferencesTelemetryEndpointStore();
        var bufferDirectory = Path.Combine(FileSystem.CacheDirectory, "telemetry");
        // This calls the five-parameter overload, not itself; the shared method name does not make
        // it recursive.
        return logging.AddApplicationInsights(configured, store, LogLevel.Warning, new ProductInfo(), bufferDirectory);
    }
}

/// <summary>
/// Persists a resolved telemetry endpoint in the app preferences.
/// </summary>
internal sealed class PreferencesTelemetryEndpointStore : ITelemetryEndpointStore
{
    /// <summary>
    /// Changing this key makes Load return null for values saved under the old key.
    /// </summary>
    internal const string PreferenceKey = "Boardmaker.Telemetry.v1|production|endpoint";

    public string? Load()
    {
        return Preferences.Default.Get<string?>(PreferenceKey, null);
    }

    public void Save(string connectionString)
    {
        Preferences.Default.Set(PreferenceKey, connectionString);
    }
}
