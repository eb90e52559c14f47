/*
 * String labels for voice age, holding the texts Adult and Child.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_VOICE_AGE
	{
		public static readonly string VE_VOICE_AGE_ADULT = "Adult";

		public static readonly string VE_VOICE_AGE_CHILD = "Child";
	}
}
