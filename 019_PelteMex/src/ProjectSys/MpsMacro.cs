/*
 * Stores a named script macro with a description key and a parameter list, persisted as a version
 * byte followed by an XML macro element. An inner function-info object supplies the name,
 * description and parameters to the script compiler, and reads the name live from its owning
 * macro. Compile evaluates the script once and caches the result; setting Script, copying or
 * loading resets that cache so the next Compile evaluates again. ResetReferences rebuilds the
 * media references for the script under the macro's reference path.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Runtime.ExceptionServices;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Compiler;
using PelteMex.AseActionCommon;
using PelteMex.Core;
using DataManager;

namespace ProjectSys
{
	public class MpsMacro : MpsRecord, PelteMex.AseActionCommon.IActionMacro
	{
		#region IActionMacro Interface

		string IActionMacro.Name
		{
			get { return base.Name; }
		}
		/// <summary>
		/// Exposes the description key itself, not any resolved description text.
		/// </summary>
		string IActionMacro.Description
		{
			get { return _functionInfo.DescriptionKey; }
		}

		#endregion

		//-------------------------------------------------------------------
		// Class Definitions
		//-------------------------------------------------------------------
		protected class MpsFunctionInfo : AseFunctionInfo
		{
			private MpsMacro _macro;

			public string DescriptionKey
			{
				get { return _descriptionKey; }
				set { this._descriptionKey = value; }
			}

			public AseParamInfo[] Params
			{
				get { return _params; }
				set { _params = value; }
			}

			public MpsFunctionInfo(MpsMacro macro)
				: base()
			{
				_macro = macro;
			}

			public MpsFunctionInfo(MpsFunctionInfo info)
				: base(info)
			{
				_macro = info._macro;
			}

			/// <summary>
			/// Copies another info but binds it to a different macro; CopyOrClone uses this so the
			/// copy reports its own name rather than the source's.
			/// </summary>
			public MpsFunctionInfo(MpsFunctionInfo info, MpsMacro macro)
				: base(info)
			{
				_macro = macro;
			}

			/// <summary>
			/// Read live from the owning macro, so a rename of the macro shows up here without
			/// touching the info.
			/// </summary>
			public override string Name
			{
				get { return _macro.Name; }
			}

			public MpsFunctionInfo Clone()
			{
				return new MpsFunctionInfo(this);
			}
		}

		//-------------------------------------------------------------------
		// Data Members
		//-------------------------------------------------------------------
		protected const byte _currentVersion = 1;

		protected const string XmlNode_Macro = "macro";
		protected const string XmlNode_Script = "script";
		protected const string XmlNode_Param = "param";
		protected const string XmlAttr_Name = "name";
		protected const string XmlAttr_Description = "desc";
		protected const string XmlNode_Tag = "tag";

		protected bool _didCompile = false;
		protected AstNode _execNode = null;
		protected string _script;
		protected MpsFunctionInfo _functionInfo;

		//-------------------------------------------------------------------
		// Primary Properties
		//-------------------------------------------------------------------

		public AseFunctionInfo FunctionInfo { get { return _functionInfo; } }

		public AseParamInfo[] Params { get { return _functionInfo.Params; } }

		public string DescriptionKey { get { return _functionInfo.DescriptionKey; } }

		public string Script
		{
			get { return _script; }
			// Clearing the flag makes the next Compile evaluate the new text instead of returning
			// the stale cached node.
			set { _script = value; _didCompile = false; }
		}

		//-------------------------------------------------------------------
		// Constructors/Destructor
		//-------------------------------------------------------------------
		public MpsMacro()
			: this(null, null, null)
		{
		}

		public MpsMacro(string name, string descriptionKey, string script)
			: base(name)
		{
			_functionInfo = new MpsFunctionInfo(this);
			_functionInfo.DescriptionKey = descriptionKey;
			Script = script;
			// Starts with an empty parameter array, so a macro built without parameters saves no
			// param elements and Save's loop has an array to walk.
			_functionInfo.Params = new AseParamInfo[0];
		}

		public MpsMacro(string name, string description, string script, String[] paramNames)
			: this(name, description, script)
		{
			// A null list keeps the empty array set by the chained constructor; otherwise each
			// name becomes a parameter with no type or description.
			if (paramNames == null)
				return;

			_functionInfo.Params = new AseParamInfo[paramNames.Length];
			for (int i = 0; i < paramNames.Length; i++)
				_functionInfo.Params[i] = new AseParamInfo(null, null, paramNames[i], null, false);
		}

		public void Set(string name, string descriptionKey, AseParamInfo[] info)
		{
			_functionInfo.DescriptionKey = descriptionKey;
			_functionInfo.Params = info;
			// Description and parameters are replaced before the rename; the info's Name follows
			// the rename on its own.
			this.Rename(name);
		}

		//-------------------------------------------------------------------
		// public member methods
		//-------------------------------------------------------------------
		public AstNode Compile(AseEvaluator eval)
		{
			// Evaluates only on the first call after the script changes; with a null evaluator or
			// an already compiled script it returns the cached node, which may be null. A null
			// block still marks the macro compiled, so null keeps coming back until Script is set
			// again.
			if (eval != null && _didCompile == false)
			{
				AstScriptBlock block = eval.EvaluateScript(_script);

				// Names the block after the macro's prototype without parameter types.
				if (block != null)
					block.ScriptName = this.GetPrototypeString(false);

				_execNode = block;
				_didCompile = true;
			}

			return _execNode;
		}

		public string GetPrototypeString(bool includeTypes)
		{
			return _functionInfo.GetPrototypeString(includeTypes);
		}

		//-------------------------------------------------------------------
		// DataRecord Abstracts
		//-------------------------------------------------------------------
		public override int ObjectTypeID
		{
			get { return 1032; }
		}

		/// <summary>
		/// Does nothing without a context or media manager. The whole reference branch is removed
		/// first so references from an older script don't linger, then those found in the current
		/// script are added, then the changes are committed.
		/// </summary>
		public void ResetReferences(MpsContext context)
		{
			// Abort if no context or manager spectified
			if (context == null || context.MediaManager == null)
				return;

			// Get macro reference path
			string refPath = GetRefPath();

			// Blow away existing refs for this macro
			context.MediaManager.RemoveReferenceBranch(refPath);

			// Increment new refs based on macro script
			context.IncrementScriptReferences(_script, refPath);

			// Commit changes
			context.MediaManager.CommitReferences();
		}

		//-------------------------------------------------------------------
		// DataRecord Overrides
		//-------------------------------------------------------------------
		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			// Fails before the base copy when the source isn't a macro. The script is copied into
			// the field, bypassing the setter, so the compile cache is cleared explicitly below.
			MpsMacro macro = srcRecord as MpsMacro;
			if (macro == null)
				return false;

			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;

			// Copy members
			_script = macro._script;
			_functionInfo = new MpsFunctionInfo(macro._functionInfo, this);

			// Drops any compiled node so this copy compiles its own script on first use.
			_didCompile = false;
			_execNode = null;

			return true;
		}

		//---------------------------------------------------------
		// I/O Methods
		//---------------------------------------------------------
		public override bool ReadData(BinaryReader reader)
		{
			// After the base data comes one version byte; the rest of the stream is handed to
			// LoadXml with Load as the callback.
			if (!base.ReadData(reader))
				return false;

			//
			// Read record format version
			// 
			byte readVersion = reader.ReadByte();

			//
			// Read data
			//
			return LoadXml(reader.BaseStream, new XmlLoad(Load));
		}

		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;

			//
			// Write record format version
			//
			writer.Write(_currentVersion);

			// Writes the layout ReadData expects: base data, version byte, then the XML produced
			// by Save.
			return SaveXml(writer.BaseStream, new XmlSave(Save));
		}

		protected bool Load(XPathNavigator node)
		{
			XPathNavigator nav = node.CreateNavigator();

			List<AseParamInfo> paramInfo = new List<AseParamInfo>();

			// A missing desc attribute yields an empty string, since GetAttribute returns empty
			// when the attribute isn't found.
			_functionInfo.DescriptionKey = nav.GetAttribute(XmlAttr_Description, string.Empty);

			XPathNodeIterator iter = nav.SelectChildren(XPathNodeType.Element);
			while (iter.MoveNext())
			{
				XPathNavigator childNav = iter.Current;
				string name = childNav.Name;
				// Child element names match case-insensitively and elements other than script and
				// param are skipped. The script goes through the property so the compile cache
				// resets.
				if (String.Equals(name, XmlNode_Script, StringComparison.OrdinalIgnoreCase))
				{
					Script = PelteMex.Core.XmlHelper.ReadCData(childNav, string.Empty);
				}
				else if (String.Equals(name, XmlNode_Param, StringComparison.OrdinalIgnoreCase))
					paramInfo.Add(LoadParam(childNav));
			}

			// Parameters are replaced wholesale in document order; a macro element with no param
			// children ends up with an empty array.
			_functionInfo.Params = paramInfo.ToArray();

			return true;
		}

		public bool Save(XmlWriter writer)
		{
			//
			// Write macro element
			//
			writer.WriteStartElement(XmlNode_Macro);
			// A fresh GUID is written on every save, so two saves of an unchanged macro differ;
			// Load never reads it back.
			writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());
			writer.WriteAttributeString(XmlAttr_Name, base.Name);
			writer.WriteAttributeString(XmlAttr_Description, _functionInfo.DescriptionKey);

			//
			// Write macro param elements
			//

			for (int i = 0; i < _functionInfo.Params.Length; i++)
				SaveParam(writer, _functionInfo.Params[i]);

			// Macro script element
			XmlHelper.WriteCData(writer, XmlNode_Script, this.Script);

			// End macro element
			writer.WriteEndElement();

			return true;
		}

		protected AseParamInfo LoadParam(IXPathNavigable node)
		{
			XPathNavigator nav = node.CreateNavigator();
			String name = nav.GetAttribute(XmlAttr_Name, string.Empty);
			String desc = nav.GetAttribute(XmlAttr_Description, string.Empty);
			// Every loaded parameter is typed as object; a missing name or desc attribute becomes
			// an empty string.
			return new AseParamInfo(typeof(object), null, name, desc);
		}

		protected void SaveParam(XmlWriter writer, AseParamInfo param)
		{
			// Param element
			writer.WriteStartElement(XmlNode_Param);
			// Mirrors LoadParam: only the name and description are written.
			writer.WriteAttributeString(XmlAttr_Name, param.Name);
			writer.WriteAttributeString(XmlAttr_Description, param.Description);
			writer.WriteEndElement();
		}
	}
}
