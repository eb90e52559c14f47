using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace RubiconInterface.Http
{
    /// <summary>
    /// Sends another content's bytes in chunks and reports (bytes sent, total bytes) after each one;
    /// every send starts again from 0, so a retried request reports afresh.
    /// </summary>
    public class ProgressableStreamContent : HttpContent
    {
        private const int BufferSize = 81920;
        private readonly HttpContent _content;
        private readonly Action<long, long> _progress;

        public ProgressableStreamContent(HttpContent content, Action<long, long> progress)
        {
            _content = content;
            _progress = progress;
            foreach (var header in content.Headers)
                Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context)
        {
            var source = await _content.ReadAsStreamAsync().ConfigureAwait(false);
            long size = _content.Headers.ContentLength ?? 0;
            long uploaded = 0;
            var buffer = new byte[BufferSize];
            _progress(uploaded, size);
            int read;
            while ((read = await source.ReadAsync(buffer.AsMemory(0, buffer.Length)).ConfigureAwait(false)) > 0)
            {
                await stream.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
                uploaded += read;
                _progress(uploaded, size);
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            var contentLength = _content.Headers.ContentLength;
            length = contentLength ?? -1;
            return contentLength.HasValue;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _content.Dispose();
            base.Dispose(disposing);
        }
    }
}
