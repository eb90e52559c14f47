/*
 * Sends HTTP requests and returns their status, response headers and decoded body, plus upload and
 * download helpers that report progress. The verb methods fill an HttpRequestConfig with
 * SetConfig, then go through Request and ExecuteRequest, which build a fresh HttpRequestMessage
 * for each attempt via CreateRequestBuilder and hand it to SendWithRetry. SendWithRetry adds a
 * bearer token for API hosts and holds one of eight slots shared by all instances while the
 * request is on the wire. It retries network errors, 401s after a token refresh, and throttling or
 * 5xx statuses, all from one retry budget. ExecuteRequest turns non-success results into
 * HttpResponseException, while the download path streams the body itself under an idle timeout.
 */
using PelteMex.Rubicon.Http;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Utils;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using RubiconInterface.Http.BritezaHttpClient;
using System.Threading;
using PelteMex.Rubicon.Utils.Extensions;

namespace RubiconInterface.Http
{
    [RubiconObjectProxyable]
    public class HttpService
    {
        private readonly ILogger<HttpService> _logger;
        private readonly BritezaHttpApiClient _client;
        private readonly RubiconNetworkSettingsStore _networkSettingsStore;
        /// <summary>
        /// Built here from the same settings store and callback, so every 401 refresh for this
        /// instance goes through this one coordinator.
        /// </summary>
        private readonly TokenRefreshCoordinator _refresh;

        /// <summary>
        /// Per-attempt limit used when config.Timeout is null; each retry gets a fresh timer rather
        /// than sharing one overall budget.
        /// </summary>
        private static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(100);
        /// <summary>
        /// Upper bound for any single backoff or Retry-After wait; for example, a Retry-After of
        /// 120 seconds becomes a 30-second wait.
        /// </summary>
        private static readonly TimeSpan MaxRetryDelay = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Counts retries, not attempts: one send plus up to two retries gives at most three sends
        /// per call, and network errors, 401 refreshes and retryable statuses all draw on this same
        /// budget.
        /// </summary>
        private const int MaxRetryCount = 2;
        private const int MaxConcurrentRequests = 8;
        /// <summary>
        /// Static, so the limit of eight covers all HttpService instances together; a slot is held
        /// only for the SendAsync call itself.
        /// </summary>
        private static readonly SemaphoreSlim _concurrentRequestLimiter = new SemaphoreSlim(MaxConcurrentRequests);
        /// <summary>
        /// How long a request waits for a slot before SendWithRetry gives up with a synthetic 503.
        /// </summary>
        private static readonly TimeSpan SemaphoreWaitTimeout = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Cap on the error-body text kept for HttpResponseException, including the three-character
        /// ellipsis.
        /// </summary>
        private const int MaxErrorContentLength = 300;

        /// <summary>
        /// How long a download may go without receiving any data before it is considered stalled.
        /// Reset on every chunk received, so large but actively-transferring downloads are unaffected.
        /// Internal and non-readonly so tests can shorten it.
        /// </summary>
        internal TimeSpan DownloadIdleTimeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>
        /// How long to wait for the server to send response headers for download requests
        /// before giving up. Internal and non-readonly so tests can shorten it.
        /// </summary>
        internal TimeSpan DownloadResponseHeadersTimeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Subscribes to the client's proxy-authentication and SSL events so they are re-raised
        /// through this service's own events.
        /// </summary>
        public HttpService(BritezaHttpApiClient client, RubiconNetworkSettingsStore networkSettingsStore, ILogger<HttpService> logger, ITokenRefreshCallback tokenRefreshCallback)
        {
            _logger = logger;
            _client = client;            
            _client.ProxyAuthenticationError += ReportProxyAuthenticationError; 
            _client.SSLCertificateError += ReportSslCertificateError;
            _networkSettingsStore = networkSettingsStore;
            _refresh = new TokenRefreshCoordinator(networkSettingsStore, tokenRefreshCallback, logger);
            _logger.LogDebug("HttpService created.");
        }

        /// <summary>
        /// Relays to ProxyAuthenticationError subscribers; does nothing when there are none.
        /// </summary>
        internal void ReportProxyAuthenticationError()
        {
            this.ProxyAuthenticationError?.Invoke();
        }
        internal void ReportSslCertificateError()
        {
            this.SSLCertificateError?.Invoke();
        }


