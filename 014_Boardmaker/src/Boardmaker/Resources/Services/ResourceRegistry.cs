/*
 * Holds the table of packaged archives, the shared-data folders they unpack into, and the version
 * resource. The derived folder lists are built once, at type initialization, from the same tables.
 * Because of that, the folder sets used for deletion and existence checks always follow the
 * archive lists.
 */
using Common.NetStandard.Resources;

namespace Boardmaker.Resources.Services;

public static class ResourceRegistry
{
    private const string ArchivesFolder = "Archives";
    public const string VersionFileName = "ArchiveVersions.txt";

    // Brevity prediction data is only available on non-Windows platforms
    private static readonly (NamedResource Archive, string DestinationFolder)[] BrevityArchives =
        OperatingSystem.IsWindows()
            ? []
            : [(new NamedResource(Path.Combine(ArchivesFolder, "BrevityPredictionData.arh")), SharedDataFolder.PredictionData)];

    /// <summary>
    /// The Brevity archive targets PredictionData, the same folder as PredictionData.arh, so on
    /// non-Windows platforms both archives unpack into that one folder.
    /// </summary>
    private static readonly (NamedResource Archive, string DestinationFolder)[] CoreArchives =
    [
        ..BrevityArchives,
        (new NamedResource(Path.Combine(ArchivesFolder, "Languages.arh")), SharedDataFolder.Languages),
        (new NamedResource(Path.Combine(ArchivesFolder, "PredictionData.arh")), SharedDataFolder.PredictionData),
        (new NamedResource(Path.Combine(ArchivesFolder, "Symbols.arh")), SharedDataFolder.Symbols),
        (new NamedResource(Path.Combine(ArchivesFolder, "VoiceData.arh")), SharedDataFolder.VoiceData),
    ];

    private static readonly (NamedResource Archive, string DestinationFolder)[] AuthoringArchives =
    [
        (new NamedResource(Path.Combine(ArchivesFolder, "Creep.arh")), SharedDataFolder.Creep),
        (new NamedResource(Path.Combine(ArchivesFolder, "Templates.arh")), SharedDataFolder.Templates),
    ];

    /// <summary>
    /// The case-insensitive Distinct merges the repeated PredictionData entry, which leaves 6
    /// folder names: Creep, Languages, PredictionData, Symbols, Templates and VoiceData.
    /// </summary>
    private static readonly string[] AllDestinations = CoreArchives
        .Concat(AuthoringArchives)
        .Select(entry => entry.DestinationFolder)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToArray();

    // Folders whose content can't be safely wiped on archive version change: losing them would discard
    // user-authored templates.
    private static readonly string[] DestinationsHoldingUnrecoverableContent =
    [
        SharedDataFolder.Templates
    ];

    public static NamedResource VersionFile => new(Path.Combine(ArchivesFolder, VersionFileName));

    /// <summary>
    /// Each call returns a new array, so callers can't alter the static tables. With the flag off,
    /// Creep and Templates are not extracted.
    /// </summary>
    public static (NamedResource Archive, string DestinationFolder)[] ArchivesToExtract(bool includeAuthoringArchives) =>
        includeAuthoringArchives
            ? [.. CoreArchives, .. AuthoringArchives]
            : [.. CoreArchives];

    public static string[] AllKnownDestinations => [.. AllDestinations];

    /// <summary>
    /// This is the 6 destinations minus Templates, so 5 folders. The list doesn't depend on the
    /// authoring flag, so Creep is included even when its archive isn't extracted.
    /// </summary>
    public static string[] DestinationsSafeToDelete =>
        AllDestinations.Except(DestinationsHoldingUnrecoverableContent, StringComparer.OrdinalIgnoreCase).ToArray();
}
