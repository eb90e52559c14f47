using Azure.Core.Pipeline;
using Azure.Monitor.OpenTelemetry.Exporter;
using Common.NetStandard;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using OpenTelemetry;
using OpenTelemetry.Logs;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using RubiconInterface.Http.BritezaHttpClient;
using System.Net;

namespace Boardmaker.InteropServices.Telemetry.ApplicationInsights;

public static class ApplicationInsightsLoggingExtensions
{
    public static ILoggingBuilder AddApplicationInsights(this ILoggingBuilder logging,
        ApplicationInsightsEndpoint fallbackEndpoint, ITelemetryEndpointStore endpointStore,
        LogLevel minimumLevel, IProductInfo productInfo, string storageDirectory)
    {
        // Choose the transmission endpoint per item from the identifier the telemetry carries, rather
        // than one destination fixed when the pipeline is built, because the endpoint is a value an
        // organisation controls and can change after logging is set up.
        // Set before the exporter below is constructed, because the switch is read once there.
        AppContext.SetSwitch(MultiEndpointRoutingSwitch, true);

        var context = TelemetryContext.Shared;
        var endpoints = TelemetryEndpoints.Shared;
        endpoints.Configure(fallbackEndpoint, endpointStore);

        var resource = ResourceBuilder.CreateEmpty()
            // Having the serviceName as the bundle identifier allows us to filter by the bundle.
            .AddService(
                serviceName: productInfo.Name,
                serviceVersion: productInfo.Version,
                autoGenerateServiceInstanceId: false,
                serviceInstanceId: context.SessionId
            );

        // The processors run in the order they are added, so the context stamp is applied before
        // endpoint selection and both before export.
        logging.Services.AddOpenTelemetry()
            .WithLogging(logs => logs
                    .SetResourceBuilder(resource)
                    // Stamped on the log before the exporter's own logger processor copies it
                    // out for that logger name, so the change is sent rather than discarded.
                    .AddProcessor(new TelemetryContextLogProcessor(context,
                        TelemetryDeviceInfo.DeviceModel, TelemetryDeviceInfo.OsDescription))
                    .AddProcessor(new TelemetryEndpointLogProcessor(endpoints, productInfo.Name))
                    .AddAzureMonitorLogExporter(o =>
                    {
                        // The fallback is the only endpoint the exporter is built with. Other
                        // endpoints are chosen per item by the endpoint processors.
                        o.ConnectionString = fallbackEndpoint.ToConnectionString();

                        // The handler sends through whatever network settings are current, so they
                        // can arrive after the exporter is built.
                        o.Transport = new HttpClientTransport(new NetworkSettingsMessageHandler());
                        // Items that fail to send are persisted here and retried later, including
                        // the 503 responses returned before network settings exist.
                        o.StorageDirectory = storageDirectory;

                        // Every trace and log is kept; nothing is rate-limited or sampled away.
                        o.TracesPerSecond = null;
                        o.SamplingRatio = 1.0f;
                        o.EnableTraceBasedLogsSampler = false;

                        o.EnableLiveMetrics = false;
                        o.EnableStandardMetrics = false;
                        o.EnablePerformanceCounters = false;
                    }),
                options => { options.IncludeFormattedMessage = true; })
            .WithTracing(tracing =>
            {
                tracing.SetResourceBuilder(resource);
                tracing.AddSource(nameof(Boardmaker));

                // Traces are processed and exported only when Information or lower is enabled;
                // otherwise the tracer provider has no exporter.
                if (minimumLevel <= LogLevel.Information)
                {
                    tracing.AddProcessor(new TelemetryContextActivityProcessor(context,
                        TelemetryDeviceInfo.DeviceModel, TelemetryDeviceInfo.OsDescription));
                    tracing.AddProcessor(new TelemetryEndpointActivityProcessor(endpoints, productInfo.Name));

                    tracing.AddAzureMonitorTraceExporter(o =>
                    {
                        o.ConnectionString = fallbackEndpoint.ToConnectionString();

                        // The handler sends through whatever network settings are current, so they
                        // can arrive after the exporter is built.
                        o.Transport = new HttpClientTransport(new NetworkSettingsMessageHandler());
                        o.StorageDirectory = storageDirectory;

                        // Every trace and log is kept; nothing is rate-limited or sampled away.
                        o.TracesPerSecond = null;
                        o.SamplingRatio = 1.0f;
                        o.EnableTraceBasedLogsSampler = false;

                        o.EnableLiveMetrics = false;
                        o.EnableStandardMetrics = false;
                        o.EnablePerformanceCounters = false;
                    });
                }
            });

        // Stored before the filters are added, because they read this value.
        MinimumLevel = minimumLevel;
        return logging.AddApplicationInsightsFilters();
    }

