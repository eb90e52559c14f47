/*
 * Factory that ignores the device and format and hands back a streamer producing no audio.
 */
using System.Threading.Tasks;
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class NullTtsAudioStreamerFactory : ITtsAudioStreamerFactory
    {
        public Task<ITtsAudioStreamer> FactoryStreamer(string audioDeviceId, ITtsAudioFormat audioFormat)
        {
            return Task.FromResult((ITtsAudioStreamer)new NullTtsAudioStreamer());
        }
    }

    internal class NullTtsAudioStreamer : ITtsAudioStreamer
    {
        public void AddTimelineMarker(System.TimeSpan mark, System.Action<object> callback, object tag)
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Reports completion at once, so anything waiting on the delegate finishes without
        /// receiving audio.
        /// </summary>
        public void Stream(ITtsAudioStreamDelegate ddelegate)
        {
            ddelegate.StreamComplete();
        }
    }
}
