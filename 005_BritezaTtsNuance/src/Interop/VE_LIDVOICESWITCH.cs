/*
 * Switch codes: the uninitialized off field is zero, and on is one.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_LIDVOICESWITCH
	{
		public static readonly ushort VE_LIDVOICESWITCH_OFF;

		public static readonly ushort VE_LIDVOICESWITCH_ON = 1;
	}
}
