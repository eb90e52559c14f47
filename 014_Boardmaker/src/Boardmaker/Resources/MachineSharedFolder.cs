namespace Boardmaker.Resources;

public static class MachineSharedFolder
{
    private const string FolderName = "Boardmaker Shared";

    /// <summary>
    /// Windows uses ProgramData and macOS uses /Users/Shared so all users see one folder. Android
    /// and iOS fall back to the per-app local data folder. Any other platform uses the folder that
    /// the BM_EDITOR_DATA_ROOT environment variable names, and throws without it.
    /// </summary>
    public static string Resolve() =>
        OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), FolderName)
            : OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst()
                ? Path.Combine("/", "Users", "Shared", FolderName)
                : OperatingSystem.IsAndroid() || OperatingSystem.IsIOS()
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FolderName)
                    : Environment.GetEnvironmentVariable("BM_EDITOR_DATA_ROOT") is { Length: > 0 } dataRoot
                        ? Path.Combine(dataRoot, FolderName)
                        : throw new PlatformNotSupportedException();
}
