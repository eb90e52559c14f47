using PelteMex.Rubicon.Mobile.Services;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace Boardmaker.Editor.Services.AppMenu
{
    /// <summary>
    /// Managed state for the cross-platform menu. Notifies the platform layer
    /// when the item list changes, and dispatches command activations into JS.
    /// </summary>
    public class AppMenuState
    {
        private readonly ILogger<AppMenuState> _logger;

        public AppMenuState(ILogger<AppMenuState> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Raised when SetItems is called — the platform layer rebuilds its native
        /// menu from the new items.
        /// </summary>
        public event Action<IReadOnlyList<AppMenuItemState>>? ItemsChanged;

        /// <summary>
        /// Replaces the menu's item list with the snapshot supplied by JS.
        /// </summary>
        public void SetItems(IReadOnlyList<AppMenuItemState> items)
        {
            // A null list becomes empty, so listeners clear the menu rather than receive null.
            ItemsChanged?.Invoke(items ?? Array.Empty<AppMenuItemState>());
        }

        /// <summary>
        /// Fires a command activation into JS as the <c>appMenuCommand</c> context
        /// callback carrying the item's Id.
        /// </summary>
        public void InvokeCommand(string id)
        {
            // Not awaited; failures are logged instead of thrown, so menu clicks never wait on JS.
            JsCallbackContext.RunCallback<object?>("appMenuCommand", id).FireAndForget(_logger);
        }
    }
}
