/*
 * Prepares an outgoing request for the API. It always sets the User-Agent from the settings, adds
 * version and bearer headers when the URI counts as a service call, and resolves relative URIs
 * against the base URI. Subclasses override the three protected steps.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace RubiconInterface.Http.BritezaHttpClient;

public class HttpApiHeaderBuilder : IHttpApiHeaderBuilder
{
    protected virtual bool UseServiceHeaders(Uri requestUri, HttpApiClientSettings httpApiClientSettings)
    {
        if (httpApiClientSettings is null)
        {
            return false;
        }

        // Relative URIs count as service calls because BuildRequestHeaders later resolves them
        // against the base URI; absolute ones qualify only when they fall under BaseUri.
        if (!requestUri.IsAbsoluteUri)
        {
            return true;
        }

        return httpApiClientSettings.BaseUri is not null && httpApiClientSettings.BaseUri.IsBaseOf(requestUri);
    }

    protected virtual void BuildServiceCallHeaders(HttpRequestHeaders headers, HttpApiClientSettings httpApiClientSettings)
    {
        if (httpApiClientSettings is null)
        {
            return;
        }

        headers.Add("X-API-Version", httpApiClientSettings.XApiVersion);
        // An Authorization header already set by the caller is kept, so the bearer token only
        // fills the gap.
        if (httpApiClientSettings.AccessToken is not null && headers.Authorization is null)
        {
            headers.Authorization = new AuthenticationHeaderValue("Bearer", httpApiClientSettings.AccessToken);
        }
    }

    protected virtual Uri BuildServiceCallUri(Uri endpointUri, HttpApiClientSettings httpApiClientSettings)
    {
        // Uri joining keeps the base path only up to its last slash: a base path /v1/ joined with
        // items gives /v1/items, but /v1 gives /items.
        return new Uri(httpApiClientSettings.BaseUri, endpointUri);
    }

    public virtual HttpRequestMessage BuildRequestHeaders(HttpRequestMessage request, HttpApiClientSettings httpApiClientSettings)
    {
        foreach (var header in new HttpRequestMessage().Headers)
        {
            request.Headers.Add(header.Key, header.Value);
        }

        request.Headers.TryAddWithoutValidation("User-Agent", httpApiClientSettings.UserAgent);

        // The check runs on the original URI, before relative ones are rewritten below.
        if (UseServiceHeaders(request.RequestUri, httpApiClientSettings))
        {
            BuildServiceCallHeaders(request.Headers, httpApiClientSettings);
        }

        if (!request.RequestUri.IsAbsoluteUri)
        {
            request.RequestUri = BuildServiceCallUri(request.RequestUri, httpApiClientSettings);
        }

        return request;
    }
}
