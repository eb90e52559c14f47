/*
 * Converts .NET strings to and from null-terminated UTF-8 buffers in unmanaged memory for P/Invoke
 * parameters marked with this custom marshaler. Managed-to-native allocates with AllocHGlobal and
 * writes a trailing zero byte, and the runtime later hands that pointer to CleanUpNativeData to
 * free it. Native-to-managed scans for the terminator, copies that many bytes and decodes them.
 */
namespace Briteza.Marshalling
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public class LPUTF8Str : ICustomMarshaler
    {
        private static LPUTF8Str instance = new LPUTF8Str();

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeHGlobal(pNativeData);
        }

        public int GetNativeDataSize()
        {
            return Marshal.SizeOf(typeof(Byte));
        }

        public int GetNativeDataSize(IntPtr ptr)
        {
            int idx = 0;

            // Counts bytes up to, but not including, the first zero byte; "hé" is stored as 68 C3
            // A9 00, giving 3.
            while (Marshal.ReadByte(ptr, idx) > 0)
            {
                idx++;
            }
            return idx;
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            if (ManagedObj == null)
            {
                return IntPtr.Zero;
            }
            if (ManagedObj.GetType() != typeof(String))
            {
                throw new ArgumentException("ManagedObj", "Can only marshal type of System.String");
            }
            IntPtr ptr = IntPtr.Zero;
            Byte[] utf8Data = Encoding.UTF8.GetBytes((string)ManagedObj);
            // The extra byte holds the zero terminator written after the copy.
            ptr = Marshal.AllocHGlobal(utf8Data.Length + 1);

            Marshal.Copy(utf8Data, 0, ptr, utf8Data.Length);
            Marshal.WriteByte(ptr, utf8Data.Length, 0);
            return ptr;
        }


        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero) { return null; }
            int size = GetNativeDataSize(pNativeData);

            Byte[] utf8Data = new Byte[size];

            Marshal.Copy(pNativeData, utf8Data, 0, size);
            return Encoding.UTF8.GetString(utf8Data);
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            // The cookie is ignored, so every caller shares one instance that keeps no per-call
            // state.
            return instance;
        }
    }
}
