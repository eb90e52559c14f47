namespace Boardmaker.Editor;

public static class SplashScreenWindow
{
    // The splash screen's size (SplashScreen.xaml).
    private const double SplashWidth = 750;
    private const double SplashHeight = 450;

    /// <summary>
    /// Fixes the window at the splash screen's size until the main page takes over
    /// (MainPage.SetInitialMainPageSize lifts the limits).
    /// </summary>
    public static void SetupSplashScreenWindow(this Window window)
    {
        window.Width = window.MinimumWidth = window.MaximumWidth = SplashWidth;
        window.Height = window.MinimumHeight = window.MaximumHeight = SplashHeight;
    }
}
