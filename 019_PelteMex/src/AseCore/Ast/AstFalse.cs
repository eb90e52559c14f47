/*
 * Boolean literal that always evaluates to false, ignoring the context, and is drawn with the
 * constant literal color; LiteralType marks it as the False kind.
 */
using System.Drawing;

namespace PelteMex.AseCore.Ast
{
    public class AstFalse : AstLiteral
    {
        public override string NodeString => "FALSE";
        public override Color Color => LiteralConstantColor;

        public override AstLiteralType LiteralType => AstLiteralType.False;

        public AstFalse()
        {
        }

        public override AstNode Clone()
        {
            AstFalse cloned = new AstFalse();
            DoClone(cloned);
            return cloned;
        }

        public override object Evaluate(IAstExecContext context)
        {
            return false;
        }
    }
}
