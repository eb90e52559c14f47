using System.Runtime.CompilerServices;
using Boardmaker.AppHostBase.Client;

namespace Boardmaker.Editor;

public partial class MainPage
{
    /// <summary>
    /// The page's window messages go to the window it is shown in, from the moment it has one.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == nameof(Window) && Window is not null)
        {
            WindowHandler = new WindowHandler(Window, _windowHandlerLogger);
        }
    }

    /// <summary>
    /// The main page is the app's last page: once it leaves its window, the web view and the page's
    /// bridge to .NET are shut down.
    /// </summary>
    private async Task CheckLanviLinExit()
    {
        await mainPageHelper.ShutdownWebView();
    }
}
