/*
 * Runs compiled event scripts against on-screen atoms and exposes fonts and speech styles to the
 * scripting language. AtomContext takes a list of queued events and compiles each event's script
 * with the evaluator. It loads that event's object settings into six reserved script variables,
 * then runs the items one after another as the base context reports progress. On a top-level run
 * the screen is suspended before the first item and resumed after the last, so a whole queue
 * redraws once. AseAtomEngine registers the atom wrapper types, AseFont, AseSpeechStyle and a few
 * helper types with the engine's function table, most of them under a script type name.
 */
using System;
using System.Collections.Generic;	// List
using System.Linq;

using System.Xml;
using System.Xml.XPath;

using AtomInterfaces = Common.Base.DataTypes;
using AtomCore = PelteMex.Atom;

using AseScriptingImpl = PelteMex.AseCore.Engine;
using AseCompiler = PelteMex.AseCore.Compiler;
using AseAst = PelteMex.AseCore.Ast;

using AseBase = PelteMex.AseCore.Base;

using AseActionDescription = PelteMex.AseActionCommon;

namespace PelteMex.AseAtom
{
	
	/// <summary>
	/// Execution context for atom events. The base context's variable store is a ContextVarStore,
	/// which answers the six reserved names from the current event's objects and passes every other
	/// name to a fallback store.
	/// </summary>
	public class AtomContext : AseScriptingImpl.AseContext
	{
		// atom wants references to its own objects as we execute
		class ObjectDef
		{
			public ObjectDef(Object objRef, string name)
			{
				_objRef = objRef;
				_name = name;
			}
			/// <summary>
			/// _objRef is cleared and refilled for every event by SetupSysGlobals and SetObject;
			/// _name never changes and is matched case-insensitively by ContextVarStore.
			/// </summary>
			public Object _objRef;
			public string _name;
		}
	    /// <summary>
	    /// Six slots in a fixed order. SetObject uses the numeric EventObjectType value as the slot
	    /// index, and ThisObject reads slot 0, so the order built in the constructor must match
	    /// that enum.
	    /// </summary>
	    ObjectDef[] _objects;

		/// <summary>
		/// Fallback store for every name that isn't reserved; the SharedVariableStore setter puts
		/// the engine here whenever null is assigned.
		/// </summary>
		AseAst.IAseVariableStore _varStore;
		ContextVarStore _contextVarStore;
		
		AseCompiler.AseEvaluator _evaluator;
		AtomCore.MainWindow _mainWin;

		/// <summary>
		/// Events of the current queue run and the index of the one running; _queueItems is null
		/// when no run is in progress and is reset to null after the last item finishes.
		/// </summary>
		List<AtomCore.EventQueueItem> _queueItems = null;
		int _curQueueItem;

		/// <summary>
		/// Interrupt type given to Execute for every item of the current queue.
		/// </summary>
		AseScriptingImpl.AseInterruptType _interruptType;

		/// <summary>
		/// The base context's own store stays _contextVarStore, so this override only replaces the
		/// fallback beneath it; assigning null restores the engine as fallback.
		/// </summary>
		override public AseAst.IAseVariableStore SharedVariableStore
		{
			get { return _varStore; }
			set { _varStore = (value == null ? _engine : value); }
		}

        override public string Description
        {
            get
            {
                string description = null;
                // Returns null outside a queue run or when the index is out of range, so callers
                // must handle a null description.
                if (_queueItems != null && _queueItems.Count > 0 && _curQueueItem >= 0 && _curQueueItem < _queueItems.Count)
                {
                    AtomCore.ScriptEvent thisEvent = _queueItems[_curQueueItem].Event;
                    AtomCore.EventObjectSetting[] settings = _queueItems[_curQueueItem].Settings;
                    // breadcrumb is the source of the event (i.e. the atom and page to which the event is attached)

                    // Get full path of the source atom of this event
                    description = "";
                    AtomCore.Atom curEventAtom = null;
                    // Only the first ThisObject setting is used; its value counts only if it is an
                    // Atom.
                    for (int i = 0; i < settings.Length; i++)
                    {
                        if (settings[i].Type == AtomCore.EventObjectType.ThisObject)
                        {
                            curEventAtom = settings[i].Value as AtomCore.Atom;
                            break;
                        }
                    }
                    if (curEventAtom != null)
                    {
                        // A page is its own container, so it gets no page prefix.
                        if (!(curEventAtom is AtomCore.Page))
                        {
                            AtomCore.Page curAtomPage = curEventAtom.PageOf();
                            if (curAtomPage != null)
                            {
                                description += curAtomPage.Name + ".";
                            }
                        }
                        description += curEventAtom.Name + ".";
                    }
                    // Example: event Click on atom Button1 of page Page2 gives
                    // "Page2.Button1.Click"; the same event on page Page2 itself gives
                    // "Page2.Click"; with no ThisObject atom the result is just "Click".
                    description += thisEvent.Name;
                }
                return description;
            }
        }

