/*
 * Base for one-operand operators; a non-null operand becomes the only child.
 */
namespace PelteMex.AseCore.Ast
{
    public abstract class AstUnaryOperator : AstOperator
    {
        public AstUnaryOperator()
        {
        }

        public AstUnaryOperator(AstNode expNode)
        {
            if (expNode != null)
                Children.Add(expNode);
        }
    }
}
