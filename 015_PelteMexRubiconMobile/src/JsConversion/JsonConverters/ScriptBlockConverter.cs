/*
 * Rebuilds a tree of script blocks from JSON. ReadJson loads the object, then ConvertScriptBlock
 * reads its type through the injected IRendererValueConverter and dispatches to one builder per
 * AstType. Assignment values and action parameter values recurse back into ConvertScriptBlock, so
 * nesting depth follows the JSON. Serialization does not go through this converter, since CanWrite
 * is false.
 */
using RubiconScripts = PelteMex.Rubicon.AtomScripts;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;
using PelteMex.Rubicon.Rubicon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace PelteMex.Rubicon.Mobile.JsConversion.JsonConverters
{
    class ScriptBlockConverter : JsonConverter<RubiconScripts.ScriptBlock>
    {
        /// <summary>
        /// This is used for every enum-valued field: AstType, RubiconValueType and ActionParamType.
        /// </summary>
        private readonly IRendererValueConverter _jsConverter;

        public ScriptBlockConverter(IRendererValueConverter jsConverter)
        {
            _jsConverter = jsConverter;
        }

        /// <summary>
        /// With CanWrite false, Json.NET never calls WriteJson, which is why its body can stay
        /// empty.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, RubiconScripts.ScriptBlock? value, JsonSerializer serializer)
        {
        }

        public override RubiconScripts.ScriptBlock? ReadJson(JsonReader reader, Type objectType, RubiconScripts.ScriptBlock? existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            // JObject.Load requires the current token to be an object. It consumes the whole
            // block, nested blocks included, before any conversion starts.
            var raw = JObject.Load(reader);

            return ConvertScriptBlock(raw);
        }

        private RubiconScripts.ScriptBlock? ConvertScriptBlock(JToken raw)
        {
            // Only the four handled types build a block. Any other AstType value throws and aborts
            // the whole read, including every enclosing block.
            var scriptBlockType = _jsConverter.ConvertTo<AstType>(raw["type"]);

            switch (scriptBlockType)
            {
                case AstType.Assignment:
                    return ConvertAssignmentBlock(raw);
                case AstType.Action:
                    return ConvertActionBlock(raw);
                case AstType.Variable:
                    return ConvertVariableBlock(raw);
                case AstType.Literal:
                    return ConvertLiteralBlock(raw);
                default:
                    throw new Exception("Invalid script block!");
            }
        }

        private RubiconScripts.AssignmentBlock? ConvertAssignmentBlock(JToken raw)
        {
            // For example, an Assignment with assignmentVariable x, whose value is a Literal with
            // value 5, yields an AssignmentBlock for x wrapping a LiteralBlock with Value 5. The
            // value must itself be a complete script block object with a type.
            return new RubiconScripts.AssignmentBlock
            {
                AssignmentVariable = (string)raw["assignmentVariable"],
                Value = ConvertScriptBlock(raw["value"])
            };
        }

        private RubiconScripts.ActionBlock? ConvertActionBlock(JToken raw)
        {
            // The string fields cast a missing key to null. hasReturnValue is cast to a
            // non-nullable bool, so it must be present.
            return new RubiconScripts.ActionBlock
            {
                FunctionName = (string)raw["functionName"],
                HasReturnValue = (bool)raw["hasReturnValue"],
                DescriptionKey = (string)raw["descriptionKey"],
                Raw = (string)raw["raw"],
                Params = MarshalActionBlockParams(raw["params"])
            };
        }

        private RubiconScripts.VariableBlock? ConvertVariableBlock(JToken raw)
        {
            // Value stays a string, and its type is carried separately in ValueType.
            return new RubiconScripts.VariableBlock
            {
                Value = (string)raw["value"],
                ValueType = _jsConverter.ConvertTo<RubiconScripts.RubiconValueType>(raw["valueType"])
            };
        }

        private RubiconScripts.LiteralBlock? ConvertLiteralBlock(JToken raw)
        {
            // A literal shares ValueType and Value with a variable and adds the descriptionKey and
            // raw strings, each of which is null when missing.
            return new RubiconScripts.LiteralBlock
            {
                ValueType = _jsConverter.ConvertTo<RubiconScripts.RubiconValueType>(raw["valueType"]),
                Value = (string)raw["value"],
                DescriptionKey = (string)raw["descriptionKey"],
                Raw = (string)raw["raw"]
            };
        }

        private RubiconScripts.ActionBlockParam? ConvertActionBlockParam(JToken raw)
        {
            // enumOptions is read without a null check, so it must be present, possibly as an
            // empty array. Each option is taken as a string, and value recurses as a full script
            // block.
            return new RubiconScripts.ActionBlockParam
            {
                Description = (string)raw["description"],
                Name = (string)raw["name"],
                Type = _jsConverter.ConvertTo<ActionParamType>(raw["type"]),
                EnumOptions = raw["enumOptions"].Values<string>().ToArray(),
                Value = ConvertScriptBlock(raw["value"])
            };
        }

        private System.Collections.Generic.List<RubiconScripts.ActionBlockParam>? MarshalActionBlockParams(JToken? raw)
        {
            // When the params key is absent, Params is null rather than an empty list.
            if (raw is null) return null;
            // Each element is converted in turn by ConvertActionBlockParam, so the list keeps the
            // order of the JSON array.
            return raw.Where(p => p is not null).Select(ConvertActionBlockParam).ToList();
        }
    }
}
