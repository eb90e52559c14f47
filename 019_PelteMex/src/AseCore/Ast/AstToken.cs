/*
 * Wraps a raw token type that the node factory has no dedicated node class for.
 */
namespace PelteMex.AseCore.Ast
{
    //=========================================================================--- 
    public class AstToken : AstNode
    {
        public AseTokenType _type;
        
        //=------------------------------------------------------------------------=
        #region Constructors

        public AstToken(AseTokenType type)
        {
            _type = type;
        }

        #endregion
        //=------------------------------------------------------------------------=
        #region Node clone

        public override AstType Type => AstType.Token;

        /// <summary>
        /// Returns the stored token type, and NodeString shows that type's enum name.
        /// </summary>
        public override AseTokenType TokenType => _type;

        public override string NodeString => _type.ToString();

        public override AstNode Clone()
        {
            // The token type passes through the constructor, and DoClone copies the flags.
            AstToken node = new AstToken(_type);
            DoClone(node);
            return node;
        }

        #endregion
        //=------------------------------------------------------------------------=
    }
}
