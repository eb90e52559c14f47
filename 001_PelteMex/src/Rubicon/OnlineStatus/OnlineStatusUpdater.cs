/*
 * Forwards status updates to the online status service, which ignores unchanged values and logs
 * and announces real changes through its event.
 */
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.OnlineStatus;

[RubiconObjectProxyable]
public class OnlineStatusUpdater
{
    private readonly IOnlineStatusService _onlineStatusService;

    // Constructor injection for Autofac
    public OnlineStatusUpdater(IOnlineStatusService onlineStatusService)
    {
        _onlineStatusService = onlineStatusService;
    }

    public void SetOnlineStatus(bool isOnline)
    {
        _onlineStatusService.SetOnlineStatus(isOnline);
    }
}
