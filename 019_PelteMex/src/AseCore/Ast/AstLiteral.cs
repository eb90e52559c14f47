/*
 * Base for constant value nodes, giving them the literal node type, precedence zero and the string
 * color unless a subclass overrides it.
 */
using System.Drawing;

namespace PelteMex.AseCore.Ast
{
    public abstract class AstLiteral : AstNode
    {
        public override AstType Type => AstType.Literal;
        public override int Precedence => 0;
        public override Color Color => LiteralStringColor;

        public virtual AstLiteralType LiteralType => AstLiteralType.Unknown;

        protected AstLiteral()
        {
        }
    }
}
