/*
 * Parameterless delegate type for HTTP client invalidation notices.
 */
namespace RubiconInterface.Http.BritezaHttpClient;

public delegate void HttpClientInvalidated( );
