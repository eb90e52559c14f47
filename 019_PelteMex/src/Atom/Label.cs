using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Themes;
using ProjectSys;

namespace PelteMex.Atom;

/// <summary>
/// A Label is an AtomClosed that contains text content.  It can optionally
/// have a bounding rectangle that controls how it is scaled or repositioned
/// in the various drawing modes.  It can automatically resize its bounding
/// rectangle to encompass its text.  Otherwise its controlling rectangle
/// makes it appear that its content text is clipped against the bounding
/// rectangle.  It can optionally be symbolated (replacing words with their
/// corresponding pictures).  Normally symbolization is controlled by a
/// single global switch, however individual labels can pre-empt the global
/// setting to always symbolate or always not symbolate, regardless of the
/// global setting.
/// </summary>
public class Label : AtomClosed, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage> {
	/// <summary>
	/// Size limits used for auto-grow when the label has no parent, so MaxWidth/MaxHeight still
	/// return a finite extent to lay text into.
	/// </summary>
	private const int noBoundingBoxWd = 5000, noBoundingBoxHgt = 5000;
	private readonly string _currentVersion = "1.0";
	public bool SuppressDraw { get; private set; }

	#region XmlDefs
	public static string XmlNode_Object = "label";
	public override string XmlNode_ObjectProp => XmlNode_Object;
	#endregion

	public override string FriendlyObjectName => "Label";
	public override ScriptEventType SupportedEventTypes => base.SupportedEventTypes |
		(HasCapability(Capability.Selectable) ? ScriptEventType.Selected : 0);
	public override ScriptEventType DefaultEventType => HasCapability(Capability.Selectable) ?
		ScriptEventType.Selected : base.DefaultEventType;

	// Get/set properties
	private TextContent _textContent;
	private TextPosition _currentWordPos; // Used to track highlight position for TTS reading.
	private TextPosition _currentWordEnd;
	private List<TextHighlightRange> _highlights;
	public IReadOnlyList<TextHighlightRange> Highlights => _highlights?.AsReadOnly();
	private LabelEditor _editor;

	// Used to detect when the number of lines changes to fixup symbolate button width
	private int _numEditorLines;
	private bool _showSelected;
	private SymButtonChunk _symbolChunk;
	protected AtomCommandType _selectionType = AtomCommandType.None;
	private bool _suppressResizingContent;
	private AutogrowLabel _autoGrow = AutogrowLabel.None;
	private Button _symbolateButton;

	protected override void OnUpdateLayout() {
		// This flag is set while RecalculateBoundingBox assigns BoundingBox. The resulting size
		// change comes back through OnTransformChanged, and without the flag layout would resize
		// again, recursively.
		if (_suppressResizingContent) return;
		ResizeContent();
		if (AutoGrow != AutogrowLabel.None) {
			// While autogrowing, the content has already been laid out against the maximum extent.
			// Here the box shrinks to fit it without laying the text out again.
			_suppressResizingContent = true;
			RecalculateBoundingBox();
			_suppressResizingContent = false;
		}
	}
	private void UpdateFormat() {
		StartLine = _textContent.GetFirstLine();
		EndLine = _textContent.GetLastVisibleLine(StartLine);
		if (_autoGrow != AutogrowLabel.None)
			RecalculateBoundingBox();
		Invalidate();
	}
	public void SetTextFormat(TextFormatting tf) {
		_textContent.SetTextFormat(_textContent.StartPositionOf(), _textContent.EndPositionOf(), tf);
		UpdateFormat();
	}

	public override void OnTransformChanged(AtomTransformType type) {
		base.OnTransformChanged(type);
		// A size change queues a layout rather than resizing now, unless this class is the one
		// changing the size.
		if ((type & AtomTransformType.Size) != 0 && !_suppressResizingContent)
			PendLayout();
		// The editor's position is updated on every transform change, including moves that leave
		// the size alone.
		_editor?.UpdatePositionFromEditLabel(); // Moves edit box if label has moved/resized.
	}
	public override void AfterMove() {
		// Unlike OnUpdateLayout, this resizes immediately. For an autogrowing label the available
		// extent depends on BoundingBox.X/Y, so it changes with every move.
		ResizeContent();
		if (AutoGrow != AutogrowLabel.None) {
			// If we are autogrowing, DON'T DO resizing while content resizes BoundingBox.
			_suppressResizingContent = true;
			RecalculateBoundingBox();
			_suppressResizingContent = false;
		}
	}
	// Changes to the background and position will affect how the text is laid out.
	public override AtomOpen Parent {
		get => base.Parent;
		// A new parent changes the client rect that limits autogrow width and height, so the
		// content is laid out again.
		set { base.Parent = value; ResizeContent(); }
	}
	public override string PropertySpeakText => SpeakingText;
	public override Color PropertyTextColor {
		get => TextColor;
		set => TextColor = value;
	}
	public override Color PropertyTextBackgroundColor {
		get => TextBackgroundColor;
		set => TextBackgroundColor = value;
	}
	public override FontDescr PropertyFont {
		get => Font;
		set => Font = value;
	}
	public override HorizontalJust PropertyHorzJust {
		get => HorzJust;
		set => HorzJust = value;
	}
	public override VerticalJust PropertyVertJust {
		get => VertJust;
		set => VertJust = value;
	}
	public override MovableObjectType DragType {
		get => base.DragType;
		set {
			base.DragType = value;
			// Make sure the movable object type is movable.
			if (_movableType != MovableObjectType.None && _selectionType == AtomCommandType.None)
				SelectionType = AtomCommandType.Rectangle;
		}
	}

	public bool ShowSelectedText {
		get => _showSelected;
		set {
			_showSelected = value;
			if (!value)
				ClearHighlights();
			Invalidate();
		}
	}
	public string Text {
		get => GetText(GetTextType.Plain, includeFormatting: false, false, false);
		set => SetText(value, isUserText: true, SymbolateType.Default);
	}
	public string MarkedUpText {
		get => this.GetText(GetTextType.DocumentMarkup, true, true, true);
		set => SetMarkupText(value);
	}
	public string RichTextEditorMarkedUpText {
		get => MarkedUpText; // this is used by the Rich Text Editor dialog
		set { MarkedUpText = value; SetThemePropTextProps(); }
	}
	public string SpeakingText => GetText(GetTextType.Speaking, includeFormatting: false, false, true);
	public override FontDescr Font {
		get => _textContent.Font;
		set { _textContent.Font = value; UpdateFormat(); }
	}
	public override Color TextColor {
		get => _textContent.Color;
		set { _textContent.Color = value; UpdateFormat(); }
	}
	public override Color TextBackgroundColor {
		get => _textContent.BackgroundColor;
		set { _textContent.BackgroundColor = value; UpdateFormat(); }
	}
	public HorizontalJust HorzJust {
		get => _textContent.HorzJust;
		set {
			// Autogrow width grows the box to the right, so centred or right-justified text would
			// have no slack to use. It is forced to Left, whatever value was requested.
			if (_autoGrow == AutogrowLabel.Width || _autoGrow == AutogrowLabel.Both)
				_textContent.HorzJust = HorizontalJust.Left;
			else
				_textContent.HorzJust = value;
			Invalidate();
		}
	}
	public VerticalJust VertJust {
		get => _textContent.VJust;
		set {
			// Autogrow height is likewise forced to Top, because the box height always matches the
			// text.
			if (_autoGrow == AutogrowLabel.Height || _autoGrow == AutogrowLabel.Both)
				_textContent.VJust = VerticalJust.Top;
			else
				_textContent.VJust = value;
			Invalidate();
		}
	}
	public TextContent TextContent => _textContent;
	public TextLine StartLine { get; private set; }
	public TextLine EndLine { get; private set; }

