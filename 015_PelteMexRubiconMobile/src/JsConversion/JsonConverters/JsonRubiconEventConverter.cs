/*
 * Writes a RubiconEvent by passing its Proxy to the injected ObjectProxyJsonConverter. An event
 * therefore serializes exactly like any other object proxy, with its instance key and its
 * property, event and method names.
 */
using PelteMex.Rubicon.Mobile.Services;

using Newtonsoft.Json;

using System;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters;
internal class JsonRubiconEventConverter : JsonConverter<RubiconEvent>
{
    private readonly ObjectProxyJsonConverter _proxyConverter;

    public JsonRubiconEventConverter( ObjectProxyJsonConverter proxyConverter )
    {
        _proxyConverter = proxyConverter;
    }

    public override void WriteJson(JsonWriter writer, RubiconEvent value, JsonSerializer serializer)
    {
        // value.Proxy must be non-null, because the proxy converter reads its InstanceKey and
        // member lists directly.
        _proxyConverter.WriteJson(writer, value.Proxy, serializer);
    }

    public override RubiconEvent ReadJson( JsonReader reader, Type objectType, RubiconEvent existingValue, bool hasExistingValue, JsonSerializer serializer )
    {
        throw new NotImplementedException();
    }
}
