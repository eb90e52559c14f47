using Boardmaker.Editor.ViewModels;


namespace Boardmaker.Editor;

public partial class SplashScreen : ContentPage
{
    private readonly SplashScreenViewModel _vm;
    private readonly Func<SplashScreenViewModel, Task> _onLoaded;

    public SplashScreen(Func<SplashScreenViewModel, Task> onLoaded)
    {
        _vm = new SplashScreenViewModel();
        _onLoaded = onLoaded;
        BindingContext = _vm;

        InitializeComponent();

        // Handler is attached after InitializeComponent so bindings exist before startup work
        // reports progress.
        Loaded += SplashPage_Loaded;
    }


    private void SplashPage_Loaded(object? sender, EventArgs e)
    {
        Loaded -= SplashPage_Loaded; // run once

        // Runs the callback off the UI thread so the page can render; exceptions from it are not
        // observed here.
        Task.Run(async () =>
        {
            var currentThread = Thread.CurrentThread;
            currentThread.Name ??= "StartupThread";

            //initialize needs to be done on a separate thread to allow the UI to show
            await _onLoaded(_vm).ConfigureAwait(false);
        });
    }
}
