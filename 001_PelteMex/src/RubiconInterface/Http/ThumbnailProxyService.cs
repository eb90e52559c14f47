using System.Collections.Concurrent;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using RubiconInterface.Http.BritezaHttpClient;

namespace RubiconInterface.Http;

/// <summary>
/// Service that proxies image thumbnail requests for HTTPS content (e.g., CMS image thumbnails).
/// Since AtlUI serves its content from a local host, thumbnail requests need to be proxied
/// through the authenticated HttpApiClient.
/// </summary>
[PelteMex.Rubicon.Rubicon.RubiconObjectProxyableAttribute]
public class ThumbnailProxyService
{
    private readonly BritezaHttpApiClient _httpClient;
    private readonly ILogger<ThumbnailProxyService> _logger;
    private readonly string _localThumbnailRoot;

    /// <summary>
    /// Covers the whole fetch, from sending through reading the body, not just the connection.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan NegativeCacheLifetime = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Cache size is counted in characters of the stored data url, so this caps the cache at
    /// roughly 32 million characters of base64.
    /// </summary>
    private const long MaxCacheBytes = 32L * 1024 * 1024;
    private const string LocalFileScheme = "local-file://";
    private const string FileScheme = "file://";

    /// <summary>
    /// An 8 MiB image becomes about 11.2 million base64 characters, so only a couple fit in the
    /// cache at once.
    /// </summary>
    private const long MaxInlineBytes = 8L * 1024 * 1024;

    private const int MaxLinkHops = 8;

    /// <summary>
    /// Windows paths compare case-insensitively, so the root prefix test must too or a differently
    /// cased path would be refused.
    /// </summary>
    private static readonly StringComparison PathComparison = OperatingSystem.IsWindows()
        ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

