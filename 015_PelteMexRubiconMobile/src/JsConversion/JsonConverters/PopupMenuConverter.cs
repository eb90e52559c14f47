/*
 * Writes a PopupMenu as an object with an items array, recursing through each item's children so
 * that nested submenus become nested arrays. Reading is left to Json.NET's default contract.
 */
using System;
using PelteMex.Rubicon.Input.Menus;
using Newtonsoft.Json;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters
{
    class PopupMenuConverter : JsonConverter<PopupMenu>
    {
        public override void WriteJson(JsonWriter writer, PopupMenu value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("items");
            writer.WriteStartArray();
            foreach (var item in value.Items)
            {
                // Each top-level item is written with all of its descendants before the next item
                // starts.
                WritePopupMenuItem(writer, item);
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        /// <summary>
        /// With CanRead false, ReadJson is never called, and PopupMenu is built by the default
        /// contract.
        /// </summary>
        public override bool CanRead => false;

        public override PopupMenu ReadJson(JsonReader reader, Type objectType, PopupMenu existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Not called while CanRead is false; the serializer reads the menu with its default
            // contract instead.
            return serializer.Deserialize<PopupMenu>(reader);
        }

        /// <summary>
        /// Writes id, type, label and accelerator in this fixed order, with type sent as its
        /// ToString text. Children must be non-null, because its Count is read.
        /// </summary>
        private void WritePopupMenuItem(JsonWriter writer, PopupMenuItem item)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(item.Id);
            writer.WritePropertyName("type");
            writer.WriteValue(item.Type.ToString());
            writer.WritePropertyName("label");
            writer.WriteValue(item.Label);
            writer.WritePropertyName("accelerator");
            writer.WriteValue(item.Accelerator);
            // Leaf items omit the children key entirely instead of sending an empty array. For
            // example, an item with two children gets a children array of two objects, and each of
            // those may nest further.
            if (item.Children.Count > 0)
            {
                writer.WritePropertyName("children");
                writer.WriteStartArray();
                foreach (var child in item.Children)
                {
                    WritePopupMenuItem(writer, child);
                }
                writer.WriteEndArray();
            }
            writer.WriteEndObject();
        }
    }
}
