/*
 * Implements a page element that pairs an optional picture symbol with up to two embedded text
 * labels and arranges them inside its box according to a SmartSymLayout. Content changes such as
 * text, symbol, font, padding, aspect and layout go through UpdateProp, which calls ReorgContent
 * and then repaints. ReorgContent splits the padded client area between the main label and the
 * symbol, and calls SetImageRect to compute the symbol's region, frame and image rectangles. The
 * label array mirrors the child list and is rebound by SetLabels after loading, copying and layout
 * updates. Multi-frame symbols hook the main window's animation tick, and hit testing in use mode
 * follows SelectionType, which also toggles the Selectable capability.
 */
namespace PelteMex.Atom
{
    using System;
    using System.Xml.XPath;
    using System.Drawing;

    using PelteMex.Core;
    using PelteMex.Themes;
    using PelteMex.Atom.Render;
    using PelteMex.LWData;
    using PelteMex.Interfaces;
    using CommonRefactor.Base.DataTypes;
    using System.Xml;
    using ProjectSys;
    using System.Collections.Generic;
    using System.Linq;
    using Brevity.XmlExtensions;
    using PelteMex.AtlasCore.Base.Input;
    using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
    using PelteMex.AtlasCore.NetStandard.Media;

    /// <summary>
    /// Most members expect slot 0 of _labels to hold a label; SetLabels, InitText and SetContent
    /// create it when it is missing.
    /// </summary>
    public class SmartSym : AtomOpen
    {
        /// <summary>
        /// Builds the element from a saved XML node; Load reads every setting and then binds the
        /// labels and lays out the content.
        /// </summary>
        public SmartSym(MainWindow mainWindow, XPathNavigator node, bool bDisplay) : this(mainWindow) { Load(node, bDisplay); }
        /// <summary>
        /// The other constructors all go through Init with one image source (a bitmap, a symbol
        /// reference, or neither) and either a ready label or plain text; InitText uses a supplied
        /// label in preference to text.
        /// </summary>
        public SmartSym(MainWindow mainWindow, Rectangle rect, IImage bitmap, string text, SmartSymLayout layout, TextFormatting formatting) : this(mainWindow) { Init(rect, null, bitmap, null, text, layout, formatting); }
        public SmartSym(MainWindow mainWindow, Rectangle rect, SymbolReference symbolRef, string text, SmartSymLayout layout, TextFormatting formatting) : this(mainWindow) { Init(rect, symbolRef, null, null, text, layout, formatting); }
        public SmartSym(MainWindow mainWindow, Rectangle rect, IImage bitmap, Label label, SmartSymLayout layout) : this(mainWindow) { Init(rect, null, bitmap, label, null, layout, null); }
        public SmartSym(MainWindow mainWindow, Rectangle rect, SymbolReference symbolRef, Label label, SmartSymLayout layout) : this(mainWindow) { Init(rect, symbolRef, null, label, null, layout, null); }
        public SmartSym(MainWindow mainWindow, Rectangle rect, Label label, SmartSymLayout layout, TextFormatting formatting) : this(mainWindow) { Init(rect, null, null, label, null, layout, formatting); }

        /// <summary>
        /// Base setup shared by every constructor: editing, moving, saving and sizing are granted,
        /// but not Selectable, which only a SelectionType other than None adds. The label array
        /// always has two slots, slot 0 for the main text and slot 1 for an optional second label.
        /// </summary>
        public SmartSym(MainWindow mainWindow) : base(mainWindow)
        {
            Capabilities = Capability.Editable | Capability.Modifiable | Capability.Movable | Capability.Saveable | Capability.Sizable;
            _labels = new Label[2];
        }

        /// <summary>
        /// Marks the cached live image stale so it is rebuilt; only SetLiveImageValid sets the flag
        /// again. Passing true also repaints right away.
        /// </summary>
        public void ResetLiveImage(bool redraw)
        {
            _imageValid = false;
            if (redraw)
                Invalidate();
        }

        public bool LiveImageValid { get { return _imageValid; } }
        public void SetLiveImageValid() { _imageValid = true; }
        /// <summary>
        /// Accepts only Label children and at most two of them, matching the two slots of _labels
        /// that SetLabels fills from the child list.
        /// </summary>
        protected override bool CanAddChild(Atom child, Type type)
        {
            if (type != typeof(Label) || _children.Count >= 2)
                return false;
            return base.CanAddChild(child, type);
        }

        /// <summary>
        /// Order matters: the label slots are refreshed from the children before ReorgContent
        /// positions slot 0, then the base layout runs.
        /// </summary>
        protected override void OnUpdateLayout()
        {
            SetLabels();
            ReorgContent(false, false);
            base.OnUpdateLayout();
        }

        /// <summary>
        /// Refuses to remove the last remaining child, so slot 0 keeps a label; with two children
        /// removal is allowed.
        /// </summary>
        protected override bool OnBeforeRemoveChild(Atom childToRemove)
        {
            return (_children.Count > 1);
        }

        /// <summary>
        /// Scale factors that LocalPointInSymbol multiplies into a point inside the image rectangle
        /// to get bitmap pixel coordinates.
        /// </summary>
        public int LiveImageScaleX { get; set; }
        public int LiveImageScaleY { get; set; }

        public bool SymbolVisible { get { return _symbolVisible; } }

        public override string XmlNode_ObjectProp { get { return XmlNode_Object; } }

        public override string FriendlyObjectName { get { return "SmartSym"; } }

        /// <summary>
        /// The Selected event is offered only while the element is selectable, which follows
        /// SelectionType.
        /// </summary>
        public override ScriptEventType SupportedEventTypes
        {
            get { return base.SupportedEventTypes | (HasCapability(Capability.Selectable) ? ScriptEventType.Selected : 0); }
        }

        public override ScriptEventType DefaultEventType
        {
            get
            {
                if (!HasCapability(Capability.Selectable))
                    return base.DefaultEventType;
                return ScriptEventType.Selected;
            }
        }

        #region Atom Overrides

        /// <summary>
        /// Activation drops the cached live image without repainting and attaches or detaches the
        /// animation tick handler; both calls act only when the symbol has more than one frame.
        /// </summary>
        public override void OnActivate(bool bActivate)
        {
            base.OnActivate(bActivate);

            ResetLiveImage(false);

            if (bActivate)
                RegisterAnimatedSymbol();
            else
                UnregisterAnimatedSymbol();
        }

