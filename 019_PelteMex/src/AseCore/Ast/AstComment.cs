/*
 * Stores a comment's text as a syntax-tree node so it can be displayed: NodeString returns the
 * stored text and Color the shared comment color, while execution keeps the base no-op behavior.
 */
using System;

namespace PelteMex.AseCore.Ast
{
    //=========================================================================---
    public class AstComment : AstNode
    {
        //=------------------------------------------------------------------------=
        #region Locals
        
        protected string _comment;
        #endregion
        //=------------------------------------------------------------------------=
        #region Constructors

        public AstComment(string tokenVal)
        {
            _comment = tokenVal;
        }

        /// <summary>
        /// The text constructor runs first, then the flags are applied.
        /// </summary>
        public AstComment(string tokenVal, AstFlag flags) : this(tokenVal)
        {
            Flags = flags;
        }

        #endregion
        //=------------------------------------------------------------------------=
        #region Node clone

        public override AstType Type => AstType.Comment;

        public override string NodeString => _comment;

        public override System.Drawing.Color Color => AstNode.CommentColor;

        public override AstNode Clone()
        {
            // The text goes through the constructor, and DoClone then copies the flags.
            AstComment dest = new AstComment(_comment);
            DoClone(dest);
            return dest;
        }

        #endregion
        //=------------------------------------------------------------------------=
    }
}
