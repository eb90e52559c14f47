namespace Boardmaker.InteropServices.Telemetry.ApplicationInsights;

/// <summary>
/// Stores an Application Insights connection string.
/// </summary>
public interface ITelemetryEndpointStore
{
	/// <summary>The stored connection string.</summary>
	string Load();

	/// <summary>Stores the connection string.</summary>
	void Save(string connectionString);
}
