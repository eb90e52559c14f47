/*
 * Writes a RubiconCallback by passing its Proxy to the injected ObjectProxyJsonConverter. A
 * callback therefore serializes exactly like any other object proxy, with its instance key and its
 * property, event and method names.
 */
using PelteMex.Rubicon.Mobile.Services;

using Newtonsoft.Json;

using System;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters;
internal class JsonRubiconCallbackConverter : JsonConverter<RubiconCallback>
{
    private readonly ObjectProxyJsonConverter _proxyConverter;

    public JsonRubiconCallbackConverter( ObjectProxyJsonConverter proxyConverter )
    {
        _proxyConverter = proxyConverter;
    }

    public override void WriteJson(JsonWriter writer, RubiconCallback value, JsonSerializer serializer)
    {
        // value.Proxy must be non-null, because the proxy converter reads its InstanceKey and
        // member lists directly.
        _proxyConverter.WriteJson(writer, value.Proxy, serializer);
    }

    public override RubiconCallback ReadJson( JsonReader reader, Type objectType, RubiconCallback existingValue, bool hasExistingValue, JsonSerializer serializer )
    {
        throw new NotImplementedException();
    }
}
