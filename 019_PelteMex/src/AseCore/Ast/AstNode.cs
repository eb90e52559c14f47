using System;

using PelteMex.Core;
using PelteMex.AseCore.Engine;


namespace PelteMex.AseCore.Ast
{
    //=========================================================================---
    public class AstNode : TreeListNode<AstNode>
    {

        public static System.Drawing.Color DefaultColor   = System.Drawing.Color.Black;
        public static System.Drawing.Color DelimiterColor = System.Drawing.Color.Black;
        public static System.Drawing.Color CommentColor   = System.Drawing.Color.Purple;
        public static System.Drawing.Color KeywordColor   = System.Drawing.Color.Blue;
        public static System.Drawing.Color FunctionColor  = System.Drawing.Color.Black;
        public static System.Drawing.Color VariableColor  = System.Drawing.Color.Red;
        public static System.Drawing.Color LiteralStringColor = System.Drawing.Color.Green;
        public static System.Drawing.Color LiteralNumberColor = System.Drawing.Color.Green;
        public static System.Drawing.Color LiteralConstantColor = System.Drawing.Color.Blue;
        public static System.Drawing.Color OperatorColor = System.Drawing.Color.DarkCyan;

        /// <summary>
        /// Higher values bind tighter. MOD and MULDIV share level 8, so they group by
        /// associativity.
        /// </summary>
        protected const int FUNCTION_PRECEDENCE = 30;
        protected const int ARRAYINDEX_PRECEDENCE = 21;
        protected const int VARIABLE_PRECEDENCE = 20;
        protected const int UNARY_PRECEDENCE = 10;
        protected const int EXP_PRECEDENCE = 9;
        protected const int MOD_PRECEDENCE = 8;
        protected const int MULDIV_PRECEDENCE = 8;
        protected const int ADDSUB_PRECEDENCE = 7;
        protected const int COMPARE_PRECEDENCE = 6;
        protected const int EQUAL_PRECEDENCE = 5;
        protected const int AND_PRECEDENCE = 4;
        protected const int OR_PRECEDENCE = 3;
        protected const int ASSIGNMENT_PRECEDENCE = 2;
        protected const int LITERAL_PRECEDENCE = 0;


        //=------------------------------------------------------------------------=
        #region Locals
        
        public AstFlag Flags;
        
        #endregion
        //=------------------------------------------------------------------------=
        #region Properties

        public virtual AstType Type => AstType.None;

        public virtual string NodeString => "";

        public virtual bool CanStep => false;

        public virtual int Precedence => 0;

        public virtual AstAssociativity Associativity => AstAssociativity.None;

        public virtual int NumOperands => 0;

        public virtual System.Drawing.Color Color => DefaultColor;

        public virtual AseTokenType TokenType => AseTokenType.None;

        public virtual bool CanExecute => false;

        public virtual bool IsExecutableBlock => false;

        public virtual bool IsEndableBlock => false;

        public int LineNumber { get; set; }


        /// <summary>
        /// Will either return the parent ScriptBlock of this node 
        /// or it will go up our tree looking for one.
        /// </summary>
        public AstScriptBlock ScriptNode
        {
            // Walks from this node up through its parents, so a node outside any script block
            // gives null.
            get
            {
                AstNode node = this;
                AstScriptBlock scriptNode = null;
                while (node != null)
                {
                    scriptNode = node as AstScriptBlock;
                    if (scriptNode != null)
                        break;
                    node = node.Parent;
                }
                return scriptNode;
            }
        }


        /// <summary>
        /// Null when the node has no script block ancestor.
        /// </summary>
        public string TextLine
        {
            get
            {
                AstScriptBlock scriptNode = ScriptNode;
                return scriptNode == null ? null : scriptNode.GetScriptLine(LineNumber);
            }
        }

        #endregion
        //=------------------------------------------------------------------------=
        #region Execution
        
