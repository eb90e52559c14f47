/*
 * Converts plain variable references, optionally with one or two index expressions, between AST
 * nodes, editor variable blocks and script text. Index expressions are rendered by whichever
 * converter is registered for their node type, so an index can itself be any node that has a
 * converter.
 */
using System;
using Autofac.Features.Indexed;
using PelteMex.AseCore.Ast;
using System.Text;

namespace PelteMex.Rubicon.AtomScripts.Converters
{
    public class VariableConverter : ScriptConverterBase, IScriptConverter
    {
        /// <summary>
        /// Used only by ToScript, to render index expressions.
        /// </summary>
        private readonly IIndex<AstType, IScriptConverter> _converters;

        public VariableConverter(IIndex<AstType, IScriptConverter> converters)
        {
            _converters = converters;
        }

        public bool IsNodeSupported(AstNode node)
        {
            // Only Regular variables are handled. Other variable kinds are rejected here, which
            // makes ToScript and ToScriptBlock throw for them.
            return node.Type == AstType.Variable && ((AstVariable)node).VarType == AstVariableType.Regular;
        }

        public AstNode ToAstNode(ScriptBlock block)
        {
            if (block.Type != AstType.Variable)
            {
                throw new Exception("Invalid ScriptBlock passed to VariableConverter.ToAstNode");
            }

            var variable = block as VariableBlock;

            // The block's Value is the variable name, and it becomes the node's name.
            return new AstVariable(variable.Value);
        }

        public string ToScript(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid node passed to VariableConverter.ToScript");

            var variable = (AstVariable)node;
            
            var sb = new StringBuilder();

            // Example: name grid with index nodes i and 2 renders as "grid[i][2]". Without a first
            // index the name is emitted alone, and a second index is only considered when a first
            // exists.
            sb.Append(variable.Name);

            if (variable.FirstIndexNode != null)
            {
                sb.Append("[");
                if (_converters.TryGetValue(variable.FirstIndexNode.Type, out IScriptConverter converter1))
                    sb.Append(converter1.ToScript(variable.FirstIndexNode));
                else
                    throw new Exception($"Unable to convert variable with firstIndexNode of type {variable.FirstIndexNode.Type} to script string.");

                if (variable.SecondIndexNode != null)
                {
                    sb.Append("][");
                    if (_converters.TryGetValue(variable.SecondIndexNode.Type, out IScriptConverter converter2))
                        sb.Append(converter2.ToScript(variable.SecondIndexNode));
                    else
                        throw new Exception($"Unable to convert variable with secondIdnexNode of type {variable.SecondIndexNode.Type} to script string.");
                }

                sb.Append("]");
            }

            return sb.ToString();
        }

        public ScriptBlock ToScriptBlock(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid node passed to VariableConverter.ToScriptBlock");

            var variable = (AstVariable)node;

            // The block records the name only, and its value type is always Variable.
            var block = new VariableBlock
            {
                Raw = variable.TextLine,
                ValueType = RubiconValueType.Variable,
                Value = variable.Name,
            };

            return block;
        }
    }
}
