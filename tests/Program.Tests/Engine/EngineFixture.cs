using System.IO.Compression;
using System.Text.Json;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Boardmaker.AppHostServices;
using Boardmaker.AppHostServices.Files;
using Boardmaker.AppHostServices.Prediction;
using Boardmaker.Resources;
using Boardmaker.Resources.Services;
using Boardmaker.ContentUpdate;
using Brevity;
using Common.NetStandard.Diagnostics;
using Common.NetStandard.Resources;
using Common.NetStandard.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.AtlasCore.NetStandard.BrevitySearch;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Prediction;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Mobile;
using PelteMex.Rubicon.Mobile.Services;
using PelteMex.Rubicon.Mobile.Services.Files;

namespace Program.Tests.Engine;

/// <summary>
/// All engine tests share one started engine. AppMngr, LWDataManager, InputManager and the page connection keep
/// it in statics, so the collection runs alone.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class EngineCollection : ICollectionFixture<EngineFixture>
{
    public const string Name = "Engine";
}

/// <summary>
/// The engine started as the editor starts it on this machine: BM_EDITOR_DATA_ROOT set to a temp folder, the
/// engine's and 015's Autofac modules, the registrations of 010's EditorModule that the start uses (real 007/011/014
/// classes, paths laid out as PathConfigFactory lays them, the content-update manifest on a closed local port),
/// AppMngr.InitializeAsync, then the page (RubiconObject) as MainPageHelper joins it. The app package holds one
/// font (Resources/fonts) and Archives/*.arh with ArchiveVersions.txt, as ArchivesManager extracts them:
/// Languages holds an empty Brevity language model (Brevity.Data), Symbols one empty symbol library
/// (Test.library), the others nothing.
/// </summary>
public sealed class EngineFixture : IAsyncLifetime
{
    public readonly string Root = Directory.CreateTempSubdirectory("engine-").FullName;
    public PathConfig Paths { get; private set; } = null!;
    public Autofac.IContainer Container { get; private set; } = null!;
    public AppMngr AppMngr { get; private set; } = null!;
    public RubiconObject Page { get; private set; } = null!;
    /// <summary>The scripts the program ran in the page, in order.</summary>
    public readonly List<string> Scripts = [];
    /// <summary>The page's answer to a script (what ExecuteScriptAsync returns); unset or null: "null", as for a script without result.</summary>
    public Func<string, string?>? PageAnswer;
    private int _callbackId;

