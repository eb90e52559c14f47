/*
 * Carries a typed HTTP response (status, status text, optional body and headers), with a helper
 * that reads the ETag header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace PelteMex.Rubicon.Http
{
    public class HttpResponse<T>
    {
        public required int Status { get; init; }
        public required string StatusText { get; init; }
        public T? Data { get; set; }
        public IDictionary<string, string>? Headers { get; set; }
    }

    public static class HttpResponseExtensions
    {
        /// <summary>
        /// Matches the header name case-insensitively; a missing response, header map or header
        /// yields null.
        /// </summary>
        public static string? GetETag<T>(this HttpResponse<T>? response) =>
            response?.Headers?.FirstOrDefault(h => string.Equals(h.Key, "ETag", StringComparison.OrdinalIgnoreCase)).Value;
    }
}
