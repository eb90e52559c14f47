/*
 * Reads native memory into managed structs, one at a time or as an array of contiguous elements
 * spaced by marshaled size; a zero pointer or a nonpositive length gives null.
 */
using System;
using System.Runtime.InteropServices;

namespace Briteza.Tts.Nuance.Interop
{
	internal static class MarshalHelper
	{
		public static T PtrToStructure<T>(nint ptr)
			{
				return (T)Marshal.PtrToStructure(ptr, typeof(T));
			}

			public static T[] PtrToStructures<T>(System.IntPtr ptr, int arrayLength)
			{
				if (ptr == System.IntPtr.Zero || arrayLength <= 0)
				{
					return null;
				}
				T[] array = new T[arrayLength];
				int elementSize = Marshal.SizeOf(typeof(T));
				long baseAddress = ptr.ToInt64();
				for (int i = 0; i < arrayLength; i++)
				{
					// Offsets are multiplied as long to avoid int overflow: three 12-byte elements
					// at address B are read from B, B+12 and B+24.
					nint elementPtr = new System.IntPtr(baseAddress + (long)elementSize * i);
					array[i] = PtrToStructure<T>(elementPtr);
				}
				return array;
			}
        }
}
