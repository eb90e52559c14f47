using System;
using System.Linq;
using System.Runtime.InteropServices;
using Boardmaker.Editor.Services.Files;
using Microsoft.Win32;

namespace Boardmaker.Editor.WinUI.Migrations;

/// <summary>
/// Registers the app's documents folder as an entry in Explorer's navigation
/// pane for the current user. The entry is a shell folder CLSID whose Instance
/// uses the folder-shortcut handler (FolderShortcutHandlerClsid, 0E5AAE11...),
/// which resolves its target from InitPropertyBag\TargetFolderPath.
///
/// The CLSID is listed under the desktop's NameSpace key and kept off the
/// desktop itself through HideDesktopIcons\NewStartPanel. Only values that are
/// missing or stale are written. A SHChangeNotify(SHCNE_ASSOCCHANGED) fires so a
/// running shell picks the entry up without a re-login.
/// </summary>
internal sealed class ExplorerNavPaneMigration : IStartupMigration
{
    public string Id => "explorer-nav-pane";

    private static readonly MigrationLog Log = new("explorer-nav-pane");
    private const string ShellFolderClsid = "{021A8B29-96DA-4A98-B1A4-A43B5DC7A492}";
    private const string FolderShortcutHandlerClsid = "{0E5AAE11-A475-4c5b-AB00-C66DE400274E}";
    private const string DisplayName = "Boardmaker 7 Editor";
    private const string ClsidKeyPath = @"Software\Classes\CLSID\" + ShellFolderClsid;
    private const string NameSpaceKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\" + ShellFolderClsid;
    private const string HideDesktopIconsKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\NewStartPanel";
    private const int SHCNE_ASSOCCHANGED = 0x08000000;
    private const uint SHCNF_IDLIST = 0x0000;

    [DllImport("shell32.dll", ExactSpelling = true)]
    private static extern void SHChangeNotify(int wEventId, uint uFlags, nint dwItem1, nint dwItem2);

    public MigrationOutcome Run(string[] commandLineArgs)
    {
        try
        {
            var exePath = Environment.ProcessPath;
            if (exePath is null)
            {
                Log.Write("ProcessPath unavailable; cannot register the Explorer navigation pane entry.");
                return MigrationOutcome.Continue;
            }
            var userDocs = PathConfigFactory.GetUserDocumentsPath();
            // The folder is created first so the navigation pane entry never points at a path that
            // does not exist.
            Directory.CreateDirectory(userDocs);
            // Only values missing or stale are collected, so an entry already fully registered
            // costs a read per value and no writes or shell notification.
            var stale = GetExpectedValues(exePath, userDocs).Where(v => !v.IsCurrent()).ToArray();
            if (stale.Length == 0) return MigrationOutcome.Continue;
            Log.Write($"Navigation pane entry missing or stale ({string.Join(", ", stale.Select(v => v.Describe()))}); registering for {userDocs}.");
            // Writes are not transactional; a failure partway leaves some values written, and the
            // next startup rewrites only the ones still stale.
            foreach (var value in stale) value.Write();
            // Without this notification a running Explorer keeps its cached view and shows the
            // entry only after a restart or re-login.
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, nint.Zero, nint.Zero);
            Log.Write("Navigation pane entry registered.");
        }
        catch (Exception ex)
        {
            // Any failure is logged and swallowed; this migration never asks for an exit, so
            // startup always continues.
            Log.Write("Navigation pane registration failed: " + ex.GetType().Name + ": " + ex.Message);
        }
        return MigrationOutcome.Continue;
    }

    private static RegValue[] GetExpectedValues(string exePath, string targetFolder) =>
    [
        new(ClsidKeyPath, null, DisplayName, RegistryValueKind.String),
        // 1 = show the entry pinned in the navigation pane tree; a value that is
        // already present is left as it is.
        new(ClsidKeyPath, "System.IsPinnedToNameSpaceTree", 1, RegistryValueKind.DWord, KeepExistingValue: true),
        new(ClsidKeyPath, "SortOrderIndex", 0x42, RegistryValueKind.DWord),
        new(ClsidKeyPath + @"\DefaultIcon", null, exePath + ",0", RegistryValueKind.String),
        // The entry borrows shell32.dll's own shell folder implementation rather
        // than shipping a handler of its own; the Instance CLSID drives where
        // this shortcut resolves.
        new(ClsidKeyPath + @"\InProcServer32", null, @"%SystemRoot%\system32\shell32.dll", RegistryValueKind.ExpandString),
        new(ClsidKeyPath + @"\Instance", "CLSID", FolderShortcutHandlerClsid, RegistryValueKind.String),
        new(ClsidKeyPath + @"\Instance\InitPropertyBag", "Attributes", 0x11, RegistryValueKind.DWord),
        new(ClsidKeyPath + @"\Instance\InitPropertyBag", "TargetFolderPath", targetFolder, RegistryValueKind.String),
        new(ClsidKeyPath + @"\ShellFolder", "FolderValueFlags", 0x28, RegistryValueKind.DWord),
        new(ClsidKeyPath + @"\ShellFolder", "Attributes", unchecked((int)0xF080004D), RegistryValueKind.DWord),
        new(NameSpaceKeyPath, null, DisplayName, RegistryValueKind.String),
        // Keeps the entry off the desktop itself.
        new(HideDesktopIconsKeyPath, ShellFolderClsid, 1, RegistryValueKind.DWord),
    ];

    private sealed record RegValue(string KeyPath, string? Name, object Value, RegistryValueKind Kind, bool KeepExistingValue = false)
    {
        public bool IsCurrent()
        {
            using var key = Registry.CurrentUser.OpenSubKey(KeyPath);
            if (key is null) return false;
            // Reading unexpanded keeps an ExpandString such as %SystemRoot% comparable to the
            // literal stored in Value instead of its expanded path.
            var existing = key.GetValue(Name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            if (existing is null) return false;
            // With KeepExistingValue, any present value counts as current whatever its kind or
            // content, so a user's own choice is not overwritten.
            if (KeepExistingValue) return true;
            if (key.GetValueKind(Name) != Kind) return false;
            // Strings compare case-insensitively, matching how Windows paths behave; other values
            // use Equals, so a DWord of 1 matches only a boxed int 1.
            return existing is string text
                ? string.Equals(text, (string)Value, StringComparison.OrdinalIgnoreCase)
                : existing.Equals(Value);
        }

        public void Write()
        {
            // CreateSubKey opens the key if it exists and creates any missing parents, so Write
            // works on a first run and on a repair alike.
            using var key = Registry.CurrentUser.CreateSubKey(KeyPath);
            key.SetValue(Name, Value, Kind);
        }

        public string Describe() => KeyPath + "\\" + (Name ?? "(default)");
    }
}
