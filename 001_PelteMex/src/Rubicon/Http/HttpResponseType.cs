/*
 * Expected response body formats: binary, JSON or text.
 */
namespace PelteMex.Rubicon.Http;

public enum HttpResponseType
{
	Binary,
	Json,
	Text
}