    internal const string MultiEndpointRoutingSwitch = "Azure.Monitor.OpenTelemetry.EnableMultiEndpointRouting";

    private static LogLevel MinimumLevel = LogLevel.Information;

    /// <summary>
    /// Any category starting with these prefixes is set to None for the OpenTelemetry provider
    /// only; other logging providers still receive it.
    /// </summary>
    internal static readonly string[] ExcludedCategories =
    [
        // A misbehaving object being recorded calls its representation
        // within a log call, that call becomes another activity, that activity
        // is recorded, and an error is logged because the lookup fails.
        // So no activity produced by the object that hosts it.
        typeof(TelemetryInteropService).Namespace!,

        // HttpClient logs every request's URL, which ships the request URL to a
        // third-party and largely duplicates the spans the client already emits.
        "System.Net.Http",
    ];

    public static ILoggingBuilder AddApplicationInsightsFilters(this ILoggingBuilder logging)
    {
        logging.AddFilter<OpenTelemetryLoggerProvider>(null, MinimumLevel);

        foreach (var category in ExcludedCategories)
            logging.AddFilter<OpenTelemetryLoggerProvider>(category, LogLevel.None);

        // Added after the exclusions, so custom events still pass at Information even though their
        // category is under the excluded namespace.
        logging.AddFilter<OpenTelemetryLoggerProvider>(ApplicationInsightsCustomEvents.CategoryName,
            LogLevel.Information);
        return logging;
    }

    /// <summary>
    /// Registered once deployment settings are known, since the proxy, certificate and cache behaviour
    /// all live there. The payload sent is unchanged and goes to the endpoint named on the item.
    /// </summary>
    public static void AttachNetworkSettings(HttpApiClientSettings settings) =>
        NetworkSettingsMessageHandler.Attach(settings);
}

/// <summary>
/// The handler on the transport proxies to <see cref="NetworkSettingsMessageHandler.Invoker"/> rather than to a fixed pipeline, so
/// the network configuration can arrive after the tracer provider has been built.
/// </summary>
internal sealed class NetworkSettingsMessageHandler : HttpMessageHandler
{
    // How long a replaced pipeline gets to finish requests already in flight before it is disposed.
    private static readonly TimeSpan RetiredHandlerDisposeDelay = TimeSpan.FromMinutes(2);

    private static HttpApiClientSettings? Settings;
    private static readonly Lock Gate = new();
    /// <summary>
    /// Volatile, so a send on any thread sees the newest pipeline without taking the lock.
    /// </summary>
    private static volatile HttpMessageInvoker? Invoker;

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Before settings are available there is nothing to send with. A successful 2xx response
        // tells the exporter its items were ingested and deletes them, so failing gets them sent later.
        var invoker = Invoker;
        return invoker != null
            ? invoker.SendAsync(request, cancellationToken)
            : Task.FromResult(new HttpResponseMessage(HttpStatusCode.ServiceUnavailable) { RequestMessage = request });
    }

    /// <summary>
    /// Takes the given settings (dropping any earlier ones), builds a pipeline from them and rebuilds
    /// it whenever they are invalidated.
    /// </summary>
    public static void Attach(HttpApiClientSettings settings)
    {
        using var _ = Gate.EnterScope();
        if (Settings != null)
            Settings.HttpClientSettingsInvalidatedEvent -= OnSettingsInvalidated;
        Settings = settings;
        Settings.HttpClientSettingsInvalidatedEvent += OnSettingsInvalidated;
        ReplaceInvoker();
    }

    private static void OnSettingsInvalidated(bool invalidateNow)
    {
        using var _ = Gate.EnterScope();
        ReplaceInvoker();
    }

    private static void ReplaceInvoker()
    {
        var retired = Invoker;
        // The new pipeline is published before the old one is retired, so there is always a
        // pipeline available for sends.
        Invoker = new HttpMessageInvoker(new HttpApiMessageHandler(Settings, new AnonymousHeaderBuilder()), disposeHandler: true);

        if (retired != null)
            Task.Delay(RetiredHandlerDisposeDelay).ContinueWith(_ => retired.Dispose(), TaskScheduler.Default);
    }

    /// <summary>
    /// Keeps the service's own headers off requests to the telemetry endpoint.
    /// </summary>
    private sealed class AnonymousHeaderBuilder : HttpApiHeaderBuilder
    {
        protected override bool UseServiceHeaders(Uri requestUri, HttpApiClientSettings httpApiClientSettings) => false;
    }
}
