/*
 * Return statement node with an optional value expression as its only child. PreExecute pushes
 * that expression. Execute pops its value and reports AstExecResult.Return with it through
 * ReturnExecute.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstReturn : AstFlowControl
    {
        public override string NodeString => "RETURN";

        public override AstFlowControlType FlowControlType => AstFlowControlType.Return;

        public AstReturn()
        {
        }

        public AstReturn(AstFlag flags)
        {
            Flags = flags;
        }

        public override AstNode Clone()
        {
            AstReturn cloned = new AstReturn();
            DoClone(cloned);
            return cloned;
        }

        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            if (NumChildren < 1)
                return false;

            AstNode expNode = Children[0];
            context.PushParam(this, expNode);
            return true;
        }

        public override AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            // A bare return has nothing pushed, so it skips the pop and returns null.
            object value = NumChildren < 1 ? null : context.PopParam(this);
            return ReturnExecute(AstExecResult.Return, value, out newNode, out rtrnValue);
        }
    }
}
