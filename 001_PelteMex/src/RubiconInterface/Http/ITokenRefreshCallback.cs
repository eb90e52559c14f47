/*
 * Holds one asynchronous action, run to refresh a token.
 */
namespace RubiconInterface.Http;

public interface ITokenRefreshCallback
{
    Task Run();
}
