/*
 * Variable reference node that reads a variable's value or, for assignment targets, returns a
 * writable AseVarRef. Index children turn the access into a list element (one index) or a table
 * element (two indexes). PreExecute pushes the index nodes on the context, and DoEvaluate pops
 * their values and looks the name up in the explicit or default scope. On assignment it creates
 * the variable when missing and converts it to the list or table type the indexes imply. It
 * returns either the element value or a reference to the element.
 */
using System;
using System.Drawing;

namespace PelteMex.AseCore.Ast
{
    public class AstVariable : AstNode
    {
        protected int _numOperands;
        /// <summary>
        /// Chooses which context lookup and store DoEvaluate uses: Local, Global, or any other
        /// value for the default search.
        /// </summary>
        protected AstVariableScope _explicitScope;
        protected string _name;

        public override AstType Type => AstType.Variable;
        public override string NodeString => _name;
        public override int Precedence => 20;
        public override AstAssociativity Associativity => AstAssociativity.Left;
        public override Color Color => VariableColor;
        public override int NumOperands => _numOperands;

        public string Name => _name;
        public virtual AstNode NameNode => null;

        public virtual AstNode FirstIndexNode
        {
            get
            {
                if (NumChildren <= 0)
                    return null;

                return Children[0];
            }
        }

        public virtual AstNode SecondIndexNode
        {
            get
            {
                if (NumChildren <= 1)
                    return null;

                return Children[1];
            }
        }

        public virtual AstVariableType VarType => AstVariableType.Regular;
        public AstVariableScope ExplicitScope
        {
            get => _explicitScope;
            set => _explicitScope = value;
        }

        public override void IncOperandCount()
        {
            _numOperands++;
        }

        public AstVariable(string tokenVal)
        {
            // A null token leaves _name unset; AstDynamicVariable passes null and supplies its
            // name through CalcName.
            if (tokenVal != null)
                _name = tokenVal;
        }

        public override AstNode Clone()
        {
            AstVariable cloned = new AstVariable(_name);
            DoClone(cloned);
            return cloned;
        }

        protected override void DoClone(AstNode destNode)
        {
            if (destNode is not AstVariable cloned)
                return;

            cloned._numOperands = _numOperands;
            cloned._explicitScope = _explicitScope;
            cloned._name = _name;

            base.DoClone(destNode);
        }

        public virtual string CalcName(IAstExecContext context)
        {
            return _name;
        }

        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            bool pushed = false;

            // The second index is pushed before the first, so the first comes off first in
            // DoEvaluate.
            AstNode idx2 = SecondIndexNode;
            if (idx2 != null)
            {
                context.PushParam(this, idx2);
                pushed = true;
            }

            AstNode idx1 = FirstIndexNode;
            if (idx1 != null)
            {
                // An "@" first index is never pushed; DoEvaluate substitutes a fixed number for it
                // without popping.
                if (idx1.Type != AstType.Variable || !string.Equals((idx1 as AstVariable)._name, "@", StringComparison.OrdinalIgnoreCase))
                {
                    context.PushParam(this, idx1);
                    pushed = true;
                }
            }

            return pushed;
        }

        public override object Evaluate(IAstExecContext context)
        {
            // the first child of a variable within an assignment is always passed as a ref
            bool isAssignment = false;
            // A variable on the right-hand side has a Prev sibling, so it is read as a value.
            if (Parent != null)
            {
                if (Parent.Type == AstType.Assignment)
                {
                    if (Prev == null)
                        isAssignment = true;
                }
            }

            return DoEvaluate(context, isAssignment, false);
        }

        public object EvaluateAsRef(IAstExecContext context)
        {
            return DoEvaluate(context, true, false);
        }

        public object EvaluateAsRef(IAstExecContext context, bool alwaysCreateLocal)
        {
            return DoEvaluate(context, true, alwaysCreateLocal);
        }

