/*
 * Adapts the INativeMethods interface to a 64-bit native text-to-speech library. Each public
 * method passes its arguments unchanged to a matching P/Invoke declaration in the nested Interop
 * class and returns the native result as is. No state is kept here. The engine pointer returned by
 * Initialize and the voice pointer returned by Open are the only context, and the caller passes
 * them into every later call.
 */
using System;
using System.Runtime.InteropServices;
using Briteza.Tts.Nuance.Interop;

namespace Briteza.Tts.Nuance.Net;

/// <summary>
/// Has no access modifier, so it is internal to this assembly and callers reach it only through the
/// interface.
/// </summary>
class NetNativeMethods_X64 : INativeMethods
{
    #region INativeMethods Members

    /// <summary>
    /// The struct goes by reference, so the native call fills it in and the runtime copies the
    /// values back into the caller's variable.
    /// </summary>
    public NUAN_ERROR GetProductVersion(ref VE_PRODUCT_VERSION ttsProductVersion)
    {
        return Interop.nuance_GetProductVersion(ref ttsProductVersion);
    }

    public NUAN_ERROR GetAdditionalProductInfo(ref VE_ADDITIONAL_PRODUCTINFO ttsAdditionalProductInfo)
    {
        return Interop.nuance_GetAdditionalProductInfo(ref ttsAdditionalProductInfo);
    }

    /// <summary>
    /// Returns the engine handle that every engine-level call below takes, while the error code
    /// comes back through the ref argument. The array and its count travel as separate values, so
    /// the count is not taken from the array.
    /// </summary>
    public IntPtr Initialize(string[] locations, int locationsLength, fnLog logger, ref NUAN_ERROR error)
    {
        return Interop.nuance_Initialize(locations, locationsLength, logger, ref error);
    }

    public NUAN_ERROR Uninitialize(IntPtr engine)
    {
        return Interop.nuance_Uninitialize(engine);
    }

    /// <summary>
    /// languages is a raw unmanaged pointer, so the caller allocates, reads and frees that buffer
    /// itself; numLanguages is by reference so the native side can write a count back.
    /// </summary>
    public NUAN_ERROR GetLanguageList(IntPtr engine, IntPtr languages, ref ushort numLanguages)
    {
        return Interop.nuance_GetLanguageList(engine, languages, ref numLanguages);
    }

    public NUAN_ERROR GetVoiceList(IntPtr engine, string language, IntPtr voices, ref ushort numVoices)
    {
        return Interop.nuance_GetVoiceList(engine, language, voices, ref numVoices);
    }

    public NUAN_ERROR GetSpeechDBList(IntPtr engine, string language, string voice, IntPtr speechDbs, ref ushort numSpeechDbs)
    {
        return Interop.nuance_GetSpeechDBList(engine, language, voice, speechDbs, ref numSpeechDbs);
    }

    public NUAN_ERROR GetNtsInfo(IntPtr engine, string language, ref VE_NTSINFO ntsInfo)
    {
        return Interop.nuance_GetNtsInfo(engine, language, ref ntsInfo);
    }

    public NUAN_ERROR GetClmInfo(IntPtr engine, string language, ref VE_CLMINFO clmInfo)
    {
        return Interop.nuance_GetClmInfo(engine, language, ref clmInfo);
    }

    /// <summary>
    /// The StringBuilder is marshaled as a writable character buffer, so its capacity limits how
    /// much path text the native side can place in it.
    /// </summary>
    public NUAN_ERROR GetDataLocation(IntPtr engine, string dataId, System.Text.StringBuilder dataFullPath, ref int dataFullPathLength)
    {
        return Interop.naunce_GetDataLocation(engine, dataId, dataFullPath, ref dataFullPathLength);
    }

    /// <summary>
    /// The returned pointer is the voice handle that the synthesis, control and parameter calls
    /// below take as their first argument.
    /// </summary>
    public IntPtr Open(IntPtr engine, ref NUAN_ERROR error)
    {
        return Interop.nuance_Open(engine, ref error);
    }

    public NUAN_ERROR Close(IntPtr voice)
    {
        return Interop.nuance_Close(voice);
    }

    /// <summary>
    /// notify is marshaled as a native function pointer, and marshaling does not keep the delegate
    /// alive, so the caller must hold a reference to it for as long as the library may call it.
    /// </summary>
    public NUAN_ERROR SetOutDevice(IntPtr voice, IntPtr userData, fnOutNotify notify)
    {
        return Interop.nuance_SetOutDevice(voice, userData, notify);
    }

    /// <summary>
    /// The text goes as a raw pointer plus a count, so the caller owns that memory and must keep it
    /// valid at least for the duration of the call.
    /// </summary>
    public NUAN_ERROR ProcessText2Speech(IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, int numTextBytes)
    {
        return Interop.nuance_ProcessText2Speech(voice, format, textBytes, numTextBytes);
    }

    public NUAN_ERROR AnalyzeText(IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, int numTextBytes)
    {
        return Interop.nuance_AnalyzeText(voice, format, textBytes, numTextBytes);
    }

    /// <summary>
    /// Like ProcessText2Speech, with an extra unmanaged node array and an index into it, both
    /// forwarded as raw values.
    /// </summary>
    public NUAN_ERROR ProcessText2SpeechStartingAt(IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, int numTextBytes, IntPtr taNodes, int taNodesIndex)
    {
        return Interop.nuance_ProcessText2SpeechStartingAt(voice, format, textBytes, numTextBytes, taNodes, taNodesIndex);
    }

    public NUAN_ERROR Stop(IntPtr voice)
    {
        return Interop.nuance_Stop(voice);
    }

