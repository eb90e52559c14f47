/*
 * Contract for building an ITtsMngr from a logger, engine and voice-data paths, and an audio
 * streamer factory.
 */
using Microsoft.Extensions.Logging;
using Briteza.Tts;

namespace Rubicon.Tts
{
    public interface ITTsMngrFactory
    {
        ITtsMngr CreateTTSManager(ILogger logger, string voxEnginePath, string voiceDataPath, ITtsAudioStreamerFactory audioStreamerFactory);
    }
}
