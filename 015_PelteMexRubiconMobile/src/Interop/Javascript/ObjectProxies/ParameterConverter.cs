using System.Text.Json;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Mobile.JsConversion;

namespace PelteMex.Rubicon.Interop.Javascript.ObjectProxies;

/// <summary>
/// Page values arrive as JSON elements. A proxy travels as its instance key (or as the descriptor
/// the page was given) and stands for its object, or for itself where an IObjectProxy is asked for;
/// every other value is read as JSON into the parameter type.
/// </summary>
public class ParameterConverter(IObjectProxyTracker proxyTracker, JsonConverter jsonConverter) : IParameterConverter
{
    private const string ProxyKeyProperty = "ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C";

    public object? ConvertParameter(object? value, Type parameterType)
    {
        if (value is not JsonElement element)
            return value is null || parameterType.IsInstanceOfType(value) ? value : jsonConverter.ConvertTo(value, parameterType);

        if (parameterType == typeof(JsonElement))
            return element;

        var proxy = parameterType == typeof(string) ? null : FindProxy(element);
        if (proxy != null && typeof(IObjectProxy).IsAssignableFrom(parameterType))
            return proxy;
        if (proxy != null && parameterType.IsInstanceOfType(proxy.Instance))
            return proxy.Instance;

        return jsonConverter.DeserializeObject(element.GetRawText(), parameterType);
    }

    private IObjectProxy? FindProxy(JsonElement element)
    {
        return element.ValueKind switch
        {
            JsonValueKind.String => proxyTracker.GetProxy(element.GetString()!),
            JsonValueKind.Object when element.TryGetProperty(ProxyKeyProperty, out var key) && key.ValueKind == JsonValueKind.String
                => proxyTracker.GetProxy(key.GetString()!),
            _ => null
        };
    }
}
