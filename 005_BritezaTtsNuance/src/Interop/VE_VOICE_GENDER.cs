/*
 * String labels for voice gender, holding the texts Female and Male.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_VOICE_GENDER
	{
		public static readonly string VE_VOICE_GENDER_FEMALE = "Female";

		public static readonly string VE_VOICE_GENDER_MALE = "Male";
	}
}
