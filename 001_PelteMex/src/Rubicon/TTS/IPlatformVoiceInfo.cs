/*
 * Describes a platform voice by its language name and whether it needs network access.
 */
namespace PelteMex.Rubicon.TTS
{
	public interface IPlatformVoiceInfo
	{
		bool RequiresNetwork { get; }

		string LanguageName { get; }
	}
}
