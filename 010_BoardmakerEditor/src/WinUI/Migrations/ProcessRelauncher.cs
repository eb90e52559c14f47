using System.Diagnostics;
using System.Management;
using System.Text;

namespace Boardmaker.Editor.WinUI.Migrations;

/// <summary>
/// Starts a replacement process of the same executable with the same
/// arguments, for migrations that need to change something which only
/// Windows consults at process launch.
/// </summary>
internal static class ProcessRelauncher
{
    internal const string CompatLayerVariable = "__COMPAT_LAYER";

    /// <summary>
    /// True if a replacement process was actually started (and the caller
    /// should make sure it exits immediately), false if every attempt failed
    /// — in which case the original process keeps running normally.
    /// </summary>
    public static bool TryRelaunch(string[] commandLineArgs, MigrationLog log) =>
        TryRelaunchOutsideProcessTree(commandLineArgs, log)
        || TryRelaunchDirectChild(commandLineArgs, log);

    // WMI process creation is hosted under wmiprvse.exe, which sits outside the
    // initial app's process tree.
    private static bool TryRelaunchOutsideProcessTree(string[] commandLineArgs, MigrationLog log)
    {
        var exePath = Environment.ProcessPath;
        if (exePath is null)
            return false;

        var command = new StringBuilder().Append('"').Append(exePath).Append('"');
        // Skip(1) drops the first element, which is assumed to be the executable path, since the
        // command line already starts with the quoted exePath.
        foreach (var arg in commandLineArgs.Skip(1))
            command.Append(' ').Append(QuoteArgument(arg));

        try
        {
            using var processClass = new ManagementClass("Win32_Process");
            using var parameters = processClass.GetMethodParameters("Create");
            parameters["CommandLine"] = command.ToString();
            parameters["CurrentDirectory"] = Path.GetDirectoryName(exePath);
            using var result = processClass.InvokeMethod("Create", parameters, null);

            var returnCode = Convert.ToUInt32(result["ReturnValue"]);
            if (returnCode == 0)
            {
                log.Write($"WMI started replacement process (pid {result["ProcessId"]}).");
                return true;
            }
            log.Write($"WMI Win32_Process.Create failed with return code {returnCode} ({DescribeWmiCreateResult(returnCode)}).");
            return false;
        }
        catch (Exception ex)
        {
            log.Write("WMI relaunch failed: " + ex.GetType().Name + ": " + ex.Message);
            return false;
        }
    }

    private static string QuoteArgument(string arg)
    {
        // Plain non-empty arguments pass unquoted; an empty argument is quoted as "" so it is not
        // lost.
        if (arg.Length > 0 && arg.IndexOfAny([' ', '\t', '"']) < 0) return arg;
        var quoted = new StringBuilder().Append('"');
        var backslashes = 0;
        foreach (var c in arg)
        {
            if (c == '\\') { backslashes++; continue; }
            // Backslashes before a quote are doubled plus one to escape that quote; elsewhere they
            // stay literal. For a\"b this gives a\\\"b inside quotes.
            quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
            backslashes = 0;
            quoted.Append(c);
        }
        // Trailing backslashes are doubled so the closing quote is not escaped: C:\dir\ becomes
        // "C:\dir\\".
        return quoted.Append('\\', backslashes * 2).Append('"').ToString();
    }

    private static string DescribeWmiCreateResult(uint code) => code switch
    {
        2 => "access denied — WMI process creation is likely blocked by security policy",
        3 => "insufficient privilege",
        8 => "unknown failure",
        9 => "path not found",
        21 => "invalid parameter",
        _ => "unrecognized code",
    };

    // The child is this process's own direct child; the compat-layer variable
    // is removed from the child's own environment block before it starts.
    private static bool TryRelaunchDirectChild(string[] commandLineArgs, MigrationLog log)
    {
        try
        {
            var exePath = Environment.ProcessPath;
            if (exePath is null)
                return false;

            var startInfo = new ProcessStartInfo(exePath) { UseShellExecute = false };
            foreach (var arg in commandLineArgs.Skip(1))
                startInfo.ArgumentList.Add(arg);
            // Removing the variable here affects only the child's environment block, not this
            // process.
            startInfo.EnvironmentVariables.Remove(CompatLayerVariable);

            using var child = Process.Start(startInfo);
            log.Write($"Direct-child relaunch started (pid {child?.Id.ToString() ?? "unknown"}).");
            // Process.Start can return null without throwing; only a non-null process counts as a
            // relaunch.
            return child is not null;
        }
        catch (Exception ex)
        {
            log.Write("Direct-child relaunch failed: " + ex.GetType().Name + ": " + ex.Message);
            return false;
        }
    }
}
