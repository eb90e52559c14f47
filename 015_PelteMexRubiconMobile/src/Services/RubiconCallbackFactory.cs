/*
 * Turns .NET delegates into callbacks that JavaScript can call. Every overload ends in
 * RubiconCallback.CreateRubiconCallback with a one-argument function that returns a task of
 * string. Return values are JSON-serialized with the injected converter, and delegates with no
 * result yield a null string. Overloads without an argument adapt to an object-typed argument that
 * they ignore.
 */
using System;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Interface.Javascript.Tasks;
using PelteMex.Rubicon.Mobile.JsConversion;

namespace PelteMex.Rubicon.Mobile.Services;

public class RubiconCallbackFactory : IRubiconCallbackFactory
{
    private readonly JsonConverter _jsonConverter;

    private readonly IObjectProxyServices _proxyServices;

    public RubiconCallbackFactory(JsonConverter jsonConverter, IObjectProxyServices proxyServices)
    {
        _jsonConverter = jsonConverter;
        _proxyServices = proxyServices;
    }

    public IRubiconCallback Create<T>(Action<T> action)
    {
        return RubiconCallback.CreateRubiconCallback<T>(o =>
        {
            action(o);
            // A synchronous action completes at once with a cached completed task.
            return TaskCache<string>.CompletedTask;
        }, _proxyServices);
    }

    public IRubiconCallback Create(Func<Task> action)
    {
        // The lambda returns a Task, so this resolves to the Func<T, Task> overload and completion
        // yields null.
        return Create<object>(_ => action());
    }

    public IRubiconCallback Create<TReturn>(Func<TReturn> action)
    {
        // A delegate with no argument goes through the two-type-parameter overload, and the
        // argument is discarded.
        return Create<object, TReturn>(_ => action());
    }

    public IRubiconCallback Create<TReturn>(Func<Task<TReturn>> action)
    {
        return Create<object, TReturn>(_ => action());
    }

    public IRubiconCallback Create<T>(Func<T, Task> action)
    {
        return RubiconCallback.CreateRubiconCallback<T>(o =>
        {
            // Completion maps to a null string, since the action returns nothing.
            return action(o).ContinueWith(t => (string) null);
        }, _proxyServices);
    }

    public IRubiconCallback Create<T, TReturn>(Func<T, TReturn> action)
    {
        return RubiconCallback.CreateRubiconCallback<T>(o =>
        {
            return Task.FromResult(_jsonConverter.SerializeObject(action(o)));
        }, _proxyServices);
    }

    public IRubiconCallback Create<T, TReturn>(Func<T, Task<TReturn>> action)
    {
        return RubiconCallback.CreateRubiconCallback<T>(o =>
        {
            // If the action's task faults, t.Result rethrows inside the continuation as
            // AggregateException, so the returned task faults too.
            return action(o).ContinueWith(t => _jsonConverter.SerializeObject(t.Result));
        }, _proxyServices);
    }
}
