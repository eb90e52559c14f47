using System.Diagnostics;
using OpenTelemetry;

namespace Boardmaker.InteropServices.Telemetry.ApplicationInsights;

/// <summary>
/// Applies the endpoint current on <see cref="TelemetryEndpoints"/> to each activity,
/// so its exporter sends it to that endpoint.
///
/// One exporter and pipeline serves every endpoint; an exporter fixes its endpoint when
/// it is built, so swapping endpoints means swapping the activities.
/// </summary>
internal sealed class TelemetryEndpointActivityProcessor : BaseProcessor<Activity> {
	private readonly TelemetryEndpoints endpoints;
	private readonly string cloudRole;

	public TelemetryEndpointActivityProcessor(TelemetryEndpoints endpoints, string cloudRole) {
		this.endpoints = endpoints;
		this.cloudRole = cloudRole;
	}

	public override void OnEnd(Activity data) {
		// Use marks the selection as used, so a later switch knows telemetry may already have gone
		// to it.
		ApplicationInsightsEndpoint? endpoint = endpoints.Use();
		// Before Configure there is no selection, and the activity passes through untagged.
		if (endpoint is null) {
			return;
		}

		data.SetTag("microsoft.instrumentation_key", endpoint.InstrumentationKey);
		data.SetTag("microsoft.ingestion_endpoint", endpoint.IngestionEndpoint);
		data.SetTag("microsoft.multi_endpoint_cloud_role", cloudRole);
	}
}
