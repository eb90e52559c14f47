/*
 * Looks up the proxy for a destination, which may be null, checks bypass, and stores credentials
 * for credentialed lookups.
 */
namespace RubiconInterface.Http.BritezaHttpClient;

public interface ISystemProxyProvider
{
    Uri? GetProxyForUri( Uri destination );

    bool IsBypassed( Uri destination );
    
    void SetProxyCredentials( string? username, string? password );

    Uri? GetProxyWithCredentials( Uri destination );
}
