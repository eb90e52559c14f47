using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Microsoft.Win32;

namespace Boardmaker.Editor.WinUI.Migrations;

/// <summary>
/// Repairs Windows compatibility state that makes this app render blurry and zoomed in.
/// A DPI compatibility layer recorded for the editor's exe (an <c>AppCompatFlags\Layers</c>
/// value, or a persistent <c>__COMPAT_LAYER</c> environment variable) forces the process to be
/// DPI-unaware, which Windows then bitmap-scales.
/// <para>
/// The migration strips DPI tokens from those sources, logs diagnostics about other possible
/// sources (parent process, custom shim databases, machine-wide environment, embedded manifest),
/// and relaunches once when the running process is still DPI-unaware. A relaunch marker and a
/// one-time heal sentinel keep it from relaunching repeatedly.
/// </para>
/// </summary>
internal sealed partial class DpiCompatLayerMigration : IStartupMigration
{
    /// <summary>Compatibility-layer tokens that force DPI virtualization.</summary>
    private static readonly string[] DpiLayerTokens = { "DPIUNAWARE", "GDIDPISCALING" };

    /// <summary>File names of the editor's exe whose Layers values are repaired.</summary>
    private static readonly string[] LegacyEditorExeNames = { "Boardmaker 7 Editor.exe", "Boardmaker.Editor.exe" };

    /// <summary>Layers entries can live in either hive, in both the 64-bit and 32-bit registry views.</summary>
    private static readonly (RegistryHive Hive, RegistryView View, string Name)[] LayersLocations =
    {
        (RegistryHive.LocalMachine, RegistryView.Registry64, "HKLM64"),
        (RegistryHive.LocalMachine, RegistryView.Registry32, "HKLM32"),
        (RegistryHive.CurrentUser, RegistryView.Registry64, "HKCU64"),
        (RegistryHive.CurrentUser, RegistryView.Registry32, "HKCU32"),
    };

    /// <summary>Variable consulted by the compatibility infrastructure.</summary>
    private const string CompatLayerVariable = @"__COMPAT_LAYER";

    private const string LayersSubKey = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";

    private static readonly MigrationLog Log = new("dpi-compat-layer");

    /// <summary>
    /// Stamped before every relaunch. If the relaunched instance is still DPI-unaware, a fresh
    /// marker makes it continue instead of relaunching again.
    /// </summary>
    private static readonly MarkerFile RelaunchMarker = new("dpi-compat-relaunch.marker");

    private static readonly TimeSpan RelaunchMarkerLifetime = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Claimed before a heal attempt when there was nothing to strip, so that attempt happens only
    /// once; cleared again as soon as the process starts DPI-aware.
    /// </summary>
    private static readonly MarkerFile HealAttemptSentinel = new("dpi-compat-heal-attempted.marker");

    // Win32 DPI entry points.
    [LibraryImport("user32.dll")]
    private static partial IntPtr GetThreadDpiAwarenessContext();

    [LibraryImport("user32.dll")]
    private static partial int GetAwarenessFromDpiAwarenessContext(IntPtr dpiAwarenessContext);

    [LibraryImport("shcore.dll")]
    private static unsafe partial int GetProcessDpiAwareness(IntPtr hprocess, out int awareness);

    public string Id => "dpi-compat-layer";

