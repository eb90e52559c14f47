/*
 * Converts list variables between the engine's AseListVar and the project side's one-column
 * TableVariableAccessor.Table. Each element is converted by the accessor registered for the list's
 * value type in the keyed index. ToMpsVariable takes the list's constraint from the first column
 * of the initial-value table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac.Features.Indexed;
using PelteMex.AseCore.Ast;
using PelteMex.Rubicon.Rubicon; 

namespace PelteMex.Rubicon.Activities.Variables
{
    public class ListVariableAccessor : BaseVariableAccessor
    {
        private readonly IIndex<AseValueType, IVariableAccessor> _accessors;

        public ListVariableAccessor(IRendererValueConverter converter, IIndex<AseValueType, IVariableAccessor> accessors
        ) : base(converter)
        {
            _accessors = accessors;
        }

        public override ProjectSys.MpsVariable ToMpsVariable(ProjectVariable projectVariable, ProjectSys.MpsContext projectContext)
        {
            // The base accessor builds the variable, and this override then replaces only its
            // Constraint.
            var variable = base.ToMpsVariable(projectVariable, projectContext);

            // The list constraint comes from the first column of the initial-value table; an empty
            // column list leaves no constraint.
            if (variable.InitialValue != null)
            {
                // The null check uses the built variable's InitialValue, but the conversion reads
                // projectVariable.InitialValue.
                var table = _converter.ConvertTo<TableVariableAccessor.Table>(projectVariable.InitialValue);
                if (table.Columns.Count == 0)
                {
                    variable.Constraint = null;
                    return variable;
                }
                // For example, if the first column's constraint has MinValue 0 and MaxValue 10,
                // the list gets a new AseVarConstraint with those bounds. Only Type, EnumName,
                // MinValue and MaxValue are copied.
                var targetType = table.Columns.ElementAt(0).Constraint;
                variable.Constraint = new AseVarConstraint
                {
                    Type = targetType.Type,
                    EnumName = targetType.EnumName,
                    MinValue = targetType.MinValue,
                    MaxValue = targetType.MaxValue
                };
            }
            else
            {
                variable.Constraint = null;
            }

            return variable;
        }

        /// <summary>
        /// For a number list [1, 2, 3] with a constraint, the result has one column named "Value"
        /// and the rows [[1], [2], [3]]. Each item is converted by the element accessor using the
        /// same constraint.
        /// </summary>
        public override object ToProjectVariableValue(AseVariable var, Constraint constraint, ProjectSys.MpsContext projectContext)
        {
            AseListVar listVar = (AseListVar)var;

            List<TableVariableAccessor.Column> columns = new List<TableVariableAccessor.Column>();

            // With a null constraint no column is added, but the rows are still filled.
            if (constraint != null)
            {
                columns.Add(new TableVariableAccessor.Column
                {
                    Name = "Value",
                    Type = listVar.ValueType,
                    Description = "",
                    DisplayIndex = 0,
                    Width = 0,
                    Constraint = constraint
                });
            }

            var accessor = GetAccessor(listVar.ValueType);
            if (accessor == null)
            {
                // When no accessor is registered for the element type, the result is null rather
                // than a table.
                return null;
            }

            List<List<object>> values = new List<List<object>>();
            foreach (var value in listVar.EnumItems())
            {
                List<object> row = new List<object>();
                row.Add(accessor.ToProjectVariableValue(value, constraint, projectContext));
                values.Add(row);
            }

            return new TableVariableAccessor.Table(columns, values);
        }

        public override AseVariable ToAseVariable(object var, ProjectSys.MpsContext projectContext)
        {
            // Only the first column is used: its Type selects the element accessor, and row[0] of
            // each row is converted. A table with no columns gives null.
            var table = _converter.ConvertTo<TableVariableAccessor.Table>(var);
            if (table.Columns.Count > 0)
            {
                AseListVar listVar = new AseListVar();
                var valueType = table.Columns.ElementAt(0).Type;
                var accessor = GetAccessor(valueType);
                var results = from row in table.Values
                    select accessor.ToAseVariable(row[0], projectContext).Value;
                listVar.ValueType = valueType;
                listVar.SetValues(results.ToArray());
                return listVar;
            }

            return null;
        }

        public override Constraint GetConstraint(AseVarConstraint constraint, ProjectSys.MpsProject project)
        {
            // A null constraint gives null.
            return constraint is null ? null : new Constraint(constraint);
        }

        private IVariableAccessor GetAccessor(AseValueType type)
        {
            // TryGetValue on the Autofac index returns false when nothing is registered under the
            // key, and the method then returns null.
            return _accessors.TryGetValue(type, out IVariableAccessor accessor) ? accessor : null;
        }
    }
}
