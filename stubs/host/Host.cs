// Installs the host stand-ins (see each file) before the MAUI app is built.
using Microsoft.Maui.Controls.Internals;

namespace HostStandIns;

public static class Host
{
    /// <summary>
    /// Makes the calling thread the UI thread and roots the Essentials stand-ins in dataRoot.
    /// </summary>
    public static MainLoop Install(string dataRoot)
    {
        var loop = MainLoop.Install();
        Essentials.Install(dataRoot);
        Screen.Install(dataRoot);
        User32.Install();
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontNamedSizes());
        return loop;
    }
}
