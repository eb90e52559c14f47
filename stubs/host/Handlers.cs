// Stands in for the Windows handlers of MAUI (ApplicationHandler, WindowHandler, PageHandler,
// WebViewHandler), which give the MAUI app, its window, pages and web view their WinUI platform
// views. Without a screen they only hand out the stand-in platform views; no property is mapped but
// the window's menu bar, which shows on the Screen and whose items the host can choose. The window's
// context serves the app's services and the window's alerts, which show on the Screen.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace HostStandIns;

/// <summary>
/// Carries out the app's command to close a window: its platform window closes.
/// </summary>
public sealed class WinUIApplicationHandler() : ElementHandler<IApplication, object>(
    new PropertyMapper<IApplication, WinUIApplicationHandler>(),
    new CommandMapper<IApplication, WinUIApplicationHandler>
    {
        [nameof(IApplication.CloseWindow)] = (_, _, window) => ((window as IWindow)?.Handler?.PlatformView as Microsoft.UI.Xaml.Window)?.Close(),
    })
{
    protected override object CreatePlatformElement() => new();
}

/// <summary>
/// A window whose platform window has closed is destroyed, as WinUI's Closed event does it. Its menu
/// bar shows on the Screen each time it changes, a menu a line ("menu Name: Item, Other (disabled)").
/// </summary>
public sealed class WinUIWindowHandler : ElementHandler<IWindow, Microsoft.UI.Xaml.Window>
{
    private IMenuBar? _menuBar;

    public WinUIWindowHandler(IServiceProvider services) : base(new PropertyMapper<IWindow, WinUIWindowHandler>
        {
            [nameof(IMenuBarElement.MenuBar)] = MapMenuBar,
        })
        => SetMauiContext(new MauiContext(new WindowServices(services)));

    /// <summary>
    /// What a click on the menu bar's enabled item with this label does; any other label does nothing.
    /// </summary>
    public void ChooseMenuItem(string label)
        => (_menuBar?.SelectMany(menu => menu).OfType<IMenuFlyoutItem>().FirstOrDefault(item => item.Text == label && item.IsEnabled))?.Clicked();

    private static void MapMenuBar(WinUIWindowHandler handler, IWindow window)
    {
        var menuBar = (window as IMenuBarElement)?.MenuBar;
        if (menuBar is null && handler._menuBar is null)
        {
            return;
        }
        handler._menuBar = menuBar;
        IList<IMenuBarItem> menus = menuBar is null ? [] : menuBar;
        if (menus.Count == 0)
        {
            Screen.Show("menu");
        }
        foreach (var menu in menus)
        {
            Screen.Show($"menu {menu.Text}: " + string.Join(", ", menu.OfType<IMenuFlyoutItem>().Select(item => item.IsEnabled ? item.Text : item.Text + " (disabled)")));
        }
    }

    protected override Microsoft.UI.Xaml.Window CreatePlatformElement() => new();

    protected override void ConnectHandler(Microsoft.UI.Xaml.Window platformView) => platformView.Closed += OnClosed;

    protected override void DisconnectHandler(Microsoft.UI.Xaml.Window platformView) => platformView.Closed -= OnClosed;

    private void OnClosed(object? sender, EventArgs e) => VirtualView.Destroying();

    /// <summary>
    /// The app's services, and the window's alert dialog under the key that MAUI's AlertManager asks
    /// for (its DisplayAlertServiceKey).
    /// </summary>
    private sealed class WindowServices(IServiceProvider services) : IKeyedServiceProvider
    {
        private const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";

        public object? GetService(Type serviceType) => services.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey)
            => AlertKey.Equals(serviceKey) && serviceType == typeof(Func<Page, AlertArguments, Task<bool>>)
                ? (Func<Page, AlertArguments, Task<bool>>)ShowAlert
                : (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey)
            => GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No {serviceType} under the key {serviceKey}.");

        /// <summary>
        /// Nobody sits at the screen, so the alert is answered at once with its cancel button.
        /// </summary>
        private static Task<bool> ShowAlert(Page page, AlertArguments alert)
        {
            Screen.Show($"alert \"{alert.Title}\": {alert.Message} [{alert.Cancel}]");
            return Task.FromResult(false);
        }
    }
}

/// <summary>
/// A page's platform view: the page is then shown, and may show dialogs.
/// </summary>
public sealed class WinUIPageHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, WinUIPageHandler>())
{
    protected override object CreatePlatformView() => new();
}

public sealed class WebView2Handler() : ViewHandler<IWebView, Microsoft.UI.Xaml.Controls.WebView2>(new PropertyMapper<IWebView, WebView2Handler>())
{
    protected override Microsoft.UI.Xaml.Controls.WebView2 CreatePlatformView() => new();
}
