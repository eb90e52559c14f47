/*
 * Block-ending keyword node with no execution logic of its own; AstRandom leaves a trailing END
 * child out of the options it picks from.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstEnd : AstKeyword
    {
        public override AstType Type => AstType.End;
        public override string NodeString => "END";

        public AstEnd()
        {
        }

        public AstEnd(AstFlag flags)
        {
            Flags = flags;
        }

        public override AstNode Clone()
        {
            AstEnd cloned = new AstEnd();
            DoClone(cloned);
            return cloned;
        }
    }
}