    public NUAN_ERROR Pause(IntPtr voice)
    {
        return Interop.nuance_Pause(voice);
    }

    public NUAN_ERROR Resume(IntPtr voice)
    {
        return Interop.nuance_Resume(voice);
    }

    /// <summary>
    /// The C# compiler picks between the two SetParam overloads by struct type, and both reach the
    /// same native export with a different struct passed by value.
    /// </summary>
    public NUAN_ERROR SetParam(IntPtr voice, VE_PARAM_SHORT ttsParam)
    {
        return Interop.nuance_SetParam(voice, ttsParam);
    }

    public NUAN_ERROR SetParam(IntPtr voice, VE_PARAM_STRING ttsParam)
    {
        return Interop.nuance_SetParam(voice, ttsParam);
    }

    public NUAN_ERROR SetParamList(IntPtr voice, IntPtr ttsParams, ushort numParams)
    {
        return Interop.nuance_SetParamList(voice, ttsParams, numParams);
    }

    public NUAN_ERROR GetParam(IntPtr voice, ref VE_PARAM_SHORT ttsParam)
    {
        return Interop.nuance_GetParam(voice, ref ttsParam);
    }

    public NUAN_ERROR GetParam(IntPtr voice, ref VE_PARAM_STRING ttsParam)
    {
        return Interop.nuance_GetParam(voice, ref ttsParam);
    }

    public NUAN_ERROR GetParamList(IntPtr voice, IntPtr ttsParams, ushort numParams)
    {
        return Interop.nuance_GetParamList(voice, ttsParams, numParams);
    }

    public NUAN_ERROR GetLipSyncInfo(IntPtr voice, ushort usPhoneme, ref VE_LIPSYNC ttsLipSync)
    {
        return Interop.nuance_GetLipSyncInfo(voice, usPhoneme, ref ttsLipSync);
    }

    #endregion
    #region Inner Classes

    /// <summary>
    /// Private and static, so the extern declarations can be reached only through the forwarding
    /// methods above.
    /// </summary>
    private static class Interop
    {
        /// <summary>
        /// A relative path with a subfolder, resolved by the runtime's native library search on the
        /// first extern call; if the library is not found, that call throws DllNotFoundException.
        /// </summary>
        private const string DllName = "x64\\nuance_tts.dll";

        /// <summary>
        /// Cdecl has no effect in an x64 Windows process, which has a single native calling
        /// convention.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetProductVersion(ref VE_PRODUCT_VERSION ttsProductVersion);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetAdditionalProductInfo(ref VE_ADDITIONAL_PRODUCTINFO ttsAdditionalProductInfo);

        /// <summary>
        /// The string array is marshaled as an array of pointers to ANSI strings, since DllImport
        /// defaults to CharSet.Ansi.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr nuance_Initialize(string[] locations, int locationsLength, fnLog logger, ref NUAN_ERROR error);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_Uninitialize(IntPtr engine);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetLanguageList(IntPtr engine, IntPtr languages, ref ushort numLanguages);

        /// <summary>
        /// LPStr makes the runtime pass a null-terminated ANSI copy of the managed string for the
        /// length of the call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetVoiceList(
            IntPtr engine, [MarshalAs(UnmanagedType.LPStr)] string language, IntPtr voices, ref ushort numVoices);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetSpeechDBList(
            IntPtr engine, [MarshalAs(UnmanagedType.LPStr)] string language, [MarshalAs(UnmanagedType.LPStr)] string voice,
            IntPtr speechDbs, ref ushort numSpeechDbs);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetNtsInfo(
            IntPtr engine, [MarshalAs(UnmanagedType.LPStr)] string language, ref VE_NTSINFO ntsInfo);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetClmInfo(
            IntPtr engine, [MarshalAs(UnmanagedType.LPStr)] string language, ref VE_CLMINFO clmInfo);

        /// <summary>
        /// dataId has no MarshalAs attribute but still goes as an ANSI string through the DllImport
        /// default. The entry point name must match the library export exactly, or the call throws
        /// EntryPointNotFoundException.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR naunce_GetDataLocation(IntPtr engine, string dataId, System.Text.StringBuilder dataFullPath, ref int dataFullPathLength);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr nuance_Open(IntPtr engine, ref NUAN_ERROR error);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_Close(IntPtr voice);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_SetOutDevice(IntPtr voice, IntPtr userData, fnOutNotify notify);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_ProcessText2Speech(IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, int numTextBytes);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_AnalyzeText(IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, int numTextBytes);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_ProcessText2SpeechStartingAt(
            IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, int numTextBytes, IntPtr taNodes, int taNodesIndex);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_Stop(IntPtr voice);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_Pause(IntPtr voice);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_Resume(IntPtr voice);

        /// <summary>
        /// Passed by value, the runtime copies the struct's fields in native layout into the call,
        /// so nothing the library changes comes back.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_SetParam(IntPtr voice, VE_PARAM_SHORT ttsParam);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_SetParam(IntPtr voice, VE_PARAM_STRING ttsParam);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_SetParamList(IntPtr voice, IntPtr ttsParams, ushort numParams);

        /// <summary>
        /// By-reference counterpart: the library writes into the struct and the runtime copies the
        /// result back.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetParam(IntPtr voice, ref VE_PARAM_SHORT ttsParam);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetParam(IntPtr voice, ref VE_PARAM_STRING ttsParam);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetParamList(IntPtr voice, IntPtr ttsParams, ushort numParams);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetLipSyncInfo(IntPtr voice, ushort usPhoneme, ref VE_LIPSYNC ttsLipSync);
    }
    #endregion
}
