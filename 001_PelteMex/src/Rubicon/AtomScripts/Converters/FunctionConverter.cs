/*
 * Converts function calls between AST nodes, editor action blocks and script text. A call becomes
 * a structured action block with per-parameter metadata only when the function store flags it as
 * an action or setting and all its arguments are variables, literals or calls. Any other call is
 * supported only as the right side of an assignment, and it becomes a raw expression literal.
 * Arguments are dispatched to the keyed converters by AST type. Colour values go through
 * ColorConverter in both directions, mapping between hex colour strings and function-call nodes.
 */
using System;
using System.Linq;
using Autofac.Features.Indexed;
using PelteMex.AseActionCommon;
using PelteMex.AseAtom;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Engine;
using PelteMex.Rubicon.AtomScripts.ValueConverters;
using System.Text;

namespace PelteMex.Rubicon.AtomScripts.Converters
{
    public class FunctionConverter : ScriptConverterBase, IScriptConverter
    {
        /// <summary>
        /// Functions are looked up by name plus argument count, so the same name with a different
        /// number of arguments can resolve to a different entry or to none.
        /// </summary>
        private readonly IAseFunctionInfoStore _functionStore;
        private readonly IIndex<AstType, IScriptConverter> _converters;
        private readonly ColorConverter _colorConverter;

        public FunctionConverter(
            IAseFunctionInfoStore functionStore,
            IIndex<AstType, IScriptConverter> converters)
        {
            _functionStore = functionStore;
            _converters = converters;
            _colorConverter = new ColorConverter();
        }

        public bool IsNodeSupported(AstNode node)
        {
            if (node.Type != AstType.Function)
                return false;

            // A call on the right of an assignment is accepted whatever it is, so
            // AssignmentConverter can delegate it. ToScriptBlock then decides whether it becomes
            // an action block or a raw expression.
            if (node.Parent != null && node.Parent.Type == AstType.Assignment)
                return true;

            var function = node as AstFunction;

            return IsRubiconFunction(function);
        }

        public AstNode ToAstNode(ScriptBlock scriptBlock)
        {
            if (scriptBlock.Type != AstType.Function)
                throw new Exception("Invalid node passed to FunctionConverter");

            var block = scriptBlock as ActionBlock;
            var functionNode = new AstFunction(block.FunctionName);

            // Parameters are converted in order, so the children of the new node follow the order
            // of block.Params. The first parameter with no converter aborts the whole conversion.
            foreach (var param in block.Params)
            {
                var paramNode = ToAstNode(param);
                if (paramNode != null)
                {
                    functionNode.Children.Add(paramNode);
                }
                else
                {
                    throw new Exception($"No converter available to parse paramter: {nameof(param)}");
                }
            }

            return functionNode;
        }

        private AstNode ToAstNode(ActionBlockParam param)
        {
            // Colour parameters are stored in the block as literal hex strings but must become a
            // call node in the AST, so they are checked before the generic lookup.
            if (param.Value.Type == AstType.Literal && param.Type == AseActionCommon.ActionParamType.Color)
                return _colorConverter.ToAstNode(param);

            if (_converters.TryGetValue(param.Value.Type, out IScriptConverter converter))
                return converter.ToAstNode(param.Value);

            return null;
        }

        public string ToScript(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid node passed to FunctionConverter.ToScript");

            var function = (AstFunction)node;

            var sb = new StringBuilder();

            sb.Append(function.NodeString);
            sb.Append("(");

            // Walks the children as a linked list. The separator is added only when a next sibling
            // exists, so Foo with children 1 and x gives "Foo(1, x)", and a call with no children
            // gives "Foo()".
            for(var param = function.Children.First; param != null; param = param.Next)
            {
                if (_converters.TryGetValue(param.Type, out IScriptConverter converter))
                    sb.Append(converter.ToScript(param));
                else
                    throw new Exception($"No converter available to parse parameter of type {param.Type} to script string");

                if(param.Next != null)
                    sb.Append(", ");
            }

            sb.Append(")");

            return sb.ToString();
        }

