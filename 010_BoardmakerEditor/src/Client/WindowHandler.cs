using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Windowing;
using PelteMex.Rubicon.Mobile;
using Windows.Graphics;

namespace Boardmaker.AppHostBase.Client;

/// <summary>
/// Carries out the page's window messages on the platform window that shows it: the page draws its
/// own title bar, so its buttons and its drag area send these instead of the system's.
/// </summary>
internal sealed class WindowHandler
{
    private readonly Window _window;
    private readonly ILogger<WindowHandler> _logger;
    private IDispatcherTimer? _dragTimer;
    private (POINT Pointer, PointInt32 Window) _dragStart;

    public WindowHandler(Window window, ILogger<WindowHandler> logger)
    {
        _window = window;
        _logger = logger;
    }

    /// <summary>
    /// Null until the window has its platform window.
    /// </summary>
    private AppWindow? AppWindow => (_window.Handler?.PlatformView as Microsoft.UI.Xaml.Window)?.AppWindow;

    private OverlappedPresenter? Presenter => AppWindow?.Presenter as OverlappedPresenter;

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X;
        public int Y;
    }

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out POINT point);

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
                if (message.InvokeType == InvokeType.startdrag)
                    StartDrag();
                else
                    StopDrag();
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
    /// Every frame until StopDrag the window moves by as much as the pointer has moved since now.
    /// </summary>
    private void StartDrag()
    {
        if (AppWindow is not { } appWindow || !GetCursorPos(out var pointer))
        {
            return;
        }
        _dragStart = (pointer, appWindow.Position);
        if (_dragTimer is null)
        {
            _dragTimer = _window.Dispatcher.CreateTimer();
            _dragTimer.Interval = TimeSpan.FromMilliseconds(16);
            _dragTimer.Tick += (_, _) => FollowPointer();
        }
        _dragTimer.Start();
    }

    /// <summary>
    /// The window takes the pointer's last move and stays there.
    /// </summary>
    private void StopDrag()
    {
        if (_dragTimer is { IsRunning: true })
        {
            _dragTimer.Stop();
            FollowPointer();
        }
    }

    private void FollowPointer()
    {
        if (AppWindow is { } appWindow && GetCursorPos(out var pointer))
        {
            appWindow.Move(new PointInt32(_dragStart.Window.X + pointer.X - _dragStart.Pointer.X, _dragStart.Window.Y + pointer.Y - _dragStart.Pointer.Y));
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
