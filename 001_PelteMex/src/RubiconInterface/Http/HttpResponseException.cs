using System.Net;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace RubiconInterface.Http;

/// <summary>
/// An HTTP exception that also carries the response body, when there was one.
/// </summary>
/// <remarks>
/// HttpRequestException only surfaces the status code and reason phrase of a failed response,
/// so anything the server says about why a request failed (validation details, a conflicting
/// record) has to be read off the response separately.
/// </remarks>
public sealed class HttpResponseException : Exception {
	/// <summary>
	/// How much of a response body to keep, so a large or hostile response can't bloat the
	/// exception and whatever logs or reports it.
	/// </summary>
	internal const int MaxBodyLength = 1000;

	public HttpStatusCode StatusCode { get; }

	public string? StatusText { get; }

	/// <summary>The response body, or <see langword="null"/> when the response had none.</summary>
	public string? Body { get; }

	public HttpResponseException(Exception innerException, HttpResponseMessage? response, string? body = null, ILogger? logger = null) : base(response?.ReasonPhrase ?? innerException.Message, innerException) {
		// Zero stands for no response, as when the request failed before any reply.
		Data.Add("code", (int?)response?.StatusCode ?? 0);

		if (response is not null) {
			StatusCode = response.StatusCode;
			StatusText = response.ReasonPhrase;
			// The whole body is still parsed below; only the kept copy is truncated.
			Body = Truncate(body);

			Dictionary<string, object?>? data = null;

			if (!string.IsNullOrEmpty(body)) {
				// Only a body that looks like a JSON object is parsed; arrays, plain text and HTML
				// go under "body".
				if (body.TrimStart().StartsWith('{')) {
					try {
						data = JsonConvert.DeserializeObject<Dictionary<string, object?>>(body);
					} catch (JsonException e) {
						logger?.LogDebug(e, "Failed to deserialize {StatusCode} response body from {RequestUri}, using raw string instead.", response.StatusCode, response.RequestMessage?.RequestUri);
					}
				}

				// Also used when the body parses to JSON null, so data is null only for an empty
				// body.
				data ??= new() { { "body", Body } };
			}

			Data.Add("response", new Dictionary<string, object?> {
				{ "status", (int)response.StatusCode },
				{ "statusText", response.ReasonPhrase },
				{ "data", data }
			});
		}
	}

	private static string? Truncate(string? body) =>
		body is null || body.Length <= MaxBodyLength ? body : body[..MaxBodyLength] + "… (truncated)";
}
