using Boardmaker.Editor.Services.Files;

namespace Boardmaker.Editor.WinUI.Migrations;

/// <summary>
/// All startup migrations report to one shared log file. Entries are appended;
/// once the file grows past <see cref="MaxLogFileBytes"/> it is deleted and
/// started afresh.
/// </summary>
internal sealed class MigrationLog
{
    private static readonly string FilePath = Path.Combine(PathConfigFactory.LogsPath, "migrations.log");
    private const long MaxLogFileBytes = 256 * 1024;
    private string _scope;

    public MigrationLog(string scope) => _scope = scope;

    public void Write(string message)
    {
        try
        {
            Directory.CreateDirectory(PathConfigFactory.LogsPath);
            // Size is checked before appending, so the file can exceed 256 KiB by one entry before
            // it is deleted and started afresh.
            if (File.Exists(FilePath) && new FileInfo(FilePath).Length > MaxLogFileBytes)
                File.Delete(FilePath);
            // Local time is used for readability; the pid tells apart entries from an original
            // process and its relaunched replacement.
            File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [pid {Environment.ProcessId}] [{_scope}] {message}{Environment.NewLine}");
        }
        catch
        {
            // logging is best-effort; never let a log failure propagate into startup
        }
    }
}
