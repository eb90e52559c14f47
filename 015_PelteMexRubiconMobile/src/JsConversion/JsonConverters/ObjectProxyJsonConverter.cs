/*
 * Serializes an object proxy as a descriptor object, and deserializes a proxy by looking its key
 * up in the injected IObjectProxyTracker. Writing sends the instance key under a fixed marker
 * property plus arrays of property, event and method names. Reading expects only a bare key
 * string, not the descriptor.
 */
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;

using Newtonsoft.Json;

using System;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters;
internal class ObjectProxyJsonConverter : JsonConverter<IObjectProxy>
{
    private readonly IObjectProxyTracker _proxyTracker;

    public ObjectProxyJsonConverter( IObjectProxyTracker proxyTracker )
    {
        _proxyTracker = proxyTracker;
    }

    public override void WriteJson( JsonWriter writer, IObjectProxy value, JsonSerializer serializer )
    {
        writer.WriteStartObject();
        // This fixed name carries the instance key and is written verbatim, so changing it changes
        // the wire format.
        writer.WritePropertyName( "ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C" );
        writer.WriteValue( value.InstanceKey );
        writer.WritePropertyName( "properties" );
        writer.WriteStartArray();
        foreach ( var property in value.Properties )
        {
            writer.WriteValue( property );
        }

        writer.WriteEndArray();
        writer.WritePropertyName( "events" );
        writer.WriteStartArray();
        foreach ( var ev in value.Events )
        {
            writer.WriteValue( ev );
        }

        writer.WriteEndArray();
        writer.WritePropertyName( "methods" );
        writer.WriteStartArray();
        // Only the keys of Methods are sent, so the array holds method names alone, in the
        // collection's enumeration order.
        foreach ( var method in value.Methods.Keys )
        {
            writer.WriteValue( method );
        }

        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    public override IObjectProxy ReadJson( JsonReader reader, Type objectType, IObjectProxy existingValue, bool hasExistingValue, JsonSerializer serializer )
    {
        // The current token must be a string, whose text goes to GetProxy unchanged. A number
        // token fails this cast.
        return _proxyTracker.GetProxy( (string)reader.Value );
    }
}
