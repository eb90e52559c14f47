/*
 * Base for unary operators written before their operand. PreExecute pushes the single operand
 * child, and derived classes read its value back with GetOneParam.
 */
namespace PelteMex.AseCore.Ast
{
    public abstract class AstPrefixOperator : AstUnaryOperator
    {
        public override AstOperatorType OpType => AstOperatorType.Prefix;

        public AstPrefixOperator()
        {
        }

        public AstPrefixOperator(AstNode expNode)
            : base(expNode)
        {
        }

        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            if (NumChildren < 1)
                return false;

            AstNode node = Children[0];
            context.PushParam(this, node);
            return true;
        }

        protected bool GetOneParam(IAstExecContext context, out object obj)
        {
            // Without an operand nothing was pushed, so no pop is attempted.
            if (NumChildren < 1)
            {
                obj = null;
                return false;
            }

            obj = context.PopParam(this);
            return true;
        }
    }
}
