/*
 * Character-encoding codes: one selects UTF-16 input and two selects UTF-8.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_TYPE_OF_CHAR
	{
		public static readonly ushort VE_TYPE_OF_CHAR_UTF16 = 1;

		public static readonly ushort VE_TYPE_OF_CHAR_UTF8 = 2;
	}
}
