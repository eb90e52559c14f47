using Boardmaker.Editor.Services.Files;
using PelteMex.Rubicon.Rubicon;

namespace Boardmaker.Editor.Services.AppMenu
{
    /// <summary>
    /// The <c>appMenu</c> interop object. Forwards the JS-supplied items list to
    /// <see cref="AppMenuState.SetItems"/>. The inbound command dispatch
    /// (<c>appMenuCommand</c> context callback) goes through
    /// <see cref="PelteMex.Rubicon.Mobile.Services.JsCallbackContext"/> directly.
    /// </summary>
    [RubiconObjectProxyable]
    public class AppMenuService
    {
        /// <summary>
        /// Shared singleton; the platform layer listens to its ItemsChanged event.
        /// </summary>
        private readonly AppMenuState _state;

        public AppMenuService(AppMenuState state)
        {
            _state = state;
        }

        /// <summary>
        /// Replaces the platform menu's entries; commands fire back through the
        /// <c>appMenuCommand</c> context callback with the item's Id.
        /// </summary>
        public void SetItems(List<AppMenuItemState> items)
        {
            // The JS list is passed on as-is and not copied, so later changes to it are seen by
            // listeners.
            _state.SetItems(items);
        }
    }
}
