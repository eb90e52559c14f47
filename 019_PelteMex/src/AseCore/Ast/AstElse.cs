/*
 * Else branch node. Executing it checks that at least one child exists and hands the first child
 * to PushNode with the loop flag false; if that check fails it returns an error result.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstElse : AstKeyword
    {
        public override AstType Type => AstType.Else;
        public override string NodeString => "ELSE";

        public override bool CanExecute => true;

        public AstElse()
        {
        }

        public AstElse(AstFlag flags)
        {
            Flags = flags;
        }

        public override AstNode Clone()
        {
            AstElse cloned = new AstElse();
            DoClone(cloned);
            return cloned;
        }

        public override AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            if (!ValidateExecute(context, (NumChildren >= 1), out newNode, out rtrnValue))
                return AstExecResult.Error;

            return PushNode(Children.First, false, out newNode);
        }
    }
}
