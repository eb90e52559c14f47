// Installs the host stand-ins (see each file) before the MAUI app is built.
using Microsoft.Maui.Controls.Internals;

namespace HostStandIns;

public static class Host
{
    /// <summary>
    /// Makes the calling thread the UI thread, roots the Essentials stand-ins in dataRoot and puts the host's
    /// programs (explorer.exe, beside the app) on the PATH, as Windows' own folder is.
    /// </summary>
    public static MainLoop Install(string dataRoot)
    {
        Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + Path.PathSeparator + AppContext.BaseDirectory);
        var loop = MainLoop.Install();
        Essentials.Install(dataRoot);
        Screen.Install(dataRoot);
        User32.Install();
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontNamedSizes());
        return loop;
    }
}
