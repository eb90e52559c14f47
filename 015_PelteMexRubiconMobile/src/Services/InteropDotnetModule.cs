/*
 * Builds the Autofac registrations for the .NET side of the mobile app's JavaScript interop, and
 * registers most services as single instances. Four services are chosen when each is first
 * resolved: thumbnails, the thumbnail rasterizer, render data and the converter's text measurer.
 * If IPathConfig.FontsPath names an existing directory, each of these comes from one shared
 * ConverterRenderingBundle that is created lazily on first use. Otherwise each comes from a
 * fallback type that is registered as itself. A build callback then copies container singletons
 * into static holders and logs which path was taken.
 */
using Autofac;
using Autofac.Core;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using Common.NetStandard.Resources;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.Platform;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.LWData;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.ActivityConverter;
using PelteMex.Rubicon.Bmo.Api;
using PelteMex.Rubicon.Bmo.Session;
using PelteMex.Rubicon.Bmo.SignalR;
using PelteMex.Rubicon.ContentUpdate;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.FileSync.Service;
using PelteMex.Rubicon.Files;
using PelteMex.Rubicon.Images;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Infrastructure.IoC;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Media;
using PelteMex.Rubicon.Mobile.JsConversion;
using PelteMex.Rubicon.Mobile.ObjectProxies;
using PelteMex.Rubicon.OnlineStatus;
using PelteMex.Rubicon.PageSizes;
using PelteMex.Rubicon.Printing;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Settings;
using PelteMex.TitanConverter;
using Microsoft.Extensions.Logging;
using RubiconInterface.Http;
using RubiconInterface.Http.BritezaHttpClient;
using System;
using System.Collections.Generic;
using System.IO;

namespace PelteMex.Rubicon.Mobile.Services;

public class InteropDotnetModule : Module
{
    // Key of the named converter text measurer, and the builder property that guards the
    // one-time rendering bundle registration.
    private const string ConverterTextMeasurementKey = "converter.textMeasurement";
    private const string ConverterRenderingBundleKey = "converter.renderingBundle";

