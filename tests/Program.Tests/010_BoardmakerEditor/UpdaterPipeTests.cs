using System.Diagnostics;
using UpdaterStandIn;

namespace Program.Tests.BoardmakerEditor;

/// <summary>
/// The updater pipe as the program joins it: EditorModule starts TdUpdaterService's PipeClient with the
/// container, and the page's script runner becomes PipeClient.JsInvoker once the page has loaded. The
/// updater stand-in listens on the socket path PipeClient names.
/// </summary>
public class UpdaterPipeTests
{
    private const string SocketPath = "/tmp/BritezaUpdater.Service";

    [Fact]
    public async Task EditorRegistersReconnectsAfterTheUpdaterRestartsAndThePageGetsItsNews()
    {
        await using var first = new UpdaterPeer(SocketPath, new UpdaterState(AvailableVersion: null));
        using var editor = new StartTests.Editor();
        await editor.ReadUntil("window.symbolEditorUrl");
        // Once the page has an answer, its load has finished and PipeClient can reach it.
        editor.Post("""{"type":"InvokeMethod","methodName":"HasNextPage","callbackId":"1","parameters":[]}""");
        await editor.ReadUntil("(\"1\"");
        Assert.Contains(first.Registrations.Values, app => (string?)app["productId"] == "BM7editor");

        var restarted = Stopwatch.StartNew();
        await first.DisposeAsync();
        await using var second = new UpdaterPeer(SocketPath, new UpdaterState(AvailableVersion: "7.3-12"));
        // After the restart the client registers again and asks at once whether an update is available.
        string available = await editor.ReadUntil("UpdateReadyToDownload");
        // The first gap after a dropped session is 1 s with up to 25% jitter.
        Assert.True(restarted.ElapsedMilliseconds >= 700, $"reconnected after {restarted.ElapsedMilliseconds} ms");
        Assert.StartsWith("window.dispatchEvent(new CustomEvent(\"UpdateReadyToDownload\", {detail: {message: {\"type\":\"UpdateAvailable\"", available);
        Assert.Contains("\\\"version\\\":\\\"7.3-12\\\"", available);
        Assert.Contains(second.Registrations, client => available.Contains($"\"id\":\"{client.Key}\"")
            && (string?)client.Value["channelId"] == "Production");

        second.SendUpdateReady("7.3-12");
        string ready = await editor.ReadUntil("UpdateReadyToInstall");
        Assert.StartsWith("window.dispatchEvent(new CustomEvent(\"UpdateReadyToInstall\", {detail: {message: {\"type\":\"UpdateReadyToInstall\"", ready);
        Assert.Contains("\\\"version\\\":\\\"7.3-12\\\"", ready);
        Assert.Equal(0, await editor.Exit());
    }
}
