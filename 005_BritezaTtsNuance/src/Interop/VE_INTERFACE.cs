/*
 * Declares the managed side of a native text-to-speech engine: INativeMethods lists the calls, and
 * the structs, enums and delegates below mirror the data those calls exchange. Initialize yields
 * an engine handle, which the list, info and Open calls take. Open yields a voice handle, which
 * every synthesis, parameter and lip-sync call takes. The other calls return a NUAN_ERROR; the two
 * handle-returning calls report their status through a ref argument instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;

namespace Briteza.Tts.Nuance.Interop
{
	/// <summary>
	/// Only the signatures are fixed here, so each implementation decides how a call reaches native
	/// code. List calls take a raw nint buffer and a ref ushort count rather than a managed array,
	/// so that memory is the caller's to manage; the caller can turn it into structs with
	/// MarshalHelper.PtrToStructures. The logger passed to Initialize becomes a native function
	/// pointer and must stay referenced for as long as native code may call it.
	/// </summary>
	public interface INativeMethods
	{
		/// <return>NUAN_ERROR</return>
		NUAN_ERROR GetProductVersion(ref VE_PRODUCT_VERSION ttsProductVersion);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR GetAdditionalProductInfo(ref VE_ADDITIONAL_PRODUCTINFO ttsAdditionalProductInfo);

		/// <return>IntPtr</return>
		nint Initialize(string[] locations, int locationsLength,
			fnLog logger, ref NUAN_ERROR error);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR Uninitialize(nint engine);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR GetLanguageList(nint engine, nint languages, ref ushort numLanguages);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR GetVoiceList(nint engine, string language, nint voices,
			ref ushort numVoices);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR GetSpeechDBList(nint engine, string language,
			string voice, nint speechDbs, ref ushort numSpeechDbs);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR GetNtsInfo(nint engine, string language,
			ref VE_NTSINFO ntsInfo);
		
		/// <return>NUAN_ERROR</return>
		NUAN_ERROR GetClmInfo(nint engine, string language,
			ref VE_CLMINFO clmInfo);

		/// <summary>
		/// StringBuilder marshals as a writable character buffer, so the native side can fill a
		/// path of the size the caller chose; the buffer's length travels by ref beside it.
		/// </summary>
		NUAN_ERROR GetDataLocation(IntPtr engine, string dataId, StringBuilder dataFullPath, ref int dataFullPathLength);


		/// <return>IntPtr</return>
		nint Open(nint engine, ref NUAN_ERROR error);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR Close(nint voice);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR SetOutDevice(nint voice, nint userData, fnOutNotify notify);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR ProcessText2Speech(nint voice, VE_TEXTFORMAT format, nint textBytes, int numTextBytes);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR AnalyzeText(nint voice, VE_TEXTFORMAT format, nint textBytes, int numTextBytes);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR ProcessText2SpeechStartingAt(nint voice, VE_TEXTFORMAT format, nint textBytes,
			int numTextBytes, nint taNodes, int taNodesIndex);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR Stop(nint voice);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR Pause(nint voice);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR Resume(nint voice);

		/// <return>NUAN_ERROR</return>
		/// <param name="ttsParam" type="VE_PARAM_SHORT">
		/// <para>[In] VE_PARAM_SHORT*</para>
		/// </param>
		NUAN_ERROR SetParam(nint voice, VE_PARAM_SHORT ttsParam);

		/// <return>NUAN_ERROR</return>
		/// <param name="ttsParam" type="VE_PARAM_STRING">
		/// <para>[In] VE_PARAM_STRING*</para>
		/// </param>
		NUAN_ERROR SetParam(nint voice, VE_PARAM_STRING ttsParam);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR SetParamList(nint voice, nint ttsParams, ushort numParams);

		/// <return>NUAN_ERROR</return>
		/// <param name="ttsParam" type="VE_PARAM_SHORT">
		/// <para>[In, Out] VE_PARAM_SHORT*</para>
		/// </param>
		NUAN_ERROR GetParam(nint voice, ref VE_PARAM_SHORT ttsParam);

		/// <return>NUAN_ERROR</return>
		/// <param name="ttsParam" type="VE_PARAM_STRING">
		/// <para>[In, Out] VE_PARAM_STRING*</para>
		/// </param>
		NUAN_ERROR GetParam(nint voice, ref VE_PARAM_STRING ttsParam);

		/// <return>NUAN_ERROR</return>
		NUAN_ERROR GetParamList(nint voice, nint ttsParams, ushort numParams);

		/// <return>NUAN_ERROR</return>
		/// <param name="ttsLipSync" type="VE_LIPSYNC">
		/// <para>[In, Out] VE_LIPSYNC*</para>
		/// </param>
		NUAN_ERROR GetLipSyncInfo(nint voice, ushort usPhoneme, ref VE_LIPSYNC ttsLipSync);
	}

	/// <summary>
	/// These structs use the default sequential layout, so their field order and types define the
	/// native layout. Moving, adding or retyping a field shifts every later offset and corrupts
	/// what native code reads or writes.
	/// </summary>
	public struct VE_ADDITIONAL_PRODUCTINFO
	{
		public ushort buildYear;

		public byte buildMonth;

		public byte buildDay;

		/// <summary>
		/// ByValTStr embeds a fixed 256-character array inline instead of a pointer, and longer
		/// managed strings are truncated to fit.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string buildInfoStr;
	}

	public enum VE_AUDIOFORMAT
	{
		VE_16LINEAR,
		VE_MU_LAW,
		VE_A_LAW,
	}

	/// <summary>
	/// Native code passes this struct by ref to fnOutNotify, so its fields must keep their order: a
	/// message kind, an int value and a pointer-sized parameter.
	/// </summary>
	public struct VE_CALLBACKMSG
	{
		public VE_MSG eMessage;

		public int lValue;

		public nint pParam;
	}

	public struct VE_CLMINFO
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szFileVersion;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
		public string szSrcVersion;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
		public string szDstVersion;
	}

	public struct VE_LANGUAGE
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szLanguage;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
		public string szLanguageTLW;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szVersion;
	}

	public struct VE_LIPSYNC
	{
		public short sJawOpen;

		public short sTeethUpVisible;

		public short sTeethLoVisible;

		public short sMouthHeight;

		public short sMouthWidth;

		public short sMouthUpturn;

		public short sTonguePos;

		public short sLipTension;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
		public string szLHPhoneme;
	}

	public struct VE_MARKINFO
	{
		public VE_MARKTYPE eMrkType;

		/// <summary>
		/// nuint is pointer-sized, 4 bytes in a 32-bit process and 8 in a 64-bit one, so this
		/// struct's size and its later offsets change with the process bitness.
		/// </summary>
		public nuint cntSrcPos;

		public nuint cntSrcTextLen;

		public nuint cntDestPos;

		public nuint cntDestLen;

		public ushort usValue;

		public uint ulValue;

		/// <summary>
		/// LPStr marshals a pointer to a null-terminated ANSI string, so unlike the inline
		/// ByValTStr fields elsewhere, this text lives outside the struct.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string szValue;
	}

	/// <summary>
	/// Each member is a distinct single bit, so values can be combined and tested with a mask even
	/// without a Flags attribute.
	/// </summary>
	public enum VE_MARKTYPE
	{
		VE_MRK_TEXTUNIT = 0x1,
		VE_MRK_WORD = 0x2,
		VE_MRK_PHONEME = 0x4,
		VE_MRK_BOOKMARK = 0x8,
		VE_MRK_PROMPT = 0x10,
	}

	/// <summary>
	/// These are also single-bit values, from 0x1 through 0x800.
	/// </summary>
	public enum VE_MSG
	{
		VE_MSG_BEGINPROCESS = 0x1,
		VE_MSG_ENDPROCESS = 0x2,
		VE_MSG_PROCESS = 0x4,
		VE_MSG_OUTBUFREQ = 0x8,
		VE_MSG_OUTBUFDONE = 0x10,
		VE_MSG_STOP = 0x20,
		VE_MSG_PAUSE = 0x40,
		VE_MSG_RESUME = 0x80,
		VE_MSG_TAIBEGIN = 0x100,
		VE_MSG_TAIEND = 0x200,
		VE_MSG_TAIBUFREQ = 0x400,
		VE_MSG_TAIBUFDONE = 0x800,
	}

	public struct VE_NTSINFO
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szVersion;
	}

	/// <summary>
	/// Holds only pointers and lengths: the audio and mark data stay in native memory, and reading
	/// them means copying from those pointers, for example with Marshal.Copy.
	/// </summary>
	public struct VE_OUTDATA
	{
		public VE_AUDIOFORMAT eAudioFormat;

		public nuint cntPcmBufLen;

		public nint pOutPcmBuf;

		public nuint cntMrkListLen;

		public nint pMrkList;
	}

	public struct VE_OUTTAINFO
	{
		public nuint cntRewrittenTextLen;

		public nint pRewrittenTextBuf;

		public nuint cntTaInfoListLen;

		public nint pTaInfoList;
	}

	public enum VE_PARAMID
	{
		VE_PARAM_LANGUAGE = 0x1,
		VE_PARAM_VOICE = 0x2,
		VE_PARAM_VOICE_OPERATING_POINT = 0x3,
		VE_PARAM_FREQUENCY = 0x4,
		VE_PARAM_EXTRAESCLANG = 0x5,
		VE_PARAM_EXTRAESCTN = 0x6,
		VE_PARAM_TYPE_OF_CHAR = 0x7,
		VE_PARAM_VOLUME = 0x8,
		VE_PARAM_SPEECHRATE = 0x9,
		VE_PARAM_PITCH = 0xA,
		VE_PARAM_WAITFACTOR = 0xB,
		VE_PARAM_READMODE = 0xC,
		VE_PARAM_TEXTMODE = 0xD,
		VE_PARAM_MAX_INPUT_LENGTH = 0xE,
		VE_PARAM_LIDSCOPE = 0xF,
		VE_PARAM_LIDVOICESWITCH = 0x10,
		VE_PARAM_LIDMODE = 0x11,
		VE_PARAM_LIDLANGUAGES = 0x12,
		VE_PARAM_MARKER_MODE = 0x13,
		VE_PARAM_INITMODE = 0x14,
		VE_PARAM_VOP_VERSION = 0x15,
		VE_PARAM_DISABLE_FINAL_SILENCE = 0x16,
		VE_PARAM_NOCLMLANGUAGES = 0x17,
	}

	public struct VE_PARAM_SHORT
	{
		public VE_PARAMID eID;

		public VE_PARAM_VALUE_SHORT uValue;
	}

	public struct VE_PARAM_STRING
	{
		public VE_PARAMID eID;

		public VE_PARAM_VALUE_STRING uValue;
	}

	/// <summary>
	/// Size = 128 pads the struct to 128 bytes around a ushort at offset 0, so VE_PARAM_SHORT
	/// reserves the same value area as the 128-character inline string in VE_PARAM_STRING.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 128)]
	public struct VE_PARAM_VALUE_SHORT
	{
		[FieldOffset(0)]
		public ushort usValue;
	}

	public struct VE_PARAM_VALUE_STRING
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szStringValue;
	}

	/// <summary>
	/// Three single bytes in sequence, which need no padding between them.
	/// </summary>
	public struct VE_PRODUCT_VERSION
	{
		public byte major;

		public byte minor;

		public byte maint;
	}

	public struct VE_SPEECHDBINFO
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szVersion;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szLanguage;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szVoiceName;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szVoiceOperatingPoint;

		public ushort u16Freq;
	}

	public enum VE_TAITYPE
	{
		VE_TAI_TEXTUNIT = 0x1,
		VE_TAI_BOOKMARK = 0x2,
	}

	public struct VE_TA_NODE
	{
		public VE_TAITYPE jmpPointType;

		public nuint positionInText;

		public nint stateInfo;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string languageIdent;
	}

	/// <summary>
	/// Implicit numbering makes plain text 0 and SSML 1.
	/// </summary>
	public enum VE_TEXTFORMAT
	{
		VE_NORM_TEXT,
		VE_SSML_TEXT,
	}

	public struct VE_VOICEINFO
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szVersion;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szLanguage;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szVoiceName;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szVoiceAge;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szVoiceType;
	}
}