    public async Task InitializeAsync()
    {
        // The setting that roots the editor's data on this machine (and puts speech on the engine's stand-in).
        string data = Path.Combine(Root, "data");
        Environment.SetEnvironmentVariable("BM_EDITOR_DATA_ROOT", data);
        string shared = MachineSharedFolder.Resolve();
        string docs = Path.Combine(data, "Documents"), app = Path.Combine(Root, "app");
        Paths = new PathConfig
        {
            StorageFolderPath = Path.Combine(data, "storage", "production"), SharedDataPath = Path.Combine(data, "shared"),
            VoxDataPath = Path.Combine(data, "VoiceData"), BoardmakerSharedDataPath = shared, MachineSharedConfigPath = shared,
            LanguagesDataPath = Path.Combine(shared, "Languages"), SymbolLibraryFolderPath = Path.Combine(shared, "Symbols"),
            PredictionStaticDataPath = Path.Combine(shared, "PredictionData"), PredictionWorkingDataPath = Path.Combine(data, "PredictionData"),
            SharedTemplatesPath = Path.Combine(shared, "Templates"), VoxEnginePath = Path.Combine(shared, "VoiceData"),
            FontsPath = Path.Combine(app, "Resources", "fonts"), ApplicationDataPath = Path.Combine(app, "static", "SharedData"),
            SharedGadgetsPath = Path.Combine(app, "static", "SharedData", "Gadgets"), SharedDocsPath = Path.Combine(app, "static", "SharedData", "Documentation"),
            SharedSoundsPath = Path.Combine(app, "static", "SharedData", "Media", "Sounds"), SharedVideosPath = Path.Combine(app, "static", "SharedData", "Media", "Videos"),
            UserDataPath = docs, UserTemplatesPath = Path.Combine(docs, "Templates"), UserProjectsPath = Path.Combine(docs, "Activities"),
            UserGadgetsPath = Path.Combine(docs, "Gadgets"), UserRecordingsPath = Path.Combine(docs, "Media", "Recordings"),
            UserTextFilesPath = Path.Combine(docs, "Media", "Text Documents"),
            SymbolLibraryDownloadFolderPath = Path.Combine(data, "symbollibraries", "updates"), LicensePath = Path.Combine(data, "License"),
            LogsPath = Path.Combine(data, "logs"), TempDataPath = Path.Combine(Root, "tmp"),
        };
        WriteArchives(Path.Combine(app, "Archives"));
        // The fonts the editor installs beside itself: one of this machine's (fonts-dejavu-core, which CI installs).
        File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", Path.Combine(Directory.CreateDirectory(Paths.FontsPath).FullName, "DejaVuSans.ttf"));
        HostStandIns.Essentials.Install(data);
        HostStandIns.User32.Install();

        var services = new ServiceCollection();
        services.AddLogging(b => b.SetMinimumLevel(LogLevel.Trace));
        var builder = new ContainerBuilder();
        builder.Populate(services);
        builder.RegisterAssemblyModules(typeof(PelteMex.Rubicon.InteropServicesSetup).Assembly, typeof(InteropDotnetModule).Assembly);
        // EditorModule's registrations that the start uses.
        builder.RegisterInstance(Paths).As<IPathConfig>().As<IUserPathConfig>();
        builder.RegisterType<FilePathService>().As<IFilePathService>().SingleInstance();
        builder.RegisterType<LauncherService>().As<ILauncherService>().SingleInstance();
        builder.RegisterType<TextPredictionService>().As<IPredictionService>().SingleInstance();
        builder.RegisterType<SwiftKeyPredictionEngineFactory>().As<IPredictionEngineFactory>().SingleInstance();
        builder.RegisterType<TextToSpeechService>().As<PelteMex.Rubicon.TTS.ITextToSpeechService>().SingleInstance();
        builder.RegisterType<StorageService>().As<PelteMex.Rubicon.Files.IStorageService>().AsSelf();
        builder.RegisterType<ProductInfo>().As<Common.NetStandard.IProductInfo>().SingleInstance();
        builder.RegisterType<FileOperations>().As<IFileOperations>().SingleInstance();
        builder.RegisterResourcesProject(8888, true);
        builder.RegisterInstance(new PackageFolder(app)).As<IResourceProvider>();
        builder.RegisterInstance(new ContentUpdatePaths(shared, Paths.SymbolLibraryFolderPath, Paths.SharedTemplatesPath,
            Path.Combine(Paths.StorageFolderPath, "content-updates"), Path.Combine(data, "content-updates", "production", "preferences.json")));
        // No appconfig.json names a manifest, so the default given here holds: a closed port on this machine.
        builder.RegisterInstance(ContentUpdateOptions.Load(Path.Combine(shared, "appconfig.json"), new Uri("http://127.0.0.1:9/")));
        builder.RegisterContentUpdates();
        Container = builder.Build();

        AppMngr = Container.Resolve<AppMngr>();
        await AppMngr.InitializeAsync(new AutofacServiceProvider(Container), StartupProgress.NoProgress(), ProductType.LFSEditor, false);
        // The page, as MainPageHelper joins it once the web view has loaded.
        Page = new RubiconObject(script =>
        {
            lock (Scripts) Scripts.Add(script);
            return Task.FromResult(PageAnswer?.Invoke(script) ?? "null");
        }, Container);
        JsCallbackContext.SetInitialized();
    }