    private static readonly byte[] PngSignature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];

    // Limit concurrent requests to prevent timeouts from too many parallel proxy calls.
    private static readonly SemaphoreSlim ConcurrencyLimiter = new(10, 10);

    private static MemoryCacheEntryOptions CacheOptionsFor(string dataUrl) => new()
    {
        Size = dataUrl.Length
    };

    /// <summary>
    /// Failed urls hold one size unit for five minutes, so repeated misses skip the network until
    /// then.
    /// </summary>
    private static readonly MemoryCacheEntryOptions NegativeCacheOptions = new()
    {
        Size = 1,
        AbsoluteExpirationRelativeToNow = NegativeCacheLifetime
    };

    private readonly MemoryCache _cache = new(new MemoryCacheOptions
    {
        SizeLimit = MaxCacheBytes
    });

    public ThumbnailProxyService(BritezaHttpApiClient httpClient, IPathConfig pathConfig, ILogger<ThumbnailProxyService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
        // The root is link-resolved and ends in a separator so that a sibling like "data2" cannot
        // pass a prefix test against "data".
        _localThumbnailRoot = Path.TrimEndingDirectorySeparator(ResolveLinks(Path.GetFullPath(pathConfig.SharedDataPath))) + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Fetches a thumbnail image from a URL and returns it as a base64 data URL.
    /// This allows AtlUI (which is served from a local host) to display
    /// thumbnails from HTTPS endpoints (e.g., CMS S3 images).
    /// </summary>
    /// <param name="remoteUrl">The URL of the thumbnail image to fetch.</param>
    /// <returns>A data URL (data:image/...;base64,...) or empty string on failure.</returns>
    public async Task<string> FetchThumbnailAsDataUrl(string remoteUrl)
    {
        if (string.IsNullOrWhiteSpace(remoteUrl))
        {
            return string.Empty;
        }

        // A cached null marks a recent failure and still yields an empty string.
        if (_cache.TryGetValue(remoteUrl, out string? cached))
        {
            return cached ?? string.Empty;
        }

        // Only http and https are fetched here; local paths go through FetchLocalFileAsDataUrl.
        if (!Uri.TryCreate(remoteUrl, UriKind.Absolute, out Uri? uri) ||
            (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
        {
            _logger.LogWarning("Invalid URL: {Url}", remoteUrl);
            return string.Empty;
        }

        // Waiting happens before the try so Release in finally runs only after a successful wait.
        await ConcurrencyLimiter.WaitAsync().ConfigureAwait(false);
        try
        {
            using var cts = new CancellationTokenSource(RequestTimeout);
            using var request = new HttpRequestMessage(HttpMethod.Get, remoteUrl);
            
            // Reading headers first lets the body be streamed and cut off at the size limit rather
            // than buffered whole.
            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false);
            
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Failed to fetch thumbnail from {Url}, status code: {StatusCode}", remoteUrl, response.StatusCode);
                _cache.Set(remoteUrl, (string?)null, NegativeCacheOptions);
                return string.Empty;
            }

            var imageBytes = await ReadBoundedAsync(response.Content, cts.Token).ConfigureAwait(false);
            if (imageBytes is null)
            {
                // Oversized bodies are not cached, so each request for them is fetched again.
                _logger.LogWarning("Thumbnail exceeds the inline size limit: {Url}", remoteUrl);
                return string.Empty;
            }

            // Unlike local files, remote bytes are not sniffed; the server's media type is
            // trusted, defaulting to PNG.
            var contentType = response.Content.Headers.ContentType?.MediaType ?? "image/png";
            var base64 = Convert.ToBase64String(imageBytes);
            var dataUrl = $"data:{contentType};base64,{base64}";

            _cache.Set(remoteUrl, dataUrl, CacheOptionsFor(dataUrl));
            return dataUrl;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Exception fetching {Url}", remoteUrl);
            return string.Empty;
        }
        finally
        {
            ConcurrencyLimiter.Release();
        }
    }

    /// <summary>
    /// Fetches multiple thumbnails in a batch.
    /// </summary>
    /// <param name="jsonUrls">JSON array of URLs to fetch.</param>
    /// <returns>JSON object mapping original URLs to data URLs.</returns>
    public async Task<string> FetchThumbnailBatch(string jsonUrls)
    {
        if (string.IsNullOrWhiteSpace(jsonUrls))
        {
            return "{}";
        }

        try
        {
            var urls = System.Text.Json.JsonSerializer.Deserialize<string[]>(jsonUrls);
            if (urls is null || urls.Length == 0)
            {
                return "{}";
            }

            // Duplicates are dropped first, otherwise ToDictionary would throw on a repeated key.
            var tasks = urls.Distinct().Select(async url =>
            {
                var dataUrl = await FetchThumbnailAsDataUrl(url).ConfigureAwait(false);
                return new { Url = url, DataUrl = dataUrl };
            });

            // All fetches start together; the shared semaphore keeps at most ten in flight.
            var results = await Task.WhenAll(tasks).ConfigureAwait(false);
            var dataUrlByUrl = results.ToDictionary(r => r.Url, r => r.DataUrl);
            
            return System.Text.Json.JsonSerializer.Serialize(dataUrlByUrl);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "FetchThumbnailBatch exception");
            return "{}";
        }
    }

    /// <summary>
    /// Reads a local thumbnail file and returns it as a base64 data URL.
    /// This bypasses XmlHttpRequest's restriction on loading local-file:// URLs.
    /// </summary>
    /// <param name="localFileUrl">The local-file:// URL or file path of the thumbnail.</param>
    /// <returns>A data URL (data:image/...;base64,...) or empty string on failure.</returns>
    public async Task<string> FetchLocalFileAsDataUrl(string localFileUrl)
    {
        if (string.IsNullOrWhiteSpace(localFileUrl))
        {
            return string.Empty;
        }

        if (_cache.TryGetValue(localFileUrl, out string? cached))
        {
            return cached ?? string.Empty;
        }

        var filePath = ResolveLocalThumbnailPath(localFileUrl);
        if (filePath is null)
        {
            return string.Empty;
        }

        try
        {
            // Missing and oversized files are not cached, so they are checked again on every call.
            var info = new FileInfo(filePath);
            if (!info.Exists)
            {
                _logger.LogDebug("Local thumbnail not found: {Path}", filePath);
                return string.Empty;
            }

            if (info.Length > MaxInlineBytes)
            {
                _logger.LogWarning("Local thumbnail too large to inline: {Path} ({Length} bytes)", filePath, info.Length);
                return string.Empty;
            }

            // The length check above keeps this read bounded, apart from growth between the check
            // and the read.
            var imageBytes = await File.ReadAllBytesAsync(filePath).ConfigureAwait(false);

            var contentType = GetImageContentType(imageBytes);
            if (contentType is null)
            {
                _logger.LogWarning("Refused to inline a file that is not an image: {Path}", filePath);
                return string.Empty;
            }

            var base64 = Convert.ToBase64String(imageBytes);
            var dataUrl = $"data:{contentType};base64,{base64}";

            _cache.Set(localFileUrl, dataUrl, CacheOptionsFor(dataUrl));
            return dataUrl;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Exception reading local thumbnail {Url}", localFileUrl);
            return string.Empty;
        }
    }

    /// <summary>
    /// Maps a thumbnail url onto the path it names on disk, or null when the url is malformed
    /// or names a location outside the data root.
    /// </summary>
    /// <remarks>
    /// Links are resolved before the root check, so neither a ".." segment nor a link planted
    /// under the root can reach a location outside it.
    /// </remarks>
    private string? ResolveLocalThumbnailPath(string localFileUrl)
    {
        string raw;
        if (localFileUrl.StartsWith(FileScheme, StringComparison.OrdinalIgnoreCase))
        {
            if (!Uri.TryCreate(localFileUrl, UriKind.Absolute, out var uri) || !uri.IsFile)
            {
                _logger.LogWarning("Malformed local thumbnail URI {Url}", localFileUrl);
                return null;
            }

            raw = uri.LocalPath;
        }
        else
        {
            // Strip any query, which would otherwise be read as part of the path.
            raw = localFileUrl.StartsWith(LocalFileScheme, StringComparison.OrdinalIgnoreCase)
                ? localFileUrl[LocalFileScheme.Length..] : localFileUrl;
            // Cut before unescaping, so an encoded "%3F" survives as a literal question mark in
            // the file name.
            var query = raw.IndexOf('?');
            if (query >= 0)
            {
                raw = raw[..query];
            }

            raw = Uri.UnescapeDataString(raw);
        }

        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        string path;
        try
        {
            path = Path.GetFullPath(raw);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Malformed local thumbnail path {Url}", localFileUrl);
            return null;
        }

        // Links must be resolved before the root test, or a link inside the root could point
        // anywhere.
        path = ResolveLinks(path);
        if (ResolveDeepestLink(path) is not null || !path.StartsWith(_localThumbnailRoot, PathComparison))
        {
            _logger.LogWarning("Refused local thumbnail outside the data root: {Path}", path);
            return null;
        }

        return path;
    }

    /// <summary>
    /// Identifies the image carried by a bare file path, whatever its name claims to be.
    /// </summary>
    /// <param name="bytes">The start of the file content; only the leading bytes matter.</param>
    /// <returns>The content type to advertise, or null if the bytes are not a recognized image.</returns>
    private static string? GetImageContentType(ReadOnlySpan<byte> bytes)
    {
        // Only magic bytes decide the type, so a renamed non-image is refused whatever its
        // extension.
        if (bytes.Length >= PngSignature.Length && bytes[..PngSignature.Length].SequenceEqual(PngSignature))
        {
            return "image/png";
        }

        if (bytes.Length >= 3 && bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF)
        {
            return "image/jpeg";
        }

        if (bytes.Length >= 4 && bytes[0] == (byte)'G' && bytes[1] == (byte)'I' && bytes[2] == (byte)'F' && bytes[3] == (byte)'8')
        {
            return "image/gif";
        }

        if (bytes.Length >= 12 && bytes[..4].SequenceEqual("RIFF"u8) && bytes[8..12].SequenceEqual("WEBP"u8))
        {
            return "image/webp";
        }

        if (bytes.Length >= 2 && bytes[0] == (byte)'B' && bytes[1] == (byte)'M')
        {
            return "image/bmp";
        }

        return null;
    }

    /// <summary>
    /// Resolves symbolic links along a path to the location they actually name,
    /// following at most <see cref="MaxLinkHops"/> links.
    /// </summary>
    private static string ResolveLinks(string fullPath)
    {
        // The hop cap stops link cycles; after eight hops the path is used as it stands.
        for (var hop = 0; hop < MaxLinkHops; hop++)
        {
            var resolved = ResolveDeepestLink(fullPath);
            if (resolved is null)
            {
                break;
            }

            fullPath = resolved;
        }

        return fullPath;
    }

    /// <summary>
    /// One hop of <see cref="ResolveLinks"/>: the target of the deepest link on the path, or null
    /// when there is no link, the link is broken, or the answer cannot be normalized.
    /// </summary>
    private static string? ResolveDeepestLink(string fullPath)
    {
        try
        {
            // A link at the path itself is followed first; only otherwise are parent directories
            // searched.
            var target = File.ResolveLinkTarget(fullPath, returnFinalTarget: true)?.FullName;
            if (target is not null)
            {
                return Path.GetFullPath(target);
            }

            // Otherwise look for a linked directory above the path.
            for (var dir = Path.GetDirectoryName(fullPath); dir is not null; dir = Path.GetDirectoryName(dir))
            {
                var dirTarget = Directory.ResolveLinkTarget(dir, returnFinalTarget: true)?.FullName;
                if (dirTarget is not null)
                {
                    // The unresolved tail is appended to the directory's target, e.g. link dir /a
                    // -> /b turns /a/x/y into /b/x/y.
                    return Path.GetFullPath(dirTarget + fullPath[dir.Length..]);
                }
            }
        }
        catch (IOException)
        {
            // Left in place so the caller's open attempt discovers the damage rather than
            // this helper flagging it.
        }

        return null;
    }

    /// <summary>
    /// Reads a response body without ever buffering more than the inline limit.
    /// </summary>
    /// <param name="content">The response content; its content-length header, when present, states the size.</param>
    /// <param name="token">Cancellation for the read.</param>
    /// <returns>The full body, or null when it exceeds the limit.</returns>
    private static async Task<byte[]?> ReadBoundedAsync(HttpContent content, CancellationToken token)
    {
        // An honest length lets the body be refused before any of it is read. It is no defense
        // on its own: the header can lie or be absent, hence the same limit is enforced as the
        // bytes actually stream in.
        if (content.Headers.ContentLength > MaxInlineBytes)
        {
            return null;
        }

        using var source = await content.ReadAsStreamAsync(token).ConfigureAwait(false);
        using var buffer = new MemoryStream();
        // 81920 bytes keeps each chunk below the large object heap threshold.
        var chunk = new byte[81920];
        int read;
        while ((read = await source.ReadAsync(chunk, token).ConfigureAwait(false)) > 0)
        {
            // Checked before writing, so the buffer never holds more than the limit.
            if (buffer.Length + read > MaxInlineBytes)
            {
                return null;
            }

            buffer.Write(chunk, 0, read);
        }

        return buffer.ToArray();
    }
}
