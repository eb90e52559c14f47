using System;

namespace Briteza.Tts;

/// <summary>
/// Raised for each ReadTextEvent of a spoken text; the tag is the one given to Speak.
/// </summary>
public delegate void SpeechDelegate(ISpeakable speakable, ReadTextEvent readTextEvent, object tag);

/// <summary>
/// One voice of an engine. Speak queues the text and returns; events arrive through the delegate.
/// </summary>
public interface ITtsVoice : IDisposable
{
	event EventHandler<Exception> SpeechError;

	TtsVoiceInfo Info { get; }

	/// <summary>
	/// -1..1, 0 is the voice's normal rate.
	/// </summary>
	float Rate { get; set; }
	bool CanConfigurePitch { get; }
	float Pitch { get; set; }
	bool CanBoost { get; }
	bool Boost { get; set; }
	float? Volume { get; set; }
	bool IsSpeaking { get; }

	void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag);
	void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag);
	bool Halt();
}
