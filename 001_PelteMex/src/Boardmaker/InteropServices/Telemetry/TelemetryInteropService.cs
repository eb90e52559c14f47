using System.Text.Json;
using Boardmaker.InteropServices.Telemetry.ApplicationInsights;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using OpenTelemetry.Logs;
using OpenTelemetry.Trace;

namespace Boardmaker.InteropServices.Telemetry;

/// <summary>
/// Exposed across the Rubicon proxy boundary, so its methods take and return plain strings and JSON
/// elements rather than telemetry types.
/// </summary>
[RubiconObjectProxyable]
public class TelemetryInteropService
{
    // Allow several seconds for telemetry to leave the device before sign-out discards the pipeline.
    private const int FlushTimeoutMilliseconds = 3000;

    internal const string EndpointSwitchingEvent = "Telemetry Endpoint Switching";
    internal const string EndpointSwitchedEvent = "Telemetry Endpoint Switched";

    private readonly ApplicationInsightsCustomEvents customEvents;
    private readonly IEnumerable<LoggerProvider> loggerProviders;
    private readonly IEnumerable<TracerProvider> tracerProviders;
    private readonly ILogger<TelemetryInteropService> logger;

    public TelemetryInteropService(ApplicationInsightsCustomEvents customEvents, IEnumerable<LoggerProvider> loggerProviders,
        IEnumerable<TracerProvider> tracerProviders, ILogger<TelemetryInteropService> logger)
    {
        this.customEvents = customEvents;
        this.loggerProviders = loggerProviders;
        this.tracerProviders = tracerProviders;
        this.logger = logger;
    }

    public string GetSessionId() => TelemetryContext.Shared.SessionId;

    /// <summary>
    /// Labels every piece of telemetry with this user until sign-out, or until the next sign-in replaces it.
    /// The value reaches the shared context for all logs and traces, and is stamped as the Application Insights
    /// user on each item, so telemetry from one person's sign-in are never mixed into another's.
    /// </summary>
    public void SetUser(string userId) => TelemetryContext.Shared.UserId = userId;

    /// <summary>
    /// Re-targets where telemetry is sent, e.g. because a school-hosted service supplied its own
    /// connection string. Called on every sign-in with whatever the store holds at that moment, which
    /// means a value the server has since withdrawn is already gone. Everything recorded before this
    /// call reaches the endpoint that was active when it was recorded, or the fallback for anything
    /// recorded before the store was first populated.
    /// </summary>
    public void SetConnectionString(string connectionString, string reason)
    {
        // A null connection string is a normal "nothing stored" case and selects the fallback
        // without a warning; only a non-null value that fails to parse is reported.
        var parsed = ApplicationInsightsEndpoint.TryParse(connectionString, out var problem);
        if (connectionString != null && parsed == null)
            logger.LogWarning(
                "The telemetry connection string for {Reason} is not valid, so telemetry goes to the fallback endpoint. {Problem}",
                reason, problem);

        // Selecting with null routes to the fallback. The two callbacks bracket the switch, so one
        // event is recorded while the previous endpoint is still active and the other once the new
        // one is.
        TelemetryEndpoints.Shared.Select(parsed,
            (previous, next) => customEvents.TrackEvent(
                EndpointSwitchingEvent, EndpointSwitchProperties(previous, next, reason)),
            (previous, next) => customEvents.TrackEvent(
                EndpointSwitchedEvent, EndpointSwitchProperties(previous, next, reason)));
    }

    private static Dictionary<string, string> EndpointSwitchProperties(ApplicationInsightsEndpoint previous,
        ApplicationInsightsEndpoint next, string reason)
        => new()
        {
            ["Reason"] = reason,
            ["Previous Ingestion Host"] = previous.IngestionHost,
            ["Ingestion Host"] = next.IngestionHost
        };

    /// <summary>
    /// Call at sign-out, once the telemetry belongs to the account being left. A flush is instant when
    /// there is nothing queued and bounded by its timeout when the network is slow, so sign-out never
    /// waits on the network.
    /// </summary>
    public Task Flush() => Task.Run(() =>
    {
        // Logs are flushed before traces, and each provider gets the full timeout, so the worst
        // case is the timeout multiplied by the number of providers. For example, one logger and
        // one tracer allow up to 6000 ms.
        foreach (var provider in loggerProviders)
            provider.ForceFlush(FlushTimeoutMilliseconds);
        foreach (var provider in tracerProviders)
            provider.ForceFlush(FlushTimeoutMilliseconds);
    });

    public void TrackEvent(string name, JsonElement properties, JsonElement measurements)
    {
        // An event with no usable name cannot be grouped, so it is dropped rather than sent.
        if (string.IsNullOrWhiteSpace(name))
            return;

        var eventProperties = ToProperties(properties);
        // Measurements are merged into the same string dictionary and overwrite a property with
        // the same key. For example, a measurement of 2.5 is sent as "2.5" in every culture.
        foreach (var (key, value) in ToMeasurements(measurements))
            eventProperties[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        customEvents.TrackEvent(name, eventProperties);
    }

    /// <summary>
    /// Telemetry values are either strings or numbers. Strings pass through unchanged, null values are
    /// left out, everything else keeps its JSON form so the value can be read back the way it was sent.
    /// </summary>
    internal static Dictionary<string, string> ToProperties(JsonElement element)
    {
        var result = new Dictionary<string, string>();
        if (element.ValueKind != JsonValueKind.Object)
            return result;

        foreach (var property in element.EnumerateObject())
        {
            // A duplicate name in the JSON object keeps its last value.
            switch (property.Value.ValueKind)
            {
                case JsonValueKind.String:
                    result[property.Name] = property.Value.GetString()!;
                    break;
                case JsonValueKind.Undefined:
                case JsonValueKind.Null:
                    break;
                default:
                    // Numbers, booleans, arrays and objects keep their raw JSON text. For example,
                    // true becomes "true" and [1,2] becomes "[1,2]".
                    result[property.Name] = property.Value.GetRawText();
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Only numbers are taken because measurements exist to be compared and aggregated. A non-numeric
    /// value is not a measurement, so it stays out rather than being stringified into one.
    /// </summary>
    internal static Dictionary<string, double> ToMeasurements(JsonElement element)
    {
        var result = new Dictionary<string, double>();
        if (element.ValueKind != JsonValueKind.Object)
            return result;

        foreach (var property in element.EnumerateObject())
        {
            if (property.Value.ValueKind != JsonValueKind.Number)
                continue;

            // NaN and infinities cannot be aggregated, and a number too large for a double is
            // skipped rather than turned into an invalid measurement.
            if (property.Value.TryGetDouble(out var value) && !double.IsNaN(value) && !double.IsInfinity(value))
                result[property.Name] = value;
        }

        return result;
    }
}
