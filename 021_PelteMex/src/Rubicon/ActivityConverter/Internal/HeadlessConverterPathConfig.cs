/*
 * Resolves every path property from two roots given at construction. Only LanguagesDataPath,
 * SymbolLibraryFolderPath, BoardmakerSharedDataPath and MachineSharedConfigPath use the shared
 * root. Every other property, including SharedDataPath, resolves to the application data root.
 * Paths are combined on each read and are not checked or created, because DirectoriesToCreate is
 * empty.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.ActivityConverter.Internal;

/// <summary>
/// Path configuration that places the symbol library and languages under the shared
/// data path and maps every other location to the application data path.
/// </summary>
internal sealed class HeadlessConverterPathConfig : IPathConfig, IUserPathConfig
{
    private readonly string _shared;
    private readonly string _appData;

    public HeadlessConverterPathConfig(string sharedDataPath, string applicationDataPath)
    {
        _shared = sharedDataPath;
        _appData = applicationDataPath;
    }

    /// <summary>
    /// No directory creation is requested, so the roots and their Languages and Symbols subfolders
    /// are not created through this config.
    /// </summary>
    public IEnumerable<string> DirectoriesToCreate => [];

    public string ApplicationDataPath => _appData;
    public string FontsPath => _appData;
    public string LanguagesDataPath => Path.Combine(_shared, "Languages");
    public string LicensePath => _appData;
    /// <summary>
    /// Unlike its neighbours, this names a file rather than a folder, for example
    /// appData/logs/app.log.
    /// </summary>
    public string LogsPath => Path.Combine(_appData, "logs", "app.log");
    public string StorageFolderPath => _appData;
    public string PredictionStaticDataPath => _appData;
    public string PredictionWorkingDataPath => _appData;
    /// <summary>
    /// This returns the application data root, not the sharedDataPath argument; the shared root is
    /// exposed through BoardmakerSharedDataPath.
    /// </summary>
    public string SharedDataPath => _appData;
    public string SharedDocsPath => _appData;
    public string SharedGadgetsPath => _appData;
    public string SharedSoundsPath => _appData;
    public string SharedTemplatesPath => _appData;
    public string SharedVideosPath => _appData;
    public string BoardmakerSharedDataPath => _shared;
    public string MachineSharedConfigPath => _shared;
    public string SymbolLibraryDownloadFolderPath => _appData;
    /// <summary>
    /// A shared root of /data gives /data/Symbols; the download folder below stays under
    /// application data.
    /// </summary>
    public string SymbolLibraryFolderPath => Path.Combine(_shared, "Symbols");
    public string TempDataPath => _appData;
    public string VoxDataPath => _appData;
    public string VoxEnginePath => _appData;
    public string UserDataPath => _appData;
    public string UserProjectsPath => _appData;
    public string UserGadgetsPath => _appData;
    public string UserRecordingsPath => _appData;
    public string UserTemplatesPath => _appData;
    public string UserTextFilesPath => _appData;
}
