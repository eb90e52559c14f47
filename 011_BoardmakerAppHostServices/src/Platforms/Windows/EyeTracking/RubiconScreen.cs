using System.Drawing;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Screen;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    /// <summary>
    /// This class represents a screen (aka monitor) in eye tracking terms. A screen has a unique device name, 
    /// an absolute position and size in screen coordinates.
    /// </summary>
    public class RubiconScreen : IScreen
    {
        private RubiconScreen() { }

        /// <summary>
        /// Rejects empty or inverted rectangles, so every created screen has positive bounds and
        /// working area.
        /// </summary>
        internal static RubiconScreen Factory(string deviceName, Rectangle workingArea, Rectangle bounds)
        {
            if (workingArea.Width <= 0 || workingArea.Height <= 0)
            {
                throw new ArgumentException("Working area width and height must be greater than zero");
            }

            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                throw new ArgumentException("Bounds width and height must be greater than zero");
            }

            return new RubiconScreen() 
            { 
                DeviceName = deviceName, 
                WorkingArea = workingArea, 
                Bounds = bounds 
            };
        }

        internal static RubiconScreen Factory()
        {
            var primaryMonitor = new MONITORINFOEX();
            // The return value is ignored; if the call fails the zeroed structure yields zero
            // sizes and the overload above throws.
            var _ = NativeMethods.GetMonitorInfo(NativeMethods.MonitorFromPoint(new POINTSTRUCT(1, 1), (int)NativeMethods.MONITOR_DEFAULTTONULL), primaryMonitor); // Upperleft corner should be on primary monitor
            // Win32 RECT holds edges, not size, so width and height come from right minus left and
            // bottom minus top.
            int bw = primaryMonitor.rcMonitor.right - primaryMonitor.rcMonitor.left;
            int bh = primaryMonitor.rcMonitor.bottom - primaryMonitor.rcMonitor.top;
            Rectangle monitorBounds = new Rectangle(primaryMonitor.rcMonitor.left, primaryMonitor.rcMonitor.top, bw, bh);
            int ww = primaryMonitor.rcWork.right - primaryMonitor.rcWork.left;
            int wh = primaryMonitor.rcWork.bottom - primaryMonitor.rcWork.top;
            Rectangle workingArea = new Rectangle(
                primaryMonitor.rcWork.left,
                primaryMonitor.rcWork.top,
                ww,
                wh
            );
            // szDevice is a fixed char buffer; the trailing null padding is trimmed from the string.
            return Factory(new string(primaryMonitor.szDevice).TrimEnd('\0'), workingArea, monitorBounds);
        }

        /// <summary>
        /// An empty app rectangle cannot locate a monitor, so the primary monitor is used instead.
        /// </summary>
        internal static RubiconScreen Factory(Rectangle appBounds)
        {
            if (appBounds.Width <= 0 || appBounds.Height <= 0)
            {
                return Factory();
            }

            MONITORINFOEX monitor = new MONITORINFOEX();
            // The centre point decides the monitor when the window spans several, e.g. bounds
            // (100,100,800,600) test point (500,400); the nearest monitor is taken if the point
            // lies off-screen.
            if (!NativeMethods.GetMonitorInfo(NativeMethods.MonitorFromPoint(new POINTSTRUCT(appBounds.Left + appBounds.Width / 2, appBounds.Top + appBounds.Height / 2), (int)NativeMethods.MONITOR_DEFAULTTONEAREST), monitor))
            {
                // A failed lookup falls back to the primary monitor instead of building a screen
                // from empty data.
                return Factory();
            }

            int bw = monitor.rcMonitor.right - monitor.rcMonitor.left;
            int bh = monitor.rcMonitor.bottom - monitor.rcMonitor.top;
            Rectangle monitorBounds = new Rectangle(monitor.rcMonitor.left, monitor.rcMonitor.top, bw, bh);
            int ww = monitor.rcWork.right - monitor.rcWork.left;
            int wh = monitor.rcWork.bottom - monitor.rcWork.top;
            Rectangle workingArea = new Rectangle(
                monitor.rcWork.left,
                monitor.rcWork.top,
                ww,
                wh
            );
            return Factory(new string(monitor.szDevice).TrimEnd('\0'), workingArea, monitorBounds);
        }

        internal static RubiconScreen Factory(nint appHandle)
        {
            var monitor = new MONITORINFOEX();
            // Unlike the rectangle overload there is no fallback: a failed lookup leaves zero
            // sizes, which the validating factory rejects with an ArgumentException.
            NativeMethods.GetMonitorInfo(NativeMethods.MonitorFromWindow(appHandle, NativeMethods.MONITOR_DEFAULTTONEAREST), monitor);
            int bw = monitor.rcMonitor.right - monitor.rcMonitor.left;
            int bh = monitor.rcMonitor.bottom - monitor.rcMonitor.top;
            Rectangle monitorBounds = new Rectangle(monitor.rcMonitor.left, monitor.rcMonitor.top, bw, bh);
            int ww = monitor.rcWork.right - monitor.rcWork.left;
            int wh = monitor.rcWork.bottom - monitor.rcWork.top;
            Rectangle workingArea = new Rectangle(
                monitor.rcWork.left,
                monitor.rcWork.top,
                ww,
                wh
            );
            return Factory(new string(monitor.szDevice).TrimEnd('\0'), workingArea, monitorBounds);
        }

        #region Public properties

        /// <summary>
        /// Device name of the monitor. This value is uniquely identifying a screen on a machine.
        /// </summary>
        public string DeviceName { get; private set; }

        /// <summary>
        /// Absolute position and dimensions of the working area of the monitor in screen coordinates excluding taskbar and sidebars.
        /// </summary>
        public Rectangle WorkingArea { get; private set; }

        /// <summary>
        /// Absolute position and dimensions of the screen in screen coordinates.
        /// </summary>
        public Rectangle Bounds { get; private set; }

        #endregion

    }
}
