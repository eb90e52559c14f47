/*
 * Provides an editable text window whose document is a TextContent object that the window owns and
 * disposes when it is replaced. The window tracks a caret position, a selection and a visible
 * window of lines (_startLine to _endLine). Scrolling, paging and the scroll bar all move these
 * lines and then map the caret back to the same spot on screen. Changes to size or layout only
 * mark the content dirty, and the reflow runs later through ResizeContent(bool). Symbol handling
 * follows a per-window SymbolMode; in Defer mode it tracks a global setting that arrives through
 * UserSettingsChangedMessage, after InitValues registers the window as a settings tracker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using System.Xml.Serialization;
using System.Xml.XPath;
using ICSharpCode.SharpZipLib.Zip;
using AtlasCore;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using PelteMex.Themes;
using System.Threading;
using Brevity;

namespace PelteMex.Atom
{
	/// <summary>
	///     MessageWindow -- the guts of the MessageWindow.
	///     Derives from AtomOpen since MessageWindow's can contain AtomDrawables
	///     Compound documents will be done with AtomDrawables
	///     In MVC-speak -- the MessageWindow is both a view and controller of the data.
	///     The data itself is the TextContent that it owns -- it models the TextContent.
	/// </summary>
	public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, 
		IWeakMessageHandler<UserSettingsChangedMessage>, IOnScreenKeyboardInput
	{ 
		public const int MAX_DROP_IMAGE_SIZE = 100;
		private const int SymbolButtonHeight = 60;
		private const int _defaultPhraseRank = 50;
		private const int SlotBaseId = 1000;
		private const int SpellBaseId = 2000;
		private const int SymbolWindowDelay = 2000;

		/// <summary>
		/// The document shown and edited by this window. The TextContent setter disposes the
		/// previous instance, so the window owns whatever is assigned to it.
		/// </summary>
		private TextContent _textContent;
		/// <summary>
		/// The first and last lines currently on screen. Paging, scrolling and resizing always move
		/// both lines together, and ResetScrollBar compares them with the document's first and last
		/// lines to decide whether a scroll bar is needed.
		/// </summary>
		private TextLine _startLine;
		private TextLine _endLine;
		private Color _bkgColor;
		/// <summary>
		/// The caret. Assigning it through CurrentPosition also moves the system caret and raises
		/// CurrentPosChanged, while ResizeContent writes the field directly.
		/// </summary>
		private TextPosition _currentPosition;
		private TextPosition _selectionStart;
		private TextPosition _selectionEnd;
		private HighlightSession _activeHighlight;
		private TextFormatting _defaultTextFormat;
		private bool _isSelecting;
		protected bool _iIsDown;
		private string _filename;
		private HorizontalJust _hJust;
		private VerticalJust _vJust;
		/// <summary>
		/// Static, so this value is shared by every MessageWindow instance rather than held per
		/// window.
		/// </summary>
		private static string _clipboardMarkup;
		private static string _lastSystemClipboard;
		private MWUndoStack _undoStack;
		private MsgWndResponse _responseType;
		private System.Timers.Timer _symbolWindowTimer;
		private SmartSym _symbolWindow;
		private AccentKey _accent;
		private bool _isModified;
		private string _searchString;
		private bool _noWrap;
		/// <summary>
		/// InitValues starts this as an empty list. It must stay non-null, because Misspellings
		/// calls AsReadOnly on it without a null check.
		/// </summary>
		private List<TextRange> _misspellings;
		/// <summary>
		/// Created lazily by InitScrollBar when ResetScrollBar finds that not every line fits.
		/// SetNoScrollBar(true) removes and disposes it, setting it back to null.
		/// </summary>
		private DvScrollBar _ScrollV;
		private bool _noScrollBar;
		/// <summary>
		/// May be null, in which case Highlights also returns null.
		/// </summary>
		private List<TextHighlightRange> _highlights;
		protected bool _editingInPlace;
		public bool DontAllowSymbols;
		/// <summary>
		/// Seeded from AppMngr.SettingsCache in InitValues and updated by Handle. It only matters
		/// while the symbol mode is Defer.
		/// </summary>
		private bool _globalSymbolateSetting;
		private SymbolMode _messageWindowSymbolMode;
		private MessageWindowScrollMode _scrollMode;
		private MessageWindowSpellMode _spellMode;
		private MessageWindowEditMode _editMode;
		private bool _isPassword;
		private bool _saveInPlayMode;
		private bool _suspendAuto;
		private bool _capitalizeNext;
		private MessageWindowSpellMode _saveSpellMode;
		private bool _disposed;
		private SymbolateLocation _symbolateLocation;
		private bool _symbolateSameWidth;
		private List<string> _symbolateWordList;
		private SymbolateWordType _symbolateWhat;

		public event TextChangeHandler TextChanged;
		public event AfterSysKeyboardHandler AfterSysKeyboard;       /// to catch characters from system
		public event SelectionChangedHandler SelectionChanged;
		public event CurrentPosChangedHandler CurrentPosChanged;
		public event EventHandler<SymbolWindowEventArgs> ShowSymbolWindow;
		public event EventHandler<SymbolWindowEventArgs> HideSymbolWindow;
		
		public bool HasFocus { get; protected set; }

		/// <summary>
		/// Should only be used with a password field to hide the password characters
		/// </summary>
		public int ContentXOffset { get; private set; }

		/// <summary>
		/// Applies always highlighting even in properties mode. Currently used for properties content compare tree styling.
		/// </summary>
		public bool ForceHighlight { get; private set; }

		#region Highlighting

		/// <summary>
		/// Gets the highlights in a Document Navigator Document.
		/// </summary>
		public IReadOnlyList<TextHighlightRange> Highlights => _highlights?.AsReadOnly();

		/// <summary>
		/// A write-only alias that forwards to the public CanEndEditInPlace field.
		/// </summary>
		private bool AllowEndEditInPlace
		{
			set
			{
				CanEndEditInPlace = value;
			}
		}

		/// <summary>
		/// Gets the misspelled text ranges.
		/// </summary>
		public IReadOnlyList<TextRange> Misspellings => _misspellings.AsReadOnly();

		#endregion

		public KeyboardIntent KeyboardIntent { get; set; }

		/// <summary>
		/// Acts only when this window defers to the global setting and has content. It copies the
		/// flag into AlwaysSymbolate and then symbolates or desymbolates the whole document to
		/// match.
		/// </summary>
		private void HandleGlobalSymbolateSettingChange()
		{
            if (_messageWindowSymbolMode == SymbolMode.Defer && _textContent != null)
            {
                _textContent.AlwaysSymbolate = _globalSymbolateSetting;
                if (_globalSymbolateSetting)
                {
                    DoSymbolateAll(false);
                }
                else
                {
					DoDesymbolateAll(false);
                }
            }
		}

		/// <summary>
		/// The symbol setting is applied to every window, whether focused or not. Every later
		/// setting in the message is applied only by the window that currently has focus.
		/// </summary>
		public void Handle(UserSettingsChangedMessage message)
		{
			// Handle certain settings if they've changed in any view
			if (message.Changes.TryGetBoolean("MsgWndUseSymbols", true, out bool useSymbols))
			{
				_globalSymbolateSetting = useSymbols;
				HandleGlobalSymbolateSettingChange();
			}

			// Ignore any further changes unless we are the focus
			if (_mainWindow.Focus != this)
				return;
			
			if (message.Changes.TryGetBoolean("MsgWndAutocapitalize", true, out bool autoCapitalize))
				Autocapitalize = autoCapitalize;

			if (message.Changes.TryGetBoolean("MsgWndAutospace", true, out bool autoSpace))
				Autospace = autoSpace;

			if (message.Changes.TryGetBoolean("MsgWndClearAfterSpeech", false, out bool clearAfter))
				ClearAfterSpeech = clearAfter;

			if (message.Changes.TryGetBoolean("MsgWndSpeakOnEntry", true, out bool speakOnEntry))
				SpeakOnEntry = speakOnEntry;

			// Only the presence of the key is checked. The caret rectangle is recomputed from
			// GetCursorRect and handed back to the main window.
			if (message.Changes.ContainsKey("MsgWndThickCursor"))
			{
				_mainWindow.SetCaretRect(this, GetCursorRect());
			}
		}

		/// <summary>
		/// On and Off are fixed. Defer prefers a stored MsgWndUseSymbols setting and falls back to
		/// the cached global value. Any other mode counts as on.
		/// </summary>
		public bool Symbolate
		{
			get
			{
				switch (_messageWindowSymbolMode)
				{
					case SymbolMode.On:
						return true;
					case SymbolMode.Off:
						return false;
					case SymbolMode.Defer:
						if (LWDataManager.Settings.HasSetting("MsgWndUseSymbols"))
						{
							return LWDataManager.Settings.GetBoolean("MsgWndUseSymbols");
						}
						return _globalSymbolateSetting;
					default:
						return true;
				}
			}
		}

		public SymbolMode SymbolMode
		{
			get { return _messageWindowSymbolMode; }

			// The setter applies to the whole document by selecting all text and then symbolating
			// or desymbolating that selection, so the selection is left covering everything. It
			// does not compare with the old value, so assigning the same mode reprocesses the
			// text. With no content it only stores the mode.
			set
			{
				_messageWindowSymbolMode = value;
				if (_textContent == null)
					return;
				
				_textContent.AlwaysSymbolate = Symbolate;
				if (Symbolate)
				{
					SelectAll();
					SymbolateSelection();
				}
				else
				{
					SelectAll();
					DesymbolateSelection();
				}
			}
		}

		public MessageWindowScrollMode ScrollMode
		{
			get { return _scrollMode; }

			// Does nothing if the mode is unchanged. Switching to Page drops the scroll bar and
			// aligns the visible lines to the page that holds the caret; switching back to Scroll
			// only clears the no-scroll-bar flag.
			set
			{
				if (_scrollMode != value)
				{
					_scrollMode = value;
					SetNoScrollBar(value == MessageWindowScrollMode.Page);
					if (value == MessageWindowScrollMode.Page)
					{
						OrientLinesForPageMode();
					}
					Invalidate();
				}
			}
		}

		public MessageWindowSpellMode SpellMode
		{
			get { return _spellMode; }
			// Every assignment, even of the same value, triggers a full spelling refresh and a
			// repaint.
			set
			{
				_spellMode = value;
				UpdateSpelling(MsgWndActionType.Refresh, null);
				Invalidate();
			}
		}

		public int NumberOfLines()
		{
			return _textContent.NumberOfLines();
		}

		private void OrientLinesForPageMode()
		{
			TextLine teststart, testend;
			GoToNthPage(0, out teststart, out testend);
			do
			{
				if (teststart != null && testend != null && CurrentPosition >= teststart.StartPositionOf() && CurrentPosition <= testend.EndPositionOf())
				{
					_startLine = teststart;
					_endLine = testend;
					break;
				}
			}
			while (NextPage(ref teststart, ref testend));
		}

		public MessageWindowEditMode EditMode
		{
			get { return _editMode; }
			// PlayMode strips AcceptChildren, so children cannot be added. Every other mode
			// restores that capability.
			set
			{
				_editMode = value;
				if (value == MessageWindowEditMode.PlayMode)
				{
					Capabilities &= ~Capability.AcceptChildren;
				}
				else
				{
					Capabilities |= Capability.AcceptChildren;
				}
				Invalidate();
			}
		}

		public bool SaveUserText { get; set; }

		public bool NoScrollBar
		{
			get { return _noScrollBar; }
		}

        public bool ForceFocus { get; set; }
		#region Properties

		public override string XmlNode_ObjectProp
		{
			get { return MessageWindow.XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Message Window"; }
		}

		public override ScriptEventType SupportedEventTypes
		{
			get { return base.SupportedEventTypes | ScriptEventType.Selected | ScriptEventType.RightSelected; }
		}

		public override ScriptEventType DefaultEventType
		{
			get { return ScriptEventType.Selected; }
		}
		#endregion

		#region Base Method Overrides
		public override void OnTransformChanged(AtomTransformType type)
		{
			base.OnTransformChanged(type);

			if ((type & AtomTransformType.Size) != 0)
			{
				ResizeContent();
			}
			if (_mainWindow.Focus == this)
			{
				_mainWindow.SetCaretRect(this, GetCursorRect());
			}
		}

        protected override void OnUpdateLayout()
		{
			ResizeContent();
			base.OnUpdateLayout();
		}

		/// <summary>
		/// Selection ends may be stored in either order, so they are ordered first. The result is
		/// null when there is no selection start.
		/// </summary>
		public string GetSelectedText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			TextPosition startpos, endpos;
			GetOrderedSelection(out startpos, out endpos);
			if (startpos == null)
				return null;

			return _textContent.GetText(startpos, endpos, type, includeFormatting, includeCode, includeSpeech);
		}

		/// <summary>
		/// The override below passes null for both positions and leaves it to TextContent.GetText
		/// to decide what range that means.
		/// </summary>
		public string GetText(TextPosition pos1, TextPosition pos2, GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			if (_textContent == null)
				return null;

			return _textContent.GetText(pos1, pos2, type, includeFormatting, includeCode, includeSpeech);
		}

		public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			return GetText(null, null, type, includeFormatting, includeCode, includeSpeech);
		}

		/// <summary>
		/// Speech is suppressed while the new text is inserted. SuppressSpeech is set back to false
		/// afterwards, not to the value it had before the call.
		/// </summary>
		public override void SetText(string text, bool isUserText, SymbolateType symbolateType)
		{
			Clear();
			SuppressSpeech = true;
			InsertText(text, isUserText, symbolateType);
			SuppressSpeech = false;
		}


		//  re-implemented from AtomVisible
		public override string PropertySpeakText
		{
			get { return _textContent.GetSpeakingText(); }
		}
		public override Color PropertyTextColor
		{
			get { return TextColor; }
			set { TextColor = value; }
		}

		public override Color PropertyTextBackgroundColor
		{
			get { return TextBackgroundColor; }
			set { TextBackgroundColor = value; }
		}

		public override FontDescr PropertyFont
		{
			get { return Font; }
			set { Font = value; }
		}

		public override HorizontalJust PropertyHorzJust
		{
			get { return HorzJust; }
			set { HorzJust = value; }
		}

		public override VerticalJust PropertyVertJust
		{
			get { return VertJust; }
			set { VertJust = value; }
		}

		/// <summary>
		/// Falls back to the spoken cue "message window" when no cue is set or the cue is empty.
		/// </summary>
		public override string AudioCue
		{
			get
			{
				if (_audioCue == null || _audioCue.Length == 0)
					return "message window";
				else
					return base.AudioCue;
			}
			set { base.AudioCue = value; }
		}

		public override ThemeClassType ClassType
		{
			get { return ThemeClassType.Edit; }
		}
		#endregion

		#region MessageWindow public API

		public Color Color
		{
			get { return _textContent.Color; }
			// With a selection, this copies the format at the selection start, changes its colour
			// and applies it to the selection. Without one, it copies the format at the document
			// start and applies it to all of the text.
			set
			{
				if (this.HasSelection())
				{
					TextPosition startpos, endpos;
					GetOrderedSelection(out startpos, out endpos);
					TextFormatting tf = new TextFormatting(_textContent.TextFormatAt(startpos));
					tf.TheColor = value;
					SetTextFormat(tf);
				}
                else
                {
                    TextFormatting tf = new TextFormatting(_textContent.TextFormatAt(_textContent.StartPositionOf()));
                    tf.TheColor = value;
                    this.SetAllTextFormat(tf);
                    this.Invalidate();
                }
			}
		}

		public override FontDescr Font
		{
			get { return GetTextFormattingStyle().FontDescr; }
			set { SetDefaultTFFont(value);}
		}

		public override Color TextColor
		{
			get { return GetTextFormattingStyle().TheColor; }
			set { SetDefaultTFTextColor(value);}
		}

		public override Color TextBackgroundColor
		{
			get { return GetTextFormattingStyle().BackgroundColor; }
			set { SetDefaultTFTextBkgColor(value);}
		}

		/// <summary>
		/// The value lives in the TextContent. _hJust keeps a copy that CopyOrClone carries across
		/// to clones; VertJust follows the same pattern with _vJust.
		/// </summary>
		public HorizontalJust HorzJust
		{
			get { return _textContent.HorzJust; }
			set {
				_hJust = value;
				_textContent.HorzJust = value;
				Invalidate();
			}
		}
		public VerticalJust VertJust
		{
			get { return _textContent.VJust; }
			set { 
				_vJust = value;
				_textContent.VJust = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Assigning a new document disposes the current one first.
		/// </summary>
		public TextContent TextContent	// this is the entire darn document
		{
			get { return _textContent; }
			set
			{
				if (_textContent != null)
				{
					_textContent.Dispose();
				}
				_textContent = value;
			}
		} // and will include hidden text

        public TextLine StartLine { get { return _startLine; } }
        public TextLine EndLine { get { return _endLine; } }

        public virtual bool IsPassword {get { return _isPassword; } set { _isPassword = value; } }

        public bool SaveInPlayMode {get { return _saveInPlayMode; } set { _saveInPlayMode = value; }}

		/// <summary>
		/// Builds the variable name from Name plus "Content", using "msgWnd" when Name is null or
		/// empty. For example, a window named "notes" gives "notesContent", and an unnamed one
		/// gives "msgWndContent".
		/// </summary>
		public string PersistenceVariableName
		{
			get
			{
				var name = Name;
				if (string.IsNullOrEmpty(name))
				{
					name = "msgWnd";
				}
				return name + "Content";
			}
		}

		public Color BkgColor
		{
			get { return _bkgColor; }
			set { _bkgColor = value; }
		}

        internal bool InChatMode { get; set; }
        private string ChatSavedContent { get; set; }
        private int ChatParaIndex { get; set; }
		private int ChatParaOffset { get; set; }

		#endregion

		#region Protected Properties
		/// <summary>
		/// Each assignment moves the system caret through the main window before CurrentPosChanged
		/// fires, so handlers see the caret already updated.
		/// </summary>
		public TextPosition CurrentPosition
		{
			get { return _currentPosition; }
			set
			{
				_currentPosition = value;
				_mainWindow.SetCaretRect(this, GetCursorRect());
				if (CurrentPosChanged != null)
				{
					CurrentPosChanged(this, _currentPosition);
				}
			}
		}

		/// <summary>
		/// Automatic processing is off while it is suspended, when there is no main window, and
		/// while the main window is in a system dialog.
		/// </summary>
		protected virtual bool Autoprocessing
		{
			get { return (!_suspendAuto && _mainWindow != null && (!_mainWindow.InSystemDialog())); }

		}

		#endregion

		#region Public Properties

        public bool Autospace { get; set; }
        public bool Autocapitalize { get; set; }
        public bool ClearAfterSpeech { get; set; }
        public bool SpeakOnEntry { get; set; }
        public bool ClearNext { get; set; }

        public bool SuppressSpeech { get; set; }

		/// <summary>
		/// The getter returns full document markup, including formatting, code and speech. The
		/// setter clears the window and inserts that markup, so the two round-trip.
		/// </summary>
		public string RichTextEditorMarkedUpText
		{
			get
			{
				return GetText(GetTextType.DocumentMarkup, true, true, true);
			}
			set
			{
				Clear();
				InsertText(value);
			}
		}

		public string Filename
		{
			get { return _filename; }
			set { _filename = value; }
		}

		public MsgWndResponse ResponseType
		{
			get { return _responseType; }
			set { _responseType = value; }
		}

		public bool IsModified
		{
			get { return _isModified; }
		}

		/// <summary>
		/// Toggles the Selectable capability and then notifies scanning, so the change is picked up
		/// there.
		/// </summary>
		public override bool Selectable
		{
			get { return HasCapability(Capability.Selectable); }
			set {
                if (value) { AddCapabilities(Capability.Selectable); }
                else { RemoveCapabilities(Capability.Selectable); }
                NotifyScanChange();
            }
		}

		/// <summary>
		/// Yields property definitions in display order. The rich text entry appears only in the
		/// design modes. Power users also get scanning, the row/column audio cue, line leading and
		/// KeyboardIntent. Test builds without power-user rights get only KeyboardIntent as an
		/// extra.
		/// </summary>
		public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
		{
			if(EditMode == MessageWindowEditMode.DesignMode || EditMode == MessageWindowEditMode.PlayAndDesignMode)
				yield return new AtomPropertyDef("RichTextEditorMarkedUpText", AtomPropertyType.RichText);
			yield return new AtomPropertyDef("Font", AtomPropertyType.Font);
			yield return new AtomPropertyDef("TextColor", AtomPropertyType.FontColor);
			yield return new AtomPropertyDef("TextBackgroundColor", AtomPropertyType.FontBackgroundColor);
			yield return new AtomPropertyDef("BgColor", AtomPropertyType.BgColor);
            yield return new AtomPropertyDef("BgGradient", AtomPropertyType.BgGradient);
            yield return new AtomPropertyDef("BgGradientColor", AtomPropertyType.BgGradientColor);
			yield return new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor);
			yield return new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth);
			yield return new AtomPropertyDef("BorderStyle", AtomPropertyType.BorderStyle);
			yield return new AtomPropertyDef("Selectable", AtomPropertyType.Selectable);
			yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
			yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
			yield return new AtomPropertyDef(MessageWindow.XmlNode_Locked, AtomPropertyType.Locked);
			if (LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef(MessageWindow.XmlNode_Scannable, AtomPropertyType.Scannable);
				yield return new AtomPropertyDef("RowColAudioCue", AtomPropertyType.Generic);
			}
			yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
			yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
			yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
			yield return new AtomPropertyDef("ResponseType", AtomPropertyType.Generic);
			yield return new AtomPropertyDef("HorzJust", AtomPropertyType.HorizontalJust);
			yield return new AtomPropertyDef("VertJust", AtomPropertyType.VerticalJust);
			yield return new AtomPropertyDef("SymbolMode", AtomPropertyType.SymbolateMode);
			yield return new AtomPropertyDef("ScrollMode", AtomPropertyType.Generic);
			yield return new AtomPropertyDef("EditMode", AtomPropertyType.Generic);
			yield return new AtomPropertyDef("SaveInPlayMode", AtomPropertyType.Generic);
			yield return new AtomPropertyDef("SymbolateProps", AtomPropertyType.Symbolate);
			yield return new AtomPropertyDef(MessageWindow.XmlNode_ClientMargin, AtomPropertyType.ClientMargin);
			if (LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef("PropertyLineLeading", AtomPropertyType.LineLeading);
				yield return new AtomPropertyDef("KeyboardIntent", AtomPropertyType.Generic);
			}
			else if (LWDataManager.IsTestBuild)
			{
				yield return new AtomPropertyDef("KeyboardIntent", AtomPropertyType.Generic);
			}
			yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment);
			yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment);
		}
		#endregion

		#region Copy and Cloning

		private readonly string _ourTextId = "{:vjust";
		private readonly string _currentVersion = "1.0";

		private readonly string ASK_TEXT_PROMPT = "Save Text as...";
		/// <summary>
		/// InitValues overrides this field's initial value, setting 17 or 45 for Xpress.
		/// </summary>
		private int _ScrollBarWidth = 45;	// different widths for 5x and al
		public bool CanEndEditInPlace = true;

		/// <summary>
		/// Sources that are not MessageWindows are ignored before the base copy runs. _noScrollBar
		/// is set directly rather than through SetNoScrollBar, so no scroll bar child is added or
		/// removed here. The symbolate word list is copied through CopySymbolateWords instead of
		/// being shared with the source. Remaining state goes through SetStateForCopy.
		/// </summary>
		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			if (!(sourceAtom is MessageWindow origAtom))
				return;

			base.CopyOrClone(sourceAtom, isCopy, fullCopy);

			BkgColor = origAtom.BkgColor;
			_noScrollBar = origAtom.NoScrollBar;
			_responseType = origAtom._responseType;
			_noWrap = origAtom._noWrap;
			_messageWindowSymbolMode = origAtom._messageWindowSymbolMode;
			_globalSymbolateSetting = origAtom._globalSymbolateSetting;
			_scrollMode = origAtom.ScrollMode;
			_symbolateLocation = origAtom.SymbolateLoc;
			_symbolateSameWidth = origAtom.SymbolateAllSameWidth;
			_symbolateSymHt = origAtom.SymbolateHgt;
			_symbolateWhat = origAtom.SymbolateWhat;
			_symbolateWordList = SymbolateProperties.CopySymbolateWords(origAtom.SymbolateWords);
			_editMode = origAtom.EditMode;
			_spellMode = origAtom._spellMode;
			KeyboardIntent = origAtom.KeyboardIntent;
			_hJust = origAtom._hJust;
			_vJust = origAtom._vJust;
			DontAllowSymbols = origAtom.DontAllowSymbols;
			SetStateForCopy(origAtom.GetState());
		}

		#endregion
		#region MessageWindow not-so-public interface
		private readonly float _minFontSize = 5.0f;
		private readonly float _maxFontSize = 72.0f;

		private int _symbolateSymHt = SymbolateProperties.DefaultSymbolateHeight;

		/// <summary>
		/// Order matters here. InitValues sets defaults and capabilities, an empty document is
		/// created next, and only then is the undo stack built for this window.
		/// </summary>
		public MessageWindow(MainWindow mainWindow)
			: base(mainWindow)
		{
			InitValues();
			InitializeTextContent();
			_undoStack = new MWUndoStack(this);
		}

		/// <summary>
		/// The undo stack exists before Load runs. If the loaded XML supplies no content, an empty
		/// document is created instead. Code display is switched off in both cases.
		/// </summary>
		public MessageWindow(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
            : base(mainWindow)
		{
			InitValues();
			_undoStack = new MWUndoStack(this);

			Load(node, bDisplay);
			if (_textContent == null)
				InitializeTextContent();
			_textContent.ShowCode = false;
        }

		/// <summary>
		/// Runs from both constructors before any content exists. Because of that, the EditMode
		/// check sees only the field's default value. The method ends by registering this window
		/// for settings changes, which is how Handle gets called.
		/// </summary>
		private void InitValues()
		{
			_ScrollBarWidth = 17;
			if (AppMngr != null && AppMngr.Product == ProductType.Xpress)
			{
				_ScrollBarWidth = 45;
			}
			BkgColor = Color.White;
			_responseType = MsgWndResponse.MoveCursor;
			_accent = AccentKey.None;
			_isModified = false;
			_searchString = null;
			ContentXOffset = 0;
			_noWrap = false;
			_capitalizeNext = true;
			ClearNext = false;
			InChatMode = false;
			ChatSavedContent = null;
			SuppressSpeech = false;
			_isSelecting = false;
			_suspendAuto = false;
			_isPassword = false;
			_misspellings = new List<TextRange>();
			DontAllowSymbols = false;
			_messageWindowSymbolMode = SymbolMode.Defer;
			KeyboardIntent = KeyboardIntent.None;
			_globalSymbolateSetting = AppMngr.SettingsCache.MsgWndUseSymbols;
			var capabilities = Capability.Selectable |
				Capability.Editable |
				Capability.Modifiable |
				Capability.Movable |
				Capability.Saveable |
				Capability.EditInPlace |
				Capability.Focusable |
				Capability.Sizable;
			if (EditMode == MessageWindowEditMode.DesignMode || EditMode == MessageWindowEditMode.PlayAndDesignMode)
			{
				capabilities |= Capability.AcceptChildren;
			}
			Capabilities = capabilities;

			//listen for user setting changes!
			LWDataManager.Settings.AddSettingsChangeTracker(this);
		}

		/// <summary>
		/// Adds a vertical scroll bar as a child that is selectable only, hooks its value change
		/// and then positions it.
		/// </summary>
		private void InitScrollBar()
		{
			_ScrollV = new DvScrollBar(_mainWindow, DvScrollBar.ScrollStyle.Vertical);
			_ScrollV.Capabilities = Capability.Selectable;
			AddChild(_ScrollV);

			_ScrollV.ValueChanged += _ScrollV_ValueChanged;
			ResizeScrollBar();
		}

		/// <summary>
		/// Places the bar just right of the content area, at full content height. For example, with
		/// ContentWidth 300 and width 17 the bar spans x = 300 to 317.
		/// </summary>
		private void ResizeScrollBar()
		{
			if (_ScrollV == null)
				return;

			int left = ContentWidth();
			_ScrollV.BoundingBox = new Rectangle(left, 0, _ScrollBarWidth, ContentHeight());

		}

		/// <summary>
		/// Does nothing if the flag is unchanged. Turning the bar off removes and disposes it.
		/// Turning it back on only clears the flag, and ResetScrollBar creates the bar when it is
		/// next needed. Both cases mark the content for resizing.
		/// </summary>
		public void SetNoScrollBar(bool noScrollBar)
		{
			if (noScrollBar == _noScrollBar)
				return;

			if (noScrollBar && _ScrollV != null)
			{
				RemoveChild(_ScrollV);
				_ScrollV.Dispose();
				_ScrollV = null;
			}

			_noScrollBar = noScrollBar;
			ResizeContent();
		}

		/// <summary>
		/// The scroll bar value is used as a global line index into the document.
		/// </summary>
		private void _ScrollV_ValueChanged(object sender, EventArgs e)
		{
			ScrollToLine(_textContent.NthGlobalLine(_ScrollV.Value));
		}

		/// <summary>
		/// Keeps the caret at the same screen spot. It converts the caret to x/y relative to the
		/// old top line, moves the window, then maps the same x/y back to a position. If that finds
		/// nothing, the caret goes to the start of the new top line.
		/// </summary>
		private void ScrollToLine(TextLine newStart)
		{
			if (newStart != null)
			{
				float x, y;
				_textContent.PositionToXY(_startLine, CurrentPosition, out x, out y);
				_startLine = newStart;
				_endLine = _textContent.GetLastVisibleLine(_startLine);
				ContentChunk ch;
				float relx, rely;
				var newpos = _textContent.XYToPosition(_startLine, x, y, true, out ch, out relx, out rely);
				if (newpos == null)
				{
					newpos = _startLine.StartPositionOf();
				}
				SafeMoveTo(true, newpos);
				ResetScrollBar();

				Invalidate();
			}
		}

		public bool GetTextProperties(out TextProperties textProperties)
		{
			// If there is no selection, then get the properties for the previous character
			if (this.HasSelection())
			{
				return GetSelectedTextProperties(out textProperties);
			}
			else
			{
				TextPosition startPos, endPos;
				GetOrderedSelection(out startPos, out endPos, true);
				return this._textContent.GetTextProperties(startPos, endPos, out textProperties);
			}
		}

		public bool GetSelectedTextProperties(out TextProperties textProperties)
		{
			if (!this.HasSelection())
			{
				textProperties = default(TextProperties);
				return false;
			}

			TextPosition startPos, endPos;
			this.GetOrderedSelection(out startPos, out endPos);
			return this._textContent.GetTextProperties(startPos, endPos, out textProperties);
		}

		/// <summary>
		/// Set by the parameterless ResizeContent, which OnTransformChanged and OnUpdateLayout
		/// call. The actual reflow is deferred until ResizeContent(bool) runs.
		/// </summary>
		private bool _contentResizeDirty;
		private void ResizeContent()
		{
			_contentResizeDirty = true;
		}

		/// <summary>
		/// Skips the work unless the content is dirty or bForce is true. The caret survives the
		/// reflow because it is embedded as a marker in the text, re-read afterwards, and kept as
		/// the old position if the marker is not found. The selection is cleared, and the visible
		/// window is rebuilt around the caret.
		/// </summary>
		public void ResizeContent(bool bForce)
		{
			if (!_contentResizeDirty && !bForce)
				return;

			if (_textContent != null)
			{
				ValidateCachedPositions();
				ClearSelection();
				_textContent.EmbedPositionMarker(_currentPosition, "ResizeCurPosition");
				_textContent.Resize(ContentWidth(), ContentHeight());
				_currentPosition = _textContent.ExtractPositionMarker("ResizeCurPosition") ?? _currentPosition;

				_startLine = MakePositionVisible(null, _currentPosition);
				ResizeScrollBar();
				ResetStartLine(_startLine);
			}
			_contentResizeDirty = false;
		}

		/// <summary>
		/// Scroll mode delegates to TextContent. In page mode curStart is ignored: the current page
		/// is kept if it holds pos, otherwise the pages are scanned from the first. The result is
		/// null when no page holds pos.
		/// </summary>
		private TextLine MakePositionVisible(TextLine curStart, TextPosition pos)
		{
			if (ScrollMode == MessageWindowScrollMode.Scroll)
				return _textContent.MakePositionVisible(curStart, pos);
				
			if (pos >= _startLine.StartPositionOf() && pos <= _endLine.EndPositionOf())
				return _startLine;

			TextLine start, end;
			if (!GoToNthPage(0, out start, out end))
				return null;

			do
			{
				if (pos >= start.StartPositionOf() && pos <= end.EndPositionOf())
				{
					return start;
				}
				NextPage(ref start, ref end);
			} 
			while (start != null);
			return null;
		}

		/// <summary>
		/// n is zero-based. For pages A, B and C with n = 2, the loop steps to B, then C, and
		/// returns true at C. The result is false when there are fewer pages, and also for an empty
		/// document, where the first line is null.
		/// </summary>
		private bool GoToNthPage(int n, out TextLine startLine, out TextLine endLine)
		{
			startLine = _textContent.GetFirstLine();
			endLine = _textContent.GetLastVisibleLine(startLine);
			while (startLine != null)
			{
				if (n-- == 0)
					return true;
				NextPage(ref startLine, ref endLine);
			}
			return false;
		}

		/// <summary>
		/// The next page starts on the line after endLine. At the end of the document, startLine
		/// becomes null and endLine is left unchanged.
		/// </summary>
		private bool NextPage(ref TextLine startLine, ref TextLine endLine)
		{
			startLine = _textContent.NextLine(endLine);
			if (startLine == null)
				return false;
			endLine = _textContent.GetLastVisibleLine(startLine);
			return true;
		}

		/// <summary>
		/// The previous page ends on the line before startLine and starts at the first line that
		/// still fits with that ending.
		/// </summary>
		private bool PreviousPage(ref TextLine startLine, ref TextLine endLine)
		{
			endLine = _textContent.PrevLine(startLine);
			if (endLine == null)
				return false;
			startLine = _textContent.GetFirstVisibleLine(endLine);
			return true;
		}

		/// <summary>
		/// Nothing happens when the first line is already shown. The caret's screen x/y is taken
		/// relative to the old top line and mapped back onto the new window, so it keeps its place
		/// on screen. PageDown mirrors this at the bottom.
		/// </summary>
		public void PageUp()
		{
			if (_startLine != _textContent.GetFirstLine())
			{
				float x, y;
				_textContent.PositionToXY(_startLine, CurrentPosition, out x, out y);
				if (ScrollMode == MessageWindowScrollMode.Page)
				{
					PreviousPage(ref _startLine, ref _endLine);
				}
				else
				{
					if (_startLine != _endLine)
					{
						_endLine = _textContent.NextLine(_startLine);
						if (_endLine == null)
						{
							_endLine = _startLine;
						}
					}
					PreviousPage(ref _startLine, ref _endLine);
				}
				TextPosition pos;
				ContentChunk ch;
				float relx, rely;
				pos = _textContent.XYToPosition(_startLine, x, y, true, out ch, out relx, out rely);
				SafeMoveTo(true, pos);
				ResetScrollBar();

				Invalidate();
			}
		}
		public void PageDown()
		{
			if (_endLine != _textContent.GetLastLine())
			{
				float x, y;
				_textContent.PositionToXY(_startLine, CurrentPosition, out x, out y);
				if (ScrollMode == MessageWindowScrollMode.Page)
				{
					NextPage(ref _startLine, ref _endLine);
				}
				else
				{
					if (_startLine != _endLine)
					{
						_startLine = _textContent.PrevLine(_endLine);
						if (_startLine == null)
						{
							_startLine = _endLine;
						}
					}
					NextPage(ref _startLine, ref _endLine);
				}
				TextPosition pos;
				ContentChunk ch;
				float relx, rely;
				pos = _textContent.XYToPosition(_startLine, x, y, true, out ch, out relx, out rely);
				SafeMoveTo(true, pos);
				ResetScrollBar();

				Invalidate();
			}
		}

		/// <summary>
		/// Works only in page mode. An out-of-range n leaves the view unchanged. The caret keeps
		/// its screen x/y, as in PageUp.
		/// </summary>
		public void GoToPage(int n)
		{
			if (ScrollMode == MessageWindowScrollMode.Scroll)
				return;

			TextLine startLine, endLine;
			if (!GoToNthPage(n, out startLine, out endLine))
				return;

			float x, y;
			_textContent.PositionToXY(_startLine, CurrentPosition, out x, out y);
			_startLine = startLine;
			_endLine = endLine;
			TextPosition pos;
			ContentChunk ch;
			float relx, rely;
			pos = _textContent.XYToPosition(_startLine, x, y, true, out ch, out relx, out rely);
			SafeMoveTo(true, pos);
			
			Invalidate();
		}

		/// <summary>
		/// Returns a zero-based page index. It returns -1 in scroll mode, for an empty document, or
		/// when no page holds the caret.
		/// </summary>
		public int CurrentPageNumber()
		{
			if (ScrollMode == MessageWindowScrollMode.Scroll)
				return -1;
			
			TextLine startLine, endLine;

			if (!GoToNthPage(0, out startLine, out endLine))
				return -1;
			int count = 0;
			do
			{
				if (CurrentPosition >= startLine.StartPositionOf() && CurrentPosition <= endLine.EndPositionOf())
				{
					return count;
				}
				count++;
			} while (NextPage(ref startLine, ref endLine));
			return -1;
		}

		/// <summary>
		/// Counts every page from the first. It returns -1 in scroll mode or for an empty document.
		/// </summary>
		public int NumPages()
		{
			if (ScrollMode == MessageWindowScrollMode.Scroll)
				return -1;

			TextLine startLine, endLine;

			if (!GoToNthPage(0, out startLine, out endLine))
				return -1;
			int count = 1;
			while (NextPage(ref startLine, ref endLine))
			{
				count++;
			}

			return count;
		}

		/// <summary>
		/// Sets the top line, derives the bottom line as the last one that fits below it, and then
		/// updates the scroll bar.
		/// </summary>
		private void ResetStartLine(TextLine line)
		{
			_startLine = line;
			_endLine = _textContent.GetLastVisibleLine(line);
			ResetScrollBar();
		}

		/// <summary>
		/// The bar is hidden when the first and last lines both fit in the window. Otherwise it is
		/// created if needed and set from GetLineInfo, with max reduced by one before being passed
		/// on. A disabled scroll bar skips all of this.
		/// </summary>
		private void ResetScrollBar()
		{
			if (_noScrollBar)
				return;

			if (_textContent.GetFirstLine() == _startLine && _textContent.GetLastLine() == _endLine)
			{
				if (_ScrollV != null)
				{
					_ScrollV.Visible = false;
				}
			}
			else
			{
				if (_ScrollV == null)
				{
					InitScrollBar();
				}
				int min, max, current;
				_textContent.GetLineInfo(_startLine, _endLine, out min, out current, out max);
				_ScrollV.Set(min, 0, max - 1, 1, current, false);
				_ScrollV.Visible = true;
			}
		}

		/// <summary>
		/// Releases focus from the main window before the base deletion runs, if this window holds
		/// it.
		/// </summary>
		public override void BeforeDelete()
		{
			if (_mainWindow.Focus == this)
				_mainWindow.Focus = null;
			base.BeforeDelete();
		}

		#endregion
	}
}
