using Boardmaker.AppHostServices.ViewModels;

namespace Boardmaker.Editor.ViewModels;

/// <summary>
/// What the splash screen shows while the app starts: a status text, the start's progress, and an
/// error text once the start has failed.
/// </summary>
public class SplashScreenViewModel : BaseViewModel
{
    private string _splashText = string.Empty;
    private bool _isError;
    private double _progressValue;

    public string SplashText
    {
        get => _splashText;
        private set => SetProperty(ref _splashText, value);
    }

    public bool IsError
    {
        get => _isError;
        private set => SetProperty(ref _isError, value);
    }

    /// <summary>
    /// From 0 to 1; the progress bar shows only above 0.
    /// </summary>
    public double ProgressValue
    {
        get => _progressValue;
        set => SetProperty(ref _progressValue, value);
    }

    public Task UpdateSplashText(string text)
    {
        SplashText = text;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The text is set before the flag, so whoever sees IsError also sees the message.
    /// </summary>
    public Task SetErrorMessage(string message)
    {
        SplashText = message;
        IsError = true;
        return Task.CompletedTask;
    }
}
