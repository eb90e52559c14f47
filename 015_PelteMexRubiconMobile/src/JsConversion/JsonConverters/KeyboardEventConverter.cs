/*
 * Reads a keyboard event from JSON into a KeyboardEvent, filling the instance the serializer
 * supplies when there is one. It walks the tokens, and whenever a token's value is a known name it
 * reads the following token as that field's value. Writing uses the default contract.
 */
using System;
using PelteMex.Rubicon.Input;
using Newtonsoft.Json;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters
{
    class KeyboardEventConverter : JsonConverter<KeyboardEvent>
    {
        public override bool CanWrite => false;
        public override void WriteJson(JsonWriter writer, KeyboardEvent? value, JsonSerializer serializer)
        {
            // Not called while CanWrite is false; the serializer writes the event with its
            // default contract instead.
            serializer.Serialize(writer, value, typeof(KeyboardEvent));
        }

        public override KeyboardEvent? ReadJson(JsonReader reader, Type objectType, KeyboardEvent? existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            // Fields whose names never appear keep their existing or constructor values.
            var keyboardEvent = existingValue ?? new KeyboardEvent();

            // The loop runs until reader.Read returns false rather than stopping at the end of the
            // current object, so it consumes every remaining token of the reader.
            while (reader.Read())
            {
                // Only string tokens can match. Numbers, booleans and structural tokens give null
                // and fall through, so unknown properties and their values are skipped.
                switch (reader.Value as string)
                {
                    case "key":
                        // ReadAsString advances to the value token. A JSON null leaves Key null.
                        keyboardEvent.Key = reader.ReadAsString();
                        break;
                    case "code":
                        keyboardEvent.Code = reader.ReadAsString();
                        break;
                    case "repeat":
                        // For this and the other flags, a JSON null maps to false.
                        keyboardEvent.Repeat = reader.ReadAsBoolean() ?? false;
                        break;
                    case "altKey":
                        keyboardEvent.AltKey = reader.ReadAsBoolean() ?? false;
                        break;
                    case "ctrlKey":
                        keyboardEvent.CtrlKey = reader.ReadAsBoolean() ?? false;
                        break;
                    case "metaKey":
                        keyboardEvent.MetaKey = reader.ReadAsBoolean() ?? false;
                        break;
                    case "shiftKey":
                        keyboardEvent.ShiftKey = reader.ReadAsBoolean() ?? false;
                        break;
                }
            }

            return keyboardEvent;
        }
    }
}
