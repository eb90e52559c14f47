using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace PelteMex.Rubicon.Diagnostics.SupportPackage;

/// <summary>
/// Builds a support package for one installed product: its logs, its settings (including one
/// folder per signed-in Boardmaker account) and every cached activity list beneath its storage
/// folder, plus a manifest describing the product.
/// </summary>
public sealed class SupportPackageBuilder
{
    /// <summary>
    /// Version of the manifest schema.
    /// </summary>
    public const int ManifestSchemaVersion = 2;

    /// <summary>Settings folders copied from each user's folder.</summary>
    private static readonly string[] SettingsFolders = ["editorSettings", "playerSettings"];

    /// <summary>Current log files, copied verbatim.</summary>
    private static readonly string[] CurrentLogFiles = ["dotnet.log", "js.log", "diagnostics.log", "UnhandledExceptionLog.txt", "migrations.log"];

    /// <summary>Rolling-archive file name patterns copied off disk.</summary>
    private static readonly string[] ArchiveGlobs = ["dotnet_*.log", "js_*.log", "diagnostics_*.log"];

    /// <summary>
    /// Entry prefixes keep logs, settings and activity lists in separate ZIP folders, so same-named
    /// files from different sources never collide.
    /// </summary>
    private const string LogsEntryPrefix = "logs/";
    private const string SettingsEntryPrefix = "settings/";
    private const string ActivitiesEntryPrefix = "activities/";
    private const string OfflineDataFolder = "offline-data";
    private const string CommonUserFolder = "common";
    private const string UserFolder = "user";
    private const string StudentsFolder = "students";

    /// <summary>
    /// Reason codes written into the manifest; unreadable files add the exception type name after a
    /// colon.
    /// </summary>
    private const string SkipReasonSizeLimit = "sizeLimit";
    private const string SkipReasonUnreadable = "unreadable";

    private readonly string logsPath;
    private readonly string sharedDataPath;
    private readonly string storageFolderPath;
    private readonly string tempPath;
    private readonly SupportPackageMetadata metadata;
    private readonly SupportPackageContent content;

    /// <param name="logsPath">Directory holding the installation's rolling logs.</param>
    /// <param name="sharedDataPath">This installation's shared-data root, whose <c>offline-data</c>
    /// folder holds the settings.</param>
    /// <param name="storageFolderPath">Local-data root searched recursively for cached activity lists.</param>
    /// <param name="tempPath">Directory the package is rendered in before the user shares it.</param>
    /// <param name="metadata">Product and platform description copied into the manifest.</param>
    /// <param name="content">Installed content that makes the support report reproducible.</param>
    public SupportPackageBuilder(
        string logsPath,
        string sharedDataPath,
        string storageFolderPath,
        string tempPath,
        SupportPackageMetadata metadata,
        SupportPackageContent content)
    {
        this.logsPath = logsPath;
        this.sharedDataPath = sharedDataPath;
        this.storageFolderPath = storageFolderPath;
        this.tempPath = tempPath;
        this.metadata = metadata;
        this.content = content;
    }

    /// <summary>
    /// Largest combined size, in bytes, of the file content added to a package
    /// (100 MiB). Activity lists are cached per student and grow without bound, so adding every
    /// one would let a machine with many students produce an unwieldy or out-of-memory package.
    /// Files past this cap are omitted and named in the manifest.
    /// </summary>
    public long MaxTotalContentBytes { get; init; } = 100L * 1024 * 1024;

    /// <summary>
    /// Renders a support package in <see cref="tempPath"/> and reports what ended up in it and what
    /// was left out.
    /// </summary>
    public SupportPackageResult Build(CancellationToken cancellationToken = default)
    {
        // The temp directory may not exist yet; CreateDirectory does nothing when it does.
        System.IO.Directory.CreateDirectory(this.tempPath);
        var generatedAtUtc = DateTime.UtcNow;
        // Timestamped to the second, so two builds within the same second share a name and
        // FileMode.Create overwrites the earlier package.
        var completedName = $"Boardmaker-Support-{generatedAtUtc:yyyyMMdd-HHmmss}.zip";
        var completedPath = System.IO.Path.Combine(this.tempPath, completedName);

        try
        {
            var (files, skipped) = this.WritePackage(completedPath, generatedAtUtc, cancellationToken);

            return new SupportPackageResult
            {
                PackagePath = completedPath,
                FileName = completedName,
                SizeBytes = new FileInfo(completedPath).Length,
                GeneratedAtUtc = generatedAtUtc,
                IncludedFiles = files,
                SkippedFiles = skipped,
            };
        }
        catch
        {
            // A half-written ZIP is removed so no truncated package is left for sharing; this
            // includes cancellation.
            TryDelete(completedPath);
            // Rethrows the original exception; TryDelete swallows only IOException from the
            // cleanup itself.
            throw;
        }
    }

