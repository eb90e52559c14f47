/*
 * WHILE loop whose children are the condition and the body. PreExecute pushes the condition node,
 * and Execute pops its value. When ToBoolean gives true, Execute pushes the body with the loop
 * flag set; otherwise it returns Ok so execution continues past the loop.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstWhileLoop : AstLoop
    {
        public override string NodeString => "LOOP WHILE";

        public override AstLoopType LoopType => AstLoopType.While;

        public AstWhileLoop()
        {
        }

        public AstWhileLoop(AstFlag flags)
        {
            Flags = flags;
        }

        public override AstNode Clone()
        {
            AstWhileLoop cloned = new AstWhileLoop();
            DoClone(cloned);
            return cloned;
        }

        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            // A loop missing its body or its context pushes nothing and reports false.
            if (context == null || NumChildren < 2)
                return false;

            AstNode expNode = Children.First;
            context.PushParam(this, expNode);
            return true;
        }

        public override AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            if (!ValidateExecute(context, (NumChildren >= 2), out newNode, out rtrnValue))
                return AstExecResult.Error;

            bool condition = ToBoolean(context.PopParam(this));
            if (condition)
                return PushNode(Children[1], true, out newNode);
            
            return AstExecResult.Ok;
        }
    }
}
