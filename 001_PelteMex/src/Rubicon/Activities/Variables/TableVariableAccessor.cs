/*
 * Converts between the engine's AseTableVar and the nested Table and Column objects, which
 * ListVariableAccessor also uses. Column metadata and the four constraint fields are copied one by
 * one. Each cell is converted by the accessor registered for its column's type, and column i's
 * type governs the i-th item of every row.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac.Features.Indexed;
using PelteMex.AseCore.Ast;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities.Variables
{
    public class TableVariableAccessor : BaseVariableAccessor
    {
        private readonly IIndex<AseValueType, IVariableAccessor> _accessors;

        public TableVariableAccessor(IRendererValueConverter converter, IIndex<AseValueType, IVariableAccessor> accessors
        ) : base(converter)
        {
            _accessors = accessors;
        }

        public override object ToProjectVariableValue(AseVariable var, Constraint constraint,
            ProjectSys.MpsContext projectContext)
        {
            // The variable must be an AseTableVar, or the cast throws.
            var table = (AseTableVar)var;
            var columns = new List<Column>();
            foreach (var column in table.GetColumns())
            {
                var col = new Column
                {
                    Name = column.Name,
                    Type = column.ValueType,
                    Description = column.Description,
                    DisplayIndex = column.DisplayIndex,
                    Width = column.Width,
                    Constraint = new Constraint
                    {
                        Type = column.Constraint.Type,
                        EnumName = column.Constraint.EnumName,
                        MinValue = column.Constraint.MinValue,
                        MaxValue = column.Constraint.MaxValue
                    }
                };

                // For an enum column, Enum receives the ValueText of each entry of the named enum
                // in the root project. For example, an enum with Low and High gives ["Low",
                // "High"].
                if (!string.IsNullOrEmpty(col.Constraint.EnumName))
                {
                    var enumType = projectContext.RootProject.GetEnum(column.Constraint.EnumName);
                    col.Constraint.Enum = enumType.Select(x => x.ValueText).ToArray();
                }

                columns.Add(col);
            }

            var values = new List<List<object>>();
            foreach (var row in table.EnumRows())
            {
                var r = new List<object>();
                var items = row.EnumItems().ToArray();
                for (var i = 0; i < items.Length; i++)
                {
                    // Column i's type selects the accessor for cell i.
                    var accessor = GetAccessor(columns.ElementAt(i).Type);
                    // Each cell gets the constraint passed to this method, not its column's own
                    // constraint.
                    r.Add(accessor.ToProjectVariableValue(items[i], constraint, projectContext));
                }

                values.Add(r);
            }

            return new Table(columns, values);
        }

        public override AseVariable ToAseVariable(object var, ProjectSys.MpsContext projectContext)
        {
            // The reverse direction sets the four constraint fields only. Enum values and
            // DisplayIndex are not passed to AseTableColumn.
            var table = _converter.ConvertTo<Table>(var);
            var varTable = new AseTableVar();
            var columns = new List<AseTableColumn>();
            foreach (var column in table.Columns)
            {
                var constraint = new AseVarConstraint()
                {
                    Type = column.Constraint.Type,
                    EnumName = column.Constraint.EnumName,
                    MinValue = column.Constraint.MinValue,
                    MaxValue = column.Constraint.MaxValue
                };
                columns.Add(new AseTableColumn(column.Name, column.Description, column.Type, constraint, column.Width));
            }
            varTable.AddColumns(columns);
            foreach (var row in table.Values)
            {
                var r = new List<AseSingleVar>();
                for (var i = 0; i < row.Count; i++)
                {
                    var accessor = GetAccessor(table.Columns.ElementAt(i).Type);
                    // The accessor's result is wrapped in a further AseSingleVar before it is
                    // added to the row.
                    r.Add(new AseSingleVar(accessor.ToAseVariable(row[i], projectContext)));
                }
                varTable.AddRow(null, r);
            }

            return varTable;
        }
        
        private IVariableAccessor GetAccessor(AseValueType type)
        {
            // Returns null when no accessor is registered for the type.
            return _accessors.TryGetValue(type, out IVariableAccessor accessor) ? accessor : null;
        }

        /// <summary>
        /// Column metadata on the project side; Type selects the cell accessor for the column.
        /// </summary>
        public class Column
        {
            public string Name { get; set; }
            public AseValueType Type { get; set; }
            public string Description{ get; set; }
            public int DisplayIndex{ get; set; }
            public int Width { get; set; }
            public Constraint Constraint { get; set; }
        }

        /// <summary>
        /// Values holds rows of cells, and the i-th cell of each row belongs to Columns[i].
        /// </summary>
        public class Table
        {
            public List<Column> Columns { get; set; }
            public List<List<object>> Values { get; set; }

            public Table() { }

            public Table(List<Column> columns, List<List<object>> values)
            {
                Columns = columns;
                Values = values;
            }
        }
    }
}
