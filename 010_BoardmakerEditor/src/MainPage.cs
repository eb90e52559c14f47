/*
 * Hosts the editor's web view behind a loading overlay and sizes the window. The constructor
 * resolves a logger and the app menu state from the Autofac scope, then has MainPageHelper set up
 * the web view. A "Navigated" property change shows the overlay again, HideLoadingOverlay fades it
 * out and shows the title bar, and unloading runs the exit check.
 */
using Autofac;
using Boardmaker.AppHostBase.Client;
using Boardmaker.AppHostServices;
using Microsoft.Extensions.Logging;
using NLog;
using Microsoft.UI.Windowing;
using WinRT.Interop;
using Microsoft.Maui.Platform;
using Color = Microsoft.Maui.Graphics.Color;

namespace Boardmaker.Editor;

public partial class MainPage : ContentPage
{
  // these are minimum heights/widths
  private const int MinimumWindowHeight = 750;

  private const int MinimumWindowWidth = 1350;

  internal WindowHandler WindowHandler;

  internal WebView MainWebView => mainWebView;

  private readonly ILogger<WindowHandler> _windowHandlerLogger;

  private MainPageHelper mainPageHelper;

  private bool _overlayHidden;

  public MainPage(ILifetimeScope appScope)
  {
    InitializeComponent();

    _windowHandlerLogger = appScope.Resolve<ILogger<WindowHandler>>();
    ShowAppMenu(appScope.Resolve<Services.AppMenu.AppMenuState>());

    mainPageHelper = new MainPageHelper(this, appScope);
    mainPageHelper.InitWebView();

    PropertyChanged += MainPage_PropertyChanged;
    Unloaded += OnUnloaded;
  }

  internal async Task HideLoadingOverlay()
  {
    if (_overlayHidden)
    {
      return;
    }

    // Set before the fade is awaited, so a call that arrives while the fade is still running
    // returns at once.
    _overlayHidden = true;

    // Fade inside MainThread to guarantee UI thread
    await MainThread.InvokeOnMainThreadAsync(async () =>
    {
      await loadingOverlay.FadeToAsync(0, 250, Easing.CubicIn);
      loadingOverlay.IsVisible = false;
      loadingOverlay.InputTransparent = true;
      // WindowHandler may not be assigned yet, and the null check then skips showing the title
      // bar.
      WindowHandler?.ShowTitleBar();
    });
  }

  private async void OnUnloaded(object sender, EventArgs e)
  {
    await CheckLanviLinExit();
  }
  
  /// <summary>
  /// Displays the loading overlay for another moment after a navigation, as async so not to 'jump' the UI.
  /// </summary>
  private async void MainPage_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
  {
    if (e.PropertyName == "Navigated")
    {
      // Yield back to WinUI so the compositor gets a turn
      await Task.Yield();
      loadingOverlay.IsVisible = true;
    }
  }
  public void SetInitialMainPageSize()
  {
    // Half the size change on each axis keeps the window centred as it grows: a 600-high window
    // gives (750 - 600) / 2 = 75, so Y moves up by 75.
    var heightVerticalOffset = Math.Floor((MinimumWindowHeight - Window.Height) / 2);
    var widthHorizontalOffset = Math.Floor((MinimumWindowWidth - Window.Width) / 2);

    // Clamped at zero so the shift cannot move the window past the top or left edge.
    Window.X = Math.Max(0, Window.X - widthHorizontalOffset);
    Window.Y = Math.Max(0, Window.Y - heightVerticalOffset);

    // Size and minimum share one value, so the window opens at the smallest size it can be shrunk
    // to.
    Window.Height = Window.MinimumHeight = MinimumWindowHeight;
    Window.Width = Window.MinimumWidth = MinimumWindowWidth;
    Window.MaximumWidth = Double.PositiveInfinity;
    Window.MaximumHeight = Double.PositiveInfinity;
  }
}
