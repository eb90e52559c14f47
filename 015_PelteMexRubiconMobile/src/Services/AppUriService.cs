using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Mobile.Services;

public class AppUriService(ILogger<AppUriService> logger) : IAppUriService
{

    /// <summary>
    /// Static, so a queued URL is shared by all instances. Only the latest URL is kept.
    /// </summary>
    private static string? PendingUrl { get; set; }
    private ILogger<AppUriService> _logger = logger;

    public void HandleUrl(string url)
    {
        if (UIStateService.IsReady)
        {
            OpenUrl(url);
            return;
        }

        // UI not ready yet (e.g. a cold start notification tap) —
        // queue the url and flush it once the board is fully rendered.
        PendingUrl = url;
        // Each early call registers another flush. Flushes that run after the first find nothing
        // pending and do nothing.
        UIStateService.WhenReady(FlushPendingUrl);
    }

    private void OpenUrl(string url)
    {
        JsCallbackContext
            .RunCallback<object>("appUriService", url)
            .FireAndForget(_logger);
    }

    private void FlushPendingUrl()
    {
        if (PendingUrl != null)
        {
            OpenUrl(PendingUrl);
            PendingUrl = null;
        }
    }
}
