// Stands in for an audio output device (a real ITtsAudioStreamerFactory): it pulls a voice's PCM
// through ITtsAudioStreamDelegate, "plays" it by waiting its duration (divided by Speed), calls each
// timeline marker when playback reaches it, and reports StreamComplete at the end of the data.
using System.Diagnostics;

namespace Briteza.Tts.Nuance.StandIn;

public class StandInAudioStreamerFactory(double speed = 1.0) : ITtsAudioStreamerFactory
{
    public Task<ITtsAudioStreamer> FactoryStreamer(string audioDeviceId, ITtsAudioFormat audioFormat) =>
        Task.FromResult<ITtsAudioStreamer>(new StandInAudioStreamer(audioFormat, speed));
}

public class StandInAudioStreamer(ITtsAudioFormat format, double speed) : ITtsAudioStreamer
{
    private List<(TimeSpan At, Action<object> Callback, object Tag)> _markers = [];

    public void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag)
    {
        lock (this) _markers.Add((mark, callback, tag));
    }

    public void Stream(ITtsAudioStreamDelegate streamDelegate)
    {
        // Markers belong to the stream that follows; each stream starts its timeline at zero.
        var markers = new List<(TimeSpan At, Action<object> Callback, object Tag)>();
        lock (this) _markers = markers;
        double bytesPerSecond = format.SampleRate * format.Channels * format.BitsPerSample / 8.0;
        new Thread(() =>
        {
            var clock = Stopwatch.StartNew();
            long position = 0;
            while (true)
            {
                var status = streamDelegate.TryGetData(out byte[] data);
                if (status == TtsAudioStreamStatus.Data && data == null)
                {
                    Thread.Sleep(1);
                    continue;
                }
                if (status != TtsAudioStreamStatus.Data)
                {
                    // The end of the data plays the markers left; an abort drops them.
                    if (status == TtsAudioStreamStatus.Finished) FireMarkers(markers, TimeSpan.MaxValue);
                    break;
                }

                position += data.Length;
                var end = TimeSpan.FromSeconds(position / bytesPerSecond);
                FireMarkers(markers, end);
                var wait = end / speed - clock.Elapsed;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            }
            streamDelegate.StreamComplete();
        }) { IsBackground = true, Name = "stand-in audio output" }.Start();
    }

    /// <summary>
    /// Holds no device; a stream still running ends by itself.
    /// </summary>
    public void Dispose()
    {
    }

    private void FireMarkers(List<(TimeSpan At, Action<object> Callback, object Tag)> markers, TimeSpan upTo)
    {
        List<(TimeSpan At, Action<object> Callback, object Tag)> due;
        lock (this)
        {
            due = markers.Where(m => m.At < upTo).OrderBy(m => m.At).ToList();
            markers.RemoveAll(due.Contains);
        }
        foreach (var m in due) m.Callback(m.Tag);
    }
}
