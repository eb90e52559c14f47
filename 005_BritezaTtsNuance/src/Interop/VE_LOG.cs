/*
 * Cdecl callback type, passed to Initialize, that receives one log message string.
 */
using System.Runtime.InteropServices;

namespace Briteza.Tts.Nuance.Interop
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void fnLog(string message);
}
