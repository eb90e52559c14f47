/*
 * Boolean literal that always evaluates to true, ignoring the context, and is drawn with the
 * constant literal color; LiteralType marks it as the True kind.
 */
using System.Drawing;

namespace PelteMex.AseCore.Ast
{
    public class AstTrue : AstLiteral
    {
        public override string NodeString => "TRUE";
        public override Color Color => LiteralConstantColor;

        public override AstLiteralType LiteralType => AstLiteralType.True;

        public AstTrue()
        {
        }

        public override AstNode Clone()
        {
            AstTrue cloned = new AstTrue();
            DoClone(cloned);
            return cloned;
        }

        public override object Evaluate(IAstExecContext context)
        {
            return true;
        }
    }
}