        // -------------------------------------------------------
        //      Purpose:
        // To perform an operation on a node (used for nodes that
        // have multiple children) between executions of the children.
        // Nodes that have one execution don't require this handler.
        //      Process:
        // It always returns false.  Subclasses will use this as needed.
        //      Return Value:
        // Generally false;
        public virtual bool PreExecute(IAstExecContext context, bool loop)
        {
            return false;
        }
        
        // -------------------------------------------------------
        //      Purpose:
        // To execute this node.
        //      Process:
        // Just returns ok and null.
        //      Return Value:
        // Look above!
        public virtual AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            newNode = null;
            rtrnValue = null;
            return AstExecResult.Ok;
        }

        // -------------------------------------------------------
        //      Purpose:
        // To evaluate the value of this node.
        //      Process:
        // Just returns null (no value).
        //      Return Value:
        // Look above!
        public virtual object Evaluate(IAstExecContext context)
        {
            return null;
        }
        
        // -------------------------------------------------------
        //      Purpose:
        // To tell this node that one of its operands (children)
        // has been added.
        //      Process:
        // Does nothing here.  Subclasses will use this as needed.
        public virtual void IncOperandCount()
        {
        }
        
        // -------------------------------------------------------
        //      Purpose:
        // To tell this node that one of its operands (children)
        // has been removed.
        //      Process:
        // Does nothing here.  Subclasses will use this as needed.
        public virtual void DecOperandCount()
        {
        }
        
        #endregion
        //=------------------------------------------------------------------------=
        #region Constructors

        public AstNode()
        {
            LineNumber = -1;
        }
        
        public AstNode(int lineNumber)
        {
            LineNumber = lineNumber;
        }

        #endregion
        //=------------------------------------------------------------------------=
        #region Flags

        public void AddFlag(AstFlag flag)
        {
            Flags |= flag;
        }

        #endregion
        //=------------------------------------------------------------------------=
        #region Helper functions
                
        public int ComparePrecendence(AstNode otherNode)
        {
            // -------------------------------------------------------
            //      Purpose:
            // Compares our precendence to that of another ast node.
            //      Process:
            // Returns 1 if this node takes precedence, 0 if the
            // other node does.
            // This is used for operator parsing.
            if (Precedence > otherNode.Precedence)
                return 1;
            if (Precedence < otherNode.Precedence)
                return 0;

            if (Associativity == AstAssociativity.Right && otherNode.Associativity == AstAssociativity.Right)
                return 1;

            return 0;
        }

        #endregion
        //=------------------------------------------------------------------------=
        //=------------------------------------------------------------------------=
        #region Copy functions

        public override AstNode Clone()
        {
            AstNode dest = new AstNode();
            DoClone(dest);
            return dest;
        }

        protected virtual void DoClone(AstNode destNode)
        {
            if (!(destNode is AstNode dest))
                return;

            dest.Flags = Flags;
            base.DoClone(destNode);
        }
    
        /// <summary>
        /// A null node, or an executable block with no children, is reported as Error instead of
        /// being pushed.
        /// </summary>
        protected AstExecResult PushNode(AstNode node, bool isLoop, out AstNode newNode)
        {
            // This means we had a null block ({;}) like {;} or blocks or a block loop with ({yes,;}) (invalid) so just bail
            if (node == null || (node.IsExecutableBlock && node.NumChildren <= 0))
            {
                newNode = null;
                return AstExecResult.Error;
            }

            // Set the node to execute and return push block if not a block loop
            newNode = node;
            return isLoop ? AstExecResult.PushBlockLoop : AstExecResult.PushBlock;
        }

        protected bool ValidateExecute(IAstExecContext context, bool condition, out AstNode newNode, out object rtrnValue)
        {
            newNode = null;
            rtrnValue = null;
            if (context == null || !condition)
                return false;

            return true;
        }


        /// <summary>
        /// Only double, float and int count as numbers; other numeric types such as long or decimal
        /// do not.
        /// </summary>
        protected bool IsNumberType(object obj)
        {
            // Check for a numeric type we can work with
            return obj is double || obj is float || obj is int;
        }

