/*
 * Implements a check box or radio button that shows one of two symbol references by check state
 * and fires a Selected script event when clicked in use mode. Mouse handlers track a press from
 * down to up, and a release inside the control goes through DoCheckChange, which sets Checked. The
 * Checked setter is the single point where state changes: radio buttons uncheck their sibling
 * radio buttons, then HandleStateChange swaps the symbol, raises CheckedChanged and repaints. When
 * a radio button is checked before it has a parent, _checkStateOnDraw holds that work until
 * UncheckOthersIfNeeded is called. Load and Save round-trip the state as version 2.0 XML, and
 * earlier formats go through LoadOlderVersions.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

using AtlasCore.Base.RubiconRefactorInterfaces;

using Common.Base.DataTypes;

using CommonRefactor.Base.DataTypes;

using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.LWData;
using ProjectSys;
using PelteMex.Themes;
using PelteMex.AseCore.Engine;

namespace PelteMex.Atom
{
    public partial class Checkbox : SmartSym
    {
        #region XML constants

        /// <summary>
        /// Load compares the version attribute with this value, ignoring case, and any other value,
        /// including a missing one, is read by LoadOlderVersions.
        /// </summary>
        private const string _xmlVersion = "2.0";

        public static string XmlNode_Object = "Checkbox";

        private const string XmlNode_CheckedSymbol = "checkedSymbol";
        private const string XmlNode_UncheckedSymbol = "uncheckedSymbol";

        /// <summary>
        /// Save writes only the Ref forms of the symbol elements; the plain checkedSymbol and
        /// uncheckedSymbol names above are still accepted by Load.
        /// </summary>
        private const string XmlNode_CheckedSymbolRef = "checkedSymbolRef";
        private const string XmlNode_UncheckedSymbolRef = "uncheckedSymbolRef";

        /// <summary>
        /// Each of these elements keeps its data in the XmlAttr_Value attribute, as written by
        /// WriteXmlValue in Save and read back in Load.
        /// </summary>
        private const string XmlNode_InitialCheckState = "initialCheckState";
        private const string XmlNode_ShowFrame = "showFrame";
        private const string XmlNode_CheckType = "checkType";
        private const string XmlNode_CheckSize = "checkSize";

        /// <summary>
        /// FriendlyObjectName picks one of these two by _checkboxType.
        /// </summary>
        private const string _friendlyCheck = "Check Box";
        private const string _friendlyRadio = "Radio Button";

        /// <summary>
        /// Load accepts a RadioButton wrapper element and reads its first Checkbox child, while
        /// Save always writes the Checkbox element name.
        /// </summary>
        public const string XmlNode_Checkbox = "Checkbox";
        public const string XmlNode_RadioButton = "RadioButton";

        #endregion

        #region Private Members

        /// <summary>
        /// Visual press and hover state; it changes only through SetState, which repaints when the
        /// value differs.
        /// </summary>
        private ControlState _state;
        private CheckboxType _checkboxType;
        private SymbolReference _checkedSymbolRef;
        private SymbolReference _uncheckedSymbolRef;
        private int _checkSize;
        /// <summary>
        /// Set when a checked radio button could not yet uncheck its siblings, because it had no
        /// parent or had just been loaded or cloned; UncheckOthersIfNeeded does that work and
        /// clears the flag.
        /// </summary>
        private bool _checkStateOnDraw;
        private bool _isChecked;
        private bool _initialCheckState; // Boolean for initial check state of checkbox
        private bool _showFrame;
        /// <summary>
        /// True only between OnMouseDown and the next OnMouseUp, so a release without a press on
        /// this control is ignored.
        /// </summary>
        private bool _mouseDown;
        #endregion

        #region Event Defs...
        /// <summary>
        /// Raised from HandleStateChange after every real change of Checked, including the one
        /// forced at the end of Load.
        /// </summary>
        public event EventHandler CheckedChanged;
        #endregion

        #region Properties

        // Note: these are in addition to the base Button properties.

        public ControlState State
        {
            get
            {
                return _state;
            }
        }

        /// <summary>
        /// Parallel for common usage with derived form types.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
        }

        #endregion

        #region Private helper functions

        /// <summary>
        /// Repaints only when the state really changes, so repeated mouse moves in one region cost
        /// nothing.
        /// </summary>
        private void SetState(ControlState newState)
        {
            // Design mode never shows the hover look, so a Hot request becomes Normal.
            if (Mode == ApplicationMode.Design
                && newState == ControlState.Hot)
            {
                newState = ControlState.Normal;
            }

            if (_state != newState)
            {
                _state = newState;
                Invalidate();
            }
        }

        #endregion
        /// <summary>
        /// A check box toggles, so true becomes false and false becomes true. A radio button in use
        /// mode only turns on, so clicking a checked radio button leaves it checked. In any other
        /// mode a radio button toggles like a check box.
        /// </summary>
        private void DoCheckChange(bool fireEvent)
        {
            if (_checkboxType == CheckboxType.CheckBox)
            {
                Checked = !_isChecked;
            }
            else if (Mode == ApplicationMode.Use)
            {
                Checked = true;
            }
            else
            {
                Checked = !_isChecked;
            }

            // The Selected script event runs only in use mode and only when the caller asks for
            // it; StartChecked passes false.
            if (fireEvent
                && Mode == ApplicationMode.Use)
            {
                HandleEvent(ScriptEventType.Selected);
            }
        }

        private void DoCheckChange()
        {
            DoCheckChange(true);
        }

        /// <summary>
        /// Handles the unchecking held back by _checkStateOnDraw. It acts only for a radio button
        /// that is still checked, and it clears the flag after that one attempt.
        /// </summary>
        public void UncheckOthersIfNeeded()
        {
            if (_checkStateOnDraw
                && _checkboxType == CheckboxType.RadioButton)
            {
                if (_isChecked)
                {
                    UncheckOthers();
                }
                _checkStateOnDraw = false;
            }
        }

        /// <summary>
        /// Runs before _isChecked is set, so the siblings are cleared first. Each sibling's own
        /// Checked setter fires its own CheckedChanged.
        /// </summary>
        private void UncheckOthers()
        {
            // Without a parent there are no siblings yet, so the work is held in _checkStateOnDraw
            // until UncheckOthersIfNeeded is called.
            if (Parent == null)
            {
                _checkStateOnDraw = true;
                return;
            }

            // Only sibling Checkbox atoms whose type is not CheckBox are cleared, so plain check
            // boxes in the same parent keep their state.
            foreach (Atom sibling in Parent.Children)
            {
                if (sibling != this
                    && sibling is Checkbox checkbox
                    && checkbox.CheckboxType != CheckboxType.CheckBox)
                {
                    checkbox.Checked = false;
                    checkbox.Invalidate();
                }
            }
        }

        /// <summary>
        /// The order matters: the symbol is swapped before CheckedChanged fires, so handlers
        /// already see the new look, and the derived hook runs before the repaint.
        /// </summary>
        private void HandleStateChange()
        {
            SetActiveSymbolRef();
            OnCheckChanged();
            PostCheckChanged();
            Invalidate();
        }

        /// <summary>
        /// The SymbolRef setter ignores the value it is given and chooses the reference again from
        /// _isChecked, so the expression here only keeps the intent readable.
        /// </summary>
        private void SetActiveSymbolRef()
        {
            SymbolRef = _isChecked ? _checkedSymbolRef : _uncheckedSymbolRef;
        }

        private void OnCheckChanged()
        {
            if (CheckedChanged != null)
            {
                CheckedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hook for derived types, called after CheckedChanged on every real change of Checked.
        /// </summary>
        protected virtual void PostCheckChanged()
        {
            // no-op
        }

        #region Overrides
        #region Base class overrides

        /// <summary>
        /// Returns the prefix for the properties of the objects.
        /// </summary>
        public override string XmlNode_ObjectProp
        {
            get
            {
                return XmlNode_Object;
            }
        }

        /// <summary>
        /// Get a friendly name for an object. This is used in the IDE such as Hierachy and Layers to identify the object.
        /// </summary>
        public override string FriendlyObjectName
        {
            get
            {
                // Chooses the name from the current _checkboxType, so changing CheckboxType also
                // changes the name shown in the IDE.
                return _checkboxType == CheckboxType.CheckBox ? _friendlyCheck : _friendlyRadio;
            }
        }
        public override ScriptEventType SupportedEventTypes
        {
            get
            {
                return base.SupportedEventTypes | ScriptEventType.Selected;
            }
        }

        public override ScriptEventType DefaultEventType
        {
            get
            {
                return ScriptEventType.Selected;
            }
        }

        public override string PropertySymbol
        {
            get
            {
                // A single symbol name is reported only when the two references are not different
                // under != and are not null; otherwise the getter returns null.
                if (_checkedSymbolRef != _uncheckedSymbolRef)
                {
                    return null;
                }
                if (_checkedSymbolRef == null)
                {
                    return null;
                }
                return _checkedSymbolRef.Identifier;
            }
            // Sets both states to the same identifier, each with its own SymbolReference; null
            // clears both.
            set
            {
                _checkedSymbolRef = value != null ? new SymbolReference(value) : null;
                _uncheckedSymbolRef = value != null ? new SymbolReference(value) : null;
            }
        }

        /// <summary>
        /// Without a label child this reads as an empty string. Setting text with no label creates
        /// a Label child that holds the text and switches the layout to label right, symbol left.
        /// </summary>
        public string Text
        {
            get
            {
                return HasLabel ? base.Text : "";
            }
            set
            {
                if (HasLabel)
                {
                    base.Text = value;
                }
                else
                {
                    // The new label is created already holding the value, so base.Text is not
                    // called on this path.
                    AddChild(new Label(_mainWindow, value, GetTextFormattingStyle(), HorizontalJust.Center, VerticalJust.Center, ClientRect));
                    SymbolLayout = SmartSymLayout.LabelRightSymbolLeft;
                }
            }
        }

        public string MarkedUpText
        {
            get
            {
                return HasLabel ? base.MarkedUpText : "";
            }
            // This path creates an empty label first and then sets the markup through the base
            // class, so the label exists before base.MarkedUpText runs.
            set
            {
                if (HasLabel)
                {
                    base.MarkedUpText = value;
                }
                else
                {
                    AddChild(new Label(_mainWindow, "", GetTextFormattingStyle(), HorizontalJust.Center, VerticalJust.Center, ClientRect));
                    SymbolLayout = SmartSymLayout.LabelRightSymbolLeft;
                    base.MarkedUpText = value;
                }
            }
        }

        public string RichTextEditorMarkedUpText
        {
            get
            {
                return MarkedUpText;
            }
            // Theme text properties are applied again after the markup is set, so the rich text
            // editor path keeps the theme styling.
            set
            {
                MarkedUpText = value;
                SetThemePropTextProps();
            }
        }

        /// <summary>
        /// Selectable is stored as SelectionType: true means Rectangle and false means None.
        /// NotifyScanChange follows, since selectability affects scanning.
        /// </summary>
        public override bool Selectable
        {
            get
            {
                return SelectionType != AtomCommandType.None;
            }
            set
            {
                SelectionType = value ? AtomCommandType.Rectangle : AtomCommandType.None;
                NotifyScanChange();
            }
        }

        public override ThemeClassType ClassType
        {
            get
            {
                return ThemeClassType.StateControl;
            }
        }
        #endregion
        /// <summary>
        /// The order of yields is the order of properties shown for this object. Scannable and
        /// RowColAudioCue appear only when LWDataManager.IsPowerUser is true.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            yield return new AtomPropertyDef("Text", AtomPropertyType.RawText);
            yield return new AtomPropertyDef("RichTextEditorMarkedUpText", AtomPropertyType.RichText);
            yield return new AtomPropertyDef("Font", AtomPropertyType.Font);
            yield return new AtomPropertyDef("TextColor", AtomPropertyType.FontColor);
            yield return new AtomPropertyDef("TextBackgroundColor", AtomPropertyType.FontBackgroundColor);
            yield return new AtomPropertyDef("SymbolLayout", AtomPropertyType.SymLayout);
            yield return new AtomPropertyDef("HorzJust", AtomPropertyType.HorizontalJust);
            yield return new AtomPropertyDef("VertJust", AtomPropertyType.VerticalJust);
            yield return new AtomPropertyDef("CheckedSymbolRef", AtomPropertyType.CheckStateSymbol);
            yield return new AtomPropertyDef("UncheckedSymbolRef", AtomPropertyType.UncheckStateSymbol);
            yield return new AtomPropertyDef("Shape", AtomPropertyType.Shape);
            yield return new AtomPropertyDef("BgColor", AtomPropertyType.BgColor);
            yield return new AtomPropertyDef("BgGradient", AtomPropertyType.BgGradient);
            yield return new AtomPropertyDef("BgGradientColor", AtomPropertyType.BgGradientColor);
            yield return new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor);
            yield return new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth);
            yield return new AtomPropertyDef("BorderStyle", AtomPropertyType.BorderStyle);
            yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
            yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
            yield return new AtomPropertyDef("Selectable", AtomPropertyType.Selectable);
            yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);
            if (LWData.LWDataManager.IsPowerUser)
            {
                yield return new AtomPropertyDef(XmlNode_Scannable, AtomPropertyType.Scannable);
                yield return new AtomPropertyDef("RowColAudioCue", AtomPropertyType.Generic);
            }
            yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
            yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
            yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);

            yield return new AtomPropertyDef("StartChecked", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("MaintainAspect", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("CheckboxType", AtomPropertyType.CheckboxType);
            yield return new AtomPropertyDef("ShowFrame", AtomPropertyType.Generic);

            yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment);
            yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment);
        }

        /// <summary>
        /// In design mode only a point inside SymFrameRect shows the hand cursor and counts as
        /// editable, and the base class is never consulted. At run time a Selectable control always
        /// shows the hand cursor, and other cases fall through to the base class.
        /// </summary>
        public override void ClientCursor(Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea)
        {
            if (bInDesignMode)
            {
                if (SymFrameRect.Contains(p))
                {
                    bInEditableArea = true;
                    cursor = AtomCursors.Hand;
                }
            }
            else if (!bInDesignMode && HasCapability(Capability.Selectable))
            {
                cursor = AtomCursors.Hand;
            }
            else
            {
                base.ClientCursor(p, bInDesignMode, ref cursor, ref bInEditableArea);
            }
        }

        public override bool CanExecute()
        {
            return CanExecute(true);
        }

        /// <summary>
        /// Starting an in-place edit inside the symbol frame replays a left press and release at
        /// that point. The release goes through OnMouseUp, so it changes the state only if the
        /// point also lies in LocalRect. The method always returns this.
        /// </summary>
        public override Atom EditInPlace(EditInPlaceCmd eCmd, Point p)
        {
            if (eCmd == EditInPlaceCmd.Start)
            {
                if (SymFrameRect.Contains(p))
                {
                    OnMouseDown(new MouseEventArgs(PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.Left, 1, p.X, p.Y, 0));
                    OnMouseUp(new MouseEventArgs(PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.Left, 1, p.X, p.Y, 0));
                }
            }
            return this;
        }

        public override bool EditInPlacePersists()
        {
            return false;
        }

        public override Rectangle ClientRect
        {
            get
            {
                return _propHelper.GetRect(ThemeRect.Client, LocalRect);
            }
        }

        /// <summary>
        /// With the frame shown, the check size is reset before the base class lays out the new
        /// size.
        /// </summary>
        public override void AfterResize()
        {
            if (_showFrame)
            {
                ValidateCheckSize();
            }
            base.AfterResize();
        }

        public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
        {
            return HasLabel ? base.GetText(type, includeFormatting, includeCode, includeSpeech) : "";
        }

        /// <summary>
        /// Always sets _checkSize to 0, whatever value was loaded or assigned, so MaxSymbolSize
        /// becomes 0 by 0 after every call.
        /// </summary>
        private void ValidateCheckSize()
        {
            _checkSize = 0;
        }

        /// <summary>
        /// Reads version 2.0 XML into the fields and then applies the initial check state. It
        /// returns true on both paths. XmlConvert.ToBoolean throws on a value that is missing or
        /// not a boolean.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            if (!node.GetAttribute("version", string.Empty).Equals(_xmlVersion, StringComparison.OrdinalIgnoreCase))
            {
                LoadOlderVersions(node, bDisplay);
            }
            else
            {
                string name = node.Name;

                // For a RadioButton wrapper, reading moves to its first Checkbox child element. If
                // no such child exists, the wrapper itself is read.
                if (name.Equals(XmlNode_RadioButton, StringComparison.OrdinalIgnoreCase))
                {
                    var childIterator = node.SelectChildren(XPathNodeType.Element);

                    while (childIterator.MoveNext())
                    {
                        if (string.Equals(childIterator.Current.Name, XmlNode_Checkbox, StringComparison.OrdinalIgnoreCase))
                        {
                            node = childIterator.Current;
                            break;
                        }
                    }
                }

                var mgr = MainWindow.MediaManager;

                var iterator = node.SelectChildren(XPathNodeType.Element);

                while (iterator.MoveNext())
                {
                    var childNode = iterator.Current;

                    name = childNode.Name;

                    // Element names match without case, and a repeated or alternative element for
                    // the same field overwrites the earlier one. For example, a checkedSymbol
                    // element after checkedSymbolRef wins.
                    if (name.Equals(XmlNode_CheckedSymbolRef, StringComparison.OrdinalIgnoreCase))
                    {
                        _checkedSymbolRef = new SymbolReference(childNode, mgr);
                    }
                    else if (name.Equals(XmlNode_UncheckedSymbolRef, StringComparison.OrdinalIgnoreCase))
                    {
                        _uncheckedSymbolRef = new SymbolReference(childNode, mgr);
                    }
                    else if (name.Equals(XmlNode_InitialCheckState, StringComparison.OrdinalIgnoreCase))
                    {
                        _initialCheckState = XmlConvert.ToBoolean(childNode.GetAttribute(XmlAttr_Value, string.Empty));
                    }
                    else if (string.Equals(name, XmlNode_CheckType, StringComparison.OrdinalIgnoreCase))
                    {
                        _checkboxType = (CheckboxType)TextConverter.Enum(typeof(CheckboxType), childNode.GetAttribute(XmlAttr_Value, string.Empty), CheckboxType.CheckBox);
                    }
                    else if (string.Equals(name, XmlNode_ShowFrame, StringComparison.OrdinalIgnoreCase))
                    {
                        _showFrame = XmlConvert.ToBoolean(childNode.GetAttribute(XmlAttr_Value, string.Empty));
                    }
                    else if (string.Equals(name, XmlNode_CheckSize, StringComparison.OrdinalIgnoreCase))
                    {
                        _checkSize = TextConverter.Int(childNode.GetAttribute(XmlAttr_Value, string.Empty), 0);
                    }
                    else if (name.Equals(base.XmlNode_ObjectProp))
                    {
                        // Matched case-sensitively against the base class's own element name,
                        // which is the element nested inside by base.Save.
                        base.Load(childNode, bDisplay);
                    }
                    else if (name.Equals(XmlNode_CheckedSymbol, StringComparison.OrdinalIgnoreCase))
                    {
                        // The older plain form holds only an identifier in its value attribute,
                        // which is turned into a reference with 0 as the second argument.
                        _checkedSymbolRef = new SymbolReference(childNode.GetAttribute(XmlAttr_Value, string.Empty), 0, mgr);
                    }
                    else if (name.Equals(XmlNode_UncheckedSymbol, StringComparison.OrdinalIgnoreCase))
                    {
                        _uncheckedSymbolRef = new SymbolReference(childNode.GetAttribute(XmlAttr_Value, string.Empty), 0, mgr);
                    }
                }

                // Setting the field to the opposite value makes the Checked setter see a change,
                // so the symbol, the CheckedChanged event and, for a checked radio button, the
                // sibling unchecking all run. For example, with initialCheckState true, _isChecked
                // becomes false and then Checked = true runs the full change.
                _isChecked = !_initialCheckState;
                Checked = _initialCheckState;
                ValidateCheckSize();
            }

            // Applies to both the current and the older formats. A radio button that starts
            // checked is marked so that its siblings are cleared later, because during load they
            // may not exist yet.
            if (_initialCheckState && _checkboxType == CheckboxType.RadioButton)
            {
                _checkStateOnDraw = true;
            }
            return true;
        }
        /// <summary>
        /// Writes this control's element, then the base class element inside it. Symbol references
        /// are skipped when null, so a later load keeps them null.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);

            writer.WriteAttributeString("version", _xmlVersion);

            writer.WriteAttributeString(XmlNode_Name, Name);

            if (_checkedSymbolRef != null)
            {
                _checkedSymbolRef.Save(writer, XmlNode_CheckedSymbolRef);
            }

            if (_uncheckedSymbolRef != null)
            {
                _uncheckedSymbolRef.Save(writer, XmlNode_UncheckedSymbolRef);
            }

            WriteXmlValue(writer, XmlNode_InitialCheckState, XmlConvert.ToString(_initialCheckState));
            WriteXmlValue(writer, XmlNode_CheckType, _checkboxType.ToString());
            WriteXmlValue(writer, XmlNode_CheckSize, _checkSize.ToString());
            WriteXmlValue(writer, XmlNode_ShowFrame, XmlConvert.ToString(_showFrame));

            // The base class data is nested here, and Load finds it by base.XmlNode_ObjectProp.
            base.Save(writer);

            writer.WriteEndElement();
        }

        #region Mouse overrides

        /// <summary>
        /// The hover look is used only when the ShowHoverState setting is on, and design mode turns
        /// it into Normal in SetState.
        /// </summary>
        public override void OnMouseEnter(MouseEventArgs e)
        {
            if (AppMngr.SettingsCache.ShowHoverState)
            {
                SetState(ControlState.Hot);
            }
            base.OnMouseEnter(e);
        }

        public override void OnMouseLeave()
        {
            SetState(ControlState.Normal);
            base.OnMouseLeave();
        }

        /// <summary>
        /// Captures the mouse so that OnMouseUp still arrives if the pointer leaves the control.
        /// The base class handler is not called.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs e)
        {
            _mouseDown = true;
            MouseCapture = true;
            SetState(ControlState.Pressed);
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            // A release without a matching press on this control, such as a drag that started
            // elsewhere, is ignored.
            if (!_mouseDown)
            {
                return;
            }
            _mouseDown = false;
            MouseCapture = false;

            // The state changes only when the release is inside LocalRect; releasing outside
            // cancels the click and only restores Normal.
            if (LocalRect.Contains(e.X, e.Y))
            {
                DoCheckChange();
                SetState(AppMngr.SettingsCache.ShowHoverState ? ControlState.Hot : ControlState.Normal);
            }
            else
            {
                SetState(ControlState.Normal);
            }

            // The cursor is reset to Default only when the Selected event's interrupt type is
            // Default.
            if (Events.GetInterruptType(ScriptEventType.Selected) == AseInterruptType.Default)
            {
                Cursor = AtomCursors.Default;
            }
        }

        /// <summary>
        /// While pressed, moving out of the control shows it released and moving back in shows it
        /// pressed again, so the user can cancel by dragging off. Without a press, Hot appears only
        /// inside the control when hover is on.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e)
        {
            if (_mouseDown)
            {
                if (LocalRect.Contains(e.X, e.Y))
                {
                    SetState(ControlState.Pressed);
                }
                else
                {
                    SetState(AppMngr.SettingsCache.ShowHoverState ? ControlState.Hot : ControlState.Normal);
                }
            }
            else
            {
                if (AppMngr.SettingsCache.ShowHoverState)
                {
                    if (LocalRect.Contains(e.X, e.Y))
                    {
                        SetState(ControlState.Hot);
                        return;
                    }
                }
                SetState(ControlState.Normal);
            }
        }

        #endregion
        #endregion

        #region ICloneable Members

        /// <summary>
        /// A source that is not a Checkbox is ignored completely, and even the base class data is
        /// not copied. The symbol references are assigned, not rebuilt, so both atoms hold the same
        /// SymbolReference objects.
        /// </summary>
        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            if (!(sourceAtom is Checkbox checkbox))
            {
                return;
            }

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);

            _checkboxType = checkbox._checkboxType;
            _state = checkbox._state;
            _isChecked = checkbox._isChecked;
            _initialCheckState = checkbox._initialCheckState;

            _checkedSymbolRef = checkbox._checkedSymbolRef;
            _uncheckedSymbolRef = checkbox._uncheckedSymbolRef;

            _checkSize = checkbox._checkSize;
            _showFrame = checkbox._showFrame;

            // A checked radio button copy is marked to clear its new siblings later, since it has
            // none yet at copy time.
            if (_checkboxType == CheckboxType.RadioButton
                && _isChecked)
            {
                _checkStateOnDraw = true;
            }
        }
        #endregion
        #region Debug Helper Members

        public override string ToString()
        {
            return GetType().Name + " (" + Name + ") \"" + Text + "\"";
        }

        #endregion

        #region Rendering overrides
        /// <summary>
        /// The symbol image is kept square when the frame is drawn or when either state has no
        /// symbol.
        /// </summary>
        protected override bool ForceSquareImage
        {
            get
            {
                return _showFrame || _checkedSymbolRef == null || _uncheckedSymbolRef == null;
            }
        }

        protected override bool ForceSymbolVisible
        {
            get
            {
                return true;
            }
        }

        protected override Size MaxSymbolSize
        {
            get
            {
                return new Size(_checkSize, _checkSize);
            }
        }

        /// <summary>
        /// With the frame shown, the padding equals the theme thickness of the check frame or the
        /// radio frame, whichever matches _checkboxType; without the frame the base padding is
        /// used.
        /// </summary>
        protected override AtlasPadding SymbolPadding
        {
            get
            {
                return !_showFrame ? base.SymbolPadding : new AtlasPadding(_propHelper.GetPartSize((_checkboxType == CheckboxType.CheckBox) ? (int)ThemeStateControlClassPart.CheckFrame : (int)ThemeStateControlClassPart.RadioFrame, ThemePartDimension.Thickness));
            }
        }

        #endregion

        #region Reference and Resource management

        /// <summary>
        /// Besides the base class references, adds a media reference for the symbol of the state
        /// not currently shown: the unchecked symbol while checked, and the checked symbol while
        /// unchecked.
        /// </summary>
        public override void IncrementReferences(MpsContext context)
        {
            base.IncrementReferences(context);

            if (_isChecked && _uncheckedSymbolRef != null)
            {
                context.MediaManager.AddReference(_uncheckedSymbolRef.Identifier, GetRefPath());
            }
            else if (!_isChecked && _checkedSymbolRef != null)
            {
                context.MediaManager.AddReference(_checkedSymbolRef.Identifier, GetRefPath());
            }
        }
        #endregion Reference and Resource management

        public override SymbolReference SymbolRef
        {
            get
            {
                // When both states use equal references, the checked one is returned if its bitmap
                // is loaded and otherwise the unchecked one, whatever the state. Otherwise the
                // symbol follows _isChecked.
                if ((_checkedSymbolRef != null)
                    && (_uncheckedSymbolRef != null)
                    && (_checkedSymbolRef.Equals(_uncheckedSymbolRef)))
                {
                    if (_checkedSymbolRef.CurBitmap == null)
                    {
                        return _uncheckedSymbolRef;
                    }
                    else
                    {
                        return _checkedSymbolRef;
                    }
                }
                // If we are checked, we will need to show the Checked symbol...
                return _isChecked ? _checkedSymbolRef : _uncheckedSymbolRef;
            }

            // The assigned value is ignored, and base.SymbolRef always receives the reference for
            // the current state.
            set
            {
                if (_isChecked)
                {
                    base.SymbolRef = _checkedSymbolRef;
                }
                else
                {
                    base.SymbolRef = _uncheckedSymbolRef;
                }
            }
        }
        #region Popups

        /// <summary>
        /// Changing the frame or the type only pends a layout, and only when the value really
        /// changes.
        /// </summary>
        public bool ShowFrame
        {
            get
            {
                return _showFrame;
            }
            set
            {
                if (_showFrame != value)
                {
                    _showFrame = value;
                    PendLayout();
                }
            }
        }

        public CheckboxType CheckboxType
        {
            get
            {
                return _checkboxType;
            }
            set
            {
                if (_checkboxType != value)
                {
                    _checkboxType = value;
                    PendLayout();
                }
            }
        }

        /// <summary>
        /// Setting this stores the initial state and then runs DoCheckChange(false) with no script
        /// event. For a check box that toggles the live state instead of copying the value, so
        /// setting true while already checked leaves the box unchecked.
        /// </summary>
        public bool StartChecked
        {
            get
            {
                return _initialCheckState;
            }
            set
            {
                _initialCheckState = value;
                DoCheckChange(false);
            }
        }

        /// <summary>
        /// The only place where _isChecked changes after loading, except copying and older loads.
        /// Assigning the current value does nothing and raises no event.
        /// </summary>
        public bool Checked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Siblings are unchecked before this control's field changes, so only one radio
                // button in a parent is checked after the setter.
                if (_isChecked != value)
                {
                    // Special processing for Radio button...
                    if ((value == true)
                        && (_checkboxType == CheckboxType.RadioButton))
                    {
                        UncheckOthers();
                    }
                    _isChecked = value;
                    HandleStateChange();
                }
            }
        }

        public SymbolReference CheckedSymbolRef
        {
            get
            {
                return _checkedSymbolRef;
            }
            set
            {
                _checkedSymbolRef = value;
                SetActiveSymbolRef();
            }
        }

        public SymbolReference UncheckedSymbolRef
        {
            get
            {
                return _uncheckedSymbolRef;
            }
            set
            {
                _uncheckedSymbolRef = value;
                SetActiveSymbolRef();
            }
        }

        /// <summary>
        /// After a change, ValidateCheckSize sets the field to 0, so _checkSize reads 0 whatever
        /// value was assigned; a layout is still pended.
        /// </summary>
        public int CheckSize
        {
            get => _checkSize;
            set
            {
                if (_checkSize != value)
                {
                    _checkSize = value;
                    ValidateCheckSize();
                    PendLayout();
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Every other constructor chains here. A new control has no symbols for either state, uses
        /// rectangle selection and supports edit in place.
        /// </summary>
        public Checkbox(MainWindow mainWindow)
            : base(mainWindow)
        {
            _checkedSymbolRef = null;
            _uncheckedSymbolRef = null;
            SelectionType = AtomCommandType.Rectangle;
            AddCapabilities(Capability.EditInPlace);
        }

        /// <summary>
        /// The bDisplay argument is not used.
        /// </summary>
        public Checkbox(MainWindow mainWindow, bool bDisplay)
            : this(mainWindow)
        {
        }

        public Checkbox(MainWindow mainWindow, Rectangle rect)
            : this(mainWindow)
        {
            BoundingBox = rect;
        }

        /// <summary>
        /// The type is set through the CheckboxType property, so the change also pends a layout.
        /// </summary>
        public Checkbox(MainWindow mainWindow, Rectangle rect, CheckboxType type)
            : this(mainWindow)
        {
            BoundingBox = rect;
            CheckboxType = type;
        }

        /// <summary>
        /// Loading runs after the base setup, so Load may replace the state set by the chained
        /// constructor.
        /// </summary>
        public Checkbox(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
            : this(mainWindow)
        {
            Load(node, bDisplay);
        }
        #endregion Constructors

        #region Old XML Loading

        /// <summary>
        /// Well, really this loads a few older versions
        /// </summary>
        private void LoadOlderVersions(IXPathNavigable nodeNavigable, bool bDisplay)
        {
            // Older formats are always loaded as plain check boxes, and the text, font and color
            // are rebuilt into a new label.
            string name;
            _checkboxType = CheckboxType.CheckBox;

            XPathNavigator node = nodeNavigable.CreateNavigator();

            var version = node.GetAttribute("version", string.Empty);
            FontDescr oldCheckFont = null;
            string oldCheckText = string.Empty;
            Color oldCheckColor = Color.Black;
            bool bOldCheckUsePropFont = false;
            string oldCheckRTEMarkedUpText = "";

            HorizontalJust checkboxTextPosition = HorizontalJust.Left;
            Label tempLabel = new Label(MainWindow, "", GetTextFormattingStyle(), HorizontalJust.Left, VerticalJust.Center, new Rectangle(0, 0, 0, 0));

            // Only version 1.0 files keep text, color and font in separate elements, and their
            // font starts as Arial 20 in case the file has no font element.
            if (version.Equals("1.0", StringComparison.OrdinalIgnoreCase))
            {
                bOldCheckUsePropFont = true;
                oldCheckFont = new FontDescr("Arial", 20, AtomFontStyle.Regular);
            }

            var iterator = node.SelectChildren(XPathNodeType.Element);

            while (iterator.MoveNext())
            {
                name = iterator.Current.Name;

                if (string.Equals(name, XmlNode_InitialCheckState, StringComparison.OrdinalIgnoreCase))
                {
                    _initialCheckState = XmlConvert.ToBoolean(iterator.Current.GetAttribute(XmlAttr_Value, string.Empty));
                    // Both fields are set directly, so unlike the current format no CheckedChanged
                    // event or symbol update runs here.
                    _isChecked = _initialCheckState;
                }
                else if (string.Equals(name, "textPosition", StringComparison.OrdinalIgnoreCase))
                {
                    string xmlAttrValue = iterator.Current.GetAttribute(XmlAttr_Value, string.Empty);
                    checkboxTextPosition = (HorizontalJust)TextConverter.Enum(typeof(HorizontalJust), xmlAttrValue, HorizontalJust.Center);
                }
                else if (string.Equals(name, AtomClosed.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
                {
                    // An embedded closed atom is converted through LoadAtomClosedToAtomOpen.
                    LoadAtomClosedToAtomOpen(iterator.Current, bDisplay);
                }
                else if (string.Equals(name, "markedUpText", StringComparison.OrdinalIgnoreCase))
                {
                    oldCheckRTEMarkedUpText = iterator.Current.GetAttribute(XmlAttr_Value, string.Empty);
                }
                else if (bOldCheckUsePropFont)
                {
                    // Text, color and font elements are read only for version 1.0 files and are
                    // skipped for other older versions.
                    if (string.Equals(name, XmlAttr_Text, StringComparison.OrdinalIgnoreCase))
                    {
                        oldCheckText = iterator.Current.GetAttribute(XmlAttr_Value, string.Empty);
                    }
                    else if (string.Equals(name, "foreColor", StringComparison.OrdinalIgnoreCase))
                    {
                        string xmlAttrValue = iterator.Current.GetAttribute(XmlAttr_Value, string.Empty);
                        oldCheckColor = TextConverter.Color(xmlAttrValue);
                    }
                    else if (string.Equals(name, "font", StringComparison.OrdinalIgnoreCase))
                    {
                        string fontName = iterator.Current.GetAttribute("fontFamily", string.Empty);
                        float fontSize = XmlConvert.ToSingle(iterator.Current.GetAttribute("fontSize", string.Empty));
                        AtomGraphicsUnit fontUnit = (AtomGraphicsUnit)TextConverter.Enum(typeof(AtomGraphicsUnit), iterator.Current.GetAttribute("gfxUnit", string.Empty), AtomGraphicsUnit.Pixel);
                        AtomFontStyle fontStyle = (AtomFontStyle)TextConverter.Enum(typeof(AtomFontStyle), iterator.Current.GetAttribute("style", string.Empty), AtomFontStyle.Regular);

                        // Only the point size conversion is guarded; if it throws, the earlier
                        // font stays. The fontSize parse above is outside the try.
                        try
                        {
                            IFontCalculator fontCalculator = FontCalculatorFactory.Create();
                            oldCheckFont = new FontDescr(fontName, fontCalculator.GetPointSize(fontName, fontSize, fontStyle, fontUnit), fontStyle);
                        }
                        catch
                        {
                            ////do nothing, keep the default font
                        }
                    }
                }
            }

            // sets marked up text using newly created label
            tempLabel.SetMarkupText(oldCheckRTEMarkedUpText);
            // The text position from the file sets the label's horizontal alignment, falling back
            // to Center when it does not parse.
            tempLabel.HorzJust = checkboxTextPosition;

            // The label becomes the content, placed to the right of the symbol.
            SetContent(tempLabel, SmartSymLayout.LabelRightSymbolLeft);

            // Version 1.0 text settings are applied after the label exists, with a transparent
            // text background.
            if (bOldCheckUsePropFont)
            {
                Font = oldCheckFont;
                TextColor = oldCheckColor;
                TextBackgroundColor = Color.Transparent;
                Text = oldCheckText;
            }
        }
        #endregion

    }
}
