// Stands in for the Windows App SDK's top-level window (Microsoft.UI.Xaml.Window), its AppWindow and
// OverlappedPresenter (Microsoft.UI.Windowing), Windows.Graphics.PointInt32 and the WinRT.Interop namespace,
// which are not served here. There is no screen: the presenter keeps the window's state (minimized,
// maximized, restored; border, title bar) and the AppWindow its position for whoever asks, and each
// change of them shows on the Screen.
namespace Microsoft.UI.Xaml
{
    public class Window
    {
        public Microsoft.UI.Windowing.AppWindow AppWindow { get; } = new();

        public event EventHandler? Closed;

        public void Close() => Closed?.Invoke(this, EventArgs.Empty);
    }
}

namespace Microsoft.UI.Windowing
{
    public class AppWindow
    {
        public AppWindowPresenter Presenter { get; } = new OverlappedPresenter();

        public Windows.Graphics.PointInt32 Position { get; private set; }

        public void Move(Windows.Graphics.PointInt32 position)
        {
            if (!position.Equals(Position))
            {
                Position = position;
                HostStandIns.Screen.Show($"window at {position.X}, {position.Y}");
            }
        }
    }

    public class AppWindowPresenter;

    public enum OverlappedPresenterState { Maximized, Minimized, Restored }

    public class OverlappedPresenter : AppWindowPresenter
    {
        public OverlappedPresenterState State { get; private set; } = OverlappedPresenterState.Restored;
        public bool HasBorder { get; private set; } = true;
        public bool HasTitleBar { get; private set; } = true;
        public bool IsMaximizable { get; set; } = true;
        public bool IsMinimizable { get; set; } = true;
        public bool IsResizable { get; set; } = true;

        public void Minimize() => Show(State = OverlappedPresenterState.Minimized);
        public void Maximize() => Show(State = OverlappedPresenterState.Maximized);
        public void Restore() => Show(State = OverlappedPresenterState.Restored);

        private static void Show(OverlappedPresenterState state) => HostStandIns.Screen.Show("window " + state);

        public void SetBorderAndTitleBar(bool hasBorder, bool hasTitleBar)
        {
            HasBorder = hasBorder;
            HasTitleBar = hasTitleBar;
        }
    }
}

namespace Windows.Graphics
{
    public record struct PointInt32(int X, int Y);
}

namespace WinRT.Interop
{
    /// <summary>
    /// Namespace shim: only Windows-only code, which is not compiled here, calls into it.
    /// </summary>
    public static class WindowNative;
}
