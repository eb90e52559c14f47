/*
 * Holds the live proxies by instance key. An unknown key looks up as null, and each proxy taken
 * out, by RemoveProxy or by Clear, is disposed.
 */
using System.Collections.Concurrent;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;

namespace PelteMex.Rubicon.Mobile.ObjectProxies;

public class ObjectProxyTracker : IObjectProxyTracker
{
    private readonly ConcurrentDictionary<string, IObjectProxy> _proxies = new();

    public void AddProxy(IObjectProxy proxy)
    {
        // A proxy added under a key already held replaces the old one without disposing it.
        _proxies[proxy.InstanceKey] = proxy;
    }

    public IObjectProxy? GetProxy(string proxyKey)
    {
        return _proxies.TryGetValue(proxyKey, out var proxy) ? proxy : null;
    }

    public void RemoveProxy(string proxyKey)
    {
        if (_proxies.TryRemove(proxyKey, out var proxy))
            proxy.Dispose();
    }

    public void Clear()
    {
        foreach (var proxyKey in _proxies.Keys)
            RemoveProxy(proxyKey);
    }
}
