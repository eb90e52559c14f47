/*
 * Lets Rubicon proxies open a URI in the system's external browser instead of an in-app view.
 */
using PelteMex.Rubicon.Rubicon;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using AppHostServices = Boardmaker.AppHostServices;

namespace Boardmaker.AppHostServices
{
    [RubiconObjectProxyable]
    public class BrowserService
    {
        public void OpenLinkExternal(Uri uri)
        {
            // Returns at once and the open runs later on the main thread, so the caller gets no
            // result or error from it.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var options = new BrowserLaunchOptions { LaunchMode = BrowserLaunchMode.External };
                await Browser.OpenAsync(uri, options);
            });
        }
    }
}
