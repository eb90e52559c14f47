/*
 * Server end of the same "\f"-delimited UTF-8 JSON channel. Open only creates the listening pipe
 * and its reader; WaitForConnectionAsync then waits for a client, so the order is Open,
 * WaitForConnectionAsync, then reads and sends. Read failures close and return null; cancelled
 * waits and sends close without throwing; other wait failures close and rethrow, while other send
 * failures rethrow with the pipe left open.
 */
using System;
using System.IO.Pipes;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Briredex.NodeIpcSharp
{
    public class NodeIpcPipeServerStream : IDisposable
    {
        /// <summary>
        /// Built once in the constructor and reused by every Open.
        /// </summary>
        private NamedPipeServerStreamConfig _namedPipeStreamConfig;
        private NamedPipeServerStream? _namedPipeServerStream;
        private NodeIpcMessageStreamReader _messageStreamReader;
        private ILogger? _logger;
        public bool IsOpen { get; private set; } = false;
        private Encoding _streamEncoding = new UTF8Encoding();
        private string _delimiter = "\f";
        private int _bufferLength = 1024;

        /// <summary>
        /// numberOfServerInstances caps how many server pipes with this name may exist at once;
        /// this object holds one.
        /// </summary>
        public NodeIpcPipeServerStream(string pipeName, int numberOfServerInstances = 1, ILogger? logger = null)
        {
            if (string.IsNullOrEmpty(pipeName))
            {
                throw new ArgumentNullException();
            }

            // Transmission mode and buffer sizes keep their defaults, Byte and 0, and
            // AllowMultipleUsers stays true.
            this._namedPipeStreamConfig = new NamedPipeServerStreamConfig
            {
                PipeName = pipeName,
                NumberOfServerInstances = numberOfServerInstances,
                PipeOptions = PipeOptions.Asynchronous
            };
            this._logger = logger;
        }

        public async Task WaitForConnectionAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Skips waiting when a client is already connected. Without Open the stream is
                // null, and the failure goes to the last catch.
                if (_namedPipeServerStream?.IsConnected != true)
                {
                    _logger?.LogInformation($"NodeIPCSharp: Waiting For Client Connection");
                    await _namedPipeServerStream.WaitForConnectionAsync(cancellationToken);
                    _logger?.LogInformation($"NodeIPCSharp: Client Connected");
                }
            }
            catch (TaskCanceledException e)
            {
                // Cancellation closes the listening pipe, so Open must run before waiting again.
                _logger?.LogError($"NodeIPCSharp: Exception\r\n\r\n{e}");
                Close();
            }
            catch (Exception e)
            {
                _logger?.LogError($"NodeIPCSharp: Unable to Wait For A Connection\r\n\r\n{e}");
                // Closed before rethrowing, so the caller sees the failure with the pipe already
                // released.
                Close();
                throw;
            }
        }

        public async Task<NodeIpcMessage?> ReadMessageAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Null before Open or after Close; the exception lands in the last catch, which
                // closes and returns null.
                if (_namedPipeServerStream?.CanRead != true)
                {
                    throw new NotSupportedException("Operation not supported by the base stream");
                }

                // Reading before a client connects fails and also ends in the closing catches.
                NodeIpcMessage? m = await _messageStreamReader.ReadMessageAsync(cancellationToken);
                _logger?.LogInformation($"NodeIPCSharp: Received Message:\r\n\t${m}");
                return m;
            }
            catch (TaskCanceledException e)
            {
                _logger?.LogError($"NodeIPCSharp: Exception:\r\n\r\n{e}");
                Close();
            }
            catch (System.IO.IOException e)
            {
                _logger?.LogError($"NodeIPCSharp: Stream Closed, remove client closed the connection:\r\n\r\n{e}");
                Close();
            }
            catch (Exception e)
            {
                _logger?.LogError(
                    $"NodeIPCSharp: Stream Closed due to exception, did the remote client hang up?\r\n\r\n{e}");
                Close();
            }

            // Reached only after Close, so IsOpen is false, unlike the null for an unparsable
            // message.
            return null;
        }

        public async Task SendMessageAsync(NodeIpcMessage message, CancellationToken cancellationToken = default)
        {
            try
            {
                if (_namedPipeServerStream?.CanWrite != true)
                {
                    throw new NotSupportedException("Operation not supported by the base stream.");
                }
                else if (_namedPipeServerStream?.IsConnected != true)
                {
                    throw new System.IO.IOException($"Client Not Connected.");
                }

                // Framing matches the client: JSON, then the delimiter, checked against the
                // 65535-byte limit after UTF-8 encoding.
                string messageString = JsonConvert.SerializeObject(message) + _delimiter;
                _logger?.LogInformation($"NodeIPCSharp: Sending Message:\r\n\t${messageString}");
                byte[] buffer = _streamEncoding.GetBytes(messageString);

                // Exactly 65535 bytes passes; 65536 throws into the last catch, which rethrows.
                if (buffer.Length > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("Message Too Large!");
                }

                await _namedPipeServerStream.WriteAsync(buffer, 0, buffer.Length, cancellationToken);
            }
            catch (TaskCanceledException e)
            {
                // A cancelled send closes the pipe, which drops the connected client.
                _logger?.LogError($"NodeIPCSharp: Exception\r\n\r\n{e}");
                Close();
            }
            catch (Exception e)
            {
                _logger?.LogError(
                    $"NodeIPCSharp: Stream Closed due to exception, did the remote client hang up?\r\n\r\n{e}");
                throw;
            }
        }

        /// <summary>
        /// Does not wait for a client and has no timeout path, so every failure, including
        /// PlatformNotSupportedException, is rethrown.
        /// </summary>
        public bool Open()
        {
            if (this.IsOpen)
            {
                return true;
            }

            try
            {
                _namedPipeServerStream = NamedPipeStreamFactory.FactoryNamedPipeServerStream(_namedPipeStreamConfig);

                _messageStreamReader = new NodeIpcMessageStreamReader(_namedPipeServerStream, this._bufferLength,
                    this._streamEncoding, this._delimiter,
                    this._logger);

                // True once the pipe exists, even with no client connected.
                IsOpen = true;

                _logger?.LogInformation($"NodeIPCSharp: Stream Opened");

                return true;
            }
            catch (Exception e)
            {
                _logger?.LogError($"NodeIPCSharp: Unable To Open Stream:\r\n\r\n{e}");
                throw;
            }
        }

        public void Close()
        {
            try
            {
                // A second call does nothing because the stream is already null.
                if (_namedPipeServerStream != null)
                {
                    IsOpen = false;
                    _namedPipeServerStream.Close();
                    // Serving another client after Close takes a new Open and
                    // WaitForConnectionAsync.
                    _namedPipeServerStream = null;
                    _messageStreamReader = null;
                    _logger?.LogInformation($"NodeIPCSharp: Stream Closed");
                }
            }
            catch (Exception e)
            {
                _logger?.LogError($"NodeIPCSharp: Unable To Close Stream:\r\n\r\n{e}");
                throw;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
