/*
 * Reads JSON messages, each ended by a one-byte delimiter, from a stream through a buffer kept
 * between calls, so bytes after one delimiter wait for the next read. ReadMessageAsync gathers
 * bytes up to the delimiter, decodes them and deserializes a NodeIpcMessage, logging and returning
 * null on invalid JSON. A zero-byte read throws IOException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Briredex.NodeIpcSharp
{
    class NodeIpcMessageStreamReader
    {
        /// <summary>
        /// Default only; the constructor always overwrites it.
        /// </summary>
        private int _bufferLength = 1024;
        private ILogger? _logger;
        private Stream _ioStream;
        private Encoding _streamEncoding;
        private byte _delimiter;
        private byte[] _buffer;

        /// <summary>
        /// Count of valid bytes from the last read; _bytePos is the next unread index, and equal
        /// values mean the buffer is spent.
        /// </summary>
        private int _byteCount;
        private int _bytePos;

        public NodeIpcMessageStreamReader(Stream ioStream, int bufferLength = 1024,
            Encoding streamEncoding = null, string delimiter = "\f",
            ILogger logger = null)
        {
            if (ioStream == null)
                throw new ArgumentNullException("ioStream cannot be null");
            if (bufferLength < 1)
                throw new ArgumentOutOfRangeException(
                    "buffer length cannot be less than 1");
            if (string.IsNullOrEmpty(delimiter) || delimiter.Length > 1)
                throw new ArgumentException(
                    "delimiter must be a single character string");

            _ioStream = ioStream;
            _bufferLength = bufferLength;
            _streamEncoding = streamEncoding != null ? streamEncoding : new UTF8Encoding();
            // Only the first encoded byte is matched; "\f" is one byte in UTF-8.
            _delimiter = _streamEncoding.GetBytes(delimiter)[0];
            _buffer = new byte[_bufferLength];
            _logger = logger;
        }

        public async Task<NodeIpcMessage?> ReadMessageAsync(
            CancellationToken cancellationToken = default)
        {
            string m = await ReadToDelimiterAsync(cancellationToken);
            return ParseMessage(m);
        }

        private NodeIpcMessage? ParseMessage(string message)
        {
            try
            {
                return JsonConvert.DeserializeObject<NodeIpcMessage>(message);
            }
            catch (Exception e)
            {
                _logger?.LogError($"NodeIPCSharp: Error parsing JSON Message\r\n\r\n{message}\r\n\r\n{e}");
            }

            return null;
        }

        private async Task<string> ReadToDelimiterAsync(
            CancellationToken cancellationToken)
        {
            // Refill only once every buffered byte is used; leftovers from an earlier read are
            // parsed first.
            if (_bytePos == _byteCount)
            {
                // _byteCount is updated with number of bytes returned from ReadFile in 
                // ReadBufferAsync. If no data is returned, the client has disconnected.
                // https://msdn.microsoft.com/en-us/library/windows/desktop/aa365467(v=vs.85).aspx
                if (await ReadBufferAsync(cancellationToken) == 0)
                    return null;
            }

            List<byte> bytes = new List<byte>();
            for (; ; )
            {
                byte b = _buffer[_bytePos];
                bytes.Add(b);
                _bytePos++;
                // Caps a message at 65535 bytes including the delimiter, the same limit the
                // senders check; byte 65536 throws.
                if (bytes.Count > UInt16.MaxValue)
                {
                    throw new IOException("Message Too Large!");
                }
                if (b == _delimiter)
                {
                    // Drops the trailing delimiter: bytes '{', '}', delimiter decode to "{}".
                    return _streamEncoding.GetString(bytes.ToArray(), 0, bytes.Count - 1);
                }
                // Buffer spent mid-message: refill and keep appending, so one message can span
                // many reads.
                if (_bytePos >= _byteCount)
                {
                    if (await ReadBufferAsync(cancellationToken) <= 0)
                    {
                        break;
                    }
                }
            }

            return _streamEncoding.GetString(bytes.ToArray());
        }

        /// <summary>
        /// Overwrites the whole buffer; only called once it is fully consumed, so no unread byte is
        /// lost.
        /// </summary>
        private async Task<int> ReadBufferAsync(CancellationToken cancellationToken)
        {
            _byteCount = await _ioStream.ReadAsync(_buffer, 0,
                _bufferLength,
                cancellationToken);
            _bytePos = 0;
            // Zero bytes means the peer closed the stream.
            if (_byteCount == 0)
                throw new IOException("Read should block, client has disconnected.");
            return _byteCount;
        }
    }
}
