using Autofac;
using Boardmaker.InteropServices.Telemetry.ApplicationInsights;
using RubiconInterface.Http.BritezaHttpClient;

namespace Boardmaker.InteropServices.Telemetry.IoC;

public class TelemetryModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Singletons, so the service, the custom events and the memory caches are shared by every
        // caller.
        builder.RegisterType<TelemetryInteropService>().AsSelf().SingleInstance();
        builder.RegisterType<ApplicationInsightsCustomEvents>().AsSelf().SingleInstance();

        // Resolving the tracer provider is what constructs it, so the first OpenTelemetry activity
        // does not carry the work of building the trace pipeline with it.
        builder.RegisterBuildCallback(scope =>
        {
            // Network settings are attached first, so the transport has a pipeline before the
            // tracer provider starts exporting.
            ApplicationInsightsLoggingExtensions.AttachNetworkSettings(scope.Resolve<HttpApiClientSettings>());
            scope.ResolveOptional<OpenTelemetry.Trace.TracerProvider>();
        });
    }
}
