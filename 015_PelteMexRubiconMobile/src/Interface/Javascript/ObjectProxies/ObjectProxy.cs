/*
 * Lets the page work with .NET objects through reflection. The static helpers find a proxy type
 * from assembly and type names, and decide whether a value sent back to the page becomes a new
 * proxy or stays a plain value. Each ObjectProxy<T> reads the member tables of its object's
 * runtime type from ObjectAccessor, gets a new GUID key and adds itself to the shared tracker.
 * Method calls bind an overload, await a returned task and convert the result. Page event handlers
 * are stored by a key of their own, so they can be detached one at a time or all together on
 * Dispose.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Autofac;
using Microsoft.Extensions.Logging;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Mobile.ObjectAccessors;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies;

public static class ObjectProxy
{
    /// <summary>
    /// The proxy type that constructs an object of the named type; an unknown assembly or type
    /// throws.
    /// </summary>
    public static Type GetProxyType(string assemblyName, string typeName)
    {
        // The closed generic type matters for the scope-taking constructor, which builds an object
        // of typeof(T).
        var type = Assembly.Load(new AssemblyName(assemblyName)).GetType(typeName, throwOnError: true)!;
        return typeof(ObjectProxy<>).MakeGenericType(type);
    }

    public static IObjectProxy CreateProxyForObject(IObjectProxyServices services, object target, IExecutionContext? executionContext = null)
    {
        // Any existing object fits ObjectProxy<object>, because members come from the runtime
        // type. This proxy does not own the object.
        return new ObjectProxy<object>(services, target, executionContext);
    }

    /// <summary>
    /// A value whose class or one of whose interfaces is marked [RubiconObjectProxyable] goes to the
    /// page as a new proxy; anything else goes as its value.
    /// </summary>
    internal static object? ToPageValue(IObjectProxyServices services, object? value, IExecutionContext? executionContext)
    {
        // A proxy passes through as it is, so it is never wrapped a second time.
        if (value is null or IObjectProxy)
            return value;

        var type = value.GetType();
        // The class check includes base classes. GetInterfaces already lists inherited interfaces,
        // so each one is checked only for its own attribute.
        var proxyable = type.IsDefined(typeof(RubiconObjectProxyableAttribute), true)
            || type.GetInterfaces().Any(i => i.IsDefined(typeof(RubiconObjectProxyableAttribute), false));
        // Each call makes a new proxy with a new key, so returning the same object twice gives the
        // page two proxies.
        return proxyable ? CreateProxyForObject(services, value, executionContext) : value;
    }
}

/// <summary>
/// Proxy for one object. Built by the page (assembly and type name) it constructs its object and
/// owns it; built around an existing object it does not. Either way it joins the tracker.
/// </summary>
public class ObjectProxy<T> : IObjectProxy
{
    private readonly IObjectProxyServices _services;
    private readonly ObjectAccessor.TypeMembers _members;
    private readonly bool _ownsInstance;
    /// <summary>
    /// Keyed by the event key handed to the page, so a handler can be found and detached again.
    /// </summary>
    private readonly ConcurrentDictionary<string, (EventInfo Event, Delegate Handler)> _handlers = new();

    public ObjectProxy(IObjectProxyServices services, T instance, IExecutionContext? executionContext)
        : this(services, instance!, executionContext, false)
    {
    }

    public ObjectProxy(IObjectProxyServices services, ILifetimeScope scope, object[] parameters, IExecutionContext executionContext)
        : this(services, services.ObjectAccessor.Construct(typeof(T), scope, parameters, services.ParameterConverter, out var owned), executionContext, owned)
    {
    }

    private ObjectProxy(IObjectProxyServices services, object instance, IExecutionContext? executionContext, bool ownsInstance)
    {
        _services = services;
        Instance = instance ?? throw new ArgumentNullException(nameof(instance));
        ExecutionContext = executionContext;
        _ownsInstance = ownsInstance;
        // Members come from the runtime type, not from T, so ObjectProxy<object> still sees the
        // real members.
        _members = services.ObjectAccessor.GetMembers(instance.GetType());
        // Added last, after the instance and members are set, because the tracker hands out this
        // proxy by its key.
        services.ProxyTracker.AddProxy(this);
    }

    public string InstanceKey { get; } = Guid.NewGuid().ToString();

    public object Instance { get; }

    public IExecutionContext? ExecutionContext { get; }

    public IEnumerable<string> Properties => _members.Properties.Keys;

    public IEnumerable<string> Events => _members.Events.Keys;

    public IReadOnlyDictionary<string, MethodInfo[]> Methods => _members.Methods;

    public async Task<object?> InvokeMethod(string methodName, object[] parameters)
    {
        if (!_members.Methods.TryGetValue(methodName, out var overloads))
            throw new MissingMethodException(Instance.GetType().FullName, methodName);

        // BindMethod chooses the overload and converts the page's arguments to its parameter
        // types.
        var (method, args) = _services.ObjectAccessor.BindMethod(overloads, parameters, _services.ParameterConverter);
        // DoNotWrapExceptions lets the method's own exception reach the caller instead of a
        // TargetInvocationException.
        var result = method.Invoke(Instance, BindingFlags.DoNotWrapExceptions, null, args, null);
        if (result is Task task)
        {
            await task.ConfigureAwait(false);
            // The result is read from the declared return type. A method declared as Task<int>
            // yields its boxed int, while one declared as plain Task yields null even if it
            // returns a Task<int>.
            result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty(nameof(Task<object>.Result))!.GetValue(task) : null;
        }

        return ObjectProxy.ToPageValue(_services, result, ExecutionContext);
    }

    public object? InvokeGet(string propertyName)
    {
        var value = GetProperty(propertyName).GetValue(Instance, BindingFlags.DoNotWrapExceptions, null, null, null);
        return ObjectProxy.ToPageValue(_services, value, ExecutionContext);
    }

    public object? InvokeSet(string propertyName, object value)
    {
        var property = GetProperty(propertyName);
        // The page value is converted to the property's type before it is set.
        property.SetValue(Instance, _services.ParameterConverter.ConvertParameter(value, property.PropertyType), BindingFlags.DoNotWrapExceptions, null, null, null);
        return null;
    }

    public object InvokeAddEventHandler(string eventName, Func<string, object[], Task<object?>> raiseEvent)
    {
        if (!_members.Events.TryGetValue(eventName, out var eventInfo))
            throw new MissingMemberException(Instance.GetType().FullName, eventName);

        // Each attach gets its own key, so one event can carry several page handlers.
        var eventKey = Guid.NewGuid().ToString();
        var handler = ObjectAccessor.CreateEventHandler(eventInfo.EventHandlerType!, args => RaiseEvent(raiseEvent, eventKey, args));
        eventInfo.AddEventHandler(Instance, handler);
        // Stored only after AddEventHandler succeeds, so a failed attach leaves no entry behind.
        _handlers[eventKey] = (eventInfo, handler);
        return eventKey;
    }

    public void InvokeRemoveEventHandler(string eventKey)
    {
        if (_handlers.TryRemove(eventKey, out var entry))
            entry.Event.RemoveEventHandler(Instance, entry.Handler);
    }

    /// <summary>
    /// Detaches every page handler and disposes the object when this proxy constructed it.
    /// </summary>
    public void Dispose()
    {
        // ConcurrentDictionary.Keys is a snapshot, so removing entries inside the loop is allowed.
        foreach (var eventKey in _handlers.Keys)
            InvokeRemoveEventHandler(eventKey);

        if (_ownsInstance)
            (Instance as IDisposable)?.Dispose();
    }

    private PropertyInfo GetProperty(string propertyName)
    {
        return _members.Properties.TryGetValue(propertyName, out var property)
            ? property
            : throw new MissingMemberException(Instance.GetType().FullName, propertyName);
    }

    /// <summary>
    /// The event's source does not wait for the page; a failed call is logged.
    /// </summary>
    private Task RaiseEvent(Func<string, object[], Task<object?>> raiseEvent, string eventKey, object[] args)
    {
        // The continuation runs only when the page call fails, and it logs the failure.
        return raiseEvent(eventKey, args).ContinueWith(
            t => _services.Logger.LogError(t.Exception, "Raising event {EventKey} on {Type} failed", eventKey, Instance.GetType().Name),
            TaskContinuationOptions.OnlyOnFaulted);
    }
}
