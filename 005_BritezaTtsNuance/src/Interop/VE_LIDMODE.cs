/*
 * Two ushort mode codes; the first keeps its default of zero.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_LIDMODE
	{
		public static readonly ushort VE_LIDMODE_MEMORY_BIASED;

		public static readonly ushort VE_LIDMODE_FORCED_CHOICE = 1;
	}
}
