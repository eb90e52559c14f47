using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Storage;

namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// Copies settings files left by an earlier version into the current storage root.
/// The legacy data is left in place; this only copies.
/// </summary>
public static class LegacyStorageMigrator
{
    public const string EditorTokensFileName = "tokens.json";

    public const string PlayerTokensFileName = "auth.json";

    /// <summary>
    /// Marker written into the destination root so the migration runs only once.
    /// </summary>
    public const string SettingsMigrationDoneFileName = "legacy-storage-migrated.v1";

    /// <summary>
    /// Copies legacy settings files into the destination root. Existing files are never
    /// overwritten. Best-effort; any failure is logged and swallowed.
    /// </summary>
    public static void MigrateIfNeeded(string destinationRoot, string tokensFileName)
        => MigrateIfNeeded(destinationRoot, tokensFileName, EnumerateLegacyStorageRoots);

    internal static void MigrateIfNeeded(string destinationRoot, string tokensFileName,
        Func<IEnumerable<string>> legacyRoots)
    {
        try
        {
            // The marker wins over everything; deleting it is the only way to run the migration
            // again.
            if (File.Exists(Path.Combine(destinationRoot, SettingsMigrationDoneFileName)))
            {
                Log.Debug("Legacy storage migration: skipped, already completed. Destination={Destination}",
                    destinationRoot);
                return;
            }

            Directory.CreateDirectory(destinationRoot);

            var copied = 0;
            var migratedSettings = false;

            foreach (var source in legacyRoots())
            {
                var exists = Directory.Exists(source);
                Log.Debug("Legacy storage migration: candidate root {Root} exists={Exists}", source, exists);
                if (!exists
                    || StoragePaths.AreEqual(source, destinationRoot)
                    || !HasLegacySettings(source))
                    continue;

                // Checked only before the first copy: a destination that already has the tokens
                // file is treated as already set up, and the marker is written without copying
                // anything.
                if (!migratedSettings
                    && File.Exists(Path.Combine(destinationRoot, tokensFileName)))
                {
                    WriteSettingsMigrationDoneFile(destinationRoot);
                    Log.Debug("Legacy storage migration: skipped, destination already contains {File}. Destination={Destination}",
                        tokensFileName, destinationRoot);
                    return;
                }

                migratedSettings = true;
                // Every matching root is copied from in turn; files already copied from an earlier
                // root are not replaced by later ones.
                copied += CopyKnownKeysInto(source, destinationRoot, tokensFileName);
            }

            // No marker is written when nothing was found, so the check repeats on the next start.
            if (!migratedSettings)
            {
                Log.Debug("Legacy storage migration: nothing to migrate, no 7.2 settings on disk. Destination={Destination}",
                    destinationRoot);
                return;
            }

            WriteSettingsMigrationDoneFile(destinationRoot);

            Log.Info("Legacy storage migration: completed, copied {Count} file(s). Destination={Destination}",
                copied, destinationRoot);
        }
        catch (Exception ex)
        {
            Log.Warn(ex, "Legacy storage migration failed; continuing without it. Destination={Destination}",
                destinationRoot);
        }
    }

    /// <summary>
    /// Candidate legacy storage roots on Android, most specific first.
    /// </summary>
    internal static IEnumerable<string> EnumerateLegacyStorageRoots()
    {
        // Other platforms have no legacy roots, so the migration only writes nothing and logs.
        if (!OperatingSystem.IsAndroid())
            yield break;

        var appFiles = FileSystem.AppDataDirectory;
        // Listed first so its files take precedence, as the first copy of a name wins.
        yield return Path.Combine(appFiles, ".local", "share");
        yield return appFiles;
    }

    private static int CopyKnownKeysInto(string source, string destination, string tokensFileName)
    {
        var copied = 0;

        // Top-level JSON files first, then the JSON files of each user directory.
        foreach (var file in Directory.EnumerateFiles(source, "*.json", SearchOption.TopDirectoryOnly))
        {
            var name = Path.GetFileName(file);
            // Token files are skipped at the top level only; JSON files inside user directories
            // are all copied.
            if (IsTokenFile(name))
                continue;

            if (CopyIfMissing(file, Path.Combine(destination, name)))
            {
                Log.Info("Legacy storage migration: copied {RelativePath}", name);
                copied++;
            }
        }

        foreach (var subDir in Directory.EnumerateDirectories(source))
        {
            var subName = Path.GetFileName(subDir);
            if (!LooksLikeUserKey(subName))
                continue;

            var targetDir = Path.Combine(destination, subName);
            // The user directory is created even if every file in it already exists at the
            // destination.
            Directory.CreateDirectory(targetDir);

            foreach (var file in Directory.EnumerateFiles(subDir, "*.json", SearchOption.TopDirectoryOnly))
            {
                var name = Path.GetFileName(file);
                if (CopyIfMissing(file, Path.Combine(targetDir, name)))
                {
                    Log.Info("Legacy storage migration: copied {RelativePath}", $"{subName}/{name}");
                    copied++;
                }
            }
        }

        return copied;
    }

    /// <summary>User directories are recognized by an '@' in their name.</summary>
    private static bool LooksLikeUserKey(string subdirName) => subdirName.Contains('@');

    /// <summary>
    /// Token files are not copied.
    /// </summary>
    private static bool IsTokenFile(string path)
        => SecureTokenStore.IsTokenName(Path.GetFileNameWithoutExtension(path));

    /// <summary>
    /// True when the root holds a JSON file that is not a token file, or a user
    /// directory that holds any JSON file.
    /// </summary>
    private static bool HasLegacySettings(string root)
        => Directory.EnumerateFiles(root, "*.json", SearchOption.TopDirectoryOnly)
                .Any(f => !IsTokenFile(f))
            || Directory.EnumerateDirectories(root)
                .Any(d => LooksLikeUserKey(Path.GetFileName(d))
                    && Directory.EnumerateFiles(d, "*.json", SearchOption.TopDirectoryOnly).Any());

    private static bool CopyIfMissing(string src, string dst)
    {
        if (File.Exists(dst))
            return false;

        // Throws if the destination appears between the check and the copy; the outer handler then
        // abandons the run without the marker.
        File.Copy(src, dst);
        return true;
    }

    /// <summary>
    /// Writes the marker file that stops the migration from running again.
    /// </summary>
    private static void WriteSettingsMigrationDoneFile(string destinationRoot)
    {
        Directory.CreateDirectory(destinationRoot);
        File.WriteAllText(Path.Combine(destinationRoot, SettingsMigrationDoneFileName), "legacy-storage-migration:v1");
    }

    private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
}
