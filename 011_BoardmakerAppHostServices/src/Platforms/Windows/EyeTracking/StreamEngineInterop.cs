using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    /// <summary>
    /// P/Invokes of the eye tracker's native stream engine, in the shapes <see cref="EyeTrackingUtil"/>
    /// calls. Every call answers a <see cref="tobii_error_t"/>; the out values hold only on no error.
    /// </summary>
    public static partial class StreamEngineInterop
    {
        private const string Library = "stream_engine";

        public enum tobii_field_of_use_t : int
        {
            TOBII_FIELD_OF_USE_INTERACTIVE = 1,
        }

        /// <summary>
        /// A log the engine writes to, passed by reference; null for none.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class tobii_custom_log_t
        {
            public IntPtr log_context;
            public tobii_log_func_t log_func;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void tobii_log_func_t(IntPtr log_context, tobii_log_level_t level, [MarshalAs(UnmanagedType.LPStr)] string text);

        /// <summary>
        /// Creates the API context with the engine's own allocator.
        /// </summary>
        public static tobii_error_t tobii_api_create(out IntPtr api, tobii_custom_log_t custom_log)
        {
            return tobii_api_create(out api, IntPtr.Zero, custom_log);
        }

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern tobii_error_t tobii_api_create(out IntPtr api, IntPtr custom_alloc, tobii_custom_log_t custom_log);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern tobii_error_t tobii_api_destroy(IntPtr api);

        /// <summary>
        /// The URLs of the eye trackers connected to this computer, in the order the engine reports them.
        /// </summary>
        public static tobii_error_t tobii_enumerate_local_device_urls(IntPtr api, out List<string> urls)
        {
            var found = new List<string>();
            var result = tobii_enumerate_local_device_urls(api, (url, _) => found.Add(url), IntPtr.Zero);
            urls = found;
            return result;
        }

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern tobii_error_t tobii_enumerate_local_device_urls(IntPtr api, tobii_device_url_receiver_t receiver, IntPtr user_data);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern tobii_error_t tobii_device_create(IntPtr api, [MarshalAs(UnmanagedType.LPStr)] string url, tobii_field_of_use_t field_of_use, out IntPtr device);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern tobii_error_t tobii_device_destroy(IntPtr device);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern tobii_error_t tobii_get_device_info(IntPtr device, out tobii_device_info_t device_info);
    }
}
