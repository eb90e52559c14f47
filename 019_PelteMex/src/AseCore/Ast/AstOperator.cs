/*
 * Base for operator nodes, supplying the operator node type, the operator color and left
 * associativity, with OpType left for subclasses to override.
 */
using System.Drawing;

namespace PelteMex.AseCore.Ast
{
    public abstract class AstOperator : AstNode
    {
        public override AstType Type => AstType.Operator;
        public override Color Color => OperatorColor;
        public override AstAssociativity Associativity => AstAssociativity.Left;

        public virtual AstOperatorType OpType => AstOperatorType.Unknown;

        protected AstOperator()
        {
        }
    }
}