		public AtomCore.MainWindow MainWindow 
		{
			get { return _mainWin; }
			set { _mainWin = value; }
		}

		public AtomRef ThisObject
		{
			// Yields null when slot 0 is empty or holds something other than an AtomRef.
			get { return _objects[0]._objRef as AtomRef; }
		}

		public AtomContext(AseScriptingImpl.AseEngine engine, AseCompiler.AseEvaluator evaluator, AtomCore.MainWindow mainWin)
			: base(engine)
		{
			_evaluator = evaluator;
			_mainWin = mainWin;
			// Each slot starts empty and is filled per event; these names become read-only script
			// variables.
			_objects = new ObjectDef[6] {new ObjectDef(null, "thisObject"), 
										 new ObjectDef(null, "dragObject"),
										 new ObjectDef(null, "targetObject"),
										 new ObjectDef(null, "isMouse"),
										 new ObjectDef(null, "isHighLight"),
                                         new ObjectDef(null, "thisActivityName")};
			// Order matters: the store is created and handed to the base first, then the null
			// assignment makes the engine the fallback.
			_contextVarStore = new ContextVarStore(this);
			base.SharedVariableStore = _contextVarStore;
			this.SharedVariableStore = null;
 		}

		/// <summary>
		/// The copy gets its own array but the same ObjectDef instances and the same
		/// ContextVarStore, so a slot written through either context is seen by both. The shared
		/// store still resolves names through the original context's slots and fallback store.
		/// </summary>
		protected AtomContext(AtomContext other) : base(other)
		{
			_evaluator = other._evaluator;
			_mainWin = other._mainWin;
			_objects = new ObjectDef[6];
			for (int i=0; i<_objects.Length; i++)
				_objects[i] = other._objects[i];
			_contextVarStore = other._contextVarStore;
			base.SharedVariableStore = _contextVarStore;
			this.SharedVariableStore = null;
		}

        /// <summary>
        /// Starts a queue run at item 0 and returns the first item's result; later items are
        /// started from DoUpdate. The list must hold at least one item, because ExecCurQueueItem
        /// reads index 0 without checking and an empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public AseScriptingImpl.AseUpdateResult Execute(List<AtomCore.EventQueueItem> eventQueue, AseScriptingImpl.AseInterruptType interruptType)
        {
			_queueItems = eventQueue;
			_curQueueItem = 0;
            _interruptType = interruptType;
			return ExecCurQueueItem();
        }

        /// <summary>
        /// Evaluates one node with the given settings loaded into the reserved slots, without
        /// suspending the screen and without touching the queue state.
        /// </summary>
        public object Evaluate(AseScriptingImpl.AseContextList list, AseAst.AstNode node, AtomCore.EventObjectSetting[] settings)
        {
            PreExec(settings, false);

            return Evaluate(list, node);
        }

        /// <summary>
        /// The host is updated before drawing and input are suspended, so it is brought up to date
        /// before the freeze.
        /// </summary>
        override public void SuspendScreen()
        {
            _mainWin.MainWindowHost.Update();
            _mainWin.SuspendDrawing();
            _mainWin.MainWindowHost.SuspendInputMethod();
        }

        /// <summary>
        /// Undoes SuspendScreen in reverse order: input is resumed first, and it is told whether a
        /// child rectangle changed while drawing was suspended.
        /// </summary>
        override public void ResumeScreen()
        {
            _mainWin.MainWindowHost.ResumeInputMethod(_mainWin.HasChildRectChangedDuringSuspend());
            _mainWin.ResumeDrawing(true);
        }

        override public void NotifyParentContext()
        {
            // The parent is told only when there is no queue run or the current item is the last
            // one. Example: with three items, items 0 and 1 skip the notification and item 2 sends
            // it.
            if (_queueItems == null || _curQueueItem >= _queueItems.Count - 1)
                base.NotifyParentContext();
        } 

		override public bool CanConvertType(Object srcObj, System.Type srcType, bool srcIsThis, System.Type destType)
		{
			if (srcType == typeof(string))
			{
				// A string is convertible to a size/position type when it is the "this" operand,
				// and to an AtomRef type otherwise; ConvertType repeats this test and the two must
				// stay identical.
				if ((srcIsThis && (destType == typeof(AseScriptingImpl.AseSizePosType) || destType.IsSubclassOf(typeof(AseScriptingImpl.AseSizePosType))))
					||
					(!srcIsThis && (destType == typeof(AtomRef) || destType.IsSubclassOf(typeof(AtomRef)))))
				{
					return true;
				}
			}
			return base.CanConvertType(srcObj, srcType, srcIsThis, destType);
		}

