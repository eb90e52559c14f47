/*
 * Points the boardmakereditor scheme's open command at the running executable, writing under the
 * current user's classes key. It acts only when the assembly carries a non-empty InstallerVersion
 * metadata attribute. The effective command is rewritten only when it is absent or quotes an
 * executable that no longer exists. Every path returns Continue, and exceptions are logged rather
 * than thrown.
 */
using Microsoft.Win32;
using System.Linq;
using System.Reflection;

namespace Boardmaker.Editor.WinUI.Migrations;

/// <summary>
/// Keeps boardmakereditor:// associated with this executable in builds that
/// carry an installer version. If the effective registration points at a
/// different existing executable, it is left alone.
/// </summary>
internal sealed class ProtocolHandlerMigration : IStartupMigration
{
    public string Id => "protocol-handler";

    private static readonly MigrationLog Log = new("protocol-handler");
    private const string Scheme = AppLinks.Scheme;
    private static readonly string EffectiveCommandKeyPath = $@"{Scheme}\shell\open\command";
    private static readonly string UserSchemeKeyPath = $@"Software\Classes\{Scheme}";
    private static readonly string UserCommandKeyPath = $@"{UserSchemeKeyPath}\shell\open\command";

    public MigrationOutcome Run(string[] commandLineArgs)
    {
        try
        {
            if (!ShouldManageProtocolRegistration())
            {
                Log.Write($"{Scheme}:// registration belongs to an installed build; local build will not change it.");
                return MigrationOutcome.Continue;
            }

            var currentExe = Environment.ProcessPath;
            if (currentExe is null)
            {
                Log.Write("ProcessPath unavailable; cannot register protocol handler.");
                return MigrationOutcome.Continue;
            }

            // Quoting the path and %1 keeps spaces intact, so C:\Apps\Editor.exe yields
            // "C:\Apps\Editor.exe" "%1".
            var wanted = $"\"{currentExe}\" \"%1\"";
            var current = ReadEffectiveCommand();

            // The comparison ignores case, so a registration that differs only in letter case
            // counts as current and is not rewritten.
            if (string.Equals(current, wanted, StringComparison.OrdinalIgnoreCase))
            {
                Log.Write($"{Scheme}:// already registered for this exe; nothing to do.");
                return MigrationOutcome.Continue;
            }
            // A command not in quoted-path form makes PointsToMissingExecutable return false, so
            // it is left alone.
            if (current is not null && !PointsToMissingExecutable(current))
            {
                Log.Write($"{Scheme}:// is registered to another existing executable; leaving it unchanged.");
                return MigrationOutcome.Continue;
            }

            Log.Write(current is null
                ? $"{Scheme}:// not registered; registering with command {wanted}."
                : $"{Scheme}:// registered with stale command \"{current}\"; rewriting as {wanted}.");
            RegisterHandler(wanted);
            Log.Write($"{Scheme}:// handler registered.");
        }
        catch (Exception ex)
        {
            Log.Write("Protocol handler registration failed: " + ex.GetType().Name + ": " + ex.Message);
        }
        return MigrationOutcome.Continue;
    }

    /// <summary>
    /// Any InstallerVersion attribute with a non-whitespace value enables management; without one,
    /// Run only logs and returns.
    /// </summary>
    private static bool ShouldManageProtocolRegistration() =>
        typeof(ProtocolHandlerMigration).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .Any(attribute => attribute.Key == "InstallerVersion"
                && !string.IsNullOrWhiteSpace(attribute.Value));

    /// <summary>
    /// Takes the text between the first pair of quotes, expands environment variables in it, and
    /// reports whether no file exists there; for "" "%1", close is 1, so the result is false.
    /// </summary>
    private static bool PointsToMissingExecutable(string command)
    {
        if (!command.StartsWith('"')) return false;
        var close = command.IndexOf('"', 1);
        if (close < 2) return false;
        var path = Environment.ExpandEnvironmentVariables(command[1..close]);
        return !File.Exists(path);
    }

    /// <summary>
    /// Reads through HKEY_CLASSES_ROOT, the merged per-user and machine view; returns null when the
    /// key is missing or the default value is not a string.
    /// </summary>
    private static string? ReadEffectiveCommand()
    {
        using var key = Registry.ClassesRoot.OpenSubKey(EffectiveCommandKeyPath);
        return key?.GetValue(null) as string;
    }

    private static void RegisterHandler(string command)
    {
        // A user-scoped HKCU\Software\Classes\<scheme> key takes higher per-user
        // priority than HKLM for the same name, so this wins for the current
        // user regardless of what may have been registered in machine scope.
        using (var scheme = Registry.CurrentUser.CreateSubKey(UserSchemeKeyPath))
        {
            // The URL: display name and the empty URL Protocol value mark this key as a URI
            // scheme.
            scheme.SetValue(null, $"URL:{Scheme}");
            scheme.SetValue("URL Protocol", string.Empty);
        }
        using var commandKey = Registry.CurrentUser.CreateSubKey(UserCommandKeyPath);
        commandKey.SetValue(null, command);
    }
}
