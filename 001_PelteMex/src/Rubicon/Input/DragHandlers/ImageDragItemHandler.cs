/*
 * Handles "draggable/Image" drags in Design mode and makes sure the image provider gets the image
 * bytes. The bytes come from the item itself, from a cache keyed by item id, or from an HTTP
 * download, with placeholder bytes when the download fails, and whatever is found is cached.
 * Entries expire after one minute without use. A timer sweeps them every 30 seconds on a
 * thread-pool thread alongside drag processing, which is why the cache is a ConcurrentDictionary.
 * Dispose stops the timer and empties the cache.
 */
using PelteMex.AppManager;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Design.DesignToolProviders;
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RubiconInterface.Http.BritezaHttpClient;

namespace PelteMex.Rubicon.Input.DragHandlers;

public sealed class ImageDragItemHandler : IDragItemHandler, IDisposable
{
    private readonly ImageToolProvider _toolProvider;
    private readonly DesignMode _designMode;
    private readonly IMainWindowHost _mainWindow;
    private readonly BritezaHttpApiClient _tdHttpClient;
    /// <summary>
    /// Keyed by drag item id; Timestamp is the last store or read, so expiry is measured from last
    /// use rather than from the download.
    /// </summary>
    private readonly ConcurrentDictionary<string, (byte[] ImageData, string Url, DateTime Timestamp)> _cachedImageData;
    private readonly TimeSpan _cacheExpiration;
    private readonly Timer _cleanupTimer;
    private readonly TimeSpan _cleanupInterval;
    private readonly ILogger<ImageDragItemHandler> _logger;
    /// <summary>
    /// Read by the timer callback, so a sweep that starts after Dispose does nothing.
    /// </summary>
    private bool _disposed = false;
    private static readonly TimeSpan DownloadTimeout = TimeSpan.FromSeconds(15);
    private static readonly int MinimumImageSizeBytes = 512;

    public ImageDragItemHandler(ImageToolProvider toolProvider,
        DesignMode designMode,
        IMainWindowHost mainWindow,
        ILogger<ImageDragItemHandler> logger,
        BritezaHttpApiClient britezaHttpApiClient)
    {
        _logger = logger;
        _toolProvider = toolProvider;
        _designMode = designMode;
        _mainWindow = mainWindow;
        _tdHttpClient = britezaHttpApiClient;
        _cachedImageData = new ConcurrentDictionary<string, (byte[], string, DateTime)>();
        _cacheExpiration = TimeSpan.FromMinutes(1);
        _cleanupInterval = TimeSpan.FromSeconds(30);
        // The first sweep runs 30 seconds after construction, then one runs every 30 seconds.
        _cleanupTimer = new Timer(CleanupExpiredCache, null, _cleanupInterval, _cleanupInterval);
    }

    /// <summary>
    /// One 15-second token covers both the request and the body read, and ResponseHeadersRead lets
    /// status and content type be checked before the body is read. A non-success status throws
    /// HttpRequestException. A missing or non-image content type, or a body under 512 bytes, throws
    /// InvalidOperationException, so a 200 reply with text/html fails here.
    /// </summary>
    public async Task<byte[]> DownloadImageAsBytes(string imageUrl)
    {
        using var cts = new CancellationTokenSource(DownloadTimeout);
        using var response = await _tdHttpClient
            .GetAsync(imageUrl, HttpCompletionOption.ResponseHeadersRead, cts.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"Image host returned HTTP {(int)response.StatusCode} for {imageUrl}");
        }

