using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace RubiconInterface.Http.BritezaHttpClient
{
    /// <summary>
    /// Internal HTTP message handler for managing proxy settings, SSL certificates, and request/response lifecycle
    /// </summary>
    internal sealed class HttpApiMessageHandler : DelegatingHandler
    {
        #region Private Fields

        private readonly HttpApiClientSettings _httpClientSettings;
        private readonly IHttpApiHeaderBuilder _httpApiHeaderBuilder;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Occurs when an SSL certificate error is detected during request processing
        /// </summary>
        public event HttpServiceErrorEvent SSLCertificateError;

        /// <summary>
        /// Occurs when proxy authentication fails during request processing
        /// </summary>
        public event HttpServiceErrorEvent ProxyAuthenticationError;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the HttpApiMessageHandler class
        /// </summary>
        /// <param name="httpClientSettings">HTTP client configuration settings</param>
        /// <param name="httpApiHeaderBuilder">Builder for adding custom headers to requests</param>
        /// <exception cref="ArgumentNullException">Thrown when httpClientSettings or httpApiHeaderBuilder is null</exception>
        public HttpApiMessageHandler(HttpApiClientSettings httpClientSettings, IHttpApiHeaderBuilder httpApiHeaderBuilder)
        {
            _httpClientSettings = httpClientSettings ?? throw new ArgumentNullException(nameof(httpClientSettings), "httpClientSettings must be provided.");
            _httpApiHeaderBuilder = httpApiHeaderBuilder ?? throw new ArgumentNullException(nameof(httpApiHeaderBuilder), "HttpApiHeaderBuilder must be provided.");
            // DelegatingHandler refuses to send without an InnerHandler, so it is chosen here,
            // once per handler. A change of settings takes effect only when a new handler is
            // built.
            SetupInnerClientHandler();
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Releases the unmanaged resources and disposes of the managed resources used by the HttpApiMessageHandler
        /// </summary>
        /// <param name="disposing">True if disposing managed resources; otherwise, false</param>
        protected override void Dispose(bool disposing)
        {
            // Dropping the subscribers releases the references to the outer client's forwarding
            // lambdas.
            ProxyAuthenticationError = null;
            SSLCertificateError = null;
            base.Dispose(disposing);
        }

        #endregion

        #region Event Invokers

        /// <summary>
        /// Invokes the SSLCertificateError event to notify subscribers of certificate validation failures
        /// </summary>
        private void OnSslCertificateError()
        {
            SSLCertificateError?.Invoke();
        }

        /// <summary>
        /// Invokes the ProxyAuthenticationError event to notify subscribers of proxy authentication failures
        /// </summary>
        private void OnProxyAuthenticationError()
        {
            ProxyAuthenticationError?.Invoke();
        }

        #endregion

        #region Request Processing

        /// <summary>
        /// Sends an HTTP request to the inner handler with additional headers and exception handling
        /// </summary>
        /// <param name="request">The HTTP request message to send</param>
        /// <param name="cancellationToken">Cancellation token to cancel the request</param>
        /// <returns>Task representing the asynchronous operation, containing the HTTP response message</returns>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Header building and the send run on the thread pool instead of the caller's
            // synchronization context, so the awaits inside need no ConfigureAwait.
            return Task.Run(async () =>
            {
                HttpResponseMessage response;
                try
                {
                    // The header builder receives every request and may return a different
                    // message. Whatever it returns is what gets sent.
                    response = await base.SendAsync(_httpApiHeaderBuilder.BuildRequestHeaders(request, _httpClientSettings), cancellationToken);
                }
                catch (HttpRequestException ex) when (IsProxyAuthenticationException(ex))
                {
                    // .NET throws HttpRequestException when proxy authentication fails
                    OnProxyAuthenticationError();
                    // Subscribers are told first. Then the original exception propagates with its
                    // stack intact.
                    throw;
                }

                // A 407 response is reported to the subscribers and still returned to the caller without throwing.
                if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    OnProxyAuthenticationError();
                }

                return response;
            });
        }

        /// <summary>
        /// Determines if an exception is related to proxy authentication failure
        /// </summary>
        /// <param name="ex">The exception to check</param>
        /// <returns>True if the exception indicates proxy authentication failure</returns>
        private static bool IsProxyAuthenticationException(Exception ex)
        {
            // Matching is done on message text, lowercased, across the whole InnerException chain.
            // A null message counts as empty, and a match at any depth is enough.
            var currentException = ex;
            while (currentException != null)
            {
                var message = currentException.Message?.ToLowerInvariant() ?? "";
                if (message.Contains("failed to authenticate with proxy") ||
                    message.Contains("proxy authentication") ||
                    message.Contains("407"))
                {
                    return true;
                }
                currentException = currentException.InnerException;
            }
            return false;
        }

        #endregion

        #region Handler Configuration

        /// <summary>
        /// Creates a server certificate validation handler that honours the strict SSL parameter
        /// </summary>
        /// <returns>A function that validates server certificates and returns true if the certificate is valid otherwise false</returns>
        private Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> CreateServerCertificateValidationHandler()
        {
            return (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, SslPolicyErrors errors) =>
            {
                // Pass on the validation checks if the DisableStrictSSL parameter is on
                if (_httpClientSettings.DisableStrictSSL == true)
                {
                    // With DisableStrictSSL set, every certificate is accepted and
                    // SSLCertificateError is never raised.
                    return true;
                }

                // Notify the subscribers about the SSL Certificate error
                if (errors != SslPolicyErrors.None)
                {
                    OnSslCertificateError();
                }

                // Subscribers are notified before the handshake is rejected, so the event fires
                // once per failing validation.
                return errors == SslPolicyErrors.None;
            };
        }

        /// <summary>
        /// Gets the preferred proxy to use based on configuration settings
        /// </summary>
        /// <returns>IWebProxy instance or null if no proxy should be used</returns>
        private IWebProxy GetPreferredWebProxy()
        {
            // Check if we should override the system proxy
            if (_httpClientSettings.OverrideSystemProxy && !string.IsNullOrWhiteSpace(_httpClientSettings.ProxyServerAddress))
            {
                // A new WebProxy is built for each call. It carries no credentials until the
                // caller sets them.
                return new WebProxy(_httpClientSettings.ProxyServerAddress);
            }

            // Otherwise use the consolidated SystemProxy from HttpApiSystemProxyHelper
            return HttpApiSystemProxyHelper.SystemProxy;
        }

        /// <summary>
        /// Creates network credentials for proxy authentication based on settings
        /// </summary>
        /// <returns>NetworkCredential instance or null if authentication is not configured</returns>
        private NetworkCredential CreateProxyCredentials()
        {
            if (_httpClientSettings.UseProxyAuthentication)
            {
                return new NetworkCredential(_httpClientSettings.ProxyServerUserName, _httpClientSettings.ProxyServerPassword);
            }
            return null;
        }
  
        /// <summary>
        /// Configures the inner client handler with appropriate proxy and SSL settings based on platform
        /// </summary>
        private void SetupInnerClientHandler()
        {
            // Create proxy credentials if authentication is configured
            var proxyCredentials = CreateProxyCredentials();

            // Determine if we should override system proxy (desktop platforms)
            var shouldOverrideSystemProxy = _httpClientSettings.OverrideSystemProxy && !string.IsNullOrWhiteSpace(_httpClientSettings.ProxyServerAddress);

            // Android and iOS MUST use SocketsHttpHandler, not HttpClientHandler
            if (OperatingSystem.IsAndroid() || OperatingSystem.IsMacCatalyst() || OperatingSystem.IsIOS())
            {
                // Mobile platforms use SocketsHttpHandler which has proper proxy auth support
                var socketsHandler = new SocketsHttpHandler();
                
                // SSL validation for SocketsHttpHandler is done via SslOptions
                socketsHandler.SslOptions.RemoteCertificateValidationCallback = CreateServerCertificateValidationCallbackForSockets();

                // Configure proxy
                var mobileProxy = GetPreferredWebProxy();
                if (mobileProxy != null)
                {
                    socketsHandler.UseProxy = true;
                    socketsHandler.Proxy = mobileProxy;
                    
                    if (proxyCredentials != null)
                    {
                        // DefaultProxyCredentials serve any proxy that does not supply its own.
                        // Only the override WebProxy owned here gets the credentials set directly
                        // on it.
                        socketsHandler.DefaultProxyCredentials = proxyCredentials;
                        if (shouldOverrideSystemProxy)
                        {
                            mobileProxy.Credentials = proxyCredentials;
                        }
                        // Also pass the credentials to the system proxy helper
                        HttpApiSystemProxyHelper.SetProxyCredentials(proxyCredentials.UserName, proxyCredentials.Password);
                    }
                    else
                    {
                        // Clears any credentials left in a custom provider from an earlier handler
                        // that had authentication on.
                        HttpApiSystemProxyHelper.SetProxyCredentials(null, null);
                    }
                }

                InnerHandler = socketsHandler;
            }
            else
            {
                // Desktop platforms use HttpClientHandler
                var clientHandler = new HttpClientHandler();

                // Check whether we are overriding system proxy or not
                if (shouldOverrideSystemProxy)
                {
                    clientHandler.UseProxy = true;
                    // The override proxy carries the credentials itself and also as the default,
                    // so both lookup paths find them.
                    clientHandler.Proxy = new WebProxy(_httpClientSettings.ProxyServerAddress) { Credentials = proxyCredentials };
                    clientHandler.DefaultProxyCredentials = proxyCredentials;
                }
                else
                {
                    // This is either the cached provider wrapper or HttpClient.DefaultProxy,
                    // whichever SystemProxy yields at the moment the handler is built.
                    var proxy = HttpApiSystemProxyHelper.SystemProxy;
                    clientHandler.UseProxy = true;
                    clientHandler.Proxy = proxy;
                    clientHandler.DefaultProxyCredentials = proxyCredentials; // Will be null if no auth
                }

                // Configure SSL validation
                clientHandler.ServerCertificateCustomValidationCallback = CreateServerCertificateValidationHandler();

                InnerHandler = clientHandler;
            }
        }

        /// <summary>
        /// Creates a server certificate validation callback for SocketsHttpHandler (mobile platforms)
        /// </summary>
        /// <returns>A certificate validation callback for sockets-based handler</returns>
        private RemoteCertificateValidationCallback CreateServerCertificateValidationCallbackForSockets()
        {
            // Mirrors CreateServerCertificateValidationHandler for SocketsHttpHandler. Keep both
            // in step so that mobile and desktop accept the same certificates.
            return (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) =>
            {
                // Some network firewalls present substitute SSL certificates that won't be accepted by the TLS handshake.
                // This setting lets such networks skip strict certificate validation.
                if (_httpClientSettings.DisableStrictSSL == true)
                {
                    return true;
                }

                // Notify about SSL errors
                if (errors != SslPolicyErrors.None)
                {
                    OnSslCertificateError();
                }

                return errors == SslPolicyErrors.None;
            };
        }

        #endregion
    }
}