    public MigrationOutcome Run(string[] commandLineArgs)
    {
        try
        {
            string? envBefore = Environment.GetEnvironmentVariable(CompatLayerVariable);
            bool unaware = IsProcessDpiUnaware();
            Log.Write(
                $"Startup check. ProcessPath={Environment.ProcessPath}, DpiAwareness=[{DescribeDpiAwareness()}], " +
                $"{CompatLayerVariable}={envBefore ?? "(not set)"}, " +
                $"Args=[{string.Join(' ', commandLineArgs.Skip(1))}]");

            // Both cleanups must run, so the non-short-circuiting | is used; with || the
            // environment variable would be left alone whenever a Layers value was stripped.
            bool stripped = RemoveStaleDpiLayersValues() | RemoveStaleDpiEnvironmentVariable();

            // A set __COMPAT_LAYER alone is worth the diagnostics even when the process is
            // DPI-aware, since it shows an inherited session that may affect later launches.
            if (unaware || envBefore != null)
            {
                LogAnomalyDiagnostics();
            }

            if (!unaware)
            {
                // A healthy start clears any earlier heal attempt's sentinel.
                if (HealAttemptSentinel.Clear())
                {
                    Log.Write("Process is DPI-aware again; cleared the heal-attempt sentinel.");
                }

                Log.Write(stripped
                    ? "Stale DPI flags scrubbed; process is already DPI-aware, no relaunch needed."
                    : "Process is DPI-aware and no stale flags found; nothing to do.");
                return MigrationOutcome.Continue;
            }

            // Checked before the sentinel so that a relaunched instance that is still unaware
            // never claims or consumes the one-time heal attempt.
            if (RelaunchMarker.IsFresh(RelaunchMarkerLifetime))
            {
                Log.Write(
                    "Process is DPI-unaware but a relaunch already happened moments ago; NOT relaunching " +
                    "again. See diagnostics above for the source that survived it.");
                return MigrationOutcome.Continue;
            }

            // Nothing was stripped, so the source is elsewhere (e.g. a custom shim database or the
            // launcher's session). Attempt the cache/environment heal only once per sentinel claim.
            if (!stripped && !HealAttemptSentinel.TryClaim())
            {
                Log.Write(
                    "Process is DPI-unaware, nothing left to scrub, and the one-time cache/environment heal " +
                    "was already attempted; continuing zoomed. The source is outside our reach (e.g. a custom " +
                    "shim database or a poisoned launcher session) — see diagnostics above.");
                return MigrationOutcome.Continue;
            }

            TouchExecutableToInvalidateShimCache();
            // Clears the variable in this process only, so the relaunched child does not inherit
            // DPI tokens from this environment block.
            Environment.SetEnvironmentVariable(CompatLayerVariable, null);

            Log.Write(stripped
                ? "Flags scrubbed and process is DPI-unaware; relaunching."
                : "Registry already clean but process is DPI-unaware; attempting one-time cache/environment heal and relaunching.");

            // The marker is stamped before relaunching, so the child always sees it as fresh and
            // falls into the no-relaunch branch if it is still DPI-unaware.
            RelaunchMarker.Touch();
            bool relaunched = ProcessRelauncher.TryRelaunch(commandLineArgs, Log);
            Log.Write(relaunched ? "Relaunch succeeded; exiting this instance." : "Relaunch FAILED; continuing in this (zoomed) instance.");
            // ExitProcess tells the caller to stop running the remaining migrations, since this
            // instance is exiting in favour of the relaunched one.
            return relaunched ? MigrationOutcome.ExitProcess : MigrationOutcome.Continue;
        }
        catch (Exception ex)
        {
            Log.Write($"Unexpected failure: {ex}");
            return MigrationOutcome.Continue;
        }
    }

    /// <summary>
    /// Strips DPI tokens from every Layers value that targets the editor's exe, in each hive and
    /// registry view. Returns whether any value was rewritten or deleted.
    /// </summary>
    private static bool RemoveStaleDpiLayersValues()
    {
        bool removedAny = false;

        foreach ((RegistryHive hive, RegistryView view, string name) in LayersLocations)
        {
            try
            {
                using RegistryKey root = RegistryKey.OpenBaseKey(hive, view);
                using RegistryKey? layers = root.OpenSubKey(LayersSubKey, writable: true);
                // A null result means either absent or not writable; both are logged the same and
                // the location is skipped.
                if (layers == null)
                {
                    Log.Write($"{name}: Layers key does not exist or is not writable.");
                    continue;
                }

                // Only names matching the editor's exe are touched; entries for other programs in
                // the same key are never modified.
                string[] matching = layers.GetValueNames().Where(IsBoardmakerEditorLayersValue).ToArray();
                if (matching.Length == 0)
                {
                    Log.Write($"{name}: no Layers value targeting a Boardmaker editor exe.");
                    continue;
                }

                foreach (string valueName in matching)
                {
                    // Non-string values are left alone because token stripping applies only to
                    // REG_SZ text.
                    if (layers.GetValue(valueName) is not string layersValue)
                    {
                        Log.Write($"{name}: \"{valueName}\" is not a string value; leaving it alone.");
                        continue;
                    }

                    Log.Write($"{name}: found Layers value \"{valueName}\" = \"{layersValue}\".");
                    (bool anyDpi, string? cleaned) = StripDpiTokens(layersValue);

                    if (!anyDpi)
                    {
                        Log.Write($"{name}: value contains no DPI tokens; leaving it alone.");
                        continue;
                    }

                    if (cleaned == null)
                    {
                        layers.DeleteValue(valueName);
                        Log.Write($"{name}: deleted the Layers value.");
                    }
                    else
                    {
                        layers.SetValue(valueName, cleaned);
                        Log.Write($"{name}: rewrote the Layers value as \"{cleaned}\".");
                    }

                    removedAny = true;
                }
            }
            catch (Exception ex) when (ex is SecurityException or UnauthorizedAccessException or IOException)
            {
                Log.Write($"{name}: cannot modify Layers key: {ex.GetType().Name}: {ex.Message}");
            }
        }

        return removedAny;
    }

