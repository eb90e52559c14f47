/*
 * Forwards each INativeMethods call unchanged to a matching native export in a TTS library loaded
 * from an x86 subfolder, through a nested class of P/Invoke declarations. The wrapper only adds an
 * interface, so callers can use the native functions without referencing DllImport signatures.
 * Handles are opaque IntPtr values that are never inspected here; by their parameter names, an
 * engine handle goes to Open, and the voice handle it yields is what the synthesis, parameter and
 * control calls take. Errors come back as NUAN_ERROR codes or through ref arguments, and nothing
 * here checks or throws on them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Briteza.Tts.Nuance.Interop;

namespace Briteza.Tts.Nuance.Net;

internal class NetNativeMethods_X86 : INativeMethods
{
    /// <summary>
    /// Keeps the raw extern declarations private, so code outside this class reaches the native
    /// library only through the interface methods below.
    /// </summary>
    private static class Interop
    {
        /// <summary>
        /// The relative path is resolved by the runtime's native library search when a function is
        /// first called. If the file or an export is not found, that call throws
        /// DllNotFoundException or EntryPointNotFoundException, not an error code.
        /// </summary>
        private const string DllName = "x86\\nuance_tts.dll";
        /// <summary>
        /// Cdecl must match how the native exports were built: on x86 a mismatched convention
        /// leaves the stack unbalanced after the call. With no EntryPoint given, the method name
        /// itself is the symbol that is looked up.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetProductVersion(ref VE_PRODUCT_VERSION ttsProductVersion);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetAdditionalProductInfo(ref VE_ADDITIONAL_PRODUCTINFO ttsAdditionalProductInfo);

        /// <summary>
        /// The string array is marshaled as an array of pointers to ANSI copies, and the native
        /// side gets only that pointer, so locationsLength must carry the element count. The logger
        /// delegate becomes a function pointer that the marshaler does not keep reachable after the
        /// call returns, so the caller must hold a reference for as long as the native side may
        /// call it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr nuance_Initialize(String[] locations, Int32 locationsLength, fnLog logger, ref NUAN_ERROR error);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_Uninitialize(IntPtr engine);

        /// <summary>
        /// The languages buffer is caller-allocated unmanaged memory. Because the count is passed
        /// by ref, the native side can both read the caller's value and write one back.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetLanguageList(IntPtr engine, IntPtr languages, ref UInt16 numLanguages);

        /// <summary>
        /// LPStr makes the marshaler pass a null-terminated ANSI copy of each string that lasts
        /// only for the duration of the call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetVoiceList(IntPtr engine, [MarshalAs(UnmanagedType.LPStr)] String language, IntPtr voices, ref UInt16 numVoices);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetSpeechDBList(IntPtr engine, [MarshalAs(UnmanagedType.LPStr)] String language, [MarshalAs(UnmanagedType.LPStr)] String voice, IntPtr speechDbs, ref UInt16 numSpeechDbs);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetNtsInfo(IntPtr engine, [MarshalAs(UnmanagedType.LPStr)] String language, ref VE_NTSINFO ntsInfo);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetClmInfo(IntPtr engine, [MarshalAs(UnmanagedType.LPStr)] String language, ref VE_CLMINFO clmInfo);

        /// <summary>
        /// The StringBuilder is marshaled as a writable ANSI buffer sized to its Capacity, so the
        /// caller must reserve enough capacity before calling. The length travels by ref and can be
        /// updated by the native side.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR naunce_GetDataLocation(IntPtr engine, String dataId, StringBuilder dataFullPath, ref Int32 dataFullPathLength);

        /// <summary>
        /// The handle is returned directly and any error comes back through the ref argument, so a
        /// caller has to check both.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr nuance_Open(IntPtr engine, ref NUAN_ERROR error);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_Close(IntPtr voice);

        /// <summary>
        /// The notify delegate has the same lifetime rule as the logger: it must stay referenced
        /// for as long as the native side can raise output notifications.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_SetOutDevice(IntPtr voice, IntPtr userData, fnOutNotify notify);

        /// <summary>
        /// The text arrives as a raw pointer plus a separate byte count, so the caller owns that
        /// memory and must keep it valid and unmoved until the call returns.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_ProcessText2Speech(IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, Int32 numTextBytes);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_AnalyzeText(IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, Int32 numTextBytes);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_ProcessText2SpeechStartingAt(IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, Int32 numTextBytes, IntPtr taNodes, Int32 taNodesIndex);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_Stop(IntPtr voice);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_Pause(IntPtr voice);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_Resume(IntPtr voice);

        /// <summary>
        /// This overload and the next pass the parameter struct by value, whereas GetParam takes it
        /// by ref so the native side can fill it in.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_SetParam(IntPtr voice, VE_PARAM_SHORT ttsParam);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_SetParam(IntPtr voice, VE_PARAM_STRING ttsParam);

        /// <summary>
        /// ttsParams points to a caller-built unmanaged array, and numParams tells the native side
        /// how many elements to read from it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_SetParamList(IntPtr voice, IntPtr ttsParams, UInt16 numParams);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetParam(IntPtr voice, ref VE_PARAM_SHORT ttsParam);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetParam(IntPtr voice, ref VE_PARAM_STRING ttsParam);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetParamList(IntPtr voice, IntPtr ttsParams, UInt16 numParams);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NUAN_ERROR nuance_GetLipSyncInfo(IntPtr voice, UInt16 usPhoneme, ref VE_LIPSYNC ttsLipSync);
    }

    #region INativeMethods Members


    /// <summary>
    /// Every interface method from here on passes its arguments straight through and returns the
    /// native result untouched, including ref values written by the native side.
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
    /// The returned IntPtr is an opaque handle, and error receives the native status. A caller that
    /// ignores error cannot tell a failed initialization apart from a successful one.
    /// </summary>
    public IntPtr Initialize(String[] locations, Int32 locationsLength, fnLog logger, ref NUAN_ERROR error)
    {
        return Interop.nuance_Initialize(locations, locationsLength, logger, ref error);
    }

    public NUAN_ERROR Uninitialize(IntPtr engine)
    {
        return Interop.nuance_Uninitialize(engine);
    }

    public NUAN_ERROR GetLanguageList(IntPtr engine, IntPtr languages, ref UInt16 numLanguages)
    {
        return Interop.nuance_GetLanguageList(engine, languages, ref numLanguages);
    }

    public NUAN_ERROR GetVoiceList(IntPtr engine, String language, IntPtr voices, ref UInt16 numVoices)
    {
        return Interop.nuance_GetVoiceList(engine, language, voices, ref numVoices);
    }

    public NUAN_ERROR GetSpeechDBList(IntPtr engine, String language, String voice, IntPtr speechDbs, ref UInt16 numSpeechDbs)
    {
        return Interop.nuance_GetSpeechDBList(engine, language, voice, speechDbs, ref numSpeechDbs);
    }

    public NUAN_ERROR GetNtsInfo(IntPtr engine, String language, ref VE_NTSINFO ntsInfo)
    {
        return Interop.nuance_GetNtsInfo(engine, language, ref ntsInfo);
    }

    public NUAN_ERROR GetClmInfo(IntPtr engine, String language, ref VE_CLMINFO clmInfo)
    {
        return Interop.nuance_GetClmInfo(engine, language, ref clmInfo);
    }

    /// <summary>
    /// The dataFullPath capacity rule from the declaration applies here, since the builder is
    /// passed straight through.
    /// </summary>
    public NUAN_ERROR GetDataLocation(IntPtr engine, String dataId, StringBuilder dataFullPath, ref Int32 dataFullPathLength)
    {
        return Interop.naunce_GetDataLocation(engine, dataId, dataFullPath, ref dataFullPathLength);
    }

    public IntPtr Open(IntPtr engine, ref NUAN_ERROR error)
    {
        return Interop.nuance_Open(engine, ref error);
    }

    public NUAN_ERROR Close(IntPtr voice)
    {
        return Interop.nuance_Close(voice);
    }

    /// <summary>
    /// The delegate passed here must outlive the call for as long as output notifications can
    /// arrive, because this wrapper keeps no reference to it.
    /// </summary>
    public NUAN_ERROR SetOutDevice(IntPtr voice, IntPtr userData, fnOutNotify notify)
    {
        return Interop.nuance_SetOutDevice(voice, userData, notify);
    }

    /// <summary>
    /// textBytes must point to memory the caller keeps valid for the whole call, such as a pinned
    /// array or an AllocHGlobal block.
    /// </summary>
    public NUAN_ERROR ProcessText2Speech(IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, Int32 numTextBytes)
    {
        return Interop.nuance_ProcessText2Speech(voice, format, textBytes, numTextBytes);
    }

    public NUAN_ERROR AnalyzeText(IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, Int32 numTextBytes)
    {
        return Interop.nuance_AnalyzeText(voice, format, textBytes, numTextBytes);
    }

    public NUAN_ERROR ProcessText2SpeechStartingAt(IntPtr voice, VE_TEXTFORMAT format, IntPtr textBytes, Int32 numTextBytes, IntPtr taNodes, Int32 taNodesIndex)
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
    /// The SetParam overloads differ only by struct type, and C# overload resolution selects the
    /// matching extern.
    /// </summary>
    public NUAN_ERROR SetParam(IntPtr voice, VE_PARAM_SHORT ttsParam)
    {
        return Interop.nuance_SetParam(voice, ttsParam);
    }

    public NUAN_ERROR SetParam(IntPtr voice, VE_PARAM_STRING ttsParam)
    {
        return Interop.nuance_SetParam(voice, ttsParam);
    }

    public NUAN_ERROR SetParamList(IntPtr voice, IntPtr ttsParams, UInt16 numParams)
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

    public NUAN_ERROR GetParamList(IntPtr voice, IntPtr ttsParams, UInt16 numParams)
    {
        return Interop.nuance_GetParamList(voice, ttsParams, numParams);
    }

    public NUAN_ERROR GetLipSyncInfo(IntPtr voice, UInt16 usPhoneme, ref VE_LIPSYNC ttsLipSync)
    {
        return Interop.nuance_GetLipSyncInfo(voice, usPhoneme, ref ttsLipSync);
    }

    #endregion
}
