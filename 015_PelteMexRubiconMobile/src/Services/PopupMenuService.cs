/*
 * Shows a popup menu through a JavaScript "popupMenuService" callback and blocks until the reply.
 * A non-null reply is the id of the chosen item, which runs through a PopupMenuHandler built for
 * the same menu and location.
 */
using PelteMex.Rubicon.Input.Menus;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using Microsoft.Extensions.Logging;
using ExecutionContext = PelteMex.Rubicon.Interface.Javascript.ExecutionContexts.ExecutionContext;

namespace PelteMex.Rubicon.Mobile.Services;

public class PopupMenuService : IPopupMenuService
{
    private readonly ILogger<PopupMenuService> _logger;

    public PopupMenuService(ILogger<PopupMenuService> logger)
    {
        _logger = logger;
        logger.LogDebug("PopupMenuService created with logger.");
    }

    public void ShowPopupMenu(PopupMenu menu, AtomPoint location)
    {
        // Bail - this is the js thread, which will cause a deadlock.
        if (ExecutionContext.Current?.IsJsThread == true)
        {
            return;
        }

        // The continuation unwraps the callback's result and Result blocks for it; the value is
        // the id that names the command to invoke.
        var id = JsCallbackContext.RunAsyncCallback("popupMenuService", new
        {
            location,
            menu,
        }).ContinueWith(
            t => t.GetAwaiter().GetResult(),
            TaskContinuationOptions.ExecuteSynchronously).Result;

        // A null reply invokes nothing.
        if (id != null)
        {
            var handler = new PopupMenuHandler(menu, location);
            handler.InvokeCommand(id);
        }
    }
}
