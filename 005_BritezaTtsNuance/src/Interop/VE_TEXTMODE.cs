/*
 * Text-mode codes: standard is one and SMS is two; zero is not used.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_TEXTMODE
	{
		public static readonly ushort VE_TEXTMODE_STANDARD = 1;

		public static readonly ushort VE_TEXTMODE_SMS = 2;
	}
}
