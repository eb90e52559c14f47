/*
 * Variable whose name is computed at run time from its first child instead of being fixed at parse
 * time, so its index nodes shift to the second and third children. PreExecute pushes the index
 * nodes through the base class and then pushes the name node last. CalcName, which DoEvaluate
 * calls before popping any index, pops that name value and converts it to text.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstDynamicVariable : AstVariable
    {
        public override string NodeString => "DYNAMIC VARIABLE";

        public override AstNode NameNode
        {
            get
            {
                if (NumChildren <= 0)
                    return null;

                return Children[0];
            }
        }

        public override AstNode FirstIndexNode
        {
            get
            {
                if (NumChildren <= 1)
                    return null;

                return Children[1];
            }
        }

        public override AstNode SecondIndexNode
        {
            get
            {
                if (NumChildren <= 2)
                    return null;

                return Children[2];
            }
        }

        public override AstVariableType VarType => AstVariableType.Dynamic;

        /// <summary>
        /// Passing null leaves the inherited name unset, because the name comes from CalcName
        /// instead.
        /// </summary>
        public AstDynamicVariable()
            : base(null)
        {
            _numOperands = 1; // push the dynamic name node
        }

        public override AstNode Clone()
        {
            AstDynamicVariable cloned = new AstDynamicVariable();
            DoClone(cloned);
            return cloned;
        }

        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            base.PreExecute(context, loop);
            context.PushParam(this, Children[0]);
            return true;
        }

        public override string CalcName(IAstExecContext context)
        {
            if (NumChildren < 1)
                return null;

            object name = context.PopParam(this);
            if (name != null)
                return name.ToString();

            return null;
        }
    }
}
