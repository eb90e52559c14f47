using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

using PelteMex.AseCore.Engine;


namespace PelteMex.AseCore.Ast
{
    //=------------------------------------------------------------------------=
    public class AseTableVar : AseVariable
    {
        /// <summary>
        /// Element name written by Save as the wrapper for columns and rows.
        /// </summary>
        public const string XmlNode_Root = "table";

        /// <summary>
        /// Spare rows added beyond the requested index when the row list has to grow, so repeated
        /// growth does not reallocate each time.
        /// </summary>
        private const int _minCapacity = 100;

        // Special index for accessing the current row
        public const int CurrentRowDesignator = int.MinValue + 1;

        // Local data
        // NOTE: there is little need for ListVars being anything more than
        // non-sparse arrays, but if we decide to use sparse lists someday
        // we should change the list and the related functions below to
        // sparse (using the 1-based array size limit) then enum only valid
        // entries.

        protected List<AseTableRow> _rows; // dense 0-based list
        /// <summary>
        /// Column lookup ignores case, so "Name" and "name" address the same column; adding a
        /// differently cased name reuses the existing column.
        /// </summary>
        protected Dictionary<string, AseTableColumn> _columns; // 1-based col mapped w/case-insensitive col name

        /// <summary>
        /// Rows at or past this count may exist as padding but are not part of the table; Count,
        /// EnumRows and Save all stop here.
        /// </summary>
        protected int _maxUsed;           // 1 + highest index used


        // Global variables
        public int CurrentRow; // handy place to store some global data (the current row being processed)

        //=------------------------------------------------------------------------=
        #region Properties
        
        public override object Value
        {
            // Comments for the Value property are in the object def
            get { return this; }
            // Assigning a non-table is ignored. The row list is shared with the source rather than
            // copied, and the columns are left as they were.
            set
            {
                AseTableVar table = value as AseTableVar;
                if (table != null)
                {
                    _rows = table._rows;
                    _maxUsed = table._maxUsed;
                }
            }
        }

        /// <summary>
        /// Count is the used-row mark, not _rows.Count, which also includes padding rows added
        /// while growing.
        /// </summary>
        public int Count => _maxUsed;

        #endregion
        //=------------------------------------------------------------------------=

