/*
 * Lists the speech engine's status codes as a uint enum, and defines the Cdecl callback through
 * which native code delivers output messages. Every error member has the top bit set, while
 * NUAN_OK and the warnings do not.
 */
using System.Runtime.InteropServices;

namespace Briteza.Tts.Nuance.Interop
{
	public enum NUAN_ERROR : uint
	{
		/* General return values */
		/*----------------------*/
		NUAN_OK = 0x0000,


		/* General Error codes */
		/*---------------------*/
		NUAN_E_NOK = 0x80000000,
		/// <summary>
		/// Members without a value count up by one from the explicit value before them, so
		/// NUAN_E_NOTIMPLEMENTED is 0x80000001 and NUAN_E_NOTINITIALIZED is 0x80000002.
		/// </summary>
		NUAN_E_NOTIMPLEMENTED,
		NUAN_E_NOTINITIALIZED,
		NUAN_E_COULDNOTOPENFILE,
		NUAN_E_FILEREADERROR,
		NUAN_E_FILEWRITEERROR,
		NUAN_E_NULLPOINTER,
		NUAN_E_INVALIDARG,
		NUAN_E_INVALIDHANDLE,
		NUAN_E_BUFFERTOOSMALL,
		NUAN_E_OUTOFMEMORY,
		NUAN_E_ENGINENOTFOUND,
		NUAN_E_LANGUAGENOTFOUND,
		NUAN_E_MODULENOTFOUND,
		NUAN_E_CONVERSIONFAILED,
		NUAN_E_OUTOFRANGE,
		NUAN_E_INVALIDPOINTER,
		NUAN_E_WRONG_STATE,
		NUAN_E_INVALIDPARAM,
		NUAN_E_ALREADYINITIALIZED,
		NUAN_E_NOTFOUND,
		NUAN_E_FEATEXTRACT,
		NUAN_E_MAXCHANNELS,
		NUAN_E_ENDOFINPUT,
		NUAN_E_ALREADYDEFINED,
		NUAN_E_NOTCOMPATIBLE,
		NUAN_E_FILENOTLOADED,
		NUAN_E_FOLDERREADERROR,

		/* Internal Error codes */
		/*----------------------*/

		NUAN_E_NON_DOCUMENTED_ERROR = 0x80000100,
		/// <summary>
		/// Counting restarts from the block base here, so NUAN_E_BUSY is 0x80000101 and
		/// NUAN_E_READONLY is 0x80000102.
		/// </summary>
		NUAN_E_BUSY,
		NUAN_E_READONLY,
		NUAN_E_FILECLOSE,
		NUAN_E_FILESEEK,
		NUAN_E_INVALIDCHAR,
		NUAN_E_WRONG_BUFFER_SIZE,
		NUAN_E_EMPTY_LHSTRING,
		NUAN_E_MALLOC,
		NUAN_E_DATA_IN_USE,
		NUAN_E_INVALID_DATA,
		NUAN_E_INVALID_DATATYPE,
		NUAN_E_NULL_HANDLE,
		NUAN_E_NULL_POINTER,
		NUAN_E_SYSTEM_ERROR,
		NUAN_E_MAPPING,
		NUAN_E_HANDLEWASOPEN,
		NUAN_E_INVALID_FLAG_COMBINATION,
		NUAN_E_UNRELEASEDMODULES,
		NUAN_E_INTFNOTFOUND,

		/* Out of Resource Error codes */
		/*-----------------------------*/

		NUAN_E_OUTOFRESOURCE = 0x80000200,

		/* Version Error codes */
		/*---------------------*/

		NUAN_E_VERSION = 0x80000300,


		/* Subsystem-specific error codes */
		/*--------------------------------*/
		/* Speech Dictionary */
		/*-------------------*/

		NUAN_E_DICT_WRONGTXTDCTFORMAT = 0x80000400,
		NUAN_E_DICT_CORRUPTBUFFER = 0x8000040E,
		NUAN_E_DICT_UNKNOWNSTREAMFORMAT = 0x80000416,


		/* General Warnings */
		/*------------------*/

		NUAN_W_FALSE = 0x00000001,
		NUAN_W_ALREADYPRESENT,
		NUAN_W_ENDOFINPUT,
		NUAN_W_CHARSKIPPED,
		NUAN_W_NOINPUTTEXT,
		NUAN_W_NON_DOCUMENTED_WARNING = 0x00001fff,
		/// <summary>
		/// Set explicitly to 6, because implicit numbering after the 0x1fff member would give
		/// 0x2000; it comes right after NUAN_W_NOINPUTTEXT, which is 5.
		/// </summary>
		NUAN_W_EOF = 0x00000006,


		/* TTS-specific error codes */
		/*--------------------------*/

		NUAN_E_TTS_NOINPUTTEXT = 0x80000800,
		NUAN_E_TTS_INSTBUSY,
		NUAN_E_TTS_AUDIOOUTOPEN,
		NUAN_E_TTS_NOLANGUAGE,
		NUAN_E_TTS_AUDIOOUTWRITE,
		NUAN_E_TTS_VOICENOTFOUND,
		NUAN_E_TTS_PPNOTFOUND,
		NUAN_E_TTS_USERSTOP,
		NUAN_E_TTS_ILLFORMEDINPUTDOC,
		NUAN_E_TTS_INVALIDINPUTDOC,
		NUAN_E_TTS_DPSLINK,
		NUAN_E_TTS_NOMORETEXT,
		/// <summary>
		/// Agrees with the implicit count: NUAN_E_TTS_NOMORETEXT, the member before it, is
		/// 0x8000080B.
		/// </summary>
		NUAN_E_TTS_DPSOVERFLOW = 0x8000080C,
		NUAN_E_TTS_MISSING_OUTDEVICE = 0x80000880
	}

	/// <summary>
	/// The message arrives by ref. While native code can still invoke this delegate, keep it
	/// referenced from managed code, because the marshaled function pointer does not stop the
	/// delegate from being collected.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate NUAN_ERROR fnOutNotify(nint userData, ref VE_CALLBACKMSG message);
}