        /// <summary>
        /// Starts from the main label's style, adds the symbol layout and clears the theme class,
        /// subclass and property so a pasted style carries no theme binding.
        /// </summary>
        public override AtomStyle CopyStyle()
        {
            var style = _labels[0].CopyStyle();
            style.SymLayout = _symLayout;
            style.ThemeClass = null;
            style.ThemeSubClassId = null;
            style.ThemeProp = null;
            return style;
        }
        /// <summary>
        /// A null style is ignored. The layout is applied through SymbolLayout only when the style
        /// carries one, which also resets justification and relays out; then each existing label
        /// takes the rest of the style.
        /// </summary>
        public override void OnPasteStyle(AtomStyle style)
        {
            if (style == null)
                return;
            if (style.SymLayout.HasValue)
                SymbolLayout = style.SymLayout.Value;
            for (int i = 0; i < _labels.Length; i++)
            {
                if(_labels[i] != null)
                {
                    _labels[i].OnPasteStyle(style);
                }
            }
        }

        #region Get\Set

        /// <summary>
        /// Replaces the symbol and the main label's plain text, then relays out and repaints
        /// through UpdateProp.
        /// </summary>
        public void SetContent(SymbolReference symbolRef, string text)
        {
            SetImage(symbolRef, null);
            _labels[0].Text = text;
            UpdateProp();
        }

        /// <summary>
        /// A null label is ignored. The given label is passed to Copy on slot 0, which is created
        /// first when empty, and the layout is stored without recomputing justification, unlike the
        /// SymbolLayout setter.
        /// </summary>
        public void SetContent(Label label, SmartSymLayout layout)
        {
            if (label == null)
                return;
            if (_labels[0] == null)
                _labels[0] = new Label(_mainWindow);
            _labels[0].Copy(label);
            _labels[0].IsEmbedded = true;
            _labels[0].GenerateUniqueId(false);
            _symLayout = layout;       

            ReorgContent(false, false);
        }

        /// <summary>
        /// Returns the area covered by content: the symbol frame alone when the label is hidden,
        /// the label's text extent mapped out of the label's coordinates when no symbol is shown,
        /// otherwise the union of both.
        /// </summary>
        public Rectangle GetContentExtents()
        {
            Rectangle rc = _labels[0].GetTextExtent();
            _labels[0].ClientToParent(ref rc);

            Rectangle rcContent = Rectangle.Empty;

            if (_labels[0].Visible == false)
                rcContent = _symFrameRect;
            else if (_symbolVisible == false)
                rcContent = rc;
            else
                rcContent = Rectangle.Union(rc, _symFrameRect);
            return rcContent;
        }

        /// <summary>
        /// Symbolation is forwarded to the main label and to the second label when present.
        /// </summary>
        public override void DoSymbolateAll(bool changeMode)
        {
            _labels[0].DoSymbolateAll(changeMode);
            if (_labels[1] != null)
                _labels[1].DoSymbolateAll(changeMode);
        }

        public override void DoDesymbolateAll(bool chagneMode)
        {
            _labels[0].DoDesymbolateAll(chagneMode);
            if (_labels[1] != null)
                _labels[1].DoDesymbolateAll(chagneMode);
        }

        #region Property Functions

        /// <summary>
        /// Written as the version attribute by Save.
        /// </summary>
        private readonly string _currentVersion = "1.0";

        //
        // Adding a property:
        //  - define XmlNode property in atom.cs
        //  - add it to PropertyEnumerator with correct edittype
        //  - add empty for particular atom - can't do it in Atom::OnNotifyProp() - needs props from derivatives
        //  - Load/Save
        //  - Copy/Clone
        //

        //
        // property variables
        //
        private SmartSymLayout _symLayout = SmartSymLayout.BottomCenter;

        #endregion
        #region Public Functions

        /// <summary>
        /// Forwards in-place editing to the main label. On Start a SymbolOnly layout is swapped for
        /// BottomCenter and remembered, and ReorgContent runs with the label forced visible, so an
        /// empty label still gets a text area to type into.
        /// </summary>
        public override Atom EditInPlace(EditInPlaceCmd eCmd, System.Drawing.Point p)
        {
            // The hit point arrives in this element's coordinates; subtracting the client origin
            // and the label's box origin gives label-local coordinates, e.g. p (50,40) with client
            // origin (5,5) and label box at (0,60) becomes (45,-25).
            Point rectOffset = _labels[0].BoundingBox.Location;
            Point clientOffset = ClientRect.Location;

            if (eCmd == EditInPlaceCmd.Start)
            {
                if (_symLayout == SmartSymLayout.SymbolOnly)
                {
                    _savedEditLayout = _symLayout;
                    _symLayout = SmartSymLayout.BottomCenter;
                }
                ReorgContent(false, true);
            }

            // Hand hit to child
            Atom childAtom = _labels[0].EditInPlace(eCmd, new Point(p.X - (clientOffset.X + rectOffset.X), p.Y - (clientOffset.Y + rectOffset.Y)));

            // On Finish the remembered layout, if any, is restored and cleared, theme text
            // properties are updated, and a normal layout pass hides the label again when it has
            // no content.
            if (eCmd == EditInPlaceCmd.Finish)
            {
                if (_savedEditLayout.HasValue)
                {
                    _symLayout = _savedEditLayout.Value;
                    _savedEditLayout = null;
                }

                SetThemePropTextProps();
                ReorgContent(false, false);
            }
            return childAtom;

        }

        #endregion
        #region Get\Set
        /// <summary>
        /// Records the requested highlight type and lets the main label speak and highlight; the
        /// second label is not read.
        /// </summary>
        public override void ReadAndHighlightYourText(TTSHighlightType hType, TTSRangeHighlightType highlightStyle1, System.Drawing.Color highlightColor1, TTSRangeHighlightType highlightStyle2, System.Drawing.Color highlightColor2, SoundFinishedCallback finishedCallback)
        {
            _curHilightType = hType;
            _labels[0].ReadAndHighlightYourText(hType, highlightStyle1, highlightColor1, highlightStyle2, highlightColor2, finishedCallback);  // Let the label speak as well
        }
        #endregion
        #region Protected Functions
        /// <summary>
        /// Every child gets the full hit-test flag set, whatever capabilities are passed in.
        /// </summary>
        public override Capability FilterChildCaps(Atom childAtom, Capability eCapabilities)
        {
            return Capability.HitTestAllFlags;
        }

        /// <summary>
        /// Only copies from another SmartSym; any other source leaves this element untouched, base
        /// state included. After the base copy the layout, padding, geometry and aspect settings
        /// are taken over, the symbol is taken through Clone (when the source has none, the current
        /// symbol is kept), and SetLabels rebinds the label slots from the child list.
        /// </summary>
        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            var source = sourceAtom as SmartSym;
            if (source == null)
                return;

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);

            _maintainAspect = source._maintainAspect;
            _selectionType = source._selectionType;
            _symLayout = source._symLayout;
            Padding = source.Padding;
            _symbolVisible = source._symbolVisible;
            _symRgnRect = source._symRgnRect;
            _symFrameRect = source._symFrameRect;
            _symImageRect = source._symImageRect;
            if (source._symbolRef != null)
                _symbolRef = source._symbolRef.Clone();

