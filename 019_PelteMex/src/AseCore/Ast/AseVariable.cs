/*
 * Models script variables in three shapes: a single value, a one-based list of single values, and
 * table rows with column definitions, each able to read and write itself as XML. AseVariable is
 * the common base. Factory builds an empty variable of a given kind, and ConvertTo rewraps one
 * kind as another through the copy constructors. A list keeps a backing List of AseSingleVar that
 * may hold more entries than are in use. _maxUsed marks how many entries count, and GuaranteeIndex
 * pads the list with blank entries when a write or reference reaches past the end. List indexes
 * given to the public methods are one-based; ValidateIndex turns them into zero-based positions.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

using PelteMex.Core;
using PelteMex.AseCore.Engine;

namespace PelteMex.AseCore.Ast
{
	public class AseVariable
	{
		// Constants
		public const string XmlAttr_Type = "type";
		/// <summary>
		/// Upper bound for list positions and shuffle sizes. ValidateIndex rejects a zero-based
		/// position of this value or more.
		/// </summary>
		protected const int MAX_LIST_SIZE = 10000;
		public const int BASE_ARRAY_INDEX = 1;


		// Members
		public AseVarType Type;

		/// <summary>
		/// Base variables hold nothing: the getter returns null and assignments are ignored. The
		/// subclasses below override this with their own meaning of assignment.
		/// </summary>
		public virtual Object Value { get { return null; } set { } }

		// Ctor/Dtor
		public AseVariable(AseVarType type)
		{
			Type = type;
		}

		// Conversion
		public AseVariable ConvertTo(AseVarType type)
		{
			// Returns this same object when the kind already matches or the subclass refuses the
			// conversion, so a result equal to this means nothing was converted. AseSingleVar
			// accepts every kind, AseListVar accepts only Table, and the base class accepts none.
			if (Type == type || !CanConvertTo(type))
				return this;

			switch (type)
			{
				case AseVarType.Variable:
					return new AseSingleVar(this);
				case AseVarType.List:
					return new AseListVar(this, false);
				case AseVarType.Table:
					return new AseTableVar(this, false);
			}

			// Reached for a kind outside the three cases above when CanConvertTo allowed it, as
			// AseSingleVar's version does for every kind.
			return null;
		}

		// Genearl functions
		public virtual AseVariable Clone() { return null; }
		public virtual Object GetElement(Object index1, Object index2) { return null; }
		public virtual AseVariable GetElementRef(Object index1, Object index2) { return null; }
		public virtual void Load(XPathNavigator node) { }
		public virtual void Save(XmlWriter writer) { }

		// Overrideable util routines
		protected virtual bool CanConvertTo(AseVarType type) { return false; }
		/// <summary>
		/// Best-effort integer conversion for script indexes. The string "3" gives 3, while
		/// anything Convert.ToInt32 rejects gives -1; ValidateIndex then refuses -1 because it
		/// becomes -2 after the one-based shift.
		/// </summary>
		protected int ToInt(Object obj)
		{
			int result;
			try
			{
				result = Convert.ToInt32(obj);
			}
			catch
			{
				result = -1;
			}

			return result;
		}

		// Static functions
		public static AseVariable Factory(AseVarType type)
		{
			// Creates an empty variable of the requested kind; any other kind gives null.
			switch (type)
			{
				case AseVarType.Variable:
					return new AseSingleVar();
				case AseVarType.List:
					return new AseListVar();
				case AseVarType.Table:
					return new AseTableVar();
				default:
					break;
			}
			return null;
		}
	} // class AseVariable

	/// <summary>
	/// SingleVar objplemantation.
	/// </summary>
	public class AseSingleVar : AseVariable
	{
		// Constants
		public const string XmlNode_Root = "var";

		public const string XmlAttr_ClassName = "class";
		public const string XmlAttr_Value = "value";

		protected object _value;

		// Members
		public override Object Value { get { return _value; } set { _value = value; } }

		// Ctor/Dtor

		public AseSingleVar() : base(AseVarType.Variable)
		{
		}

		/// <summary>
		/// When given another variable, copies its payload rather than the wrapper. Passing a list
		/// therefore stores that list object itself, because AseListVar.Value returns the list.
		/// </summary>
		public AseSingleVar(Object value)
			: this()
		{
			AseVariable srcVar = value as AseVariable;
			if (srcVar != null)
				_value = srcVar.Value;
			else
				_value = value;
		}

		/// <summary>
		/// Chosen when the argument's static type is AseVariable. A null source leaves the value
		/// null.
		/// </summary>
		public AseSingleVar(AseVariable srcVar) : base(AseVarType.Variable)
		{
			if (srcVar == null)
				return;

			_value = srcVar.Value;
		}

		// Virtual 
		public override AseVariable Clone() { return new AseSingleVar(_value); }

		// Get
		public override object GetElement(object index1, object index2) { return _value; }
		/// <summary>
		/// Indexes are ignored: a single variable is its own only element, so a reference into it
		/// is the variable itself.
		/// </summary>
		public override AseVariable GetElementRef(object index1, object index2) { return this; }

		// XML
		public override void Load(XPathNavigator node)
		{
			// Both the class and value attributes must be present and non-empty; otherwise the
			// method returns and the current value is kept.
			String className = node.GetAttribute(AseSingleVar.XmlAttr_ClassName, string.Empty);
			String value = node.GetAttribute(AseSingleVar.XmlAttr_Value, string.Empty);

			if (String.IsNullOrEmpty(className))
				return;

			if (String.IsNullOrEmpty(value))
				return;

			// The class attribute is the full type name written by Save, for example System.Int32.
			// Primitives are parsed from the value text, and other resolved types outside these
			// branches leave the value unchanged.
			Type type = System.Type.GetType(className);
			if (type == typeof(string)) { _value = value; }
			else if (type == typeof(bool)) { _value = TextConverter.Bool(value, false); }
			else if (type == typeof(int)) { _value = TextConverter.Int(value, 0); }
			else if (type == typeof(float)) { _value = TextConverter.Float(value, 0); }
			else if (type == typeof(double)) { _value = TextConverter.Double(value, 0); }
			else if (type.IsSubclassOf(typeof(AseType)))
			{
				// AseType values need a public parameterless constructor. They are created empty
				// and then fill themselves from the node and the value text.
				ConstructorInfo ctr = type.GetConstructor(System.Type.EmptyTypes);
				if (ctr == null)
				{
					return;
				}
				else
				{
					_value = ctr.Invoke(Array.Empty<object>());
					if (_value == null)
						return;
					((AseType)_value).Load(node, value);
				}
			}
			return;
		}

		public override void Save(XmlWriter writer)
		{
			// Writes a var element whose class and value attributes mirror what Load reads; an
			// integer 5 becomes class System.Int32 and value 5. A null value writes an empty
			// element, which Load leaves untouched.
			writer.WriteStartElement(XmlNode_Root);

			if (_value != null)
			{
				Type type = _value.GetType();
				String fromClass = type.ToString();
				String valueStr = null;
				// An AseType value may replace both the class name and the value text through the
				// out and ref parameters. Other values are formatted with the invariant culture,
				// so a double 1.5 is written as 1.5 whatever the machine's locale.
				if (type.IsSubclassOf(typeof(AseType)))
					((AseType)_value).Save(writer, out valueStr, ref fromClass);
				else
					valueStr = _value == null ? String.Empty : Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
				writer.WriteAttributeString(AseSingleVar.XmlAttr_ClassName, fromClass);
				// An empty text writes no value attribute, and Load then skips the element,
				// keeping whatever value the variable already had.
				if (!String.IsNullOrEmpty(valueStr))
					writer.WriteAttributeString(AseSingleVar.XmlAttr_Value, valueStr);
			}

			writer.WriteEndElement(); // Variable
		}

		// Overrideable util routines
		protected override bool CanConvertTo(AseVarType type) { return true; }

	} // class AseSingleVar

	/// <summary>
	/// A list of variables.
	/// </summary>
	public class AseListVar : AseVariable
	{
		// Constants
		public const string XmlNode_Root = "list";
		/// <summary>
		/// Headroom added beyond the requested position whenever GuaranteeIndex has to grow the
		/// backing list.
		/// </summary>
		private const int _minCapacity = 100;

		// Members
		protected List<AseSingleVar> _list = null;
		/// <summary>
		/// Number of positions in use, reported as Count. Entries of _list past this point are
		/// blank padding from GuaranteeIndex; they are not enumerated, saved, shuffled or copied.
		/// </summary>
		protected int _maxUsed;

		public AseValueType ValueType { get; set; }

		// Virtual 
		public override AseVariable Clone() { return new AseListVar(this, true); }

		/// <summary>
		/// Reading Value gives the list itself. Assigning another AseListVar makes both share one
		/// backing list and takes its count; ValueType is not copied, and any other value is
		/// ignored.
		/// </summary>
		public override Object Value
		{
			get { return this; }
			set
			{
				AseListVar listVar = value as AseListVar;
				if (listVar != null)
				{
					_list = listVar._list;
					SetMaxUsed(listVar._maxUsed);
				}
			}
		}

		// Derived
		public int Count { get { return _maxUsed; } }

		public AseListVar() : base(AseVarType.List)
		{
			_list = new List<AseSingleVar>();
		}

		// Copy ctor with optional clone of the src var list
		public AseListVar(AseVariable srcVar, bool cloneData) : this()
		{
			// Builds a list from any variable: a single value becomes element 1, a list is copied,
			// and a table contributes its row 1. With cloneData false, the new list shares the
			// source's element objects.
			if (srcVar == null)
				return;

			if (srcVar.Type == AseVarType.Variable)
				this.SetElement(1, ((AseSingleVar)srcVar).Value);
			else if (srcVar.Type == AseVarType.List)
				this.CloneList(srcVar as AseListVar, cloneData);
			else if (srcVar.Type == AseVarType.Table)
				this.CloneList(((AseTableVar)srcVar).GetRow(1), cloneData);
		}

		void CloneList(AseListVar srcListVar, bool cloneData)
		{
			if (srcListVar == null)
				return;

			// Clone the members list
			List<AseSingleVar> srcList = srcListVar._list;
			// _list is still empty here, straight from this(). That matters because List throws
			// when Capacity is set below Count.
			_list.Capacity = srcListVar._maxUsed; // Pre-grow the list (since at lesat one already exists)
			this.ValueType = srcListVar.ValueType;
			// Only the used positions are copied, so padding in the source is dropped. With
			// cloneData, each element is replaced by its AseSingleVar.Clone.
			for (int i = 0; i < srcListVar._maxUsed; i++)
				_list.Add(cloneData ? (AseSingleVar)srcList[i].Clone() : srcList[i]);
			SetMaxUsed(srcListVar._maxUsed);
		}

		// Ctor/Dtor
		// Ctor for simple list
		public AseListVar(params Object[] items) : this()
		{
			// Each item becomes one element; an item that is itself a variable contributes its
			// Value.
			SetValues(items);
		}

		// Ctor for simple list
		public AseListVar(System.Collections.IEnumerable enumList) : this()
		{
			// Counts into _maxUsed directly, then passes the total through SetMaxUsed so that an
			// override still sees the final count.
			_maxUsed = 0;
			if (enumList != null)
			{
				foreach (Object o in enumList)
				{
					_list.Add(new AseSingleVar(o));
					_maxUsed++;
				}
				SetMaxUsed(_maxUsed);
			}

		}

		public void SetValues(Object[] items)
		{
			// Replaces all contents, padding included, so Count and the backing list size both
			// equal items.Length afterwards.
			_list.Clear();
			int count = items.Length;
			for (int i = 0; i < count; i++)
				_list.Add(new AseSingleVar(items[i]));
			SetMaxUsed(count);
		}

		// Shuffling
		public static AseListVar NewShuffleList(AseContext context, int numItems)
		{
			// An int array is not an object array, so this binds to the IEnumerable constructor
			// and each number becomes its own element; 3 items give a list such as 2, 3, 1.
			int[] shuffleArray = ShuffleArray(context, numItems, false);
			return new AseListVar(shuffleArray);
		}
		public static int[] ShuffleArray(AseContext context, int numItems, bool zeroBase)
		{
			// Returns the numbers 1 to numItems, or 0 to numItems - 1 when zeroBase, in an order
			// drawn from the context's Random. A negative count is treated as 1, counts above
			// MAX_LIST_SIZE are capped, and zero gives an empty array.
			Random rand = context.Random;
			if (numItems < 0)
				numItems = 1;
			else if (numItems > MAX_LIST_SIZE)
				numItems = MAX_LIST_SIZE;

			int[] permutation = new int[numItems];
			// Fill in values
			int val = zeroBase ? 0 : 1;
			for (int i = 0; i < numItems; i++)
				permutation[i] = i + val;
			// Shuffle them
			int numShuffles = numItems * 2 + rand.Next(numItems);
			// Performs between 2n and 3n - 1 random swaps of two positions; for n = 3 that is 6 to
			// 8 swaps. A pair with equal indexes leaves the array as it is.
			for (int i = 0; i < numShuffles; i++)
			{
				int idx1 = rand.Next(numItems);
				int idx2 = rand.Next(numItems);
				// swap 
				int val1 = permutation[idx1];
				permutation[idx1] = permutation[idx2];
				permutation[idx2] = val1;
			}

			return permutation;
		}

		public void Clear()
		{
			_list.Clear();
			// Padding is removed too, so the backing list is empty afterwards.
			SetMaxUsed(0);
		}

		public IEnumerable<AseVariable> EnumItems()
		{
			// Yields the stored entries themselves, in order, so changing their values changes the
			// list.
			if (_list.Count > 0)
			{
				for (int i = 0; i < _maxUsed; i++)
					yield return _list[i];
			}
		}

		public bool IsEmpty()
		{
			// A list counts as empty when no used position holds a non-null value, so three null
			// entries make it empty even though Count is 3.
			for (int i = 0; i < _maxUsed; i++)
			{
				AseSingleVar ve = this._list[i];
				if (ve != null && ve.Value != null)
					return false;
			}
			return true;
		}

		public void DeleteElement(Object index)
		{
			// Accepts only a one-based position from 1 to Count. Later elements shift down by one
			// and Count drops by one, while trailing padding stays.
			if (index == null)
				return;

			int idx = ToInt(index);
			if (!ValidateIndex(ref idx, false))
				return;

			_list.RemoveAt(idx);
			SetMaxUsed(_maxUsed - 1);
		}

		public void InsertElement(Object index, Object value)
		{
			if (index == null)
				return;

			int idx = ToInt(index);
			// Remembered because GuaranteeIndex raises Count itself when the index lies past the
			// end; in that case the count must not be raised a second time.
			int maxUsed = _maxUsed;

			if (!GuaranteeIndex(ref idx))
				return;

			// With Count 3, inserting at 2 puts the value at zero-based 1, shifts the old elements
			// 2 and 3 up, and gives Count 4. Inserting at 5 instead has GuaranteeIndex raise Count
			// to 5, and it stays 5.
			_list.Insert(idx, new AseSingleVar(value));
			if (_maxUsed == maxUsed)
				SetMaxUsed(_maxUsed + 1);
		}

		public void SwapElements(Object index1, Object index2)
		{
			if (index1 == null || index2 == null)
				return;

			int idx1 = ToInt(index1);
			int idx2 = ToInt(index2);
			// Both positions must lie within 1 to Count. Out-of-range or equal positions leave the
			// list as it is.
			if (!ValidateIndex(ref idx1, false) || !ValidateIndex(ref idx2, false))
				return;
			if (idx1 == idx2)
				return;

			AseSingleVar temp = this._list[idx1];
			this._list[idx1] = this._list[idx2];
			this._list[idx2] = temp;
		}

		public void ShuffleElements(AseContext context)
		{
			// Get a new ordering
			int[] newOrder = ShuffleArray(context, _maxUsed, true);
			// Uses a zero-based permutation to pick entries, so the new list holds exactly the
			// used entries and padding is dropped; Count is unchanged.
			List<AseSingleVar> newList = new List<AseSingleVar>(_maxUsed);
			foreach (int index in newOrder)
				newList.Add(_list[index]);
			_list = newList;
		}

		public Object GetElement(int index)
		{
			// Reads without growing. A one-based index outside 1 to Count gives null, as does a
			// position holding a null value.
			if (!ValidateIndex(ref index, false))
				return null;

			AseSingleVar v = _list[index];
			if (v != null)
				return v.Value;
			else
				return null;
		}
		public override Object GetElement(Object index1, Object index2)
		{
			// A null first index asks for the whole list; the second index is ignored.
			if (index1 != null)
				return GetElement(ToInt(index1));
			else
				return this;
		}

		public AseVariable GetElementRef(int index)
		{
			// Unlike GetElement, this grows the list: asking for a reference at 5 on a list of 3
			// raises Count to 5. The returned AseSingleVar is the stored entry, so setting its
			// Value writes into the list.
			if (!GuaranteeIndex(ref index))
				return null;
			return _list[index];
		}
		public override AseVariable GetElementRef(Object index1, Object index2)
		{
			if (index1 != null)
				return GetElementRef(ToInt(index1));
			else
				return this;
		}


		public void SetElement(int index, Object value)
		{
			if (!GuaranteeIndex(ref index))
				return;

			// Replaces the entry with a new AseSingleVar, so a reference taken earlier through
			// GetElementRef is no longer part of the list. A value that is itself a variable is
			// stored as its Value.
			_list[index] = new AseSingleVar(value);
		}

		// XML
		public override void Load(XPathNavigator node)
		{
			// Replaces the contents with one entry per child var element, matched
			// case-insensitively; other child elements are skipped. The type attribute is read
			// with Text as the fallback.
			_list.Clear();
			this.ValueType = (AseValueType)TextConverter.Enum(typeof(AseValueType), node.GetAttribute(XmlAttr_Type, string.Empty),AseValueType.Text);

			XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
			while (iter.MoveNext())
			{
				XPathNavigator nav = iter.Current;
				if (String.Equals(nav.Name, AseSingleVar.XmlNode_Root, StringComparison.OrdinalIgnoreCase))
				{
					AseSingleVar v = new AseSingleVar();
					v.Load(nav);
					_list.Add(v);
				}
			}
			SetMaxUsed(_list.Count);
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(AseListVar.XmlNode_Root);

			writer.WriteAttributeString(AseListVar.XmlAttr_Type, this.ValueType.ToString());
			// Only used positions are written, so padding never reaches the XML, and a reload
			// gives a backing list whose size equals Count.
			for (int i = 0; i < _maxUsed; i++)
				_list[i].Save(writer);

			writer.WriteEndElement(); // Variable
		}

		// Overrideable util routines
		protected override bool CanConvertTo(AseVarType type) { return (type == AseVarType.Table); }

		// Helper routines
		// IMPLMENTION NOTE: Validate about always 'shrink'
		// - Only used by certain setters where the intent is clear that the intent is shrink/clip the variable
		// - Normal getters that aren't shrink won't use this
		bool ValidateIndex(ref int index, bool allowGrow)
		{
			// Turns a one-based index into a zero-based position, writing it back only on success.
			// With allowGrow false the position must be below Count. With allowGrow true, any
			// position from 0 to MAX_LIST_SIZE - 1 passes, so index 1 becomes 0 and 10001 is
			// refused.
			int i = index;
			i--; // FOR BASE-1 INDEXING!
			if (i < 0)
				return false;
			if (i >= MAX_LIST_SIZE)
				return false;
			if (!allowGrow && i >= _maxUsed)
				return false;
			index = i;
			return true;
		}

		/// <summary>
		/// GuaranteeIndex - grow list so this index is valid.
		/// </summary>
		/// <param name="index">
		/// IMPLEMENTATION NOTE: This returns a DISPLAY index.
		/// </param>
		bool GuaranteeIndex(ref int index)
		{
			// On success, index is left holding the zero-based position, ready for use on _list.
			int i = index;
			if (!ValidateIndex(ref i, true))
				return false;

			// Raises Count to cover the position but never lowers it.
			if (i >= _maxUsed)
				SetMaxUsed(i + 1);

			if (i >= _list.Count)
			{
				// Need to grow the list to this index
				int capacity = i + 1 + _minCapacity;
				// Grows with headroom: reaching zero-based 2 on an empty list sets capacity 2 + 1
				// + 100 = 103, capped below MAX_LIST_SIZE.
				if (capacity >= MAX_LIST_SIZE)
					capacity = MAX_LIST_SIZE - 1;
				_list.Capacity = capacity; // Pre-grow the list for performance
				// Fills up to the capacity, not just to the index, so later writes nearby need no
				// further growth.
				for (int k = _list.Count; k < _list.Capacity; k++)
					_list.Add(new AseSingleVar());
			}

			index = i;

			return true;
		}

		// Used to manage the maxUsed flag -- subclasses can alter behavior
		protected virtual void SetMaxUsed(int val)
		{
			// The only point where the count changes outside the IEnumerable constructor's
			// counting loop; AseTableRow's override only defers to this one.
			_maxUsed = val;
		}

	} // class AseListVar

	// Data structure to hold a row in a table
	public class AseTableRow : AseListVar
	{
		// Constants
		private const string XmlAttr_RowName = "Name";

		// Properties
		public string Name { get; set; }

		// Ctor/Dtor
		// Row constructed on load and on AppendRow
		public AseTableRow(string name)
			: this(name, (AseVariable)null)
		{ }

		public AseTableRow(string name, AseVariable srcVar)
			: this(name, srcVar, false)
		{ }

		public AseTableRow(string name, AseVariable srcVar, bool cloneData)
			: base(srcVar, cloneData)
		{
			this.Name = name;
		}

		/// <summary>
		/// The list argument goes to the IEnumerable constructor, so the row gets new AseSingleVar
		/// entries holding the same values rather than the given objects.
		/// </summary>
		public AseTableRow(string name, List<AseSingleVar> varList)
			: base(varList)
		{
			this.Name = name;
		}

		protected override void SetMaxUsed(int val)
		{
			base.SetMaxUsed(val);
		}

		// XML
		public override void Load(XPathNavigator node)
		{
			_list.Clear();
			this.ValueType = (AseValueType)TextConverter.Enum(typeof(AseValueType), node.GetAttribute(XmlAttr_Type, string.Empty), AseValueType.Text);
			// The row name comes from an attribute spelled exactly Name, since XPath matches
			// attribute names with case. The name is kept unchanged when the attribute is absent.
			XPathNavigator nameNav = node.SelectSingleNode(String.Format("@{0}", XmlAttr_RowName));
			if (nameNav != null)
				this.Name = nameNav.Value;
			XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
			while (iter.MoveNext())
			{
				XPathNavigator nav = iter.Current;
				if (String.Equals(nav.Name, AseSingleVar.XmlNode_Root, StringComparison.OrdinalIgnoreCase))
				{
					AseSingleVar v = new AseSingleVar();
					v.Load(nav);
					_list.Add(v);
				}
			}
			SetMaxUsed(_list.Count);
		}

		public override void Save(XmlWriter writer)
		{
			// Uses the same list element name and layout as AseListVar.Save, adding the Name
			// attribute only when a name is set.
			writer.WriteStartElement(AseListVar.XmlNode_Root);
			writer.WriteAttributeString(AseListVar.XmlAttr_Type, this.ValueType.ToString());
			if (this.Name != null)
				writer.WriteAttributeString(XmlAttr_RowName, this.Name);
			for (int i = 0; i < _maxUsed; i++)
				_list[i].Save(writer);
			writer.WriteEndElement(); // Variable
		}

	}
	// Data structure to hold a table column
	public class AseTableColumn
	{
		// Constants
		public const string XmlNode_Root = "column";
		public const string XmlNode_Description = "desc";
		private const string XmlNode_Constraint = "cnst";

		public const string XmlAttr_Name = "name";
		public const string XmlAttr_Type = "type";
		public const string XmlAttr_Width = "w";
		public const string XmlAttr_DisplayIndex = "idx";
		public const int DefaultWidth = 100;

		// Members
		public string Name;
		public AseValueType ValueType;
		public string Description;
		public int Width;
		/// <summary>
		/// -1 means no display position has been assigned; both constructors start with it.
		/// </summary>
		public int DisplayIndex;
		public AseVarConstraint Constraint;

		// Properties
		public int BasedDisplayIndex
		{
			get
			{
				// One-based form of DisplayIndex that never goes below 1: -1 and 0 both give 1,
				// and 4 gives 5.
				return Math.Max(DisplayIndex + 1, 1);
			}
		}

		// Ctor/Dtor
		public AseTableColumn()
		{
			ValueType = AseValueType.Object;
			Width = DefaultWidth;
			DisplayIndex = -1;
			Constraint = new AseVarConstraint();
		}

		public AseTableColumn(string name, string description, AseValueType type, AseVarConstraint constraint, int width)
		{
			Name = name;
			Description = description;
			ValueType = type;
			Width = width;
			DisplayIndex = -1;
			// Builds its own AseVarConstraint from the given one rather than storing the passed
			// object.
			Constraint = new AseVarConstraint(constraint);
		}

		public AseTableColumn Clone()
		{
			AseTableColumn col = new AseTableColumn();
			// Copy fills a fresh column that already has its own constraint, so the clone does not
			// share the constraint object with the source.
			col.Copy(this);
			return col;
		}
		void Copy(AseTableColumn col)
		{
			if (col == null)
				return;

			this.Name = col.Name;
			this.ValueType = col.ValueType;
			this.Description = col.Description;
			this.Width = col.Width;
			this.DisplayIndex = col.DisplayIndex;
			this.Constraint.Copy(col.Constraint);
		}

		// XML
		public void Load(XPathNavigator node)
		{
			// A missing name becomes an empty string. A missing type falls back to Text and a
			// missing width to DefaultWidth.
			this.Name = node.GetAttribute(XmlAttr_Name, string.Empty);
			this.ValueType = (AseValueType)TextConverter.Enum(typeof(AseValueType), node.GetAttribute(XmlAttr_Type, string.Empty), AseValueType.Text);
			this.Width = TextConverter.Int(node.GetAttribute(XmlAttr_Width, string.Empty), AseTableColumn.DefaultWidth);
			this.DisplayIndex = TextConverter.Int(node.GetAttribute(XmlAttr_DisplayIndex, string.Empty), AseTableColumn.DefaultWidth);

			// The description is read from a CDATA child and the constraint from its own child
			// element, in either order; unknown children are skipped.
			XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
			while (iter.MoveNext())
			{
				XPathNavigator nav = iter.Current;
				string navName = nav.Name;
				if (String.Equals(navName, XmlNode_Description, StringComparison.OrdinalIgnoreCase))
				{
					this.Description = XmlHelper.ReadCData(nav, string.Empty);
				}
				else if (String.Equals(navName, XmlNode_Constraint, StringComparison.OrdinalIgnoreCase))
				{
					Constraint.Load(nav);
				}
			}
		}

		public void Save(XmlWriter writer)
		{
			writer.WriteStartElement(AseTableColumn.XmlNode_Root);

			writer.WriteAttributeString(AseTableColumn.XmlAttr_Name, this.Name);
			writer.WriteAttributeString(AseTableColumn.XmlAttr_Type, this.ValueType.ToString());
			writer.WriteAttributeString(AseTableColumn.XmlAttr_Width, this.Width.ToString());
			writer.WriteAttributeString(AseTableColumn.XmlAttr_DisplayIndex, this.DisplayIndex.ToString());

			// The constraint element is written before the description, though Load accepts either
			// order.
			Constraint.Save(writer);

			XmlHelper.WriteCData(writer, AseTableColumn.XmlNode_Description, this.Description);

			writer.WriteEndElement(); // column
		}
	} // AseTableColumn
}
