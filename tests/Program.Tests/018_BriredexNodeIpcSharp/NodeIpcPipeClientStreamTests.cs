/*
 * Checks the node-ipc client against a peer listening on a Unix domain socket in the temp folder.
 * A sent message must arrive as one JSON frame ended by a form feed, and two frames sent in one
 * write must read back as two messages. A second test checks that opening with nobody listening
 * fails and leaves the client closed.
 */
using System.Net.Sockets;
using System.Text;
using Briredex.NodeIpcSharp;
using Newtonsoft.Json.Linq;

namespace Program.Tests.NodeIpc;

/// <summary>
/// The peer is a node-ipc style server on a Unix socket of this machine: JSON messages, each ended
/// by "\f". On Linux the client reaches it through its Unix-socket (macOS) path.
/// </summary>
public class NodeIpcPipeClientStreamTests
{
    /// <summary>
    /// A fresh GUID per call keeps the sockets of concurrent tests from colliding.
    /// </summary>
    private static string SocketPath() => Path.Combine(Path.GetTempPath(), $"nodeipc-{Guid.NewGuid():N}.sock");

    [Fact]
    public async Task ClientSendsAMessageThePeerReadsAndAnswers()
    {
        string path = SocketPath();
        using var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        listener.Bind(new UnixDomainSocketEndPoint(path));
        listener.Listen();
        Task<JObject> peer = Task.Run(async () =>
        {
            using Socket connection = await listener.AcceptAsync();
            var received = new List<byte>();
            var buffer = new byte[256];
            // Reads until the delimiter byte has arrived; each receive adds only the bytes it
            // returned.
            while (!received.Contains((byte)'\f'))
                received.AddRange(buffer.AsSpan(0, await connection.ReceiveAsync(buffer)).ToArray());
            string frame = Encoding.UTF8.GetString(received.ToArray()).TrimEnd('\f');
            JObject message = JObject.Parse(frame);
            // The reply echoes this id, so the test can check that the client kept the id it sent.
            string id = (string)message["data"]!["id"]!;
            // Two answers in one write: the client must split them at the delimiter.
            await connection.SendAsync(Encoding.UTF8.GetBytes(
                $"{{\"type\":\"Pong\",\"data\":{{\"id\":\"{id}\",\"message\":\"pong\"}}}}\f" +
                "{\"type\":\"NoUpdateAvailable\",\"data\":{\"id\":\"2\",\"message\":\"none\"}}\f"));
            return message;
        });

        // Created after the listener is bound and listening, so Open has a peer to connect to.
        using var client = new NodeIpcPipeClientStream(path, null, IsMacOS: true);
        Assert.True(client.Open());
        await client.SendMessageAsync(new NodeIpcMessage
        {
            type = NodeIpcEventName.Ping.GetValue(),
            data = new NodeIpcMessageData { id = "7", message = "ping" }
        });
        NodeIpcMessage? pong = await client.ReadMessageAsync();
        NodeIpcMessage? second = await client.ReadMessageAsync();

        JObject sent = await peer;
        Assert.Equal("Ping", (string)sent["type"]!);
        Assert.Equal("ping", (string)sent["data"]!["message"]!);
        Assert.Equal(NodeIpcEventName.Pong, pong!.EventName);
        Assert.Equal("7", pong.data.id);
        Assert.Equal(NodeIpcEventName.NoUpdateAvailable, second!.EventName);
        // Binding left a socket file at the path; it is removed here.
        File.Delete(path);
    }

    [Fact]
    public void OpenReportsFalseWhenNoPeerListens()
    {
        using var client = new NodeIpcPipeClientStream(SocketPath(), null, IsMacOS: true);

        Assert.False(client.Open());
        Assert.False(client.IsOpen);
    }
}