    protected override void Load(ContainerBuilder builder)
    {
        builder.SetIsInTestBuild(false);

        builder.RegisterType<RubiconCallbackFactory>().As<IRubiconCallbackFactory>();
        builder.RegisterType<RubiconEventFactory>().As<IRubiconEventFactory>();
        builder.RegisterType<ObjectProxyTracker>().As<IObjectProxyTracker>().SingleInstance();

        // No lifetime is given, so Autofac's default applies and every resolution of
        // IRendererValueConverter creates a new JsonConverter. The other registrations here
        // without SingleInstance behave the same way.
        builder.RegisterType<JsonConverter>().As<IRendererValueConverter>();
        builder.RegisterType<JsTokenRefreshCallback>().As<ITokenRefreshCallback>().SingleInstance();

        builder.RegisterType<JsCallbackService>().As<IJsCallbackService>().SingleInstance();
        builder.RegisterType<PageSizeService>().AsSelf();
        builder.RegisterType<FileService>().AsSelf().SingleInstance();
        builder.RegisterType<TranslationService>().As<ITranslationService>().SingleInstance();
        builder.RegisterType<BRITEZAPlatformIntegrationService>().As<ITDXPlatformIntegrationService>().SingleInstance();
        builder.RegisterType<PdfGeneratorService>().As<IPdfGeneratorService>();
        builder.RegisterType<StudentAuthenticationService>().As<IStudentAuthenticationService>().SingleInstance();
        builder.RegisterType<QuerySymbolService>().As<IQuerySymbolService>().SingleInstance();
        builder.RegisterType<QueryPageService>().As<IQueryPageService>().SingleInstance();
        builder.RegisterType<QueryFileService>().As<IQueryFileService>().SingleInstance();
        builder.RegisterType<PopupMenuService>().As<IPopupMenuService>().SingleInstance();
        builder.RegisterType<SettingsService>().As< ISettingsService>().SingleInstance();
        builder.RegisterType<UserSettingsProvider>().As<IUserSettingsProvider>().SingleInstance();
        // RegisterInstance hands out this one pre-built object for every resolution, so it acts as
        // a singleton without SingleInstance.
        builder.RegisterInstance(new RubiconHttpApiHeaderBuilder()).As<IHttpApiHeaderBuilder>();
        builder.RegisterType<AppUriService>().As<IAppUriService>().SingleInstance();
        builder.RegisterType<AtomPrintService>().As<IAtomPrintService>();
        builder.RegisterType<BritezaHttpApiClient>().As<BritezaHttpApiClient>().SingleInstance();
        // This is one registration exposed under three services, so resolving the store,
        // HttpApiClientSettings or IAccessTokenStatus all yield the same instance.
        builder.RegisterType<RubiconNetworkSettingsStore>().AsSelf().As<HttpApiClientSettings>().As<IAccessTokenStatus>().SingleInstance();
        builder.RegisterType<ContentUpdateHttpHandlerProvider>().As<IContentUpdateHttpHandlerProvider>().SingleInstance();
        builder.RegisterType<HttpService>().AsSelf().SingleInstance();
        builder.RegisterType<ThumbnailProxyService>().AsSelf().SingleInstance();
        builder.RegisterType<OnlineStatusService>().As<IOnlineStatusService>().SingleInstance();
        builder.RegisterType<MediaServiceManager>().As<IMediaServiceManager>().SingleInstance();
        builder.RegisterType<AudioPlaybackService>().As<IAudioPlaybackService>().SingleInstance();
        builder.RegisterType<AudioRecordingService>().As<IAudioRecordingService>().SingleInstance();
        // Text measurement for the converter is deferred: the font files may not be on disk yet
        // when the module loads, so the measurer is chosen when it is first resolved.
        RegisterConverterAtlasPort(builder);
        builder.RegisterType<MessageBoxService>().As<IMessageBoxService>().SingleInstance();
        // Registered only as itself, so ResolveThumbnailGenerator can fall back to it while
        // IThumbnailGenerator stays bound to the resolver delegate below.
        builder.RegisterType<ThumbnailGenerator>().AsSelf();

        // Render data for the converter and previews: the Skia generator once fonts are on disk,
        // otherwise the default generator.
        builder.RegisterType<RenderDataGenerator>().AsSelf();

        // Registered after the concrete types above; both defer the choice to resolve time.
        builder.Register((ctx) => ResolveThumbnailGenerator(ctx)).As<IThumbnailGenerator>().SingleInstance();
        // This calls RegisterConverterRenderingBundle a second time after
        // RegisterConverterAtlasPort. The builder-property guard turns that call into a no-op, so
        // only one Lazy bundle is registered.
        RegisterThumbnailRasterizer(builder);
        builder.Register((ctx) => ResolveRenderDataGenerator(ctx))
            .As<IRenderDataGenerator>().SingleInstance();
        // TextMeasurementService becomes the default ITextMeasurementService and is also the
        // fallback that ResolveConverterTextMeasurement resolves by its concrete type.
        RegisterTextMeasurement(builder);
        builder.RegisterType<BmoApiClient>().As<IBmoApiClient>().SingleInstance();
        builder.RegisterType<BmoSessionService>().As<IBmoSessionService>().SingleInstance();
        builder.RegisterType<SignalRClient>().As<ISignalRClient>().SingleInstance();
        // RegisterType without As exposes only the concrete type.
        builder.RegisterType<SignalRMessageParser>().SingleInstance();
        builder.RegisterType<SignalRConnectionFactory>().SingleInstance();
        builder.RegisterType<FileIntentService>().As<IFileIntentService>().SingleInstance();
        builder.RegisterType<FileSyncBmoMapProvider>().As<IFileSyncBmoMapProvider>().SingleInstance();
        builder.RegisterType<FileSyncFolderService>().As<IFileSyncFolderService>().SingleInstance();
        builder.RegisterType<FileSyncLocalFilesProvider>().As<IFileSyncLocalFilesProvider>().SingleInstance();
        builder.RegisterType<FileSyncNotificationService>().As<IFileSyncNotificationService>().SingleInstance();
        builder.RegisterType<FolderPendingStore>().As<IFolderPendingStore>().SingleInstance();
        builder.RegisterType<FileSyncResolver>().As<IFileSyncResolver>().SingleInstance();
        builder.RegisterType<FileSyncUserProvider>().As<IFileSyncUserProvider>().SingleInstance();
        builder.RegisterType<FileSyncWriterLock>().SingleInstance();
        builder.RegisterType<LocalFileOperations>().As<ILocalFileOperations>().SingleInstance();
        builder.RegisterType<LocalFileReconciler>().As<ILocalFileReconciler>().SingleInstance();
        builder.RegisterType<OnlineActivityMovePendingStore>().As<IOnlineActivityMovePendingStore>().SingleInstance();
        builder.RegisterType<OnlineFileOperations>().As<IOnlineFileOperations>().SingleInstance();
        builder.RegisterType<OnlineFolderOperations>().As<IOnlineFolderOperations>().SingleInstance();
        builder.RegisterType<SyncEngine>().As<ISyncEngine>().SingleInstance();
        builder.RegisterType<FileDownloadService>().AsSelf().SingleInstance();
        builder.RegisterType<FileUploadService>().AsSelf().SingleInstance();
        builder.RegisterType<LogService>().As<ILogService>().SingleInstance();

        // Runs once after the container is built. Resolving IThumbnailGenerator here forces its
        // resolver, so the fonts check happens now, and with fonts present the shared bundle is
        // created at this point.
        builder.RegisterBuildCallback(scope =>
        {
            // Initialize the shared headless interop services.
            InteropServicesSetup.Initialize(true);

            // Initialize converter static services from the container.
            // See ResolveThumbnailGenerator for the thumbnail implementation chosen.
            HeadlessConverterBootstrap.InitializeConverterStatics(
                scope.Resolve<IThumbnailGenerator>(),
                scope.Resolve<ILoggerFactory>());

            // Static holders receive the container singletons so that code without constructor
            // injection uses the same instances.
            PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces.TranslationService.SetInstance(scope.Resolve<ITranslationService>());
            // The global:: prefix is needed because inside PelteMex.Rubicon.Mobile.Services a bare
            // AtlasCore would bind to PelteMex.AtlasCore.
            global::AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBox.SetShower(scope.Resolve<global::AtlasCore.Refactor.RubiconRefactorInterfaces.IMessageBoxService>());

            BRITEZAPlatformIntegration.Register(scope.Resolve<ITDXPlatformIntegrationService>());

            // Logged last, after the thumbnail choice it reports has already been made.
            LogTextMeasurementSelection(scope);
        });
    }

