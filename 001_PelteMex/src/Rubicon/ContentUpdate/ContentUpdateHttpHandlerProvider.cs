/*
 * Hands out HTTP message handlers for content-update traffic and turns invalidation of the shared
 * HTTP client settings into a parameterless SettingsChanged event. Every handler is built from the
 * same settings object, sends no service headers, and forwards its proxy-authentication and
 * SSL-certificate errors to the two stored delegates. One lock guards the disposed flag. After
 * disposal, CreateHandler throws and settings invalidations are no longer relayed.
 */
using Common.NetStandard.Resources;
using RubiconInterface.Http;
using RubiconInterface.Http.BritezaHttpClient;

namespace PelteMex.Rubicon.ContentUpdate;

public sealed class ContentUpdateHttpHandlerProvider : IContentUpdateHttpHandlerProvider, IDisposable
{
    private readonly HttpApiClientSettings _settings;
    private readonly HttpServiceErrorEvent _reportProxyAuthenticationError;
    private readonly HttpServiceErrorEvent _reportSslCertificateError;

    /// <summary>
    /// Wraps the HttpService report methods as delegates; the internal constructor below takes the
    /// delegates directly.
    /// </summary>
    public ContentUpdateHttpHandlerProvider(HttpApiClientSettings settings, HttpService httpService) :
        this(
            settings,
            new HttpServiceErrorEvent(httpService.ReportProxyAuthenticationError),
            new HttpServiceErrorEvent(httpService.ReportSslCertificateError))
    { }

    /// <summary>
    /// Guards _disposed so creation, disposal and event relay see a consistent state.
    /// </summary>
    private readonly object _gate = new();

    internal ContentUpdateHttpHandlerProvider(HttpApiClientSettings settings,
           HttpServiceErrorEvent reportProxyAuthenticationError, HttpServiceErrorEvent reportSslCertificateError)
    {
        _settings = settings;
        _reportProxyAuthenticationError = reportProxyAuthenticationError;
        _reportSslCertificateError = reportSslCertificateError;

        // This subscription keeps the provider reachable from the settings object until Dispose
        // removes it.
        _settings.HttpClientSettingsInvalidatedEvent += OnSettingsChanged;
    }

    public event Action? SettingsChanged;

    public HttpMessageHandler CreateHandler()
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);

            var handler = new HttpApiMessageHandler(_settings, new AnonymousContentHeaderBuilder());

            handler.ProxyAuthenticationError += _reportProxyAuthenticationError;
            handler.SSLCertificateError += _reportSslCertificateError;

            return handler;
        }
    }

    private sealed class AnonymousContentHeaderBuilder : HttpApiHeaderBuilder
    {
        /// <summary>
        /// Returning false for every URI means no request sent through these handlers carries
        /// service headers.
        /// </summary>
        protected override bool UseServiceHeaders(Uri requestUri, HttpApiClientSettings httpApiClientSettings) => false;
    }
    private bool _disposed;


    public void Dispose()
    {
        lock (_gate)
        {
            // A repeated Dispose returns here, so the unsubscribe runs only once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _settings.HttpClientSettingsInvalidatedEvent -= OnSettingsChanged;
        }
    }

    /// <summary>
    /// The bool carried by the settings event is ignored.
    /// </summary>
    private void OnSettingsChanged(bool _)
    {
        Action? handlers;
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            // The delegate is copied under the lock and invoked outside it, so subscriber code
            // doesn't hold the gate; a Dispose racing after the copy can still see one last
            // invocation.
            handlers = SettingsChanged;
        }

        handlers?.Invoke();
    }
}
