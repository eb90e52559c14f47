using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using Autofac;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;

namespace PelteMex.Rubicon.Mobile.ObjectAccessors;

/// <summary>
/// Reflection over the objects the page uses: their public instance members by name, building an
/// object from the scope and page parameters, choosing a method overload, and event handlers.
/// </summary>
public class ObjectAccessor
{
    public sealed record TypeMembers(
        IReadOnlyDictionary<string, MethodInfo[]> Methods,
        IReadOnlyDictionary<string, PropertyInfo> Properties,
        IReadOnlyDictionary<string, EventInfo> Events);

    private readonly ConcurrentDictionary<Type, TypeMembers> _members = new();

    /// <summary>
    /// Methods of System.Object, property and event accessors and open generic methods are left
    /// out; a member hidden with 'new' is seen in its most derived form.
    /// </summary>
    public TypeMembers GetMembers(Type type)
    {
        return _members.GetOrAdd(type, static t =>
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            var methods = t.GetMethods(flags)
                .Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition && m.DeclaringType != typeof(object))
                .GroupBy(m => m.Name)
                .ToDictionary(g => g.Key, g => g.ToArray());
            var properties = new Dictionary<string, PropertyInfo>();
            foreach (var property in t.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0).OrderByDescending(p => Depth(p.DeclaringType)))
                properties.TryAdd(property.Name, property);
            var events = new Dictionary<string, EventInfo>();
            foreach (var ev in t.GetEvents(flags).OrderByDescending(e => Depth(e.DeclaringType)))
                events.TryAdd(ev.Name, ev);
            return new TypeMembers(methods, properties, events);
        });
    }

    /// <summary>
    /// A type registered in the scope and given no parameters is resolved from it (the scope owns
    /// it). Otherwise the public constructor with the most parameters that can be filled is called:
    /// each parameter comes from the scope when its type is registered there, else from the next page
    /// parameter, else from its default value; every page parameter must be used.
    /// </summary>
    public object Construct(Type type, ILifetimeScope scope, object[] parameters, IParameterConverter converter, out bool owned)
    {
        owned = false;
        if (parameters.Length == 0 && scope.IsRegistered(type))
            return scope.Resolve(type);

        owned = true;
        foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
        {
            var ctorParameters = ctor.GetParameters();
            var fromScope = ctorParameters.Select(p => scope.IsRegistered(p.ParameterType)).ToArray();
            var pageCount = fromScope.Count(registered => !registered);
            var required = ctorParameters.Where((p, i) => !fromScope[i] && !p.HasDefaultValue).Count();
            if (parameters.Length > pageCount || parameters.Length < required)
                continue;

            var args = new object?[ctorParameters.Length];
            var next = 0;
            for (var i = 0; i < args.Length; i++)
            {
                args[i] = fromScope[i] ? scope.Resolve(ctorParameters[i].ParameterType)
                    : next < parameters.Length ? converter.ConvertParameter(parameters[next++], ctorParameters[i].ParameterType)
                    : ctorParameters[i].DefaultValue;
            }

            return ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        throw new MissingMethodException($"No public constructor of '{type.FullName}' can be built from the scope and {parameters.Length} parameter(s).");
    }

    /// <summary>
    /// Takes the first overload, those of exactly this many parameters first, that accepts this many
    /// parameters and whose parameters convert; parameters left out take their default values.
    /// </summary>
    public (MethodInfo Method, object?[] Args) BindMethod(MethodInfo[] overloads, object[] parameters, IParameterConverter converter)
    {
        Exception? conversionError = null;
        foreach (var method in overloads.OrderBy(m => m.GetParameters().Length != parameters.Length))
        {
            var methodParameters = method.GetParameters();
            if (parameters.Length > methodParameters.Length || parameters.Length < methodParameters.Count(p => !p.HasDefaultValue))
                continue;

            try
            {
                var args = methodParameters
                    .Select((p, i) => i < parameters.Length ? converter.ConvertParameter(parameters[i], p.ParameterType) : p.DefaultValue)
                    .ToArray();
                return (method, args);
            }
            catch (Exception ex)
            {
                conversionError = ex;
            }
        }

        throw conversionError ?? new MissingMethodException(
            $"'{overloads[0].DeclaringType?.FullName}.{overloads[0].Name}' has no overload taking {parameters.Length} parameter(s).");
    }

    /// <summary>
    /// A handler of the event's delegate type that passes its arguments to <paramref name="raise"/>;
    /// for the (object sender, args) pattern only the args are passed.
    /// </summary>
    public static Delegate CreateEventHandler(Type delegateType, Func<object[], Task> raise)
    {
        var invoke = delegateType.GetMethod("Invoke")!;
        if (invoke.ReturnType != typeof(void) && !invoke.ReturnType.IsAssignableFrom(typeof(Task)))
            throw new NotSupportedException($"Events of type '{delegateType}' return '{invoke.ReturnType}'.");

        var handlerParameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
        var isSenderPattern = handlerParameters.Length == 2 && handlerParameters[0].Type == typeof(object)
            && typeof(EventArgs).IsAssignableFrom(handlerParameters[1].Type);
        var passed = isSenderPattern ? handlerParameters.Skip(1) : handlerParameters;
        var args = Expression.NewArrayInit(typeof(object), passed.Select(p => Expression.Convert(p, typeof(object))));
        Expression body = Expression.Invoke(Expression.Constant(raise), args);
        if (invoke.ReturnType != typeof(void))
            body = Expression.Convert(body, invoke.ReturnType);

        return Expression.Lambda(delegateType, body, handlerParameters).Compile();
    }

    private static int Depth(Type? type)
    {
        var depth = 0;
        for (; type != null; type = type.BaseType)
            depth++;
        return depth;
    }
}