        string contentType = response.Content.Headers.ContentType?.MediaType ?? string.Empty;
        if (!contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                $"Expected image content-type but received '{contentType}' from {imageUrl}. " +
                "The source site may be blocking automated downloads.");
        }

        var bytes = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);

        if (bytes.Length < MinimumImageSizeBytes)
        {
            throw new InvalidOperationException(
                $"Response too small ({bytes.Length} bytes) to be a valid image from {imageUrl}.");
        }

        return bytes;
    }

    public async Task<bool> ProcessDragItem(DragItem item, DragEventType eventType, DataObjectHelper dataObjectHelper)
    {
        if (_mainWindow.Mode == Atom.ApplicationMode.Preview ||
            _mainWindow.Mode != Atom.ApplicationMode.Design)
        {
            return await Task.FromResult(false).ConfigureAwait(false);
        }

        if (item.Type == "draggable/Image")
        {
            // Leave adds no provider and downloads nothing; it only reports whether the id is
            // still cached and refreshes that entry.
            if (eventType == DragEventType.Leave)
            {
                return TryGetCachedImage(item.Id, out var _, out var _);
            }

            dataObjectHelper.AddData<IDesignToolProvider>(_toolProvider);
            if (item.Data?.Length > 0)
            {
                // Bytes carried by the item replace any cached copy for the id; a null URL is
                // stored as empty.
                CacheImage(item.Id, item.Data, item.Url ?? string.Empty);
            }
            else
            {
                if (TryGetCachedImage(item.Id, out byte[] cachedData, out string cachedUrl))
                {
                    item.Data = cachedData;
                    // A cached URL fills the item only when the item has none.
                    if (string.IsNullOrEmpty(item.Url))
                    {
                        item.Url = cachedUrl;
                    }
                }
                else if (!string.IsNullOrEmpty(item.Url))
                {
                    try
                    {
                        byte[] imageBytes = await DownloadImageAsBytes(item.Url).ConfigureAwait(false);
                        item.Data = imageBytes;
                        CacheImage(item.Id, imageBytes, item.Url);
                    }
                    catch (Exception exception)
                    {
                        // The placeholder is cached under the item id, so later events for the
                        // same id reuse it without retrying the download until the entry expires.
                        _logger.LogWarning(exception,
                            "Image download failed for {Url}. Using placeholder.", item.Url);
                        item.Data = SymbolDownloadService.GetImageUnavailablePlaceholderBytes();
                        CacheImage(item.Id, item.Data, item.Url);
                    }
                }
                else
                {
                    return false;
                }
            }

            _toolProvider.SetCurrentImage(item.Id, item.Name, item.Data, item.Url);
            // Images use the symbol tool, and the switch happens on both Enter and Drop.
            if (eventType == DragEventType.Enter || eventType == DragEventType.Drop)
            {
                _designMode.CurrentTool = DesignToolType.SymbolTool;
            }
            return true;
        }
        return false;
    }

    private void CacheImage(string id, byte[] imageData, string url)
    {
        _cachedImageData[id] = (imageData, url, DateTime.UtcNow);
    }

    private bool TryGetCachedImage(string id, out byte[] imageData, out string url)
    {
        if (_cachedImageData.TryGetValue(id, out var cachedImage))
        {
            // The tuple is a copy, so the refreshed timestamp takes effect only once it is written
            // back to the dictionary.
            cachedImage.Timestamp = DateTime.UtcNow;
            _cachedImageData[id] = cachedImage;

            imageData = cachedImage.ImageData;
            url = cachedImage.Url;
            return true;
        }

        imageData = null;
        url = null;
        return false;
    }

    private void CleanupExpiredCache(object state)
    {
        if (_disposed || _cachedImageData.IsEmpty)
        {
            return;
        }

        try
        {
            var now = DateTime.UtcNow;
            // Keys are collected first and removed afterwards. An entry goes only when its age
            // strictly exceeds one minute, for example when it was last used 70 seconds ago.
            var keysToRemove = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(_cachedImageData, kvp => (now - kvp.Value.Timestamp) > _cacheExpiration), kvp => kvp.Key));

            foreach (var key in keysToRemove)
            {
                _cachedImageData.TryRemove(key, out _);
            }
        }
        catch (Exception exception)
        {
            // An exception escaping a timer callback would be unhandled on a thread-pool thread,
            // so it is logged instead.
            _logger.LogError(exception, "Error during cache cleanup.");
        }
    }

    public void Dispose()
    {
        // Calls after the first do nothing.
        if (!_disposed)
        {
            _cleanupTimer?.Dispose();
            _cachedImageData?.Clear();
            _disposed = true;
        }
    }
}
