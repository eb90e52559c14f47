/*
 * Holds the optional settings of one HTTP request and adds an If-None-Match header fluently, such
 * as one built from an earlier response's ETag.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Http
{
    public class HttpRequestConfig
    {
        public string? Url { get; set; }
        public IDictionary<string, string>? Headers { get; set; }
        public IDictionary<string, string>? Params { get; set; }
        public int? Timeout { get; set; }
        public HttpResponseType? ResponseType { get; set; }
        public HttpMethod? Method { get; set; } = HttpMethod.Get;
    }

    public static class HttpRequestConfigExtensions
    {
        public static HttpRequestConfig WithIfNoneMatch(this HttpRequestConfig config, string? etag)
        {
            // A null or empty etag leaves the config untouched; otherwise Headers is created if
            // missing and any earlier If-None-Match value is replaced.
            if (!string.IsNullOrEmpty(etag))
                (config.Headers ??= new Dictionary<string, string>())["If-None-Match"] = etag;
            return config;
        }
    }
}
