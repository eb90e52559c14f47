/*
 * Parameterless delegate type for HTTP service error notices.
 */
namespace RubiconInterface.Http.BritezaHttpClient;

public delegate void HttpServiceErrorEvent( );
