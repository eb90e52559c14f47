using System.Reflection;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies;

/// <summary>
/// A .NET object the page holds by <see cref="InstanceKey"/>: its public members by name, and the
/// context its calls run on (null means the default context).
/// </summary>
public interface IObjectProxy : IDisposable
{
    string InstanceKey { get; }

    object Instance { get; }

    IExecutionContext? ExecutionContext { get; }

    IEnumerable<string> Properties { get; }

    IEnumerable<string> Events { get; }

    /// <summary>
    /// Public instance methods by name; the page only sees the names.
    /// </summary>
    IReadOnlyDictionary<string, MethodInfo[]> Methods { get; }

    /// <summary>
    /// Calls the overload that takes the given number of parameters; a returned task is awaited and
    /// its result is returned, as a proxy when its type is proxyable.
    /// </summary>
    Task<object?> InvokeMethod(string methodName, object[] parameters);

    object? InvokeGet(string propertyName);

    /// <summary>
    /// Sets the property from its page value; returns null.
    /// </summary>
    object? InvokeSet(string propertyName, object value);

    /// <summary>
    /// Attaches a handler that calls <paramref name="raiseEvent"/> with the returned key and the
    /// event's arguments each time the event fires.
    /// </summary>
    object InvokeAddEventHandler(string eventName, Func<string, object[], Task<object?>> raiseEvent);

    /// <summary>
    /// Detaches the handler added under the key; an unknown key is ignored.
    /// </summary>
    void InvokeRemoveEventHandler(string eventKey);
}
