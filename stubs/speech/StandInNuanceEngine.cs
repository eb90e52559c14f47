// Stands in for 017's NetNuanceEngine: the Nuance engine over the managed stand-in of the native
// library nuance_tts (StandInNativeMethods) instead of the x86/x64 DLL bindings.
namespace Briteza.Tts.Nuance.StandIn;

public class StandInNuanceEngine(ITtsLogger logger, ITtsVoicePathProvider voicePathProvider, ITtsAudioStreamerFactory audioStreamerFactory)
    : NuanceEngine(logger, voicePathProvider, audioStreamerFactory, new StandInNativeMethods());