		override public Object ConvertType(Object srcObj, System.Type srcType, bool srcIsThis, System.Type destType)
		{
			if (srcType == typeof(string))
			{
				if ((srcIsThis && (destType == typeof(AseScriptingImpl.AseSizePosType) || destType.IsSubclassOf(typeof(AseScriptingImpl.AseSizePosType))))
					||
					(!srcIsThis && (destType == typeof(AtomRef) || destType.IsSubclassOf(typeof(AtomRef)))))
				{
					// Either target type is produced by looking the string up as a screen object
					// through this context.
					return AtomRef.GetScreenObject(this, (string)srcObj);
 				}
			}
			return base.ConvertType(srcObj, srcType, srcIsThis, destType);
		}

        /// <summary>
        /// Returns null for a null atom. Otherwise each specialised wrapper is tried in turn, and
        /// the first CreateFromAtom that returns non-null wins. The order therefore decides the
        /// wrapper for an atom that more than one factory would accept. An atom no factory accepts
        /// gets a plain AtomRef.
        /// </summary>
        public static AtomRef AtomWrapper(AtomCore.Atom atom)
        {
            if (atom == null)
                return null;

            AtomRef atomRef = null;

            AtomLineRef atomLine = AtomLineRef.CreateFromAtom(atom);
            atomRef = atomLine;
            if (atomLine != null) return atomRef;
            AtomLabelRef atomLabel = AtomLabelRef.CreateFromAtom(atom);
            atomRef = atomLabel;
            if (atomLabel != null) return atomRef;
            AtomButtonRef atomButton = AtomButtonRef.CreateFromAtom(atom);
            atomRef = atomButton;
            if (atomButton != null) return atomRef;
            AtomMessageWindowRef atomMessageWindow = AtomMessageWindowRef.CreateFromAtom(atom);
            atomRef = atomMessageWindow;
            if (atomMessageWindow != null) return atomRef;
            AtomTabControlRef atomTabControl = AtomTabControlRef.CreateFromAtom(atom);
            atomRef = atomTabControl;
            if (atomTabControl != null) return atomRef;
            AtomVideoRef atomVideo = AtomVideoRef.CreateFromAtom(atom);
            atomRef = atomVideo;
            if (atomVideo != null) return atomRef;
            AtomPageRef atomPage = AtomPageRef.CreateFromAtom(atom);
            atomRef = atomPage;
            if (atomPage != null) return atomRef;
            AtomMultipleChoiceQuestionRef atomMultipleChoiceQuestion = AtomMultipleChoiceQuestionRef.CreateFromAtom(atom);
            atomRef = atomMultipleChoiceQuestion;
            if (atomMultipleChoiceQuestion != null) return atomRef;
			AtomCheckboxRef atomCheckbox = AtomCheckboxRef.CreateFromAtom(atom);
            atomRef = atomCheckbox;
            if (atomCheckbox != null) return atomRef;
			AtomSymbolRef atomSymbol = AtomSymbolRef.CreateFromAtom(atom);
            atomRef = atomSymbol;
            if (atomSymbol != null) return atomRef;
			AtomSearchBoxRef atomSearchBox = AtomSearchBoxRef.CreateFromAtom(atom);
			atomRef = atomSearchBox;
			if (atomSearchBox != null) return atomRef;
			AtomGroupBoxRef atomGroupBox = AtomGroupBoxRef.CreateFromAtom(atom);
			atomRef = atomGroupBox;
			if (atomGroupBox != null) return atomRef;
            return new AtomRef(atom);
        }

        /// <summary>
        /// Loads the reserved slots, then suspends the screen only if asked and only for a
        /// top-level context, so nested contexts never suspend it again.
        /// </summary>
        protected virtual void PreExec(AtomCore.EventObjectSetting[] settings, bool doSuspend)
        {
            SetupSysGlobals(settings);

            if (doSuspend && ParentContext == null)
            {
                SuspendScreen();
            }
        }

