using System;
using System.Net;
using System.Net.Http;
using Microsoft.Extensions.Logging;

namespace RubiconInterface.Http.BritezaHttpClient
{
    /// <summary>
    /// Platform-agnostic system proxy helper that uses System.Net.Http.HttpClient.DefaultProxy.
    /// Applications can set a custom proxy provider via SetProxyProvider for advanced scenarios.
    /// </summary>
    public static class HttpApiSystemProxyHelper
    {        
        /// <summary>
        /// volatile so that a provider or cache set on one thread is seen by readers on others.
        /// </summary>
        private static volatile ISystemProxyProvider _customProxyProvider;
        private static volatile System.Net.IWebProxy _cachedProxy;
        
        /// <summary>
        /// Sets a custom proxy provider for specific platforms that need enhanced proxy handling
        /// </summary>
        /// <param name="provider">Platform-specific proxy provider</param>
        public static void SetProxyProvider(ISystemProxyProvider provider)
        {
            _customProxyProvider = provider;
            // Handlers built earlier keep their old proxy. The new provider takes effect only when
            // a client is rebuilt.
            _cachedProxy = null; // Reset cache to use new provider
        }
        
        /// <summary>
        /// Sets proxy authentication credentials. This is useful for platforms that use custom proxy providers.
        /// </summary>
        /// <param name="username">The proxy username</param>
        /// <param name="password">The proxy password</param>
        public static void SetProxyCredentials(string username, string password)
        {
            // Pass credentials to the custom provider if available
            if (_customProxyProvider != null)
            {
                // Without a custom provider the credentials go nowhere from here.
                // HttpClient.DefaultProxy gets them only through handler settings.
                _customProxyProvider.SetProxyCredentials(username, password);
            }
        }
        
        /// <summary>
        /// Gets the preferred proxy configuration.
        /// Uses the custom ISystemProxyProvider when one has been set,
        /// otherwise HttpClient.DefaultProxy.
        /// </summary>
        public static IWebProxy SystemProxy
        {
            get
            {
                // Return cached proxy if available
                if (_cachedProxy != null)
                {
                    // Only the provider wrapper is cached. With no provider, DefaultProxy is read
                    // on every call.
                    return _cachedProxy;
                }
                
                // Use custom provider if set
                if (_customProxyProvider != null)
                {
                    _cachedProxy = new SystemProxyWrapper(_customProxyProvider);
                    return _cachedProxy;
                }
                
                // Default: use HttpClient's built-in proxy detection
                return HttpClient.DefaultProxy;
            }
        }
        
        /// <summary>
        /// Gets the current system proxy URL for caching purposes.
        /// </summary>
        /// <param name="proxyUri">The URI to check proxy for (defaults to a fixed website)</param>
        /// <returns>The proxy URL or null if no proxy is configured</returns>
        public static string GetSystemDefaultProxyAddress(Uri proxyUri = null)
        {
            try
            {
                if (proxyUri == null)
                {
                    // When no URI is given, a fixed probe address stands in as the destination.
                    proxyUri = new Uri("https://www.vendor.example");
                }

                var proxy = SystemProxy;
                var proxyFromProxy = proxy.GetProxy(proxyUri);

                // Only return if actual proxy (not same as destination)
                if (!proxyUri.Equals(proxyFromProxy))
                {
                    // A null result from GetProxy also yields null.
                    return proxyFromProxy?.ToString();
                }
            }
            catch (Exception)
            {
                // Silently return null if no proxy is configured
            }

            // Any exception from the proxy lookup is swallowed and reported as null, the same as
            // having no proxy.
            return null;
        }
    }
    
    /// <summary>
    /// Wrapper to make ISystemProxyProvider compatible with IWebProxy interface
    /// </summary>
    internal class SystemProxyWrapper : System.Net.IWebProxy
    {
        private readonly ISystemProxyProvider _provider;
        
        public System.Net.ICredentials Credentials { get; set; }

        public SystemProxyWrapper(ISystemProxyProvider provider)
        {
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        public Uri GetProxy(Uri destination)
        {
            // Credentials reach the provider only through
            // HttpApiSystemProxyHelper.SetProxyCredentials, and the provider applies them here.
            return _provider.GetProxyWithCredentials(destination);
        }

        public bool IsBypassed(Uri host)
        {
            return _provider.IsBypassed(host);
        }
    }
}
