/*
 * Function call node that holds the function's name and counts its arguments. PreExecute pushes
 * the argument children from last to first. Evaluate leaves the call itself to the context's
 * ExecuteFunction and returns whatever value that reports.
 */
using System.Drawing;

namespace PelteMex.AseCore.Ast
{
    public class AstFunction : AstNode
    {
        /// <summary>
        /// Argument count, raised by IncOperandCount and copied by DoClone.
        /// </summary>
        protected int _numOperands;
        protected string _name;

        public override AstType Type => AstType.Function;
        public override string NodeString => _name;
        public override bool CanStep => true;
        public override int Precedence => 30;
        public override int NumOperands => _numOperands;
        public override Color Color => FunctionColor;

        public string Name => _name;

        public AstFunction(string tokenVal)
        {
            _name = tokenVal;
        }

        public override AstNode Clone()
        {
            AstFunction cloned = new AstFunction(_name);
            DoClone(cloned);
            return cloned;
        }

        protected override void DoClone(AstNode destNode)
        {
            // If the target is not a function node, neither this count nor the base state is
            // copied.
            if (destNode is not AstFunction cloned)
                return;

            cloned._numOperands = _numOperands;

            base.DoClone(destNode);
        }

        public override void IncOperandCount()
        {
            _numOperands++;
        }

        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            // A call with no arguments pushes nothing and reports false.
            if (NumChildren <= 0)
                return false;

            AstNode cur = Children.Last;
            while (cur != null)
            {
                context.PushParam(this, cur);
                cur = cur.Prev;
            }

            return true;
        }

        public override object Evaluate(IAstExecContext context)
        {
            if (context == null)
                return null;

            context.ExecuteFunction(this, out object rtrn);
            return rtrn;
        }
    }
}
