/*
 * Converts System.Drawing.Size to a JSON object with lowercase width and height integers, and
 * back. For example, Size(800, 600) writes {"width":800,"height":600}.
 */
using System;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters
{
    class JsonSizeConverter : JsonConverter<Size>
    {
        public override void WriteJson(JsonWriter writer, Size value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("width");
            writer.WriteValue(value.Width);
            writer.WritePropertyName("height");
            writer.WriteValue(value.Height);
            writer.WriteEndObject();
        }

        public override Size ReadJson(JsonReader reader, Type objectType, Size existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {

            // Loading the whole object first makes key order irrelevant. Keys are matched
            // case-sensitively, and both must be present, because casting a missing token to int
            // fails.
            var sizeJson = JObject.Load(reader);
            return new Size((int)sizeJson["width"], (int)sizeJson["height"]);
        }
    }
}
