using PelteMex.Rubicon.Interface.Javascript.JsThread;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using Update = PelteMex.Rubicon.Interface.Javascript.JsThread.Update;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using System.Threading.Tasks;
using System;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Mobile.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.Tasks;

namespace PelteMex.Rubicon.Mobile.Services;

/// <summary>
/// Holds the delegate so an object proxy can expose Callback to JavaScript.
/// </summary>
public class CallbackWrapper<T>
{
    public Func<T, Task<string>> CallbackFunc { get; set; }

    public Task<string> Callback(T arg)
    {
        // The proxy awaits the returned task, so the result string or its exception reaches the
        // invoker.
        return CallbackFunc?.Invoke(arg);
    }

    public CallbackWrapper(Func<T, Task<string>> callbackFunc)
    {
        CallbackFunc = callbackFunc;
    }
}

/// <summary>
/// Class we use to call into the JS thread
/// </summary>
public class RubiconCallback : IRubiconCallback
{
    public IObjectProxy Proxy { get; set; }

    /// <summary>
    /// Wraps the delegate in a proxy registered with the proxy services, and the proxy is what
    /// JavaScript receives.
    /// </summary>
    public static RubiconCallback CreateRubiconCallback<T>(Func<T, Task<string>> callbackFunc, IObjectProxyServices proxyServices)
    {
        var callbackWrapper = new CallbackWrapper<T>(callbackFunc);

        return new RubiconCallback
        {
            Proxy = new ObjectProxy<CallbackWrapper<T>>(proxyServices, callbackWrapper, null),
        };
    }
}
