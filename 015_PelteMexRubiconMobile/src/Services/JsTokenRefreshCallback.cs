/*
 * Runs the JavaScript callback registered under "tokenRefreshService" through the tracker-based
 * async path. The task completes when the script reports back, and the returned string is
 * discarded.
 */
using RubiconInterface.Http;
using System.Threading.Tasks;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Mobile.Services;

public class JsTokenRefreshCallback : ITokenRefreshCallback
{
    private IJsCallbackService _jsCallbackService;

    public JsTokenRefreshCallback(IJsCallbackService jsCallbackService)
    {
        _jsCallbackService = jsCallbackService;
    }

    public async Task Run()
    {
        await _jsCallbackService.RunAsyncCallback("tokenRefreshService", null);
    }
}