        public event Action ProxyAuthenticationError;
        public event Action SSLCertificateError;

        /// <summary>
        /// Fills in the URL and method, creating a config when none is given; a caller's config
        /// object is modified in place. Query-string pairs are copied into Params because BuildUri
        /// replaces the query of a relative URL with one built from Params.
        /// </summary>
        private HttpRequestConfig SetConfig(string url, PelteMex.Rubicon.Http.HttpMethod method, HttpRequestConfig config = null)
        {
            if (config == null)
            {
                config = new HttpRequestConfig();
            }

            config.Url = url;
            config.Method = method;

            int queryIndex = url.IndexOf("?");
            if (queryIndex != -1)
            {
                _logger.LogWarning("Query string params detected in URL \"{Url}\". Pass them via config.Params instead for correct encoding.", url);

                config.Params = config.Params ?? new Dictionary<string, string>();
                // Example: "items?page=2&tag=a&tag=b&flag" yields page="2", tag="a,b" (the indexer
                // joins repeats with commas) and flag=""; config.Url itself keeps its query
                // string.
                var nameValues = HttpUtility.ParseQueryString(url.Substring(queryIndex + 1));

                foreach (var key in nameValues.AllKeys)
                {
                    // A key already in config.Params is overwritten. An item with no '=' becomes
                    // a key with an empty value.
                    if (key == null)
                    {
                        foreach (var name in nameValues.GetValues(key))
                            config.Params[name] = "";
                        continue;
                    }
                    config.Params[key] = nameValues[key];
                }
            }

            return config;
        }

