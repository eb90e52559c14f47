/*
 * Holds one project variable (its type, name, flags, display order, initial and current value, and
 * constraint) and converts it to and from a "var" XML element. Load reads the attributes first and
 * then the child elements, and it keeps a stored current value only when a save flag is set. It
 * finishes with ValidateValues, so table and list variables always end up with non-null values.
 * Reset restores the current value from a clone of the initial value. IncrementReferences walks
 * the audio, video and symbol file paths held in the initial value and registers each one with a
 * media cache manager under a path built from the variable name and the cell position.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.XPath;

using PelteMex.Core;
using PelteMex.AseCore.Ast;

namespace ProjectSys
{
	public class MpsVariable
	{
		//CONSTRUCTOR/DESTRUCTOR:
		//================================================================================
		public MpsVariable()
		{
			Type = AseValueType.Object;
			OrderIndex = -1;

			// Constraint is created in every constructor, so Load and Save can use it without
			// creating it first.
			Constraint = new AseVarConstraint();
		}// end of constructor

		/// <summary>
		/// Chaining to the default constructor sets Type to Object and creates Constraint.
		/// InitialValue stays null, so a later Reset of an unsaved variable built this way sets
		/// CurrentValue to null.
		/// </summary>
		public MpsVariable(string name, AseVariable variable, MpsVarFlags flags) : this()
		{
			Name         = name;
			CurrentValue = variable;
			Flags        = flags;
		}// end of constructor

		//Copy-constructor
		public MpsVariable(MpsVariable var)
		{
			Type        = var.Type;
			Name        = var.Name;
			Prompt      = var.Prompt;
			Description = var.Description;
			Flags       = var.Flags;
			OrderIndex  = var.OrderIndex;

			// The constraint and both values are cloned rather than shared, so edits to the copy
			// are kept apart from the source variable.
			Constraint = new AseVarConstraint(var.Constraint);
			//Clone values
			if (var.CurrentValue != null)
				CurrentValue = var.CurrentValue.Clone();
			if (var.InitialValue != null)
				InitialValue = var.InitialValue.Clone();
		}// end of copy-constructor

		// Lets MpsVariableStore mimic the behavior of AseCore's AseVarStore.Clone()
		public MpsVariable Clone()
		{
			return new MpsVariable(this);
		}// end of Clone()

		//ACCESS:
		//================================================================================
		public bool HasFlag(MpsVarFlags flag)
		{
			// This is true when any bit of flag is also set in Flags, so a multi-bit mask such as
			// SaveMask matches if just one of its bits is present.
			return ((flag & Flags) != 0);
		}// end of HasFlag()

		//OPERATIONS
		//================================================================================
		public void Reset(bool resetSavedVars)
		{
			//If not resetting saved variables
			//and variable has been saved
			//then variable value is not reset.
			if (!resetSavedVars && HasFlag(MpsVarFlags.SaveMask))
				return;

			// Cloning keeps later edits of the current value from reaching the initial value. A
			// null initial value gives a null current value.
			CurrentValue = (InitialValue == null) ? null : InitialValue.Clone();
		}// end of Reset()
		//--------------------------------------------------------------------------------
		public void IncrementReferences(MpsMediaCacheManager mngr, string baseRefPath)
		{
			// Only InitialValue is scanned here; CurrentValue never adds references.
			if (Type == AseValueType.List)
			{
				AseListVar list = InitialValue as AseListVar;
				if (list == null || !IsEmbeddableType(list.ValueType))
					return;

				// List elements are fetched 1-based, but the position written into the path is
				// 0-based. For example, the third element is GetElement(3) and is recorded as \Y2.
				for (int i = 0; i < list.Count; i++)
					IncrementReferences(mngr, baseRefPath, list.GetElement(i + 1), list.ValueType, i, -1);
			}
			else if (Type == AseValueType.Table)
			{
				AseTableVar table = InitialValue as AseTableVar;
				if (table == null)
					return;

				int column = 0;
				// The column counter advances for every column, including non-embeddable ones, so
				// path positions match table positions. For example, the second column is recorded
				// as \X1 even when the first column was skipped.
				foreach (AseTableColumn tableColumn in table.EnumColumns())
				{
					if (IsEmbeddableType(tableColumn.ValueType))
					{
						for (int row = 0; row < table.Count; row++)
							IncrementReferences(mngr, baseRefPath, table.GetElement(row + 1, column + 1), tableColumn.ValueType, row, column);
					}
					column++;
				}// end of foreach
			}
			else
			{
				// A single value passes -1 for both row and column, so its path ends at \V plus
				// the name.
				if (InitialValue != null)
					IncrementReferences(mngr, baseRefPath, InitialValue.Value, Type, -1, -1);
			}
		}// end of IncrementReferences()

		private bool IsEmbeddableType(AseValueType type)
		{
			return type == AseValueType.Audio || type == AseValueType.Video || type == AseValueType.Symbol;
		}// end of method

		private void IncrementReferences(MpsMediaCacheManager mngr, string baseRefPath, object value, AseValueType type, int row, int col)
		{
			// For all three media types the value must be a string path. Any other value gives
			// null, and no reference is added.
			string filepath = null;
			if (type == AseValueType.Audio)
				filepath = value as string;
			else if (type == AseValueType.Video)
				filepath = value as string;
			else if (type == AseValueType.Symbol)
				filepath = value as string;
			else
				return;

			if (!String.IsNullOrEmpty(filepath))
			{
				// With base "B", Name "Pic", row 2 and col 1, the path is "B\VPic\X1\Y2". A list
				// element at row 2 gives "B\VPic\Y2".
				if (row < 0)
					mngr.AddReference(filepath, baseRefPath + @"\V" + Name);
				else if (col < 0)
					mngr.AddReference(filepath, baseRefPath + @"\V" + Name + @"\Y" + row);
				else // both column (X) and row (Y) are present
					mngr.AddReference(filepath, baseRefPath + @"\V" + Name + @"\X" + col + @"\Y" + row);
			}
		}// end of method
		//--------------------------------------------------------------------------------
		public void ValidateValues()
		{
			//A type extracted from XML may not match
			//what's expected right now. Some post-loading
			//calibration is necessary.
			if (Type == AseValueType.Table || Type == AseValueType.List)
			{
				// Tables and lists with no initial value get an empty container of the matching
				// kind.
				if (InitialValue == null)
				{
					if (Type == AseValueType.Table)
						InitialValue = new AseTableVar();
					else if (Type == AseValueType.List)
						InitialValue = new AseListVar();
				}

				if (CurrentValue == null)
				{
					CurrentValue = InitialValue.Clone();
				}
				else if (Type == AseValueType.Table && InitialValue != null)
				{
					// A current table with no columns takes the column layout of the initial
					// table, so an old stored table still matches its definition.
					AseTableVar initTableVar    = (AseTableVar) InitialValue;
					AseTableVar currentTableVar = (AseTableVar) CurrentValue;

					if (initTableVar.GetNumColumns() > 0 && currentTableVar.GetNumColumns() <= 0)
						currentTableVar.CloneColumns(initTableVar);
				}
			}
			else if (HasFlag(MpsVarFlags.SaveMask))
			{// if (!table && !list)
				// Saved non-container variables with no stored value start from a clone of the
				// initial value. Unsaved ones keep whatever CurrentValue they already have.
				if (CurrentValue == null && InitialValue != null)
					CurrentValue = InitialValue.Clone();
			}
		}// end of ValidateValues()
		//--------------------------------------------------------------------------------
		public bool Load(XPathNavigator node)
		{
			// Type and Flags are read before the children because LoadValueObj needs Type and the
			// current-value branch checks SaveMask. A missing type attribute is passed Text as its
			// fallback, not the Object default set by the constructor.
			this.Type = (AseValueType)TextConverter.Enum(typeof(AseValueType), node.GetAttribute(XmlAttr_Type, string.Empty), AseValueType.Text);
			this.Name       = node.GetAttribute(XmlAttr_Name, string.Empty);
			this.Flags      = (MpsVarFlags)TextConverter.Enum(typeof(MpsVarFlags), node.GetAttribute(XmlAttr_Flags, string.Empty), MpsVarFlags.None);
			this.OrderIndex = TextConverter.Int(node.GetAttribute(XmlAttr_OrderIndex, string.Empty), -1);

			// Child names are matched without regard to case. Unknown children are ignored, and a
			// repeated child overwrites the value read earlier.
			XPathNodeIterator xItr = node.SelectChildren(XPathNodeType.Element);
			while (xItr.MoveNext())
			{
				XPathNavigator xSub = xItr.Current;
				string subName = xSub.Name;
				if (string.Equals(subName, XmlNode_Description, StringComparison.OrdinalIgnoreCase))
					Description = XmlHelper.ReadCData(xSub, string.Empty);
				else if (string.Equals(subName, XmlNode_Prompt, StringComparison.OrdinalIgnoreCase))
					Prompt      = XmlHelper.ReadCData(xSub, string.Empty);
				else if (string.Equals(subName, XmlNode_InitialValue, StringComparison.OrdinalIgnoreCase))
					InitialValue = LoadValueObj(xSub, Type);
				else if (string.Equals(subName, XmlNode_CurrentValue, StringComparison.OrdinalIgnoreCase))
				{
					if (HasFlag(MpsVarFlags.SaveMask))
					{
						// Reading with Object accepts a table, a list or a single value, whatever
						// the declared Type is.
						CurrentValue = LoadValueObj(xSub, AseValueType.Object); // "object" means really "any".
					}
				}
				else if (string.Equals(subName, "cnst", StringComparison.OrdinalIgnoreCase))
					Constraint.Load(xSub);
			}// end of while (sub elements)

			// Load returns true in every case; the caller's failure branch is never taken.
			ValidateValues();
			return true;
		}// end of Load()

		public void Save(XmlWriter writer)
		{
			XmlHelper.WriteStartElement(writer, XmlNode_Root, new string[]{XmlAttr_Type,Type.ToString(),
																		   XmlAttr_Name,Name,
																		   XmlAttr_Flags,Flags.ToString(),
																		   XmlAttr_OrderIndex,OrderIndex.ToString()});

			XmlHelper.WriteCData(writer, XmlNode_Description, Description);
			XmlHelper.WriteCData(writer, XmlNode_Prompt, Prompt);

			if (InitialValue != null)
			{
				writer.WriteStartElement(XmlNode_InitialValue);
				InitialValue.Save(writer);
				writer.WriteEndElement();// initialValue
			}
			// The current value is written only when a save flag is set, which mirrors the
			// condition Load uses when reading it back.
			if (CurrentValue != null && HasFlag(MpsVarFlags.SaveMask))
			{
				writer.WriteStartElement(XmlNode_CurrentValue);
				CurrentValue.Save(writer);
				writer.WriteEndElement();// currentValue
			}

			if (Constraint != null)
				Constraint.Save(writer);

			writer.WriteEndElement();// variable element
		}// end of Save()

		private AseVariable LoadValueObj(XPathNavigator node, AseValueType type)
		{
			// The first child element decides the value kind. "table" is accepted only for Table
			// or Object, "list" only for List or Object, and "var" always gives a single value;
			// anything else returns null.
			node = node.CreateNavigator();// Duplication for stack-based recursive calls.
			node.MoveToFirstChild();

			string name = node.Name;
			AseVariable var = null;
			if (type == AseValueType.Table || type == AseValueType.Object)
			{
				if (string.Equals(name, "table", StringComparison.OrdinalIgnoreCase))
					var = new AseTableVar();
			}
			if(type == AseValueType.List || type == AseValueType.Object)
			{
				if (string.Equals(name, "list", StringComparison.OrdinalIgnoreCase))
					var = new AseListVar();
			}
			if (string.Equals(name, XmlNode_Root, StringComparison.OrdinalIgnoreCase))
				var = new AseSingleVar();

			if (var != null)
				var.Load(node);

			return var;
		}// end of LoadValueObj()
		//--------------------------------------------------------------------------------


		//INSTANCE DATA
		//================================================================================
		//root node
		public const string XmlNode_Root          = "var";
		//child nodes
		public const string XmlNode_Description   = "desc";
		public const string XmlNode_Prompt        = "prompt";
		public const string XmlNode_InitialValue  = "init";
		public const string XmlNode_CurrentValue  = "cur";
		public const string XmlNode_MinValue      = "min";
		public const string XmlNode_MaxValue      = "max";
		public const string XmlNode_EnumName      = "enum";
		//child node attributes
		public const string XmlAttr_Type          = "type";
		public const string XmlAttr_Name          = "name";
		public const string XmlAttr_Flags         = "flags";
		public const string XmlAttr_OrderIndex    = "order";

		public AseValueType Type;
		//A variable name is the key to a Variable object.
		//This member is redundant. But both AseCore Ast
		//and this object use this member, Name.
		public string Name;
		public string Prompt;     //Prompt string
		public string Description;
		public MpsVarFlags Flags;

		// Order index to be used when displayed in the UI
		public int OrderIndex;

		/// <summary>
		/// CurrentValue is the value MpsVariableStore hands out in AseVarRef; InitialValue is the
		/// default that Reset restores.
		/// </summary>
		public AseVariable CurrentValue;
		public AseVariable InitialValue;

		// Constraints for Inflective Workspace
		public AseVarConstraint Constraint;
	}
}//end of namespace ProjectSys
