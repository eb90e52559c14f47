/*
 * Passes numbers through unchanged in both directions; a null AseVariable gives null outward.
 */
using PelteMex.AseCore.Ast;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities.Variables
{
    public class NumberVariableAccessor : BaseVariableAccessor
    {
        public NumberVariableAccessor(IRendererValueConverter converter)
            : base(converter)
        {
        }

        public override object ToProjectVariableValue(AseVariable var, Constraint constraint, ProjectSys.MpsContext projectContext)
        {
            return var?.Value;
        }

        public override AseVariable ToAseVariable(object var, ProjectSys.MpsContext projectContext)
        {
            return new AseSingleVar(var);
        }

        public override Constraint GetConstraint(AseVarConstraint constraint, ProjectSys.MpsProject project)
        {
            // Wraps the given constraint without a null check, unlike ListVariableAccessor.
            return new Constraint(constraint);
        }
    }
}
