/*
 * Runs the program's online services end to end against a server that OnlineHarness starts:
 * sign-in and token refresh, uploads by the sync engine, downloads triggered by push, file intents
 * made while offline, deletes, a refused folder merge, and telemetry. Most tests start their own
 * harness and resolve services from its Autofac container. Sync runs asynchronously, so tests call
 * RequestSync and then poll with OnlineHarness.Eventually, passing lambdas that return null until
 * the expected state appears. The last test builds FileSyncUserProvider directly on a
 * DispatchProxy path config and uses no server.
 */
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using Autofac;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Bmo.Api;
using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.Bmo.Session;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.FileSync.Service;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.OnlineStatus;

namespace Program.Tests.Online;

/// <summary>The harness sets process-wide state (Essentials, the page callback context, telemetry endpoints).</summary>
[CollectionDefinition(nameof(OnlineServicesTests), DisableParallelization = true)]
public class OnlineCollection;

/// <summary>Sign-in, file sync, push messages, online status and telemetry against the stand-in server.</summary>
[Collection(nameof(OnlineServicesTests))]
public class OnlineServicesTests
{
    [Fact]
    public async Task SignIn_StoresTheTokens_AndA401RefreshesThemThroughThePage()
    {
        await using var h = await OnlineHarness.Start();
        var (login, me) = await h.SignIn();
        Assert.True(login.LoginSuccessful);
        Assert.Equal(OnlineHarness.UserName, me.UserName);
        var store = h.Container.Resolve<RubiconNetworkSettingsStore>();
        string first = store.AccessToken!;
        // The access token must also be in what the page's storage holds under the key "tokens",
        // read back through the harness's Call.
        Assert.Contains(first, (await h.Call(h.Storage, "Get", "tokens", Array.Empty<string>(), false)).GetString());

        // The server ends the access token: the next call gets 401, the program asks the page for a refresh and retries.
        (await h.Admin.PostAsync(h.ApiUrl + $"admin/accounts/{OnlineHarness.UserName}/expire-tokens", null)).EnsureSuccessStatusCode();
        // GetOnlineUser must still return the same user after the expired token causes a 401. A
        // changed AccessToken in the settings store shows that the refresh happened.
        Assert.Equal(me, await h.Container.Resolve<IBmoApiClient>().GetOnlineUser());
        Assert.NotEqual(first, store.AccessToken);
        Assert.Contains(store.AccessToken!, (await h.Call(h.Storage, "Get", "tokens", Array.Empty<string>(), false)).GetString());
    }

    [Fact]
    public async Task ActivitySavedLocally_IsUploadedByTheSyncEngine()
    {
        await using var h = await OnlineHarness.Start();
        // Writing a .bpf into the folder that StartSync returns and then requesting a sync follows
        // the same path as a local save.
        string folder = await h.StartSync();
        await File.WriteAllTextAsync(Path.Combine(folder, "Board.bpf"), "one board");
        h.Container.Resolve<ISyncEngine>().RequestSync("saved");

        var online = await OnlineHarness.Eventually(async () =>
            (await h.Container.Resolve<IBmoApiClient>().GetOnlineActivities()).Data!.FirstOrDefault());
        Assert.Equal("Board", online.Name);
        // ContentRevision is compared with the upper-case hex MD5 of the written bytes, so a match
        // shows the content arrived unchanged.
        Assert.Equal(Convert.ToHexString(MD5.HashData("one board"u8)), online.ContentRevision);
        var bpf = await h.Container.Resolve<IBmoApiClient>().GetOnlineActivityData(online.Id);
        // The SasUri is fetched with the admin client to read the stored bytes directly.
        Assert.Equal("one board", await h.Admin.GetStringAsync(bpf.SasUri));
    }

    [Fact]
    public async Task ChangeOnTheServer_IsPushed_AndDownloaded()
    {
        await using var h = await OnlineHarness.Start();
        string file = Path.Combine(await h.StartSync(), "Board.bpf");
        // Synced returns only once the store records the activity at the server's revision, so the
        // change made next on the server is a real divergence.
        var activity = await Synced(h, file, "one board");

        // A second client changes the activity, so the change comes from outside this program's
        // session.
        using var other = h.OtherDevice();
        (await other.PutAsync($"api/activities/{activity.Id}", new MultipartFormDataContent
        {
            { new ByteArrayContent("changed on the web"u8.ToArray()), "uploadFile", "Board.bpf" },
        })).EnsureSuccessStatusCode();

        // While push is active the fallback poll is 5 minutes away, so only the push message can bring this.
        await OnlineHarness.Eventually(async () => await File.ReadAllTextAsync(file) == "changed on the web" ? file : null);
    }

