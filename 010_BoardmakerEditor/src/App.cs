/*
 * The application class shows a splash screen inside an app shell as soon as the window is
 * created. It defers all startup work until the splash reports it has loaded. The app manager is
 * then resolved and initialized with a 17-stage progress reporter that feeds the splash text and
 * bar, and the shell is switched to the main page on the main thread. Any startup failure is shown
 * on the splash and logged. Incoming app links go either to SSO callback handling or to the URI
 * service.
 */
using Autofac;
using Common.NetStandard.Diagnostics;
using PelteMex.Interfaces;
using PelteMex.Rubicon.Infrastructure.IoC;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using Boardmaker.AppHostServices;
using Boardmaker.AppHostServices.Views;
using Boardmaker.Editor.Services.Views;
using Boardmaker.Editor.Services;
using Boardmaker.Editor.ViewModels;

namespace Boardmaker.Editor;

public partial class App : Application
{
    private const string WindowTitle = "Boardmaker 7 Editor";

    private readonly IServiceProvider _serviceProvider;

    private readonly ILogger<App> _logger;
    private readonly IAppUriService _appUriService;

    public App(
        IServiceProvider serviceProvider,
        IAppUriService appUriService,
        ILogger<App> logger)
    {
        _serviceProvider = serviceProvider;
        _appUriService = appUriService;
        _logger = logger;

        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        // Passing OnSplashScreenLoaded as the splash callback lets the window appear before any
        // initialization runs.
        var splashScreen = new SplashScreen(OnSplashScreenLoaded);
        var appShell = new AppShell(splashScreen, _serviceProvider);
        var window = new Window(appShell) { Title = WindowTitle };

        // After window setup, the shell is registered as the app page through a cast to the
        // concrete CurrentViewProvider, so the ICurrentViewProvider registration must resolve to
        // that type or the cast throws.
        window.SetupSplashScreenWindow();
        ((CurrentViewProvider)_serviceProvider.GetRequiredService<ICurrentViewProvider>()).SetAppPage(appShell);

        return window;
    }

    private async Task OnSplashScreenLoaded(SplashScreenViewModel vm)
    {
        try
        {
            // Logs whether the static AppMngr was already set before this callback assigns it.
            _logger.LogDebug("[Startup] OnSplashScreenLoaded entered (AppMngr already resolved before: {WasResolved}).", MauiProgram.AppMngr != null);
            await vm.UpdateSplashText("Initializing application...").ConfigureAwait(false);

            // Splash shows granular progress (17 stages).
            using (var startupProgress = new StartupProgress(
                vm.UpdateSplashText, value => vm.ProgressValue = value, 17, _logger))
            {
                MauiProgram.AppMngr = _serviceProvider.GetRequiredService<AppMngr>();
                // The test-build flag is the one that InteropDotnetModule recorded in the container.
                var isTestBuild = _serviceProvider.GetRequiredService<ILifetimeScope>().ComponentRegistry.Properties[ContainerBuilderExtensions.IsInTestBuildKey] is true;
                // The test-build flag is true only when the container property holds boolean true;
                // any other value, including null, gives false.
                await MauiProgram.AppMngr.InitializeAsync(_serviceProvider, startupProgress, ProductType.LFSEditor, isTestBuild).ConfigureAwait(false);
            }

            // Reclaim InitializeAsync's transient heap before the splash tears down.
            if (OperatingSystem.IsAndroid())
            {
                // Android only: a blocking, compacting collection of all generations.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Aggressive, blocking: true, compacting: true);
                // Integer division truncates, so 52,428,800 bytes logs as 50 MB.
                _logger.LogDebug("Post-GC heap: {MB:N0} MB", GC.GetTotalMemory(false) / 1024 / 1024);
            }

            await vm.UpdateSplashText("Starting Application...").ConfigureAwait(false);
            await OpenMainPage(_serviceProvider).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Any exception from initialization or from opening the main page lands here and
            // leaves the splash showing the message.
            await vm.SetErrorMessage("An error occured while starting the application." + Environment.NewLine +
                "Please try to restart, update or reinstall the app." + Environment.NewLine + Environment.NewLine +
                $"({ex.UnwrappedAndBaseMessage()})").ConfigureAwait(false);
            _logger.LogError(ex, "Exception in SplashScreen callback");
        }
    }

    private static async Task OpenMainPage(IServiceProvider serviceProvider)
    {
        // Assumes the first window's page is still the AppShell built in CreateWindow; MainPage is
        // resolved and set on the main thread.
        await DeviceTask.RunOnMainThread(
            () => ((AppShell)(Application.Current!.Windows[0].Page!))!
            .SetMainPage(serviceProvider.GetRequiredService<MainPage>())).ConfigureAwait(false);
    }


    protected override void OnAppLinkRequestReceived(Uri uri)
    {
        base.OnAppLinkRequestReceived(uri);

        // SSO callbacks are consumed here; other links log only scheme and host at information
        // level, while the full URI is logged only at debug.
        if(SsoAuthService.IsAuthCallback(uri))
        {
            SsoAuthService.HandleAuthCallback(uri);
        }
        else
        {
            _logger.LogInformation("[App] Received app link. Scheme={Scheme} Host={Host}", uri.Scheme, uri.Host);
            _logger.LogDebug("[App] App link: {Uri}", uri);
            _appUriService.HandleUrl(uri.ToString());
        }
    }
}
