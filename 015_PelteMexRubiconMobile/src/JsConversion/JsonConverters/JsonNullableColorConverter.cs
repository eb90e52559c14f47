/*
 * Reads and writes a nullable Color in the ColorConverter string form. Unlike the non-nullable
 * converter, a null result from FromColorString stays null instead of becoming Transparent, so an
 * absent color stays distinguishable.
 */
using System;
using System.Drawing;
using ColorConverter = Common.NetStandard.ColorConverter;
using Newtonsoft.Json;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters
{
    class JsonNullableColorConverter : JsonConverter<Color?>
    {
        public override void WriteJson(JsonWriter writer, Color? value, JsonSerializer serializer)
        {
            writer.WriteValue(ColorConverter.ToColorString(value));
        }

        public override Color? ReadJson(JsonReader reader, Type objectType, Color? existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            return ColorConverter.FromColorString(reader.Value as string);
        }
    }
}
