using Common.NetStandard;
using PelteMex.Rubicon.Rubicon;
using RubiconInterface.Http.BritezaHttpClient;
using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Infrastructure
{
    /// <summary>
    /// Central network environment: proxy/SSL/token state shared by all HTTP API clients.
    /// </summary>
    public class RubiconNetworkSettingsStore : HttpApiClientSettings, IAccessTokenStatus
    {
        // overrides RetryBaseDelay when set
        private readonly TimeSpan? _retryBaseDelayOverride;
        public RubiconNetworkSettingsStore(IProductInfo productInfo) : base(productInfo) { }
        internal RubiconNetworkSettingsStore(IProductInfo productInfo, TimeSpan? retryBaseDelay) : this(productInfo) => _retryBaseDelayOverride = retryBaseDelay;

        /// <summary>
        /// Lets internal callers set a shorter retry delay; otherwise the 500 ms default applies.
        /// </summary>
        internal TimeSpan BaseDelay => _retryBaseDelayOverride ?? RetryBaseDelay;

        public Uri? InstanceUri { get; set; }

        /// <summary>
        /// Ready once either the instance URI or the base URI is set.
        /// </summary>
        public bool IsInitialized => (InstanceUri ?? BaseUri) != null;

        /// <summary>
        /// The instance URI, when set, takes precedence over the base URI from SetApiConfig.
        /// </summary>
        public Uri? GetBaseAddress()
        {
            return InstanceUri ?? BaseUri;
        }

        public Uri GetUri(string relativeUrl)
        {
            // Throws until one of the two URIs is set. Uri combination rules apply: a relative URL
            // starting with '/' replaces the whole base path.
            return new Uri(GetBaseAddress() ?? throw new InvalidOperationException("Cannot build uri before SetApiConfig is called."), relativeUrl);
        }

        public bool IsApiRequest(Uri requestUri)
        {
            // relative uris are always api requests (since they have no base uri), absolute uris are api requests if they are relative to the base uri or instance uri
            if (!requestUri.IsAbsoluteUri)
                return true;

            if (InstanceUri != null && InstanceUri.IsBaseOf(requestUri))
                return true;

            return BaseUri != null && BaseUri.IsBaseOf(requestUri);
        }

        public void SetStudentLogin(StudentLogin studentLogin)
        {
            StudentLogin = studentLogin;
        }

        public event EventHandler? AccessTokenAvailabilityChanged;

        // Tracked so WasRefreshedRecently (below) can check whether an ongoing refresh actually stored a new token.
        private DateTime _lastTokenRefresh = DateTime.MinValue;

        /// <summary>
        /// The state is captured before base.SetTokens so the event fires only when the token goes
        /// between present and absent, and a new token counts as refreshed only when a refresh was
        /// in flight.
        /// </summary>
        public override void SetTokens(string? accessToken, string? refreshToken)
        {
            bool wasOngoing = RefreshGate.IsPending;
            bool hadToken = HasAccessToken;
            base.SetTokens(accessToken, refreshToken);
            if (hadToken != HasAccessToken)
                AccessTokenAvailabilityChanged?.Invoke(this, EventArgs.Empty);
            // Clearing the token resets the refresh time, so WasRefreshedRecently turns false
            // right away.
            if (accessToken == null)
                _lastTokenRefresh = DateTime.MinValue;
            else if (wasOngoing)
                _lastTokenRefresh = DateTime.UtcNow;
        }

        public bool HasAccessToken => !string.IsNullOrEmpty(AccessToken);

        internal TokenRefreshGate RefreshGate { get; } = new TokenRefreshGate();
        /// <summary>
        /// Kept short so a request does not run into its own timeout while waiting; after 5 s it
        /// goes on with the old token.
        /// </summary>
        internal TimeSpan TokenRefreshTimeout { get; set; } = TimeSpan.FromSeconds(5); // how long a request waits on an ongoing refresh before continuing with whatever it has
        public async Task<string?> GetAccessToken()
        {
            // Every caller of this API needs the token, so always wait for an ongoing refresh.
            await RefreshGate.WaitAsync(TokenRefreshTimeout).ConfigureAwait(false);
            return AccessToken;
        }

        // token refreshed within the last minute
        internal bool WasRefreshedRecently => AccessToken != null && _lastTokenRefresh > DateTime.UtcNow.AddMinutes(-1);

        /// <summary>
        /// Tells a caller whether retrying with the current token is worthwhile after waiting for a
        /// refresh.
        /// </summary>
        public async Task<bool> WaitForOngoingRefresh()
        {
            await RefreshGate.WaitAsync(TokenRefreshTimeout).ConfigureAwait(false);
            return WasRefreshedRecently;
        }

        private static readonly TimeSpan RetryBaseDelay = TimeSpan.FromMilliseconds(500);

        public StudentLogin? StudentLogin { get; private set; }
    }
}