    /// <summary>
    /// Registers the thumbnail rasterizer shared by the converter thumbnail path and the online
    /// content preview: the Skia rasterizer once the font files are on disk, otherwise the
    /// WebView-backed service.
    /// </summary>
    internal static void RegisterThumbnailRasterizer(ContainerBuilder builder)
    {
        // The property guard inside makes it valid to call both this and
        // RegisterConverterAtlasPort on one builder.
        RegisterConverterRenderingBundle(builder);
        // The WebView-backed fallback is exposed only as itself, so IThumbnailGeneratorService
        // maps to the delegate below.
        builder.RegisterType<ThumbnailGeneratorService>().AsSelf();
        builder.Register((ctx) => ResolveThumbnailRasterizer(ctx))
            .As<IThumbnailGeneratorService>().SingleInstance();
    }

    private static IThumbnailGeneratorService ResolveThumbnailRasterizer(IComponentContext ctx)
    {
        // Resolving the Lazy does not build the bundle. Reading Value builds it on first access,
        // and every resolver then gets that same bundle.
        return HasOnDiskFonts(ctx, out _)
            ? ctx.Resolve<Lazy<ConverterRenderingBundle>>().Value.Rasterizer
            : ctx.Resolve<ThumbnailGeneratorService>();
    }

    private static ConverterRenderingBundle ResolveConverterRenderingBundle(IComponentContext ctx)
    {
        // The native-Skia bundle needs on-disk fonts.
        if (!HasOnDiskFonts(ctx, out var fontsPath))
        {
            // Reached only if Value is read without a fonts directory. Lazy keeps the thrown
            // exception and rethrows it on every later Value read.
            throw new InvalidOperationException("Converter rendering requires readable font files.");
        }

        // The fonts directory is passed as a one-element list of font paths.
        return ConverterRenderingFactory.Create([fontsPath], ctx.Resolve<ILoggerFactory>());
    }

