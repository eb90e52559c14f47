using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Boardmaker.AppHostServices;
using Boardmaker.AppHostServices.Files;
using Boardmaker.AppHostServices.Telemetry;
using Common.NetStandard;
using Common.NetStandard.Storage;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Bmo.Api;
using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.FileSync.Service;
using PelteMex.Rubicon.Files;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Mobile;
using PelteMex.Rubicon.Mobile.Services;

namespace Program.Tests.Online;

/// <summary>
/// The stand-in online server (stubs/server) on free ports with one student account, and the program's
/// services joined as the editor joins them: the engine's and 015's Autofac modules, 011's logging with
/// telemetry, plus the few host registrations of EditorModule that these services use. The test plays the
/// page: it posts JsMessages to RubiconObject and answers the page callbacks it is sent.
/// </summary>
public sealed class OnlineHarness : IAsyncDisposable
{
    public const string UserName = "pupil", Credential = "0A1B2C", Institution = "42";
    public readonly string Dir = Directory.CreateTempSubdirectory("online-").FullName;
    public WebApplication Server { get; private set; } = null!;
    public string ApiUrl { get; private set; } = "";
    public string TelemetryUrl { get; private set; } = "";
    public Autofac.IContainer Container { get; private set; } = null!;
    public RubiconObject Page { get; private set; } = null!;
    public readonly HttpClient Admin = new();
    /// <summary>What the program ran in the page, one script per call.</summary>
    public readonly List<string> Scripts = [];
    /// <summary>Answers page callbacks by key (e.g. "tokenRefreshService"); gets the script.</summary>
    public readonly Dictionary<string, Func<string, Task>> Callbacks = [];
    private int _callbackId;

    public static async Task<OnlineHarness> Start()
    {
        var h = new OnlineHarness();
        await h.StartServer(["--urls", "http://127.0.0.1:0;https://127.0.0.1:0"]);
        (await h.Admin.PostAsJsonAsync(h.ApiUrl + "admin/accounts",
            new { userName = UserName, password = Credential, institutionId = Institution })).EnsureSuccessStatusCode();

        HostStandIns.Essentials.Install(Path.Combine(h.Dir, "host"));
        // The telemetry endpoint the editor keeps in its preferences (011 PreferencesTelemetryEndpointStore),
        // read when logging is set up.
        Microsoft.Maui.Storage.Preferences.Default.Set("Boardmaker.Telemetry.v1|production|endpoint",
            $"InstrumentationKey={Guid.NewGuid()};IngestionEndpoint={h.TelemetryUrl}");
        var services = new ServiceCollection();
        services.AddLogging(b => b.AddApplicationInsights());
        var builder = new ContainerBuilder();
        builder.Populate(services);
        // 015's module registers the online services; of the engine's modules, the activity store and telemetry.
        builder.RegisterModule<InteropDotnetModule>();
        builder.RegisterModule<global::PelteMex.Rubicon.Activities.IoC.ActivitiesRegistry>();
        builder.RegisterModule<global::Boardmaker.InteropServices.Telemetry.IoC.TelemetryModule>();
        // EditorModule's registrations that the online services use.
        var paths = DispatchProxy.Create<IPathConfig, RootedPaths>();
        ((RootedPaths)paths).Root = Path.Combine(h.Dir, "data");
        builder.RegisterInstance(paths).As<IPathConfig>().As<IUserPathConfig>();
        builder.RegisterType<StorageService>().As<IStorageService>().AsSelf();
        builder.RegisterType<FileOperations>().As<IFileOperations>().SingleInstance();
        builder.RegisterType<ProductInfo>().As<IProductInfo>().SingleInstance();
        builder.RegisterType<Boardmaker.AppHostServices.Platforms.Windows.DeviceMemoryProvider>().As<IDeviceMemoryProvider>().SingleInstance();
        // The upload snapshot asks the app manager which activities are open (none here). Its start-up
        // services (content updates, prediction, archives) are not joined here, so it is built without them
        // and never initialised.
        builder.RegisterType<AppManagerUI>().AsSelf().SingleInstance();
        builder.Register(ctx => new AppMngr(ctx.Resolve<ILogger<AppMngr>>(), ctx.Resolve<AppManagerUI>(),
            null!, null!, null!, null!, null!, null!, null!, null!, [])).As<IAppMngr>().SingleInstance();
        h.Container = builder.Build();
        h.Page = new RubiconObject(h.RunScript, h.Container);
        JsCallbackContext.SetInitialized();
        return h;
    }

    public async Task StartServer(string[] urls)
    {
        Server = OnlineStandIn.StandInServer.Build([.. urls, "--data", Path.Combine(Dir, "server")]);
        await Server.StartAsync();
        ApiUrl = Server.Urls.First(u => u.StartsWith("http:")) + "/";
        TelemetryUrl = Server.Urls.FirstOrDefault(u => u.StartsWith("https:")) + "/";
    }

    /// <summary>Posts one JsMessage as the page would and returns the JSON the program answers with.</summary>
    public async Task<JsonElement> Invoke(string json)
    {
        var id = Interlocked.Increment(ref _callbackId).ToString();
        var message = JsonSerializer.Deserialize<JsMessage>(json)!;
        message.CallbackId = id;
        string prefix = $"rubicon.RubiconService.setSuccess(\"{id}\", ";
        await Page.Invoke(message);
        for (int i = 0; i < 100; i++)
        {
            lock (Scripts)
            {
                if (Scripts.FirstOrDefault(s => s.Contains($"(\"{id}\", ")) is { } script)
                {
                    Assert.StartsWith(prefix, script);
                    return JsonDocument.Parse(script[prefix.Length..^2]).RootElement.Clone();
                }
            }
            await Task.Delay(50);
        }
        throw new TimeoutException("No answer to " + json);
    }

