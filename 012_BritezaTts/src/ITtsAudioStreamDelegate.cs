using System;

namespace Briteza.Tts;

public enum TtsAudioStreamStatus
{
	Data,
	Finished,
	Aborted,
	OK = Data,
	// Names of the pull model: the queue drained to its end, or was stopped early.
	Cancelled = Finished,
	Completed = Aborted,
}

public interface ITtsAudioStreamDelegate : IDisposable
{
	/// <summary>
	/// Null means no volume was requested for this stream.
	/// </summary>
	float? Volume { get; }
	void WriteAudioData(byte[] audioData);
	/// <summary>
	/// Data with a null array means nothing is ready yet, so the caller should poll again.
	/// </summary>
	TtsAudioStreamStatus TryGetData(out byte[] data);
	void CompleteWriting();
	void StreamComplete();
	void WaitForStreamComplete();
}
