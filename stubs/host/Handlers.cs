// Stands in for the Windows handlers of MAUI (WindowHandler, WebViewHandler), which give a MAUI
// Window and WebView their WinUI platform views. Without a screen they only hand out the stand-in
// platform views; no property is mapped.
using Microsoft.Maui.Handlers;

namespace HostStandIns;

public sealed class WinUIWindowHandler() : ElementHandler<IWindow, Microsoft.UI.Xaml.Window>(new PropertyMapper<IWindow, WinUIWindowHandler>())
{
    protected override Microsoft.UI.Xaml.Window CreatePlatformElement() => new();
}

public sealed class WebView2Handler() : ViewHandler<IWebView, Microsoft.UI.Xaml.Controls.WebView2>(new PropertyMapper<IWebView, WebView2Handler>())
{
    protected override Microsoft.UI.Xaml.Controls.WebView2 CreatePlatformView() => new();
}
