namespace PelteMex.AtlasCore.NetStandard.Platform;

/// <summary>
/// The eye-tracker models that gaze input runs on, by the model name the tracker reports.
/// </summary>
public static class SupportedEyeTrackerModels
{
	private static readonly HashSet<string> Models = new(StringComparer.OrdinalIgnoreCase)
	{
		"GT4",
		"GT5",
	};

	/// <summary>
	/// The name is compared without case and surrounding blanks; null or an unknown name is unsupported.
	/// </summary>
	public static bool IsSupported(string model)
	{
		return model != null && Models.Contains(model.Trim());
	}
}