    /// <summary>
    /// The page's constructor call (InvokeConstructor through RubiconObject); returns the object its proxy holds.
    /// </summary>
    public async Task<T> Create<T>()
    {
        string id = Interlocked.Increment(ref _callbackId).ToString();
        await Page.Invoke(new JsMessage
        {
            InvokeType = InvokeType.InvokeConstructor, AssemblyName = typeof(T).Assembly.GetName().Name, TypeName = typeof(T).FullName, CallbackId = id,
        });
        string answer, prefix = $"rubicon.RubiconService.setSuccess(\"{id}\", ";
        lock (Scripts) answer = Scripts.Single(s => s.StartsWith("rubicon.RubiconService.set") && s.Contains($"(\"{id}\", "));
        Assert.StartsWith(prefix, answer);
        return (T)Container.Resolve<IObjectProxyTracker>().GetProxy(Key(JsonDocument.Parse(answer[prefix.Length..^2]).RootElement))!.Instance;
    }

    /// <summary>The key of the proxy that the page was handed.</summary>
    public string Key(JsonElement proxy) => proxy.GetProperty("ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C").GetString()!;

    public Task<JsonElement> Call(string proxyKey, string method, params object[] parameters) => Send(new JsMessage
    {
        InvokeType = InvokeType.InvokeMethod, ProxyKey = proxyKey, MethodName = method, Parameters = [.. parameters.Select(p => JsonSerializer.SerializeToElement(p))],
    });

    /// <summary>Posts the page's message; returns what the program answers, or throws the error it reports.</summary>
    public async Task<JsonElement> Send(JsMessage message)
    {
        message.CallbackId = "page-" + Interlocked.Increment(ref _callbackId);
        await Page.Invoke(message);
        string success = $"rubicon.RubiconService.setSuccess(\"{message.CallbackId}\", ", error = $"rubicon.RubiconService.setError(\"{message.CallbackId}\", ";
        for (var i = 0; i < 600; i++, await Task.Delay(50))
        {
            string? script;
            lock (Scripts) script = Scripts.FirstOrDefault(s => s.StartsWith(success) || s.StartsWith(error));
            if (script?.StartsWith(error) == true)
                throw new InvalidOperationException(script);
            if (script != null)
                return JsonDocument.Parse(script[success.Length..^2]).RootElement.Clone();
        }
        throw new TimeoutException("No answer to " + message);
    }

    public async Task DisposeAsync()
    {
        Page.Dispose();
        AppMngr.Dispose();
        await Container.DisposeAsync();
    }

    private void WriteArchives(string archives)
    {
        string staging = Path.Combine(Root, "staging");
        foreach (var (archive, _) in ResourceRegistry.ArchivesToExtract(true))
            Directory.CreateDirectory(Path.Combine(staging, Path.GetFileNameWithoutExtension(archive.ResourcePath)));
        var model = new LanguageModel("Brevity", staging, NullLogger.Instance);
        foreach (Language language in model.CultureBoss.SenseLanguageList)
            _ = new LemmaBoss(language, model);
        model.SaveToBinary(Path.Combine(staging, "Languages", BrevityBase.ModelFileName), new SerializationContext(StorageMethodEnum.ClassicBinary));
        using (var library = new LibraryFile())
        {
            library.Open(Path.Combine(staging, "Symbols", "Test.library"));
            library.RootFolder!.Add(new SymbolDataFolder("Test", false) { LibraryName = "Test", FamilyName = "Test" });
        }
        Directory.CreateDirectory(archives);
        foreach (var (archive, _) in ResourceRegistry.ArchivesToExtract(true))
            ZipFile.CreateFromDirectory(Path.Combine(staging, Path.GetFileNameWithoutExtension(archive.ResourcePath)), Path.Combine(Root, "app", archive.ResourcePath));
        File.WriteAllText(Path.Combine(archives, ResourceRegistry.VersionFileName), "1");
    }

    /// <summary>Writes a symbol library file, as the program's SymbolDataManager reads it.</summary>
    private sealed class LibraryFile() : DataManager.DataManager(NullLogger.Instance);

    /// <summary>The app package: files under a folder, as MAUI serves packaged assets.</summary>
    private sealed class PackageFolder(string root) : IResourceProvider
    {
        public Task<bool> DoesResourceExists(NamedResource resource) => Task.FromResult(File.Exists(Path.Combine(root, resource.ResourcePath)));
        public Task<Stream> GetResource(NamedResource resource) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(root, resource.ResourcePath)));
    }
}
