using System.IO;

namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// The migration's file choke points in one injectable seam: production
/// reads shared (not exclusive) with the files left unlocked so a concurrent
/// backup/export cannot observe a spurious failure, while tests can inject an
/// exclusive read or an atomic done-file writer.
/// </summary>
public sealed record TokenMigrationFileOps
{
    public Func<string, bool> Exists { get; init; } = File.Exists;

    public Func<string, Task<string>> ReadAllText { get; init; } = ReadSharedAsync;

    public Action<string> Delete { get; init; } = File.Delete;

    /// <summary>
    /// The marker's content is written but never read; IsDone only checks whether the file exists.
    /// </summary>
    public Func<string, Task> WriteDoneFile { get; init; } =
        path => File.WriteAllTextAsync(path, PlaintextTokenMigration.DoneFileContent);

    private static async Task<string> ReadSharedAsync(string path)
    {
        // FileShare.Delete also lets another process delete or rename the file while this read
        // holds it open.
        await using var file = new FileStream(path, FileMode.Open, FileAccess.Read,
            FileShare.ReadWrite | FileShare.Delete);
        using var reader = new StreamReader(file);
        return await reader.ReadToEndAsync();
    }
}
