namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies;

/// <summary>
/// The live proxies by instance key. Removing a proxy disposes it.
/// </summary>
public interface IObjectProxyTracker
{
    void AddProxy(IObjectProxy proxy);

    /// <summary>
    /// Null when no proxy has the key (never added, or already removed).
    /// </summary>
    IObjectProxy? GetProxy(string proxyKey);

    void RemoveProxy(string proxyKey);

    void Clear();
}
