/*
 * Keeps one connection to a local updater service over a named pipe or Unix socket, answers its
 * handshake, registers the editor and forwards update events into the hosted web page as DOM
 * CustomEvents. ReadMessages runs the connect, read and reconnect loop and passes each message to
 * HandleMessage, whose switch either replies through SendMessage, stores state or calls
 * DispatchJsEvent, which runs script through the static JsInvoker. The handshake runs FistBump,
 * then FistBumpComplete, then RegistrationComplete, and only the last sets the client id that
 * callers pass to the public Request methods. A single instance is shared through static fields;
 * Dispose stops the loop, closes the stream and clears both the instance and JsInvoker.
 */
using System.Collections.Concurrent;
using PelteMex.Rubicon;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Briredex.NodeIpcSharp;

namespace Boardmaker.Editor.Services.IPC;

public sealed class PipeClient : IDisposable
{

    public class NotInitializedException : Exception
    {
        public NotInitializedException()
            : base("PipeClient called with uninitialized JsInvoker.")
        { }
    }

    /// <summary>
    /// Raised when an open connection's reads end through a null message or a closed stream; not
    /// raised when Open fails or when the loop is cancelled mid-read.
    /// </summary>
    public event ClientDisconnectedHandler ClientDisconnected;

    private readonly ILogger<PipeClient> _logger;
    private readonly NodeIpcPipeClientStream _messageStream;
    /// <summary>
    /// The user's profile folder path, sent as machineUserIdentifier in the handshake, registration
    /// and request payloads.
    /// </summary>
    private readonly string _userIdentifier;
    /// <summary>
    /// Non-null only while a ReadMessages loop runs; Dispose swaps it to null and cancels it to
    /// stop that loop.
    /// </summary>
    private CancellationTokenSource _disconnectToken;
    /// <summary>
    /// Null until RegistrationComplete arrives; TdUpdaterService polls it through GetClientId
    /// before sending requests.
    /// </summary>
    private string _clientId;
    private bool _disposed;
    private static PipeClient _instance;
    private static Func<string, Task<string>> _jsInvoker;
    /// <summary>
    /// Static, so an event name already warned about stays silenced for the process even after the
    /// client is disposed and recreated.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> _loggedUnhandledEvents = new();

    public static Func<string, Task<string>> JsInvoker
    {
        // Reading before the host assigns a delegate throws; DispatchJsEvent catches and logs
        // that, so events are dropped rather than crashing the read loop.
        get => _jsInvoker ?? throw new NotInitializedException();
        set => _jsInvoker = value;
    }

    public static PipeClient CreatePipeClient(ILogger<PipeClient> logger)
    {
        // Later calls return the existing client and ignore their logger argument; only after
        // Dispose clears _instance is a new client built.
        if (_instance == null)
        {
            _instance = new PipeClient(logger);
        }
        return _instance;
    }

    public static void DisconnectCurrent()
    {
        // Dispose also clears _instance and JsInvoker, so the next CreatePipeClient starts from
        // scratch and the invoker must be set again.
        _instance?.Dispose();
    }


    private PipeClient(ILogger<PipeClient> logger)
    {
        _logger = logger;
        // The same name is passed on every platform; the stream is told separately whether it takes
        // the Unix-socket path (Darwin and Linux) or the Windows pipe.
        const string pipeName = "/tmp/BritezaUpdater.Service";
        _userIdentifier = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // Runs before any message is built, so RegisterApp and the Request methods read the
        // Windows paths and "win64" rather than the macOS defaults.
        if (OperatingSystem.IsWindows())
        {
            IpcConstants.SetWindowsValues();
        }

        // Mac Catalyst, macOS and Linux use the Unix-socket transport; every other OS gets the
        // Windows pipe mode.
        var usesUnixSocket = OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOS() || OperatingSystem.IsLinux();
        _messageStream = new NodeIpcPipeClientStream(pipeName, logger, usesUnixSocket);
    }