        protected override AseScriptingImpl.AseUpdateResult DoUpdate()
        {
            // The base step runs first; only its Running or Done result moves the queue on, and
            // any other result is returned with the index unchanged.
            AseScriptingImpl.AseUpdateResult result = base.DoUpdate();
            
            if (result == AseScriptingImpl.AseUpdateResult.Running || result == AseScriptingImpl.AseUpdateResult.Done)
            {
                if (_queueItems != null)
                {
                    // Both Running and Done move the index forward and start the next item at
                    // once, and that item's result replaces the base result.
                    _curQueueItem++;
                    if (_curQueueItem < _queueItems.Count)
                    {
                        result = ExecCurQueueItem();
                    }
                    else
                    {
                        // When the queue is used up it is cleared, so later updates and
                        // NotifyParentContext act as if no run were active; a top-level context
                        // then resumes the screen suspended by item 0.
                        _queueItems = null;

                        if (ParentContext == null)
                        {
                            ResumeScreen();
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Compiles the current event's script each time it runs, loads its settings, and hands the
        /// node to the base Execute with the stored interrupt type.
        /// </summary>
        private AseScriptingImpl.AseUpdateResult ExecCurQueueItem()
		{
			AtomCore.EventQueueItem item = _queueItems[_curQueueItem];
            AtomCore.ScriptEvent e = item.Event;
            AseAst.AstNode node = e == null ? null : e.Compile(_evaluator);

            // A missing event or a failed compile gives Error before any slot is set or the screen
            // is suspended.
            if (node == null) return AseScriptingImpl.AseUpdateResult.Error;
			// Only item 0 asks for suspension, so the screen is frozen once per queue and resumed
			// in DoUpdate after the last item.
			PreExec(item.Settings, (_curQueueItem == 0));
            return Execute(node, _interruptType, null);
		}

		protected void SetupSysGlobals(AtomCore.EventObjectSetting[] settings)
		{
			// Every slot is cleared first, so objects left over from the previous event can't leak
			// into this one; the count 6 matches the array built in the constructors.
			for (int i=0; i<6; i++)
				_objects[i]._objRef = null;

			// With null settings all six reserved variables read as null.
			if (settings != null)
			{
				for (int i=0; i<settings.Length; i++)
					SetObject(settings[i].Type, settings[i].Value);
			}
		}

		/// <summary>
		/// Atoms are stored as their script wrapper from AtomWrapper; any other value is stored as
		/// is.
		/// </summary>
		void SetObject(AtomCore.EventObjectType type, Object obj)
		{
			Object o = obj;
			if (obj != null && obj is AtomCore.Atom)
                o = AtomWrapper(obj as AtomCore.Atom);

			// The enum value is used directly as the slot index, so a value outside 0 to 5 throws
			// IndexOutOfRangeException.
			_objects[(int)type]._objRef = o;
		}

		/// <summary>
		/// Variable store that sits between the base context and the owner's fallback store. The
		/// six reserved names are answered from the owner's slots, and every other name is
		/// forwarded to the fallback.
		/// </summary>
		class ContextVarStore : AseAst.IAseVariableStore
		{
			AtomContext _owner;

			public ContextVarStore(AtomContext owner)
			{
				_owner = owner;
			}
			public AseAst.AseVarRef GetVariable(string varName)
			{
				ObjectDef od = FindObject(varName);
				if (od != null)
				{
					// Each lookup builds a new reference around the slot's current value, so it
					// reflects the object of the event being run at that moment.
					return new AseAst.AseVarRef(this, varName, new AseAst.AseSingleVar(od._objRef));
				}

				// Names that aren't reserved go to the fallback store, the engine unless
				// SharedVariableStore was set to something else.
				return _owner._varStore.GetVariable(varName);
			}
			public IEnumerable<AseAst.AseVarRef> GetVariablesEnumerator()
			{
				Dictionary<string, AseAst.AseVarRef> d = new Dictionary<string, AseAst.AseVarRef>();
				foreach (AseAst.AseVarRef varRef in _owner._varStore.GetVariablesEnumerator())
				{
					// Keys are lower-cased so that names differing only in case collapse into one
					// entry.
					d[varRef.Name.ToLower()] = varRef;
				}
				for (int i=0; i<_owner._objects.Length; i++)
				{
					ObjectDef od = _owner._objects[i];
					// Added after the fallback variables, so a reserved name replaces any shared
					// variable with the same name, whatever its case.
					d[od._name.ToLower()] = new AseAst.AseVarRef(this, od._name, new AseAst.AseSingleVar(od._objRef));
				}
				// Only the values are returned, in the dictionary's enumeration order, which isn't
				// a defined order.
				var retList = from KeyValuePair<string, AseAst.AseVarRef> pair in d
					  	      select pair.Value;
				foreach (AseAst.AseVarRef varRef in retList)
					yield return varRef;
			}
			public AseAst.IAseVariableStore SetVariable(string varName, AseAst.AseVariable var)
			{
				ObjectDef od = FindObject(varName);
				// Reserved names are read-only to scripts: null is returned and the fallback store
				// is left untouched.
				if (od != null)		// this is a local variable, can't set it
					return null;

				return _owner._varStore.SetVariable(varName, var);
			}
			
			/// <summary>
			/// Linear search of the six names with ordinal case-insensitive comparison; returns
			/// null when the name isn't reserved.
			/// </summary>
			ObjectDef FindObject(string varName)
			{
				for (int i=0; i<_owner._objects.Length; i++)
				{
					if (String.Equals(varName, _owner._objects[i]._name, StringComparison.OrdinalIgnoreCase))
					{
						return _owner._objects[i];
					}
				}
				return null;
			}
		}
	}

	/// <summary>
	/// Script engine for atom content; the constructor adds the built-ins and then each type whose
	/// members scripts may call.
	/// </summary>
	public class AseAtomEngine : AseScriptingImpl.AseEngine
	{
        public AseAtomEngine(AseBase.IAseMacroStore macroStore)
            : base(macroStore)
        {
            AddBuiltIns();
            FunctionTable.Add(typeof(AseScriptingImpl.AseType), true, null);
            FunctionTable.Add(typeof(AtomSystem), true, null);
            // The string in AseTypeInfo is the type name scripts use for the registered class;
            // entries given null get no such name here.
            FunctionTable.Add(typeof(AtomRef), true, new AseScriptingImpl.AseTypeInfo("ScreenObject"));
            FunctionTable.Add(typeof(AtomButtonRef), true, new AseScriptingImpl.AseTypeInfo("Button"));
            FunctionTable.Add(typeof(AtomLabelRef), true, new AseScriptingImpl.AseTypeInfo("Label"));
            FunctionTable.Add(typeof(AtomLineRef), true, new AseScriptingImpl.AseTypeInfo("Line"));
            FunctionTable.Add(typeof(AtomPageRef), true, new AseScriptingImpl.AseTypeInfo("Page"));
			FunctionTable.Add(typeof(AtomMessageWindowRef), true, new AseScriptingImpl.AseTypeInfo("MessageWindow"));
            FunctionTable.Add(typeof(AtomSymbolRef), true, new AseScriptingImpl.AseTypeInfo("Symbol"));
            FunctionTable.Add(typeof(AtomVideoRef), true, new AseScriptingImpl.AseTypeInfo("MediaControl"));
            FunctionTable.Add(typeof(AtomTabControlRef), true, new AseScriptingImpl.AseTypeInfo("TabControl"));
			FunctionTable.Add(typeof(AtomSystemKeyboard), true, new AseScriptingImpl.AseTypeInfo("SystemKeyboard"));
			FunctionTable.Add(typeof(AseSpeechStyle), true, new AseScriptingImpl.AseTypeInfo("SpeechStyle"));
			FunctionTable.Add(typeof(AseFont), true, new AseScriptingImpl.AseTypeInfo("Font"));
			FunctionTable.Add(typeof(AudioVideoActions), true, null);
			FunctionTable.Add(typeof(AtomCheckboxRef), true, new AseScriptingImpl.AseTypeInfo("Checkbox"));
			FunctionTable.Add(typeof(AtomPerfEvent), true, null);
			FunctionTable.Add(typeof(AtomSearchBoxRef), true, new AseScriptingImpl.AseTypeInfo("SearchBox"));
			FunctionTable.Add(typeof(AtomGroupBoxRef), true, new AseScriptingImpl.AseTypeInfo("GroupBox"));
        }
    }



    /// <summary>
    /// Script value wrapping a font descriptor; the setters below change that descriptor in place.
    /// </summary>
    [AseActionDescription.ActionAttr(null, "this_DescriptionKey", AseActionDescription.ActionCategory.Font)]
	public class AseFont : AseScriptingImpl.AseType
	{
		private AtomCore.FontDescr _descr ;
		public AtomCore.FontDescr FontDescriptor { get { return _descr; } }
		public AseFont(AtomCore.FontDescr descr) { _descr = descr; }
		/// <summary>
		/// Builds a new descriptor from name, size and style, so the clone doesn't share its
		/// descriptor with this instance.
		/// </summary>
		override public AseScriptingImpl.AseType Clone() { return new AseFont(new AtomCore.FontDescr(_descr.Name, _descr.PtSize, _descr.Style)); }
		/// <summary>
		/// The stored text is parsed with a fallback face name, and Load reports success in every
		/// case; the XML node isn't read.
		/// </summary>
		override public bool Load(XPathNavigator node, string valStr) { _descr = AtomCore.FontDescr.SafelyParse(valStr, "Veranda"); return true; }
		/// <summary>
		/// Writes the descriptor's string form into valStr; the writer and className are not
		/// touched, and it always returns true.
		/// </summary>
		override public bool Save(XmlWriter writer, out string valStr, ref string className) { valStr = _descr.ToString(); return true; }

        [AseActionDescription.ActionAttr(null, "NewFont0_DescriptionKey")]
		public static AseFont NewFont()
		{
			// Default font for scripts: face Arial, 12 points, default style.
			return new AseFont(new AtomCore.FontDescr("Arial", 12.0f, AtomInterfaces.AtomFontStyle.Default));
		}

        [AseActionDescription.ActionAttr(null, "NewFont1_DescriptionKey")]
		public static AseFont NewFont([AseActionDescription.ActionParam("NewFont1_font_desc")]AseFont font)
		{
			// Copies the three fields into a new descriptor; a null font argument throws
			// NullReferenceException.
			return new AseFont(new AtomCore.FontDescr(font.FontDescriptor.Name, font.FontDescriptor.PtSize, font.FontDescriptor.Style));
		}

        [AseActionDescription.ActionAttr(null, "NewFont4_DescriptionKey")]
		public static AseFont NewFont([AseActionDescription.ActionParam("NewFont4_face_desc")]string face,
										[AseActionDescription.ActionParam("NewFont4_ptSize_desc")]double ptSize,
										[AseActionDescription.ActionParam("NewFont4_bold_desc")]bool bold,
										[AseActionDescription.ActionParam("NewFont4_italic_desc")]bool italic)
		{
            // Style flags are ORed onto Default. Example: bold true and italic false gives
            // Default|Bold, and both true gives Default|Bold|Italic. The size is cast from double
            // to float.
            AtomInterfaces.AtomFontStyle fontStyle = AtomInterfaces.AtomFontStyle.Default;
			if (bold) fontStyle |= AtomInterfaces.AtomFontStyle.Bold;
			if (italic) fontStyle |= AtomInterfaces.AtomFontStyle.Italic;
			return new AseFont(new AtomCore.FontDescr(face, (float)ptSize, fontStyle));
		}

		/// <summary>
		/// Getters read the wrapped descriptor and setters change it directly, so every holder of
		/// this AseFont sees the change.
		/// </summary>
		override public string FontFace 
		{ 
            [AseActionDescription.ActionAttr(null, "GetFontFace_DescriptionKey")]
            [AseActionDescription.ActionParam("GetFontFace_object_desc")]
			get { return _descr.Name; } 
            [AseActionDescription.ActionAttr(null, "SetFontFace_DescriptionKey")]
            [AseActionDescription.ActionParam("SetFontFace_object_desc")]
            [param: AseActionDescription.ActionParam("SetFontFace_value_desc")]
			set { _descr.Name = value; } 
		}

		override public double FontSize 
		{ 
            [AseActionDescription.ActionAttr(null, "GetFontSize_DescriptionKey")]
            [AseActionDescription.ActionParam("GetFontSize_object_desc")]
			get { return _descr.PtSize; } 
            [AseActionDescription.ActionAttr(null, "SetFontSize_DescriptionKey")]
            [AseActionDescription.ActionParam("SetFontSize_object_desc")]
            [param: AseActionDescription.ActionParam("SetFontSize_value_desc")]
			set { _descr.PtSize = (float)value; } 
		}


		override public bool FontBold { 
            [AseActionDescription.ActionAttr(null, "GetFontBold_DescriptionKey")]
            [AseActionDescription.ActionParam("GetFontBold_object_desc")]
			get { return (_descr.Style & AtomInterfaces.AtomFontStyle.Bold) != 0; } 
            [AseActionDescription.ActionAttr(null, "SetFontBold_DescriptionKey")]
            [AseActionDescription.ActionParam("SetFontBold_object_desc")]
            [param: AseActionDescription.ActionParam(AseActionDescription.ActionParamType.Bool, "SetFontBold_value_desc")]
			set { if (value) _descr.Style |= AtomInterfaces.AtomFontStyle.Bold; else _descr.Style &= ~AtomInterfaces.AtomFontStyle.Bold; } 
		}

		override public bool FontItalic 
		{
            [AseActionDescription.ActionAttr(null, "GetFontItalic_DescriptionKey")]
            [AseActionDescription.ActionParam("GetFontItalic_object_desc")]
            get { return (_descr.Style & AtomInterfaces.AtomFontStyle.Italic) != 0; } 
            [AseActionDescription.ActionAttr(null, "SetFontItalic_DescriptionKey")]
            [AseActionDescription.ActionParam("SetFontItalic_object_desc")]
            [param: AseActionDescription.ActionParam(AseActionDescription.ActionParamType.Bool, "SetFontItalic_value_desc")]
			set { if (value) _descr.Style |= AtomInterfaces.AtomFontStyle.Italic; else _descr.Style &= ~AtomInterfaces.AtomFontStyle.Italic; } 
		}

		override public bool FontUnderline 
		{
            [AseActionDescription.ActionAttr(null, "GetFontUnderline_DescriptionKey")]
            [AseActionDescription.ActionParam("GetFontUnderline_object_desc")]
            get { return (_descr.Style & AtomInterfaces.AtomFontStyle.Underline) != 0; } 
            [AseActionDescription.ActionAttr(null, "SetFontUnderline_DescriptionKey")]
            [AseActionDescription.ActionParam("SetFontUnderline_object_desc")]
            [param: AseActionDescription.ActionParam(AseActionDescription.ActionParamType.Bool, "SetFontUnderline_value_desc")]
			set { if (value) _descr.Style |= AtomInterfaces.AtomFontStyle.Underline; else _descr.Style &= ~AtomInterfaces.AtomFontStyle.Underline; } 
		}

		override public bool FontStrikethrough 
		{
            [AseActionDescription.ActionAttr(null, "GetFontStrikethrough_DescriptionKey")]
            [AseActionDescription.ActionParam("GetFontStrikethrough_object_desc")]
            get { return (_descr.Style & AtomInterfaces.AtomFontStyle.Strikethrough) != 0; } 
            [AseActionDescription.ActionAttr(null, "SetFontStrikethrough_DescriptionKey")]
            [AseActionDescription.ActionParam("SetFontStrikethrough_object_desc")]
            [param: AseActionDescription.ActionParam(AseActionDescription.ActionParamType.Bool, "SetFontStrikethrough_value_desc")]
			set { if (value) _descr.Style |= AtomInterfaces.AtomFontStyle.Strikethrough; else _descr.Style &= ~AtomInterfaces.AtomFontStyle.Strikethrough; } 
		}
 	}


    /// <summary>
    /// Script value wrapping a speech style. Creating a style and setting any property is gated by
    /// IsActionSupported; the getters are not gated.
    /// </summary>
    [AseActionDescription.ActionAttr(null, "this_DescriptionKey", AseActionDescription.ActionCategory.SpeechStyle)]
	public class AseSpeechStyle : AseScriptingImpl.AseType
	{
		private PelteMex.Core.SpeechStyle _style;
		public PelteMex.Core.SpeechStyle Style { get { return _style; } }
		public AseSpeechStyle(PelteMex.Core.SpeechStyle style) { _style = style; }

        [AseActionDescription.ActionAttr(null, "NewSpeechStyle0_DescriptionKey")]
		public static AseSpeechStyle NewSpeechStyle()
		{
            // When the action isn't supported, null is returned to the script in place of a style.
            if (!AseScriptingImpl.AseType.IsActionSupported(null, "NewSpeechStyle")) return null;
			return new AseSpeechStyle(new PelteMex.Core.SpeechStyle());
		}

        [AseActionDescription.ActionAttr(null, "NewSpeechStyle1_DescriptionKey")]
		public static AseSpeechStyle NewSpeechStyle([AseActionDescription.ActionParam("NewSpeechStyle1_style_desc")]AseSpeechStyle style)
		{
            if (!AseScriptingImpl.AseType.IsActionSupported(null, "NewSpeechStyle")) return null;
			// The new style is built from the given style's inner object through the SpeechStyle
			// constructor that takes a style; a null argument throws NullReferenceException.
			return new AseSpeechStyle(new PelteMex.Core.SpeechStyle(style._style));
		}

		public bool DoVoice 
		{ 
            [AseActionDescription.ActionAttr(null, "GetDoVoice_DescriptionKey")]
            [AseActionDescription.ActionParam("GetDoVoice_object_desc")]
            get { return _style.HasVoice; }
            [AseActionDescription.ActionAttr(null, "SetDoVoice_DescriptionKey")]
            [AseActionDescription.ActionParam("SetDoVoice_object_desc")]
            [param: AseActionDescription.ActionParam("SetDoVoice_value_desc")]
            set { if (!AseScriptingImpl.AseType.IsActionSupported(null, "DoVoice")) return; _style.HasVoice = value; } 
		}

		public string Voice 
		{ 
            [AseActionDescription.ActionAttr(null, "GetVoice_DescriptionKey")]
            [AseActionDescription.ActionParam("GetVoice_object_desc")]
            get { return _style.Voice; }
            [AseActionDescription.ActionAttr(null, "SetVoice_DescriptionKey")]
            [AseActionDescription.ActionParam("SetVoice_object_desc")]
            [param: AseActionDescription.ActionParam("SetVoice_value_desc")]
			set { if (!AseScriptingImpl.AseType.IsActionSupported(null, "Voice")) return; _style.Voice = value; } 
		}

		public bool DoVolume 
		{ 
            [AseActionDescription.ActionAttr(null, "GetDoVolume_DescriptionKey")]
            [AseActionDescription.ActionParam("GetDoVolume_object_desc")]
            get { return _style.HasVolume; }
            [AseActionDescription.ActionAttr(null, "SetDoVolume_DescriptionKey")]
            [AseActionDescription.ActionParam("SetDoVolume_object_desc")]
            [param: AseActionDescription.ActionParam("SetDoVolume_value_desc")]
			set { if (!AseScriptingImpl.AseType.IsActionSupported(null, "DoVolume")) return; _style.HasVolume = value; } 
		}

		public double SpeechVolume
		{ 
            [AseActionDescription.ActionAttr(null, "GetSpeechVolume_DescriptionKey")]
            [AseActionDescription.ActionParam("GetSpeechVolume_object_desc")]
			get { return _style.Volume; } 
            [AseActionDescription.ActionAttr(null, "SetSpeechVolume_DescriptionKey")]
            [AseActionDescription.ActionParam("SetSpeechVolume_object_desc")]
            [param: AseActionDescription.ActionParam("SetSpeechVolume_value_desc")]
			set { if (!AseScriptingImpl.AseType.IsActionSupported(null, "SpeechVolume")) return; _style.Volume = (int)value; } 
		}

		public bool DoRate 
		{ 
            [AseActionDescription.ActionAttr(null, "GetDoRate_DescriptionKey")]
            [AseActionDescription.ActionParam("GetDoRate_object_desc")]
            get { return _style.HasSpeed; }
            [AseActionDescription.ActionAttr(null, "SetDoRate_DescriptionKey")]
            [AseActionDescription.ActionParam("SetDoRate_object_desc")]
            [param: AseActionDescription.ActionParam("SetDoRate_value_desc")]
            set { if (!AseScriptingImpl.AseType.IsActionSupported(null, "DoRate")) return; _style.HasSpeed = value; } 
		}

		public double Rate 
		{ 
            [AseActionDescription.ActionAttr(null, "GetRate_DescriptionKey")]
            [AseActionDescription.ActionParam("GetRate_object_desc")]
			get { return _style.Speed; } 
            [AseActionDescription.ActionAttr(null, "SetRate_DescriptionKey")]
            [AseActionDescription.ActionParam("SetRate_object_desc")]
            [param: AseActionDescription.ActionParam("SetRate_value_desc")]
			set { if (!AseScriptingImpl.AseType.IsActionSupported(null, "Rate")) return; _style.Speed = (int)value; } 
		}

		public bool DoPitch 
		{ 
            [AseActionDescription.ActionAttr(null, "GetDoPitch_DescriptionKey")]
            [AseActionDescription.ActionParam("GetDoPitch_object_desc")]
            get { return _style.HasPitch; } 
            [AseActionDescription.ActionAttr(null, "SetDoPitch_DescriptionKey")]
            [AseActionDescription.ActionParam("SetDoPitch_object_desc")]
            [param: AseActionDescription.ActionParam("SetDoPitch_value_desc")]
			set { if (!AseScriptingImpl.AseType.IsActionSupported(null, "DoPitch")) return; _style.HasPitch = value; } 
		}

		public double Pitch 
		{ 
            [AseActionDescription.ActionAttr(null, "GetPitch_DescriptionKey")]
            [AseActionDescription.ActionParam("GetPitch_object_desc")]
            get { return _style.Pitch; } 
            [AseActionDescription.ActionAttr(null, "SetPitch_DescriptionKey")]
            [AseActionDescription.ActionParam("SetPitch_object_desc")]
            [param: AseActionDescription.ActionParam("SetPitch_value_desc")]
			set { if (!AseScriptingImpl.AseType.IsActionSupported(null, "Pitch")) return; _style.Pitch = (int)value; } 
		}

		public bool DoEmphasis 
		{ 
            [AseActionDescription.ActionAttr(null, "GetDoEmphasis_DescriptionKey")]
            [AseActionDescription.ActionParam("GetDoEmphasis_object_desc")]
            get { return _style.HasEmphasis; } 
            [AseActionDescription.ActionAttr(null, "SetDoEmphasis_DescriptionKey")]
            [AseActionDescription.ActionParam("SetDoEmphasis_object_desc")]
            [param: AseActionDescription.ActionParam("SetDoEmphasis_value_desc")]
			set { if (!AseScriptingImpl.AseType.IsActionSupported(null, "DoEmphasis")) return; _style.HasEmphasis = value; } 
		}

		public bool DoSpell 
		{ 
            [AseActionDescription.ActionAttr(null, "GetDoSpell_DescriptionKey")]
            [AseActionDescription.ActionParam("GetDoSpell_object_desc")]
            get { return _style.HasSpell; }
            [AseActionDescription.ActionAttr(null, "SetDoSpell_DescriptionKey")]
            [AseActionDescription.ActionParam("SetDoSpell_object_desc")]
            [param: AseActionDescription.ActionParam("SetDoSpell_value_desc")]
			set { if (!AseScriptingImpl.AseType.IsActionSupported(null, "DoSpell")) return; _style.HasSpell = value; } 
		}
	}
}
