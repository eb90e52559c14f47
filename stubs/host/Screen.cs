// Stands in for the screen that the Windows host shows its dialogs, browser and window on. There is
// none: what would appear on it (an alert, a page opened in the browser, the window's new state, the
// pointer shown or hidden) is written to screen.log in the data folder, a line each, from any thread.
namespace HostStandIns;

public static class Screen
{
    private static string? _log;

    internal static void Install(string dataRoot) => _log = Path.Combine(dataRoot, "screen.log");

    public static void Show(string line)
    {
        if (_log is not null)
            lock (_log) File.AppendAllText(_log, line.ReplaceLineEndings(" ") + Environment.NewLine);
    }
}
