/*
 * Injectable IJsCallbackService that forwards each call unchanged to the static JsCallbackContext,
 * so the context must already be set and initialized.
 */
using PelteMex.Rubicon.Rubicon;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Mobile.Services;

public class JsCallbackService : IJsCallbackService
{
    public async Task<TResult?> RunCallback<TResult>(string callKey, object? parameters)
    {
        return await JsCallbackContext.RunCallback<TResult>(callKey, parameters);
    }

    public Task<string> RunCallback(string callKey, object? parameters = null)
    {
        return JsCallbackContext.RunCallback(callKey, parameters);
    }

    public Task<TResult?> RunAsyncCallback<TResult>(string callKey, object? parameters)
    {
        return JsCallbackContext.RunAsyncCallback<TResult>(callKey, parameters);
    }

    public Task<string> RunAsyncCallback(string callKey, object? parameters)
    {
        // Goes through the non-generic overload, so the result string is returned raw.
        return JsCallbackContext.RunAsyncCallback(callKey, parameters);
    }

    /// <summary>
    /// Static, so it is called on the type and not through an injected instance.
    /// </summary>
    public static Task RemoveCallback(string callKey)
    {
        return JsCallbackContext.RemoveCallback(callKey);
    }
}
