namespace Briteza.Tts;

/// <summary>
/// This is the format a streamer is created for, as passed to
/// ITtsAudioStreamerFactory.FactoryStreamer.
/// </summary>
public interface ITtsAudioFormat
{
	int Channels { get; }
	int SampleRate { get; }
	int BitsPerSample { get; }
	TtsAudioEncoding AudioEncoding { get; }
}

public interface ITtsAudioFormatProvider
{
	ITtsAudioFormat AudioFormat { get; }
}
