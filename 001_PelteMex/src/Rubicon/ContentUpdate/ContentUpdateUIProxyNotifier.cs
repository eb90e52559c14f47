/*
 * Pushes the content update service's UpdatesStaged event to the JavaScript side as the
 * "contentUpdatesStaged" callback, passing along the staged package summaries. The constructor
 * subscribes, and only a managed Dispose unsubscribes. The callback task isn't awaited;
 * FireAndForget takes it with the logger.
 */
using Common.NetStandard.Resources;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Utils;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.ContentUpdate;

public sealed class ContentUpdateUIProxyNotifier : DisposableBase
{
    private const string ContentUpdatesStagedCallback = "contentUpdatesStaged";

    private readonly IContentUpdateService _contentUpdateService;
    private readonly IJsCallbackService _jsCallbackService;
    private readonly ILogger<ContentUpdateUIProxyNotifier> _logger;

    public ContentUpdateUIProxyNotifier(
      IContentUpdateService contentUpdateService,
      IJsCallbackService jsCallbackService,
      ILogger<ContentUpdateUIProxyNotifier> logger)
    {
        _contentUpdateService = contentUpdateService;
        _jsCallbackService = jsCallbackService;
        _logger = logger;

        _contentUpdateService.UpdatesStaged += OnUpdatesStaged;

        _logger.LogDebug("ContentUpdateUIProxyNotifier created and subscribed.");
    }
        
    private void OnUpdatesStaged(IReadOnlyList<ContentUpdatePackageSummary> updates)
    {
        try
        {
            // Only an InvalidOperationException thrown synchronously by RunCallback is caught
            // below; failures of the returned task are left to FireAndForget.
            _jsCallbackService.RunCallback(ContentUpdatesStagedCallback, updates).FireAndForget(_logger);
        }
        catch (InvalidOperationException e)
        {
            //JS callback service hasn't been initialized yet
            _logger.LogDebug(e, "Content updates were staged before JavaScript callbacks were initialized.");
        }
    }

    protected override void Dispose(bool disposeManaged)
    {
        base.Dispose(disposeManaged);
        // Base disposal runs first. On the non-managed path the event subscription is left in
        // place.
        if (!disposeManaged)
        {
            return;
        }
            
        _contentUpdateService.UpdatesStaged -= OnUpdatesStaged;
            
        _logger.LogDebug("ContentUpdateUIProxyNotifier disposed and unsubscribed.");
    }
}
