using Boardmaker.AppHostServices.Views;

namespace Boardmaker.Editor.Services.Views;

/// <summary>
/// Serves the page shown in the app's window: the app page that App sets, or the page it shows
/// inside (the splash screen or the main page of the AppShell).
/// </summary>
public class CurrentViewProvider : ICurrentViewProvider
{
    private Page _appPage;

    public void SetAppPage(Page appPage)
    {
        _appPage = appPage;
    }

    public Page CurrentPage => (_appPage as Shell)?.CurrentPage ?? _appPage;

    public INavigation Navigation => CurrentPage.Navigation;

    /// <summary>
    /// Null when the current page presents no overlays.
    /// </summary>
    public IOverlayViewPresenter OverlayViewPresenter => CurrentPage as IOverlayViewPresenter;
}
