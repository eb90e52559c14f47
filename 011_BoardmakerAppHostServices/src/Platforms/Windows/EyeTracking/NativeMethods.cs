using System;
using System.Runtime.InteropServices;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    /// <summary>
    /// Contains the Native Methods library for P/Invokes.
    /// </summary>
    class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        /// <summary>
        /// These are flag values for MonitorFromWindow's dwFlags, choosing which monitor is
        /// returned when the window is on none.
        /// </summary>
        public static uint MONITOR_DEFAULTTONULL = 0x00000000;
        public static uint MONITOR_DEFAULTTOPRIMARY = 0x00000001;
        public static uint MONITOR_DEFAULTTONEAREST = 0x00000002;

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetMonitorInfo(IntPtr hmonitor, [In, Out] MONITORINFOEX info);

        [DllImport("User32.dll", ExactSpelling = true)]
        public static extern IntPtr MonitorFromPoint(POINTSTRUCT pt, int flags);
    }

    /// <summary>
    /// Mirrors the Win32 MONITORINFOEX layout. cbSize has to match the marshalled size, and
    /// CharSet.Auto picks the wide form, which decides the size of the 32-char device name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Auto)]
    internal class MONITORINFOEX
    {
        /// <summary>
        /// Size of the structure in bytes.
        /// </summary>
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFOEX));

        /// <summary>
        /// variable RectangleMonitor.
        /// </summary>
        public RECT rcMonitor;

        /// <summary>
        /// variable RectangleWork.
        /// </summary>
        public RECT rcWork;

        /// <summary>
        /// variable Integerflags.
        /// </summary>
        public int dwFlags;

        /// <summary>
        /// Marshal the array of constant size 32 of type CharSet.Auto.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] szDevice = new char[32];
    }

    /// <summary>
    /// Two sequential ints. MonitorFromPoint takes this struct by value.
    /// </summary>
    internal struct POINTSTRUCT
    {
        public int x;
        public int y;

        public POINTSTRUCT(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
