/*
 * Static bridge that runs JavaScript callbacks from .NET by building calls to
 * rubicon.RubiconService functions and passing them to a stored script invoker. Parameters are
 * serialized with the stored JsonConverter. RunCallback returns the string the invoker produces.
 * RunAsyncCallback instead sends a proxied JsCallbackTracker that the script completes through
 * SetResult or SetError. SetJsCallbackContext and SetInitialized must both run before any
 * callback.
 */
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Mobile.JsConversion;
using PelteMex.Rubicon.Rubicon;
using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Mobile.Services;

public class JsCallbackContext
{
    /// <summary>
    /// All state is static, so it is shared by every caller in the process.
    /// </summary>
    public static bool Initialized { get; private set; }

    private static Func<string, Task<string>>? _jsInvoker;
    private static JsonConverter? _converter;
    private static IObjectProxyServices? _proxyServices;

    /// <summary>
    /// This does not set Initialized, so SetInitialized must also be called before the guarded
    /// methods accept calls.
    /// </summary>
    public static void SetJsCallbackContext(JsonConverter converter, Func<string, Task<string>> jsInvoker, IObjectProxyServices proxyServices)
    {
        _jsInvoker = jsInvoker;
        _converter = converter;
        _proxyServices = proxyServices;
    }

    public static void SetInitialized()
    {
        Initialized = true;
    }

    private static void ThrowIfNotInitialized()
    {
        if (!Initialized)
        {
            throw new InvalidOperationException(
                "JsCallbackContext is not initialized. Ensure SetJsCallbackContext is called before invoking callbacks.");
        }
    }

    public static async Task<TResult?> RunCallback<TResult>(string callKey, object? parameters)
    {
        var result = await RunCallback(callKey, parameters).ConfigureAwait(false);
        // The result "ok" is returned unchanged, while the quoted result "\"ok\"" goes to the
        // converter and comes back as ok. A null result also takes this branch and returns null.
        if (typeof(TResult) == typeof(string) && result?.StartsWith('"') != true)
        {
            // Results will likely not have quotes unless they are still JSON style serialized
            return (TResult)(object)result;
        }

        return _converter!.DeserializeObject<TResult>(result);
    }

    public static Task<string> RunCallback(string callKey, object? parameters = null)
    {
        ThrowIfNotInitialized();
        // Parameters are inserted into the script as serialized JSON, so the script receives them
        // as a literal argument.
        return _jsInvoker!($"rubicon.RubiconService.invokeJsCallback(\"{callKey}\", {_converter!.SerializeObject(parameters)});");
    }

    public static Task<TResult?> RunAsyncCallback<TResult>(string callKey, object? parameters)
    {
        // GetResult rethrows the tracker's own exception, so a faulted tracker faults this task
        // too. ExecuteSynchronously runs the conversion inline when the tracker completes.
        return RunAsyncCallback(callKey, parameters)
            .ContinueWith(resultTask => _converter!.DeserializeObject<TResult>(resultTask.GetAwaiter().GetResult())!, TaskContinuationOptions.ExecuteSynchronously);
    }

    public static Task<string> RunAsyncCallback(string callKey, object? parameters)
    {
        ThrowIfNotInitialized();

        var tracker = new JsCallbackTracker();
        // The tracker is wrapped in a proxy under the "jsContext" execution context so the
        // serialized argument lets the script call back into it.
        var trackerProxy = new ObjectProxy<JsCallbackTracker>(_proxyServices!, tracker, RubiconExecutionContexts.GetExecutionContext("jsContext"));

        // The invoker's own result is discarded. Only a fault is forwarded, as an
        // AggregateException, and the value comes from the tracker.
        _ = _jsInvoker!($"rubicon.RubiconService.invokeJsCallbackAsync(\"{callKey}\", {_converter!.SerializeObject(parameters)}, {_converter!.SerializeObject(trackerProxy)});")
            .ContinueWith(t => tracker.SetException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);

        return tracker.Task;
    }

    public static Task RemoveCallback(string callKey)
    {
        return _jsInvoker!("rubicon.RubiconService.removeCallback(\"" + callKey + "\")");
    }

    /// <summary>
    /// MUST be public so it's proxy-able
    /// Tracks RunAsyncCallback task completion and error
    /// </summary>
    [RubiconObjectProxyable]
    public sealed class JsCallbackTracker
    {
        /// <summary>
        /// RunContinuationsAsynchronously keeps awaiting code from running inline on the thread
        /// that calls SetResult from the script.
        /// </summary>
        private readonly TaskCompletionSource<string> _tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
        internal Task<string> Task => _tcs.Task;
        /// <summary>
        /// Throws if the task already completed, for example after an invoker fault was recorded.
        /// </summary>
        public void SetResult(string value) => _tcs.SetResult(value);
        /// <summary>
        /// The script's error object is turned into text inside a new Exception message.
        /// </summary>
        public void SetError(object? error) => SetException(new Exception("JsCallbackTracker: Error from RunAsyncCallback invokation: $" + error?.ToString()));
        internal void SetException(Exception? ex) => _tcs.TrySetException(ex!);
    }
}
