using System;
using System.Threading.Tasks;

namespace Briteza.Tts;

/// <summary>
/// An audio output that pulls a voice's samples through ITtsAudioStreamDelegate.TryGetData.
/// </summary>
public interface ITtsAudioStreamer : IDisposable
{
	/// <summary>
	/// Starts pulling and returns; once the delegate reports the end of its data, the streamer
	/// calls StreamComplete.
	/// </summary>
	void Stream(ITtsAudioStreamDelegate streamDelegate);
	/// <summary>
	/// Calls the callback with the tag when playback reaches the given point of the stream.
	/// </summary>
	void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag);
}

public interface ITtsAudioStreamerFactory
{
	Task<ITtsAudioStreamer> FactoryStreamer(string audioDeviceId, ITtsAudioFormat audioFormat);
}
