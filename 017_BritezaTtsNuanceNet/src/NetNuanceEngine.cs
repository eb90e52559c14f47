/*
 * Picks the native binding that matches the process architecture and hands it to the shared
 * NuanceEngine base.
 */
using System;
using System.Runtime.InteropServices;
using Briteza.Tts.Nuance.Interop;

namespace Briteza.Tts.Nuance.Net;

public class NetNuanceEngine : NuanceEngine
{
    public NetNuanceEngine(ITtsLogger logger, ITtsVoicePathProvider voicePathProvider, ITtsAudioStreamerFactory audioStreamerFactory)
        : base(logger, voicePathProvider, audioStreamerFactory, FactoryNativeMethods())
    {
    }

    /// <summary>
    /// Static because it is called in the base-constructor argument list, where no instance exists
    /// yet; any architecture besides X86 and X64 throws PlatformNotSupportedException.
    /// </summary>
    private static INativeMethods FactoryNativeMethods()
    {
        return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.X86 => new NetNativeMethods_X86(),
            Architecture.X64 => new NetNativeMethods_X64(),
            _ => throw new PlatformNotSupportedException(),
        };
    }
}
