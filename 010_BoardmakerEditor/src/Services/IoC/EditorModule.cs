/*
 * Registers the editor's services with the Autofac container: page and authentication types,
 * shared singletons for paths, files, prediction, speech, fonts and menu state, content-update
 * paths and options, and the platform implementations. The path configuration is built once and
 * reused by every registration that resolves IPathConfig, so the content-update folders and the
 * appconfig.json location follow the same layout as the rest of the app. The updater service is
 * auto-activated, so its update checker starts when the container is built rather than on first
 * use.
 */
using Autofac;
using System.IO;
using Boardmaker.AppHostBase.Diagnostics;
using Boardmaker.AppHostServices.Diagnostics;
using Boardmaker.AppHostServices.Fonts;
using Boardmaker.AppHostServices.Media;
using Boardmaker.AppHostServices.Platforms.Windows;
using Boardmaker.AppHostServices.Prediction;
using Boardmaker.ContentUpdate;
using Boardmaker.Editor.Platforms.Windows;
using Boardmaker.Editor.Services;
using Boardmaker.Editor.Services.AppMenu;
using Boardmaker.Editor.Services.Files;
using Boardmaker.Editor.Services.IPC;
using Boardmaker.Editor.Services.Views;
using Boardmaker.AppHostServices;
using Boardmaker.AppHostServices.Files;
using Boardmaker.AppHostServices.Views;
using Common.NetStandard;
using Common.NetStandard.Storage;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Files;
using PelteMex.Rubicon.Fonts;
using PelteMex.Rubicon.Mobile.Services;
using PelteMex.Rubicon.Pdf;
using PelteMex.Rubicon.Printing;
using PelteMex.Rubicon.TTS;
using PelteMex.Prediction;
using Boardmaker.Resources;

namespace Boardmaker.Editor.Services.IoC
{
    public class EditorModule : Module
    {
        /// <summary>
        /// Appended as the channel query value of the default manifest address.
        /// </summary>
        private const string ContentUpdateChannel = "Production";

        /// <summary>
        /// Passed to ContentUpdateOptions.Load together with the machine-shared appconfig.json
        /// path; static readonly, so it is built once per process.
        /// </summary>
        private static readonly Uri DefaultContentManifestUri =
            new Uri("https://updates.example/api/BMContent/artifact/latest?platform=content-manifest&channel=" + ContentUpdateChannel);

        protected override void Load(ContainerBuilder builder)
        {
            // Main page
            builder.RegisterType<MainPage>();

            // Student authentication
            builder.RegisterType<StudentAuthenticationService>().AsSelf();

            // Current view provider
            builder.RegisterType<CurrentViewProvider>().As<ICurrentViewProvider>().SingleInstance();

            // PathConfig service
            builder.RegisterType<PathConfigFactory>().AsSelf();
            // Create runs on the first resolve only. SingleInstance keeps that one PathConfig
            // behind both interfaces, so the legacy migrations inside Create run once per
            // container and every consumer sees the same folders.
            builder.Register(ctx => ctx.Resolve<PathConfigFactory>().Create()).As<IPathConfig>().As<IUserPathConfig>().SingleInstance();

            // File path service
            builder.RegisterType<FilePathService>().As<IFilePathService>().SingleInstance();

            // Storage service
            builder.RegisterType<StorageService>().As<IStorageService>().AsSelf();

            // Launcher
            builder.RegisterType<LauncherService>().As<ILauncherService>().SingleInstance();

            // Prediction service
            builder.RegisterType<TextPredictionService>().As<IPredictionService>().SingleInstance();

            // Text-To-Speech service
            builder.RegisterType<TextToSpeechService>().As<ITextToSpeechService>().SingleInstance();

            // Font service
            builder.RegisterType<FontProvider>().As<IFontProvider>().SingleInstance();
            builder.RegisterType<FontService>().AsSelf().SingleInstance();

            // App menu state: holds the item list, notifies the platform on change,
            // and dispatches the "appMenuCommand" callback back to JS.
            builder.RegisterType<AppMenuState>().AsSelf().SingleInstance();

            // Machine context
            builder.RegisterType<ProductInfo>().As<IProductInfo>().SingleInstance();

            // Boardmaker services
            builder.RegisterResourcesProject(8888, true);

            // Content update
            builder.Register(ctx =>
            {
                // Resolved from the shared IPathConfig singleton, so these folders match the ones
                // the other services use.
                var paths = ctx.Resolve<IPathConfig>();
                // The two content-update locations differ: the first sits under the roaming
                // storage folder and the second under the local cache. For example, if
                // StorageFolderPath is R/storage/production, the first is
                // R/storage/production/content-updates, and preferences.json lands in <local user
                // data>/content-updates/production.
                return new ContentUpdatePaths(
                    paths.BoardmakerSharedDataPath,
                    paths.SymbolLibraryFolderPath,
                    paths.SharedTemplatesPath,
                    Path.Combine(paths.StorageFolderPath, "content-updates"),
                    Path.Combine(PathConfigFactory.LocalContentUpdatesPath, "preferences.json"));
            }).SingleInstance();
            // The appconfig.json path is built from MachineSharedConfigPath, the same machine tier
            // that PathConfigFactory migrates legacy config into. SingleInstance means Load runs
            // once per container.
            builder.Register(ctx => ContentUpdateOptions.Load(
                    Path.Combine(ctx.Resolve<IPathConfig>().MachineSharedConfigPath,
                    "appconfig.json"),
                    DefaultContentManifestUri)).
                    SingleInstance();
            builder.RegisterContentUpdates();

            builder.RegisterType<UnsupportedMicrophoneRecorder>().As<IMicrophoneRecorder>().SingleInstance();

            // Updater pipe: one client for the app's lifetime, whose read loop starts with the container.
            builder.RegisterType<TdUpdaterService>().AsSelf().SingleInstance()
                .OnActivated(e => e.Instance.SetupUpdatesChecker()).AutoActivate();

            // Called last, so in Autofac these registrations become the defaults for any service
            // that was registered earlier as well.
            RegisterPlatformServices(builder);
        }

        private void RegisterPlatformServices(ContainerBuilder builder)
        {
            builder.RegisterType<FileDialogImplementation>().As<IFileDialogImplementation>().SingleInstance();
            builder.RegisterType<FileDialogSupportPackageExporter>().As<ISupportPackageExporter>().SingleInstance();
            builder.RegisterType<SwiftKeyPredictionEngineFactory>().As<IPredictionEngineFactory>().SingleInstance();
            // A single provider instance means every FileWatchService resolved from this container
            // subscribes to the same provider event.
            builder.RegisterType<FileWatchProvider>().As<IFileWatchProvider>().SingleInstance();
            builder.RegisterType<FileOperations>().As<IFileOperations>().SingleInstance();
            builder.RegisterType<FileSystemFontProvider>().As<IPlatformFontProvider>().SingleInstance();
            builder.RegisterType<DeviceMemoryProvider>().As<IDeviceMemoryProvider>().SingleInstance();
            builder.RegisterType<PelteMex.Rubicon.Pdf.OpenPdfService>().As<IOpenPdfService>().SingleInstance();
            builder.RegisterType<PrintService>().As<IPrintService>().SingleInstance();
            builder.RegisterType<WindowsCursorService>().As<ICursorService>().SingleInstance();
        }
    }
}
