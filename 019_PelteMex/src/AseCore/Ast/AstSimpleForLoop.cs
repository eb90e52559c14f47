/*
 * Counting FOR loop whose five children are the variable, start, end, step and body nodes. On each
 * pass PreExecute pushes the end value, then the start node on the first pass or the step node on
 * later passes, and finally the variable's own index nodes. Execute pops them in reverse order.
 * The first pass assigns the start value to the variable, later passes add the step, and the body
 * runs while the variable compares at or below the end value.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstSimpleForLoop : AstLoop
    {
        public override AstLoopType LoopType => AstLoopType.SimpleFor;

        public AstNode VarNode
        {
            get
            {
                if (NumChildren <= 0)
                    return null;

                return Children.First;
            }
        }

        public AstNode MinNode
        {
            get
            {
                if (NumChildren <= 1)
                    return null;

                return VarNode.Next;
            }
        }

        public AstNode MaxNode
        {
            get
            {
                if (NumChildren <= 2)
                    return null;

                return MinNode.Next;
            }
        }

        public AstNode StepNode
        {
            get
            {
                if (NumChildren <= 3)
                    return null;

                return MaxNode.Next;
            }
        }

        public AstSimpleForLoop()
        {
        }

        public AstSimpleForLoop(AstFlag flags)
        {
            Flags = flags;
        }

        public override AstNode Clone()
        {
            AstSimpleForLoop cloned = new AstSimpleForLoop();
            DoClone(cloned);
            return cloned;
        }

        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            if (NumChildren < 5)
                return false;

            AstNode max = Children[2];
            // The local named body holds Children[1], the start node, on the first pass and
            // Children[3], the step node, when looping.
            AstNode body = Children[loop ? 3 : 1];

            context.PushParam(this, max);
            context.PushParam(this, body);

            AstNode var = Children[0];
            var.PreExecute(context, loop);

            return true;
        }

        public override AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            if (!ValidateExecute(context, (NumChildren >= 5), out newNode, out rtrnValue))
                return AstExecResult.Error;

            // load VAR first so we can get a ref to the variable to increment it
            AstNode var = Children.First;
            if (var.Type != AstType.Variable)
                return AstExecResult.Error;

            // Resolving the reference pops the variable's index values and creates the variable
            // when it does not yet exist.
            AseVarRef varRef = (var as AstVariable).EvaluateAsRef(context, true) as AseVarRef;
            if (varRef == null)
                return AstExecResult.Error;

            AseVariable varVal = varRef.Var;

            // now load the step to add if we are looping
            if (!loop)
            {
                varRef.SetValue(context.PopParam(this));
                // Re-read the variable after SetValue so the later comparison uses what is now
                // stored.
                varVal = varRef.Var;
            }
            else
            {
                object step = context.PopParam(this);
                if (varVal.Value == null)
                    return AstExecResult.Error;

                // if this is a number, add the step to it, otherwise append the step as text
                if (varVal.Value is double)
                    varVal.Value = ToDouble(varVal.Value) + ToDouble(step);
                else
                    varVal.Value = string.Concat(varVal.Value, step);
            }

            // now do the for loop condition
            object max = context.PopParam(this);
            // Example with numbers: start 1, end 3 and step 1 run the body with 1, 2 and 3. At 4
            // the comparison is positive and execution moves on.
            if (context.Compare(varVal.Value, max) <= 0)
                return PushNode(Children[4], true, out newNode);

            // go to next node
            return AstExecResult.Ok;
        }
    }
}
