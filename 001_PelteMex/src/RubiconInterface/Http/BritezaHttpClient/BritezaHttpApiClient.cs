using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace RubiconInterface.Http.BritezaHttpClient
{
    /// <summary>
    /// A wrapper around HttpClient that supports network connection state changes between requests.
    /// <para>If the network status changes to disconnected or connected during an HTTP request it might fail.
    /// That is because once the HttpClient object is created it will not be reinitialized to the new network conditions,
    /// so the next HTTP request made with this object after the network connection change will throw a TaskCanceledException</para>
    /// <para>This wrapper class is intended to be used to fix this issue by refreshing the HttpClient during network state changes
    /// so that the next HTTP request will always be made with the correct network conditions.</para>
    /// <para>This class also helps devices with frequent connectivity changes, where the client would otherwise
    /// keep old client settings and consequentially have no internet access.</para>
    /// </summary>
    public sealed class BritezaHttpApiClient : IDisposable
    {
        /// <summary>
        /// Null before the first request and after every invalidation. Read it only through
        /// GetHttpClient, which rebuilds it on demand.
        /// </summary>
        private HttpClient _httpClient;
        private readonly HttpApiClientSettings _httpClientSettings;
        private readonly IHttpApiHeaderBuilder _httpApiHeaderBuilder;
        private readonly HttpApiNetworkStatusListener _networkStatusListener;

        /// <summary>
        /// Default request timeout applied by this wrapper when the caller does not pass a cancellation token.
        /// </summary>
        private static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(100);

        /// <summary>
        /// Constructs a BritezaHttpApiClient
        /// </summary>
        /// <param name="dynamicClientUpdateInterval">How often is the state of network connection checked. Defaults to 60 seconds.</param>
        /// <param name="httpClientSettings">Settings model for configuring the http client</param>
        public BritezaHttpApiClient(HttpApiClientSettings httpClientSettings, double dynamicClientUpdateInterval = 60000)
            : this(httpClientSettings, null, dynamicClientUpdateInterval)
        {
        }

        /// <summary>
        /// Constructs a BritezaHttpApiClient
        /// </summary>
        /// <param name="httpClientSettings">Settings model for configuring the http client</param>
        /// <param name="httpApiHeaderBuilder">Object that can add any custom headers</param>
        /// <param name="dynamicClientUpdateInterval">How often is the state of network connection checked. Defaults to 60 seconds.</param>
        public BritezaHttpApiClient(HttpApiClientSettings httpClientSettings, IHttpApiHeaderBuilder httpApiHeaderBuilder, double dynamicClientUpdateInterval = 60000)
        {
            // Settings are required. The header builder is optional and falls back to a default
            // HttpApiHeaderBuilder, so the handler's null check on it never fires from here.
            _httpClientSettings = httpClientSettings ?? throw new ArgumentNullException(nameof(httpClientSettings), "httpClientSettings must be provided.");
            _httpApiHeaderBuilder = httpApiHeaderBuilder ?? new HttpApiHeaderBuilder();
            // The interval is in milliseconds because it feeds a System.Timers.Timer, so the
            // default 60000 is 60 s. This class always passes a value, so the listener's own 10000
            // default is not used here.
            _networkStatusListener = new HttpApiNetworkStatusListener(httpClientSettings, dynamicClientUpdateInterval);
            // From here on, every invalidation drops the current HttpClient, and the next request
            // builds a new one against the settings and network as they are at that moment.
            _networkStatusListener.HttpClientInvalidatedEvent += NetworkStatusListener_HttpClientInvalidatedEvent;
        }

        /// <summary>
        /// Occurs when a proxy authentication error has been detected
        /// </summary>
        public event HttpServiceErrorEvent ProxyAuthenticationError;

        /// <summary>
        /// Occurs when a SSL certificate error has been detected
        /// </summary>
        public event HttpServiceErrorEvent SSLCertificateError;

        /// <summary>
        /// Releases the resources
        /// </summary>
        public void Dispose()
        {
            // The listener goes first so its timer stops ticking before the client is released.
            // Otherwise a tick could invalidate a client that is already being disposed.
            _networkStatusListener.Dispose();
            DisposeHttpClient();
        }

        /// <summary>
        /// Gets the base address of Uniform Resource Identifier (URI) of the Internet resource used when sending requests.
        /// </summary>
        /// <returns>Base address from the client settings.</returns>
        public Uri GetBaseAddress()
        {
            // Settings can never be null after construction, so this returns whatever BaseUri the
            // settings hold.
            return _httpClientSettings?.BaseUri;
        }

        /// <summary>
        /// Send a DELETE request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        public Task<HttpResponseMessage> DeleteAsync(Uri requestUri, CancellationToken cancellationToken)
        {
            // Overloads that take a token get no default timeout. HttpClient.Timeout is infinite,
            // so the caller's token is the only limit, and CancellationToken.None means the
            // request can wait indefinitely.
            return GetHttpClient().DeleteAsync(requestUri, cancellationToken);
        }

        /// <summary>
        /// Send a DELETE request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        public Task<HttpResponseMessage> DeleteAsync(string requestUri, CancellationToken cancellationToken)
        {
            return GetHttpClient().DeleteAsync(requestUri, cancellationToken);
        }

        /// <summary>
        /// Send a DELETE request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<HttpResponseMessage> DeleteAsync(string requestUri)
        {
            // The client is fetched before the lambda, so the request runs on the client that is
            // current at call time. If an invalidation replaces it mid-flight, the request ends
            // with a cancellation exception from CancelPendingRequests.
            var client = GetHttpClient();
            // Overloads without a token are bounded by DefaultRequestTimeout, 100 s per call.
            return SendWithDefaultTimeout(ct => client.DeleteAsync(requestUri, ct));
        }

        /// <summary>
        /// Send a DELETE request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<HttpResponseMessage> DeleteAsync(Uri requestUri)
        {
            var client = GetHttpClient();
            return SendWithDefaultTimeout(ct => client.DeleteAsync(requestUri, ct));
        }

        /// <summary>
        /// Send a GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            var client = GetHttpClient();
            return SendWithDefaultTimeout(ct => client.GetAsync(requestUri, ct));
        }

        /// <summary>
        /// Send a GET request to the specified Uri with a HTTP completion option as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="completionOption">An HTTP completion option value that indicates when the operation should be considered completed.</param>
        public Task<HttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption)
        {
            var client = GetHttpClient();
            return SendWithDefaultTimeout(ct => client.GetAsync(requestUri, completionOption, ct));
        }

        /// <summary>
        /// Send a GET request to the specified Uri with a HTTP completion option as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="completionOption">An HTTP completion option value that indicates when the operation should be considered completed.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        public Task<HttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken)
        {
            // Token overload: no default timeout is added.
            return GetHttpClient().GetAsync(requestUri, completionOption, cancellationToken);
        }

        /// <summary>
        /// Send a GET request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        public Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken)
        {
            return GetHttpClient().GetAsync(requestUri, cancellationToken);
        }

        /// <summary>
        /// Send a GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<HttpResponseMessage> GetAsync(Uri requestUri)
        {
            var client = GetHttpClient();
            return SendWithDefaultTimeout(ct => client.GetAsync(requestUri, ct));
        }

        /// <summary>
        /// Send a GET request to the specified Uri with a HTTP completion option as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="completionOption">An HTTP completion option value that indicates when the operation should be considered completed.</param>
        public Task<HttpResponseMessage> GetAsync(Uri requestUri, HttpCompletionOption completionOption)
        {
            var client = GetHttpClient();
            return SendWithDefaultTimeout(ct => client.GetAsync(requestUri, completionOption, ct));
        }

        /// <summary>
        /// Send a GET request to the specified Uri with a HTTP completion option as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="completionOption">An HTTP completion option value that indicates when the operation should be considered completed.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        public Task<HttpResponseMessage> GetAsync(Uri requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken)
        {
            return GetHttpClient().GetAsync(requestUri, completionOption, cancellationToken);
        }

        /// <summary>
        /// Send a GET request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        public Task<HttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken)
        {
            return GetHttpClient().GetAsync(requestUri, cancellationToken);
        }

        /// <summary>
        /// Send a GET request to the specified Uri and return the response body as a byte array in an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<byte[]> GetByteArrayAsync(string requestUri)
        {
            var client = GetHttpClient();
            // The 100 s covers the whole body download, because the byte array is only returned
            // once it has been fully read.
            return SendWithDefaultTimeout(ct => client.GetByteArrayAsync(requestUri, ct));
        }

        /// <summary>
        /// Send a GET request to the specified Uri and return the response body as a byte array in an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<byte[]> GetByteArrayAsync(Uri requestUri)
        {
            var client = GetHttpClient();
            return SendWithDefaultTimeout(ct => client.GetByteArrayAsync(requestUri, ct));
        }

        /// <summary>
        /// Send a GET request to the specified Uri and return the response body as a stream in an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<Stream> GetStreamAsync(string requestUri)
        {
            var client = GetHttpClient();
            // The timeout only covers the time until the stream is handed back. Reads from the
            // returned stream are not bounded by this wrapper, because its token source is
            // disposed as soon as the call completes.
            return SendWithDefaultTimeout(ct => client.GetStreamAsync(requestUri, ct));
        }

        /// <summary>
        /// Send a GET request to the specified Uri and return the response body as a stream in an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<Stream> GetStreamAsync(Uri requestUri)
        {
            var client = GetHttpClient();
            return SendWithDefaultTimeout(ct => client.GetStreamAsync(requestUri, ct));
        }

        /// <summary>
        /// Send a GET request to the specified Uri and return the response body as a string in an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<string> GetStringAsync(string requestUri)
        {
            var client = GetHttpClient();
            // As with byte arrays, the 100 s limit includes reading the full body into the string.
            return SendWithDefaultTimeout(ct => client.GetStringAsync(requestUri, ct));
        }

        /// <summary>
        /// Send a GET request to the specified Uri and return the response body as a string in an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<string> GetStringAsync(Uri requestUri)
        {
            var client = GetHttpClient();
            return SendWithDefaultTimeout(ct => client.GetStringAsync(requestUri, ct));
        }

        /// <summary>
        /// Send a POST request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="content">The HTTP request content sent to the server.</param>
        public Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content)
        {
            var client = GetHttpClient();
            // The content is sent as given and is neither copied nor buffered here.
            return SendWithDefaultTimeout(ct => client.PostAsync(requestUri, content, ct));
        }

        /// <summary>
        /// Send a POST request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        public Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            // Token overload: no default timeout is added.
            return GetHttpClient().PostAsync(requestUri, content, cancellationToken);
        }

        /// <summary>
        /// Send a POST request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="content">The HTTP request content sent to the server.</param>
        public Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent content)
        {
            var client = GetHttpClient();
            return SendWithDefaultTimeout(ct => client.PostAsync(requestUri, content, ct));
        }

        /// <summary>
        /// Send a POST request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        public Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            return GetHttpClient().PostAsync(requestUri, content, cancellationToken);
        }

        /// <summary>
        /// Send a PUT request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content)
        {
            var client = GetHttpClient();
            return SendWithDefaultTimeout(ct => client.PutAsync(requestUri, content, ct));
        }

        /// <summary>
        /// Send a PUT request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            return GetHttpClient().PutAsync(requestUri, content, cancellationToken);
        }

        /// <summary>
        /// Send a PUT request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent content)
        {
            var client = GetHttpClient();
            return SendWithDefaultTimeout(ct => client.PutAsync(requestUri, content, ct));
        }

        /// <summary>
        /// Send a PUT request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        public Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            return GetHttpClient().PutAsync(requestUri, content, cancellationToken);
        }

        /// <summary>Send an HTTP request as an asynchronous operation. </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="request">The HTTP request message to send.</param>
        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            var client = GetHttpClient();
            // HttpClient accepts a given HttpRequestMessage only once. To retry after a timeout,
            // build a new message.
            return SendWithDefaultTimeout(ct => client.SendAsync(request, ct));
        }

        /// <summary>
        /// Send an HTTP request as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="request">The HTTP request message to send.</param>
        /// <param name="completionOption">When the operation should complete (as soon as a response is available or after reading the whole response content).</param>
        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption)
        {
            var client = GetHttpClient();
            // With ResponseHeadersRead, the 100 s limit stops once the headers arrive, and reading
            // the body afterwards is unbounded.
            return SendWithDefaultTimeout(ct => client.SendAsync(request, completionOption, ct));
        }

        /// <summary>Send an HTTP request as an asynchronous operation.</summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="request">The HTTP request message to send.</param>
        /// <param name="completionOption">When the operation should complete (as soon as a response is available or after reading the whole response content).</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken cancellationToken)
        {
            return GetHttpClient().SendAsync(request, completionOption, cancellationToken);
        }

        /// <summary>
        /// Send an HTTP request as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="request">The HTTP request message to send.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return GetHttpClient().SendAsync(request, cancellationToken);
        }

        /// <summary>
        /// Used to forward network connection status changed events to the dynamic http client
        /// </summary>
        private void NetworkStatusListener_HttpClientInvalidatedEvent()
        {
            // Called from the listener, either on a timer thread-pool thread or on whichever
            // thread raised the settings event. Requests in flight on the old client are
            // cancelled.
            DisposeHttpClient();
        }

        /// <summary>
        /// A fresh 100 s token source is made for each call. The send is awaited inside try so the
        /// source lives until the request finishes. Returning the task without awaiting would
        /// dispose the source straight away. A timeout surfaces as a cancellation exception, not a
        /// TimeoutException.
        /// </summary>
        private static async Task<T> SendWithDefaultTimeout<T>(Func<CancellationToken, Task<T>> send)
        {
            var cts = new CancellationTokenSource(DefaultRequestTimeout);
            try
            {
                return await send(cts.Token).ConfigureAwait(false);
            }
            finally
            {
                cts?.Dispose();
            }
        }

        /// <summary>
        /// Gets an HttpClient object that is initialized with current network status
        /// </summary>
        private HttpClient GetHttpClient()
        {
            // A new handler is built along with each new client, so proxy, credential and SSL
            // settings are read afresh from the settings every time the client is recreated.
            if (_httpClient == null)
            {
                var httpClientHandler = new HttpApiMessageHandler(_httpClientSettings, _httpApiHeaderBuilder);
                // The lambdas read this class's events at the moment they are raised, so
                // subscribers added after the client was built are still reached. They also
                // survive every rebuild of the client.
                httpClientHandler.ProxyAuthenticationError += () => { ProxyAuthenticationError?.Invoke(); };
                httpClientHandler.SSLCertificateError += () => { SSLCertificateError?.Invoke(); };
                
                // disposeHandler true means disposing the client also disposes the handler chain,
                // which clears the handler's events and releases the inner socket or client
                // handler.
                _httpClient = new HttpClient(httpClientHandler, disposeHandler: true)
                {
                    // Set no timeout, because we use extensively long http content streams. Timeout been relegated to cancellation token in each
                    // individual method instead
                    Timeout = System.Threading.Timeout.InfiniteTimeSpan
                };
            }
            return _httpClient;
        }

        /// <summary>
        /// Refreshes the HttpClient so that it uses current network conditions
        /// </summary>
        private void DisposeHttpClient()
        {
            // Any request still running on the old client is cancelled rather than left on a
            // client that is about to be disposed.
            _httpClient?.CancelPendingRequests();
            _httpClient?.Dispose();
            // Nulling the field is what makes the next GetHttpClient build a replacement.
            _httpClient = null;
        }
    }
}
