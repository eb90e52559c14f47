/*
 * Block node for an option, drawn in the keyword color and flagged as an executable block; it adds
 * no execution logic beyond what AstBlock provides.
 */
using System.Drawing;

namespace PelteMex.AseCore.Ast
{
    public class AstOption : AstBlock
    {
        public override AstType Type => AstType.Option;
        public override string NodeString => "OPTION";

        public override Color Color => KeywordColor;

        public override bool IsExecutableBlock => true;

        public AstOption()
        {
        }

        public AstOption(AstFlag flags)
        {
            Flags = flags;
        }

        public override AstNode Clone()
        {
            AstOption cloned = new AstOption();
            DoClone(cloned);
            return cloned;
        }
    }
}