    [Fact]
    public async Task IntentWhileOffline_Waits_AndGoesThroughWhenTheServerIsBack()
    {
        await using var h = await OnlineHarness.Start();
        string folder = await h.StartSync();
        var activity = await Synced(h, Path.Combine(folder, "Board.bpf"), "one board");
        // OnlineStatusUpdater is created by type name through the harness, and the program is
        // marked offline before the server is stopped.
        var status = await h.Create("PelteMex.Rubicon.OnlineStatus.OnlineStatusUpdater");
        await h.Call(status, "SetOnlineStatus", false);
        await h.Server.StopAsync();

        var result = await h.Container.Resolve<IFileIntentService>().SubmitIntent(
            new FileIntent { Kind = FileIntentKind.RenameActivity, ActivityId = activity.Id, Name = "Renamed" });
        // While offline, the rename succeeds locally: the file is renamed on disk at once.
        Assert.Equal(FileIntentStatus.Succeeded, result.Status);
        Assert.True(File.Exists(Path.Combine(folder, "Renamed.bpf")));

        await h.StartServer(["--urls", h.ApiUrl.TrimEnd('/')]);
        // Right after the restart the server still has the old name, which shows that nothing
        // reached it during the outage.
        Assert.Equal("Board", (await h.Container.Resolve<IBmoApiClient>().GetOnlineActivities()).Data!.Single().Name);
        // Only marking the program online again sends the rename; the poll waits until the server
        // lists an activity named Renamed.
        await h.Call(status, "SetOnlineStatus", true);
        await OnlineHarness.Eventually(async () =>
            (await h.Container.Resolve<IBmoApiClient>().GetOnlineActivities()).Data!.FirstOrDefault(a => a.Name == "Renamed"));
    }

    [Fact]
    public async Task DeletedActivities_AreDeletedOnTheServer_TrackedAndOnlineOnly()
    {
        await using var h = await OnlineHarness.Start();
        string folder = await h.StartSync();
        var tracked = await Synced(h, Path.Combine(folder, "Board.bpf"), "one board");
        var onlineOnly = await Synced(h, Path.Combine(folder, "Colors.bpf"), "colors");
        // Gone from disk outside the program: the next sync stops tracking it, and it is left only online.
        var store = h.Container.Resolve<PelteMex.Rubicon.Activities.Service.IActivityStateStore>();
        File.Delete(Path.Combine(folder, "Colors.bpf"));
        h.Container.Resolve<ISyncEngine>().RequestSync("deleted by hand");
        // The lambda returns null while the store still tracks the deleted activity and returns an
        // empty string once the sync has dropped it.
        await OnlineHarness.Eventually(() => Task.FromResult(store.SnapshotValues().Any(i => i.ActivityId == onlineOnly.Id) ? null : ""));

        // DeleteActivity must succeed both for a tracked activity, whose file is removed from
        // disk, and for one known only online.
        foreach (var activity in new[] { tracked, onlineOnly })
            Assert.Equal(FileIntentStatus.Succeeded, (await h.Container.Resolve<IFileIntentService>().SubmitIntent(
                new FileIntent { Kind = FileIntentKind.DeleteActivity, ActivityId = activity.Id })).Status);
        Assert.False(File.Exists(Path.Combine(folder, "Board.bpf")));
        // Done when the server lists no activities and the store holds no items.
        await OnlineHarness.Eventually(async () =>
            (await h.Container.Resolve<IBmoApiClient>().GetOnlineActivities()).Data!.Length == 0 && store.Count == 0 ? "" : null);
    }