    /// <summary>Constructs a proxyable type in the page and returns its proxy key.</summary>
    public async Task<string> Create(string typeName, string assemblyName = "PelteMex.Rubicon") =>
        ProxyKey(await Invoke(JsonSerializer.Serialize(new { type = "InvokeConstructor", assemblyName, typeName })));

    public static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);
    public string Updater { get; private set; } = "";
    public string Storage { get; private set; } = "";

    public Task<JsonElement> Call(string proxyKey, string method, params object?[] parameters) =>
        Invoke(JsonSerializer.Serialize(new { type = "InvokeMethod", proxyKey, methodName = method, parameters }));

    /// <summary>The arguments of a page callback script: invokeJsCallback[Async]("key", arg, ...);</summary>
    public static JsonElement[] CallbackArgs(string script) =>
        [.. JsonDocument.Parse("[" + script[(script.IndexOf("\", ") + 3)..script.LastIndexOf(')')] + "]").RootElement.EnumerateArray()];

    public static string ProxyKey(JsonElement proxy) => proxy.GetProperty("ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C").GetString()!;

    /// <summary>
    /// Signs the student in as the page does: the program asks the page (studentAuthenticationService), the page
    /// posts the login, keeps the tokens in the token store, hands them and the login to the network settings and
    /// answers. A later tokenRefreshService callback is answered the same way with the refresh request.
    /// </summary>
    public async Task<(StudentLogin Login, BmoUser Me)> SignIn()
    {
        Updater = await Create("PelteMex.Rubicon.Infrastructure.NetworkSettingsUpdater");
        await Call(Updater, "SetApiConfig", ApiUrl, "1");
        Storage = await Create("Boardmaker.AppHostServices.Files.StorageService", "Boardmaker.AppHostServices");
        Callbacks["studentAuthenticationService"] = async script =>
        {
            var args = CallbackArgs(script);
            var login = await Post("api/auth/student", JsonSerializer.Deserialize<StudentLoginParams>(args[0], Web));
            await KeepTokens(login);
            await Call(Updater, "SetStudentLogin", login);
            await Call(ProxyKey(args[1]), "SetResult", login.GetRawText());
        };
        Callbacks["tokenRefreshService"] = async script =>
        {
            var stored = JsonDocument.Parse((await Call(Storage, "Get", "tokens", Array.Empty<string>(), false)).GetString()!).RootElement;
            await KeepTokens(await Post("api/auth/refresh", new { refreshToken = stored.GetProperty("refreshToken").GetString() }));
            await Call(ProxyKey(CallbackArgs(script)[1]), "SetResult", "null");
        };
        var signedIn = await Container.Resolve<IStudentAuthenticationService>().MakeStudentLoginRequest(
            new StudentLoginParams { UserName = UserName, EncryptedPassword = Credential, InstitutionId = Institution });
        return (signedIn, await Container.Resolve<IBmoApiClient>().GetOnlineUser());
    }

    private async Task KeepTokens(JsonElement answer)
    {
        string token = answer.GetProperty("token").GetString()!, refresh = answer.GetProperty("refreshToken").GetString()!;
        await Call(Storage, "Set", "tokens", Array.Empty<string>(), JsonSerializer.Serialize(new
        {
            token, refreshToken = refresh, expiresIn = answer.GetProperty("expiresIn").GetInt64(), issuedAt = answer.GetProperty("issuedAt").GetInt64(),
        }), false);
        await Call(Updater, "SetTokens", token, refresh);
    }

    /// <summary>The page's own request to the account service.</summary>
    public async Task<JsonElement> Post(string path, object body)
    {
        var response = await Admin.PostAsJsonAsync(ApiUrl + path, body);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>Signs in, starts the session as the page does and starts file sync as AppMngr does; returns the user's folder.</summary>
    public async Task<string> StartSync()
    {
        var (_, me) = await SignIn();
        await Container.Resolve<ISyncEngine>().Initialize();
        await Call(await Create("PelteMex.Rubicon.Bmo.Session.BmoSessionInteropService"), "NotifySessionStarted",
            new { bmoId = me.BmoId, ssoId = me.Id, email = me.Email });
        return Directory.CreateDirectory(Path.Combine(Container.Resolve<IUserPathConfig>().UserProjectsPath, me.Email)).FullName;
    }

    /// <summary>Another device's client: the same account's token, straight to the API.</summary>
    public HttpClient OtherDevice()
    {
        var client = new HttpClient { BaseAddress = new Uri(ApiUrl) };
        client.DefaultRequestHeaders.Authorization = new("Bearer", Container.Resolve<RubiconNetworkSettingsStore>().AccessToken);
        return client;
    }

    public static async Task<T> Eventually<T>(Func<Task<T?>> probe, int seconds = 20) where T : class
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(200))
            if (await probe() is { } value) return value;
        throw new TimeoutException("The expected state was not reached.");
    }

    private Task<string> RunScript(string script)
    {
        lock (Scripts) Scripts.Add(script);
        foreach (var (key, answer) in Callbacks)
            if (script.Contains($"invokeJsCallbackAsync(\"{key}\"") || script.Contains($"invokeJsCallback(\"{key}\""))
                _ = Task.Run(() => answer(script));
        return Task.FromResult("");
    }

    public async ValueTask DisposeAsync()
    {
        await Container.DisposeAsync();
        await Server.DisposeAsync();
        Admin.Dispose();
        Directory.Delete(Dir, recursive: true);
    }

    /// <summary>Every path of the path config as a folder of that name under one root.</summary>
    public class RootedPaths : DispatchProxy
    {
        public string Root = "";
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.ReturnType == typeof(string) ? Path.Combine(Root, method.Name[4..]) : Array.Empty<string>();
    }
}
