/*
 * Reads JSON numbers into int or long. Json.NET hands integer tokens over as long, so this
 * converter narrows them to the width the target asks for. Writing is left to Json.NET.
 */
using System;
using Newtonsoft.Json;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters
{
    class Int32Converter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// With CanWrite false, Json.NET writes ints and longs itself and never calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // Convert.ToInt32 throws OverflowException when the token is outside the int range.
            if (objectType == typeof(int))
            {
                return Convert.ToInt32(reader.Value);
            }
            if (objectType == typeof(long))
            {
                return Convert.ToInt64(reader.Value);
            }
            else if (reader.TokenType == JsonToken.Integer)
            {
                long value = Convert.ToInt64(reader.Value);
                return value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
            }
            // Tokens for object targets that are not integers are handed back to
            // serializer.Deserialize.
            return serializer.Deserialize(reader);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(int) || objectType == typeof(long) || objectType == typeof(object);
        }
    }
}
