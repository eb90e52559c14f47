/*
 * Client end of a named-pipe message channel. Open creates the pipe through
 * NamedPipeStreamFactory, tries a single immediate connect, then attaches a
 * NodeIpcMessageStreamReader, so reads and sends need a successful Open first. Each send writes a
 * NodeIpcMessage as JSON plus "\f" in UTF-8; reads use the same delimiter and encoding. Read
 * failures close the stream and return null; send failures other than cancellation are logged and
 * rethrown.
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
    public class NodeIpcPipeClientStream : IDisposable
    {
        private NamedPipeClientStream? _namedPipeClientStream;
        private readonly NamedPipeClientStreamConfig _namedPipeClientStreamConfig;
        private NodeIpcMessageStreamReader? _messageStreamReader;
        private readonly ILogger? _logger;
        public bool IsOpen { get; private set; } = false;
        /// <summary>
        /// Encoding, delimiter and buffer size match the server's, which both ends need to frame
        /// messages alike.
        /// </summary>
        private readonly Encoding _streamEncoding = new UTF8Encoding();
        private readonly string _delimiter = "\f";
        private readonly int _bufferLength = 1024;

        /// <summary>
        /// IsMacOS stays false here, so the factory only succeeds on Windows.
        /// </summary>
        public NodeIpcPipeClientStream(string pipeName, ILogger? logger = null)
        {
            // Empty names are rejected too, with the same ArgumentNullException.
            if (string.IsNullOrEmpty(pipeName))
            {
                throw new ArgumentNullException();
            }

            this._namedPipeClientStreamConfig = new NamedPipeClientStreamConfig
            {
                PipeName = pipeName,
                PipeDirection = PipeDirection.InOut,
                PipeOptions = PipeOptions.Asynchronous
            };

            this._logger = logger;
        }

        public NodeIpcPipeClientStream(string pipeName, ILogger? logger = null, bool IsMacOS = false)
        {
            if (string.IsNullOrEmpty(pipeName))
            {
                throw new ArgumentNullException();
            }

            this._namedPipeClientStreamConfig = new NamedPipeClientStreamConfig
            {
                PipeName = pipeName,
                PipeDirection = PipeDirection.InOut,
                PipeOptions = PipeOptions.Asynchronous,
                IsMacOS = IsMacOS,
            };

            this._logger = logger;
        }

        public async Task<NodeIpcMessage?> ReadMessageAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Null before Open or after Close; the NotSupportedException then lands in the
                // last catch, which closes and returns null.
                if (_namedPipeClientStream?.CanRead != true)
                {
                    throw new NotSupportedException("Operation not supported by the base stream");
                }

                // Invalid JSON comes back as null with the stream still open.
                NodeIpcMessage? m = await _messageStreamReader.ReadMessageAsync(cancellationToken);
                _logger?.LogInformation($"NodeIPCSharp: Received Message:\r\n\t${m}");
                return m;
            }
            catch (TaskCanceledException e)
            {
                // A cancelled read closes the pipe, so Open must run again.
                _logger?.LogError($"NodeIPCSharp: Exception: \r\n\t${e}");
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

            // Reached only after Close, so IsOpen is false, which tells this null apart from an
            // unparsable message.
            return null;
        }

        public async Task SendMessageAsync(NodeIpcMessage message, CancellationToken cancellationToken = default)
        {
            try
            {
                // These checks throw into the last catch, which rethrows them.
                if (_namedPipeClientStream?.CanWrite != true)
                {
                    throw new NotSupportedException("Operation not supported by the base stream.");
                }
                else if (_namedPipeClientStream?.IsConnected != true)
                {
                    throw new System.IO.IOException($"Client Not Connected.");
                }

                // Delimiter appended before encoding, so its byte counts toward the size check.
                string messageString = JsonConvert.SerializeObject(message) + _delimiter;
                _logger?.LogInformation($"NodeIPCSharp: Sending Message:\r\n\t${messageString}");
                byte[] buffer = _streamEncoding.GetBytes(messageString);

                // Limit matches the reader's cap: 65534 JSON bytes plus the delimiter fit, 65535
                // plus the delimiter do not.
                if (buffer.Length > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("Message Too Large!");
                }

                await _namedPipeClientStream.WriteAsync(buffer, 0, buffer.Length, cancellationToken);
            }
            catch (TaskCanceledException e)
            {
                // Cancelled sends close the pipe and return normally, unlike other failures.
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

        /// <summary> Opens the client stream if a server is ready to accept a connection </summary>
        public bool Open()
        {
            if (this.IsOpen)
            {
                return true;
            }

            try
            {
                _namedPipeClientStream = NamedPipeStreamFactory.FactoryNamedPipeClientStream(_namedPipeClientStreamConfig);

                // Timeout 0 makes a single attempt, throwing TimeoutException rather than waiting
                // for a server.
                _namedPipeClientStream.Connect(timeout: 0);

                // A new reader per connection starts with an empty buffer.
                _messageStreamReader = new NodeIpcMessageStreamReader(_namedPipeClientStream, this._bufferLength,
                    this._streamEncoding, this._delimiter,
                    this._logger);

                IsOpen = true;

                _logger?.LogInformation($"NodeIPCSharp: Stream Opened");

                return true;
            }
            catch (TimeoutException e)
            {
                // IsOpen stays false, so a later Open builds a fresh stream and tries again.
                _logger?.LogError($"Stream Open Timeout, no client is listening\r\n\r\n{e}");

                IsOpen = false;
                return false;
            }
            catch (Exception e)
            {
                // Other failures, such as PlatformNotSupportedException from the factory,
                // propagate.
                _logger?.LogError($"NodeIPCSharp: Unable To Open Stream:\r\n\r\n{e}");
                throw;
            }
        }

        public void Close()
        {
            try
            {
                // Without a stream, Close does nothing, so a second call is a no-op.
                if (_namedPipeClientStream != null)
                {
                    // Cleared before closing, so it reads false even if Close throws.
                    IsOpen = false;
                    _namedPipeClientStream.Close();
                    _namedPipeClientStream = null;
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
