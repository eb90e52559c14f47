using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;

namespace Boardmaker.AppHostServices.Platforms.Windows
{
    /// <summary>
    /// Hides and shows the mouse pointer through the user32 display counter (the pointer shows
    /// while it is 0 or more). Where user32 is missing the call is logged and nothing changes.
    /// </summary>
    public class WindowsCursorService : ICursorService
    {
        private readonly ILogger<WindowsCursorService> _logger;

        public WindowsCursorService(ILogger<WindowsCursorService> logger)
        {
            _logger = logger;
        }

        [DllImport("user32.dll", EntryPoint = "ShowCursor")]
        private static extern int NativeShowCursor(bool show);

        public void HideCursor() => SetCursorVisible(false);

        public void ShowCursor() => SetCursorVisible(true);

        private void SetCursorVisible(bool visible)
        {
            try
            {
                // Each call moves the counter by one, so repeat until it is on the wanted side of 0.
                int count;
                do
                {
                    count = NativeShowCursor(visible);
                } while (visible ? count < 0 : count >= 0);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                _logger.LogWarning(ex, "[WindowsCursorService] The pointer cannot be shown or hidden on this platform.");
            }
        }
    }
}