        /// <summary>
        /// Values that cannot be converted become 0.0 instead of throwing.
        /// </summary>
        protected double ToDouble(object obj)
        {
            if (obj == null)
                return 0.0;

            try
            {
                return Convert.ToDouble(obj);
            }
            catch
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Values that cannot be converted become false instead of throwing.
        /// </summary>
        protected bool ToBoolean(object obj)
        {
            if (obj == null)
                return false;

            try
            {
                return Convert.ToBoolean(obj);
            }
            catch
            {
                return false;
            }
        }

        #endregion
        //=------------------------------------------------------------------------=
        //=------------------------------------------------------------------------=
        #region Factorys

        public static AstNode Factory(AseTokenType type, string tokenVal, bool allowUnary)
        {
            // Create a node object.  This function will first
            // check the type of node, and create an object of
            // that type.
            // The node starts out with no children and default
            // attributes set according to the type of node.
            if (type == AseTokenType.Not)
                return new AstNot();
            if (type == AseTokenType.Exponent)
                return new AstExponent();
            if (type == AseTokenType.Modulus)
                return new AstModulus();
            if (type == AseTokenType.Multiply)
                return new AstMultiply();
            if (type == AseTokenType.Divide)
                return new AstDivide();
            if (type == AseTokenType.Add)
            {
                if (allowUnary)
                    return null;
                return new AstAdd();
            }
            if (type == AseTokenType.Subtract)
            {
                if (allowUnary)
                    return new AstNegate();
                return new AstSubtract();
            }
            if (type == AseTokenType.Equal)
                return new AstEqual();
            if (type == AseTokenType.LessThan)
                return new AstLessThan();
            if (type == AseTokenType.GreaterThan)
                return new AstGreaterThan();
            if (type == AseTokenType.Numeric)
                return new AstNumber(tokenVal);
            if (type == AseTokenType.String)
                return new AstString(tokenVal);
            if (type == AseTokenType.LeftBracket)
                return new AstArrayIndex();
            // A closing brace token produces a dynamic-variable node.
            if (type == AseTokenType.RightBrace)
                return new AstDynamicVariable();
            if (type == AseTokenType.Word)
                return Factory(tokenVal);

            // Token types not listed above are wrapped in a generic token node.
            return new AstToken(type);
        }
        
        // -------------------------------------------------------
        //      Purpose:
        // To create an AstNode from a word token.
        //      Process:
        // First checks if the token is a "keyword" (text but not
        // surrounded by quotes).  These keywords are usually
        // used as the token for another node.
        // Otherwise, a variable node is created for the token.
        public static AstNode Factory(string tokenVal)
        {
            // Create a node object.  This function will first
            // check the type of node, and create an object of
            // that type.
            // It starts out with no children and default
            // attributes set according to the type of node.

            // See if this is a keyword (true, false, null, AND, OR, NOT)
            if (string.Equals(tokenVal, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(tokenVal, "yes", StringComparison.OrdinalIgnoreCase))
                return new AstTrue();
            if (string.Equals(tokenVal, "false", StringComparison.OrdinalIgnoreCase) || string.Equals(tokenVal, "no", StringComparison.OrdinalIgnoreCase))
                return new AstFalse();
            if (string.Equals(tokenVal, "null", StringComparison.OrdinalIgnoreCase))
                return new AstNull();
            if (string.Equals(tokenVal, "AND", StringComparison.OrdinalIgnoreCase))
                return new AstAnd();
            if (string.Equals(tokenVal, "OR", StringComparison.OrdinalIgnoreCase))
                return new AstOr();
            if (string.Equals(tokenVal, "NOT", StringComparison.OrdinalIgnoreCase))
                return new AstNot();

            return new AstVariable(tokenVal);
        }

        #endregion
    }
    //=========================================================================---
}
