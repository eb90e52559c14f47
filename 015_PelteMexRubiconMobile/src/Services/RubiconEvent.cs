/*
 * Implements an event that JavaScript code subscribes to. A proxied RegisterWrapper lets the
 * JavaScript side add and remove handler ids in a shared concurrent dictionary. Raising the event
 * runs each registered callback with the argument and deserializes each reply back into that same
 * object, so handlers can change its fields for the raiser. Dispose removes the proxy and starts
 * removal of every registered callback.
 */
using PelteMex.Rubicon.Interface.Javascript.JsThread;
using System;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Rubicon;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using PelteMex.Rubicon.Mobile.JsConversion;
using System.Linq;

namespace PelteMex.Rubicon.Mobile.Services;

class RubiconEvent
{
    public IObjectProxy Proxy { get; set; }
}

class RubiconEvent<TEvent> : RubiconEvent, IRubiconEvent<TEvent> where TEvent : class
{
    private readonly JsonConverter _jsonConverter;

    private readonly IObjectProxyServices _objectProxyServices;

    private bool _disposed;

    /// <summary>
    /// Wraps the event's handler dictionary for the proxy. The id is both key and value, and TryAdd
    /// ignores a duplicate registration.
    /// </summary>
    private class RegisterWrapper
    {
        private readonly ConcurrentDictionary<string, string> _handlers;

        public RegisterWrapper(ConcurrentDictionary<string, string> handlers)
        {
            _handlers = handlers;
        }

        public void RegisterHandler(string eventId)
        {
            _handlers.TryAdd(eventId, eventId);
        }

        public void RemoveHandler(string eventId)
        {
            _handlers.TryRemove(eventId, out _);
        }
    }

    /// <summary>
    /// This dictionary is shared with RegisterWrapper, so registrations made through the proxy are
    /// seen here.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _handlers = new();

    public RubiconEvent(JsonConverter jsonConverter, IObjectProxyServices objectProxyServices)
    {
        _jsonConverter = jsonConverter;
        _objectProxyServices = objectProxyServices;
        Proxy = new ObjectProxy<RegisterWrapper>(objectProxyServices, new RegisterWrapper(_handlers), null);
    }

    public void Dispose()
    {
        // Repeat calls do nothing.
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        _objectProxyServices.ProxyTracker.RemoveProxy(Proxy.InstanceKey);

        using var handlersToRemove = _handlers.Values.GetEnumerator();
        while (handlersToRemove.MoveNext())
        {
            var handler = handlersToRemove.Current;
            // Each removal starts on the thread pool and is not awaited, so Dispose can return
            // before the callbacks are gone.
            Task.Run(() =>
            {
                return JsCallbackContext.RemoveCallback(handler);
            });

            // ConcurrentDictionary.Values is a snapshot, so removing entries while enumerating it
            // is allowed.
            _handlers.TryRemove(handler, out _);
        }
    }

    public async Task RaiseAsync(TEvent param)
    {
        // ToList takes a copy, so registrations made during raising don't affect this pass.
        // Handlers run one after another, each awaited.
        foreach (var handler in _handlers.Values.ToList())
        {
            var result = await JsCallbackContext.RunCallback(handler, param);
            // The reply is merged into param in place, so with two handlers the second receives
            // the first's changes.
            _jsonConverter.DeserializeObject<TEvent>(result, param);
        }
    }

    public void RaiseSync(TEvent param)
    {
        foreach (var handler in _handlers.Values.ToList())
        {
            // Blocks on each reply through Result, with the same order and merging as RaiseAsync.
            var result = JsCallbackContext.RunCallback(handler, param).Result;
            _jsonConverter.DeserializeObject<TEvent>(result, param);
        }
    }
}
