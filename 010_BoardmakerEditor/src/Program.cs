using Boardmaker.Editor.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace Boardmaker.Editor;

/// <summary>
/// The start on a host without Windows: the host stand-ins (stubs/host) take the place of the WinUI
/// window, its WebView2 and the UI thread. The page's messages come from standard input, one
/// JsMessage JSON a line, and each script that the program runs in the page goes to standard
/// output, a line each; a line "menu LABEL" chooses that item of the window's menu instead, and
/// "pointer X Y" moves the pointer to that point of the screen.
/// BM_EDITOR_DATA_ROOT names the folder that keeps the editor's data.
/// </summary>
public static class Program
{
    public static int Main()
    {
        var dataRoot = Environment.GetEnvironmentVariable("BM_EDITOR_DATA_ROOT");
        if (string.IsNullOrEmpty(dataRoot))
        {
            Console.Error.WriteLine("Set BM_EDITOR_DATA_ROOT to the folder that keeps the editor's data.");
            return 2;
        }
        var loop = HostStandIns.Host.Install(Path.GetFullPath(dataRoot));

        var mauiApp = MauiProgram.CreateMauiApp();
        var app = mauiApp.Services.GetRequiredService<IApplication>();
        // As the WinUI application does when it starts: it is the platform application, with the app's services.
        IPlatformApplication.Current = new HostStandIns.WinUIApplication(mauiApp.Services, app);
        app.Handler = new HostStandIns.WinUIApplicationHandler();
        var window = (Window)app.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
        var windowHandler = new HostStandIns.WinUIWindowHandler(mauiApp.Services);
        window.Handler = windowHandler;
        var windowClosed = false;
        window.Destroying += (_, _) => windowClosed = true;

        // The splash screen starts the app; the main page takes its place, or it shows the error.
        var shell = (AppShell)window.Page!;
        var splash = (SplashScreenViewModel)shell.CurrentPage.BindingContext;
        loop.RunUntil(() => shell.CurrentPage is MainPage || splash.IsError);
        if (shell.CurrentPage is not MainPage mainPage)
        {
            Console.Error.WriteLine(splash.SplashText);
            return 1;
        }

        // The pages and the web view get their platform views; the page loads and the bridge scripts run.
        shell.Handler = new HostStandIns.WinUIPageHandler();
        mainPage.Handler = new HostStandIns.WinUIPageHandler();
        mainPage.MainWebView.Handler = new HostStandIns.WebView2Handler();
        loop.RunUntil(() => loop.IsIdle);
        var page = ((WebView2)mainPage.MainWebView.Handler.PlatformView!).CoreWebView2!;

        var inputEnded = false;
        new Thread(() =>
        {
            while (Console.In.ReadLine() is { } line)
            {
                if (line.StartsWith("menu "))
                {
                    loop.DispatchTracked(() => windowHandler.ChooseMenuItem(line["menu ".Length..]));
                }
                else if (line.Split(' ') is ["pointer", var x, var y])
                {
                    loop.DispatchTracked(() => HostStandIns.User32.MovePointer(int.Parse(x), int.Parse(y)));
                }
                else if (!string.IsNullOrWhiteSpace(line))
                {
                    loop.DispatchTracked(() => page.PostWebMessageAsJson(line));
                }
            }
            loop.Dispatch(() => inputEnded = true);
        }) { IsBackground = true, Name = "StandardInput" }.Start();
        loop.RunUntil(() => (inputEnded || windowClosed) && loop.IsIdle);

        // As when the window closes.
        var termination = MauiProgram.OnTermination();
        loop.RunUntil(() => termination.IsCompleted);
        return 0;
    }
}
