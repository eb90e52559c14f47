/*
 * Runs keyed callbacks with a parameter object, in plain and async variants, returning a typed
 * result or a string.
 */
namespace PelteMex.Rubicon.Rubicon;

public interface IJsCallbackService
{
    Task<TResult> RunCallback<TResult>(string callKey, object parameters);

    Task<string> RunCallback(string callKey, object parameters = null);

    Task<TResult> RunAsyncCallback<TResult>(string callKey, object parameters);

    Task<string> RunAsyncCallback(string callKey, object parameters);
}