	public AutogrowLabel AutoGrow {
		get => _autoGrow;
		set {
			_autoGrow = value;
			// Switching autogrow on also resets the justification directly on the content. The
			// HorzJust/VertJust setters would block these values in the same way.
			if (value == AutogrowLabel.Height || value == AutogrowLabel.Both)
				_textContent.VJust = VerticalJust.Top;
			if (value == AutogrowLabel.Width || value == AutogrowLabel.Both)
				_textContent.HorzJust = HorizontalJust.Left;

			ResizeContent();
			// As in OnUpdateLayout, the BoundingBox assignment inside RecalculateBoundingBox must
			// not start another content resize.
			_suppressResizingContent = true;
			RecalculateBoundingBox();
			_suppressResizingContent = false;
			Invalidate();
		}
	}
	public AtomCommandType SelectionType {
		get => _selectionType;
		set {
			_selectionType = value;
			if (_selectionType == AtomCommandType.None)
				RemoveCapabilities(Capability.Selectable);
			else
				AddCapabilities(Capability.Selectable);
		}
	}
	public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator() {
		// Text and justification are editable only when the label is not symbolated. In symbolated
		// labels the content is symbol buttons, which SymbolateAll rebuilds from plain text.
		if (!Symbolate) {
			// Normal text properties
			yield return new AtomPropertyDef("Text", AtomPropertyType.RawText);
			yield return new AtomPropertyDef("RichTextEditorMarkedUpText", AtomPropertyType.RichText);
			yield return new AtomPropertyDef("HorzJust", AtomPropertyType.HorizontalJust);
			yield return new AtomPropertyDef("VertJust", AtomPropertyType.VerticalJust);
		}
		yield return new AtomPropertyDef("Font", AtomPropertyType.Font);
		yield return new AtomPropertyDef("TextColor", AtomPropertyType.FontColor);
		yield return new AtomPropertyDef("TextBackgroundColor", AtomPropertyType.FontBackgroundColor);
		yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
		yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
		yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);
		yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
		yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
		yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
		yield return new AtomPropertyDef("AutoGrow", AtomPropertyType.Generic);
		yield return new AtomPropertyDef("SelectionType", AtomPropertyType.Generic);
		yield return new AtomPropertyDef("DragType", AtomPropertyType.DragType);
		yield return new AtomPropertyDef("SymbolMode", AtomPropertyType.SymbolateMode);
		yield return new AtomPropertyDef("SymbolateProps", AtomPropertyType.Symbolate);
		// Power User stuff
		if (LWDataManager.IsPowerUser)
			yield return new AtomPropertyDef("PropertyLineLeading", AtomPropertyType.LineLeading);
		if (LWDataManager.IsPowerUser) {
			yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment);
			yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment);
		}
	}

	// Constructor
	private int _symbolateSymHt = SymbolateProperties.DefaultSymbolateHeight;
	public Label(MainWindow mainWindow)
		: base(mainWindow) {
		// The 100x100 box only clips the text at first. Load and the formatted constructor replace
		// it.
		Initialize(new Rectangle(0, 0, 100, 100)); // Start with a (clipping) bounding rect of 100x100 -- say 1 inch square.
	}
	public Label(MainWindow mainWindow, string text, TextFormatting format, HorizontalJust hJust, VerticalJust vJust, Rectangle rect = default)
		: this(mainWindow) {
		_boundingBox = rect;
		var tf0 = GetBaseTextFormatting();
		// The requested format is expressed as inline markup in front of the text, so the content
		// keeps the theme's base formatting as its base. Saving with GetMarkUpMinusBaseStyle then
		// keeps only the difference.
		if (format != tf0)
			text = format.GetMarkup(null) + text; // Prepend format change
		_textContent = new TextContent(this, text, _boundingBox.Width, _boundingBox.Height,
			                           new TextFormatting(tf0), new ParaFormatting(1, 1, hJust, 0), vJust);
	}
	private void Initialize(Rectangle rect) {
		StartLine = EndLine = null;
		_autoGrow = AutogrowLabel.None;
		_boundingBox = rect; // no need for standard verification
		TextCue = string.Empty; // TextCue is what gets read when an item is selected.

		// labels start with the following capabilities
		Capabilities = Capability.Editable | Capability.Modifiable | Capability.Movable |
			Capability.Saveable | Capability.EditInPlace | Capability.Sizable;
		// TextContent is null until a constructor or Load creates it. Many members therefore
		// return early or fall back to defaults when it is null.
		_textContent = null;

		// Get the global symbolate setting.
		_globalSymbolateSetting = LWDataManager.Settings.GetBoolean("MsgWndUseSymbols", false);
		LWDataManager.Settings.AddSettingsChangeTracker(this);
	}

	public Label(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
		: this(mainWindow) {
		// Initialize has already run in the chained constructor. Running it again resets the state
		// before Load fills it.
		Initialize(new Rectangle(0, 0, 100, 100));
		Load(node, bDisplay);
	}

	public override ITheme Theme {
		get => base.Theme;
		set {
			var oldTheme = Theme;
			base.Theme = value;
			// The base formatting is rebuilt only on a real theme change and only once content
			// exists; a label still being constructed has no TextContent to reset.
			if (_textContent != null && oldTheme != value)
				ResetTextFormatting(GetBaseTextFormatting());

			PendLayout();
		}
	}

	public override AtomStyle CopyStyle() {
		AtomStyle style = new AtomStyle();
		// With no content yet, the style falls back to the theme font with centred black text on a
		// transparent background.
		if (_textContent == null) {
			style.Font = _mainWindow.Theme.DefaultTextFormatting.FontDescr;
			style.HorzJust = HorizontalJust.Center;
			style.VertJust = VerticalJust.Center;
			style.TextColor = Color.Black;
			style.TextBackgroundColor = Color.Transparent;
		} else {
			style.Font = Font;
			style.HorzJust = HorzJust;
			style.VertJust = VertJust;
			style.TextColor = TextColor;
			style.TextBackgroundColor = TextBackgroundColor;
		}
		return style;
	}
	public override void OnPasteStyle(AtomStyle style) {
		// Only style fields that are set are applied, so a partial style leaves the other
		// attributes of this label unchanged.
		if (style == null) return;
		if (style.Font != null) Font = style.Font;
		if (style.HorzJust != null) HorzJust = (HorizontalJust)style.HorzJust;
		if (style.VertJust != null) VertJust = (VerticalJust)style.VertJust;
		if (style.TextColor != null) TextColor = (Color)style.TextColor;
		if (style.TextBackgroundColor != null) TextBackgroundColor = (Color)style.TextBackgroundColor;
	}

	/// <summary>Get the text in a given format.</summary>
	/// <param name="type">The text output format.</param>
	/// <param name="includeFormatting">If false, remove any inline text style markup.</param>
	/// <param name="includeSpeech">If false, remove any speech rate markup.</param>
	/// <returns>The text as a string with any {:/} pages stripped.</returns>
	public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech) {
		// Returns null, not an empty string, before content exists.
		if (_textContent == null) return null;
		return _textContent.GetText(type, includeFormatting, includeCode, includeSpeech);
	}
	/// <summary>Set the text of this label.  Delete any existing text.</summary>
	/// <param name="text">The string to load.  Embedded {} markups allowed.</param>
	/// <param name="isUserText">Is this text typed by the user (and thus able to contain literal curly braces)?</param>
	/// <param name="symbolateType">Should the auto-symbolate be ignored for this text?</param>
	public override void SetText(string text, bool isUserText, SymbolateType symbolateType) {
		// Markup could be generated for this text, i.e. "%n" gets get set to the PCname; hence
		// markup will change if we don't convert and then re-generate the markup for the new text.
		if (isUserText)
			SetMarkupText(TextContent.ConvertRawText(text), symbolateType);
		else
			SetMarkupText(text, symbolateType);
	}

	public override void IncrementReferences(MpsContext context) {
		base.IncrementReferences(context);
		_textContent?.IncrementReferences(context.MediaManager, GetRefPath());
	}

	/// <summary>Pseudoproperty for setting MarkedUpText.</summary>
	/// <param name="text">The markup text</param>
	public void SetMarkupText(string text) {
		SetMarkupText(text, SymbolateType.Default);
	}

	/// <summary>Pseudoproperty for setting MarkedUpText, and overriding default symbolation.</summary>
	/// <param name="text">The markup text</param>
	/// <param name="symbolateType">Always = regardless of settings, default = only if the label symbolates,
	/// and then labels with buttons will NOT be symbolated.</param>
	public void SetMarkupText(string text, SymbolateType symbolateType) {
		// Before content exists, setting text is silently ignored.
		if (_textContent == null) return;
		_textContent.Clear();
		bool dummy;
		bool forceSymbolate = false;
		// AlwaysSymbolate is put back after the insert, so the Never case only suppresses
		// symbolation for this one call and does not change the label's mode.
		var originalAlways = _textContent.AlwaysSymbolate;
		if (symbolateType == SymbolateType.Always)
			forceSymbolate = true;
		else if (symbolateType == SymbolateType.Default && Symbolate) {
			// Under Default, text containing a button is not symbolated, since SymbolateAll would
			// flatten the content to plain text and rebuild it.
			if (!TextContent.ContainsButton(text))
				forceSymbolate = true;
		} else if (symbolateType == SymbolateType.Never)
			_textContent.AlwaysSymbolate = false;
		// Text is inserted first and SymbolateAll runs afterwards, because SymbolateAll reads the
		// inserted text back as plain text and replaces it with symbol buttons.
		_textContent.InsertText(text, null, out dummy);
		if (forceSymbolate)
			SymbolateAll();
		_textContent.AlwaysSymbolate = originalAlways;
		// StartLine and EndLine point into the content's line list, so they must be refetched
		// after every rebuild of the content or they refer to discarded lines.
		StartLine = _textContent.GetFirstLine();
		EndLine = _textContent.GetLastVisibleLine(StartLine);
		if (_autoGrow != AutogrowLabel.None)
			RecalculateBoundingBox();
		Invalidate();
	}
	#region Copy/Clone/Load/Save

	/// <summary>
	/// Do the main work for the Copy() or Clone() method.
	/// Copy a source label to a destination label.
	/// </summary>
	/// <param name="sourceAtom">The atom to copy or clone.</param>
	/// <param name="isCopy">True if we should do an absolute copy; false if we should mark objects as clones.</param>
	/// <param name="fullCopy">If isCopy is true, this parameter is used to determine if we are doing a full copy 
	/// (copying ids and copying all pages) or just a single page copy.</param>
	protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy) {
		Label sourceLabel = sourceAtom as Label;
		if (sourceLabel == null) return;
		base.CopyOrClone(sourceAtom, isCopy, fullCopy);
		// The old content is disposed before it is replaced by a clone of the source. The clone is
		// then given this label as owner, so layout callbacks reach this label and not the source.
		if (_textContent != null)
			_textContent.Dispose();
		_textContent = sourceLabel._textContent.Clone() as TextContent;
		_textContent.Owner = this;
		_autoGrow = sourceLabel.AutoGrow;
		_selectionType = sourceLabel._selectionType;
		StartLine = _textContent.GetFirstLine();
		EndLine = _textContent.GetLastVisibleLine(StartLine);
		_labelSymbolMode = sourceLabel.SymbolMode;
		_globalSymbolateSetting = sourceLabel._globalSymbolateSetting;
		_symbolateLocation = sourceLabel.SymbolateLoc;
		_symbolateSameWidth = sourceLabel.SymbolateAllSameWidth;
		_symbolateSymHt = sourceLabel.SymbolateHgt;
		_symbolateWhat = sourceLabel._symbolateWhat;
		// The word list is copied, not shared, so editing one label's list does not change the
		// other.
		_symbolateWordList = SymbolateProperties.CopySymbolateWords(sourceLabel._symbolateWordList);
	}

	public override bool Load(XPathNavigator node, bool bDisplay) {
		string text = null;
		string quickText = null;
		FontDescr defaultFontDescr = null;
		XPathNodeIterator childList = node.SelectChildren(XPathNodeType.Element);
		bool hasQuickTextFormat = false;
		TextFormatting quickTextFormat = null;
		// Children can appear in any order. Later settings override earlier ones, for example a
		// later symbolMode overrides the legacy symbolate element.
		while (childList.MoveNext()) {
			if (String.Equals(childList.Current.Name, "quickText", StringComparison.OrdinalIgnoreCase))
				quickText = childList.Current.GetAttribute(XmlAttr_Value, String.Empty);
			else if (String.Equals(childList.Current.Name, "quickTextFormat", StringComparison.OrdinalIgnoreCase)) {
				hasQuickTextFormat = true;
				quickTextFormat = TextFormatting.Load(childList.Current);
			} else if (String.Equals(childList.Current.Name, XmlAttr_Text, StringComparison.OrdinalIgnoreCase))
				text = childList.Current.GetAttribute(XmlAttr_Value, String.Empty);
			else if (String.Equals(childList.Current.Name, "autoGrow", StringComparison.OrdinalIgnoreCase)) {
				// <OBSOLETE OpenBoard="20.6" LaunchPad="68.6">
				if (TextConverter.Bool(childList.Current.GetAttribute(XmlAttr_Value, String.Empty), false))
					_autoGrow = AutogrowLabel.Both;
				else
					_autoGrow = AutogrowLabel.None;
				// </OBSOLETE>
			} else if (String.Equals(childList.Current.Name, "autoGrowLabel", StringComparison.OrdinalIgnoreCase))
				_autoGrow = (AutogrowLabel)TextConverter.Enum(typeof(AutogrowLabel), childList.Current.GetAttribute(XmlAttr_Value, String.Empty), AutogrowLabel.None);
			else if (String.Equals(childList.Current.Name, "symbolate", StringComparison.OrdinalIgnoreCase)) {
				// <OBSOLETE OpenBoard="25" LaunchPad="75">
				string val = childList.Current.GetAttribute(XmlAttr_Value, String.Empty);
				// The legacy symbolate value matches only the exact strings "False" and "True".
				// Any other value leaves the mode unchanged.
				if (val == "False") _labelSymbolMode = SymbolMode.Off;
				else if (val == "True") _labelSymbolMode = SymbolMode.On;
				// </OBSOLETE>
			} else if (String.Equals(childList.Current.Name, "symbolMode", StringComparison.OrdinalIgnoreCase))
				_labelSymbolMode = (SymbolMode)TextConverter.Enum(typeof(SymbolMode), childList.Current.GetAttribute(XmlAttr_Value, String.Empty), SymbolMode.Off);
			else if (String.Equals(childList.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				base.Load(childList.Current, bDisplay);
			else if (String.Equals(childList.Current.Name, "SelectionType", StringComparison.OrdinalIgnoreCase))
				SelectionType = (AtomCommandType)TextConverter.Enum(typeof(AtomCommandType), childList.Current.GetAttribute(XmlAttr_Value, String.Empty), AtomCommandType.None);
			else if (String.Equals(childList.Current.Name, "symbolateLocation", StringComparison.OrdinalIgnoreCase))
				SymbolateLoc = (SymbolateLocation)TextConverter.Enum(typeof(SymbolateLocation), childList.Current.GetAttribute(XmlAttr_Value, String.Empty), SymbolateLocation.OnTop);
			else if (String.Equals(childList.Current.Name, "symbolateHeight", StringComparison.OrdinalIgnoreCase))
				SymbolateHgt = TextConverter.Int(childList.Current.GetAttribute(XmlAttr_Value, String.Empty), 0);
			else if (String.Equals(childList.Current.Name, "symbolateSameWidth", StringComparison.OrdinalIgnoreCase))
				_symbolateSameWidth = TextConverter.Bool(childList.Current.GetAttribute(XmlAttr_Value, String.Empty), false);
			else if (String.Equals(childList.Current.Name, "symbolateWhat", StringComparison.OrdinalIgnoreCase)) {
				string tempWhat = childList.Current.GetAttribute(XmlAttr_Value, String.Empty);
				// The name is checked before conversion, so an unknown value keeps the current
				// setting instead of falling back to All.
				if (Enum.IsDefined(typeof(SymbolateWordType), tempWhat))
					SymbolateWhat = (SymbolateWordType)TextConverter.Enum(typeof(SymbolateWordType), tempWhat, SymbolateWordType.All);
			} else if (String.Equals(childList.Current.Name, "symbolateWords", StringComparison.OrdinalIgnoreCase)) {
				string val = childList.Current.GetAttribute(XmlAttr_Value, String.Empty);
				if (String.IsNullOrEmpty(val))
					SymbolateWords = null;
				else {
					string[] parts = val.Split('|');
					if (parts != null) {
						SymbolateWords = new List<string>();
						for (int i = 0; i < parts.Length; i++)
							SymbolateWords.Add(parts[i].Trim());
					}
				}
			} else if (String.Equals(childList.Current.Name, "baseTextFormatting", StringComparison.OrdinalIgnoreCase))
				defaultFontDescr = FontDescr.SafelyParse(childList.Current.GetAttribute(XmlAttr_Value, String.Empty), "Veranda");
		}
		// The saved baseTextFormatting font replaces the theme font only when present. The rest of
		// the theme formatting is kept.
		var tf = GetBaseTextFormatting();
		if (defaultFontDescr != null)
			tf.FontDescr = defaultFontDescr;
		// Full markup text takes priority over quickText. Save writes both, and quickText is used
		// only when the markup text is empty.
		if (!string.IsNullOrEmpty(text)) {
			if (_textContent == null)
				_textContent = new TextContent(this, "", _boundingBox.Width, _boundingBox.Height, tf, new ParaFormatting(1, 1, HorizontalJust.Left, 0), VerticalJust.Top);
			ResizeContent();
			// Always true here, because the enclosing check already rejects null or empty text.
			if (text != null) { // Process the text for {} markup commands
				bool textTruncated;
				_textContent.InsertText(text, null, out textTruncated);
				StartLine = _textContent.GetFirstLine();
				EndLine = _textContent.GetLastVisibleLine(StartLine);
			}
		} else if (!string.IsNullOrEmpty(quickText)) {
			if (hasQuickTextFormat)
				_textContent = new TextContent(this, _boundingBox.Width, _boundingBox.Height, quickText, tf, quickTextFormat);
			else
				_textContent = new TextContent(this, _boundingBox.Width, _boundingBox.Height, quickText, tf, tf);
			// QuickText content is a single paragraph and line, so the visible range is that one
			// line.
			StartLine = _textContent.Paragraphs[0].Lines[0];
			EndLine = StartLine;
		} else if (_textContent == null) {
			_textContent = new TextContent(this, "", _boundingBox.Width, _boundingBox.Height, tf,
			                               new ParaFormatting(1, 1, HorizontalJust.Left, 0), VerticalJust.Top);
			ResizeContent();
		}

		// This runs after every load path, so each two-chunk line ending in an end-of-paragraph
		// chunk takes the formatting of the chunk before it.
		PatchFinalFont();

		return true;
	}

	/// <summary>
	/// Previous versions had a paragraph-finishing eop that used the font of the last chunk on the line.
	/// In symbolated objects, the last line is often empty and the default Paragraph EOP chunk does have
	/// correct font info (which matters when clicking thru beyond the last pair of an empty line), hence
	/// in this situation we go back and fix the eop on the parastart in the last-created believable chunk.
	/// (Is there a better way?  Following eops...)
	/// Must recurse cause we only see the last paragraph.  What a royal pain.
	/// </summary>
	private void PatchFinalFont() {
		foreach (var para in _textContent.Paragraphs)
		foreach (var line in para.Lines)
			if (line.Chunks.Count == 2) {
				var c0 = line.NthChunk(0);
				var c1 = line.NthChunk(1);
				if (c1 is EndOfParaChunk && c0.TextFormat != c1.TextFormat)
					c1.TextFormat = c0.TextFormat;
			}
	}

	/// <summary>
	/// Get the text format attributes for this label
	/// </summary>
	/// <returns>Text format attributes</returns>
	private TextFormatting GetBaseTextFormatting() {
		var helper = GetThemePropHelper();
		// The result from the theme helper is used without further checks.
		if (helper != null) // fonts are never "not set"
			return helper.GetTextFormatting();
		
		// No theme? Just use default font
		return base.GetTextFormattingStyle();
	}

	public override TextFormatting GetTextFormattingStyle() {
		if (_textContent == null)
			return GetBaseTextFormatting();
		// The style reported is the formatting at the first text position, not a label-wide value.
		return _textContent.TextFormatAt(_textContent.StartPositionOf());
	}
	public override void Save(XmlWriter outputWriter) {
		outputWriter.WriteStartElement(XmlNode_Object);
		outputWriter.WriteAttributeString("version", _currentVersion);
		outputWriter.WriteAttributeString(XmlNode_Name, this.Name);

		outputWriter.WriteStartElement(XmlAttr_Text);
		// The markup is saved without the base style. The base font is written separately under
		// baseTextFormatting.
		outputWriter.WriteAttributeString(XmlAttr_Value, _textContent.GetMarkUpMinusBaseStyle());
		outputWriter.WriteEndElement();
		// The base format is captured before saving and restored at the end, so it is unchanged
		// after Save even if writing quickText changes it.
		TextFormatting baseTF = _textContent.BaseTextFormat;
		// quickText is written in addition to the full text and not in place of it. Load prefers
		// the full text whenever it is not empty.
		if (_textContent.CanSaveAsQuickText()) {
			outputWriter.WriteStartElement("quickText");
			outputWriter.WriteAttributeString(XmlAttr_Value, _textContent.MakeQuickText());
			outputWriter.WriteEndElement();
			outputWriter.WriteStartElement("quickTextFormat");
			_textContent.TextFormatAt(_textContent.StartPositionOf()).Save(outputWriter);
			outputWriter.WriteEndElement();
		}
		
		outputWriter.WriteStartElement("autoGrowLabel");
		outputWriter.WriteAttributeString(XmlAttr_Value, _autoGrow.ToString());
		outputWriter.WriteEndElement();

		outputWriter.WriteStartElement("symbolMode");
		outputWriter.WriteAttributeString(XmlAttr_Value, _labelSymbolMode.ToString());
		outputWriter.WriteEndElement();
		outputWriter.WriteStartElement("SelectionType");
		outputWriter.WriteAttributeString(XmlAttr_Value, _selectionType.ToString());
		outputWriter.WriteEndElement();
		outputWriter.WriteStartElement("symbolateLocation");
		outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateLoc.ToString());
		outputWriter.WriteEndElement();
		outputWriter.WriteStartElement("symbolateHeight");
		outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateHgt.ToString());
		outputWriter.WriteEndElement();
		outputWriter.WriteStartElement("symbolateWhat");
		outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateWhat.ToString());
		outputWriter.WriteEndElement();
		outputWriter.WriteStartElement("symbolateWords");
		outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateProperties.SymbolateWordsString(SymbolateWords));
		outputWriter.WriteEndElement();
		outputWriter.WriteStartElement("symbolateSameWidth");
		outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateAllSameWidth.ToString());
		outputWriter.WriteEndElement();

		outputWriter.WriteStartElement("baseTextFormatting");
		outputWriter.WriteAttributeString(XmlAttr_Value, baseTF.FontDescr.ToString());
		outputWriter.WriteEndElement();
		
		base.Save(outputWriter);
		outputWriter.WriteEndElement();
		_textContent.BaseTextFormat = baseTF;
	}
	#endregion

	public override bool ContainsLocalPoint(System.Drawing.Point point) {
		if (!base.ContainsLocalPoint(point))		// see if we are in the bouding rect.
			return false;
		// Outside Build mode, a hit anywhere in the bounding rect counts. In Build mode a
		// Content-selection label only counts hits on its text.
		if (Mode != ApplicationMode.Design)
			return true; // Hide we just did the bounding rect detection, there is more to do.
		return _selectionType != AtomCommandType.Content || PointInText(point);		// see if we are clicking in the text
	}
	public override void OnMouseUp(MouseEventArgs e) {
		if (_selectionType == AtomCommandType.None)
			return;
		// Rectangle selection fires on any mouse-up that reaches the label. Content selection
		// fires only over the text's padded extent.
		if (_selectionType == AtomCommandType.Rectangle ||
			(_selectionType == AtomCommandType.Content && PointInText(new Point(e.X, e.Y))))
			HandleEvent(ScriptEventType.Selected);
	}
	public override void DiscoverExportDependencies(IExportDiscovery exportDiscovery) {
		// add the label.
		_textContent.DiscoverExportDependencies(exportDiscovery);
		base.DiscoverExportDependencies(exportDiscovery);
	}

	/// <summary>
	/// Resize the TextContent to conform to the bounding box - client rect size.
	/// </summary>
	public void ResizeContent() {
		if (_textContent == null) return;
		float wd, hgt;
		GetContentExtent(out wd, out hgt);
		_textContent.Resize(wd, hgt);
		StartLine = _textContent.GetFirstLine();
		EndLine = _textContent.GetLastVisibleLine(StartLine);
	}
	public void GetTextExtent(out float wd, out float hgt) {
		if (_textContent == null) { wd = hgt = 0; return; }
		_textContent.GetFullExtent(out wd, out hgt);
	}
	public Rectangle GetTextExtent() { return GetTextExtent(false); }
	public void GetContentExtent(out float wd, out float hgt) {
		// Autogrow dimensions lay the text out against the space left in the parent, not the
		// current box, so the text wraps only at the parent's edge.
		switch(_autoGrow) {
		case AutogrowLabel.Width:
			wd = MaxWidth();
			hgt = _boundingBox.Height;
			break;
		case AutogrowLabel.Height:
			wd = _boundingBox.Width;
			hgt = MaxHeight();
			break;
		case AutogrowLabel.Both:
			wd = MaxWidth();
			hgt = MaxHeight();
			break;
		default:
			wd = _boundingBox.Width;
			hgt = _boundingBox.Height;
			break;
		}
	}
	private int MaxWidth() {
		if (Parent == null)
			return noBoundingBoxWd;
		// The space left is measured from the label's left edge to the parent client width. This
		// can be zero or negative when the label sits past the edge.
		return Parent.ClientRect.Width - BoundingBox.X;
	}
	private int MaxHeight() {
		if (Parent == null)
			return noBoundingBoxHgt;
		return Parent.ClientRect.Height - BoundingBox.Y;
	}

	public Button SymbolateButton { get => _symbolateButton; set => _symbolateButton = value; }
	public bool HasContent() {
		if (_textContent == null) return false;
		string text = _textContent.GetText(null, null, GetTextType.TextMarkup, false,
			includeCode: true, includeSpeech: true);
		// A label holding only markup with no visible characters still counts as having content if
		// the markup string is not empty.
		return text != null && text.Length > 0;
	}

	/// <summary>
	/// If we are auto-growing, the bounding box will be recalculated based on the
	/// text extents and the autogrow setting.
	/// </summary>
	private void RecalculateBoundingBox() {
		float w, h;
		// The text extent is measured only when autogrowing. Otherwise both dimensions keep the
		// current box size.
		if (_autoGrow != AutogrowLabel.None)
			_textContent.GetFullExtent(out w, out h);
		else
			w = h = 0;
		if (_autoGrow == AutogrowLabel.Both || _autoGrow == AutogrowLabel.Width)
			w = Math.Min(w, MaxWidth());
		else
			w = _boundingBox.Width;
		if (_autoGrow == AutogrowLabel.Both || _autoGrow == AutogrowLabel.Height)
			h = Math.Min(h, MaxHeight());
		else
			h = _boundingBox.Height;
		// Rounds half up: a 41.5 extent becomes 42 pixels.
		BoundingBox = new Rectangle(_boundingBox.X, _boundingBox.Y, (int)(w + 0.5), (int)(h + 0.5));
	}
	public override bool DoesTheTextFit(int inSoManyLines) {
		// A line limit of 0 or less disables the line-count check. The extent must still fit
		// within the box.
		if (inSoManyLines > 0 && _textContent.GetTotalLines() > inSoManyLines) return false;
		float wd, hgt;
		_textContent.GetFullExtent(out wd, out hgt);
		if (wd > _boundingBox.Width) return false;
		return (hgt <= _boundingBox.Height);
	}
	/// <summary>
	/// Force the chunks to recompute their code.  Subclasses will want to overide this.
	/// </summary>
	public override void RecomputeCode() { ExecuteCode(); }
	public void ExecuteCode() {
		// Code is executed, and the line range refreshed, only when the content contains code
		// chunks.
		if (_textContent.HasCode()) {
			bool somethingChanged;
			_textContent.ExecuteCode(out somethingChanged);
			StartLine = _textContent.GetFirstLine();
			EndLine = _textContent.GetLastVisibleLine(StartLine);
			Invalidate();
		}
	}
	
	/// <summary>
	/// Destroy any existing label editor.
	/// </summary>
	private void DisposeEditor() {
		if (_editor == null) return;
		// The handler is removed only when a symbolate button exists, which matches the condition
		// under which EditInPlace adds it.
		if (_symbolateButton != null) // remove handler for number of lines changing
			_editor.TextChanged -= LabelEditor_TextChanged;
		// The editor is detached from its parent before it is disposed.
		_editor.Parent = null;
		_editor.Dispose();
		_editor = null;
	}

	/// <summary>
	/// Just take us out of DesignMode outlining when the editor's present.
	/// </summary>
	protected override bool WantHiddenBorder => _editor == null;

	public override void ClientCursor(Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea) {
		if (bInDesignMode) {
			bInEditableArea = PointInText(p);
			if (bInEditableArea) {
				cursor = AtomCursors.IBeam;
				return;
			}
		}
		else {
			if (HasCapability(Capability.Selectable)) {
				cursor = AtomCursors.Hand;
				return;
			}
			base.ClientCursor(p, bInDesignMode, ref cursor, ref bInEditableArea);
		}
	}
	/// <summary>
	/// We can't rely on the theme to get this setting
	/// </summary>
	/// <returns>true if the label is allowed to edit itself in place</returns>
	public override bool CanExecute() {
		return CanExecute(false);
	}
	public override Atom EditInPlace(EditInPlaceCmd eCmd, Point p) {
		if (eCmd == EditInPlaceCmd.Start) {
			// Any leftover editor is removed before a new one is created, so at most one editor is
			// ever attached.
			DisposeEditor(); // just in case.
			// Without the following line, editing a text label doesn't highlight the text label itself.
			// The following line was somehow lost in the past merges. The following line
			// is required to highlight the text is reentered.
			_editor = new LabelEditor(_mainWindow, this);
			float wd, hgt;
			ContentChunk chunk;
			// Use parent space coordinates for weirdly placed labels within labels (e.g. new layout... chart-related).
			TextPosition pos = _editor.XYToPosition(p.X, p.Y, true, out chunk, out wd, out hgt);
			_editor.MoveTo(pos);
			// Get notified if the number of lines changes to that we can update the button size too
			if (_symbolateButton != null) {
				_editor.TextChanged += LabelEditor_TextChanged;
				_numEditorLines = _editor.NumberOfLines();
			}
			// The label stops drawing itself while the editor shows the text, so the text is not
			// painted twice.
			SuppressDraw = true;
			// Disable all ZOrder stuff so everything draws right
			// (Mainly makes popup markers always draw on top)
			IgnoreZOrderInDraw = true;
			// Capabilities are saved here and restored in FinishEditInPlace. Every Begin must
			// therefore be followed by a Finish or Cancel, or the label keeps no capabilities.
			_editInPlaceSaveCaps = Capabilities;
			// Disable most capabilities while editing, so we can't select a pop-up marker.
			Capabilities = Capability.None;
		} else	// Save or Cancel
			FinishEditInPlace(eCmd);

		return _editor;
	}
	private Capability _editInPlaceSaveCaps;

	internal void FinishEditInPlace(EditInPlaceCmd eCmd) {
		if (_editor == null) return;
		// Only Finish copies the edited markup back. Cancel discards it.
		if (eCmd == EditInPlaceCmd.Finish && _editor.TextContent != null)
			SetMarkupText(_editor.GetText(GetTextType.DocumentMarkup, true, true, true));
		_editor.EditInPlace(eCmd, Point.Empty);
		DisposeEditor();
		// SuppressDraw, the z-order override and the capabilities are restored only after the
		// editor is gone and focus has been reassigned.
		_mainWindow.DiscoverTextFocus();
		SuppressDraw = false;
		IgnoreZOrderInDraw = false;
		Capabilities = _editInPlaceSaveCaps;
	}
	private void LabelEditor_TextChanged(object pSender) {
		// Resize the _symbolateButton if the number of lines changes.
		int numLines = _editor.NumberOfLines();
		// Only a change in line count resizes the button. Edits within a line do not.
		if (_numEditorLines == numLines) return;
		_numEditorLines = numLines;
		float wd, hgt;
		_editor.TextContent.GetFullExtent(out wd, out hgt);
		_suppressResizingContent = true;
		_symbolateButton.ResizeDuringSymbolate(hgt); // Width is not readjusted at this time.
		Visible = false;
		SuppressDraw = true;
		_suppressResizingContent = false;
	}
	public override void OnDragEnter(DragEventArgs e) {
		IDataObjectHelper data = e.Data;
		e.Effect = _mainWindow.InSystemDialog() || !data.HasText() ? DragDropEffects.None : DragDropEffects.Copy;
	}
	public override void OnDragDrop(DragEventArgs e) {
		// Drops are ignored while a system dialog is open, which matches OnDragEnter refusing the
		// drop.
		if (_mainWindow.InSystemDialog()) return;
		Page page = this.PageOf();
		if (page == null) return;
		MainWindowHost.OnPrePageEdit(page, "Drag & Drop");
		// Empty dropped text returns after OnPrePageEdit without a matching OnPostPageEdit call.
		string text = e.Data.GetTextContent();
		if (text == null || text.Length == 0)
			return;
		SetText(text, isUserText: true, SymbolateType.Default);
		MainWindowHost.OnPostPageEdit(page, "Drag & Drop");
	}
	public bool ParentPointInText(Point p) {
		// Converts a parent-space point to label space before the hit test.
		p.X -= this.BoundingBox.X;
		p.Y -= this.BoundingBox.Y;
		return PointInText(p);
	}
	private Rectangle GetTextExtent(bool forSelect) {
		if (_textContent == null) return new Rectangle();
		Rectangle cr = ClientRect;
		float wd, hgt;
		_textContent.GetFullExtent(out wd, out hgt);
		int tmpWd = (int)(wd + 0.5), tmpHgt = (int)(hgt + 0.5);
		if (forSelect) {
			// This code should not be used on selecting and deselecting the text
			// of a label. Therefore, the MouseOver event will be triggered based on a larger area.
			// This change unifies the Mouse-Over experience for Labels and Message Boxes.
			// Reverting this modification requires changing this code AND the associated code in
			// MessageControl.SelectionDragSelect and Label.SelectionDeselect. Otherwise
			// strange effects can happen.
			tmpWd += 4; // minimum width, if editing
			// Widens the hit area by 4 pixels with a 10-pixel minimum, so an empty or very short
			// label can still be clicked. Example: an extent of 3 becomes 7 and is then raised to
			// 10.
			if (tmpWd < 10) tmpWd = 10;
			if (cr.Width < 10) cr.Width = 10;
		}

		// Left/Top alignment is handled via the paint.
		if (tmpHgt < cr.Height) {
			VerticalJust just = _textContent.VJust;
			if (just == VerticalJust.Center)
				cr.Y = cr.Y + (cr.Height - tmpHgt) / 2;
			else if (just == VerticalJust.Bottom)
				cr.Y = cr.Y + (cr.Height - tmpHgt);
			cr.Height = tmpHgt;
		}
		if (tmpWd < cr.Width) {
			HorizontalJust just = _textContent.HorzJust;
			if (just == HorizontalJust.Center)
				cr.X = cr.X + (cr.Width - tmpWd) / 2;
			else if (just == HorizontalJust.Right)
				cr.X = cr.X + (cr.Width - tmpWd);
			cr.Width = tmpWd;
		}
		return cr;
	}
	/// <summary>
	/// Hit tests always use the padded selection extent.
	/// </summary>
	private bool PointInText(Point p) { return GetTextExtent(true).Contains(p); }

	#region IDisposable Members and Destructor
	private bool _disposed = false;
	protected override void Dispose(bool disposing) {
		// The base is disposed first. The _disposed flag makes later calls do nothing.
		base.Dispose(disposing);
		if (!_disposed)	{
			if (disposing)	{
				if (_textContent != null) {
					_textContent.Dispose();
					_textContent = null;
				}
				if (_editor != null) {
					_editor.Dispose();
					_editor = null;
				}
				// The settings tracker is removed only on explicit disposal.
				LWDataManager.Settings.RemoveSettingsChangeTracker(this);
			}
			_disposed = true;
		}
	}
	#endregion

	public override void ParentSubClassIdChanged() {
		if (_textContent != null)
			ResetTextFormatting(GetBaseTextFormatting());
		base.ParentSubClassIdChanged();
		Invalidate();
	}

	private void ResetTextFormatting(TextFormatting format) {
		int paraNum = 0, posInPara = 0;
		// The paragraph and offset of the first visible line are recorded, so the scroll position
		// survives a reflow under the new base format.
		if (StartLine != null) {
			TextPosition pos1 = StartLine.StartPositionOf();
			_textContent.PositionToParaOffset(pos1, out var _, out posInPara);
			paraNum = pos1.ParaIdx;
		}
		// try and preserve everything except the base textformat
		_textContent.ResetBaseTextFormatting(format);
		if (StartLine == null)
			StartLine = _textContent.GetFirstLine();
		else {
			TextPosition startHereAgain = TextContent.ParaOffsetToPosition(_textContent.NthParagraph(paraNum), posInPara);
			// Falls back to the first line if the old offset no longer maps to a line.
			StartLine = _textContent.LineFromPosition(startHereAgain) ?? _textContent.GetFirstLine();
		}
		EndLine = _textContent.GetLastVisibleLine(StartLine);
	}

	// true if absolutely no line has any chunks other than the immortal EOP chunk.
	// (does not let images hide in the blank line!).
	public bool IsBlank() {
		TextLine line = TextContent?.GetFirstLine();
		// Blank means one line holding at most the end-of-paragraph chunk. A single image on that
		// line makes the label not blank.
		return line != null && line == TextContent?.GetLastLine() &&
			(line.Chunks.Count == 0 || (line.Chunks.Count == 1 && line.Chunks[0] is EndOfParaChunk));
	}

	public override string ToString() => $"{GetType().Name} ({Name}) \"{_textContent}\"";

	#region Symbol highlighting
	private static Color WordHighlightColor = Color.Yellow;

	/// <summary>
	/// Begin reading the text to the user and highlight the words as it goes along.
	/// </summary>
	/// <param name="hType">None = no highlighting, or type of highlighting to use</param>
	/// <param name="highlightStyle1">when hType requires a style, use this</param>
	/// <param name="highlightColor1">when style requires a color, use this</param>
	/// <param name="highlightStyle2">when hType requires alt style, use this</param>
	/// <param name="highlightColor2">when alt style requires color, use this</param>
	public override void ReadAndHighlightYourText(TTSHighlightType hType, TTSRangeHighlightType highlightStyle1,
	                                              Color highlightColor1, TTSRangeHighlightType highlightStyle2, Color highlightColor2,
	                                              SoundFinishedCallback finishedCallback) {
		string text = _textContent.GetSpeakingText(null, null);
		// ClearHighlights also creates the list. AddToHighlights depends on it not being null, so
		// this must come before speech starts.
		ClearHighlights();
		if (hType == TTSHighlightType.None)
			MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, text, false, null, finishedCallback);
		else {
			var info = new TTSBookmarkInfo(hType, highlightStyle1, highlightColor1, highlightStyle2, highlightColor2, HighlightCallback);
			MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, text, false, info, finishedCallback);
		}
	}

	/// <summary>
	/// Callback method called from SoundManager when a bookmark has played (the bookmarks are located between each word).
	/// </summary>
	/// <param name="type">One of: Start, Continue or Finish text speech.</param>
	/// <param name="bookmark">The bookmark just played.</param>
	/// <param name="info">Highlighting information.</param>
	private void HighlightCallback(TTSBookmarkCallbackType type, string bookmark, TTSBookmarkInfo info) {
		// Callbacks can arrive after the label is disposed, when TextContent is already null.
		if (_textContent == null) return; // Cancel things if the page has been unloaded.
		if (type == TTSBookmarkCallbackType.Start) {
			_currentWordPos = _textContent.StartPositionOf();
			_currentWordEnd = null;
			_symbolChunk = null;
		} else if (type == TTSBookmarkCallbackType.ReachedBookmark) {
			ClearHighlights();

			// If no word end has been specified yet, the current word is highlighted).
			// The last bookmark coming up will be about to play the next word.
			// Set to the end of the second last bookmark and find the word end here.
			if (_currentWordEnd != null) {
				_currentWordPos = _textContent.NextPosition(_currentWordEnd);
				_currentWordEnd = null;
			}

			// We could get more callbacks after the label is destroyed and we shouldn't try and
			// worry to try to do anything when there isn't anything to do.
			if (_currentWordPos == null) return;

			// Move to start on word to fix any missing letters when starting to highlight a word after speech
			// has already started - i.e. apostrophes
			_currentWordPos = _textContent.MoveToStartOfWord(_currentWordPos, true);
			if (_currentWordPos != null) {
				switch (info.Type) {
				case TTSHighlightType.Word: {
					if ((_currentWordEnd = _textContent.FindWordEnd(_currentWordPos, true)) == null)
						return;
					AddToHighlights(_currentWordPos, _currentWordEnd, info.Style1, info.Color1);
					_currentWordEnd = _textContent.NextPosition(_currentWordEnd);
					break;
				}

				case TTSHighlightType.Sentence: {
					TextPosition start, end;
					_textContent.SentenceBoundaryFromPosition(_currentWordPos, out start, out end);
					AddToHighlights(start, end, info.Style1, info.Color1);
					_currentWordEnd = _textContent.FindWordEnd(_currentWordPos, true);
					break;
				}

				case TTSHighlightType.SentenceAndWord: {
					// Sentence first (so that it appears behind word).
					TextPosition start, end;
					_textContent.SentenceBoundaryFromPosition(_currentWordPos, out start, out end);
					if (start != null && end != null)
						AddToHighlights(start, end, info.Style2, info.Color2);
					// Word second for on top.
					if ((_currentWordEnd = _textContent.FindWordEnd(_currentWordPos, true)) != null)
						AddToHighlights(_currentWordPos, _currentWordEnd, info.Style1, info.Color1);
					break;
				}

				case TTSHighlightType.Symbols: {
					// Get symbol image to highlight.
					var tmpChunk = _textContent.ChunkFromPosition(_currentWordPos) as SymButtonChunk;
					// Only one symbol is highlighted at a time. The previous one is switched off
					// when the word changes.
					if (_symbolChunk != null && _symbolChunk != tmpChunk)
						_symbolChunk.HighlightSymbol = false;
					_symbolChunk = tmpChunk;
					if (_symbolChunk != null)
						_symbolChunk.HighlightSymbol = true;

					_currentWordEnd = _textContent.FindWordEnd(_currentWordPos, true);
					break;
				}
				}
			}
			Invalidate();
		} else if (type == TTSBookmarkCallbackType.Finish) {
			if (_symbolChunk != null) {
				_symbolChunk.HighlightSymbol = false;
				_symbolChunk = null;
			}

			// Finish sets the list to null rather than clearing it. The next read recreates it
			// through ClearHighlights.
			_highlights = null;
			Invalidate();
		}
	}

	public void ClearHighlights() {
		if (_highlights == null)
			_highlights = new();
		else
			_highlights.Clear();
	}

	public void AddToHighlights(TextPosition startPos, TextPosition endPos, TTSRangeHighlightType hiType, Color color) {
		_highlights.Add(new TextHighlightRange(hiType, startPos, endPos, color));
	}
	#endregion

	#region Symbolate stuff
	private bool _globalSymbolateSetting;
	private SymbolMode _labelSymbolMode;
	private SymbolateLocation _symbolateLocation;
	private bool _symbolateSameWidth;
	private List<string> _symbolateWordList;
	private SymbolateWordType _symbolateWhat;

	/// <summary>
	/// Any mode value other than On, Off and Defer is treated as symbolated.
	/// </summary>
	public bool Symbolate => _labelSymbolMode switch {
		SymbolMode.On => true,
		SymbolMode.Off => false,
		SymbolMode.Defer => _globalSymbolateSetting,
		_ => true,
	};

	/// <summary>
	/// Replace the text with symbol buttons: a single button if the whole text has a symbol,
	/// otherwise one button for each chunk of the text.
	/// </summary>
	public void SymbolateAll() {
		// The text is read before Clear, because symbolating rebuilds everything from plain text
		// and loses inline formatting.
		string text = GetText(GetTextType.Plain, includeFormatting: false, false, false);
		_textContent.Clear();
		// The media manager is passed only in Build mode. Other modes look symbols up without one.
		SymbolReference symbol = (Mode == ApplicationMode.Design)
			? LWDataManager.GetBestSymbolRef(text, SymbolateWhat, SymbolateWords, MainWindow.MediaManager)
			: LWDataManager.GetBestSymbolRef(text, SymbolateWhat, SymbolateWords, null);
		// If the whole text matches one symbol, the result is a single button. Otherwise each
		// chunk gets its own button.
		if (symbol != null)
			_textContent.InsertSymButton(text, symbol, SymbolateHgt, _textContent.EndPositionOf(), null, null);
		else {
			string chunk;
			bool chunkFlag;
			while (TextContent.GetTextChunk(ref text, out chunk, out chunkFlag)) {
				if (chunk == null) continue;
				// Chunks with newlines are inserted as paragraph markup, not as symbols.
				if (chunk.Contains('\n')) {
					// Line breaks become paragraph breaks.
					bool textTruncated;
					_textContent.InsertText(chunk.Replace("\n", "{:p}"), _textContent.EndPositionOf(), out textTruncated);
				} else {
					symbol = (Mode == ApplicationMode.Design)
						? LWDataManager.GetBestSymbolRef(chunk, SymbolateWhat, SymbolateWords, MainWindow.MediaManager)
						: LWDataManager.GetBestSymbolRef(chunk, SymbolateWhat, SymbolateWords, null);
					_textContent.InsertSymButton(chunk, symbol, SymbolateHgt, _textContent.EndPositionOf(), null, null);
				}
			}
		}
		StartLine = _textContent.GetFirstLine();
		EndLine = _textContent.GetLastVisibleLine(StartLine);
		Invalidate();
	}

	public void DesymbolateAll() {
		string text = GetText(GetTextType.Plain, includeFormatting: false, false, false);
		// Desymbolating resets the text from plain text, which drops any symbol buttons and inline
		// formatting.
		Text = text;
	}

	private void HandleGlobalSymbolateSettingChange() {
		_globalSymbolateSetting = LWDataManager.Settings.GetBoolean("MsgWndUseSymbols", false);
		// Only Defer labels follow the global switch. On and Off labels keep their own setting.
		if (_labelSymbolMode == SymbolMode.Defer && _textContent != null) {
			_textContent.AlwaysSymbolate = _globalSymbolateSetting;
			if (_globalSymbolateSetting)
				DoSymbolateAll(false);
			else
				DoDesymbolateAll(false);
		}
	}

	public void Handle(UserSettingsChangedMessage message) {
		if (message.Changes.ContainsKey("MsgWndUseSymbols") && SymbolMode == SymbolMode.Defer)
			HandleGlobalSymbolateSettingChange();
	}

	public override void DoSymbolateAll(bool changeMode) {
		if (changeMode)
			SymbolMode = SymbolMode.On;
		SymbolateAll();
	}

	public override void DoDesymbolateAll(bool changeMode) {
		if (changeMode)
			SymbolMode = SymbolMode.Off;
		DesymbolateAll();
	}

	public SymbolMode SymbolMode {
		get => _labelSymbolMode;
		set {
			_labelSymbolMode = value;
			if (_textContent != null) {
				// Symbolating raises line and paragraph leading to 4/5 of the first line's height.
				// Example: a 30.4 line height gives 24. Turning it off sets the leading to 1.
				_textContent.AlwaysSymbolate = Symbolate;
				if (Symbolate) {
					// Symbolate: Make sure line spacing is big enough for symbolation
					int leading = SymbolateLeading;
					_textContent.SetLineLeading(null, null, leading);
					// Preserve leading between paragraphs when label is symbolated
					_textContent.SetParaLeading(null, null, leading);
					SymbolateAll();
				} else {
					// De-symbolate: Switch back to 120% line spacing
					_textContent.SetLineLeading(null, null, 1);
					// Preserve leading between paragraphs when label is symbolated
					_textContent.SetParaLeading(null, null, 1);
					DesymbolateAll();
				}
			}
		}
	}

	/// <summary>
	/// Before content exists, the leading is 20.
	/// </summary>
	private int SymbolateLeading => (_textContent == null) ? 20 :
		(int)(_textContent.GetFirstLine().GetHeight() + 0.5f) * 4 / 5;
	public int SymbolateHgt {
		get => _symbolateSymHt;
		set {
			_symbolateSymHt = value;
			Resymbolate(false);
		}
	}
	public SymbolateLocation SymbolateLoc {
		get => _symbolateLocation;
		set {
			_symbolateLocation = value;
			Resymbolate(false);
		}
	}
	public bool SymbolateAllSameWidth {
		get => _symbolateSameWidth;
		set {
			_symbolateSameWidth = value;
			Resymbolate(false);
		}
	}

	public SymbolateWordType SymbolateWhat {
		get => _symbolateWhat;
		set {
			_symbolateWhat = value;
			// Changing which words get symbols means fetching symbols again. Height, location and
			// width changes only re-lay the existing buttons.
			Resymbolate(true);
		}
	}

	/// <summary>
	/// List of strings to match when finding symbols.
	/// </summary>
	public List<string> SymbolateWords {
		get => _symbolateWordList;
		set {
			_symbolateWordList = value;
			// A new word list triggers a refetch only when the current mode uses the list.
			if (SymbolateWhat == SymbolateWordType.WordsOnList || SymbolateWhat == SymbolateWordType.WordsNotOnList)
				Resymbolate(true);
		}
	}

	public override int PropertySymbolateHgt { get => SymbolateHgt; set => SymbolateHgt = value; }
	/// <summary>
	/// Pseudoproperty for editing Symbolate properties.
	/// </summary>
	public SymbolateProperties SymbolateProps {
		get => new SymbolateProperties(this);
		set {
			// The change is compared before the fields are overwritten, because DoSymbolsChange
			// reads the old values.
			bool	changedSearchType = DoSymbolsChange(value);
			// The fields are set directly, so Resymbolate runs once and not once per property
			// setter.
			_symbolateSymHt = value.Height;
			_symbolateLocation = value.Location;
			_symbolateSameWidth = value.SymsAllSameWidth;
			_symbolateWordList = value.WordList;
			_symbolateWhat = value.SymbolateWhat;
			Resymbolate(changedSearchType);
		}
	}
	public override SymbolateLocation PropertySymbolateLoc {
		get => SymbolateLoc;
		set => SymbolateLoc = value;
	}
	public override SymbolateWordType PropertySymbolateWhat {
		get => SymbolateWhat;
		set => SymbolateWhat = value;
	}
	public override List<string> PropertySymbolateWords {
		get => SymbolateWords;
		set => SymbolateWords = value;
	}
	private bool DoSymbolsChange(SymbolateProperties props) {
		if (_symbolateWhat != props.SymbolateWhat) return true;
		if (_symbolateWhat != SymbolateWordType.WordsNotOnList && _symbolateWhat != SymbolateWordType.WordsOnList)
			return false;
		// now assume both 'WordsNotOnList and _symbolateWhat != SymbolateWords.WordsOnList and change is in wordlist
		if (_symbolateWordList == null) return props.WordList != null;
		if (props.WordList == null) return true;
		if (_symbolateWordList.Count != props.WordList.Count) return true;
		foreach (string str in _symbolateWordList)
			if (!props.WordList.Contains(str)) return true;
		return false;
	}
	private void Resymbolate(bool refetchSymbol) {
		if (_textContent != null) {
			_textContent.Resymbolate(refetchSymbol);
			StartLine = _textContent.GetFirstLine();
			EndLine = _textContent.GetLastVisibleLine(StartLine);
			Invalidate();
		}
	}
	#endregion
	#region Label-specific power user properties
	public override int PropertyLineLeading {
		get => (int)_textContent!.ParaFormatAt(_textContent.StartPositionOf()).LineLeading;
		set {
			// Line and paragraph leading are both set to the same value, across the whole content.
			_textContent!.SetLineLeading(null, null, value); // In first paragraph only?
			_textContent.SetParaLeading(null, null, value);
			UpdateFormat();
		}
	}
	#endregion
}