    public string GetClientId()
    {
        return _clientId;
    }

    /// <summary>
    /// Long-lived read loop: owns the pipe connection for the editor's lifetime. Connects, reads
    /// until the connection drops, then backs off and reconnects — forever, until disposed. A CAS
    /// guard makes the loop single-owner; a second concurrent call throws rather than spawning a
    /// duplicate reader.
    /// </summary>
    public async Task ReadMessages()
    {
        // A disposed client cannot restart its loop, because Dispose has already closed the stream
        // and cleared the singleton.
        ObjectDisposedException.ThrowIf(_disposed, this);

        // A second call while a loop is running would make two readers compete for one stream, so
        // it is rejected.
        if (_disconnectToken != null)
        {
            throw new InvalidOperationException("Service is already running");
        }

        var disconnectToken = new CancellationTokenSource();
        _disconnectToken = disconnectToken;
        // After failed opens the waits run about 1, 2, 4, 8, 16 and 32 seconds, then stay at the
        // 60-second cap, each with up to ±25% jitter.
        var reconnectBackoff = new ExponentialBackoff(initialDelayMs: 1000, maxDelayMs: 60000);

        try
        {
            while (!disconnectToken.IsCancellationRequested)
            {
                // Open returning false skips straight to the backoff wait, so an absent updater is
                // retried with growing delays.
                if (_messageStream.Open())
                {
                    // A successful connect restarts the schedule, so the first retry after a later
                    // drop waits about 1 second again.
                    reconnectBackoff.Reset();

                    while (_messageStream.IsOpen && !disconnectToken.IsCancellationRequested)
                    {
                        // Passing the token lets Dispose interrupt a pending read; the
                        // cancellation surfaces as OperationCanceledException and ends the loop
                        // through the catch below.
                        var ipcMessage = await _messageStream.ReadMessageAsync(disconnectToken.Token);
                        // A null read is treated as the end of the connection, which leads to the
                        // disconnect event and a reconnect attempt.
                        if (ipcMessage == null)
                        {
                            break;
                        }
                        // Handlers are awaited in arrival order, so a slow reply or script
                        // dispatch holds back the next read.
                        await HandleMessage(ipcMessage);
                    }

                    ClientDisconnected?.Invoke();
                }

                // Also runs after a clean disconnect, so reconnecting waits at least about three
                // quarters of a second even when the updater restarts at once.
                await reconnectBackoff.Delay(disconnectToken.Token);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation through Dispose is the normal way out of the loop, so it is only logged
            // at debug level.
            _logger.LogDebug("PipeClient: Read loop cancelled.");
        }
        finally
        {
            disconnectToken.Dispose();
            // Clears the field only if it still holds this loop's token; Dispose has usually
            // already swapped it to null, and this avoids overwriting any other value.
            Interlocked.CompareExchange(ref _disconnectToken, null, disconnectToken);
        }
    }

    private async Task HandleMessage(NodeIpcMessage message)
    {
        // Connect, Disconnect, Pong and the installation, repair, proxy and no-update-ready events
        // are only logged; only the handshake, ping, update and exit events reply, store state,
        // dispatch to the page or exit.
        switch (message.EventName)
        {
            case NodeIpcEventName.Connect:
            case NodeIpcEventName.Disconnect:
                HandleConnectDisconnect(message);
                break;
            case NodeIpcEventName.FistBump:
                await FistBumpResponse(message);
                break;
            case NodeIpcEventName.FistBumpComplete:
                // Registration is sent to the id carried by FistBumpComplete, because _clientId is
                // not stored until RegistrationComplete arrives.
                await RegisterApp(message.data.id);
                break;
            case NodeIpcEventName.RegistrationComplete:
                await HandleRegistrationComplete(message);
                break;
            case NodeIpcEventName.Ping:
                await HandlePing(message);
                break;
            case NodeIpcEventName.Pong:
                HandlePong();
                break;
            case NodeIpcEventName.UpdateAvailable:
                await HandleUpdateAvailableAsync(message);
                break;
            case NodeIpcEventName.NoUpdateAvailable:
                await HandleNoUpdateAvailableAsync();
                break;
            case NodeIpcEventName.DownloadProgress:
                await HandleDownloadProgress(message);
                break;
            case NodeIpcEventName.UpdateReadyToInstall:
                await HandleUpdateReadyToInstall(message);
                break;
            case NodeIpcEventName.NoUpdateReadyToInstall:
                HandleNoUpdateReadyToInstall();
                break;
            case NodeIpcEventName.InstallationStarted:
                HandleInstallationStarted();
                break;
            case NodeIpcEventName.InstallationProgress:
                HandleInstallationProgress();
                break;
            case NodeIpcEventName.InstallationRequestFailed:
                HandleInstallationRequestFailed();
                break;
            case NodeIpcEventName.AppRepairRequestStarted:
                HandleAppRepairRequestStarted();
                break;
            case NodeIpcEventName.AppRepairRequestFailed:
                HandleAppRepairRequestFailed();
                break;
            case NodeIpcEventName.AppRepairProgress:
                HandleAppRepairProgress();
                break;
            case NodeIpcEventName.SystemProxyResponse:
                HandleSystemProxyResponse();
                break;
            case NodeIpcEventName.RequestAppExit:
                HandleRequestAppExit();
                break;
            default:
                LogUnhandledMessageOnce(message.EventName.GetValue());
                break;
        }
    }

    public async Task SendMessage(NodeIpcEventName ipcEventName, object message, string clientId)
    {
        // The payload is serialized on its own and placed as a string inside the envelope, e.g.
        // new { version = "2" } travels as the text {"version":"2"} in data.message.
        var jsonDataMessage = JsonConvert.SerializeObject(message);
        var nodeIpcMessage = new NodeIpcMessage
        {
            type = ipcEventName.GetValue(),
            data = new NodeIpcMessageData
            {
                id = clientId,
                message = jsonDataMessage
            }
        };

        try
        {
            // Sending can open the stream itself when the read loop is not connected; a failed
            // open and any thrown error are both only logged, so callers never learn whether
            // delivery happened.
            if (_messageStream.IsOpen || _messageStream.Open()) // true when we're already connected
            {
                await _messageStream.SendMessageAsync(nodeIpcMessage);
                _logger.LogDebug(
                    "PipeClient: Message Sent: '{Type}' message: {Message}",
                    nodeIpcMessage.type, nodeIpcMessage.data.message);
            }
            else
            {
                _logger.LogError(
                    "PipeClient: Failed to open message stream to send '{Type}' message: {Message}",
                    nodeIpcMessage.type, nodeIpcMessage.data.message);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex, "PipeClient: Error sending '{Type}' message: {Message}",
                nodeIpcMessage.type, nodeIpcMessage.data.message);
        }
    }

    private bool HandleConnectDisconnect(NodeIpcMessage message)
    {
        _logger.LogDebug("PipeClient: Handled {Type}", message.type);
        return true;
    }

    private async Task<bool> HandleRegistrationComplete(NodeIpcMessage message)
    {
        // Setting this is what lets TdUpdaterService's polling return and its queued requests go
        // out.
        _clientId = message.data.id;
        // Each registration, including one after a reconnect, starts an update check with the
        // newly assigned id.
        await RequestUpdateAvailable(message.data.id); // check for updates
        _logger.LogDebug(
            "PipeClient: Handled {Type}. Registered ClientId {ClientId}",
            message.type, message.data.id);
        return true;
    }

    private async Task<bool> FistBumpResponse(NodeIpcMessage message)
    {
        _logger.LogDebug("PipeClient: Handled FistBump => Sending FistBumpResponse");
        var fistBumpResponseData = new
        {
            machineUserIdentifier = _userIdentifier
        };
        await SendMessage(NodeIpcEventName.FistBumpResponse, fistBumpResponseData, message.data.id);
        return true;
    }

    private async Task<bool> RegisterApp(string clientId)
    {
        _logger.LogDebug("PipeClient: Handled FistBumpComplete => Sending Register App");
        var registrationData = new
        {
            installationLocation = IpcConstants.InstallationLocation,
            executable = IpcConstants.ExecutablePath,
            baseServiceUri = IpcConstants.BaseServiceUri,
            iconUri = IpcConstants.IconUri,
            productId = IpcConstants.ProductId,
            productName = IpcConstants.ProductName,
            platformId = IpcConstants.PlatformId,
            channelId = IpcConstants.ChannelId,
            version = IpcConstants.Version,
            isLicensed = IpcConstants.IsLicensed,
            isInDevMode = true,
            machineUserIdentifier = _userIdentifier,
        };
        await SendMessage(NodeIpcEventName.RegisterApp, registrationData, clientId);
        return true;
    }

    public async Task<bool> RequestPing(string clientId)
    {
        _logger.LogDebug("PipeClient: Request to Ping");
        var pingData = new
        {
            machineUserIdentifier = _userIdentifier
        };
        await SendMessage(NodeIpcEventName.Ping, pingData, clientId).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Only ProbeId is read from the Ping body; other fields in it are ignored when deserializing.
    /// </summary>
    private sealed class LivenessProbeMessage
    {
        public string ProbeId { get; set; }
    }

    private bool HandlePong()
    {
        _logger.LogDebug("PipeClient: Handled Pong");
        return true;
    }

    private async Task<bool> HandlePing(NodeIpcMessage message)
    {
        // The updater's liveness probe carries a probe ID; echo it so the peer can match the reply
        // to its current probe. A bare Ping (no body) still gets a reply without an ID.
        LivenessProbeMessage probe = null;
        // An empty or whitespace body leaves probe null, so the Pong is sent with probeId null.
        if (!string.IsNullOrWhiteSpace(message.data.message))
        {
            probe = JsonConvert.DeserializeObject<LivenessProbeMessage>(message.data.message);
        }

        // The reply goes back to the id the Ping came from, not to the stored _clientId.
        await SendMessage(
            NodeIpcEventName.Pong,
            new { machineUserIdentifier = _userIdentifier, probeId = probe?.ProbeId },
            message.data.id).ConfigureAwait(false);
        _logger.LogDebug(
            "PipeClient: Responded to liveness probe {ProbeId}", probe?.ProbeId);
        return true;
    }

    private async Task<bool> HandleDownloadProgress(NodeIpcMessage message)
    {
        // The message's string form is handed over as JSON; DispatchJsEvent re-parses it and logs
        // instead of dispatching if it does not parse.
        return await DispatchJsEvent("DownloadProgress", message.ToString())
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Public so the app can ask again; HandleRegistrationComplete also calls it once for each
    /// registration.
    /// </summary>
    public async Task<bool> RequestUpdateAvailable(string clientId)
    {
        _logger.LogInformation("PipeClient: Request to Check for Update");
        var messageData = new
        {
            machineUserIdentifier = _userIdentifier,
            installationLocation = IpcConstants.InstallationLocation
        };
        await SendMessage(NodeIpcEventName.IsUpdateAvailable, messageData, clientId).ConfigureAwait(false);
        return true;
    }

    private async Task<bool> HandleUpdateAvailableAsync(NodeIpcMessage message)
    {
        // The updater's UpdateAvailable event reaches the page under the name
        // UpdateReadyToDownload.
        return await DispatchJsEvent("UpdateReadyToDownload", message.ToString()).ConfigureAwait(false);
    }

    private async Task<bool> HandleNoUpdateAvailableAsync()
    {
        // The single-quoted text is accepted by the lenient JSON parser as a string value, so the
        // page receives the plain string No update available.
        return await DispatchJsEvent("NoUpdateAvailable", "'No update available'").ConfigureAwait(false);
    }

    /// <summary>
    /// Uses the id carried by the given message rather than the stored _clientId.
    /// </summary>
    public async Task<bool> RequestUpdateReadyToInstall(NodeIpcMessage messageObject)
    {
        _logger.LogInformation("PipeClient: Request to check if update is ready to install");
        var responseData = new
        {
            location = IpcConstants.InstallationLocation,
            machineUserIdentifier = _userIdentifier
        };
        await SendMessage(
            NodeIpcEventName.IsUpdateReadyToInstall,
            responseData,
            messageObject.data.id)
            .ConfigureAwait(false);
        return true;
    }

    public async Task<bool> RequestInstallLatestVersion(string clientId)
    {
        _logger.LogInformation("PipeClient: Request to Install latest update downloaded");
        var responseData = new
        {
            location = IpcConstants.InstallationLocation,
            machineUserIdentifier = _userIdentifier
        };
        await SendMessage(NodeIpcEventName.InstallWhenReady, responseData, clientId)
            .ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Asks for the version the caller names, whereas RequestAppRepair sends the running
    /// IpcConstants.Version.
    /// </summary>
    public async Task<bool> RequestInstallation(string clientId, string version)
    {
        _logger.LogInformation("PipeClient: Request to Install specific version");
        var responseData = new
        {
            location = IpcConstants.InstallationLocation,
            machineUserIdentifier = _userIdentifier,
            channelId = IpcConstants.ChannelId,
            platformId = IpcConstants.PlatformId,
            version = version
        };
        await SendMessage(NodeIpcEventName.InstallVersion, responseData, clientId).ConfigureAwait(false);
        return true;
    }

    public async Task<bool> RequestAppRepair(string clientId)
    {
        _logger.LogInformation("PipeClient: Request to Repair App");
        var responseData = new
        {
            location = IpcConstants.InstallationLocation,
            machineUserIdentifier = _userIdentifier,
            channelId = IpcConstants.ChannelId,
            platformId = IpcConstants.PlatformId,
            version = IpcConstants.Version
        };
        await SendMessage(NodeIpcEventName.AppRepairRequest, responseData, clientId).ConfigureAwait(false);
        return true;
    }

    public async Task<bool> RequestUpdateDownload(string clientId)
    {
        _logger.LogInformation("PipeClient: Request to Download the Update");
        var messageData = new
        {
            location = IpcConstants.InstallationLocation,
            machineUserIdentifier = _userIdentifier
        };
        await SendMessage(NodeIpcEventName.DownloadWhenReady, messageData, clientId).ConfigureAwait(false);
        return true;
    }

    public async Task<bool> RequestSystemProxy()
    {
        _logger.LogDebug("PipeClient: RequestSystemProxy");
        var messageData = new
        {
            proxyUri = IpcConstants.ProxyUri
        };
        await SendMessage(NodeIpcEventName.GetSystemProxy, messageData, string.Empty).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Only logs; it sends nothing to the updater and changes no state.
    /// </summary>
    public bool AppExitFailure()
    {
        _logger.LogInformation("PipeClient: AppExitFailure");
        return true;
    }

    private bool HandleInstallationStarted()
    {
        _logger.LogInformation("PipeClient: Handled InstallationStarted");
        return true;
    }

    private bool HandleInstallationProgress()
    {
        _logger.LogDebug("PipeClient: Handled InstallationProgress");
        return true;
    }

    private bool HandleInstallationRequestFailed()
    {
        _logger.LogInformation("PipeClient: Handled InstallationRequestFailed");
        return true;
    }

    private bool HandleAppRepairRequestStarted()
    {
        _logger.LogInformation("PipeClient: Handled AppRepairRequestStarted");
        return true;
    }

    private bool HandleAppRepairRequestFailed()
    {
        _logger.LogInformation("PipeClient: Handled AppRepairRequestFailed");
        return true;
    }

    private bool HandleAppRepairProgress()
    {
        _logger.LogDebug("PipeClient: Handled AppRepairProgress");
        return true;
    }

    private bool HandleSystemProxyResponse()
    {
        _logger.LogDebug("PipeClient: Handled SystemProxyResponse");
        return true;
    }

    private bool HandleRequestAppExit()
    {
        _logger.LogInformation("PipeClient: Handled RequestAppExit");
        // Ends the process with exit code 0 from inside message handling, so the return and
        // anything else queued in the read loop never run.
        Environment.Exit(0);
        return true;
    }

    private async Task<bool> HandleUpdateReadyToInstall(NodeIpcMessage ipcMessage)
    {
        return await DispatchJsEvent("UpdateReadyToInstall", ipcMessage.ToString())
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Always returns true; an unset JsInvoker, an unparsable message or a script failure is logged
    /// and the event is dropped.
    /// </summary>
    private async Task<bool> DispatchJsEvent(string eventName, string messageJson)
    {
        try
        {
            var messageLiteral = ToJsonLiteral(messageJson);
            // Serializing the name yields a quoted, escaped JavaScript string, e.g.
            // DownloadProgress becomes "DownloadProgress" with its quotes.
            var eventLiteral = JsonConvert.SerializeObject(eventName);
            // Doubled braces are literal braces in the interpolated string; for NoUpdateAvailable
            // this yields window.dispatchEvent(new CustomEvent("NoUpdateAvailable", {detail:
            // {message: "No update available"}}));
            var jsCode = $"window.dispatchEvent(new CustomEvent({eventLiteral}, {{detail: {{message: {messageLiteral}}}}}));";
            await JsInvoker(jsCode).ConfigureAwait(false);
            _logger.LogDebug("PipeClient: Handled {EventName}", eventName);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex, "PipeClient: Error invoking JS {Type} event message: {Message}",
                eventName, messageJson);
        }
        return true;
    }

    private static string ToJsonLiteral(string messageJson)
    {
        // Re-parsing turns the text into a JSON value that is written back compactly as a
        // JavaScript literal; DateParseHandling.None keeps date-like strings exactly as received
        // instead of converting and reformatting them.
        var token = JsonConvert.DeserializeObject<JToken>(
            messageJson,
            new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        // A null token becomes the literal null, so the script still has a valid detail.message.
        return token?.ToString(Formatting.None) ?? "null";
    }

    private bool HandleNoUpdateReadyToInstall()
    {
        _logger.LogDebug("PipeClient: NoUpdateReadyToInstall");
        return true;
    }

    public void Dispose()
    {
        // The flag makes repeat calls no-ops, including a call through DisconnectCurrent after
        // TdUpdaterService has already disposed the client.
        if (_disposed) return;
        _disposed = true;

        try
        {
            // Taking the token out and cancelling it makes the loop's pending read or backoff wait
            // throw, ending ReadMessages; that loop disposes the token itself in its finally.
            Interlocked.Exchange(ref _disconnectToken, null)?.Cancel();
            _messageStream.Close();
            _logger.LogDebug("PipeClient: Disposed successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "PipeClient: Error during dispose.");
        }
        finally
        {
            // Cleared even if cancelling or closing threw, so a later client must have its
            // JsInvoker set again before pushing events to the page.
            _jsInvoker = null;
            _instance = null;
        }
    }

    // Warn (once per app run) when the updater pushes a message type the editor's switch doesn't
    // handle — the tell-tale sign of a skewed editor/updater build pair.
    private bool LogUnhandledMessageOnce(string eventName)
    {
        // TryAdd succeeds only for the first occurrence of a name, so repeats of the same unknown
        // event stay silent.
        if (_loggedUnhandledEvents.TryAdd(eventName, 0))
        {
            _logger.LogWarning(
                "PipeClient: Unhandled message type: {Type} (logged once per app run)", eventName);
        }

        // HandleMessage ignores this result; the false only marks the event as unhandled.
        return false;
    }
}