        public ScriptBlock ToScriptBlock(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid node passed to FunctionConverter");

            var functionNode = node as AstFunction;

            // Calls that are not actions can only reach this point as assignment right sides, and
            // they keep the text after the first '=' verbatim.
            if (!IsRubiconFunction(functionNode))
            {
                var rhs = GetRhs(node.TextLine);
                return new LiteralBlock
                {
                    Raw = rhs,
                    ValueType = RubiconValueType.Expression,
                    Value = rhs
                };
            }

            // The same lookup already succeeded inside IsRubiconFunction, which returns false when
            // it finds nothing.
            var functionInfo = _functionStore.FindFunction(functionNode.NodeString, functionNode.NumChildren);
            // Parameters of type AtomContext are dropped so the remaining ones line up by position
            // with the call's children. Zip pairs them in order and stops at the shorter sequence.
            var paramInfos = functionInfo.Params.Where(p => p.Type != typeof(AtomContext));
            // Zip is lazy: this lambda runs only when ToList below enumerates it, so exceptions
            // from the per-parameter conversion surface there.
            var paramBlocks = functionNode.Children.Zip(paramInfos, (param, paramInfo) =>
            {
                var valueType = GetParamValueType(param, paramInfo);
                var value = GetParamScriptBlock(param, paramInfo);
                // A parameter declared as AtomRef or a subclass is marked Atom whatever its
                // argument node is. A variable argument instead takes the type mapped from the
                // declared parameter type; for example, a double parameter marks the variable
                // block Number. Function arguments keep whatever type their converter assigned.
                if (valueType == RubiconValueType.Atom)
                {
                    SetValueType(value, param, RubiconValueType.Atom);
                }
                else if (valueType == RubiconValueType.Variable)
                {
                    var rubiconType = ToRubiconValueType(paramInfo.Type);
                    SetValueType(value, param, rubiconType);
                }
                // Enum-typed parameters carry their value names as options. Other types get an
                // empty array rather than null.
                var options = paramInfo.Type.IsEnum ? ActionValueEnum.ToNameArray(paramInfo.Type) : Array.Empty<string>();
                return new ActionBlockParam
                {
                    Name = paramInfo.Name,
                    Description = paramInfo.Description,
                    Type = paramInfo.Attribute.ParamType,
                    Value = value,
                    EnumOptions = options
                };
            });

            return new ActionBlock
            {
                Raw = functionNode.TextLine,
                FunctionName = functionInfo.Name,
                DescriptionKey = functionInfo.DescriptionKey,
                HasReturnValue = HasReturnValue(functionInfo),
                Params = paramBlocks.ToList()
            };
        }

        /// <summary>
        /// Only variable and literal blocks have their ValueType overwritten here. For any other
        /// node type the block is left unchanged. The casts rely on the block having come from the
        /// variable or literal converter.
        /// </summary>
        private void SetValueType(ScriptBlock value, AstNode param, RubiconValueType rubiconValueType)
        {
            if(param.Type == AstType.Variable) 
            {
                var varBlock = (VariableBlock)value;
                varBlock.ValueType = rubiconValueType;
            }
            else if(param.Type == AstType.Literal)
            {
                var literalBlock = (LiteralBlock)value;
                literalBlock.ValueType = rubiconValueType;
            }
        }

        private ScriptBlock GetParamScriptBlock(AstNode param, AseParamInfo info)
        {
            // A call passed to a colour parameter is folded into a single hex string literal. Any
            // other argument goes to its keyed converter, or yields null when none is registered.
            if (param.Type == AstType.Function && info.Type == typeof(AseColor))
                return _colorConverter.ToScriptBlock(param);

            return _converters.TryGetValue(param.Type, out var converter)
                ? converter.ToScriptBlock(param)
                : null;
        }

        private RubiconValueType GetParamValueType(AstNode param, AseParamInfo info)
        {
            if (info.Type == typeof(AtomRef) || info.Type.IsSubclassOf(typeof(AtomRef)))
                return RubiconValueType.Atom;

            return GetValueTypeFromNode(param);
        }

        private bool HasReturnValue(AseFunctionInfo info)
        {
            return info.ReturnParam.Type != typeof(void);
        }

        private bool IsRubiconFunction(AstFunction functionNode)
        {
            // A call with any argument of another node type (not a variable, literal or call) is
            // never treated as an action.
            if (functionNode.Children.Any(IsRubiconParam))
                return false;

            var funcInfo = _functionStore.FindFunction(functionNode.NodeString, functionNode.NumChildren);
            if (funcInfo == null)
                return false;

            // Tag is read as ActionFlags. The call counts as an action when either the action flag
            // or the setting flag is set, because & binds tighter than | here.
            var flags = (AseActionCommon.ActionFlags)funcInfo.Tag;

            return (flags & AseActionCommon.ActionFlags.IsRubiconAction |
                    flags & AseActionCommon.ActionFlags.IsRubiconSetting) != 0;
        }

        private bool IsRubiconParam(AstNode param)
        {
            return param.Type != AstType.Variable &&
                   param.Type != AstType.Literal &&
                   param.Type != AstType.Function;
        }
    }
}