    [Fact]
    public async Task MergingAFolderWhoseBoardsShareAName_IsRefusedBeforeAnyBoardMoves()
    {
        await using var h = await OnlineHarness.Start();
        string folder = await h.StartSync();
        // A/Board.bpf and A/Sub/Board.bpf share a file name; B holds a board with a different
        // name.
        string[] boards = ["A/Board.bpf", "A/Sub/Board.bpf", "B/Other.bpf"];
        foreach (string board in boards)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, board))!);
            await File.WriteAllTextAsync(Path.Combine(folder, board), board);
        }
        h.Container.Resolve<ISyncEngine>().RequestSync("saved");
        var store = h.Container.Resolve<PelteMex.Rubicon.Activities.Service.IActivityStateStore>();
        var map = h.Container.Resolve<IFileSyncBmoMapProvider>();
        // Uploaded, and the folders known online: the root, A, A/Sub and B.
        await OnlineHarness.Eventually(() => Task.FromResult(
            store.Values.Count(i => i.SyncContentRevision != null) == 3 && map.CurrentBmoFolderPathsById.Count == 4 ? "" : null));
        // Looks up the folder id for a relative path; Single throws if the path is absent or
        // appears twice.
        int Id(string path) => map.CurrentBmoFolderPathsById.Single(f => f.Value == path).Key;

        // Both boards of A would land on B/Board.bpf.
        var result = await h.Container.Resolve<IFileIntentService>().SubmitIntent(
            new FileIntent { Kind = FileIntentKind.MergeFolders, FolderId = Id("A"), TargetFolderId = Id("B") });
        // Conflict comes back, and the asserts that follow require every board to stay in place
        // and nothing to appear at B/Board.bpf.
        Assert.Equal(FileIntentStatus.Conflict, result.Status);
        Assert.All(boards, board => Assert.True(File.Exists(Path.Combine(folder, board))));
        Assert.False(File.Exists(Path.Combine(folder, "B", "Board.bpf")));
    }

    [Fact]
    public async Task TrackedEvent_ReachesTheTelemetryEndpoint()
    {
        await using var h = await OnlineHarness.Start();
        // Network settings are changed through NetworkSettingsUpdater, created by type name,
        // before telemetry is created.
        var settings = await h.Create("PelteMex.Rubicon.Infrastructure.NetworkSettingsUpdater");
        // The stand-in's HTTPS certificate is self-signed.
        await h.Call(settings, "SetDisableStrictSSL", true);
        var telemetry = await h.Create("Boardmaker.InteropServices.Telemetry.TelemetryInteropService");
        // The two anonymous objects supply the event's properties; both must arrive as strings in
        // baseData.properties, so pages = 3 is read back as "3".
        await h.Call(telemetry, "TrackEvent", "Board Opened", new { board = "Weather" }, new { pages = 3 });
        // Flush sends buffered items now, so the admin endpoint can be read straight away.
        await h.Call(telemetry, "Flush");

        // The admin endpoint returns all the telemetry items it received, and the item whose
        // baseData name is Board Opened is picked out.
        var items = await h.Admin.GetFromJsonAsync<JsonElement[]>(h.ApiUrl + "admin/telemetry");
        var data = items!.Select(i => i.GetProperty("data").GetProperty("baseData"))
            .Single(d => d.TryGetProperty("name", out var name) && name.GetString() == "Board Opened");
        Assert.Equal("Weather", data.GetProperty("properties").GetProperty("board").GetString());
        Assert.Equal("3", data.GetProperty("properties").GetProperty("pages").GetString());
    }

    [Fact]
    public void RelativePath_RefusesAPathInAnotherUsersFolder()
    {
        // DispatchProxy builds the IUserPathConfig, and RootedPaths serves its paths from the Root
        // set on the next line.
        var paths = DispatchProxy.Create<IUserPathConfig, OnlineHarness.RootedPaths>();
        ((OnlineHarness.RootedPaths)(object)paths).Root = Path.Combine(Path.GetTempPath(), "data");
        var provider = new FileSyncUserProvider(paths, null!, NullLogger<FileSyncUserProvider>.Instance);
        // Initialize sets the current user, and RelativePath measures paths from that user's
        // folder under UserProjectsPath.
        provider.Initialize(new BmoSessionUser { Email = "a@school.org", SsoId = "1" });

        Assert.Equal(Path.Combine("A", "Board.bpf"), provider.RelativePath(Path.Combine(paths.UserProjectsPath, "a@school.org", "A", "Board.bpf")));
        // A path under a different user's folder throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => provider.RelativePath(Path.Combine(paths.UserProjectsPath, "b@school.org", "Board.bpf")));
    }

    /// <summary>Saves the file in the user's folder and waits until sync has uploaded it and recorded it as in sync.</summary>
    private static async Task<BmoActivity> Synced(OnlineHarness h, string file, string content)
    {
        await File.WriteAllTextAsync(file, content);
        h.Container.Resolve<ISyncEngine>().RequestSync("saved");
        var store = h.Container.Resolve<PelteMex.Rubicon.Activities.Service.IActivityStateStore>();
        // First waits until the server lists an activity named after the file without its
        // extension.
        var activity = await OnlineHarness.Eventually(async () => (await h.Container.Resolve<IBmoApiClient>().GetOnlineActivities())
            .Data!.FirstOrDefault(a => a.Name == Path.GetFileNameWithoutExtension(file)));
        // Then waits until the local store holds that activity at the server's ContentRevision.
        await OnlineHarness.Eventually(() => Task.FromResult(store.Values.FirstOrDefault(i =>
            i.ActivityId == activity.Id && i.SyncContentRevision == activity.ContentRevision) is { } ? activity : null));
        return activity;
    }
}
