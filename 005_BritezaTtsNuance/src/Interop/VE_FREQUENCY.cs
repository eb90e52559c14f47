/*
 * Sampling-frequency codes in whole kilohertz, kept as static readonly ushort fields rather than
 * constants.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_FREQUENCY
	{
		public static readonly ushort VE_FREQ_8KHZ = 8;

		public static readonly ushort VE_FREQ_11KHZ = 11;

		public static readonly ushort VE_FREQ_16KHZ = 16;

		public static readonly ushort VE_FREQ_22KHZ = 22;
	}
}
