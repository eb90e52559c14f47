/*
 * Delegate carrying one bool, invalidateNow, for HTTP client settings invalidation notices.
 */
namespace RubiconInterface.Http.BritezaHttpClient;

public delegate void HttpClientSettingsInvalidated( bool invalidateNow );