        /// <summary>
        /// GetDataForJsReturn decodes the body into a JToken, string or byte array, depending on
        /// config.ResponseType.
        /// </summary>
        public Task<HttpResponse<object>> Get(string url, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Get, config), null, GetDataForJsReturn);
        }

        /// <summary>
        /// Typed variant: GetData&lt;T&gt; deserializes the JSON body into T.
        /// </summary>
        internal Task<HttpResponse<T>> Get<T>(string url, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Get, config), null, GetData<T>);
        }

        /// <summary>
        /// A null, empty or whitespace data string sends no body at all.
        /// </summary>
        public Task<HttpResponse<object>> Post(string url, string data = null, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Post, config), CreatePostBodyFactory(data, config), GetDataForJsReturn);
        }

        /// <summary>
        /// Returns a factory rather than content so each retry gets new content. The form branch
        /// needs a Content-Type header that matches exactly, case included, with no charset suffix;
        /// any other value sends data unchanged as JSON text.
        /// </summary>
        private static Func<HttpContent> CreatePostBodyFactory(string data, HttpRequestConfig config)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return null;
            }
            if (config?.Headers?.Any(h => h.Key == "Content-Type" && h.Value == "application/x-www-form-urlencoded") == true)
            {
                // Example: the data "a=1&b=x%20y&c" wrapped in double quotes loses those quotes
                // and becomes fields a="1", b="x y" and c=""; each item is split only at its first
                // '='.
                return () => new FormUrlEncodedContent(
                    data.Trim('"').Split('&').Select(e => e.Split('=', 2)).Select(p => new KeyValuePair<string, string>(
                        HttpUtility.UrlDecode(p[0]), p.Length > 1 ? HttpUtility.UrlDecode(p[1]) : "")));
            }
            return () => new StringContent(data, Encoding.UTF8, "application/json");
        }

        public Task<HttpResponse<object>> PostForm(string url, Dictionary<string, string> data, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Post, config), () => CreateMultipartFormDataContent(data), GetDataForJsReturn);
        }

        internal Task<HttpResponse<T>> PostForm<T>(string url, Dictionary<string, string> data, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Post, config), () => CreateMultipartFormDataContent(data), GetData<T>);
        }

        /// <summary>
        /// A null data string still sends an empty JSON body, unlike Post, which sends none.
        /// </summary>
        public Task<HttpResponse<object>> Patch(string url, string data = null, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Patch, config), () => new StringContent(data ?? "", Encoding.UTF8, "application/json"), GetDataForJsReturn);
        }

        public Task<HttpResponse<object>> PatchForm(string url, Dictionary<string, string> data, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Patch, config), () => CreateMultipartFormDataContent(data), GetDataForJsReturn);
        }

        internal Task<HttpResponse<T>> PatchForm<T>(string url, Dictionary<string, string> data, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Patch, config), () => CreateMultipartFormDataContent(data), GetData<T>);
        }

        public Task<HttpResponse<object>> Put(string url, string data, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Put, config), () => new StringContent(data, Encoding.UTF8, "application/json"), GetDataForJsReturn);
        }

        public Task<HttpResponse<object>> PutForm(string url, Dictionary<string, string> data, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Put, config), () => CreateMultipartFormDataContent(data), GetDataForJsReturn);
        }

        internal Task<HttpResponse<T>> PutForm<T>(string url, Dictionary<string, string> data, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Put, config), () => CreateMultipartFormDataContent(data), GetData<T>);
        }

        public Task<HttpResponse<object>> Delete(string url, HttpRequestConfig config = null)
        {
            return Request(SetConfig(url, PelteMex.Rubicon.Http.HttpMethod.Delete, config), null, GetDataForJsReturn);
        }

        /// <summary>
        /// Uses the config as given, without SetConfig, so Url and Method must already be set,
        /// query pairs in Url are not moved into Params, and no body is sent.
        /// </summary>
        public Task<HttpResponse<object>> Request(HttpRequestConfig config)
        {
            return Request(config, null, GetDataForJsReturn);
        }

        /// <summary>
        /// Each pair becomes a text part named by its key; the factories call this on every
        /// attempt, so a retry never resends consumed content.
        /// </summary>
        private static MultipartFormDataContent CreateMultipartFormDataContent(Dictionary<string, string> data)
        {
            MultipartFormDataContent multipartContent = new MultipartFormDataContent();
            foreach (var keyValuePair in data)
            {
                multipartContent.Add(new StringContent(keyValuePair.Value), keyValuePair.Key);
            }

            return multipartContent;
        }

        /// <summary>
        /// Adapts a content reader to ExecuteRequest and passes config.ResponseType so the reader
        /// can choose binary, text or JSON decoding.
        /// </summary>
        private Task<HttpResponse<T>> Request<T>(HttpRequestConfig config, Func<HttpContent> contentFactory, Func<HttpContent, HttpResponseType?, Task<T>> getResult)
        {
            return ExecuteRequest(config, contentFactory, async (response) => await getResult(response.Content, config.ResponseType).ConfigureAwait(false));
        }

        /// <summary>
        /// Shared request pipeline: no-base-url guard → build/send with retry &amp; concurrency limit →
        /// success check → process response → build result → error handling with proxy/SSL detection.
        /// </summary>
        private async Task<HttpResponse<T>> ExecuteRequest<T>(
            HttpRequestConfig config,
            Func<HttpContent> contentFactory,
            Func<HttpResponseMessage, Task<T>> processResponse)
        {
            // An uninitialized settings store yields a 503 result instead of an exception, so
            // callers see it as an ordinary status.
            if (!_networkSettingsStore.IsInitialized)
            {
                return new HttpResponse<T> { Status = 503, StatusText = "No Base URL set" };
            }

            var requestBuilder = CreateRequestBuilder(config, contentFactory);
            HttpResponseMessage response = null;

            try
            {
                // ResponseContentRead buffers the whole body before returning, so processResponse
                // below can still read it after the concurrency slot has been freed.
                response = await SendWithRetry(
                    requestBuilder,
                    config.Timeout,
                    HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);

                // Any non-success response, including the synthetic 401 and 503 from
                // SendWithRetry, throws here and is caught below.
                response.EnsureSuccessStatusCode();

                var data = await processResponse(response).ConfigureAwait(false);

                // Only response headers are copied, not content headers such as Content-Type;
                // repeated values are joined with ", ".
                return new HttpResponse<T>
                {
                    Data = data,
                    Status = (int)response.StatusCode,
                    StatusText = response.ReasonPhrase,
                    Headers = response.Headers.ToDictionary(h => h.Key, h => string.Join(", ", h.Value))
                };
            }
            catch (Exception ex) when (response != null)
            {
                // Only exceptions that occur once a response exists are wrapped; network errors
                // and timeouts from SendWithRetry propagate unchanged. TryReadContent gives null
                // for a success response or an unreadable body, and the exception message is used
                // then; an empty error body gives an empty string instead.
                string errorContent = await TryReadContent(response).ConfigureAwait(false) ?? ex.Message;
                throw new HttpResponseException(ex, response, errorContent, _logger);
            }
            finally
            {
                // Disposed on every path; processResponse has already read the data into memory.
                response?.Dispose();
            }
        }

        // ── Request pipeline ──────────────────────────────────

        /// <summary>
        /// Creates a factory that builds a new HttpRequestMessage on each call.
        /// Needed because HttpContent cannot be reused across retries
        /// (stream positions are consumed and the underlying stream may be disposed by using {}).
        /// </summary>
        private Func<HttpRequestMessage> CreateRequestBuilder(HttpRequestConfig config, Func<HttpContent> contentFactory)
        {
            return () =>
            {
                // Converts the enum name to an upper-case method token, for example Patch to
                // "PATCH"; Method must be set, or Value throws.
                var method = new System.Net.Http.HttpMethod(config.Method.Value.ToString().ToUpperInvariant());

                // BuildUri runs on every attempt, and it also strips a leading '/' from config.Url
                // in place.
                var request = new HttpRequestMessage(method, BuildUri(config))
                {
                    Content = contentFactory?.Invoke()
                };

                if (config.Headers != null)
                {
                    // Content-Type is skipped because it is a content header, which
                    // HttpRequestHeaders.Add rejects; the content object built by the factory
                    // carries the type.
                    foreach (var header in config.Headers.Where(h => h.Key != "Content-Type"))
                    {
                        request.Headers.Add(header.Key, header.Value);
                    }
                }

                return request;
            };
        }

        private async Task<HttpResponseMessage> SendWithRetry(
            Func<HttpRequestMessage> requestBuilder,
            int? timeout,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            CancellationToken callerToken = default)
        {
            // config.Timeout is in milliseconds, so 5000 allows five seconds per attempt, and the
            // timer restarts on each retry.
            TimeSpan attemptTimeout = timeout.HasValue
                ? TimeSpan.FromMilliseconds(timeout.Value)
                : DefaultRequestTimeout;

            // Token returned by the previous refresh; if a later refresh returns the same value
            // again, the loop stops.
            string previousToken = null;
            Exception lastTransientError = null;
            int retryCount = 0;

            while (true)
            {
                HttpRequestMessage request;
                try
                {
                    request = requestBuilder();
                }
                catch (Exception ex) when (retryCount > 0 && lastTransientError != null)
                {
                    // A retryable network error may have already consumed the request's
                    // one-shot content stream, preventing this attempt's rebuild from
                    // succeeding. Surface the original transient error rather than
                    // masking it with an internal "Stream was already consumed" failure.
                    _logger.LogWarning(ex, "Unable to rebuild request body for retry {Retry}; surfacing original network error.", retryCount);
                    throw lastTransientError;
                }
                // Disposing the request also disposes its content, which is why the builder must
                // produce new content for every attempt.
                using (request)
                {
                    _logger.LogDebug("SendWithRetry: [{Method} {RequestUri}] retryCount=[{RetryCount}]",
                    request.Method, request.RequestUri, retryCount);

                    // Read before the send, so RefreshAsync below receives the version that was
                    // current when this attempt's token was chosen.
                    var tokenRefreshVersion = _refresh.CurrentVersion;

                    // Inject fresh token on every attempt (handles token refresh between retries).
                    // Respect caller-supplied Authorization header — don't overwrite it.
                    // Only apply authentication when the target URI is a managed API host/endpoint.
                    if (!request.Headers.Contains("Authorization") && _networkSettingsStore.IsApiRequest(request.RequestUri))
                    {
                        var token = await _networkSettingsStore.GetAccessToken().ConfigureAwait(false);
                        if (token != null)
                        {
                            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        }
                    }

                    HttpResponseMessage response;
                    try
                    {
                        // Throttle: limit how many requests hit the wire at once.
                        // Reject instead of queuing indefinitely if a slot isn't available in time.
                        if (!await _concurrentRequestLimiter.WaitAsync(SemaphoreWaitTimeout, callerToken).ConfigureAwait(false))
                        {
                            _logger.LogWarning(
                                "Request queued for over {Timeout}s waiting for a concurrency slot. Rejecting.",
                                SemaphoreWaitTimeout.TotalSeconds);

                            // This synthetic 503 is returned at once and is not retried, even
                            // though 503 is otherwise a retryable status.
                            return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
                            {
                                ReasonPhrase = "Timed out waiting for a concurrency slot"
                            };
                        }

                        try
                        {
                            // Linked so either the per-attempt timeout or the caller's token
                            // cancels the send. The cancellation exception that results is not an
                            // HttpRequestException, so timeouts are not retried.
                            using var attemptCts = new CancellationTokenSource(attemptTimeout);
                            using var attemptLinked = CancellationTokenSource.CreateLinkedTokenSource(attemptCts.Token, callerToken);

                            response = await _client.SendAsync(request, completionOption, attemptLinked.Token).ConfigureAwait(false);
                        }
                        finally
                        {
                            // Released whether SendAsync succeeds or throws, so a failed attempt
                            // never keeps its slot.
                            _concurrentRequestLimiter.Release();
                        }
                    }
                    catch (HttpRequestException ex) when (retryCount < MaxRetryCount && IsRetryableException(ex))
                    {
                        // Remembered so that a failed body rebuild on the next attempt can rethrow
                        // it.
                        lastTransientError = ex;
                        // Network errors have no Retry-After header, so ComputeDelay gets null and
                        // uses backoff only.
                        var delay = ComputeDelay(null, retryCount);
                        _logger.LogWarning(ex, "Network error. Retrying in {Delay}ms (retry {Retry})",
                            delay.TotalMilliseconds, retryCount + 1);
                        // Only the caller's token can cut this wait short; no per-attempt timer
                        // runs here.
                        await Task.Delay(delay, callerToken).ConfigureAwait(false);
                        retryCount++;
                        continue;
                    }

                    _logger.LogDebug("Response {StatusCode} for [{Method} {Path}]",
                        response.StatusCode, request.Method, request.RequestUri?.AbsolutePath);

                    // Once two retries are used, the last response is returned whatever its
                    // status; for example, a third 500 goes back to ExecuteRequest and becomes an
                    // exception there.
                    if (response.IsSuccessStatusCode || retryCount >= MaxRetryCount)
                    {
                        return response;
                    }

                    // 401 — try token refresh
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        //if access token present in current request, refresh and retry once
                        var currentToken = request.Headers.Authorization?.Parameter;

                        _logger.LogInformation("401 received. Attempting token refresh.");
                        // Disposed before the refresh, because only its status was needed and the
                        // loop either retries or returns a new message.
                        response.Dispose();

                        var newToken = await _refresh.RefreshAsync(tokenRefreshVersion).ConfigureAwait(false);

                        // Example: token A gets a 401 and the refresh gives B, so the request
                        // retries; B gets a 401 and the refresh gives B again, which equals
                        // currentToken, so a synthetic 401 is returned. currentToken is null when
                        // no Authorization header was sent.
                        if (newToken == null || newToken == currentToken || newToken == previousToken)
                        {
                            _logger.LogWarning("Token refresh failed or unchanged. Aborting retry.");

                            // Return 401 response without throwing — let caller handle auth failure
                            return new HttpResponseMessage(HttpStatusCode.Unauthorized)
                            {
                                ReasonPhrase = "Unauthorized (token refresh failed)"
                            };
                        }

                        // The 401 path spends the same retry budget and retries without any delay.
                        previousToken = newToken;
                        retryCount++;
                        continue;
                    }

                    // 5xx — exponential backoff
                    if (IsRetryableStatus(response.StatusCode))
                    {
                        // The server's Retry-After is read here, before the response is disposed.
                        var delay = ComputeDelay(response, retryCount);
                        _logger.LogWarning("{StatusCode} received. Retrying in {Delay}ms (retry {Retry})",
                            response.StatusCode, delay.TotalMilliseconds, retryCount + 1);
                        response.Dispose();
                        await Task.Delay(delay, callerToken).ConfigureAwait(false);
                        retryCount++;
                        continue;
                    }

                    // Non-retryable status — return as-is
                    return response;
                }
            }
        }

        private static bool IsRetryableException(HttpRequestException ex)
        {
            // TLS handshake/trust failures are never transient — retrying just re-sends the
            // same client hello and the server can only reject it again. Let it surface.
            if (ex.InnerException is AuthenticationException)
                return false;

            // A non-retryable specific cause wins over the wrapping HttpRequestException.
            if (ex.InnerException is SocketException se)
            {
                // Codes not listed here, such as ConnectionRefused or HostNotFound, are treated as
                // permanent.
                return se.SocketErrorCode switch
                {
                    SocketError.NetworkDown => true,
                    SocketError.NetworkUnreachable => true,
                    SocketError.ConnectionAborted => true,
                    SocketError.ConnectionReset => true,
                    SocketError.TimedOut => true,
                    SocketError.HostDown => true,
                    SocketError.HostUnreachable => true,
                    SocketError.TryAgain => true,
                    _ => false
                };
            }

            // Generic network error with no more specific cause (e.g. transient DNS failure)
            return true;
        }

        /// <summary>
        /// Apart from 401, which has its own path, these are the only statuses retried; 429 is
        /// included, so throttled requests wait for Retry-After through ComputeDelay.
        /// </summary>
        private static bool IsRetryableStatus(HttpStatusCode status) =>
            status == HttpStatusCode.TooManyRequests ||
            status == HttpStatusCode.InternalServerError ||
            status == HttpStatusCode.BadGateway ||
            status == HttpStatusCode.ServiceUnavailable ||
            status == HttpStatusCode.GatewayTimeout;

        /// <summary>
        /// Computes retry delay. Respects Retry-After header if present (RFC 7231).
        /// Falls back to exponential backoff with jitter.
        /// </summary>
        private TimeSpan ComputeDelay(HttpResponseMessage response, int retryCount)
        {
            // Respect server's Retry-After header
            if (response?.Headers.RetryAfter != null)
            {
                var retryAfter = response.Headers.RetryAfter;
                if (retryAfter.Delta.HasValue)
                    return ClampDelay(retryAfter.Delta.Value);

                if (retryAfter.Date.HasValue)
                {
                    // An HTTP-date that has already passed falls through to the backoff below
                    // rather than retrying at once.
                    var delta = retryAfter.Date.Value - DateTimeOffset.UtcNow;
                    if (delta > TimeSpan.Zero)
                        return ClampDelay(delta);
                }
            }

            // Exponential backoff with jitter
            var baseDelay = _networkSettingsStore.BaseDelay.TotalMilliseconds;
            // Example with a BaseDelay of 500 ms: retry 0 waits 500 ms plus 0 to 499 ms of jitter,
            // and retry 1 waits 1000 ms plus jitter; both are then clamped to 30 seconds.
            var backoff = TimeSpan.FromMilliseconds(baseDelay * Math.Pow(2, retryCount));
            // Jitter stays below BaseDelay; a BaseDelay under 1 ms gives Next(0, 0), which returns
            // 0.
            var jitter = TimeSpan.FromMilliseconds(Random.Shared.Next(0, (int)baseDelay));
            return ClampDelay(backoff + jitter);
        }

        private static TimeSpan ClampDelay(TimeSpan delay) =>
            delay <= MaxRetryDelay ? delay : MaxRetryDelay;

        /// <summary>
        /// Returns null for a success response, missing content, or a body read that throws; the
        /// read is best effort and never throws itself.
        /// </summary>
        private async Task<string> TryReadContent(HttpResponseMessage response)
        {
            try
            {
                if (!response.IsSuccessStatusCode && response.Content != null)
                {
                    return TruncateForLogging(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to read error response content.");
            }
            return null;
        }

        private static string TruncateForLogging(string errorContent)
        {
            // Example: a 1000-character body becomes its first 297 characters plus "...", exactly
            // 300 characters.
            if (string.IsNullOrEmpty(errorContent)) return string.Empty;
            return errorContent.Length <= MaxErrorContentLength
                ? errorContent
                : errorContent[..(MaxErrorContentLength - 3)] + "...";
        }

        /// <summary>
        /// The return type is dynamic so one method can return a byte array, a string, a JToken or
        /// null.
        /// </summary>
        private static async Task<dynamic> GetDataForJsReturn(HttpContent content, HttpResponseType? type)
        {
            if (type.HasValue)
            {
                switch (type.Value)
                {
                    case HttpResponseType.Binary:
                        var bytes = await content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        return bytes ?? null;                        
                    case HttpResponseType.Text:
                        return await content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }

            // A missing ResponseType, or any value other than Binary and Text, falls through to
            // JSON; an empty body gives null, and invalid JSON makes JToken.Parse throw.
            var json = await content.ReadAsStringAsync().ConfigureAwait(false);
            return string.IsNullOrEmpty(json) ? null : JToken.Parse(json);
        }

        private static async Task<T> GetData<T>(HttpContent content, HttpResponseType? type)
        {
            // For Binary, T must be byte[]: a byte array is not IConvertible, so ChangeType to any
            // other type throws.
            if (type.HasValue && type.Value == HttpResponseType.Binary)
            {
                var bytes = await content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return (T)Convert.ChangeType(bytes, typeof(T));
            }

            try
            {
                // Text responses are also parsed as JSON here; any failure, bad JSON included, is
                // rethrown with the target type and response type in the message.
                return await content.ReadFromJsonAsync<T>(JsonExtensions.DefaultJsonSerializerSettings).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new Exception(
                    $"Typed HTTP response deserialization failed for '{typeof(T).FullName}'. ResponseType={type?.ToString() ?? "<unknown>"}.",
                    ex);
            }
        }

        private Uri BuildUri(HttpRequestConfig config)
        {
            // The slash is removed from config.Url itself, so "/users" becomes "users" in the
            // caller's config before GetUri resolves it.
            if (config.Url.StartsWith('/'))
                config.Url = config.Url.TrimStart('/');

            // Absolute URLs are used as given and config.Params is ignored for them, so only the
            // parameters written into the URL reach the server.
            if (Uri.TryCreate(config.Url, UriKind.Absolute, out var absoluteUri))
                return absoluteUri;

            var builder = new UriBuilder(_networkSettingsStore.GetUri(config.Url));
            // The query is replaced, not appended to, with each key and value percent-encoded;
            // Params {q: "a b", n: "1"} gives "q=a%20b&n=1", and no Params gives an empty query.
            builder.Query = string.Join("&",
                config.Params?.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value))
                ?? Array.Empty<string>()
            );
            return builder.Uri;
        }

        /// <summary>
        /// Performs an HTTP request with a multipart file upload and reports progress.
        /// </summary>
        /// <typeparam name="TResponse">Type to deserialize the response into</typeparam>
        /// <param name="method">HTTP method (Post, Put, Patch)</param>
        /// <param name="url">Request URL</param>
        /// <param name="contentStream">Stream to upload.</param>
        /// <param name="uploadFileName">Name attached to the file part in multipart.</param>
        /// <param name="options">Optional key-value form fields added as StringContent parts</param>
        /// <param name="progress">Optional progress reporter (0.0 to 1.0)</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Deserialized response</returns>
        internal async Task<HttpResponse<TResponse>> RequestWithProgress<TResponse>(
            PelteMex.Rubicon.Http.HttpMethod method,
            string url,
            System.IO.Stream contentStream,
            string uploadFileName,
            Dictionary<string, string> options,
            IProgress<double> progress = null,
            CancellationToken ct = default)
        {
            progress?.Report(0);

            // ProgressableStreamContent's progress resets to 0 when reused across retries.
            // Track attempt count: first attempt uses the original stream directly,
            // subsequent attempts require the caller to supply a seekable source stream.
            var attempt = 0;

            // The config is created fresh, so no custom headers, params or timeout apply, and the
            // default 100-second per-attempt timeout is used.
            return await Request(
                SetConfig(url, method),
                () =>
                {
                    // attempt is captured by the closure and incremented on every build, so the
                    // second build for a non-seekable stream throws; SendWithRetry then rethrows
                    // the earlier network error if there was one.
                    if (attempt++ > 0 && !contentStream.CanSeek)
                        throw new System.InvalidOperationException(
                            "Cannot retry upload: the source stream is not seekable and was already consumed.");

                    // Seekable streams are rewound so every attempt uploads from the start; a
                    // stream left at position 4096 after a failed try goes back to 0.
                    if (contentStream.CanSeek)
                        contentStream.Position = 0;

                    var content = new MultipartFormDataContent();
                    // Progress is the fraction uploaded, so 3 MB of 12 MB reports 0.25, and a size
                    // of 0 reports 0.
                    var streamContent = new ProgressableStreamContent(
                        new StreamContent(new NonDisposingStream(contentStream)),
                        (uploaded, size) => progress?.Report(size > 0 ? (double)uploaded / size : 0));
                    // The file part is always named "uploadFile"; the option fields follow as
                    // plain text parts.
                    content.Add(streamContent, "uploadFile", uploadFileName);

                    if (options != null)
                    {
                        foreach (var kvp in options)
                            content.Add(new StringContent(kvp.Value), kvp.Key);
                    }

                    return content;
                },
                GetData<TResponse>);
        }

        /// <summary>
        /// Streams the body straight into destinationStream instead of buffering it;
        /// destinationStream is neither flushed nor disposed here.
        /// </summary>
        public async Task DownloadAndReportProgress(string url, Stream destinationStream, string downloadFilePath, IProgress<FileDownloaderProgress> progress, CancellationToken ct)
        {
            const int bufferSize = 65536; // 64 KB — better for large file throughput

            // Passed to SendWithRetry as the per-attempt timeout; that timer is disposed once
            // SendAsync returns with the headers, and the idle timer below bounds the body.
            var headersTimeout = (int)DownloadResponseHeadersTimeout.TotalMilliseconds;
            var idleTimeout = DownloadIdleTimeout;

            // Built directly rather than through SetConfig, so a relative URL must not carry a
            // query string: BuildUri replaces it with an empty one.
            var config = new HttpRequestConfig
            {
                Url = url,
                Method = PelteMex.Rubicon.Http.HttpMethod.Get
            };

            var requestBuilder = CreateRequestBuilder(config, null);

            // Retries, token injection and the concurrency limit apply only to getting the
            // headers; a stall while reading the body is not retried.
            using var response = await SendWithRetry(
                requestBuilder,
                timeout: headersTimeout,
                completionOption: HttpCompletionOption.ResponseHeadersRead,
                callerToken: ct).ConfigureAwait(false);

            // Non-success statuses throw HttpRequestException directly here, without the
            // HttpResponseException that ExecuteRequest adds.
            response.EnsureSuccessStatusCode();

            // A missing Content-Length becomes 0, which makes the reported percentage null.
            var contentLength = response.Content.Headers.ContentLength.GetValueOrDefault();
            _logger.LogDebug("DownloadAndReportProgress: Content-Length = {ContentLength}", contentLength);

            var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

            try
            {
                _logger.LogDebug("DownloadAndReportProgress: Opened response stream for {Url}", url);

                var buffer = new byte[bufferSize];
                long totalBytesRead = 0;
                int bytesRead;

                while (true)
                {
                    // A new linked source for each read restarts the idle timer, so only a gap
                    // longer than idleTimeout between chunks fails, however long the whole
                    // download takes.
                    using var idleCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    idleCts.CancelAfter(idleTimeout);

                    try
                    {
                        bytesRead = await responseStream.ReadAsync(buffer.AsMemory(0, buffer.Length), idleCts.Token);
                    }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        // Reached only when the idle timer fired; cancellation through ct skips
                        // this filter and propagates as OperationCanceledException.
                        _logger.LogWarning("Download stalled: no data for {IdleTimeout}s after {TotalBytes} of {ContentLength} bytes for {Url}", idleTimeout.TotalSeconds, totalBytesRead, contentLength, url);
                        throw new TimeoutException($"The download stopped receiving data for {idleTimeout.TotalSeconds:0} seconds after {totalBytesRead} of {contentLength} bytes.");
                    }

                    // A read of zero bytes marks the end of the body; data already written stays
                    // in destinationStream whether the loop ends normally or throws.
                    if (bytesRead == 0)
                        break;

                    totalBytesRead += bytesRead;
                    // Example: 32768 of 131072 bytes gives 25; the value is truncated toward zero,
                    // so 100 appears only once every byte has arrived.
                    var percent = contentLength > 0 ? (int?)(totalBytesRead * 100f / contentLength) : null;
                    // Progress is reported before the chunk is written, so a write that fails can
                    // follow a report that already counts those bytes.
                    progress?.Report(new FileDownloaderProgress(downloadFilePath, percent));
                    await destinationStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
                }

                _logger.LogDebug("DownloadAndReportProgress: Downloaded {TotalBytes} bytes, disposing stream", totalBytesRead);
            }
            finally
            {
                // Disposed even on timeout or cancellation; the response itself is disposed
                // afterwards by its using declaration.
                await responseStream.DisposeAsync();
            }
        }
    }
}
