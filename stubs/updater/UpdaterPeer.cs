// Stands in for the updater program, the separate service that the editor's PipeClient (010
// Services/IPC) talks to over 018's node-ipc framing: JSON NodeIpcMessages, each ended by "\f".
// It listens on a Unix socket (on Linux 018's server stream throws PlatformNotSupported), greets each
// client (FistBump, FistBumpComplete), takes its RegisterApp and answers RegistrationComplete, answers
// IsUpdateAvailable / IsUpdateReadyToInstall from the state it is given, and sends UpdateReadyToInstall
// to the registered clients when told. Other messages are read and left unanswered.
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using Briredex.NodeIpcSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpdaterStandIn;

/// <summary>What the updater knows: the version it could download, and the one it has ready to install.</summary>
public sealed record UpdaterState(string? AvailableVersion, string? ReadyToInstallVersion = null);

public sealed class UpdaterPeer : IAsyncDisposable
{
    private readonly string _socketPath;
    private readonly Socket _listener = new(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
    private readonly CancellationTokenSource _stop = new();
    private readonly ConcurrentDictionary<string, (Socket Socket, JObject App)> _clients = new();
    private readonly Task _acceptLoop;

    public UpdaterPeer(string socketPath, UpdaterState state)
    {
        _socketPath = socketPath;
        State = state;
        // A socket file left by an updater that did not stop cleanly would block the bind.
        File.Delete(socketPath);
        _listener.Bind(new UnixDomainSocketEndPoint(socketPath));
        _listener.Listen();
        _acceptLoop = AcceptClients();
    }

    public UpdaterState State { get; set; }

    /// <summary>The RegisterApp payloads received, by the client id this peer gave.</summary>
    public IReadOnlyDictionary<string, JObject> Registrations => _clients.ToDictionary(c => c.Key, c => c.Value.App);

    /// <summary>The downloaded update is ready: every registered client is told so.</summary>
    public void SendUpdateReady(string version)
    {
        State = State with { ReadyToInstallVersion = version };
        foreach (var (id, client) in _clients)
            Send(client.Socket, Ready(id, client.App, version));
    }

    private async Task AcceptClients()
    {
        var sessions = new List<Task>();
        try
        {
            while (true)
                sessions.Add(Serve(await _listener.AcceptAsync(_stop.Token)));
        }
        catch (Exception) when (_stop.IsCancellationRequested) { }
        await Task.WhenAll(sessions);
    }

    private async Task Serve(Socket socket)
    {
        var id = Guid.NewGuid().ToString();
        var pending = new List<byte>();
        var buffer = new byte[4096];
        try
        {
            Send(socket, Message(NodeIpcEventName.FistBump, id, ""));
            int read;
            while ((read = await socket.ReceiveAsync(buffer, _stop.Token)) > 0)
            {
                pending.AddRange(buffer.AsSpan(0, read).ToArray());
                int end;
                while ((end = pending.IndexOf((byte)'\f')) >= 0)
                {
                    var frame = Encoding.UTF8.GetString(pending.GetRange(0, end).ToArray());
                    pending.RemoveRange(0, end + 1);
                    Answer(socket, id, JsonConvert.DeserializeObject<NodeIpcMessage>(frame)!);
                }
            }
        }
        catch (Exception) { } // the client hung up, or the peer stops: the token ends the read
        finally
        {
            _clients.TryRemove(id, out _);
            socket.Dispose();
        }
    }

    private void Answer(Socket socket, string id, NodeIpcMessage message)
    {
        var registered = _clients.TryGetValue(message.data.id ?? "", out var client);
        switch (message.EventName)
        {
            case NodeIpcEventName.FistBumpResponse when message.data.id == id:
                Send(socket, Message(NodeIpcEventName.FistBumpComplete, id, ""));
                break;
            case NodeIpcEventName.RegisterApp when message.data.id == id:
                _clients[id] = (socket, JObject.Parse(message.data.message));
                Send(socket, Message(NodeIpcEventName.RegistrationComplete, id, ""));
                break;
            case NodeIpcEventName.IsUpdateAvailable when registered:
                Send(socket, State.AvailableVersion is { } available
                    ? Available(message.data.id, client.App, available)
                    : new NoUpdateAvailable { ClientId = message.data.id, AutoCheckEnabled = true,
                        InstallationLocation = (string?)client.App["installationLocation"] }.IPCMessage);
                break;
            case NodeIpcEventName.IsUpdateReadyToInstall when registered:
                Send(socket, State.ReadyToInstallVersion is { } ready
                    ? Ready(message.data.id, client.App, ready)
                    : new NoUpdateReadyToInstall { ClientId = message.data.id, AutoCheckEnabled = true,
                        InstallationLocation = (string?)client.App["installationLocation"] }.IPCMessage);
                break;
        }
    }

    // UpdateAvailable and UpdateReadyToInstall carry the same fields: the registered app and the version.
    private static NodeIpcMessage Available(string id, JObject app, string version) => new UpdateAvailable
    {
        ClientId = id, UserIdentifier = (string?)app["machineUserIdentifier"],
        InstallationLocation = (string?)app["installationLocation"], AutoCheckEnabled = true,
        ProductId = (string?)app["productId"], ChannelId = (string?)app["channelId"],
        PlatformId = (string?)app["platformId"], Version = version,
    }.IPCMessage;

    private static NodeIpcMessage Ready(string id, JObject app, string version) => new UpdateReadyToInstall
    {
        ClientId = id, UserIdentifier = (string?)app["machineUserIdentifier"],
        InstallationLocation = (string?)app["installationLocation"], AutoCheckEnabled = true,
        ProductId = (string?)app["productId"], ChannelId = (string?)app["channelId"],
        PlatformId = (string?)app["platformId"], Version = version,
    }.IPCMessage;

    private static NodeIpcMessage Message(NodeIpcEventName name, string id, string message)
        => new() { type = name.GetValue(), data = new NodeIpcMessageData { id = id, message = message } };

    private static void Send(Socket socket, NodeIpcMessage message)
    {
        var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message) + "\f");
        lock (socket)
            socket.Send(bytes);
    }

    public async ValueTask DisposeAsync()
    {
        if (_stop.IsCancellationRequested) return;
        _stop.Cancel();
        _listener.Dispose();
        await _acceptLoop;
        File.Delete(_socketPath);
        _stop.Dispose();
    }
}
