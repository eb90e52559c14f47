namespace Boardmaker.Editor;

/// <summary>
/// The window's root page: it shows the splash screen while the app starts, then the main page in
/// its place.
/// </summary>
public class AppShell : Shell
{
    public AppShell(SplashScreen splashScreen, IServiceProvider serviceProvider)
    {
        FlyoutBehavior = FlyoutBehavior.Disabled;
        SetNavBarIsVisible(splashScreen, false);
        Items.Add(new ShellContent { Content = splashScreen });
    }

    /// <summary>
    /// Replaces the splash screen with the main page and gives the window the main page's size.
    /// </summary>
    public void SetMainPage(MainPage mainPage)
    {
        SetNavBarIsVisible(mainPage, false);
        Items.Clear();
        Items.Add(new ShellContent { Content = mainPage });
        mainPage.SetInitialMainPageSize();
    }
}
