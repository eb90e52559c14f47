/*
 * Keeps a project's shared variables and enums in dictionaries keyed by name, and implements
 * IAseVariableStore so AseCore code can read and set current values. Everything is stored as one
 * "varstore" XML stream at VAR_STREAM_INDEX: OnLoad reads it, and SaveData writes every variable
 * and then every enum. SetVariables and AddVariable save the stream and then rebuild media
 * references. The rebuild removes this store's reference branch, re-adds each variable's file
 * paths and commits. ResetVariables restores current values either from initial values or from
 * per-user values found under this record's ID.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;

using PelteMex.Core;
using PelteMex.AseCore.Ast;

namespace ProjectSys
{
	public class MpsVariableStore : MpsRecord, IAseVariableStore, IEnumerable<MpsVariable>, System.Collections.IEnumerable
	{
		//CONSTRUCTOR/DESTRUCTOR:
		//================================================================================
		public MpsVariableStore() : base("Shared Variables")
		{
			// Case-insensitive keys make "Score" and "score" the same variable.
			_variables = new Dictionary<string, MpsVariable>(StringComparer.OrdinalIgnoreCase);
			_enums     = new Dictionary<string, AseEnum>(StringComparer.OrdinalIgnoreCase);
		}// end of constructor
		//--------------------------------------------------------------------------------
		public bool SetVariables(List<MpsVariable> varList)
		{
			if (varList == null)
				return false;

			// The whole set is replaced. A later list entry with the same name overwrites an
			// earlier one, and each entry is validated before it is stored.
			_variables = new Dictionary<string, MpsVariable>(varList.Count, StringComparer.OrdinalIgnoreCase);
			foreach (MpsVariable mpsVar in varList)
			{
				mpsVar.ValidateValues();
				_variables[mpsVar.Name] = mpsVar;
			}
			SaveDataAndRereference();

			return true;
		}// end of SetVariables()
		//--------------------------------------------------------------------------------
		public bool SetInitialValue(string varName, AseVariable var)
		{
			MpsVariable mpsVate;
			if (_variables.TryGetValue(varName, out mpsVate))
			{
				// Only the initial value changes. ValidateValues fills CurrentValue only when it
				// is null or a column-less table, and the stream is neither saved nor
				// re-referenced. Unknown names return false.
				mpsVate.InitialValue = var;
				mpsVate.ValidateValues();
				return true;
			}
			else
				return false;
		}// end of SetInitialValue()
		//--------------------------------------------------------------------------------
		public bool AddVariable(MpsVariable mpsVariable)
		{
			if (mpsVariable == null)
				return false;

			if (_variables == null)
				_variables = new Dictionary<string,MpsVariable>(1, StringComparer.OrdinalIgnoreCase);
			// A variable with an existing name replaces the old one.
			_variables[mpsVariable.Name] = mpsVariable;
			SaveDataAndRereference();

			return true;
		}// end of AddVariable()
		//--------------------------------------------------------------------------------
		public AseVarRef GetVariable(string varName)
		{
			MpsVariable mpsVariable;
			if (!_variables.TryGetValue(varName, out mpsVariable))
				return null;

			// The reference carries the current value as it is at call time. A null return for
			// unknown names is what HasVariable tests, so a known variable whose value is null
			// still counts as present.
			return new AseVarRef(this, varName, mpsVariable.CurrentValue);
		}// end of GetVariable()
		//--------------------------------------------------------------------------------
		public IEnumerable<AseVarRef> GetVariablesEnumerator()
		{
			using (Dictionary<string, MpsVariable>.Enumerator e = _variables.GetEnumerator()) {
				while (e.MoveNext()) {
					// The iterator is lazy, so changing _variables while it is enumerated makes
					// the dictionary enumerator throw.
					yield return new AseVarRef(this, e.Current.Value.Name, e.Current.Value.CurrentValue);
				}
			}
		}// end of GetVariablesEnumerator()
		//--------------------------------------------------------------------------------
		public IAseVariableStore SetVariable(string varName, AseVariable var)
		{
			MpsVariable mpsVariable;
			if (_variables.TryGetValue(varName, out mpsVariable))
			{
				// ReadOnly variables silently keep their value. An unknown name creates a variable
				// with no flags and no initial value, and unlike AddVariable this neither saves
				// nor re-references.
				if (!mpsVariable.HasFlag(MpsVarFlags.ReadOnly))
					mpsVariable.CurrentValue = var;
			}
			else
				_variables[varName] = new MpsVariable(varName, var, MpsVarFlags.None);

			return this;
		}// end of SetVariable()
		//--------------------------------------------------------------------------------
		public bool HasVariable(string name)
		{
			return GetVariable(name) != null;
		}// end of HasVariable()
		//--------------------------------------------------------------------------------
		public bool HasPersistentVariables()
		{
			using (Dictionary<string, MpsVariable>.Enumerator e = _variables.GetEnumerator()) {
				while (e.MoveNext()) {
					// This is true only when a variable has a save flag and also holds a current
					// value.
					if (e.Current.Value.CurrentValue != null &&
						e.Current.Value.HasFlag(MpsVarFlags.SaveMask))
						return true;
				}
			}
			return false;
		}// end of HasPersistentVariables()
		//--------------------------------------------------------------------------------
		public bool SavePersistentVariables()
		{
			// With nothing to persist, the call reports success without writing.
			if (!HasPersistentVariables())
				return true;

			return SaveXmlStream(VAR_STREAM_INDEX, SaveData);
		}// end of method
		//--------------------------------------------------------------------------------
		public void ResetVariables(bool resetSavedVars)
		{
			using (Dictionary<string, MpsVariable>.Enumerator e = _variables.GetEnumerator()) {
				while (e.MoveNext()) {
					e.Current.Value.Reset(resetSavedVars);
				}
			}
		}// end of ResetVariables()
		//--------------------------------------------------------------------------------
		public void ResetVariables(MpsUserDataStore userData, bool resetSavedVars)
		{
			if (userData == null)
				return;

			// Per-user values are grouped by this record's ID; with no group, a plain reset is
			// done instead.
			MpsUserVariableSet userVars = userData[RecordID];
			if (userVars == null)
			{
				ResetVariables(resetSavedVars);
				return;
			}

			using (Dictionary<string, MpsVariable>.Enumerator e = _variables.GetEnumerator()) {
				while (e.MoveNext()) {
					string varName = e.Current.Value.Name;
					MpsUserVariable userVar;
					// A user value wins over both the initial value and the save-flag rule. It is
					// cloned, so later changes leave the user store untouched.
					if (userVars.TryGetValue(varName, out userVar))
						e.Current.Value.CurrentValue = userVar.Variable.Clone();
					else
						e.Current.Value.Reset(resetSavedVars);
				}
			}
		}// end of ResetVariables()
		//--------------------------------------------------------------------------------
		bool LoadData()
		{
			return LoadXmlStream(VAR_STREAM_INDEX, LoadData);
		}// end of method
		//--------------------------------------------------------------------------------
		public bool LoadData(XPathNavigator node)
		{
			// Only variables are cleared. Enums loaded earlier stay, and an enum with the same
			// name is replaced.
			_variables.Clear();
			XPathNodeIterator itr = node.SelectChildren(XPathNodeType.Element);
			while (itr.MoveNext())
			{
				XPathNavigator subnode = itr.Current;
				string subName = subnode.Name;
				if (string.Equals(subName, "var", StringComparison.OrdinalIgnoreCase))
				{
					MpsVariable var = new MpsVariable();
					if (var.Load(subnode))
					{
						// If the dictionary indexer throws, for example on a null Name, that entry
						// is dropped and loading goes on.
						try {_variables[var.Name] = var;}
						catch (Exception) {}
					}
				}
				else if (string.Equals(subName, "enum", StringComparison.OrdinalIgnoreCase))
				{
					AseEnum enm = new AseEnum();
					if (enm.Load(subnode))
					{
						try {_enums[enm.Name] = enm;}
						catch (Exception) {}
					}
				}
			}
			return true;
		}// end of LoadData()
		//--------------------------------------------------------------------------------
		public bool SaveData()
		{
			return SaveXmlStream(VAR_STREAM_INDEX, SaveData);
		}// end of method
		//--------------------------------------------------------------------------------
		public bool SaveData(XmlWriter writer)
		{
			// The variables are written first, then the enums, each in dictionary enumeration
			// order, inside one "varstore" element.
			writer.WriteStartElement(XmlNode_Root);

			using (Dictionary<string, MpsVariable>.Enumerator e = _variables.GetEnumerator()) {
				while (e.MoveNext()) {
					e.Current.Value.Save(writer);
				}
			}

			using (Dictionary<string, AseEnum>.Enumerator e = _enums.GetEnumerator()) {
				while (e.MoveNext()) {
					e.Current.Value.Save(writer);
				}
			}

			writer.WriteEndElement();// "varstore"
			return true;
		}// end of SaveData()
		//--------------------------------------------------------------------------------
		public bool SaveDataAndRereference() {
			// If the stream cannot be saved, the references are left as they were and false is
			// returned.
			if (!SaveXmlStream(VAR_STREAM_INDEX, SaveData))
				return false;

			ResetReferences();
			return true;
		}// end of SaveDataAndRereference()

		public void ResetReferences() {
			// The rebuild needs the owning manager to be an MpsManager with a media manager;
			// otherwise it is skipped silently.
			var project = DataManager as MpsManager;
			if (project == null)
				return;
			MpsMediaCacheManager mngr = project.MediaManager;
			if (mngr == null)
				return;

			string baseRefPath = GetRefPath();
			// The branch is removed first so paths from deleted or changed variables do not
			// linger. Each variable then re-adds its current paths before the commit.
			mngr.RemoveReferenceBranch(baseRefPath);
			IncrementReferences(mngr, baseRefPath);
			mngr.CommitReferences();
		}// end of ResetReferences()

		private void IncrementReferences(MpsMediaCacheManager mngr, string refPath)
		{
			using (Dictionary<string, MpsVariable>.Enumerator e = _variables.GetEnumerator()) {
				while (e.MoveNext()) {
					e.Current.Value.IncrementReferences(mngr, refPath);
				}
			}
		}// end of IncrementReferences()
		//--------------------------------------------------------------------------------
		internal override void OnLoad()
		{
			// The result of LoadData is ignored here.
			LoadData();
		}// end of OnLoad()
		//--------------------------------------------------------------------------------
		public override bool CopyOrClone(DataManager.DataRecord srcRecord, bool bCopy)
		{
			MpsVariableStore srcStore = srcRecord as MpsVariableStore;
			if (srcStore == null)
				return false;

			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;

			// Each variable is cloned so the two stores share no values. An empty source leaves
			// the existing variables in place, and enums are not copied.
			if (srcStore._variables != null && srcStore._variables.Count > 0)
			{
				_variables = new Dictionary<string,MpsVariable>(srcStore._variables.Count, StringComparer.OrdinalIgnoreCase);
				using (Dictionary<string,MpsVariable>.Enumerator e = srcStore._variables.GetEnumerator()) {
					while (e.MoveNext()) {
						_variables.Add(e.Current.Key, e.Current.Value.Clone());
					}
				}
			}
			return true;
		}// end of CopyOrClone()
		//--------------------------------------------------------------------------------
		public override bool ReadData(BinaryReader reader)
		{
			// After the base data, the binary form holds only a version byte, which is read and
			// discarded.
			if (!base.ReadData(reader))
				return false;

			//Read Version
			reader.ReadByte();

			return true;
		}// end of ReadData()
		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;

			// _currentVersion is a byte, so exactly one byte is written, matching the ReadByte in
			// ReadData.
			writer.Write(_currentVersion);

			return true;
		}// end of WriteData()
		//--------------------------------------------------------------------------------
		public int Count
		{
			// Only variables are counted, not enums.
			get {return _variables.Count;}
		}
		public IEnumerator<MpsVariable> GetEnumerator()
		{
			using (Dictionary<string,MpsVariable>.Enumerator e = _variables.GetEnumerator()) {
				while (e.MoveNext()) {
					yield return e.Current.Value;
				}
			}
		}// end of method
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}// end of method
		public Dictionary<string, AseEnum> Enums { get {return _enums;} }
		public override int ObjectTypeID { get { return 1033; } }


		//INSTANCE DATA
		//================================================================================
		public const string XmlNode_Root = "varstore";
		const byte _currentVersion = 1;
		/// <summary>
		/// The same stream index is used for loading, saving and the persistent-variable save.
		/// </summary>
		public const int VAR_STREAM_INDEX = 0;

		Dictionary<string, MpsVariable> _variables;
		Dictionary<string, AseEnum>     _enums;
	}
}//end of namespace ProjectSys
