using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Mobile.Services.Files;

/// <summary>
/// The app's folders as the host's path factory sets them. At start only the folders that the app
/// itself writes to are created; install folders, the folders that archives fill and the license
/// path are left to whoever provides them.
/// </summary>
public class PathConfig : IPathConfig
{
    public IEnumerable<string> DirectoriesToCreate =>
    [
        BoardmakerSharedDataPath, StorageFolderPath, SharedDataPath, VoxDataPath, PredictionWorkingDataPath,
        SymbolLibraryDownloadFolderPath, LogsPath, UserDataPath, UserProjectsPath, UserGadgetsPath,
        UserRecordingsPath, UserTemplatesPath, UserTextFilesPath,
    ];

    public string ApplicationDataPath { get; init; }
    public string FontsPath { get; init; }
    public string LanguagesDataPath { get; init; }
    public string LicensePath { get; init; }
    public string LogsPath { get; init; }
    public string StorageFolderPath { get; init; }
    public string PredictionStaticDataPath { get; init; }
    public string PredictionWorkingDataPath { get; init; }
    public string SharedDataPath { get; init; }
    public string SharedDocsPath { get; init; }
    public string SharedGadgetsPath { get; init; }
    public string SharedSoundsPath { get; init; }
    public string SharedTemplatesPath { get; init; }
    public string SharedVideosPath { get; init; }
    public string BoardmakerSharedDataPath { get; init; }
    public string MachineSharedConfigPath { get; init; }
    public string SymbolLibraryDownloadFolderPath { get; init; }
    public string SymbolLibraryFolderPath { get; init; }
    public string TempDataPath { get; init; }
    public string VoxDataPath { get; init; }
    public string VoxEnginePath { get; init; }
    public string UserDataPath { get; init; }
    public string UserProjectsPath { get; init; }
    public string UserGadgetsPath { get; init; }
    public string UserRecordingsPath { get; init; }
    public string UserTemplatesPath { get; init; }
    public string UserTextFilesPath { get; init; }
}
