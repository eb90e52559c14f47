using System.Collections.Generic;
using System.Diagnostics;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;
using PelteMex.LWData;

// This file contains functions related to the Ase Engine

namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// Every action in this class is listed under the System category, so each method's own
    /// attribute only needs its description key.
    /// </summary>
    [ActionAttr(null, null, ActionCategory.System)]
    public class EngineFuncs
    {
        // Functions @begin eng

        /// <summary>
        /// Converts 100-nanosecond ticks to seconds.
        /// </summary>
        [ActionAttr(true)]
        public static double NsecToDouble(long nsecs)
        {
            // There are 10,000,000 ticks of 100 ns in one second, so 15,000,000 ticks gives 1.5 s.
            return nsecs / 10000000.0;
        }

        /// <summary>
        /// Converts seconds to 100-nanosecond ticks.
        /// </summary>
        [ActionAttr(true)]
        public static long DoubleToNsec(double secs)
        {
            // The cast truncates toward zero. For example, 1.00000009 s gives 10,000,000.9, which
            // becomes 10,000,000 ticks.
            return (long)(secs * 10000000.0);
        }

        /// <summary>
        /// Converts seconds to milliseconds.
        /// </summary>
        [ActionAttr(true)]
        public static uint DoubleToMsec(double secs)
        {
            // Fractions of a millisecond are dropped. For example, 0.0019 s gives 1.9, which
            // becomes 1 ms, and 1.5 s gives 1500 ms.
            return (uint)(secs * 1000.0);
        }

        /// <summary>
        /// Converts an object into a string.
        /// </summary>
        [ActionAttr("ToString_DescriptionKey")]
        public static string ToString([ActionParam("ToString_object_desc")] object obj)
        {
            // A null object gives back null instead of throwing.
            if (obj == null)
            {
                return null;
            }
            return obj.ToString();
        }

        /// <summary>
        /// Chooses one of two variables depending on a bool value.  Returns the first variable if the expression is true and the second one if the expression is false.
        /// </summary>
        [ActionAttr("IIf_DescriptionKey")]
        public static object IIf([ActionParam("IIf_expression_desc")] bool expression, [ActionParam("IIf_trueObject_desc")] object trueObject, [ActionParam("IIf_falseObject_desc")] object falseObject)
        {
            // The script evaluates both value arguments before this call, so IIf never skips
            // evaluating the branch it does not pick.
            if (expression)
            {
                return trueObject;
            }
            return falseObject;
        }

        /// <summary>
        /// Returns the current local time in seconds, counted from the start of the DateTime tick range.
        /// </summary>
        [ActionAttr("SystemTic_DescriptionKey")]
        public static double SystemTic()
        {
            // Ticks run from 0001-01-01 in local time, so the result is about 6.3e10 s. At that
            // size a double resolves only about 15 microseconds. Because the clock is local, it
            // jumps when the system clock or daylight saving time changes.
            return NsecToDouble(System.DateTime.Now.Ticks);
        }

        /// <summary>
        /// This single generator is shared by every RandomNumber call. It is seeded from the
        /// millisecond tick count, so each run produces a different sequence unless two runs start
        /// on the same tick count.
        /// </summary>
        private static System.Random _rnd = new System.Random(System.Environment.TickCount);

        /// <summary>
        /// Requests are pushed in call order, so the most recently queued page request is always on
        /// top.
        /// </summary>
        private static Stack<NewPageFromTemplateData> _newPageFromTemplateStack = new Stack<NewPageFromTemplateData>();

        /// <summary>
        /// Generates a random number from 1 to a specified integer value.
        /// </summary>
        [ActionAttr("RandomNumber1_DescriptionKey")]
        public static double RandomNumber([ActionParam("RandomNumber1_max_desc")] int max)
        {
            try
            {
                // Next(max) returns 0 to max-1, so adding 1 gives 1 to max. For example, max 6
                // gives 1 to 6. A max of zero or below returns 0 without touching the generator.
                return max <= 0 ? 0 : (1 + _rnd.Next(max));
            }
            catch
            {
                return 1.0D;
            }
        }

        /// <summary>
        /// Generates a random number from a specified integer value to another specified integer value.
        /// </summary>
        [ActionAttr("RandomNumber2_DescriptionKey")]
        public static double RandomNumber([ActionParam("RandomNumber2_min_desc")] int min, [ActionParam("RandomNumber2_max_desc")] int max)
        {
            try
            {
                // The upper bound of Next is exclusive, so max+1 makes max reachable. For example,
                // min 3 and max 5 yields 3, 4 or 5. If min is greater than max, Next throws and
                // min is returned. In an unchecked build, a max of int.MaxValue wraps to
                // int.MinValue and ends the same way.
                return _rnd.Next(min, max + 1);
            }
            catch
            {
                return min;
            }
        }

        /// <summary>
        /// Creates and returns a new empty list.
        /// </summary>
        [ActionAttr("NewList0_DescriptionKey")]
        public static AseListVar NewList()
        {
            return new AseListVar();
        }

        /// <summary>
        /// Creates and returns a new list from the parameters you give it.
        /// </summary>
        [ActionAttr("NewListV_DescriptionKey")]
        public static AseListVar NewList([ActionParam("NewListV_items_desc")] params object[] items)
        {
            return new AseListVar(items);
        }

        /// <summary>
        /// Returns the number of items in a list.
        /// </summary>
        [ActionAttr("GetListLength_DescriptionKey")]
        public static double GetListLength([ActionParam("GetListLength_list_desc")] AseListVar list)
        {
            // A null list counts as zero items.
            if (list == null)
            {
                return 0;
            }
            return list.Count;
        }

        /// <summary>
        /// Deletes an item from a list.
        /// </summary>
        [ActionAttr("DeleteListItem_DescriptionKey")]
        public static void DeleteListItem([ActionParam("DeleteListItem_list_desc")] AseListVar list, [ActionParam("DeleteListItem_item_desc")] object item)
        {
            if (list == null)
            {
                return;
            }
            list.DeleteElement(item);
        }

        /// <summary>
        /// Inserts an item after a specified index in a list.
        /// </summary>
        [ActionAttr("InsertListItem_DescriptionKey")]
        public static void InsertListItem([ActionParam("InsertListItem_list_desc")] AseListVar list, [ActionParam("InsertListItem_afterItem_desc")] object afterItem, [ActionParam("InsertListItem_value_desc")] object value)
        {
            // A null value is ignored without any error. A null afterItem is passed through to the
            // list unchanged.
            if (list == null || value == null)
            {
                return;
            }
            list.InsertElement(afterItem, value);
        }

        /// <summary>
        /// Swaps the values of two list items.
        /// </summary>
        [ActionAttr("SwapListItems_DescriptionKey")]
        public static void SwapListItems([ActionParam("SwapListItems_list_desc")] AseListVar list, [ActionParam("SwapListItems_item1_desc")] object item1, [ActionParam("SwapListItems_item2_desc")] object item2)
        {
            // If the list or either item is null, nothing happens.
            if (list == null || item1 == null || item2 == null)
            {
                return;
            }
            list.SwapElements(item1, item2);
        }

        /// <summary>
        /// Randomly shuffles the items in the list.
        /// </summary>
        [ActionAttr("ShuffleListItems_DescriptionKey")]
        public static void ShuffleListItems(AseContext context, [ActionParam("ShuffleListItems_list_desc")] AseListVar list)
        {
            if (list == null)
            {
                return;
            }
            list.ShuffleElements(context);
        }

        /// <summary>
        /// Returns the number of rows in a table.
        /// </summary>
        [ActionAttr("GetTableLength_DescriptionKey")]
        public static double GetTableLength([ActionParam("GetTableLength_table_desc")] AseTableVar table)
        {
            if (table == null)
            {
                return 0;
            }
            return table.Count;
        }

        /// <summary>
        /// Returns the number of columns in a table.
        /// </summary>
        [ActionAttr("GetNumberTableColumns_DescriptionKey")]
        public static double GetNumberTableColumns([ActionParam("GetNumberTableColumns_table_desc")] AseTableVar table)
        {
            if (table == null)
            {
                return 0;
            }
            return table.GetNumColumns();
        }

        /// <summary>
        /// Returns a list of column names in a table.
        /// </summary>
        [ActionAttr("GetTableColumns_DescriptionKey")]
        public static AseListVar GetTableColumns([ActionParam("GetTableColumns_table_desc")] AseTableVar table)
        {
            // Unlike the count functions, which return 0, a null table gives null here.
            if (table == null)
            {
                return null;
            }
            return table.GetColumnNamesList();
        }

        /// <summary>
        /// Tests to see if every column in a specified row of a table is empty, that is, does not have any value at all.
        /// </summary>
        [ActionAttr("IsTableRowEmpty_DescriptionKey")]
        public static bool IsTableRowEmpty([ActionParam("IsTableRowEmpty_table_desc")] AseTableVar table, [ActionParam("IsTableRowEmpty_row_desc")] object row)
        {
            if (table == null)
            {
                // A null table reports the row as not empty.
                return false;
            }
            return table.IsRowEmpty(row);
        }

        /// <summary>
        /// Returns the number of valid rows in a table, stopping at the first empty cell.
        /// </summary>
        [ActionAttr("GetNumberTableEntries1_DescriptionKey")]
        public static double GetNumberTableEntries([ActionParam("GetNumberTableEntries1_table_desc")] AseTableVar table)
        {
            // The one-argument form always stops counting at the first empty cell.
            return GetNumberTableEntries(table, true);
        }

        /// <summary>
        /// Returns the number of fully populated rows in the specified table. That is, this counts the number of rows in which every column has a value.
        /// </summary>
        /// <param name="stopAtFirstEmpty"> Whether or not to stop counting entries in the table upon encountering the first empty cell. </param>
        [ActionAttr("GetNumberTableEntries2_DescriptionKey")]
        public static double GetNumberTableEntries([ActionParam("GetNumberTableEntries2_table_desc")] AseTableVar table, [ActionParam(ActionParamType.Bool, "GetNumberTableEntries2_stopAtFirstEmpty_desc")] bool stopAtFirstEmpty)
        {
            // A null table counts as zero entries, whichever stopAtFirstEmpty is given.
            if (table == null)
            {
                return 0;
            }
            return table.NumValidRows(stopAtFirstEmpty);
        }

        /// <summary>
        /// Deletes a row from a table.
        /// </summary>
        [ActionAttr("DeleteTableRow_DescriptionKey")]
        public static void DeleteTableRow([ActionParam("DeleteTableRow_table_desc")] AseTableVar table, [ActionParam("DeleteTableRow_row_desc")] object row)
        {
            if (table == null)
            {
                return;
            }
            table.DeleteRow(row);
        }

        /// <summary>
        /// Inserts an empty row in a table.
        /// </summary>
        [ActionAttr("InsertTableRow2_DescriptionKey")]
        public static void InsertTableRow([ActionParam("InsertTableRow2_table_desc")] AseTableVar table, [ActionParam("InsertTableRow2_rowAfter_desc")] object rowAfter)
        {
            if (table == null)
            {
                return;
            }
            table.InsertRow(rowAfter);
        }

        /// <summary>
        /// Inserts a row from a list after a specified row in a table.
        /// </summary>
        [ActionAttr("InsertTableRow3_DescriptionKey")]
        public static void InsertTableRow([ActionParam("InsertTableRow3_table_desc")] AseTableVar table, [ActionParam("InsertTableRow3_rowAfter_desc")] object rowAfter, [ActionParam("InsertTableRow3_list_desc")] AseListVar list)
        {
            // If the table or the list is null, no row is inserted, not even an empty one.
            if (table == null || list == null)
            {
                return;
            }
            table.InsertRow(rowAfter, list);
        }

        /// <summary>
        /// Inserts a row comprised of the requested column values.
        /// </summary>
        [ActionAttr("InsertTableRowV_DescriptionKey")]
        public static void InsertTableRow([ActionParam("InsertTableRowV_table_desc")] AseTableVar table, [ActionParam("InsertTableRowV_rowAfter_desc")] object rowAfter, [ActionParam("InsertTableRowV_columnValues_desc")] object[] columnValues)
        {
            // If columnValues is null, no row is inserted.
            if (table == null || columnValues == null)
            {
                return;
            }
            table.InsertRow(rowAfter, columnValues);
        }

        /// <summary>
        /// Adds a column to a table.
        /// </summary>
        [ActionAttr("AddTableColumn_DescriptionKey")]
        public static void AddTableColumn([ActionParam("AddTableColumn_table_desc")] AseTableVar table, [ActionParam("AddTableColumn_name_desc")] string name)
        {
            // A null or empty column name is ignored.
            if (table == null || string.IsNullOrEmpty(name))
            {
                return;
            }
            table.AddColumn(name);
        }

        /// <summary>
        /// Swaps the values of two table rows.
        /// </summary>
        [ActionAttr("SwapTableRows_DescriptionKey")]
        public static void SwapTableRows([ActionParam("SwapTableRows_table_desc")] AseTableVar table, [ActionParam("SwapTableRows_row1_desc")] object row1, [ActionParam("SwapTableRows_row2_desc")] object row2)
        {
            // If the table or either row is null, nothing happens.
            if (table == null || row1 == null || row2 == null)
            {
                return;
            }
            table.SwapRows(row1, row2);
        }

        /// <summary>
        /// Shuffles the whole rows of a table randomly.
        /// </summary>
        [ActionAttr("ShuffleTableRows_DescriptionKey")]
        public static void ShuffleTableRows(AseContext context, [ActionParam("ShuffleTableRows_table_desc")] AseTableVar table)
        {
            if (table == null)
            {
                return;
            }
            table.ShuffleRows(context);
        }

        /// <summary>
        /// Returns the row that matches the column and value that you enter. For example, FindRow(Table, "Pronoun ID", 3) will search the table's column "Pronoun ID" for a value of 3, and will return the row index where it finds that value.
        /// </summary>
        [ActionAttr("FindTableRow_DescriptionKey")]
        public static double FindTableRow(AseContext context, [ActionParam("FindTableRow_table_desc")] AseTableVar table, [ActionParam("FindTableRow_searchColumn_desc")] object searchColumn, [ActionParam("FindTableRow_searchValue_desc")] object searchValue)
        {
            if (table == null)
            {
                // A null table yields 0.
                return 0;
            }
            return table.FindRow(context, searchColumn, searchValue);
        }

        /// <summary>
        /// Returns the value in the resultColumn from the first row that matches the given search column and value criteria.
        /// </summary>
        [ActionAttr("FindTableValue_DescriptionKey")]
        public static object FindTableValue(AseContext context, [ActionParam("FindTableValue_table_desc")] AseTableVar table, [ActionParam("FindTableValue_searchColumn_desc")] object searchColumn, [ActionParam("FindTableValue_searchValue_desc")] object searchValue, [ActionParam("FindTableValue_resultColumn_desc")] object resultColumn)
        {
            if (table == null)
            {
                // A null table yields a boxed 0, not null.
                return 0;
            }
            return table.FindValue(context, searchColumn, searchValue, resultColumn);
        }

        /// <summary>
        /// Returns a list containing the indexes between 1 and numItems, randomly arranged.
        /// </summary>
        [ActionAttr("NewShuffleList_DescriptionKey")]
        public static AseListVar NewShuffleList(AseContext context, [ActionParam("NewShuffleList_numItems_desc")] int numItems)
        {
            return AseListVar.NewShuffleList(context, numItems);
        }

        /// <summary>
        /// Returns a table with no columns.
        /// </summary>
        [ActionAttr("NewTable0_DescriptionKey")]
        public static AseTableVar NewTable()
        {
            return new AseTableVar();
        }

        /// <summary>
        /// Returns a table with the given list of columns.
        /// </summary>
        [ActionAttr("NewTableV_DescriptionKey")]
        public static AseTableVar NewTable([ActionParam("NewTableV_colNames_desc")] params object[] colNames)
        {
            return new AseTableVar(colNames);
        }

        /// <summary>
        /// Queues a request to replace the current page with a new instance of the template page.
        /// </summary>
        [ActionAttr("NewPageFromTemplate_DescriptionKey")]
        public static void NewPageFromTemplate(AseContext context,
                                               [ActionParam("NewPageFromTemplate_templatePagePathAndName_desc")] string templatePagePathAndName,
                                               [ActionParam("NewPageFromTemplate_newPagePath_desc")] string newPagePath,
                                               [ActionParam("NewPageFromTemplate_newPageName_desc")] string newPageName,
                                               [ActionParam("NewPageFromTemplate_variableValue_desc")] object variableValue)
        {
            // When the action is unsupported, it returns before logging or queuing anything, so
            // the call has no effect at all.
            if (!AseType.IsActionSupported(null, "NewPageFromTemplate"))
            {
                return;
            }

            // This text is what the log shows when variableValue is null.
            string verbose = "NULL";

            if (variableValue != null)
            {
                // The log entry shows the runtime type name and the value. For example, a double 3
                // appears as (Double) '3'.
                verbose = ("(" + variableValue.GetType().Name + ") '" + variableValue + '\'');
                if (verbose != null && verbose.Length > 60)
                {
                    // The entry is kept to 60 characters plus "...", so at most 63 characters
                    // reach the log.
                    verbose = verbose.Substring(0, 60) + "...";
                }
            }

            // The request is logged before it is queued, so the log shows it whether or not it is
            // ever acted on.
            DbPrint(context, string.Format("NewPageFromTemplate( templatePagePathAndName:'{0}' newPagePath:'{1}' newPageName:'{2}' variableValue:{3})", templatePagePathAndName, newPagePath, newPageName, verbose));

            // This only records the request. No page is created or replaced inside this method.
            _newPageFromTemplateStack.Push(new NewPageFromTemplateData(templatePagePathAndName, newPagePath, newPageName, variableValue));
        }

        /// <summary>
        /// Prints a value to the debugger if it's attached, otherwise to the trace output.
        /// </summary>
        [ActionAttr("DbPrint_DescriptionKey")]
        public static void DbPrint(AseContext context, [ActionParam("DbPrint_value_desc")] string value)
        {
            // Without a context or an attached debugger, output goes to Trace instead, and appears
            // only where a trace listener is registered.
            if (context != null && context.Debugger != null)
            {
                context.Debugger.DebugPrint(value);
            }
            else
            {
                Trace.WriteLine("DbPrint: " + value);
            }
        }

        /// <summary>
        /// Breaks into the debugger if it's attached.
        /// </summary>
        [ActionAttr("DbBreak_DescriptionKey")]
        public static void DbBreak(AseContext context)
        {
            // Both an attached debugger and the power-user setting are required. Otherwise the
            // call does nothing.
            if (context != null && context.Debugger != null && LWDataManager.IsPowerUser)
            {
                context.Debugger.BreakScriptExecution();
            }
        }
        // Functions @end
    }
}
