using Briteza.Tts;
using Briteza.Tts.Nuance.Net;
using Briteza.Tts.Nuance.StandIn;
using Microsoft.Extensions.Logging;
using Rubicon.Tts;

namespace Boardmaker.AppHostServices;

/// <summary>
/// Builds the speech manager with the Nuance engine registered over the built-in voices of the
/// engine folder and the voices installed under the voice data folder.
/// </summary>
public class TTsMngrFactory : ITTsMngrFactory
{
    /// <summary>
    /// The native engine loads on Windows only. Elsewhere, when BM_EDITOR_DATA_ROOT roots the
    /// editor's data on this machine, the engine runs over the stand-in of its native library.
    /// </summary>
    public static bool UsesStandInEngine =>
        !OperatingSystem.IsWindows() && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BM_EDITOR_DATA_ROOT"));

    /// <summary>
    /// Speech plays on the stand-in audio output: the code holds no audio output of its own.
    /// </summary>
    public ITtsMngr CreateTTSManager(ILogger logger, string voxEnginePath, string voiceDataPath)
    {
        return CreateTTSManager(logger, voxEnginePath, voiceDataPath, new StandInAudioStreamerFactory());
    }

    public ITtsMngr CreateTTSManager(ILogger logger, string voxEnginePath, string voiceDataPath, ITtsAudioStreamerFactory audioStreamerFactory)
    {
        var ttsLogger = new TtsLogger(logger);
        var voicePaths = new NuanceVoicePathProvider(voxEnginePath, voiceDataPath);
        var ttsMngr = new TtsMngr();
        ttsMngr.RegisterEngine(UsesStandInEngine
            ? new StandInNuanceEngine(ttsLogger, voicePaths, audioStreamerFactory)
            : new NetNuanceEngine(ttsLogger, voicePaths, audioStreamerFactory));
        return ttsMngr;
    }
}