    private static IThumbnailGenerator ResolveThumbnailGenerator(IComponentContext ctx)
    {
        return HasOnDiskFonts(ctx, out _)
            ? ctx.Resolve<Lazy<ConverterRenderingBundle>>().Value.ThumbnailGenerator
            : ctx.Resolve<ThumbnailGenerator>();
    }

    private static IRenderDataGenerator ResolveRenderDataGenerator(IComponentContext ctx)
    {
        return HasOnDiskFonts(ctx, out _)
            ? ctx.Resolve<Lazy<ConverterRenderingBundle>>().Value.RenderDataGenerator
            : ctx.Resolve<RenderDataGenerator>();
    }

    private static void RegisterTextMeasurement(ContainerBuilder builder)
    {
        // Default text measurer; the converter uses the named registration instead.
        builder.RegisterType<TextMeasurementService>().AsSelf().As<ITextMeasurementService>().SingleInstance();
    }

    internal static void RegisterConverterAtlasPort(ContainerBuilder builder)
    {
        RegisterConverterRenderingBundle(builder);
        // The named registration picks the text measurer when it is first resolved, so the
        // fonts path is read then rather than at module-load time.
        builder.Register(ResolveConverterTextMeasurement).Named<ITextMeasurementService>(ConverterTextMeasurementKey).SingleInstance();
        // AtlasPort has no lifetime, so each resolution builds a new port. The ResolvedParameter
        // replaces any constructor parameter of type ITextMeasurementService with the named
        // singleton, while other parameters resolve normally.
        builder.RegisterType<AtlasPort>()
            .As<IAtlasPort>()
            .WithParameter(new ResolvedParameter(
                (pi, _) => pi.ParameterType == typeof(ITextMeasurementService),
                (_, ctx) => ctx.ResolveNamed<ITextMeasurementService>(ConverterTextMeasurementKey)));
    }

    private static void RegisterConverterRenderingBundle(ContainerBuilder builder)
    {
        // Properties belongs to this builder. TryAdd returns false once the key exists, so a
        // second caller returns here without registering another Lazy.
        if (!builder.Properties.TryAdd(ConverterRenderingBundleKey, true))
        {
            return;
        }

        // The delegate keeps ctx and uses it when Value is first read, not when the Lazy itself is
        // resolved.
        builder.Register(ctx => new Lazy<ConverterRenderingBundle>(() => ResolveConverterRenderingBundle(ctx)))
            .SingleInstance();
    }

    private static ITextMeasurementService ResolveConverterTextMeasurement(IComponentContext ctx)
    {
        // The native-Skia bundle needs on-disk fonts; without them keep the web text measurer.
        return HasOnDiskFonts(ctx, out _)
            ? ctx.Resolve<Lazy<ConverterRenderingBundle>>().Value.TextMeasurement
            : ctx.Resolve<TextMeasurementService>();
    }

    private static bool HasOnDiskFonts(IComponentContext ctx, out string fontsPath)
    {
        // Resolve throws if no IPathConfig is registered.
        fontsPath = ctx.Resolve<IPathConfig>().FontsPath;
        // Only existence is checked, not contents. A null or empty path gives false without
        // touching the disk, a missing directory gives false, and an existing but empty directory
        // gives true.
        return !string.IsNullOrEmpty(fontsPath) && Directory.Exists(fontsPath);
    }

    private static void LogTextMeasurementSelection(ILifetimeScope scope)
    {
        // ResolveOptional returns null when no ILoggerFactory is registered, and then the
        // null-conditional calls below skip logging.
        var loggerFactory = scope.ResolveOptional<ILoggerFactory>();
        var logger = loggerFactory?.CreateLogger<InteropDotnetModule>();
        // The fonts check is repeated here, so the log reflects the directory at build-callback
        // time.
        var skiaMeasurerAvailable = HasOnDiskFonts(scope, out var fontsPath);

        // With fonts present the text measurer is labelled HarfBuzz and previews are labelled
        // Skia; otherwise both are labelled WebView.
        logger?.LogInformation(
            "Converter text measurement: {Measurer}, fonts at '{FontsPath}' (on disk: {HasOnDiskFonts}). Page previews: {PreviewRenderer}.",
            skiaMeasurerAvailable ? "HarfBuzz" : "WebView",
            fontsPath,
            skiaMeasurerAvailable,
            skiaMeasurerAvailable ? "Skia" : "WebView");
    }
}