    private (List<SupportPackageFileEntry> files, List<SupportPackageSkippedFile> skipped) WritePackage(
        string packagePath,
        DateTime generatedAtUtc,
        CancellationToken cancellationToken)
    {
        var included = new List<SupportPackageFileEntry>();
        var skipped = new List<SupportPackageSkippedFile>();

        // Disposed after the archive (reverse of declaration order), so the ZIP central directory
        // is flushed before the file closes.
        using var stream = new FileStream(packagePath, FileMode.Create, FileAccess.Write, FileShare.None);
        using var zip = new ZipArchive(stream, ZipArchiveMode.Create);

        // The cap counts uncompressed source bytes, not the compressed ZIP size, so the package is
        // usually smaller than this.
        var remainingBytes = this.MaxTotalContentBytes;

        foreach (var candidate in this.CollectCandidates())
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A file that does not fit is skipped but smaller later files can still fill the
            // remaining budget; candidate order therefore decides what wins.
            if (candidate.Length > remainingBytes)
            {
                skipped.Add(new SupportPackageSkippedFile { Name = candidate.EntryName, Reason = SkipReasonSizeLimit });
                continue;
            }

            try
            {
                included.Add(AddFileEntry(zip, candidate));
                // Deducted only after a successful add, so an unreadable file does not consume
                // budget.
                remainingBytes -= candidate.Length;
            }
            catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
            {
                // An active log file can be held open exclusively while we read it.
                skipped.Add(new SupportPackageSkippedFile { Name = candidate.EntryName, Reason = $"{SkipReasonUnreadable}: {ex.GetType().Name}" });
            }
        }

        // The manifest counts every skipped file, including ones skipped before this point, so it
        // is written last.
        WriteManifestEntry(zip, generatedAtUtc, included, skipped);

