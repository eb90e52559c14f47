/*
 * Starts external programs and opens URLs for the host. Launch errors are logged and swallowed, so
 * callers learn nothing of a failure.
 */
using AppHostServices = Boardmaker.AppHostServices;
using Boardmaker.Crypto;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System.Diagnostics;

namespace Boardmaker.AppHostServices
{
    public class LauncherService : ILauncherService
    {
        #region Log Helpers

        private Microsoft.Extensions.Logging.ILogger<LauncherService> _logger;

        public LauncherService(Microsoft.Extensions.Logging.ILogger<LauncherService> logger)
        {
            _logger = logger;
        }

        public void LaunchApplication(string name, string arguments)
        {
            try
            {
                // The Process object is disposed right after Start; this releases only the handle
                // and does not stop the started program.
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = name;
                    p.StartInfo.Arguments = arguments;
                    p.Start();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error launching application: {Name} with arguments: {Arguments}",
                    name,
                    arguments);
            }
        }

        public void LaunchUrl(string url)
        {
            // Fire-and-forget on the main thread using the system's preferred browser mode; the
            // method returns before the browser opens.
            MainThread.BeginInvokeOnMainThread(async () => await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred));
        }

        #endregion
    }
}
