/*
 * Standard HTTP request methods, listed in alphabetical order.
 */
namespace PelteMex.Rubicon.Http;

public enum HttpMethod
{
	Delete,
	Get,
	Head,
	Options,
	Patch,
	Post,
	Put
}
