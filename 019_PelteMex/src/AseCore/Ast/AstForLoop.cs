/*
 * Three-part FOR loop whose children are the init, condition, increment and body nodes, in that
 * order. PreExecute pushes the condition and then the init node on the first pass, or the
 * increment node on later passes. Execute pops in reverse order, discards the init or increment
 * value and tests the condition. When the condition holds, it pushes the body with the loop flag
 * set.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstForLoop : AstLoop
    {
        public override AstLoopType LoopType => AstLoopType.For;

        public AstNode InitNode
        {
            get
            {
                if (NumChildren <= 0)
                    return null;

                return Children.First;
            }
        }

        public AstNode ExpressionNode
        {
            get
            {
                if (NumChildren <= 1)
                    return null;

                return InitNode.Next;
            }
        }

        public AstNode IncrementNode
        {
            get
            {
                if (NumChildren <= 2)
                    return null;

                return ExpressionNode.Next;
            }
        }

        public AstForLoop()
        {
        }

        public override AstNode Clone()
        {
            AstForLoop cloned = new AstForLoop();
            DoClone(cloned);
            return cloned;
        }

        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            // With fewer than four children the loop is incomplete, so nothing is pushed.
            if (NumChildren < 4)
                return false;

            AstNode cond = Children[1];
            AstNode body = Children[loop ? 2 : 0];

            context.PushParam(this, cond);
            context.PushParam(this, body);

            return true;
        }

        public override AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            if (!ValidateExecute(context, (NumChildren >= 4), out newNode, out rtrnValue))
                return AstExecResult.Error;

            // This pop is the init or increment result; it was pushed last, so it comes off first
            // and is ignored.
            context.PopParam(this);
            bool condition = ToBoolean(context.PopParam(this));
            if (condition)
                return PushNode(Children[3], true, out newNode);

            return AstExecResult.Ok;
        }
    }
}
