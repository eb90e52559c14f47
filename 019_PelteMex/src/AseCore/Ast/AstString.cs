/*
 * String literal that keeps its token text unchanged, shows it as the node string and returns it
 * from Evaluate; Clone passes the text through the constructor.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstString : AstLiteral
    {
        protected string _value;

        public override string NodeString => _value;
        public override AstLiteralType LiteralType => AstLiteralType.String;

        public AstString(string tokenVal)
        {
            _value = tokenVal;
        }

        public override AstNode Clone()
        {
            AstString cloned = new AstString(_value);
            DoClone(cloned);
            return cloned;
        }

        public override object Evaluate(IAstExecContext context)
        {
            return _value;
        }
    }
}
