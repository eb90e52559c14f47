using OpenTelemetry;
using OpenTelemetry.Logs;

namespace Boardmaker.InteropServices.Telemetry.ApplicationInsights;

/// <summary>
/// Applies the endpoint current on <see cref="TelemetryEndpoints"/> to each log record,
/// so its exporter sends it to that endpoint.
///
/// One exporter and pipeline serves every endpoint; an exporter fixes its endpoint when
/// it is built, so swapping endpoints means swapping records.
/// </summary>
internal sealed class TelemetryEndpointLogProcessor : BaseProcessor<LogRecord> {
	private readonly TelemetryEndpoints endpoints;
	private readonly string cloudRole;

	public TelemetryEndpointLogProcessor(TelemetryEndpoints endpoints, string cloudRole) {
		this.endpoints = endpoints;
		this.cloudRole = cloudRole;
	}

	public override void OnEnd(LogRecord data) {
		// Use marks the selection as used, so a later switch knows telemetry may already have gone
		// to it.
		ApplicationInsightsEndpoint? endpoint = endpoints.Use();
		// Before Configure there is no selection, and the record passes through untagged.
		if (endpoint is null) {
			return;
		}

		List<KeyValuePair<string, object?>> attributes =
			data.Attributes is null ? new(3) : new(data.Attributes);
		attributes.Add(new("microsoft.instrumentation_key", endpoint.InstrumentationKey));
		attributes.Add(new("microsoft.ingestion_endpoint", endpoint.IngestionEndpoint));
		attributes.Add(new("microsoft.multi_endpoint_cloud_role", cloudRole));
		data.Attributes = attributes;
	}
}
