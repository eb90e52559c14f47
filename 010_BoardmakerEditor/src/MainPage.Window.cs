using System.Runtime.CompilerServices;
using Boardmaker.AppHostBase.Client;
using Boardmaker.Editor.Services.AppMenu;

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
    /// The window's menu bar: one menu of the items that the page last set, rebuilt each time it sets
    /// them; a chosen item goes back to the page through InvokeCommand.
    /// </summary>
    private void ShowAppMenu(AppMenuState appMenu)
    {
        appMenu.ItemsChanged += items => MainThread.BeginInvokeOnMainThread(() =>
        {
            var menu = new MenuBarItem { Text = AppInfo.Current.Name };
            foreach (var item in items)
            {
                var entry = new MenuFlyoutItem { Text = item.Label, IsEnabled = item.Enabled };
                entry.Clicked += (_, _) => appMenu.InvokeCommand(item.Id);
                menu.Add(entry);
            }
            if (items.Count == 0)
                MenuBarItems.Clear();
            else if (MenuBarItems.Count == 0)
                MenuBarItems.Add(menu);
            else
                MenuBarItems[0] = menu;
        });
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
