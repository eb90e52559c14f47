// Stands in for the WinUI application (MAUI's MauiWinUIApplication), the platform application: on Windows
// it sets IPlatformApplication.Current to itself when it starts, and the code that takes the app's services
// from there (its loggers, for one) finds them. Here the start does the same with this one.
namespace HostStandIns;

public sealed class WinUIApplication(IServiceProvider services, IApplication application) : IPlatformApplication
{
    public IServiceProvider Services => services;

    public IApplication Application => application;
}
