/*
 * String names of three voice operating points (high, pro and compact), each prefixed embedded-.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_VOICE_OPERATING_POINT
	{
		public static readonly string VE_VOICE_OPERATING_POINT_HIGH = "embedded-high";

		public static readonly string VE_VOICE_OPERATING_POINT_PRO = "embedded-pro";

		public static readonly string VE_VOICE_OPERATING_POINT_COMPACT = "embedded-compact";
	}
}
