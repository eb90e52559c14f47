// Stands in for the region-interaction library's own gaze source: on a thread of its own it connects to
// the first eye tracker the native stream engine finds (trying again each second until one is there),
// subscribes to its gaze points and hands each one on, until disposed.
using System.Drawing;
using System.Runtime.InteropServices;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Gaze;
using Briteza.EyeTracking.RegionInteraction.Standard.Util.Logging;

namespace Briteza.EyeTracking.RegionInteraction.Standard
{
    internal sealed class StreamEngineGazeProvider : IGazeProvider
    {
        private const string Library = "stream_engine";
        private const int NoError = 0, TimedOut = 6, FieldOfUseInteractive = 1, Valid = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct GazePoint
        {
            public long TimestampUs;
            public int Validity;
            public float X, Y;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void UrlReceiver([MarshalAs(UnmanagedType.LPStr)] string url, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GazePointCallback(ref GazePoint point, IntPtr userData);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int tobii_api_create(out IntPtr api, IntPtr customAlloc, IntPtr customLog);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int tobii_api_destroy(IntPtr api);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int tobii_enumerate_local_device_urls(IntPtr api, UrlReceiver receiver, IntPtr userData);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int tobii_device_create(IntPtr api, [MarshalAs(UnmanagedType.LPStr)] string url, int fieldOfUse, out IntPtr device);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int tobii_device_destroy(IntPtr device);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int tobii_gaze_point_subscribe(IntPtr device, GazePointCallback callback, IntPtr userData);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int tobii_gaze_point_unsubscribe(IntPtr device);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int tobii_wait_for_callbacks(int deviceCount, IntPtr[] devices);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int tobii_device_process_callbacks(IntPtr device);

        private readonly ILog _log;
        private readonly GazePointCallback _callback;
        private volatile bool _stop;

        public event EventHandler<GazePointEventArgs> GazePointReceived;

        public StreamEngineGazeProvider(ILog log)
        {
            _log = log;
            _callback = OnGazePoint;
            new Thread(Run) { IsBackground = true, Name = "Gaze points" }.Start();
        }

        public void Dispose() => _stop = true;

        private void OnGazePoint(ref GazePoint point, IntPtr userData) =>
            GazePointReceived?.Invoke(this, new GazePointEventArgs(point.Validity == Valid, new PointF(point.X, point.Y)));

        private void Run()
        {
            try
            {
                if (tobii_api_create(out IntPtr api, IntPtr.Zero, IntPtr.Zero) != NoError)
                {
                    _log?.Warn("RegionInteraction: the stream engine does not start");
                    return;
                }
                while (!_stop)
                {
                    string url = null;
                    tobii_enumerate_local_device_urls(api, (found, _) => url ??= found, IntPtr.Zero);
                    if (url != null && tobii_device_create(api, url, FieldOfUseInteractive, out IntPtr device) == NoError)
                    {
                        _log?.Info($"RegionInteraction: reading gaze from '{url}'");
                        Stream(device);
                        tobii_device_destroy(device);
                    }
                    if (!_stop)
                        Thread.Sleep(1000);
                }
                tobii_api_destroy(api);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                _log?.Warn("RegionInteraction: no stream engine", ex);
            }
        }

        /// <summary>
        /// Hands on the device's gaze points until disposed or the device is lost.
        /// </summary>
        private void Stream(IntPtr device)
        {
            if (tobii_gaze_point_subscribe(device, _callback, IntPtr.Zero) != NoError)
                return;
            IntPtr[] devices = [device];
            while (!_stop)
            {
                int result = tobii_wait_for_callbacks(1, devices);
                if (result == TimedOut)
                    continue;
                if (result != NoError || tobii_device_process_callbacks(device) != NoError)
                    break;
            }
            tobii_gaze_point_unsubscribe(device);
        }
    }
}
