using System;

using PelteMex.AseCore.Engine;
using PelteMex.Core;

namespace PelteMex.AseCore.Ast
{
    //=========================================================================---
    public class AstBlock : AstNode
    {
        //=------------------------------------------------------------------------=
        #region Node execution

        public override AstType Type => AstType.Block;

        public override string NodeString => "BLOCK";

        public override bool CanExecute => true;

        public override bool IsExecutableBlock => true;

        /// <summary>
        /// Returns the block itself to be pushed, so the engine steps into its children instead of
        /// evaluating it here. An empty block gives Error.
        /// </summary>
        public override AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            // -------------------------------------------------------
            //      Purpose:
            // This function is overridden here because
            // we don't return a node to push because we want
            // to traverse INTO this node but NOT execute the
            // actually code block (since it is between { and })!
            rtrnValue = null;
            return PushNode(this, false, out newNode);
        }

        #endregion
        //=------------------------------------------------------------------------=
        #region Constructors

        public AstBlock()
        {
        }
        public AstBlock(AstFlag flags)
        {
            Flags = flags;
        }

        #endregion
        //=------------------------------------------------------------------------=
        #region Node clone

        public override AstNode Clone()
        {
            AstBlock dest = new AstBlock();
            DoClone(dest);
            return dest;
        }

        #endregion
        //=------------------------------------------------------------------------=
    }
}
