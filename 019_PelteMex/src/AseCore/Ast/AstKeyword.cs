namespace PelteMex.AseCore.Ast
{
    //=========================================================================---
    public abstract class AstKeyword : AstNode
    {
        //=------------------------------------------------------------------------=
        #region Constructors

        protected AstKeyword()
        {
        }

        #endregion
        //=------------------------------------------------------------------------=
        #region Node function implementation

        public override System.Drawing.Color Color => AstNode.KeywordColor;

        #endregion
        //=------------------------------------------------------------------------=
    }
}
