/*
 * Base for unary operators written after their operand, tagged with the postfix operator type.
 */
namespace PelteMex.AseCore.Ast
{
    public abstract class AstPostfixOperator : AstUnaryOperator
    {
        public override AstOperatorType OpType => AstOperatorType.Postfix;

        protected AstPostfixOperator()
        {
        }
    }
}
