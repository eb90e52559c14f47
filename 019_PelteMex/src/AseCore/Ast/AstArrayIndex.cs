/*
 * Marks an array index in the syntax tree, overriding only its type, its precedence of 21, just
 * above variables, and cloning.
 */
namespace PelteMex.AseCore.Ast
{
    //=========================================================================---
    public class AstArrayIndex : AstNode
    {
        //=------------------------------------------------------------------------=
        #region Node function implementation

        public override AstType Type => AstType.ArrayIndex;

        public override int Precedence => ARRAYINDEX_PRECEDENCE;

        /// <summary>
        /// DoClone copies the flags onto the fresh node.
        /// </summary>
        public override AstNode Clone()
        {
            AstArrayIndex dest = new AstArrayIndex();
            DoClone(dest);
            return dest;
        }

        #endregion
        //=------------------------------------------------------------------------=
    }
}
