using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.LWData;
using Microsoft.Extensions.Logging;
using ProjectSys;
using RubiconInterface.Http;
using SkiaSharp;

namespace PelteMex.Rubicon.Infrastructure
{
    /// <summary>
    /// Turns the symbol references the page sends (a library or media identifier, or the web
    /// address of an image) into symbol references of the activity, embedding downloaded images.
    /// A reference that gives no image is replaced by the image-unavailable placeholder.
    /// </summary>
    public class SymbolDownloadService
    {
        private static readonly Lazy<byte[]> PlaceholderBytes = new(DrawPlaceholder);

        private readonly HttpService _httpService;
        private readonly ILogger<SymbolDownloadService> _logger;

        public SymbolDownloadService(HttpService httpService, ILogger<SymbolDownloadService> logger)
        {
            _httpService = httpService;
            _logger = logger;
        }

        /// <summary>
        /// PNG image shown for a symbol whose image cannot be had: a grey tile with a cross.
        /// </summary>
        public static byte[] GetImageUnavailablePlaceholderBytes() => PlaceholderBytes.Value;

        /// <summary>
        /// Embeds the placeholder image in the activity's media and refers to it; null without a
        /// media cache.
        /// </summary>
        public static SymbolReference CreateImageUnavailablePlaceholder(MpsMediaCacheManager cacheManager)
        {
            using var link = CreatePlaceholderLink(cacheManager);
            return link == null ? null : new SymbolReference(link.Commit(), 0, cacheManager);
        }

        /// <summary>
        /// A temporary embed of the placeholder image, to be handed to ResolveReference, which
        /// commits it when the reference gives no image and disposes it in any case.
        /// </summary>
        public ITempEmbeddingLink CreatePlaceholderEmbed(MpsMediaCacheManager cacheManager) => CreatePlaceholderLink(cacheManager);

        /// <summary>
        /// Null for no reference. A web address is downloaded and embedded; any other text is taken
        /// as an identifier. The result must pass isResolved and have an image, or the placeholder
        /// stands in for it.
        /// </summary>
        public async Task<SymbolReference> ResolveReference(Func<SymbolReference, bool> isResolved, string reference, ITempEmbeddingLink placeholderLink)
        {
            using (placeholderLink)
            {
                if (string.IsNullOrEmpty(reference))
                    return null;

                var cacheManager = placeholderLink.MediaCacheManager;
                var candidate = IsWebAddress(reference)
                    ? new SymbolReference(placeholderLink.Commit(await DownloadBytes(reference, null, CancellationToken.None).ConfigureAwait(false)), 0, cacheManager)
                    : new SymbolReference(reference, 0, cacheManager);
                if (isResolved(candidate) && candidate.HasValidSymbol)
                    return candidate;

                _logger.LogWarning("Symbol reference {Reference} gives no image; the placeholder stands in.", reference);
                candidate.Dispose();
                return placeholderLink.DidCommit ? CreateImageUnavailablePlaceholder(cacheManager) : new SymbolReference(placeholderLink.Commit(), 0, cacheManager);
            }
        }

        /// <summary>
        /// Downloads the image, embeds it through the symbol's temporary link and shows it in the
        /// symbol, unless the symbol has been disposed or given another image meanwhile.
        /// </summary>
        public async Task DownloadImage(string imageUrl, SmartSym smartSym, ITempEmbeddingLink embeddingLink, CancellationToken ct, IProgress<FileDownloaderProgress> progress = null)
        {
            var data = await DownloadBytes(imageUrl, progress, ct).ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();

            string id = embeddingLink.Commit(data);
            if (id == null)
                throw new InvalidDataException($"The image downloaded from {imageUrl} could not be embedded.");
            if (smartSym.IsDisposed || smartSym.SymbolId != embeddingLink.TempIdentifier)
                return;

            var oldRef = smartSym.SymbolRef;
            smartSym.SymbolRef = null!;
            oldRef?.Dispose();
            using var downloaded = new SymbolReference(id, 0, embeddingLink.MediaCacheManager);
            smartSym.SymbolRef = downloaded;
        }

        private async Task<byte[]> DownloadBytes(string url, IProgress<FileDownloaderProgress> progress, CancellationToken ct)
        {
            using var stream = new MemoryStream();
            await _httpService.DownloadAndReportProgress(url, stream, url, progress, ct).ConfigureAwait(false);
            return stream.ToArray();
        }

        private static bool IsWebAddress(string reference) =>
            Uri.TryCreate(reference, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        private static ITempEmbeddingLink CreatePlaceholderLink(MpsMediaCacheManager cacheManager) =>
            cacheManager?.CreateTempEmbeddedDataLink(GetImageUnavailablePlaceholderBytes(), FileType.Image);

        private static byte[] DrawPlaceholder()
        {
            const int size = 100;
            using var bitmap = new SKBitmap(size, size);
            using var canvas = new SKCanvas(bitmap);
            canvas.Clear(new SKColor(0xE0, 0xE0, 0xE0));
            using var pen = new SKPaint { Color = new SKColor(0x9E, 0x9E, 0x9E), StrokeWidth = 4, Style = SKPaintStyle.Stroke, IsAntialias = true };
            canvas.DrawRect(2, 2, size - 4, size - 4, pen);
            canvas.DrawLine(25, 25, size - 25, size - 25, pen);
            canvas.DrawLine(size - 25, 25, 25, size - 25, pen);
            using var image = SKImage.FromBitmap(bitmap);
            using var png = image.Encode(SKEncodedImageFormat.Png, 100);
            return png.ToArray();
        }
    }
}
