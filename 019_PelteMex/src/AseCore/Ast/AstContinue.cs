/*
 * Continue statement node whose execution yields no next node and a null value, reporting only
 * AstExecResult.Continue through the shared ReturnExecute helper so whatever invoked Execute
 * decides what follows.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstContinue : AstFlowControl
    {
        public override string NodeString => "CONTINUE";

        public override AstFlowControlType FlowControlType => AstFlowControlType.Continue;

        public AstContinue()
        {
        }

        public AstContinue(AstFlag flags)
        {
            Flags = flags;
        }

        public override AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            return ReturnExecute(AstExecResult.Continue, null, out newNode, out rtrnValue);
        }

        public override AstNode Clone()
        {
            AstContinue cloned = new AstContinue();
            DoClone(cloned);
            return cloned;
        }
    }
}
