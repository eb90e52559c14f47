/*
 * Read-mode codes numbered one to four, starting with sentence mode; none of them uses zero.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_READMODE
	{
		public static readonly ushort VE_READMODE_SENT = 1;

		public static readonly ushort VE_READMODE_CHAR = 2;

		public static readonly ushort VE_READMODE_WORD = 3;

		public static readonly ushort VE_READMODE_LINE = 4;
	}
}
