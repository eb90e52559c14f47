/*
 * Two ushort initialization-mode codes, held as static readonly fields.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_INITMODE
	{
		public static readonly ushort VE_INITMODE_LOAD_ONCE_OPEN_ALL = 12;

		public static readonly ushort VE_INITMODE_LOAD_OPEN_ALL_EACH_TIME = 3;
	}
}
