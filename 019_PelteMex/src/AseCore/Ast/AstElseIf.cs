/*
 * Else-if branch reusing AstIf's condition and branch logic, with its own node type and text;
 * Clone builds an AstElseIf so copies keep that type.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstElseIf : AstIf
    {
        public override AstType Type => AstType.ElseIf;
        public override string NodeString => "ELSEIF";

        public AstElseIf()
        {
        }

        public AstElseIf(AstFlag flags)
        {
            Flags = flags;
        }

        public override AstNode Clone()
        {
            AstElseIf cloned = new AstElseIf();
            DoClone(cloned);
            return cloned;
        }
    }
}
