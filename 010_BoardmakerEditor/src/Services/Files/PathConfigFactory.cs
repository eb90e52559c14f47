using System.IO;
using Microsoft.Maui.Storage;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Mobile.Services.Files;
using Boardmaker.AppHostBase.Diagnostics;
using Boardmaker.AppHostServices.Files;
using Boardmaker.Resources;

namespace Boardmaker.Editor.Services.Files
{
    /// <summary>
    /// Builds the single IPathConfig and runs the legacy migrations before returning the paths.
    /// </summary>
    public class PathConfigFactory
    {
        // AppData editor folder name.
        internal const string AppDataEditorFolder = "Boardmaker 7 Editor";
        /// <summary>
        /// Keeps storage and content-update caches in a separate folder for this build type.
        /// </summary>
        private const string BuildTypeFolderName = "production";

        // Names the folder that holds all of the app's data on Linux.
        internal const string DataRootVariable = "BM_EDITOR_DATA_ROOT";

        // Fonts folder relative to the application base directory.
        internal const string FontsRelativePath = "Resources/fonts/";

        /// <summary>
        /// Depends on _localUserData on non-Windows platforms. That static field is set before any
        /// instance exists, so its declaration order has no effect here.
        /// </summary>
        private readonly string _roamingUserData = GetRoamingUserDataPath();

        public PathConfigFactory()
        {
        }

        // Content-update download/extract cache. Always resolves to local
        // (per-machine) storage, not roaming.
        internal static string LocalContentUpdatesPath =>
            Path.Combine(_localUserData, "content-updates", BuildTypeFolderName);

        // Shared data bundled with the packaged application content.
        internal static string StaticSharedDataPath =>
            Path.Combine(GetPackagedContentPath(), "static", "SharedData");

        /// <summary>
        /// Order matters: the migrations below must finish before callers read config or tokens
        /// from the new folders.
        /// </summary>
        public IPathConfig Create()
        {
            var boardmakerSharedDataPath = GetBoardmakerSharedDataPath();
            // Same folder as boardmakerSharedDataPath, because both call
            // MachineSharedFolder.Resolve.
            var machineSharedConfigPath = MachineSharedFolder.Resolve();
            var userDataPath = GetUserDocumentsPath();
            var sharedDataPath = StaticSharedDataPath;

            // Report legacy per-user config and migrate it into the machine tier.
            LegacyAppPathConfigReporter.ReportIfPresent(machineSharedConfigPath);
            // Moves the old per-user config into the machine folder; it needs the roaming and
            // documents roots resolved above.
            LegacyAppConfigMigrator.MigrateIfNeeded(machineSharedConfigPath, _roamingUserData, userDataPath);

            // Per-account mutable state — always roaming, never the machine tier.
            var storageFolderPath = Path.Combine(_roamingUserData, "storage", BuildTypeFolderName);

            // Relocate misplaced account-state files (tokens.json) into the storage folder.
            Boardmaker.AppHostServices.Files.LegacyStorageMigrator.MigrateIfNeeded(storageFolderPath, "tokens.json");

            // Folders are computed only here and not created; callers create them when needed.
            return new PathConfig
            {
                StorageFolderPath = storageFolderPath,
                SharedDataPath = GetLocalSettingFolder(_roamingUserData),
                VoxDataPath = Path.Combine(_roamingUserData, "VoiceData"),
                BoardmakerSharedDataPath = boardmakerSharedDataPath,
                MachineSharedConfigPath = machineSharedConfigPath,
                LanguagesDataPath = Path.Combine(boardmakerSharedDataPath, "Languages"),
                SymbolLibraryFolderPath = Path.Combine(boardmakerSharedDataPath, "Symbols"),
                PredictionStaticDataPath = Path.Combine(boardmakerSharedDataPath, "PredictionData"),
                PredictionWorkingDataPath = Path.Combine(_localUserData, "PredictionData"),
                SharedTemplatesPath = Path.Combine(boardmakerSharedDataPath, "Templates"),
                VoxEnginePath = Path.Combine(boardmakerSharedDataPath, "VoiceData"),
                FontsPath = GetFontsPath(),
                ApplicationDataPath = sharedDataPath,
                SharedGadgetsPath = Path.Combine(sharedDataPath, "Gadgets"),
                SharedDocsPath = Path.Combine(sharedDataPath, "Documentation"),
                SharedSoundsPath = Path.Combine(sharedDataPath, "Media", "Sounds"),
                SharedVideosPath = Path.Combine(sharedDataPath, "Media", "Videos"),
                UserDataPath = userDataPath,
                UserTemplatesPath = Path.Combine(userDataPath, "Templates"),
                UserProjectsPath = Path.Combine(userDataPath, "Activities"),
                UserGadgetsPath = Path.Combine(userDataPath, "Gadgets"),
                UserRecordingsPath = Path.Combine(userDataPath, "Media", "Recordings"),
                UserTextFilesPath = Path.Combine(userDataPath, "Media", "Text Documents"),
                SymbolLibraryDownloadFolderPath = Path.Combine(_roamingUserData, "symbollibraries", "updates"),
                LicensePath = GetLicensePath(),
                LogsPath = LogsPath,
                TempDataPath = Path.GetTempPath(),
            };
        }