            SetLabels();
        }
        #endregion
        #region Attributes

        #endregion
        #endregion

        #region Public Functions
        /// <summary>
        /// Text reads and writes go to slot 0 through the private index-based GetText.
        /// </summary>
        public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
        {
            return GetText(0, type, includeFormatting, includeCode, includeSpeech);
        }

        /// <summary>
        /// Sets the main label's text and relays out, since the text size changes how much room the
        /// symbol gets.
        /// </summary>
        public override void SetText(string text, bool isUserText, SymbolateType symbolateType)
        {
            _labels[0].SetText(text, isUserText, symbolateType);
            UpdateProp();
        }

        /// <summary>
        /// Plain text of slot 0; setting it counts as user text with default symbolation.
        /// </summary>
        public string Text
        {
            get
            {
                return GetText(0, GetTextType.Plain, false, false, false);
            }
            set
            {
                SetText(value, true, SymbolateType.Default);
            }
        }

        /// <summary>
        /// The rich form includes formatting, code and speech; setting it replaces the main label's
        /// markup and relays out.
        /// </summary>
        public string MarkedUpText
        {
            get
            {
                return GetText(0, GetTextType.DocumentMarkup, true, true, true);
            }
            set
            {
                _labels[0].SetMarkupText(value);
                UpdateProp();
            }
        }

        /// <summary>
        /// Symbolation settings live entirely on the main label.
        /// </summary>
        public SymbolateProperties GetSymbolateProperties()
        {
            return _labels[0].SymbolateProps;
        }

        public void SetSymbolateProperties(SymbolateProperties props)
        {
            _labels[0].SymbolateProps = props;
        }

        /// <summary>
        /// Symbolation defaults (on, all words, symbols on top, variable width, height auto-grow)
        /// are applied only when the label is not already symbolating, so existing settings
        /// survive; the button, visibility and a box covering the whole client area are set every
        /// time.
        /// </summary>
        public void InitLabelForSymbolate(Button btn)
        {
            if (_labels[0].Symbolate == false)
            {
                _labels[0].SymbolMode = SymbolMode.On;
                _labels[0].SymbolateWhat = SymbolateWordType.All;
                _labels[0].SymbolateLoc = SymbolateLocation.OnTop;
                _labels[0].SymbolateAllSameWidth = false;
                _labels[0].AutoGrow = AutogrowLabel.Height;
            }
            _labels[0].SymbolateButton = btn;

            _labels[0].Visible = true; // Needed or at least makes much more sense!
            _labels[0].BoundingBox = ClientRect;
        }

        /// <summary>
        /// Turns symbol mode off when it was on, stops auto-grow in every case and relays out so
        /// the label is fitted beside the symbol again.
        /// </summary>
        public void Desymbolate()
        {
            if (_labels[0].Symbolate == true)
            {
                _labels[0].SymbolMode = SymbolMode.Off;
            }
            _labels[0].AutoGrow = AutogrowLabel.None;
            ReorgContent(false, false);
        }

        public string SpeakingText { get { return _labels[0].SpeakingText; } }

        /// <summary>
        /// Getters read slot 0 only; setters write both labels. A font change relays out through
        /// UpdateProp because it alters the text extent, while the colour setters below only
        /// repaint.
        /// </summary>
        public override FontDescr Font
        {
            get
            {
                return _labels[0].Font;
            }
            set
            {
                _labels[0].Font = value;
                if (_labels[1] != null)
                    _labels[1].Font = value;
                UpdateProp();
            }
        }

        public override Color TextColor
        {
            get
            {
                return _labels[0].TextColor;
            }
            set
            {
                _labels[0].TextColor = value;
                if (_labels[1] != null)
                    _labels[1].TextColor = value;
                Invalidate();
            }
        }

        public override Color TextBackgroundColor
        {
            get
            {
                return _labels[0].TextBackgroundColor;
            }
            set
            {
                _labels[0].TextBackgroundColor = value;
                if (_labels[1] != null)
                    _labels[1].TextBackgroundColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The setter also stores the value in _hJust so Save writes it; the SymbolLayout setter
        /// and InitText overwrite it through setDefaultJustification.
        /// </summary>
        public HorizontalJust HorzJust
        {
            get
            {
                return _labels[0].HorzJust;
            }
            set
            {
                _labels[0].HorzJust = _hJust = value;
                if (_labels[1] != null)
                    _labels[1].HorzJust = value;
            }
        }

        public VerticalJust VertJust
        {
            get
            {
                return _labels[0].VertJust;
            }
            set
            {
                _labels[0].VertJust = _vJust = value;
                if (_labels[1] != null)
                    _labels[1].VertJust = value;
            }
        }

        /// <summary>
        /// After the base sets the drag type, a movable element with no selection type is switched
        /// to Rectangle selection, which also adds the Selectable capability.
        /// </summary>
        public override MovableObjectType DragType
        {
            get
            {
                return base.DragType;
            }
            set
            {
                base.DragType = value;
                if (_movableType != MovableObjectType.None && _selectionType == AtomCommandType.None)
                    SelectionType = AtomCommandType.Rectangle;
            }
        }

        public bool ShowSelectedText
        {
            get { return _labels[0].ShowSelectedText; }
            set
            {
                _labels[0].ShowSelectedText = value;
            }
        }

        /// <summary>
        /// Assigning a reference equal to the current one returns early without relayout. Otherwise
        /// a new SymbolReference is built from the value with this window's media manager, or the
        /// symbol is cleared for null; both paths go through SetImage, which re-registers
        /// animation, and then UpdateProp.
        /// </summary>
        public virtual SymbolReference SymbolRef
        {
            get { return _symbolRef; }
            set
            {
                if (value != null)
                {
                    if (_symbolRef != null && _symbolRef.Equals(value))
                        return;
                    SetImage(new SymbolReference(value, _mainWindow.MediaManager), null);
                }
                else
                    SetImage(null, null);
                UpdateProp();
            }
        }

        /// <summary>
        /// Null or empty strings clear the symbol; any other identifier becomes a reference at
        /// index 0 and goes through the SymbolRef setter, including its equality check.
        /// </summary>
        public string SymbolId
        {
            get { return _symbolRef == null ? null : _symbolRef.Identifier; }
            set
            {
                SymbolRef = String.IsNullOrEmpty(value) ? null : new SymbolReference(value, 0, _mainWindow.MediaManager);
            }
        }

        /// <summary>
        /// Reading returns the current symbol's native image; writing wraps the image in a new
        /// SymbolReference, and a null image clears the symbol.
        /// </summary>
        public IImage Image
        {
            get { return _symbolRef == null ? null : _symbolRef.NativeImage; }
            set
            {
                SetImage(null, value);
                UpdateProp();
            }
        }

        public override bool MaintainAspect
        {
            get { return _maintainAspect; }
            set
            { _maintainAspect = value; UpdateProp(); }
        }

        /// <summary>
        /// ReorgContent removes this padding from each side of the client area; setting the
        /// property alone does not relay out, while SetPadding does.
        /// </summary>
        public AtlasPadding Padding { get; set; }
        public void SetPadding(AtlasPadding padding)
        {
            Padding = padding;
            UpdateProp();
        }

        /// <summary>
        /// Reports the symbol's native pixel size, falling back to the base size when there is no
        /// symbol.
        /// </summary>
        public override Size GetImageSize()
        {
            var symbolRef = SymbolRef;
            return symbolRef == null ? base.GetImageSize() : new Size(symbolRef.NativeWidth, symbolRef.NativeHeight);
        }

        /// <summary>
        /// None removes Selectable, which makes ContainsLocalPoint reject every point in use mode
        /// and drops the Selected event; any other value adds it.
        /// </summary>
        public AtomCommandType SelectionType
        {
            get { return _selectionType; }
            set
            {
                _selectionType = value;
                if (_selectionType == AtomCommandType.None)
                    RemoveCapabilities(Capability.Selectable);
                else
                    AddCapabilities(Capability.Selectable);

            }
        }

        /// <summary>
        /// Frame and image rectangles as last computed by SetImageRect during layout.
        /// </summary>
        public Rectangle SymFrameRect { get { return _symFrameRect; } }
        public Rectangle SymImageRect { get { return _symImageRect; } }
        #endregion

        #region Overrides

        /// <summary>
        /// Padding that SetImageRect removes from the symbol frame before fitting the image.
        /// </summary>
        protected virtual AtlasPadding SymbolPadding { get { return AtlasPadding.Empty; } }

        /// <summary>
        /// When true, SetImageRect squares the symbol frame to the shorter side of the capped
        /// region.
        /// </summary>
        protected virtual bool ForceSquareImage { get { return false; } }
        /// <summary>
        /// When true, symbol space is reserved and the image rectangle keeps its full size even
        /// with no valid symbol, except in LabelOnlyCenter.
        /// </summary>
        protected virtual bool ForceSymbolVisible { get { return false; } }
        /// <summary>
        /// Caps the symbol region; a zero width or height means no cap in that direction.
        /// </summary>
        protected virtual Size MaxSymbolSize { get { return new Size(); } }
        #endregion

        #region Attributes

        /// <summary>
        /// Text may take at most 75 percent of the padded height in the top and bottom layouts, so
        /// a 200-pixel-tall area allows 150.
        /// </summary>
        private const int _maxPercTextHeight = 75;
        private const int _minPercTextWidth = 60;
        /// <summary>
        /// Text may take at most 40 percent of the padded width in the side layouts, so a
        /// 300-pixel-wide area allows 120.
        /// </summary>
        private const int _maxPercTextWidth = 40;

        // Basic properties
        private Rectangle _symRgnRect;
        /// <summary>
        /// _symRgnRect keeps the region handed to SetImageRect before capping; _symFrameRect is the
        /// frame placed inside it, hugging the padded image unless the image is forced square;
        /// _symImageRect is where the bitmap is drawn and hit-tested.
        /// </summary>
        private Rectangle _symFrameRect;
        private Rectangle _symImageRect;

        // Graphic props
        private SymbolReference _symbolRef;
        private bool _imageValid = false;     // local image valid flag - image needed resizing
        /// <summary>
        /// Recomputed on every ReorgContent; always false in LabelOnlyCenter.
        /// </summary>
        private bool _symbolVisible;

        // Text props
        protected Label[] _labels;

        /// <summary>
        /// Justification pushed to the labels and written by Save.
        /// </summary>
        private HorizontalJust _hJust;
        private VerticalJust _vJust;

        private TTSHighlightType _curHilightType;

        // Other
        private bool _maintainAspect;

        // Edit in place
        private AtomCommandType _selectionType;
        /// <summary>
        /// Holds a SymbolOnly layout while an in-place edit runs under BottomCenter; null when no
        /// edit swapped the layout.
        /// </summary>
        private SmartSymLayout? _savedEditLayout;

        // Don't want to recursively call
        private bool _inSetLabels = false;

        #endregion

        #region Properties


        /// <summary>
        /// HasLabel tests slot 0 only; IsLabelVisible also checks the slot's visibility, so it is
        /// false before a label exists.
        /// </summary>
        protected bool HasLabel { get { return _labels[0] != null; } }
        public bool IsLabelVisible { get { return _labels.Length > 0 && _labels[0] != null && _labels[0].Visible; } }
        #endregion
        #region Export

        public override void DiscoverExportDependencies(IExportDiscovery exportDiscovery)
        {
            base.DiscoverExportDependencies(exportDiscovery);
        }
        #endregion

        #region XML Operations

        /// <summary>
        /// Element name written by Save and reported by XmlNode_ObjectProp.
        /// </summary>
        public static string XmlNode_Object = "SmartSym";

        private const string XmlNode_Symbol = "identifier";
        private const string XmlNode_MaintainAspect = "useFrame";
        private const string XmlNode_PictureSource = "pictureSource";
        private const string XmlNode_PictureType = "pictureType";
        private const string XmlNode_SelectionType = "SelectionType";
        private const string XmlNode_SymLayout = "symlayout";
        private const string XmlNode_HJust = "hjust";
        private const string XmlNode_VJust = "vjust";

        #endregion

        /// <summary>
        /// Lists the editable properties in display order; SymbolRef appears twice, under the
        /// SymEdit and Symbol property types, and the scanning, row and column cue, line leading
        /// and alignment entries appear only for power users.
        /// </summary>
        public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            yield return new AtomPropertyDef("Text", AtomPropertyType.RawText);
            yield return new AtomPropertyDef("MarkedUpText", AtomPropertyType.RichText);
            yield return new AtomPropertyDef("SymbolRef", AtomPropertyType.SymEdit);
            yield return new AtomPropertyDef("Font", AtomPropertyType.Font);
            yield return new AtomPropertyDef("TextColor", AtomPropertyType.FontColor);
            yield return new AtomPropertyDef("TextBackgroundColor", AtomPropertyType.FontBackgroundColor);

            yield return new AtomPropertyDef("SymbolRef", AtomPropertyType.Symbol);
            yield return new AtomPropertyDef("SymbolLayout", AtomPropertyType.SymLayout);
            yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
            yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
            yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);
            if (LWDataManager.IsPowerUser)
            {
                yield return new AtomPropertyDef(XmlNode_Scannable, AtomPropertyType.Scannable);
                yield return new AtomPropertyDef("RowColAudioCue", AtomPropertyType.Generic);
            }
            yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
            yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
            yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("MaintainAspect", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("HorzJust", AtomPropertyType.HorizontalJust);
            yield return new AtomPropertyDef("VertJust", AtomPropertyType.VerticalJust);

            yield return new AtomPropertyDef(XmlNode_SelectionType, AtomPropertyType.Generic);
            yield return new AtomPropertyDef("DragType", AtomPropertyType.DragType);
            if (LWDataManager.IsPowerUser)
            {
                yield return new AtomPropertyDef("PropertyLineLeading", AtomPropertyType.LineLeading);
                yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment);
                yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment);
            }
        }

        /// <summary>
        /// Only size changes relay out, and they pass isResizing true so the live image is not
        /// reset here; AfterResize resets it once the resize ends.
        /// </summary>
        public override void OnTransformChanged(AtomTransformType type)
        {

            base.OnTransformChanged(type);
            if ((type & AtomTransformType.Size) != 0)
                ReorgContent(true, false);
        }

        public override string PropertySpeakText { get { return _labels[0].PropertySpeakText; } }

        /// <summary>
        /// Maps to SymbolId, so an empty string clears the symbol.
        /// </summary>
        public override string PropertySymbol { get { return SymbolId; } set { SymbolId = value; } }

        public override Color PropertyTextColor { get { return TextColor; } set { TextColor = value; } }
        public override Color PropertyTextBackgroundColor { get { return TextBackgroundColor; } set { TextBackgroundColor = value; } }
        public override FontDescr PropertyFont { get { return Font; } set { Font = value; } }
        public override int PropertyLineLeading { get { return _labels[0].PropertyLineLeading; } set { _labels[0].PropertyLineLeading = value; } }

        public override HorizontalJust PropertyHorzJust { get { return HorzJust; } set { HorzJust = value; } }

        public override VerticalJust PropertyVertJust { get { return VertJust; } set { VertJust = value; } }

        /// <summary>
        /// Changing the layout recomputes the default justification for both labels, then relays
        /// out and repaints.
        /// </summary>
        public override SmartSymLayout SymbolLayout
        {
            get { return _symLayout; }
            set
            {
                _symLayout = value;
                setDefaultJustification();
                UpdateProp();
            }
        }

        #endregion

        /// <summary>
        /// Reads each child element. The first chain handles this element's own settings and the
        /// nested base element; the second, independent chain accepts a bare identifier element as
        /// a symbol at index 0 and an old-format closed-picture element. An unreadable layout falls
        /// back to TopCenter, while an absent one keeps the BottomCenter field default, and
        /// justification is taken as saved rather than derived from the layout. SelectionType goes
        /// through its property so capabilities follow. Labels are bound and content laid out only
        /// after all children are read.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            var childNodes = node.SelectChildren(XPathNodeType.Element);
            while (childNodes.MoveNext())
            {
                var childNode = childNodes.Current;
                var nodeName = childNode.Name;
                var value = childNode.GetAttribute(Atom.XmlAttr_Value, string.Empty);
                if (nodeName.Is("symRef"))
                    _symbolRef = new SymbolReference(childNode, _mainWindow.MediaManager);
                else if (nodeName.Is(XmlNode_MaintainAspect))
                    _maintainAspect = TextConverter.Bool(value, false);
                else if (nodeName.Is(XmlNode_SymLayout))
                    _symLayout = (SmartSymLayout)TextConverter.Enum(typeof(SmartSymLayout), value, SmartSymLayout.TopCenter);
                else if (nodeName.Is(XmlNode_HJust))
                    _hJust = (HorizontalJust)TextConverter.Enum(typeof(HorizontalJust), value, HorizontalJust.Left);
                else if (nodeName.Is(XmlNode_VJust))
                    _vJust = (VerticalJust)TextConverter.Enum(typeof(VerticalJust), value, VerticalJust.Top);
                else if (nodeName.Is(XmlNode_SelectionType))
                    SelectionType = (AtomCommandType)TextConverter.Enum(typeof(AtomCommandType), value, AtomCommandType.None);
                else if (nodeName.Is(base.XmlNode_ObjectProp))
                    base.Load(childNodes.Current, bDisplay);

                // handle symbols that live outside of the atom - like in a label
                if (nodeName.Is(XmlNode_Symbol))
                    SetImage(new SymbolReference(value, 0, _mainWindow.MediaManager), null);
                    // handle interim versions of the webserver that are embeded in old smartsym format
                else if (nodeName.Is(AtomClosed.XmlNode_Object))
                    LoadOldPicture(childNode, bDisplay);
            }
            SetLabels();
            ReorgContent(false, false);
            return true;
        }

        /// <summary>
        /// Old-format content: only nested elements named like a base atom are loaded, through
        /// LoadBase.
        /// </summary>
        private void LoadOldPicture(XPathNavigator node, bool bDisplay)
        {
            var childNodes = node.SelectChildren(XPathNodeType.Element);
            while (childNodes.MoveNext())
            {
                var childNode = childNodes.Current;
                if (childNode.Name.Is(Atom.XmlNode_Object))
                    LoadBase(childNode, bDisplay);
            }
        }

        /// <summary>
        /// Writes one element with version and name attributes, the symbol reference when present,
        /// each setting as a value child, and then the base content nested inside the same element.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);

            writer.WriteAttributeString("version", _currentVersion);
            writer.WriteAttributeString(XmlNode_Name, Name);

            if (_symbolRef != null)
                _symbolRef.Save(writer);


            WriteXmlValue(writer, XmlNode_MaintainAspect, _maintainAspect.ToString());
            WriteXmlValue(writer, XmlNode_SymLayout, _symLayout.ToString());
            WriteXmlValue(writer, XmlNode_HJust, _hJust.ToString());
            WriteXmlValue(writer, XmlNode_VJust, _vJust.ToString());
            WriteXmlValue(writer, XmlNode_SelectionType, _selectionType.ToString());

            base.Save(writer);
            writer.WriteEndElement();
        }
        #region Public Overrides

        /// <summary>
        /// Fit checks are delegated to the main label; with no label the text never fits.
        /// </summary>
        public override bool DoesTheTextFit(int inSoManyLines)
        {
            return _labels[0] != null ? _labels[0].DoesTheTextFit(inSoManyLines) : false;

        }
        /// <summary>
        /// In use mode a selectable element shows the hand cursor; design mode and non-selectable
        /// elements use the base cursor.
        /// </summary>
        public override void ClientCursor(System.Drawing.Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea)
        {
            if (bInDesignMode == false && HasCapability(Capability.Selectable))
                cursor = global::AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.Hand;
            else
                base.ClientCursor(p, bInDesignMode, ref cursor, ref bInEditableArea);
        }

        public override bool CanExecute()
        {
            return CanExecute(false);
        }

        /// <summary>
        /// Always false for SymbolOnly. The point is converted to client coordinates first; with
        /// contentOnly each visible label checks for actual text at that point, otherwise the point
        /// is shifted into each label's box and tested against the label itself.
        /// </summary>
        public bool LocalPointInText(Point point, bool contentOnly)
        {
            if (_symLayout == SmartSymLayout.SymbolOnly)
                return false;

            point = LocalToClient(point);
            if (contentOnly)
            {
                for (int i = 0; i < _labels.Length; i++)
                    if (_labels[i] != null && _labels[i].Visible && _labels[i].ParentPointInText(point))
                        return true;
            }
            else
            {
                for (int i = 0; i < _labels.Length; i++)
                    if (_labels[i] != null && _labels[i].Visible && _labels[i].ContainsLocalPoint(new Point(point.X - _labels[i].BoundingBox.X, point.Y - _labels[i].BoundingBox.Y)))
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Always false for LabelOnlyCenter. With contentOnly and a current bitmap the test is per
        /// pixel: the point is made relative to the image rectangle, rejected outside it, scaled by
        /// LiveImageScaleX and LiveImageScaleY, clamped into the bitmap and counted as a hit when
        /// the pixel's alpha is above zero or none is available. Example: image rectangle at
        /// (10,10) sized 50x50 and point (35,20) give (25,10), and scales of 2 read pixel (50,20).
        /// Otherwise any point inside the untranslated image rectangle counts.
        /// </summary>
        public bool LocalPointInSymbol(Point point, bool contentOnly)
        {
            if (_symLayout == SmartSymLayout.LabelOnlyCenter)
                return false;

            if (contentOnly && _symbolRef != null && _symbolRef.CurBitmap != null)
            {
                // Need to map point onto image
                IImage image = _symbolRef.CurBitmap;

                Rectangle rc = _symImageRect;
                point.X -= rc.X;
                point.Y -= rc.Y;
                rc.X = rc.Y = 0;
                if (rc.Contains(point) == false)
                    return false;

                point.X = point.X * LiveImageScaleX;
                point.Y = point.Y * LiveImageScaleY;
                // Clamping keeps the scaled point inside the bitmap, so a scaled x of 120 on a
                // 100-pixel-wide bitmap reads column 99.
                if (point.X < 0)
                    point.X = 0;
                else if (point.X >= image.Width)
                    point.X = image.Width - 1;
                if (point.Y < 0)
                    point.Y = 0;
                else if (point.Y >= image.Height)
                    point.Y = image.Height - 1;
                var alpha = image.GetPixelAlpha(point.X, point.Y);
                return alpha == null || alpha.Value > 0;
            }
            else
                return _symImageRect.Contains(point);
        }
        /// <summary>
        /// Outside the base bounds nothing is hit, and in any mode other than Use the whole box
        /// counts. In Use mode SelectionType decides: None hits nothing, Rectangle the whole box,
        /// Content the per-pixel and text tests, and any other value the image rectangle and label
        /// boxes.
        /// </summary>
        public override bool ContainsLocalPoint(Point point)
        {
            if (base.ContainsLocalPoint(point) == false)
                return false;

            if (Mode != ApplicationMode.Use)
                return true;

            if (_selectionType == AtomCommandType.None)
                return false;

            if (_selectionType == AtomCommandType.Rectangle)
                return true;

            return LocalPointInSymbol(point, _selectionType == AtomCommandType.Content) || LocalPointInText(point, _selectionType == AtomCommandType.Content);
        }

        /// <summary>
        /// Any mouse release on the element fires the Selected script event.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e)
        {
            HandleEvent(ScriptEventType.Selected);
        }
        /// <summary>
        /// A symbol's cached live image is reset and repainted after a resize, before the base
        /// handles it.
        /// </summary>
        public override void AfterResize()
        {
            if (_symbolRef != null)
                ResetLiveImage(true);
            base.AfterResize();
        }

        #endregion

        /// <summary>
        /// Adds a reference for the symbol under this element's path after the base references.
        /// </summary>
        public override void IncrementReferences(MpsContext context)
        {
            base.IncrementReferences(context);
            if (_symbolRef != null)
                _symbolRef.AddReference(context, GetRefPath());
        }

        /// <summary>
        /// Accepts a drag only when it carries an image, offering a copy.
        /// </summary>
        public override void OnDragEnter(DragEventArgs e)
        {
            var data = e.Data;
            e.Effect = data.HasImage() ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// Dropping needs the element to be on a page. The host is told of the edit before the
        /// dropped data is converted; the new symbol goes through the SymbolRef setter, then the
        /// post-edit notice and a repaint follow.
        /// </summary>
        public override void OnDragDrop(DragEventArgs e)
        {
            var page = PageOf();
            if (page == null)
                return;
            MainWindowHost.OnPrePageEdit(page, "Drag & Drop");
            var symbolRef = e.Data.ToSymbolRef(_mainWindow.MediaManager);
            if (symbolRef == null)
                return;
            SymbolRef = symbolRef;
            MainWindowHost.OnPostPageEdit(page, "Drag & Drop");
            Invalidate();
        }

        /// <summary>
        /// Binds child 0 to slot 0 and child 1 to slot 1, clearing slot 1 when there is only one
        /// child. With no label a default empty one sized to the client area is created and added,
        /// and every label is then marked embedded and given a unique id. The flag makes any nested
        /// call return at once while this one runs, since creating a label adds a child.
        /// </summary>
        void SetLabels()
        {
            if (_inSetLabels)
                return;

            _inSetLabels = true;
            if (_children.Count > 0)
            {
                _labels[0] = (Label)_children[0];
                _labels[1] = (_children.Count > 1) ? (Label)_children[1] : null;
            }

            if (_labels[0] == null)
            {
                Rectangle rc = ClientRect;
                InitText(null, "", false, rc.Width, rc.Height, null);
            }

            foreach (Label label in _labels)
            {
                if (label != null)
                {
                    label.IsEmbedded = true;
                    label.GenerateUniqueId(false);
                }
            }
            _inSetLabels = false;
        }


        /// <summary>
        /// Shared constructor setup: the symbol is set first so justification defaults can see it,
        /// then the box, layout and aspect flag (always on for newly built elements), and finally
        /// the label sized to the client area.
        /// </summary>
        protected void Init(Rectangle rect, SymbolReference symbolRef, IImage bitmap, Label label, string text, SmartSymLayout layout, TextFormatting formatting)
        {
            SetImage(symbolRef, bitmap);
            _boundingBox = rect;
            _symLayout = layout;
            _maintainAspect = true;
            Rectangle rc = ClientRect;
            InitText(label, text, false, rc.Width, rc.Height, formatting);
        }


        #region Text Modification Functions
        /// <summary>
        /// Uses the main label's formatting when it exists, otherwise the base element's.
        /// </summary>
        public override TextFormatting GetTextFormattingStyle()
        {
            if (_labels[0] != null)
                return _labels[0].GetTextFormattingStyle();
            return base.GetTextFormattingStyle();
        }

        /// <summary>
        /// Missing formatting falls back to GetTextFormattingStyle, which returns the base
        /// formatting when slot 0 is empty. Justification is derived from the layout first so a new
        /// label is built with it. A supplied label is used as is, otherwise one is created at the
        /// origin with the given size; either way it is marked embedded, given an id and added as a
        /// child.
        /// </summary>
        void InitText(Label label, string text, bool quickText, int width, int height, TextFormatting formatting)
        {
            if (formatting == null)
                formatting = GetTextFormattingStyle();

            setDefaultJustification();

            // If Label not supplied create a default one
            if (label != null)
                _labels[0] = label;
            else
                _labels[0] = new Label(_mainWindow, text, formatting, _hJust, _vJust, new Rectangle(0, 0, width, height));
            _labels[0].IsEmbedded = true;

            _labels[0].GenerateUniqueId(false);
            AddChild(_labels[0]);
        }

        /// <summary>
        /// A negative index joins both labels' texts with a space between, leaving a trailing space
        /// when slot 1 is empty; an index past the end is clamped to the last slot, so 5 reads slot
        /// 1; an empty slot gives an empty string.
        /// </summary>
        string GetText(int index, GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
        {
            if (index < 0)
                return _labels[0].GetText(type, includeFormatting, includeCode, includeSpeech) + " " + (_labels[1] != null ? _labels[1].GetText(type, includeFormatting, includeCode, includeSpeech) : "");
            if (index >= _labels.Length)
                index = _labels.Length - 1;
            if (_labels[index] != null)
                return _labels[index].GetText(type, includeFormatting, includeCode, includeSpeech);
            return "";
        }
        #region Label Access
        void SetTextRect(Rectangle rect)
        {
            _labels[0].BoundingBox = rect;
        }
        #endregion

        #endregion

        #region Image Modification Functions
        /// <summary>
        /// The animation handler is detached while the old symbol is still set, because the detach
        /// checks its frame count, and attached again for the new one. A bare image is wrapped in a
        /// SymbolReference only when no reference is given; both null clears the symbol. The live
        /// image is marked stale without a repaint.
        /// </summary>
        void SetImage(SymbolReference symbolRef, IImage image)
        {
            UnregisterAnimatedSymbol();

            ResetLiveImage(false);

            _symbolRef = symbolRef;
            if (_symbolRef == null && image != null)
                _symbolRef = new SymbolReference(image);

            RegisterAnimatedSymbol();
        }

        /// <summary>
        /// Computes the three symbol rectangles from the region ReorgContent hands over. The region
        /// is kept uncapped in _symRgnRect, its size is capped by MaxSymbolSize and optionally
        /// squared, and Common.AspectRect places that size within the uncapped region using the
        /// justification; padding is then removed to give the area for the image.
        /// </summary>
        void SetImageRect(Rectangle rect, HorizontalJust hjust, VerticalJust vjust)
        {
            // Just remember original value for Designer to re-spin
            _symRgnRect = rect;

            // Constrain to max size 
            Size maxSize = MaxSymbolSize;
            if (maxSize.Width > 0 && rect.Width > maxSize.Width)
                rect.Width = maxSize.Width;
            if (maxSize.Height > 0 && rect.Height > maxSize.Height)
                rect.Height = maxSize.Height;

            if (ForceSquareImage)
            {
                // For a capped region of 120x80 the square side is 80.
                int len = Math.Min(rect.Width, rect.Height);
                _symFrameRect = Common.AspectRect(len, len, _symRgnRect, hjust, vjust, false);
            }
            else
                _symFrameRect = Common.AspectRect(rect.Width, rect.Height, _symRgnRect, hjust, vjust, false);

            rect = _symFrameRect;
            var padding = SymbolPadding;
            rect = Rectangle.FromLTRB(rect.X + padding.Left, rect.Y + padding.Top, rect.Right - padding.Right, rect.Bottom - padding.Bottom);

            // With no usable symbol the image rectangle is the full padded area only when
            // ForceSymbolVisible is set, otherwise an empty rectangle at its corner; a valid
            // symbol is fitted to its native aspect ratio when MaintainAspect is on, or stretched
            // over the padded area otherwise.
            if (_symbolRef == null || !_symbolRef.HasValidOrBlankSymbol)
            {
                if (ForceSymbolVisible)
                    _symImageRect = rect;
                else
                    _symImageRect = new Rectangle(rect.X, rect.Y, 0, 0);
            }
            else if (_maintainAspect)
                _symImageRect = Common.AspectRect(_symbolRef.NativeWidth, _symbolRef.NativeHeight, rect, hjust, vjust);
            else
                _symImageRect = rect;

            // _symbolRect is either sufficient room to keep the symbol square. We need to reset it back so we know where padding is so when a
            // border is applied, the border is not under the lock or star symbol, which is anchored to this padding.
            if (!ForceSquareImage)
            {
                // Example: an image 40x30 at (20,10) with left and top padding of 5 gives a frame
                // at (15,5), widened and heightened by the padding totals.
                _symFrameRect.X = _symImageRect.X - padding.Left;
                _symFrameRect.Y = _symImageRect.Y - padding.Top;
                _symFrameRect.Width = _symImageRect.Width + padding.Horizontal;
                _symFrameRect.Height = _symImageRect.Height + padding.Vertical;
            }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Common tail of setters that change content: relay out, then repaint.
        /// </summary>
        void UpdateProp()
        {
            ReorgContent(false, false);
            Invalidate();
        }

        /// <summary>
        /// Maps the layout to label justification so text sits against the symbol: TopCenter gives
        /// bottom-aligned text above it, BottomCenter top-aligned text below it, the side layouts
        /// align text toward the symbol, and the centred layouts centre it. Layouts not listed keep
        /// the current values, and without a symbol the vertical alignment becomes Center. The
        /// result is pushed to both labels.
        /// </summary>
        void setDefaultJustification()
        {
            switch (_symLayout)
            {
                case SmartSymLayout.TopCenter:
                    _hJust = HorizontalJust.Center;
                    _vJust = VerticalJust.Bottom;
                    break;
                case SmartSymLayout.BottomCenter:
                    _hJust = HorizontalJust.Center;
                    _vJust = VerticalJust.Top;
                    break;
                case SmartSymLayout.LabelOnlyCenter:
                    _hJust = HorizontalJust.Center;
                    _vJust = VerticalJust.Center;
                    break;
                case SmartSymLayout.SymbolOnly:
                    _hJust = HorizontalJust.Center;
                    _vJust = VerticalJust.Center;
                    break;
                case SmartSymLayout.LabelLeftSymbolRight:
                    _hJust = HorizontalJust.Right;
                    _vJust = VerticalJust.Center;
                    break;
                case SmartSymLayout.LabelRightSymbolLeft:
                    _hJust = HorizontalJust.Left;
                    _vJust = VerticalJust.Center;
                    break;
            }

            // Without a symbol the text is centered vertically
            if (_vJust != VerticalJust.Center && _symbolRef == null)
                _vJust = VerticalJust.Center;

            for (int i = 0; i < _labels.Length; i++)
            {
                if (_labels[i] != null)
                {
                    _labels[i].HorzJust = _hJust;
                    _labels[i].VertJust = _vJust;
                }
            }
        }
        /// <summary>
        /// Splits the padded client area between the main label and the symbol. The label shows
        /// when forced or when it has content; a visible label with no symbol takes the whole
        /// padded area and the method returns early. Otherwise the rounded text extent, capped by
        /// the percentage limits, sets how much room the text asks for, SetImageRect fits the
        /// symbol into the rest, and the label gets whatever the symbol frame leaves. A hidden
        /// label leaves the extent at 0, so the symbol gets the whole area.
        /// </summary>
        void ReorgContent(bool isResizing, bool forceLabelVisible)
        {
            Rectangle r = new Rectangle();
            Rectangle rcClient = ClientRect;
            int cx = rcClient.X;
            int cy = rcClient.Y;

            // rcClient is rebased to the padding offsets while cx and cy keep the client origin;
            // the symbol region below is built from cx and cy, the text rectangle from rcClient.
            rcClient.X = Padding.Left;
            rcClient.Y = Padding.Top;
            rcClient.Width -= Padding.Horizontal;
            rcClient.Height -= Padding.Vertical;

            int maxHeight = rcClient.Height * _maxPercTextHeight / 100;
            int maxWidth = rcClient.Width * _maxPercTextWidth / 100;
            int w = 0, h = 0;

            // A symbol shows when one is set, or when a derived type forces symbol space in any
            // layout but LabelOnlyCenter.
            _symbolVisible = _symbolRef != null;
            if (!_symbolVisible && _symLayout != SmartSymLayout.LabelOnlyCenter && ForceSymbolVisible)
                _symbolVisible = true;

            _labels[0].Visible = forceLabelVisible || _labels[0].HasContent();
            if (_labels[0].Visible)
            {
                if (!_symbolVisible)
                {
                    SetTextRect(rcClient);
                    return;
                }

                // This is a temp hack - sometimes client doesn't inform labels
                if (_labels[0].BoundingBox.Width != rcClient.Width)
                    SetTextRect(rcClient);

                float fw, fh;
                _labels[0].GetTextExtent(out fw, out fh);
                w = (int)(fw + .5f);
                h = (int)(fh + .5f);
            }

            switch (_symLayout)
            {
                // Example: a padded area of 200x100 and text 90 high cap h at 75, so the symbol
                // region is the bottom 25 pixels; if the fitted frame is 25 high, the text gets
                // the top 75.
                case SmartSymLayout.TopCenter:
                    if (h > maxHeight)
                        h = maxHeight;
                    SetImageRect(new Rectangle(cx, cy + h, rcClient.Width, rcClient.Height - h), HorizontalJust.Center, VerticalJust.Bottom);
                    h = rcClient.Height - _symFrameRect.Height;
                    r = new Rectangle(rcClient.Left, rcClient.Top, rcClient.Width, h);
                    break;

                // Mirrors TopCenter: the symbol region starts at the top and the text box is
                // anchored to the bottom of the padded height.
                case SmartSymLayout.BottomCenter:
                    if (h > maxHeight)
                        h = maxHeight;
                    SetImageRect(new Rectangle(cx, cy, rcClient.Width, rcClient.Height - h), HorizontalJust.Center, VerticalJust.Top);
                    h = rcClient.Height - _symFrameRect.Height;
                    r = new Rectangle(rcClient.Left, rcClient.Height - h, rcClient.Width, h);
                    break;

                // Gives the whole unpadded client rectangle to the symbol and hides the label, so
                // the SetTextRect below is skipped.
                case SmartSymLayout.SymbolOnly:
                    SetImageRect(ClientRect, HorizontalJust.Center, VerticalJust.Center);
                    _labels[0].Visible = false;
                    break;

                // Example: 300 wide and text 150 wide cap w at 120, leaving a 180-wide symbol
                // region on the right; the label takes whatever width the fitted frame leaves on
                // the left.
                case SmartSymLayout.LabelLeftSymbolRight:
                    if (w > maxWidth)
                        w = maxWidth;
                    SetImageRect(new Rectangle(cx + w, cy, rcClient.Width - w, rcClient.Height), HorizontalJust.Right, VerticalJust.Center);
                    w = rcClient.Width - _symFrameRect.Width;
                    r = new Rectangle(rcClient.Left, rcClient.Top, w, rcClient.Height);
                    break;

                case SmartSymLayout.LabelRightSymbolLeft:
                    if (w > maxWidth)
                        w = maxWidth;
                    SetImageRect(new Rectangle(cx, cy, rcClient.Width - w, rcClient.Height), HorizontalJust.Left, VerticalJust.Center);
                    w = rcClient.Width - _symFrameRect.Width;
                    r = new Rectangle(rcClient.Width - w, rcClient.Top, w, rcClient.Height);
                    break;

                // The label takes the whole padded area and the symbol is hidden even when one is
                // set.
                case SmartSymLayout.LabelOnlyCenter:
                    r = rcClient;
                    _symbolVisible = false;
                    break;

            }
            if (_labels[0].Visible)
                SetTextRect(r);

            // A normal layout resets the cached live image; during a resize that is left to
            // AfterResize.
            if (!isResizing && _symbolVisible)
                ResetLiveImage(false);
        }

        #endregion
        #region SymbolAnimation

        /// <summary>
        /// The handler is added and removed only for symbols with more than one frame, so register
        /// and unregister must be paired around the same symbol, as SetImage does.
        /// </summary>
        private void RegisterAnimatedSymbol()
        {
            if (HasAnimatedSymbol())
                _mainWindow.OnAnimationTick += new MainWindow.SymbolAnimationHandler(_mainWindow_OnAnimationTick);
        }

        private void UnregisterAnimatedSymbol()
        {
            if (HasAnimatedSymbol())
                _mainWindow.OnAnimationTick -= new MainWindow.SymbolAnimationHandler(_mainWindow_OnAnimationTick);
        }

        private bool HasAnimatedSymbol()
        {
            if (_symbolRef == null)
                return false;

            return _symbolRef.NumFrames > 1;
        }
        #endregion

        #region Animated Symbol Events

        /// <summary>
        /// Advances a multi-frame symbol one frame per tick and repaints, skipping disabled, hidden
        /// or symbol-less elements.
        /// </summary>
        private void _mainWindow_OnAnimationTick(object sender, EventArgs e)
        {
            if (!_enabled || !Visible || _symbolRef == null)
                return;

            _symbolRef.NextBitmap();
            Invalidate();
        }
        #endregion

        #region IDispose
        bool _disposed;

        public bool IsDisposed { get { return _disposed; } }

        /// <summary>
        /// Base disposal runs first. The first call with disposing true detaches the animation
        /// handler and disposes and clears the symbol; a call with disposing false only sets the
        /// flag, and after that later calls do nothing here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!_disposed)
            {
                if (disposing)
                {
                    UnregisterAnimatedSymbol();

                    if (_symbolRef != null)
                        _symbolRef.Dispose();
                    _symbolRef = null;
                }

                _disposed = true;
            }
        }

        #endregion

    }
}
