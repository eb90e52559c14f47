/*
 * Maps System.Drawing.Color to and from a JSON string in the ColorConverter string form. When
 * FromColorString returns null, reading yields Color.Transparent. A token that is not a string
 * reaches FromColorString as null.
 */
using System;
using System.Drawing;
using ColorConverter = Common.NetStandard.ColorConverter;
using Newtonsoft.Json;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters
{
    class JsonColorConverter : JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            writer.WriteValue(ColorConverter.ToColorString(value));
        }

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            return ColorConverter.FromColorString(reader.Value as string) ?? Color.Transparent;
        }
    }
}