        // Roaming-tier "<root>/Boardmaker 7 Editor" folder on Windows.
        // Other platforms fall back to the local user data folder.
        private static string GetRoamingUserDataPath()
        {
            // Only Windows has a separate roaming tier; elsewhere roaming data and local data
            // share one folder.
            if (OperatingSystem.IsWindows())
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataEditorFolder);
            }

            return GetLocalUserDataPath();
        }

        // Local user data folder. Windows and Android use Maui.Storage.FileSystem.AppDataDirectory;
        // macOS appends the product folder under "Application Support".
        private static string GetLocalUserDataPath()
        {
            // Mac is checked first so that Catalyst gets the "Application Support" subfolder.
            if (OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOS())
            {
                return Path.Combine(FileSystem.AppDataDirectory, "Application Support", AppDataEditorFolder);
            }
            else if (OperatingSystem.IsWindows())
            {
                return FileSystem.Current.AppDataDirectory;
            }
            else if (OperatingSystem.IsAndroid())
            {
                return FileSystem.AppDataDirectory; // It is already app specific data folder.
            }
            else if (OperatingSystem.IsLinux() && Environment.GetEnvironmentVariable(DataRootVariable) is { Length: > 0 } dataRoot)
            {
                // Linux has no install of its own: everything the app keeps goes under the folder
                // that the variable names.
                return dataRoot;
            }
            else
            {
                // Other platforms, and Linux without the variable, are rejected. This runs during
                // static initialization, so the whole type fails to load.
                throw new PlatformNotSupportedException();
            }
        }

        internal static string GetUserDocumentsPath()
        {
            if (OperatingSystem.IsWindows())
            {
                // On Windows, documents sit under LocalApplicationData, not the user's Documents
                // folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDataEditorFolder, "Documents");
            }
            else if (OperatingSystem.IsAndroid())
            {
                // Android is sandboxed per app, so the user-content root is the local data directory.
                return GetLocalUserDataPath();
            }
            else if (OperatingSystem.IsLinux())
            {
                return Path.Combine(GetLocalUserDataPath(), "Documents");
            }
            else
            {
                // Other platforms use a "Boardmaker" folder in the user's Documents folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Boardmaker");
            }
        }

        /// <summary>
        /// Gets the path to the folder containing the bundled application content 
        /// </summary>
        private static string GetPackagedContentPath()
        {
            if (OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOS())
            {
                // In a Mac bundle the base directory is Contents/MonoBundle, and resources live in
                // the sibling Resources folder.
                return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "Resources"));
            }
            else
            {
                return AppContext.BaseDirectory;
            }
        }

        /// <summary>
        /// Gets the path to the folder containing per-application "local" data.
        /// The data in this folder should not be synchronized between devices.
        /// </summary>        
        private static string GetLocalSettingFolder(string roamingUserData)
        {
            // On Android the legacy share path is used; on other platforms the folder sits under
            // the roaming root.
            if (OperatingSystem.IsAndroid())
            {
                var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Since most of rubicon code search share data in this folder we put shared to legacy path.
                return Path.Combine(localAppData, ".local", "share");
            }
            return Path.Combine(roamingUserData, "shared");
        }

        /// <summary>
        /// Gets the path to the machine-wide "shared" data folder
        /// (symbol library, shared templates).
        /// </summary>
        private static string GetBoardmakerSharedDataPath()
        {
            // Machine tier: resolved via MachineSharedFolder.
            return MachineSharedFolder.Resolve();
        }

        /// <summary>
        /// Returns an empty string on Windows, so callers must not combine it into a path there.
        /// </summary>
        private static string GetLicensePath()
        {
            if (OperatingSystem.IsWindows())
            {
                // Not used on Windows.
                return String.Empty;
            }
            else if (OperatingSystem.IsAndroid())
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "License");
            }
            else if (OperatingSystem.IsLinux())
            {
                // With the rest of the app's data, under the folder that BM_EDITOR_DATA_ROOT names.
                return Path.Combine(_localUserData, "License");
            }

            // Development runs use a "_dev" folder so they do not touch the installed license.
            var suffix = Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT") == "Development" ? "_dev" : String.Empty;
            // Example: "/Users/Shared/Boardmaker 7 Editor_dev" when DOTNET_ENVIRONMENT is
            // Development.
            return Path.Combine("/", "Users", "Shared", $"{AppDataEditorFolder}" + suffix);
        }
    
        /// <summary>
        /// Android has no install folder for fonts, so they go in local data; on Mac the path is
        /// resolved relative to the bundle.
        /// </summary>
        private static string GetFontsPath()
        {
            if (OperatingSystem.IsAndroid())
            {
                return Path.Combine(_localUserData, "fonts");
            }
            else if (OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOS())
            {
                return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", FontsRelativePath));
            }
            else
            {
                return Path.Combine(AppContext.BaseDirectory, FontsRelativePath); // Subfolder of install path
            }
        }

        /// <summary>
        /// Static readonly fields initialize in textual order, so this must stay above LogsPath,
        /// which reads it.
        /// </summary>
        private static readonly string _localUserData = GetLocalUserDataPath();
        public static readonly string LogsPath = Path.Combine(_localUserData, "logs");
    }
}
