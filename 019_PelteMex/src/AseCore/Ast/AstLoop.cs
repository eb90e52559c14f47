/*
 * Base for the loop nodes, marking them as steppable, executable, endable blocks with the LOOP
 * display text unless overridden, and carrying the shared _maxLoops constant.
 */
namespace PelteMex.AseCore.Ast
{
    public abstract class AstLoop : AstKeyword
    {
        protected const int _maxLoops = 10000;

        public override AstType Type => AstType.Loop;
        public override string NodeString => "LOOP";

        public override bool CanStep => true;
        public override bool CanExecute => true;
        public override bool IsEndableBlock => true;
        public virtual AstLoopType LoopType => AstLoopType.Unknown;

        protected AstLoop()
        {
        }
    }
}