    /// <summary>
    /// Matches the running exe's full path, or any path whose file name is one of the editor's exe names,
    /// so entries for other install locations are caught as well.
    /// </summary>
    private static bool IsBoardmakerEditorLayersValue(string valueName)
    {
        // Exact full-path match covers the running exe even if its file name differs from the
        // known names below.
        if (string.Equals(valueName, Environment.ProcessPath, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Trailing whitespace is trimmed so a value name such as "C:\x\Boardmaker.Editor.exe "
        // still matches by file name.
        ReadOnlySpan<char> fileName = valueName.AsSpan().TrimEnd();
        // Both separators are accepted; a name with no separator is compared as a bare file name.
        int lastSeparator = fileName.LastIndexOfAny('\\', '/');

        if (lastSeparator >= 0)
        {
            fileName = fileName[(lastSeparator + 1)..];
        }

        foreach (string exeName in LegacyEditorExeNames)
        {
            if (fileName.Equals(exeName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Strips DPI tokens from a persistent <c>__COMPAT_LAYER</c> in the user environment so future
    /// launches no longer inherit them.
    /// </summary>
    private static bool RemoveStaleDpiEnvironmentVariable()
    {
        try
        {
            using RegistryKey? env = Registry.CurrentUser.OpenSubKey(@"Environment", writable: true);
            // A missing Environment key and a missing or non-string value both count as nothing to
            // strip.
            string? value = env?.GetValue(CompatLayerVariable) as string;
            if (value == null)
            {
                return false;
            }

            Log.Write($"HKCU\\Environment: persistent {CompatLayerVariable}=\"{value}\" found.");
            (bool anyDpi, string? cleaned) = StripDpiTokens(value);

            if (!anyDpi)
            {
                return false;
            }

            if (cleaned == null)
            {
                // env is non-null here because value was read through it.
                env!.DeleteValue(CompatLayerVariable);
                Log.Write($"HKCU\\Environment: deleted the variable.");
            }
            else
            {
                env!.SetValue(CompatLayerVariable, cleaned);
                Log.Write($"HKCU\\Environment: rewrote the variable as \"{cleaned}\".");
            }

            return true;
        }
        catch (Exception ex) when (ex is SecurityException or UnauthorizedAccessException or IOException)
        {
            Log.Write($"HKCU\\Environment: cannot inspect/modify: {ex.GetType().Name}: {ex.Message}");
            return false;
        }
    }

    private static (bool AnyDpi, string? Cleaned) StripDpiTokens(string layers)
    {
        // Tokens are space-separated; repeated spaces produce no empty tokens, and the rewritten
        // value is joined with single spaces.
        string[] tokens = layers.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string[] kept = tokens.Where(t => !DpiLayerTokens.Contains(t, StringComparer.OrdinalIgnoreCase)).ToArray();

        // No token matched, so the input is returned unchanged and the caller leaves the value as
        // it was.
        if (kept.Length == tokens.Length)
        {
            return (false, layers);
        }

        // Only DPI tokens remain: delete instead of leaving a dangling ~.
        if (kept.Length == 0 || (kept.Length == 1 && kept[0] == "~"))
        {
            return (true, null);
        }

        return (true, string.Join(' ', kept));
    }

    /// <summary>
    /// Updates the exe's last-write time so Windows re-evaluates its cached compatibility entry.
    /// Best-effort.
    /// </summary>
    private static void TouchExecutableToInvalidateShimCache()
    {
        try
        {
            string? exe = Environment.ProcessPath;
            if (exe == null)
            {
                return;
            }

            // Rewrites the exe's timestamp; a read-only or locked file lands in the catch and the
            // relaunch still proceeds.
            File.SetLastWriteTimeUtc(exe, DateTime.UtcNow);
            Log.Write("Touched exe last-write time to invalidate its AppCompat cache entry.");
        }
        catch (Exception ex)
        {
            Log.Write($"Could not touch exe to invalidate the AppCompat cache: {ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Null handle means the current process; awareness 0 is the unaware level, and a failing call
    /// is treated as not unaware.
    /// </summary>
    private static bool IsProcessDpiUnaware() => GetProcessDpiAwareness(IntPtr.Zero, out int awareness) == 0 && awareness == 0;

    /// <summary>
    /// Logs everything that could contribute a DPI-unaware verdict, so a remaining anomaly is
    /// explained rather than silent: the parent process, every Layers key, custom shim databases,
    /// the machine-wide environment and the embedded manifest.
    /// </summary>
    private static void LogAnomalyDiagnostics()
    {
        LogParentProcess();

        foreach ((RegistryHive hive, RegistryView view, string name) in LayersLocations)
        {
            DumpLayersKey(hive, view, name);
        }

        DumpCustomShimDatabases();
        LogMachineEnvironmentVariable();
        LogEmbeddedManifestDpiSettings();
    }

    /// <summary>
    /// Enumerates <c>AppCompatFlags\Custom</c> and <c>\InstalledSDB</c> per hive and view: shim
    /// databases keyed on our exe live outside <c>Layers</c>.
    /// </summary>
    private static void DumpCustomShimDatabases()
    {
        foreach ((RegistryHive hive, RegistryView view, string name) in LayersLocations)
        {
            try
            {
                using RegistryKey root = RegistryKey.OpenBaseKey(hive, view);
                using RegistryKey? custom = root.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Custom");
                string[] customNames = custom?.GetSubKeyNames() ?? Array.Empty<string>();
                // Custom subkeys are named per exe, so the same exe-name matcher as for Layers
                // values applies.
                string[] ours = customNames.Where(IsBoardmakerEditorLayersValue).ToArray();
                Log.Write(
                    $"{name} Custom shim dump: {customNames.Length} exe entr{(customNames.Length == 1 ? "y" : "ies")}" +
                    $"{(ours.Length == 0 ? "; none target us" : "; TARGETING US: " + string.Join(", ", ours))}.");

                using RegistryKey? installed = root.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\InstalledSDB");
                foreach (string dbId in installed?.GetSubKeyNames() ?? Array.Empty<string>())
                {
                    using RegistryKey? db = installed!.OpenSubKey(dbId);
                    Log.Write($"{name} InstalledSDB: {dbId} Description=\"{db?.GetValue("DatabaseDescription")}\" " +
                              $"Path=\"{db?.GetValue("DatabasePath")}\"");
                }
            }
            catch (Exception ex)
            {
                Log.Write($"{name} custom shim dump failed: {ex.GetType().Name}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Logs the parent process's id and name: a launcher can pass its compatibility session on to
    /// the processes it starts.
    /// </summary>
    private static void LogParentProcess()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(
                $"SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {Environment.ProcessId}");
            // FirstOrDefault yields 0 when WMI returns no row, which is then reported as unknown.
            int parentId = searcher.Get()
                .Cast<ManagementObject>()
                .Select(o => Convert.ToInt32(o["ParentProcessId"]))
                .FirstOrDefault();

            if (parentId == 0)
            {
                Log.Write("Parent process: unknown.");
                return;
            }

            string parentName;
            try
            {
                using Process parent = Process.GetProcessById(parentId);
                parentName = parent.ProcessName;
            }
            catch (ArgumentException)
            {
                parentName = "(already exited)";
            }

            Log.Write($"Parent process: pid {parentId} ({parentName}).");
        }
        catch (Exception ex)
        {
            Log.Write($"Parent process lookup failed: {ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Dumps an <c>AppCompatFlags\Layers</c> key's values in one hive and view.
    /// </summary>
    private static void DumpLayersKey(RegistryHive hive, RegistryView view, string name)
    {
        try
        {
            using RegistryKey root = RegistryKey.OpenBaseKey(hive, view);
            using RegistryKey? layers = root.OpenSubKey(LayersSubKey);
            string[] names = layers?.GetValueNames() ?? Array.Empty<string>();
            if (names.Length == 0)
            {
                Log.Write($"{name} Layers dump: {(layers == null ? "key absent" : "empty")}.");
                return;
            }

            foreach (string valueName in names)
            {
                // Every value is dumped, not only the editor's, so a near-miss name or a
                // differently written path is visible in the log.
                Log.Write($"{name} Layers dump: \"{valueName}\" = \"{layers?.GetValue(valueName)}\"");
            }
        }
        catch (Exception ex)
        {
            Log.Write($"{name} Layers dump failed: {ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Observes the machine-wide environment, which our cleanup cannot change without elevation.
    /// </summary>
    private static void LogMachineEnvironmentVariable()
    {
        try
        {
            using RegistryKey? env = Registry.LocalMachine.OpenSubKey(
                @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");
            // Only read and logged; the HKLM environment is never modified here.
            if (env?.GetValue(CompatLayerVariable) is string machineValue)
            {
                Log.Write($"HKLM system Environment: persistent {CompatLayerVariable}=\"{machineValue}\" (machine-wide; requires elevation to remove).");
            }
        }
        catch (Exception ex)
        {
            Log.Write($"HKLM system Environment inspection failed: {ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Logs the DPI elements found in the exe's embedded application manifest. Best-effort: the
    /// resource may not be readable as Latin-1 text, so a missing match proves nothing.
    /// </summary>
    private static void LogEmbeddedManifestDpiSettings()
    {
        try
        {
            string? exe = Environment.ProcessPath;
            if (exe == null)
            {
                return;
            }

            // Latin-1 maps every byte to one char, so the binary exe can be scanned for the ASCII
            // manifest text without decoding errors.
            string content = File.ReadAllText(exe, Encoding.Latin1);
            LogManifestTag(content, "dpiAware");
            LogManifestTag(content, "dpiAwareness");
        }
        catch (Exception ex)
        {
            Log.Write($"Embedded manifest inspection failed: {ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Logs the first occurrence of a manifest element, whitespace-collapsed.
    /// </summary>
    private static void LogManifestTag(string exeContent, string tagName)
    {
        // The search needs a space after the name, so an element written without attributes, such
        // as "<dpiAware>", is reported as absent.
        int at = exeContent.IndexOf("<" + tagName + " ", StringComparison.OrdinalIgnoreCase);

        if (at < 0)
        {
            Log.Write($"Embedded manifest: no <{tagName}> element.");
            return;
        }

        int close = exeContent.IndexOf("</" + tagName + ">", at, StringComparison.OrdinalIgnoreCase);
        // close + tagName.Length + 3 ends the slice just after the "</" + name + ">" closing tag;
        // without one, at most 200 chars are logged.
        string fragment = close > 0
            ? exeContent[at..(close + tagName.Length + 3)]
            : exeContent[at..Math.Min(at + 200, exeContent.Length)];
        // A null separator array splits on any whitespace, collapsing newlines and indentation
        // into single spaces.
        Log.Write($"Embedded manifest: {string.Join(' ', fragment.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))}");
    }

    private static string DescribeDpiAwareness()
    {
        int hr = GetProcessDpiAwareness(IntPtr.Zero, out int awareness);
        // Thread awareness is logged next to the process value because the two can differ.
        int awarenessFromContext = GetAwarenessFromDpiAwarenessContext(GetThreadDpiAwarenessContext());

        // A failed call shows the HRESULT as eight hex digits instead of an awareness value.
        return $"process={(hr == 0 ? (object)awareness : $"error 0x{hr:X8}")}, thread={awarenessFromContext}";
    }
}