        protected object DoEvaluate(IAstExecContext context, bool isAssignment, bool alwaysCreateLocal)
        {
            object idx1 = null;
            object idx2 = null;

            string name = CalcName(context);
            // A null or empty name, such as a dynamic name that evaluated to null, yields null.
            if (name == null || name.Length <= 0)
                return null;

            // determine if this is a list or table
            AseVarType varType = AseVarType.Variable;
            AstNode opIdx = FirstIndexNode;

            if (opIdx != null)
            {
                if (opIdx.Type == AstType.Variable && string.Equals((opIdx as AstVariable)._name, "@", StringComparison.OrdinalIgnoreCase))
                    idx1 = -2147483647;
                else
                    idx1 = context.PopParam(this);

                // A missing index value defaults to 1, so an index that evaluated to null
                // addresses element 1.
                if (idx1 == null)
                    idx1 = 1;

                opIdx = SecondIndexNode;
                // One index makes a List and two make a Table. For example, x[2] gives a List with
                // idx1 2, while x[2,3] gives a Table with idx1 2 and idx2 3.
                if (opIdx == null)
                    varType = AseVarType.List;
                else
                {
                    varType = AseVarType.Table;
                    idx2 = context.PopParam(this);
                    if (idx2 == null)
                        idx2 = 1;
                }
            }

            // get existing value, if any
            AseVarRef varRef = null;
            AseVariable val = null;

            if (_explicitScope == AstVariableScope.Local)
                varRef = context.GetLocal(name);
            else if (_explicitScope == AstVariableScope.Global)
                varRef = context.GetGlobal(name);
            else
                varRef = context.GetVariable(name);

            // if the variable does not exist, we need to create it so we can assign the value for assignments
            // fix up the type to match the indexes if we are doing a conversion on assignment
            // if not, just return null since this doesn't exist
            if (varRef == null)
            {
                if (isAssignment)
                {
                    IAseVariableStore store = null;
                    // The factory builds a variable of the type the indexes imply.
                    val = AseVariable.Factory(varType);

                    // Without an explicit scope a new variable is created as a local, even though
                    // the lookup used GetVariable.
                    if (_explicitScope == AstVariableScope.Local)
                        store = context.SetLocal(name, val);
                    else if (_explicitScope == AstVariableScope.Global)
                        store = context.SetGlobal(name, val);
                    else
                        store = context.SetLocal(name, val);

                    // A ref is built only when the store and the new variable both exist;
                    // otherwise the null check below returns null.
                    if (store != null && val != null)
                        varRef = new AseVarRef(store, name, val);
                }

                if (varRef == null)
                    return null;
            }

            // for set we need to convert our variable to the new type in the correct scope
            val = varRef.Var;
            if (isAssignment)
            {
                AseVariable newVar = null;
                // The existing variable is converted to the type the indexes imply. When ConvertTo
                // returns a different object, SetValue stores it in place of the old one, and a
                // failed store yields null.
                if (val != null)
                    newVar = val.ConvertTo(varType);

                // if the new var is the same as the old var, just use the old var
                if (newVar != val)
                {
                    // set the correct scope
                    if (!varRef.SetValue(newVar))
                        return null;
                }

                // if we have indexes, always return a reference to the variable
                if (newVar != null)
                {
                    // The returned reference points at the addressed element rather than the whole
                    // variable; with no indexes both index arguments are null.
                    newVar = newVar.GetElementRef(idx1, idx2);
                    if (newVar == null)
                        return null;
                }

                // set value to correct index value
                varRef.Var = newVar;

                // Callers such as AstAssignment then call SetValue on this ref to write the
                // assigned value.
                return varRef;
            }
            
            // read - returns value not reference
            else
            {
                // Reads return the element's value, not a reference; a missing variable has
                // already returned null above.
                if (val != null)
                    return val.GetElement(idx1, idx2);
            }

            return null;
        }
    }
}
