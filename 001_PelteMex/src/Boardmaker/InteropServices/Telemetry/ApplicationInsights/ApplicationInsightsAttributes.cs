namespace Boardmaker.InteropServices.Telemetry.ApplicationInsights;

/// <summary>
/// Attribute keys understood by the Azure Monitor / Application Insights exporter, per
/// https://learn.microsoft.com/azure/azure-monitor/app/opentelemetry-add-modify.
/// </summary>
internal static class ApplicationInsightsAttributes
{
	/// <summary>Anonymous user id.</summary>
	internal const string UserId = "enduser.pseudo.id";

	/// <summary>Anonymous session id.</summary>
	internal const string SessionId = "microsoft.session.id";

	/// <summary>Device model.</summary>
	internal const string DeviceModel = "ai.device.model";

	/// <summary>Operating system version.</summary>
	internal const string DeviceOsVersion = "ai.device.osVersion";

	/// <summary>Name of a custom event.</summary>
	internal const string CustomEventName = "microsoft.custom_event.name";

	/// <summary>Instrumentation key of the target resource.</summary>
	internal const string InstrumentationKey = "microsoft.instrumentation_key";

	/// <summary>Ingestion endpoint of the target resource.</summary>
	internal const string IngestionEndpoint = "microsoft.ingestion_endpoint";

	/// <summary>Cloud role for multi-endpoint export.</summary>
	internal const string CloudRole = "microsoft.multi_endpoint_cloud_role";
}