        public AseTableVar() : base(AseVarType.Table)
        {
            // Initialize
            _rows = new List<AseTableRow>();
            _columns = new Dictionary<string, AseTableColumn>(10, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds a table from a single value, a list or another table; a null source leaves an
        /// empty table.
        /// </summary>
        public AseTableVar(AseVariable srcVar, bool cloneData) : this()
        {
            if (srcVar == null)
                return;

            if (srcVar.Type == AseVarType.None)
            {
                // Note that AseSingleVar would also handle this, but the compiler will store
                // 'empty' params as standard variables with no type
                SetElement(1, 1, ((AseSingleVar)srcVar).Value);
            }
            else if (srcVar.Type == AseVarType.List)
            {
                // Create the one row needed (and set our max based on that)
                _rows.Add(new AseTableRow(null, (AseListVar)srcVar, cloneData));
                // A list source becomes row 1, so the used count is 1.
                _maxUsed = _rows.Count;
            }
            else if (srcVar.Type == AseVarType.Table)
            {
                // Clone each row
                AseTableVar srcTable = (AseTableVar)srcVar;

                // Only the used rows are copied, so padding rows in the source are dropped.
                _rows.Capacity = srcTable.Count;
                for (int i = 0; i < srcTable.Count; i++)
                {
                    _rows.Add(new AseTableRow(srcTable._rows[i].Name, srcTable._rows[i], cloneData));
                }
                _maxUsed = _rows.Count;

                // Copy the column info from the src to ourselves
                CloneColumns(srcTable);
            }
        }

        /// <summary>
        /// Each non-null argument becomes a Text column named by its ToString; null entries are
        /// skipped and do not use up a display index.
        /// </summary>
        public AseTableVar(params object[] colNames) : this()
        {
            for (int i = 0; i < colNames.Length; i++)
            {
                if (colNames[i] != null)
                    AddColumn(colNames[i].ToString(), AseValueType.Text);
            }
        }

        public override AseVariable Clone()
        {
            return new AseTableVar(this, true);
        }

        /// <summary>
        /// The order follows the dictionary, not DisplayIndex; use GetColumns for display order.
        /// </summary>
        public IEnumerable<AseTableColumn> EnumColumns()
        {
            if (_columns.Count <= 0)
                yield break;
            
            foreach (KeyValuePair<string, AseTableColumn> pair in _columns)
                yield return pair.Value;

        }

        public IEnumerable<AseTableRow> EnumRows()
        {
            if (_rows.Count <= 0)
                yield break;

            // Stops at _maxUsed so padding rows beyond the used mark are never yielded.
            for (int i = 0; i < _maxUsed; i++)
                yield return _rows[i];
        }

        #region Columns
    
        public int GetNumColumns()
        {
            return _columns.Count;
        }

        /// <summary>
        /// Returns a new list sorted by DisplayIndex. Null entries sort first and equal indexes
        /// compare as 0.
        /// </summary>
        public List<AseTableColumn> GetColumns()
        {
            List<AseTableColumn> list = new List<AseTableColumn>();
            foreach (AseTableColumn col in EnumColumns())
                list.Add(col);

            // Sort the list by display index
            list.Sort((AseTableColumn col1, AseTableColumn col2) =>
            {
                if (col1 == null)
                    return col2 == null ? 0 : -1;
                if (col2 == null)
                    return 1;
                if (col1.DisplayIndex > col2.DisplayIndex)
                    return 1;
                return col1.DisplayIndex < col2.DisplayIndex ? -1 : 0;
            });

            return list;
        }

        /// <summary>
        /// Returns null rather than an empty list when the table has no columns. Names go into
        /// 1-based list slots in display order.
        /// </summary>
        public AseListVar GetColumnNamesList()
        {
            List<AseTableColumn> list = GetColumns();
            if (list == null || list.Count <= 0)
                return null;

            AseListVar names = new AseListVar();
            for (int i = 0; i < list.Count; i++)
                names.SetElement(i + 1, list[i].Name);

            return names;
        }

        /// <summary>
        /// Replaces all of our columns with clones of the source columns, so later edits to either
        /// table do not affect the other.
        /// </summary>
        public void CloneColumns(AseTableVar srcTable)
        {
            if (srcTable == null)
                return;

            // Copy the column info from the src to ourselves
            _columns.Clear();
            foreach (KeyValuePair<string, AseTableColumn> pair in srcTable._columns)
            {
                AseTableColumn newCol = pair.Value.Clone();
                _columns[newCol.Name] = newCol;
            }
        }

        /// <summary>
        /// Replaces every column. A null or empty list leaves the current columns untouched.
        /// Display indexes are renumbered 0, 1, 2, ... from the list order, and the passed column
        /// objects are stored, not copied.
        /// </summary>
        public void AddColumns(List<AseTableColumn> colList)
        {
            if (colList == null || colList.Count <= 0)
                return;

            _columns.Clear();

            for (int i = 0; i < colList.Count; i++)
            {
                // If two entries share a name, case-insensitively, the later one replaces the
                // earlier, and the count can then skip an index.
                colList[i].DisplayIndex = _columns.Count; // ensure a correct zero-based index
                _columns[colList[i].Name] = colList[i];
            }
        }

        public int AddColumn(string colName)
        {
            return AddColumn(colName, AseValueType.Object); // changed from Text to Object type as the default since text can only hold string values and we aren't sure what type this will be
        }

        /// <summary>
        /// Returns the column's BasedDisplayIndex, or -1 for a null or empty name. An existing
        /// column keeps its original type, and colType is ignored.
        /// </summary>
        public int AddColumn(string colName, AseValueType colType)
        {
            if (colName == null || colName.Length <= 0)
                return -1;

            // See if this column already exist
            AseTableColumn col;
            if (!TryGetColumn(colName, out col))
            {
                // Create a new column
                col = new AseTableColumn();
                col.Name = colName;
                // A new column takes the next display index: with 3 columns it gets 3.
                col.DisplayIndex = _columns.Count;
                col.ValueType = colType;
                _columns[colName] = col;
            }

            return col.BasedDisplayIndex;
        }

        #endregion
        #region Rows

        /// <summary>
        /// Places the row right after the last used row, ahead of any padding rows beyond _maxUsed.
        /// </summary>
        public void AddRow(string name, IEnumerable values)
        {
            _rows.Insert(_maxUsed, new AseTableRow(name, new AseListVar(values)));
            _maxUsed++; // the row could be sparse, so don't use the count!
        }

        /// <summary>
        /// The row is a 1-based number or a row name. Returns null when the row is outside the used
        /// range.
        /// </summary>
        public AseListVar GetRow(object row)
        {
            // Empty row indicates they want the current row (which is 1 based)
            int rowIndex = GetRowIndex(row);
            if (!ValidateRowIndex(ref rowIndex, false))
                return null;

            // Return the row
            return _rows[rowIndex];
        }

        #endregion
        //=------------------------------------------------------------------------=
        //=------------------------------------------------------------------------=
        #region Value access

        // NOTE: always returns an object, not sure if this is what we really want.
        public object GetElement(int row, int col)
        {
            // Converts the 1-based row to 0-based and rejects rows outside the used range without
            // growing the table.
            if (!ValidateRowIndex(ref row, false))
                return null;

            // Get the list in the row
            AseListVar rowList = _rows[row];
            if (rowList == null)
                return null;

            return rowList.GetElement(col);
        }

        /// <summary>
        /// Null/null returns the table itself. Null/column reads row 1 of that column, and row/null
        /// returns the whole row.
        /// </summary>
        public override object GetElement(object index1, object index2)
        {
            // Do they want the whole table?
            if (index1 == null)
            {
                if (index2 == null)
                    return this;
                return GetElement(1, GetColumnIndex(index2)); // Current row in column (so set row index to 1)
            }

            // Did they specify a specific row?
            if (index2 == null)
                return GetRow(index1);

            // Both indexes were specified
            return GetElement(GetRowIndex(index1), GetColumnIndex(index2));
        }

        /// <summary>
        /// Grows the table if needed so the row exists, then returns a reference to column 1 of
        /// that row.
        /// </summary>
        public AseVariable GetElementRef(int index)
        {
            if (!GuaranteeRowIndex(ref index))
                return null;
            return _rows[index].GetElementRef(1);
        }

        public AseVariable GetElementRef(int row, int col)
        {
            if (!GuaranteeRowIndex(ref row))
                return null;
            return _rows[row].GetElementRef(col);
        }

        /// <summary>
        /// With only the first index given, it is resolved as a column name or number and then used
        /// as a row number.
        /// </summary>
        public override AseVariable GetElementRef(object index1, object index2)
        {
            // If they didn't specify the 2nd index they must want a specific row?
            if (index2 == null)
            {
                if (index1 == null)
                    return this;
                return GetElementRef(GetColumnIndex(index1));
            }
            else
                return GetElementRef(GetRowIndex(index1), GetColumnIndex(index2));
        }

        /// <summary>
        /// Writing past the last used row grows the table, so the row count can jump from 2 to 50
        /// in a single write.
        /// </summary>
        public void SetElement(int row, int col, object value)
        {
            if (!GuaranteeRowIndex(ref row))
                return;

            _rows[row].SetElement(col, value);
        }

        /// <summary>
        /// Returns the 1-based row of the first match, or -1 when there is none. Matching uses the
        /// context's Compare, so equality follows its rules.
        /// </summary>
        public int FindRow(AseContext context, object searchColumn, object searchValue)
        {
            int col = GetColumnIndex(searchColumn);

            // Search for the given value in the column
            for (int i = 0; i < Count; i++)
            {
                object val = _rows[i].GetElement(col);
                // Compare for case-insensitive equality
                if (context.Compare(val, searchValue) == 0)
                    return i + 1;
            }

            return -1; // not found
        }

        /// <summary>
        /// Returns null when no row matches the search value.
        /// </summary>
        public object FindValue(AseContext context, object searchColumn, object searchValue, object resultColumn)
        {
            // First find the row with the search value
            int row = FindRow(context, searchColumn, searchValue);
            if (row <= 0)
                return null;
            row -= 1; // make 0-based

            // Return the value requested
            int col = GetColumnIndex(resultColumn);
            return _rows[row].GetElement(col);
        }

        #endregion
        //=------------------------------------------------------------------------=
        #region Value Management

        public int NumValidRows(bool stopAtFirstEmpty)
        {
            // With stopAtFirstEmpty, counts only the leading run of non-empty rows; for example,
            // full, full, empty, full gives 2.
            int count = 0;
            for (int i = 0; i < Count; i++)
            {
                if (!_rows[i].IsEmpty())
                    count++;
                else if (stopAtFirstEmpty)
                    break;
            }
            return count;
        }

        /// <summary>
        /// Null indexes and rows outside the used range both count as empty.
        /// </summary>
        public bool IsRowEmpty(object index)
        {
            if (index == null)
                return true;

            int rowIndex = GetRowIndex(index);
			if (!ValidateRowIndex(ref rowIndex, false))
				return true; // assume invalid rows are "Empty"

			return _rows[rowIndex].IsEmpty();
        }

        /// <summary>
        /// Removing a row shifts the later rows up by one, so their 1-based numbers drop by one.
        /// </summary>
        public void DeleteRow(object index)
        {
            if (index == null)
                return;

            int rowIndex = GetRowIndex(index);
			if (!ValidateRowIndex(ref rowIndex, false))
				return;

			_rows.RemoveAt(rowIndex);
			_maxUsed--;
        }

        /// <summary>
        /// The index is numeric only; row names are not looked up here. Returns the 0-based insert
        /// position, or -1 on failure.
        /// </summary>
        public int InsertRow(object index)
        {
            if (index == null)
                return -1;

            int rowIndex = ToInt(index);
            int oldMaxUsed = _maxUsed;
			// May grow _maxUsed and add padding before the insert, which is why the old count is
			// kept for comparison.
			if (!GuaranteeRowIndex(ref rowIndex))
				return -1;

            // Insert the new row at the correct place
            _rows.Insert(rowIndex, new AseTableRow(""));

            // Inserting inside the used rows pushes the last one down, so grow the used count
            if (rowIndex < oldMaxUsed)
                _maxUsed++;
            // The returned value is 0-based, unlike the 1-based index passed in.
            return rowIndex; // the index we insterted at
        }

        public void InsertRow(object index, object[] values)
        {
            int rowIndex = InsertRow(index);
            if (rowIndex < 0)
                return;

            _rows[rowIndex].SetValues(values);
        }
        
        public void InsertRow(object index, AseListVar list)
        {
            int rowIndex = InsertRow(index);
            if (rowIndex < 0)
                return;

            // Replaces the placeholder row with a new row built from the list, which has an empty
            // name.
            _rows[rowIndex] = new AseTableRow("", list);
        }

        /// <summary>
        /// Both indexes must name rows in the used range; otherwise nothing happens.
        /// </summary>
        public void SwapRows(object index1, object index2)
        {
            if (index1 == null || index2 == null)
                return;

            int r1 = GetRowIndex(index1);
            int r2 = GetRowIndex(index2);
			if (!ValidateRowIndex(ref r1, false) || !ValidateRowIndex(ref r2, false))
				return;

			// Make sure we aren't swapping with ourselves or something is weird happening
			if (r1 == r2)
				return;

			// Ensure rows are in the correct ascending order
			if (r1 > r2)
			{
				int tmp = r1;
				r1 = r2;
				r2 = tmp;
			}

			// Get a temp reference to the rows we want to swap
			AseTableRow row1 = _rows[r1];
			// The lower index is removed after the higher one so that the higher index still
			// points at the right row.
			AseTableRow row2 = _rows[r2];

			// Remove them, second one FIRST!!! (list moves things down
			// when you delete and we want to remove 2nd one before
			// messing with the index)
			_rows.RemoveAt(r2); // remove 2nd one FIRST
			_rows.RemoveAt(r1); // remove 1st one
			// Now add them back in the other's place
			_rows.Insert(r1, row2);
			// Inserting at r1 first restores the original positions, so r2 again refers to the
			// second slot.
			_rows.Insert(r2, row1);
        }

        /// <summary>
        /// Only the used rows are shuffled. Padding rows beyond _maxUsed are dropped from the new
        /// list.
        /// </summary>
        public void ShuffleRows(AseContext context)
        {
            // since the rows are always consecutive, can use the list shuffle function
            int[] shuffleList = AseListVar.ShuffleArray(context, _maxUsed, true);
            List<AseTableRow> newRows = new List<AseTableRow>(_maxUsed);

            // Re-arrange our rows into new array
            foreach (int i in shuffleList)
                newRows.Add(_rows[i]);

            // Swap 'em out
            _rows = newRows;
        }

        #endregion
        //=------------------------------------------------------------------------=
        #region File Save/Load

        public override void Load(XPathNavigator node)
        {
            // Clear out any existing values
            _rows.Clear();
            // Clears existing data so loading replaces the table rather than merging into it.
            _columns.Clear();

            // Process the sub-nodes
            XPathNodeIterator subNodes = node.SelectChildren(XPathNodeType.Element);
            while (subNodes.MoveNext())
            {
                XPathNavigator subNode = subNodes.Current;
                string subName = subNode.Name;
                // Element names are matched ignoring case, and unknown child elements are skipped.
                if (string.Equals(subName, "column", StringComparison.OrdinalIgnoreCase))
                {
                    // Create and load a new records
                    AseTableColumn col = new AseTableColumn();
                    col.Load(subNode);

                    // A later column with the same name, compared ignoring case, replaces the
                    // earlier one.
                    _columns[col.Name] = col;
                }
                else if (string.Equals(subName, "list", StringComparison.OrdinalIgnoreCase))
                {
                    // Create and load a new row
                    AseTableRow row = new AseTableRow(null);
                    row.Load(subNode);

                    // Add it in order
                    _rows.Add(row);
                }
            }

            // Every loaded row counts as used, whether or not it is empty.
            _maxUsed = _rows.Count;
        }

        public override void Save(XmlWriter writer)
        {
            // Columns are written before rows, and only the used rows are saved.
            writer.WriteStartElement(XmlNode_Root);

            // The columns first
            foreach (KeyValuePair<string, AseTableColumn> pair in _columns)
                pair.Value.Save(writer);

            // Save all the lists
            for (int i = 0; i < _maxUsed; i++)
                _rows[i].Save(writer);

            writer.WriteEndElement();
        }
        
        #endregion
        //=------------------------------------------------------------------------=
        #region Converters

        protected override bool CanConvertTo(AseVarType type)
        {
            // Tables can't convert to anything currently
            return false;
        }

        #endregion
        //=------------------------------------------------------------------------=
    
        //=------------------------------------------------------------------------=
        #region Helper functions

        // Returns 1-based col; negative if not found
        protected int GetColumnIndex(object col)
        {
            // A string that names a column resolves to that column. Any other string or value is
            // converted as a number, and null gives -1.
            int colIndex = -1;
            if (col != null)
            {
                // Does he string match a column?
                if (col is string sCol)
                {
                    if (!TryGetColumn(sCol, out colIndex))
                        colIndex = ToInt(col); // no, convert it to a number
                }
                else
                    colIndex = ToInt(col); // no, convert it to a number
            }
            return colIndex;
        }

        protected bool TryGetColumn(string colName, out AseTableColumn column)
        {
            // Search for a column by this name
            if (colName != null && colName.Length > 0)
            {
                if (_columns.TryGetValue(colName, out column))
                    return true;
            }

            column = null;
            return false;
        }

        /// <summary>
        /// Reports the column's BasedDisplayIndex, or -1 if the name is not found.
        /// </summary>
        protected bool TryGetColumn (string colName, out int idx)
        {
            // Search for a column by this name
            AseTableColumn column;
            if (TryGetColumn(colName, out column))
            {
                idx = column.BasedDisplayIndex;
                return true;
            }

            idx = -1;
            return false;
        }

        // Returns 0-based row; negative if not found
        protected int GetRowIndex(object row)
        {
            // Strings are matched as row names first and then as numbers; null gives -1.
            int rowIndex = -1;
            if (row is string sRow)
            {
                if (!TryGetRow(sRow, out rowIndex))
                    rowIndex = ToInt(row);
            }
            else if (row != null)
            {
                rowIndex = ToInt(row);
            }

            return rowIndex;
        }

        /// <summary>
        /// Returns a 1-based index. Name matching ignores case, unnamed rows are skipped, and the
        /// first match wins.
        /// </summary>
        protected bool TryGetRow(string rowName, out int rowIdx)
        {
            // Search for a row by this name
            if (rowName != null && rowName.Length > 0)
            {
                for (int i = 0; i < _maxUsed; i++)
                {
                    AseTableRow row = _rows[i];
                    if (row.Name != null && row.Name.Length > 0)
                    {
                        // If they names match (case insensitive) return this index
                        if (string.Equals(row.Name, rowName, StringComparison.OrdinalIgnoreCase))
                        {
                            rowIdx = i + 1;
                            return true;
                        }
                    }
                }
            }

            rowIdx = -1;
			return false;
		}

        /// <summary>
        /// Takes a 1-based index, or CurrentRowDesignator for CurrentRow, and on success replaces
        /// it with the 0-based index. With allowGrow false, the index must lie inside the used
        /// rows.
        /// </summary>
        private bool ValidateRowIndex(ref int index, bool allowGrow)
        {
            // Empty index means current row
            int i = index == CurrentRowDesignator ? CurrentRow : index;

            // convert to 0-based array
            i--;

			// No negatives
			if (i < 0)
				return false;

			// verify we are not growing past our limits
			if (i >= MAX_LIST_SIZE)
				return false;

			// If we don't allow growing beyond the current max
			// then don't return true
			if (!allowGrow && i >= _maxUsed)
				return false;

			// return the converted 0-based index
			index = i;
			// The index is only changed on success; on failure the caller's value is left as it
			// was.
			return true;
		}

		/// <summary>
		/// Makes sure the 1-based row exists, adding padding rows when needed, and turns the index
		/// into 0-based.
		/// </summary>
		private bool GuaranteeRowIndex(ref int index)
		{
			int i = index;
			if (!ValidateRowIndex(ref i, true))
				return false;

			// We have a valid index, so grow our max used to hold
			// this index if not already there
			if (i >= _maxUsed)
				_maxUsed = i + 1;

			// If our list doesn't contain this element 
			// then add some empty rows to get there
			if (i >= _rows.Count)
			{
				// Grow the list size to hold this index
				int newSize = i + 1 + _minCapacity;
				// Growing to row 50 sets capacity to 50 + 100 = 150 and fills every slot up to the
				// capacity with empty rows.
				if (newSize >= MAX_LIST_SIZE)
				    newSize = 9999;

                _rows.Capacity = newSize;

				// Ensure all elements between are empty
				for (int j = _rows.Count; j < _rows.Capacity; j++)
				    _rows.Add(new AseTableRow(null));
			}

			// we are gtg
			index = i;
			return true;
		}

        #endregion
        //=------------------------------------------------------------------------=
    }
    //=========================================================================---
}
