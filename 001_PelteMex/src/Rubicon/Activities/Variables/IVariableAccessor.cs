/*
 * Converts variables both ways between MpsVariable and ProjectVariable, and between AseVariable
 * and plain object values shaped by a Constraint, always within an MpsContext.
 */
using PelteMex.AseCore.Ast;
using PelteMex.Rubicon.Activities.Variables;
using ProjectSys;

namespace PelteMex.Rubicon.Activities.Variables;

public interface IVariableAccessor
{
    ProjectVariable ToProjectVariable(MpsVariable var, MpsContext projectContext);

    MpsVariable ToMpsVariable(ProjectVariable projectVariable, MpsContext projectContext);

    object ToProjectVariableValue(AseVariable var, Constraint constraint, MpsContext projectContext);

    AseVariable ToAseVariable(object var, MpsContext projectContext);
}
