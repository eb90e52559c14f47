/*
 * VE_LIDSCOPE_NONE keeps its default of zero; the user-defined scope is one.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_LIDSCOPE
	{
		public static readonly ushort VE_LIDSCOPE_NONE;

		public static readonly ushort VE_LIDSCOPE_USERDEFINED = 1;
	}
}
