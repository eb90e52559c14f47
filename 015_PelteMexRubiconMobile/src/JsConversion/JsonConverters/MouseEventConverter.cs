/*
 * Reads a mouse event from JSON into a MouseEvent, reusing the instance the serializer supplies
 * when there is one. It scans the tokens, and when a token's value names a known field it reads
 * the next token as that field's value. Writing uses the default contract.
 */
using System;
using PelteMex.Rubicon.Input;
using Newtonsoft.Json;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters
{
    class MouseEventConverter : JsonConverter<MouseEvent>
    {
        public override bool CanWrite => false;
        public override void WriteJson(JsonWriter writer, MouseEvent value, JsonSerializer serializer)
        {
            // Not called while CanWrite is false; the serializer writes the event with its
            // default contract instead.
            serializer.Serialize(writer, value, typeof(MouseEvent));
        }

        public override MouseEvent ReadJson( JsonReader reader, Type objectType, MouseEvent existingValue, bool hasExistingValue, JsonSerializer serializer )
        {
            // Fields absent from the JSON keep their existing or constructor values. For example,
            // {"x":12,"shiftKey":true} sets only X to 12 and ShiftKey to true.
            var mouseEvent = existingValue ?? new MouseEvent();

            // The loop continues until the reader has no tokens left, so it consumes everything
            // after the event as well.
            while ( reader.Read() )
            {
                // Non-string tokens give null and match no case. This skips values and unknown
                // property names.
                switch ( reader.Value as string )
                {
                    case "button":
                        // ReadAsInt32 advances to the value token. A JSON null gives 0 here, and
                        // also for buttons and x.
                        mouseEvent.Button = reader.ReadAsInt32() ?? 0;
                        break;
                    case "buttons":
                        mouseEvent.Buttons = reader.ReadAsInt32() ?? 0;
                        break;
                    case "x":
                        mouseEvent.X = reader.ReadAsInt32() ?? 0;
                        break;
                    case "y":
                        mouseEvent.Y = reader.ReadAsInt32() ?? -1;
                        break;
                    case "altKey":
                        // The modifier flags map a JSON null to false.
                        mouseEvent.AltKey = reader.ReadAsBoolean() ?? false;
                        break;
                    case "ctrlKey":
                        mouseEvent.CtrlKey = reader.ReadAsBoolean() ?? false;
                        break;
                    case "metaKey":
                        mouseEvent.MetaKey = reader.ReadAsBoolean() ?? false;
                        break;
                    case "shiftKey":
                        mouseEvent.ShiftKey = reader.ReadAsBoolean() ?? false;
                        break;
                }
            }

            return mouseEvent;
        }
    }
}
