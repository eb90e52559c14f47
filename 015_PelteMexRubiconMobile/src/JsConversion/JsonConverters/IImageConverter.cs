/*
 * Serializes an IImage as a single JSON string, the data URL built by ImageExtensions.ToDataUrl,
 * so the image travels inline as text rather than as a nested object.
 */
using System;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Images;
using Newtonsoft.Json;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters
{
    class IImageConverter : JsonConverter<IImage>
    {
        public override void WriteJson(JsonWriter writer, IImage value, JsonSerializer serializer)
        {
            writer.WriteValue(ImageExtensions.ToDataUrl(value));
        }

        public override IImage ReadJson(JsonReader reader, Type objectType, IImage existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
