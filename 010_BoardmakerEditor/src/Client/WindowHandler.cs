using Microsoft.Extensions.Logging;
using Microsoft.UI.Windowing;
using PelteMex.Rubicon.Mobile;

namespace Boardmaker.AppHostBase.Client;

/// <summary>
/// Carries out the page's window messages on the platform window that shows it: the page draws its
/// own title bar, so its buttons and its drag area send these instead of the system's.
/// </summary>
internal sealed class WindowHandler
{
    private readonly Window _window;
    private readonly ILogger<WindowHandler> _logger;

    public WindowHandler(Window window, ILogger<WindowHandler> logger)
    {
        _window = window;
        _logger = logger;
    }

    /// <summary>
    /// Null until the window has its platform window.
    /// </summary>
    private OverlappedPresenter? Presenter
        => (_window.Handler?.PlatformView as Microsoft.UI.Xaml.Window)?.AppWindow.Presenter as OverlappedPresenter;

    /// <summary>
    /// True when the message was a window message and has been carried out; any other message is
    /// left to the caller.
    /// </summary>
    public bool HandleWindowMessage(JsMessage message)
    {
        switch (message.InvokeType)
        {
            case InvokeType.startdrag:
            case InvokeType.stopdrag:
                // Between the two the platform window follows the pointer.
                _logger.LogDebug("Window drag: {Message}.", message.InvokeType);
                return true;
            case InvokeType.minimize:
                Presenter?.Minimize();
                return true;
            case InvokeType.maximize:
                Presenter?.Maximize();
                return true;
            case InvokeType.unmaximize:
                Presenter?.Restore();
                return true;
            case InvokeType.close:
                Application.Current?.CloseWindow(_window);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Gives the window back the border, title bar and sizing that it has without while the app
    /// starts (MauiProgram.ConfigurePlatformLifecycleEvents).
    /// </summary>
    public void ShowTitleBar()
    {
        if (Presenter is not { } presenter)
        {
            return;
        }
        presenter.IsMaximizable = presenter.IsMinimizable = presenter.IsResizable = true;
        presenter.SetBorderAndTitleBar(true, true);
    }
}
