/*
 * Runs the content-update services against a local HttpListener. The constructor reserves a free
 * loopback port, starts Serve, lays out the content paths under a temp folder and writes an
 * appconfig.json whose manifest URI points at that listener. Publish stores a zip package and a
 * manifest describing it, keyed by the platform query value that Serve answers on. Each Start
 * builds a fresh container over the same paths and config, so what one start writes is seen by the
 * next.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Autofac;
using Boardmaker.ContentUpdate;
using Common.NetStandard.Resources;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.Rubicon.ContentUpdate;

namespace Program.Tests.ContentUpdate;

/// <summary>
/// The content-update services joined as EditorModule joins them, each container one start of the editor,
/// with appconfig.json pointing the manifest address at a listener on 127.0.0.1 that serves what a test publishes.
/// </summary>
public sealed class ContentUpdateServiceTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("content-update-").FullName;
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, byte[]> _artifacts = []; // by the "platform" the request asks for
    /// <summary>
    /// Path and query of each request Serve received, in order; tests assert on it to see what was
    /// asked.
    /// </summary>
    private readonly List<string> _requests = [];
    private readonly ContentUpdatePaths _paths;

    public ContentUpdateServiceTests()
    {
        // Binding port 0 makes the system choose a free port, which is read and released so the
        // listener can claim it by number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(url);
        _listener.Start();
        // Serve runs unawaited for the life of the instance and ends when Dispose closes the
        // listener.
        _ = Serve();
        var shared = Path.Combine(_dir, "shared");
        _paths = new ContentUpdatePaths(shared, Path.Combine(shared, "Symbols"), Path.Combine(shared, "Templates"),
            Path.Combine(_dir, "storage", "content-updates"), Path.Combine(_dir, "local", "preferences.json"));
        File.WriteAllText(Path.Combine(_dir, "appconfig.json"), JsonSerializer.Serialize(new
        {
            ContentUpdateConfig = new { ManifestUri = url + "api/BMContent/artifact/latest?platform=content-manifest&channel=Production" },
        }));
    }

    [Fact]
    public async Task UpdateIsDownloadedAppliedAtNextStartAndRecorded()
    {
        Publish(Zip("hello"));
        using (var start = Start())
        {
            var service = start.Resolve<IContentUpdateService>();
            // The event is raised by the background check, so a TaskCompletionSource turns it into
            // something the test can await with a 30-second limit.
            var staged = new TaskCompletionSource<IReadOnlyList<ContentUpdatePackageSummary>>();
            service.UpdatesStaged += updates => staged.TrySetResult(updates);
            service.CheckForUpdatesInBackground();
            Assert.Equal("core-symbols", Assert.Single(await staged.Task.WaitAsync(TimeSpan.FromSeconds(30))).Id);
            Assert.Single(await service.GetPendingUpdatesAsync());
            // At this point the update is staged but not applied: the symbol file is written only
            // by the applier, at the next start.
            Assert.False(File.Exists(SymbolFile));
        }

        // A second container over the same folders acts as the next start of the editor and finds
        // the staged package.
        using (var start = Start())
        {
            await start.Resolve<IContentUpdateApplier>().ApplyPendingAsync();
            Assert.Equal("hello", File.ReadAllText(SymbolFile));
            Assert.Empty(await start.Resolve<IContentUpdateService>().GetPendingUpdatesAsync());
            var snapshot = await start.Resolve<IContentDiagnosticsProvider>().GetSnapshotAsync();
            Assert.Equal("7", snapshot.StateBaselineVersion);
            Assert.Equal(("core-symbols", 2L), Assert.Single(snapshot.Packages.Select(p => (p.Id, p.Revision))));
        }
    }

    [Fact]
    public async Task PackageWithWrongChecksumIsRefused()
    {
        // The manifest carries the hash of a different zip, so the downloaded bytes do not match
        // it.
        Publish(Zip("hello"), sha256: Convert.ToHexString(SHA256.HashData(Zip("other"))));
        using var start = Start();
        await Check(start);

        // The package was fetched, yet no pending update or package file remains.
        Assert.Contains(_requests, r => r.Contains("platform=core-symbols"));
        Assert.Empty(await start.Resolve<IContentUpdateService>().GetPendingUpdatesAsync());
        Assert.Empty(Directory.GetFiles(Path.Combine(_paths.UpdatesFolderPath, "packages")));
        await start.Resolve<IContentUpdateApplier>().ApplyPendingAsync();
        Assert.False(File.Exists(SymbolFile));
    }

    [Fact]
    public async Task UnchangedManifestDoesNothing()
    {
        Publish(Zip("hello"));
        using var start = Start();
        await Check(start);
        await start.Resolve<IContentUpdateApplier>().ApplyPendingAsync();
        // Clearing the log after the first check and apply leaves only what the second check asks
        // for.
        _requests.Clear();
        var raised = false;
        start.Resolve<IContentUpdateService>().UpdatesStaged += _ => raised = true;

        await Check(start);

        // Only the manifest is fetched again; with the same content nothing is downloaded or
        // staged.
        Assert.Equal("/api/BMContent/artifact/latest?platform=content-manifest&channel=Production", Assert.Single(_requests));
        Assert.False(raised);
        Assert.Empty(await start.Resolve<IContentUpdateService>().GetPendingUpdatesAsync());
    }

    [Fact]
    public async Task HeldLockBlocksSecondApplier()
    {
        Publish(Zip("hello"));
        using var start = Start();
        await Check(start);
        var applier = start.Resolve<IContentUpdateApplier>();

        // While another holder keeps the shared lock, the applier leaves the update pending.
        using (var held = ContentUpdateLock.TryAcquire(_paths.LockPath, NullLogger.Instance, isShared: true))
        {
            Assert.NotNull(held);
            await applier.ApplyPendingAsync();
            Assert.False(File.Exists(SymbolFile));
            Assert.Single(await start.Resolve<IContentUpdateService>().GetPendingUpdatesAsync());
        }

        await applier.ApplyPendingAsync();
        Assert.True(File.Exists(SymbolFile));
    }

    [Fact]
    public async Task TurnedOffDownloadsAskNothing()
    {
        Publish(Zip("hello"));
        using var start = Start();
        var proxy = new ContentUpdateUIProxy(start.Resolve<IContentUpdateService>(), start.Resolve<IContentUpdatePreferenceStore>());
        // With automatic downloads turned off through the UI proxy, the check sends no request at
        // all, not even for the manifest.
        await proxy.SetContentUpdatePreferences(new ContentUpdatePreferences { AutomaticDownloadsEnabled = false });

        await Check(start);

        Assert.False((await proxy.GetContentUpdatePreferences()).AutomaticDownloadsEnabled);
        Assert.Empty(_requests);
    }

    private string SymbolFile => Path.Combine(_paths.SymbolLibraryFolderPath, "Library", "new.txt");

    /// <summary>A start of the editor: the registrations EditorModule makes for content updates.</summary>
    private Autofac.IContainer Start()
    {
        var builder = new ContainerBuilder();
        // Every ILogger<T> resolves to a NullLogger<T>, so the services log nothing.
        builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
        builder.RegisterInstance(new PlainHttpHandlers()).As<IContentUpdateHttpHandlerProvider>();
        builder.RegisterInstance(_paths);
        // Options are read from the appconfig.json written in the constructor, whose ManifestUri
        // points at the listener.
        builder.Register(_ => ContentUpdateOptions.Load(Path.Combine(_dir, "appconfig.json"), new Uri("https://updates.example/"))).SingleInstance();
        builder.RegisterContentUpdates();
        return builder.Build();
    }

    /// <summary>
    /// Unlike CheckForUpdatesInBackground, this check on the concrete service is awaited, so a test
    /// can assert right after it.
    /// </summary>
    private static Task Check(Autofac.IContainer start) => ((ContentUpdateService)start.Resolve<IContentUpdateService>()).CheckForUpdatesAsync(default);

    private void Publish(byte[] package, string? sha256 = null)
    {
        _artifacts["core-symbols"] = package;
        // The sha256 defaults to the hex SHA-256 of the zip bytes, so only an explicit sha256
        // makes the hashes differ.
        _artifacts["content-manifest"] = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
        {
            schemaVersion = 1,
            baseArchiveVersion = "7",
            packages = new[]
            {
                new { id = "core-symbols", kind = "symbols", revision = 2, version = "2.0", sha256 = sha256 ?? Convert.ToHexString(SHA256.HashData(package)), sizeBytes = package.Length, channel = "Production" },
            },
        }));
    }

    private static byte[] Zip(string text)
    {
        var buffer = new MemoryStream();
        // The archive is disposed before ToArray because ZipArchive writes its central directory
        // on dispose.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("Library/new.txt").Open()))
        {
            writer.Write(text);
        }

        return buffer.ToArray();
    }

    private async Task Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            // GetContextAsync throws once the listener is closed, which ends the loop.
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            lock (_requests) _requests.Add(context.Request.Url!.PathAndQuery);
            // The platform query value picks the artifact, e.g. platform=content-manifest gets the
            // manifest JSON; an unknown or missing value gets 404.
            if (_artifacts.TryGetValue(context.Request.QueryString["platform"] ?? "", out var body))
                await context.Response.OutputStream.WriteAsync(body);
            else
                context.Response.StatusCode = 404;
            context.Response.Close();
        }
    }

    /// <summary>Stands in for the host's handler provider (015 registers one over the account's HTTP settings).</summary>
    private sealed class PlainHttpHandlers : IContentUpdateHttpHandlerProvider
    {
        public event Action? SettingsChanged { add { } remove { } }
        public HttpMessageHandler CreateHandler() => new HttpClientHandler();
    }

    /// <summary>
    /// Closing the listener ends Serve before the temp folder is deleted.
    /// </summary>
    public void Dispose()
    {
        _listener.Close();
        Directory.Delete(_dir, recursive: true);
    }
}