        return (included, skipped);
    }

    private List<PackageCandidate> CollectCandidates()
    {
        var candidates = new List<PackageCandidate>();
        // Order sets priority under the size cap: current logs first, then settings, activity
        // lists, and archived logs last.
        candidates.AddRange(this.CollectCurrentLogCandidates());
        candidates.AddRange(this.CollectSettingsCandidates());
        candidates.AddRange(this.CollectActivityListCandidates());
        candidates.AddRange(this.CollectArchiveLogCandidates());
        return candidates;
    }

    private List<PackageCandidate> CollectCurrentLogCandidates()
    {
        var logsDirectory = new DirectoryInfo(this.logsPath);
        if (!logsDirectory.Exists)
        {
            return [];
        }

        return CurrentLogFiles
            .Select(name => new FileInfo(System.IO.Path.Combine(logsDirectory.FullName, name)))
            .Where(file => file.Exists)
            .Select(file => new PackageCandidate(file.FullName, LogsEntryPrefix + file.Name, file.Length, file.LastWriteTimeUtc))
            .ToList();
    }

    private List<PackageCandidate> CollectArchiveLogCandidates()
    {
        var logsDirectory = new DirectoryInfo(this.logsPath);
        if (!logsDirectory.Exists)
        {
            return [];
        }

        // Excludes current log names in case an archive glob ever matches one of them.
        var currentNames = CurrentLogFiles.ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Newest archives first, so when the cap runs out the oldest history is the part dropped.
        return ArchiveGlobs
            .SelectMany(glob => logsDirectory.EnumerateFiles(glob, SearchOption.TopDirectoryOnly))
            .Where(file => !currentNames.Contains(file.Name))
            .DistinctBy(file => file.Name, StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(file => file.LastWriteTimeUtc)
            .Select(file => new PackageCandidate(file.FullName, LogsEntryPrefix + file.Name, file.Length, file.LastWriteTimeUtc))
            .ToList();
    }

    /// <summary>
    /// Settings live in <c>offline-data</c>, one directory holding three kinds of folder:
    /// the shared <c>common</c> folder, each user's own folder under <c>user</c>, and one
    /// <c>user/students/{account}</c> folder per signed-in Boardmaker account. Archive names are
    /// kept distinct so two folders' same-named files survive together.
    /// </summary>
    private List<PackageCandidate> CollectSettingsCandidates()
    {
        var offlineDataRoot = new DirectoryInfo(System.IO.Path.Combine(this.sharedDataPath, OfflineDataFolder));
        if (!offlineDataRoot.Exists)
        {
            return [];
        }

        var candidates = new List<PackageCandidate>();

        AddSettingsCandidates(
            offlineDataRoot,
            new DirectoryInfo(System.IO.Path.Combine(offlineDataRoot.FullName, CommonUserFolder)),
            candidates);

        var userDataRoot = new DirectoryInfo(System.IO.Path.Combine(offlineDataRoot.FullName, UserFolder));
        if (!userDataRoot.Exists)
        {
            return candidates;
        }

        // The students folder sits under user but holds per-account folders, so it is walked
        // separately below rather than treated as one user.
        foreach (var userDirectory in userDataRoot.EnumerateDirectories().Where(directory => !string.Equals(directory.Name, StudentsFolder, StringComparison.OrdinalIgnoreCase)))
        {
            AddSettingsCandidates(offlineDataRoot, userDirectory, candidates);
        }

        var studentsDirectory = new DirectoryInfo(System.IO.Path.Combine(userDataRoot.FullName, StudentsFolder));
        if (studentsDirectory.Exists)
        {
            foreach (var accountDirectory in studentsDirectory.EnumerateDirectories())
            {
                AddSettingsCandidates(offlineDataRoot, accountDirectory, candidates);
            }
        }

        return candidates;
    }

    private static void AddSettingsCandidates(DirectoryInfo offlineDataRoot, DirectoryInfo userDirectory, List<PackageCandidate> candidates)
    {
        // Relative to offline-data, so no local path leaks into an archive name.
        var scopeLabel = System.IO.Path.GetRelativePath(offlineDataRoot.FullName, userDirectory.FullName)
            .Replace(System.IO.Path.DirectorySeparatorChar, '/')
            .Replace(System.IO.Path.AltDirectorySeparatorChar, '/');

        foreach (var folder in SettingsFolders)
        {
            var settingsDirectory = new DirectoryInfo(System.IO.Path.Combine(userDirectory.FullName, folder));
            if (!settingsDirectory.Exists)
            {
                continue;
            }

            foreach (var file in settingsDirectory.EnumerateFiles("*", SearchOption.TopDirectoryOnly))
            {
                // Example: offline-data/user/students/abc/playerSettings/a.json becomes
                // settings/playerSettings/user/students/abc/a.json.
                candidates.Add(new PackageCandidate(file.FullName, SettingsEntryPrefix + folder + "/" + scopeLabel + "/" + file.Name, file.Length, file.LastWriteTimeUtc));
            }
        }
    }

    private List<PackageCandidate> CollectActivityListCandidates()
    {
        var storageRoot = new DirectoryInfo(this.storageFolderPath);
        if (!storageRoot.Exists)
        {
            return [];
        }

        var options = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.ReparsePoint,
            // Case-insensitive on every platform so the canonical 'activities.json' is found even when the cache
            // wrote a differently cased name.
            MatchCasing = MatchCasing.CaseInsensitive,
        };

        return storageRoot
            .EnumerateFiles("activities.json", options)
            .Select(file => new PackageCandidate(
                file.FullName,
                ActivitiesEntryPrefix + System.IO.Path.GetRelativePath(storageRoot.FullName, file.FullName).Replace(System.IO.Path.DirectorySeparatorChar, '/').Replace(System.IO.Path.AltDirectorySeparatorChar, '/'),
                file.Length,
                file.LastWriteTimeUtc))
            .ToList();
    }

    private static SupportPackageFileEntry AddFileEntry(ZipArchive zip, PackageCandidate candidate)
    {
        // ReadWrite sharing lets the file be read while the product still has it open for writing.
        using var source = new FileStream(candidate.SourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

        // The entry stream is closed before the hash is read, ending the entry before the next one
        // is created.
        using (var destination = zip.CreateEntry(candidate.EntryName, CompressionLevel.Optimal).Open())
        {
            var buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
                hash.AppendData(buffer, 0, read);
            }
        }

        // The recorded size is the length seen at collection; a file still being written may have
        // more or fewer bytes in the entry than this.
        return new SupportPackageFileEntry
        {
            Name = candidate.EntryName,
            OriginalSizeBytes = candidate.Length,
            Sha256 = Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant(),
            LastWriteTimeUtc = candidate.LastWriteTimeUtc,
        };
    }

    private void WriteManifestEntry(ZipArchive zip, DateTime generatedAtUtc, List<SupportPackageFileEntry> included, List<SupportPackageSkippedFile> skipped)
    {
        var manifest = new SupportPackageManifest
        {
            SchemaVersion = ManifestSchemaVersion,
            GeneratedAtUtc = generatedAtUtc,
            Product = this.metadata,
            Content = this.content,
            Files = included,
            SkippedFiles = skipped,
        };

        // Written through the source-generated context, so serialization needs no runtime
        // reflection.
        using var stream = zip.CreateEntry("manifest.json", CompressionLevel.Optimal).Open();
        JsonSerializer.Serialize(stream, manifest, SupportPackageJsonContext.Default.SupportPackageManifest);
    }

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (IOException)
        {
            // Never mask the original failure.
        }
    }

    /// <summary>A file considered for the package, before any size cap is applied.</summary>
    private sealed record PackageCandidate(string SourcePath, string EntryName, long Length, DateTime LastWriteTimeUtc);
}
