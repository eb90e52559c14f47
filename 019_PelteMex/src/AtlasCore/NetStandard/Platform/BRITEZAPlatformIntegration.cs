namespace PelteMex.AtlasCore.NetStandard.Platform;

/// <summary>
/// Holds the platform integration service that the host registers at start-up, for code outside
/// the container.
/// </summary>
public static class BRITEZAPlatformIntegration
{
	/// <summary>
	/// Null until Register is called.
	/// </summary>
	public static ITDXPlatformIntegrationService Service { get; private set; }

	public static void Register(ITDXPlatformIntegrationService service)
	{
		Service = service;
	}
}
