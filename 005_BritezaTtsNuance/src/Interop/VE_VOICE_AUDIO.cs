/*
 * Fixed audio shape: one channel, 22050 samples per second and 16 bits per sample.
 */
namespace Briteza.Tts.Nuance.Interop
{
	public static class VE_VOICE_AUDIO
	{
		public static readonly uint VE_VOICE_AUDIO_NUM_CHANNELS = 1u;

		public static readonly uint VE_VOICE_AUDIO_SAMPLE_RATE = 22050u;

		public static readonly uint VE_VOICE_AUDIO_BITS_PER_SAMPLE = 16u;
	}
}
