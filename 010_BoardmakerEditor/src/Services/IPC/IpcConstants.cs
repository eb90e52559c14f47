/*
 * Holds the static values the editor sends when it registers with the updater service: service
 * URIs, product identifiers, platform, channel, version, paths and licence flag. Defaults describe
 * a macOS bundle run from the current directory; SetWindowsValues overwrites the install location,
 * executable path, icon path and platform id, and has to run before those values are read. The
 * channel and version come from assembly metadata, so a build without the channel entry fails on
 * first use of the class.
 */
using System.IO;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;

namespace Boardmaker.Editor.Services.IPC;

public static class IpcConstants
{
    /// <summary>
    /// Returns null when no AssemblyMetadataAttribute has the key; FirstOrDefault gives null and
    /// the ?. stops before reading Value.
    /// </summary>
    private static string GetAssemblyMetadataValue(string key)
    {
        return typeof(IpcConstants).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(attribute => attribute.Key == key)
            ?.Value;
    }

    private static string _baseServiceUri = "https://updates.appservices.example/";
    /// <summary>
    /// The throw expression runs in the static initializer, so a missing channel entry surfaces on
    /// first access to any IpcConstants member, not just ChannelId.
    /// </summary>
    private static string _channelId =
        GetAssemblyMetadataValue("TdUpdaterChannel")
        ?? throw new InvalidOperationException("TD Updater channel metadata is missing.");
    private static string _executablePath = Environment.CurrentDirectory;
    /// <summary>
    /// Static fields initialize in declaration order, so this reads _executablePath after it is
    /// set; moving this line above that field would build the path from null.
    /// </summary>
    private static string _iconUri = $"{_executablePath}/Contents/Resources/Boardmaker 7 Editor.icns";
    private static string _installationLocation = Environment.CurrentDirectory;
    private static bool _isLicensed = true;
    private static string _platformId = "osx";
    private static string _productId = "BM7editor";
    private static string _productName = "Boardmaker 7 Editor";
    /// <summary>
    /// Installer metadata wins; otherwise version and build are joined with a hyphen, e.g. version
    /// "7.1" and build "200" give "7.1-200".
    /// </summary>
    private static string _version =
        GetAssemblyMetadataValue("InstallerVersion")
        ?? $"{AppInfo.Current.VersionString}-{AppInfo.Current.BuildString}";
    private static string _proxyUri = "https://www.appservices.example/";

    public static string BaseServiceUri => _baseServiceUri;
    public static string ChannelId => _channelId;
    public static string ExecutablePath => _executablePath;
    public static string IconUri => _iconUri;
    public static string InstallationLocation => _installationLocation;
    public static bool IsLicensed => _isLicensed;
    public static string PlatformId => _platformId;
    public static string ProductId => _productId;
    public static string ProductName => _productName;
    public static string Version => _version;
    public static string ProxyUri => _proxyUri;

    // Environment.CurrentDirectory is the wrong working directory for WinUI: Atlas's CWD is whatever
    // directory happened to launch the exe (Explorer, the Start menu, the updater, etc.). Use the
    // delivered output directory instead (AppContext.BaseDirectory), independent of CWD.
    public static void SetWindowsValues()
    {
        // Every later registration and request payload reads these fields, so this must run before
        // the first message is built.
        _installationLocation = AppContext.BaseDirectory;
        // ProcessPath can be null, in which case the executable is assumed to sit in the output
        // directory.
        _executablePath = Environment.ProcessPath
            ?? Path.Combine(AppContext.BaseDirectory, "Boardmaker 7 Editor.exe");
        _iconUri = Path.Combine(AppContext.BaseDirectory, "Resources", "AppIcon", "icon.ico");
        _platformId = "win64";
    }
}
