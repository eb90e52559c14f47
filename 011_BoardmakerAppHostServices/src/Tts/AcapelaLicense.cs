namespace Boardmaker.AppHostServices.Tts;

internal static class AcapelaLicense
{
	// Acapela runtime SDK license credentials.
	internal const uint SdkUserId = 0;
	/// <summary>
	/// Zero values here leave the credentials unset until real ones are supplied at build.
	/// </summary>
	internal const uint SdkPassword = 0;

	/// <summary>
	/// Placeholder token; used together with SdkUserId and SdkPassword.
	/// </summary>
	internal const string SdkLicense = "<ACAPELA_SDK_LICENSE>";
}
