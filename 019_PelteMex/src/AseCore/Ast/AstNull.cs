/*
 * Null literal that evaluates to null regardless of the context and is drawn with the constant
 * literal color; its LiteralType lets callers tell it apart from other literals.
 */
using System.Drawing;

namespace PelteMex.AseCore.Ast
{
    public class AstNull : AstLiteral
    {
        public override string NodeString => "NULL";
        public override Color Color => LiteralConstantColor;

        public override AstLiteralType LiteralType => AstLiteralType.Null;

        public AstNull()
        {
        }

        public override AstNode Clone()
        {
            AstNull cloned = new AstNull();
            DoClone(cloned);
            return cloned;
        }

        public override object Evaluate(IAstExecContext context)
        {
            return null;
        }
    }
}
