/*
 * Marker mode codes: off keeps its default of zero, and on is one.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_MARKERMODE
	{
		public static readonly ushort VE_MRK_OFF;

		public static readonly ushort VE_MRK_ON = 1;
	}
}
