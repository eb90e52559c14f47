/*
 * Converts assignment statements of the form variable = value between three forms: AST nodes,
 * editor script blocks and script text. Each method handles only the assignment itself and passes
 * the target and the value to whichever converter the keyed index returns for their AST type, so
 * nested values recurse through the other converters. IsNodeSupported is the gate that both
 * outbound methods call first. It admits only assignments that have both sides and a plain
 * variable as the target.
 */
using System;
using Autofac.Features.Indexed;
using PelteMex.AseCore.Ast;
using System.Text;

namespace PelteMex.Rubicon.AtomScripts.Converters
{
    public class AssignmentConverter : ScriptConverterBase, IScriptConverter
    {
        /// <summary>
        /// Keyed by AST node type. This is the only way this class converts the right-hand value,
        /// so a value type with no registered entry makes ToAstNode and ToScript throw.
        /// </summary>
        readonly IIndex<AstType, IScriptConverter> _converters;

        public AssignmentConverter(IIndex<AstType, IScriptConverter> converters)
        {
            _converters = converters;
        }

        public bool IsNodeSupported(AstNode node)
        {
            if (node.Type != AstType.Assignment)
                return false;
            var assignment = node as AstAssignment;
            return assignment.ExpressionNode != null
                && assignment.TargetNode != null
                && assignment.TargetNode.Type == AstType.Variable;
        }

        public AstNode ToAstNode(ScriptBlock scriptBlock)
        {
            if (scriptBlock.Type != AstType.Assignment)
            {
                throw new Exception("Invalid ScriptBlock passed to AssignmentConverter.ToAstNode");
            }
            var assignment = scriptBlock as AssignmentBlock;

            var astNode = new AstAssignment();
            
            // The variable is added as the first child and the converted value as the second. The
            // value comes from the converter registered for the block value's type.
            var astVariable = new AstVariable(assignment.AssignmentVariable);
            astNode.Children.Add(astVariable);
            
            if (_converters.TryGetValue(assignment.Value.Type, out IScriptConverter converter))
            {
                var valueNode = converter.ToAstNode(assignment.Value);
                astNode.Children.Add(valueNode);
                return astNode;
            }
            throw new Exception("Unable to convert assignmentBlock to AstNode - No converter found.");
        }

        public string ToScript(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid node passed to AssignmentConverter.ToScript");

            var bin = (AstAssignment) node;
            
            var sb = new StringBuilder();
            // Example: target x and literal 5 give "x = 5". If either side has no registered
            // converter, control falls through to the exception below.
            if (_converters.TryGetValue(bin.TargetNode.Type, out IScriptConverter lhsConverter))
            {
                sb.Append(lhsConverter.ToScript(bin.TargetNode));
                sb.Append(" = ");

                if (_converters.TryGetValue(bin.ExpressionNode.Type, out IScriptConverter rhsConverter))
                {
                    sb.Append(rhsConverter.ToScript(bin.ExpressionNode));
                    return sb.ToString();
                }
            }

            throw new Exception($"Unable to convert assignment {bin.TargetNode.Type} to {bin.ExpressionNode.Type} to Script string.");
        }

        public ScriptBlock ToScriptBlock(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid node passed to AssignmentConverter.ToScriptBlock");

            var astNode = (AstAssignment)node;

            if (astNode.TargetNode == null || astNode.ExpressionNode == null)
            {
                return null;
            }

            var lhsNode = astNode.TargetNode as AstVariable;
            var rhsNode = astNode.ExpressionNode;
                        
            var block = new AssignmentBlock();
            block.AssignmentVariable = lhsNode?.Name;
            
            // A right side with no registered converter is not an error here. The text after the
            // first '=' of the source line is kept verbatim as an expression literal, so "y = a +
            // b" yields the value "a + b".
            if (_converters.TryGetValue(rhsNode.Type, out IScriptConverter converter))
                block.Value = converter.ToScriptBlock(rhsNode);
            else
            {
                var rhs = GetRhs(rhsNode.TextLine);
                block.Value = new LiteralBlock
                {
                    Raw = rhs,
                    ValueType = RubiconValueType.Expression,
                    Value = rhs
                };
            }
            
            return block;
        }
    }
}
