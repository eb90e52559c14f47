/*
 * Immutable audio format: channel count, sample rate, bits per sample and an encoding; LinearPcm
 * is an alias of Pcm16, and Invalid is zero.
 */
namespace Briteza.Tts;

public enum TtsAudioEncoding
{
	Invalid = 0,
	Pcm16, Pcm24, Pcm32,
	LinearPcm = Pcm16,
}

public class TtsAudioFormat(int channels, int sampleRate, int bitsPerSample, TtsAudioEncoding audioEncoding) : ITtsAudioFormat
{
	#region ITtsAudioFormat
	public int Channels { get; } = channels;
	public int SampleRate { get; } = sampleRate;
	public int BitsPerSample { get; } = bitsPerSample;
	public TtsAudioEncoding AudioEncoding { get; } = audioEncoding;
	#endregion
}
