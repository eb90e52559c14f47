namespace PelteMex.Rubicon.Diagnostics.SupportPackage;

/// <summary>A source file that made it into the package.</summary>
public sealed class SupportPackageFileEntry
{
    /// <summary>Entry path inside the ZIP, with forward-slash separators.</summary>
    public required string Name { get; init; }

    /// <summary>Size of the file before compression, in bytes.</summary>
    public required long OriginalSizeBytes { get; init; }

    /// <summary>Lowercase hex SHA-256 of the uncompressed content.</summary>
    public required string Sha256 { get; init; }

    /// <summary>Last write time of the source file, in UTC.</summary>
    public required DateTime LastWriteTimeUtc { get; init; }
}

/// <summary>A candidate file left out of the package, with the reason.</summary>
public sealed class SupportPackageSkippedFile
{
    /// <summary>Entry path the file would have used inside the ZIP, with forward-slash separators.</summary>
    public required string Name { get; init; }

    /// <summary>Why the file was left out: sizeLimit, or unreadable.</summary>
    public required string Reason { get; init; }
}

/// <summary>A content package included in the support report.</summary>
public sealed class SupportPackageContentPackage
{
    /// <summary>
    /// Identifies the content package in the support report.
    /// </summary>
    public required string Id { get; init; }
    public required string Kind { get; init; }
    /// <summary>
    /// Revision number of the installed content package, carried as a long.
    /// </summary>
    public required long Revision { get; init; }
    public required string Version { get; init; }
}

/// <summary>The installed content needed to reproduce field behavior during support triage.</summary>
public sealed class SupportPackageContent
{
    /// <summary>
    /// Null when no bundled baseline version is known.
    /// </summary>
    public string? BundledBaselineVersion { get; init; }
    public string? StateBaselineVersion { get; init; }
    /// <summary>
    /// Defaults to empty, so the manifest writes an empty list rather than null when no packages
    /// are given.
    /// </summary>
    public IReadOnlyList<SupportPackageContentPackage> Packages { get; init; } = [];
}

/// <summary>manifest.json written at the root of the support package.</summary>
public sealed class SupportPackageManifest
{
    /// <summary>Manifest format version; increases with each breaking shape change.</summary>
    public required int SchemaVersion { get; init; }

    /// <summary>
    /// UTC time the build started; it also forms the ZIP file name, so the two always agree.
    /// </summary>
    public required DateTime GeneratedAtUtc { get; init; }

    public required SupportPackageMetadata Product { get; init; }
    public required SupportPackageContent Content { get; init; }
    /// <summary>
    /// Lists files in the order they were added, which follows the priority of collection.
    /// </summary>
    public required IReadOnlyList<SupportPackageFileEntry> Files { get; init; }
    /// <summary>
    /// Includes both size-cap and unreadable skips, so included plus skipped covers every
    /// candidate.
    /// </summary>
    public required IReadOnlyList<SupportPackageSkippedFile> SkippedFiles { get; init; }
}

/// <summary>What was written to the temp directory after building a package.</summary>
public sealed class SupportPackageResult
{
    /// <summary>Full path of the generated ZIP in the temp directory.</summary>
    public required string PackagePath { get; init; }

    /// <summary>Bare ZIP file name, for seeding the platform save dialog.</summary>
    public required string FileName { get; init; }

    /// <summary>
    /// Compressed size of the finished ZIP on disk, read after the archive was closed.
    /// </summary>
    public required long SizeBytes { get; init; }

    public required DateTime GeneratedAtUtc { get; init; }

    /// <summary>
    /// The same list written into the manifest's Files.
    /// </summary>
    public required IReadOnlyList<SupportPackageFileEntry> IncludedFiles { get; init; }

    public required IReadOnlyList<SupportPackageSkippedFile> SkippedFiles { get; init; }
}

/// <summary>Where a platform save result can place the support package.</summary>
public sealed class SupportPackageSaveTarget
{
    /// <summary>
    /// True when the platform asks the user where to save and returns its own destination
    /// description.
    /// </summary>
    public required bool PromptsForLocation { get; init; }

    /// <summary>
    /// Human-readable destination for save results that do not write to a user-chosen path.
    /// Completion messaging must use this instead of implying a folder the user picked.
    /// </summary>
    public string? DestinationDescription { get; init; }
}
