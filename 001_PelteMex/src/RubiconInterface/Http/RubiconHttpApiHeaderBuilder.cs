/*
 * Extends the header builder for the Rubicon settings store. That store decides which requests are
 * API calls, and session and institution headers follow the base headers when a student login has
 * a session. Relative URIs resolve against the instance URI when one is set, otherwise against the
 * base URI. Other settings types get the base behaviour.
 */
namespace RubiconInterface.Http;

public class RubiconHttpApiHeaderBuilder : BritezaHttpClient.HttpApiHeaderBuilder
{
    private const string SessionToken = "sessionToken";
    private const string InstitutionKey = "institutionKey";
    
    protected override bool UseServiceHeaders(Uri requestUri, BritezaHttpClient.HttpApiClientSettings httpApiClientSettings)
    {
        if (httpApiClientSettings is PelteMex.Rubicon.Infrastructure.RubiconNetworkSettingsStore rn)
        {
            return rn.IsApiRequest(requestUri);
        }
        
        return base.UseServiceHeaders(requestUri, httpApiClientSettings);
    }

    protected override void BuildServiceCallHeaders(System.Net.Http.Headers.HttpRequestHeaders headers, BritezaHttpClient.HttpApiClientSettings httpApiClientSettings)
    {
        if (httpApiClientSettings is null)
        {
            return;
        }
                
        base.BuildServiceCallHeaders(headers, httpApiClientSettings);
        
        // Session headers need the Rubicon store; plain settings stop after the version and bearer
        // headers.
        if (httpApiClientSettings is not PelteMex.Rubicon.Infrastructure.RubiconNetworkSettingsStore rn)
        {
            return;
        }

        if (rn.StudentLogin?.SessionId is null)
        {
            return;
        }
        
        var rawHeaderValue = rn.StudentLogin?.InstitutionId;
        // Both headers are added together, and only when neither exists yet, since Add on an
        // existing name appends a second value.
        if (rawHeaderValue is not null 
            && !headers.Contains(SessionToken) 
            && !headers.Contains(InstitutionKey))
        {
            headers.Add(SessionToken, rn.StudentLogin.SessionId);
            headers.Add(InstitutionKey, rn.StudentLogin.InstitutionId);
        }
    }

    protected override Uri BuildServiceCallUri(Uri endpointUri, BritezaHttpClient.HttpApiClientSettings httpApiClientSettings)
    {
        if (httpApiClientSettings is not PelteMex.Rubicon.Infrastructure.RubiconNetworkSettingsStore rn)
        {
            return base.BuildServiceCallUri(endpointUri, httpApiClientSettings);
        }

        // InstanceUri takes precedence over BaseUri whenever it is set.
        return rn?.InstanceUri is null ? new Uri(rn!.BaseUri, endpointUri) : new Uri(rn.InstanceUri, endpointUri);
    }
}
