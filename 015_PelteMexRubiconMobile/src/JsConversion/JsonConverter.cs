using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Mobile.JsConversion.JsonConverters;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Mobile.JsConversion;

/// <summary>
/// JSON between .NET and the page (Newtonsoft). What goes to the page has camelCase member names, as
/// the page's own converters read and write them (dictionary keys stay as they are). Writing and reading use
/// separate converter sets: each converter is in the direction(s) it implements, so a converter
/// that hands its own type back to the serializer is not called again.
/// </summary>
public class JsonConverter : IRendererValueConverter
{
    private readonly JsonSerializerSettings _writeSettings;
    private readonly JsonSerializerSettings _readSettings;

    public JsonConverter(IObjectProxyTracker proxyTracker)
    {
        var proxyConverter = new ObjectProxyJsonConverter(proxyTracker);
        _writeSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            Converters =
            {
                proxyConverter, new JsonRubiconCallbackConverter(proxyConverter), new JsonRubiconEventConverter(proxyConverter),
                new IImageConverter(), new JsonColorConverter(), new JsonNullableColorConverter(), new JsonSizeConverter(), new PopupMenuConverter()
            }
        };
        // Dates stay strings until a DateTime is asked for.
        _readSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                proxyConverter, new Int32Converter(), new JsonColorConverter(), new JsonNullableColorConverter(), new JsonSizeConverter(),
                new KeyboardEventConverter(), new MouseEventConverter(), new ScriptBlockConverter(this)
            }
        };
    }

    public string SerializeObject(object? value)
    {
        return JsonConvert.SerializeObject(value, _writeSettings);
    }

    public T DeserializeObject<T>(string value)
    {
        return value is null ? default! : JsonConvert.DeserializeObject<T>(value, _readSettings)!;
    }

    public object? DeserializeObject(string value, Type type)
    {
        return JsonConvert.DeserializeObject(value, type, _readSettings);
    }

    /// <summary>
    /// Copies the members of a JSON object onto <paramref name="target"/>; any other JSON (null, a
    /// number, ...) leaves it as it is.
    /// </summary>
    public T DeserializeObject<T>(string value, T target)
    {
        if (target is not null && !string.IsNullOrEmpty(value) && JToken.Parse(value) is JContainer container)
        {
            using var reader = container.CreateReader();
            Newtonsoft.Json.JsonSerializer.Create(_readSettings).Populate(reader, target);
        }

        return target;
    }

    /// <summary>
    /// A value already of the type is returned as it is; any other value is read into the type from
    /// its JSON form.
    /// </summary>
    public object ConvertTo(object value, Type toType)
    {
        if (value is null || toType.IsInstanceOfType(value))
            return value!;

        var token = value switch
        {
            JToken jToken => jToken,
            JsonElement element => JToken.Parse(element.GetRawText()),
            _ => JToken.FromObject(value, Newtonsoft.Json.JsonSerializer.Create(_writeSettings))
        };
        return token.ToObject(toType, Newtonsoft.Json.JsonSerializer.Create(_readSettings))!;
    }
}
