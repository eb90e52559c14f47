/*
 * Adds headers to an HTTP request from client settings and returns a request message.
 */
using System.Net.Http;

namespace RubiconInterface.Http.BritezaHttpClient;

public interface IHttpApiHeaderBuilder
{
    HttpRequestMessage BuildRequestHeaders( HttpRequestMessage request, HttpApiClientSettings httpApiClientSettings );
}
