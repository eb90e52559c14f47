/*
 * Loads and saves a message window's settings and text as XML child elements, and runs its text
 * selection, focus, caret placement, deletion and word-form replacement. Load reads the child
 * elements in any order by case-insensitive name, then applies derived state after the loop: the
 * child-atom capability, the scroll bar, the rebuilt text content and the caret. Save writes the
 * same element names back in a fixed order, with the base properties at the end. The selection is
 * held as the two fields _selectionStart and _selectionEnd, which the private SetSelection
 * overload keeps in step with the highlight list and the SelectionChanged event; deletion, focus
 * and caret code read them through HasSelection and GetOrderedSelection. Several members walk the
 * displayed lines from _startLine to _endLine through NextLine to find atom, slot and button
 * chunks.
 */
using AtlasCore.Refactor.AppManager;
using Brevity;
using PelteMex.Themes;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Atom;

public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>, IOnScreenKeyboardInput
{
    /// <summary>
    /// Element names are compared OrdinalIgnoreCase, so BkgColor and bkgcolor both match; an
    /// element that no branch matches is skipped. A value that does not parse falls back to the
    /// default passed to TextConverter; for example, an unreadable responseType gives Speak. When
    /// an element appears twice, the later one wins, and msgWndMode and symbolMode both write the
    /// same field, so whichever comes last sets the symbol mode. The method returns true on every
    /// path that completes.
    /// </summary>
    public override bool Load(XPathNavigator node, bool bDisplay)
    {
        // Held until after the loop so the text is inserted only once every format and mode
        // element has been read, wherever the content element sits in the file.
        string content = null;
        node.GetAttribute("version", string.Empty);

        XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
        while (iter.MoveNext())
        {
            if (string.Equals(iter.Current.Name, "bkgColor", StringComparison.OrdinalIgnoreCase))
                BkgColor = TextConverter.Color(iter.Current.GetAttribute(XmlAttr_Value, string.Empty));
            else if (string.Equals(iter.Current.Name, "defaultFormat", StringComparison.OrdinalIgnoreCase))
                _defaultTextFormat = TextFormatting.Load(iter.Current);
            else if (string.Equals(iter.Current.Name, "responseType", StringComparison.OrdinalIgnoreCase))
                ResponseType = (MsgWndResponse)TextConverter.Enum(typeof(MsgWndResponse), iter.Current.GetAttribute(XmlAttr_Value, string.Empty), MsgWndResponse.Speak);
            else if (string.Equals(iter.Current.Name, "isPassword", StringComparison.OrdinalIgnoreCase))
                _isPassword = TextConverter.Bool(iter.Current.GetAttribute(XmlAttr_Value, string.Empty), false);
            else if (string.Equals(iter.Current.Name, "saveInUseMode", StringComparison.OrdinalIgnoreCase))
                _saveInPlayMode = TextConverter.Bool(iter.Current.GetAttribute(XmlAttr_Value, string.Empty), false);
            else if (string.Equals(iter.Current.Name, "saveUserText", StringComparison.OrdinalIgnoreCase))
                SaveUserText = TextConverter.Bool(iter.Current.GetAttribute(XmlAttr_Value, string.Empty), false);
            else if (string.Equals(iter.Current.Name, "selectable", StringComparison.OrdinalIgnoreCase))
                Selectable = TextConverter.Bool(iter.Current.GetAttribute(XmlAttr_Value, string.Empty), false);
            else if (string.Equals(iter.Current.Name, "symbolateLocation", StringComparison.OrdinalIgnoreCase))
                SymbolateLoc = (SymbolateLocation)TextConverter.Enum(typeof(SymbolateLocation), iter.Current.GetAttribute(XmlAttr_Value, string.Empty), SymbolateLocation.OnTop);
            else if (string.Equals(iter.Current.Name, "symbolateHeight", StringComparison.OrdinalIgnoreCase))
                SymbolateHgt = TextConverter.Int(iter.Current.GetAttribute(XmlAttr_Value, string.Empty), 0);
            else if (string.Equals(iter.Current.Name, "symbolateWhat", StringComparison.OrdinalIgnoreCase))
                SymbolateWhat = (SymbolateWordType)TextConverter.Enum(typeof(SymbolateWordType), iter.Current.GetAttribute(XmlAttr_Value, string.Empty), SymbolateWordType.All);
            else if (string.Equals(iter.Current.Name, "symbolateSameWidth", StringComparison.OrdinalIgnoreCase))
                _symbolateSameWidth = TextConverter.Bool(iter.Current.GetAttribute(XmlAttr_Value, string.Empty), false);
            else if (string.Equals(iter.Current.Name, "msgWndMode", StringComparison.OrdinalIgnoreCase))
            {
                // This value form is compared case-sensitively: only the exact strings NoSymbols
                // and Symbolate change the symbol mode, and any other value leaves it as it was.
                string s = iter.Current.GetAttribute(XmlAttr_Value, string.Empty);
                if (s.Equals("NoSymbols"))
                    _messageWindowSymbolMode = SymbolMode.Off;
                else if (s.Equals("Symbolate"))
                    _messageWindowSymbolMode = SymbolMode.On;
            }
            else if (string.Equals(iter.Current.Name, "symbolMode", StringComparison.OrdinalIgnoreCase))
                _messageWindowSymbolMode = (SymbolMode)TextConverter.Enum(typeof(SymbolMode), iter.Current.GetAttribute(XmlAttr_Value, string.Empty), SymbolMode.Off);
            else if (string.Equals(iter.Current.Name, "editMode", StringComparison.OrdinalIgnoreCase))
                _editMode = (MessageWindowEditMode)TextConverter.Enum(typeof(MessageWindowEditMode), iter.Current.GetAttribute(XmlAttr_Value, string.Empty), MessageWindowEditMode.PlayMode);
            else if (string.Equals(iter.Current.Name, "spellMode", StringComparison.OrdinalIgnoreCase))
                _spellMode = (MessageWindowSpellMode)TextConverter.Enum(typeof(MessageWindowSpellMode), iter.Current.GetAttribute(XmlAttr_Value, string.Empty), MessageWindowSpellMode.None);
            else if (string.Equals(iter.Current.Name, "scrollMode", StringComparison.OrdinalIgnoreCase))
                _scrollMode = (MessageWindowScrollMode)TextConverter.Enum(typeof(MessageWindowScrollMode), iter.Current.GetAttribute(XmlAttr_Value, string.Empty), MessageWindowScrollMode.Scroll);
            else if (string.Equals(iter.Current.Name, "hjust", StringComparison.OrdinalIgnoreCase))
                _hJust = (HorizontalJust)TextConverter.Enum(typeof(HorizontalJust), iter.Current.GetAttribute(XmlAttr_Value, string.Empty), HorizontalJust.Left);
            else if (string.Equals(iter.Current.Name, "vjust", StringComparison.OrdinalIgnoreCase))
                _vJust = (VerticalJust)TextConverter.Enum(typeof(VerticalJust), iter.Current.GetAttribute(XmlAttr_Value, string.Empty), VerticalJust.Top);
            else if (string.Equals(iter.Current.Name, "scrollMode", StringComparison.OrdinalIgnoreCase))
                _scrollMode = (MessageWindowScrollMode)TextConverter.Enum(typeof(MessageWindowScrollMode), iter.Current.GetAttribute(XmlAttr_Value, string.Empty), MessageWindowScrollMode.Scroll);
            else if (string.Equals(iter.Current.Name, "content", StringComparison.OrdinalIgnoreCase))
                content = iter.Current.GetAttribute(XmlAttr_Value, string.Empty);
            else if (string.Equals(iter.Current.Name, "symbolateWords", StringComparison.OrdinalIgnoreCase))
            {
                // The value is a list split on the pipe character, and each part is trimmed. For
                // example, "cat | dog" gives the two entries cat and dog, while "a||b" keeps an
                // empty string as its middle entry.
                string symWords	= iter.Current.GetAttribute(XmlAttr_Value, string.Empty);
                if (string.IsNullOrEmpty(symWords))
                    SymbolateWords = null;
                else
                {
                    string[] tokens = symWords.Split('|');
                    if (tokens != null)
                    {
                        // Each symbolateWords element replaces the list with a new one instead of
                        // adding to an earlier list.
                        SymbolateWords = new List<string>();
                        for (int i = 0; i < tokens.Length; i++)
                            SymbolateWords.Add(tokens[i].Trim());
                    }
                }
            }
            else if (string.Equals(iter.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
                base.Load(iter.Current, bDisplay);
            else if (string.Equals(iter.Current.Name, "keyboardIntent", StringComparison.OrdinalIgnoreCase))
                KeyboardIntent = (KeyboardIntent)TextConverter.Enum(typeof(KeyboardIntent), iter.Current.GetAttribute(XmlAttr_Value, string.Empty), KeyboardIntent.None);
        }

        // Either design-capable edit mode lets the window accept child atoms. The flag is only
        // added here, never removed, so a PlayMode window keeps whatever Capabilities it already
        // had.
        if (_editMode == MessageWindowEditMode.DesignMode || _editMode == MessageWindowEditMode.PlayAndDesignMode)
            Capabilities |= Capability.AcceptChildren;

        // This runs before InitializeTextContent below, which takes its content width from
        // ContentWidth and that method's scroll bar check.
        if (_scrollMode == MessageWindowScrollMode.Page)
            SetNoScrollBar(true);
        
        // A content element with any value, even an empty one, rebuilds the text content. Without
        // a content element, the existing _textContent is kept as it is.
        if (content != null)
        {
            InitializeTextContent();
            InsertText(content);			
        }

        // Puts the caret at the start of the text and passes the password flag read above to the
        // content object, whether the content was just built or existed before.
        if (_textContent != null)
        {
            SafeMoveTo(false, new TextPosition(_textContent)); 
            _textContent.IsPassword = _isPassword;
        }

        return true;
    }
    /// <summary>
    /// Writes one element per setting, each holding its value in the XmlAttr_Value attribute, all
    /// inside a single object element that also carries the version and name. Load accepts these
    /// elements in any order.
    /// </summary>
    public override void Save(XmlWriter outputWriter)
    {
        outputWriter.WriteStartElement(XmlNode_Object);
        outputWriter.WriteAttributeString("version", _currentVersion);
        outputWriter.WriteAttributeString(XmlNode_Name, Name);
        // GetTextFormattingStyle fills _defaultTextFormat from the theme or the base style if it
        // is still null, so a format is written even when Load found no defaultFormat element.
        outputWriter.WriteStartElement("defaultFormat");
        GetTextFormattingStyle().Save(outputWriter);
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("bkgColor");
        outputWriter.WriteAttributeString(XmlAttr_Value, TextConverter.ToString(BkgColor));
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("responseType");
        outputWriter.WriteAttributeString(XmlAttr_Value, ResponseType.ToString());
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("isPassword");
        outputWriter.WriteAttributeString(XmlAttr_Value, _isPassword.ToString());
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("saveInUseMode");
        outputWriter.WriteAttributeString(XmlAttr_Value, _saveInPlayMode.ToString());
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("saveUserText");
        outputWriter.WriteAttributeString(XmlAttr_Value, SaveUserText.ToString());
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

        // Load splits this value on '|' and trims each part to rebuild SymbolateWords.
        outputWriter.WriteStartElement("symbolateWords");
        outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateProperties.SymbolateWordsString(SymbolateWords));
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("symbolateSameWidth");
        outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateAllSameWidth.ToString());
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("symbolMode");
        outputWriter.WriteAttributeString(XmlAttr_Value, this.SymbolMode.ToString());
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("editMode");
        outputWriter.WriteAttributeString(XmlAttr_Value, EditMode.ToString());
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("spellMode");
        outputWriter.WriteAttributeString(XmlAttr_Value, SpellMode.ToString());
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("scrollMode");
        outputWriter.WriteAttributeString(XmlAttr_Value, ScrollMode.ToString());
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("hjust");
        outputWriter.WriteAttributeString(XmlAttr_Value, _hJust.ToString());
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("vjust");
        outputWriter.WriteAttributeString(XmlAttr_Value, _vJust.ToString());
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("content");
        // By default only the markup of the paragraph format at the start position is stored. When
        // there is no text content, the stored value is an empty string.
        string content = _textContent != null ? _textContent.ParaFormatAt(_textContent.StartPositionOf()).GetMarkup() : "";
        // The full document markup replaces that value only in Design mode, and only for a window
        // that is editable outside PlayMode or is set to keep user text. For example, a PlayMode
        // window with SaveUserText false saves only the format markup.
        if (Mode == ApplicationMode.Design)
        {
            if (EditMode != MessageWindowEditMode.PlayMode || SaveUserText)
            {
                content = GetText(GetTextType.DocumentMarkup, true, true, true);
            }
        }
        outputWriter.WriteAttributeString(XmlAttr_Value, content);
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("keyboardIntent");
        outputWriter.WriteAttributeString(XmlAttr_Value, this.KeyboardIntent.ToString());
        outputWriter.WriteEndElement();

        outputWriter.WriteStartElement("selectable");
        outputWriter.WriteAttributeString(XmlAttr_Value, Selectable.ToString());
        outputWriter.WriteEndElement();

        // The base object writes its own content inside this element before the element is closed.
        base.Save(outputWriter);

        outputWriter.WriteEndElement();
    }
    /// <summary>
    /// Counts media references in the text only under the same condition Save uses for writing the
    /// full document markup, so the counted references match the stored content.
    /// </summary>
    public override void IncrementReferences(ProjectSys.MpsContext context)
    {
        base.IncrementReferences(context);

        if (Mode == ApplicationMode.Design)
        {
            if (_editMode != MessageWindowEditMode.PlayMode || SaveUserText)
            {
                if (_textContent != null)
                    _textContent.IncrementReferences(context.MediaManager, GetRefPath());
            }
        }
    }
    /// <summary>
    /// Any background alpha below 255, such as 128, makes the window count as transparent; only a
    /// fully opaque background does not.
    /// </summary>
    public override bool IsTransparent => _bkgColor.A != 255;
    public override bool HasHitTestChildren
    {
        get
        {
            if (HasChildren) return true;
            return HasVisibleAtomChunks();
        }
    }
    /// <summary>
    /// Walks the displayed lines from _startLine through _endLine inclusive and stops at the first
    /// AtomChunk it finds, so lines scrolled out of view are never examined. A null _startLine
    /// returns false at once.
    /// </summary>
    private bool HasVisibleAtomChunks()
    {
        TextLine currTextLine = _startLine;
        while (currTextLine != null)
        {
            foreach (ContentChunk chunk in currTextLine.Chunks)
                if (chunk is AtomChunk)
                    return true;
            if (currTextLine == _endLine)
                break;
            currTextLine = _textContent.NextLine(currTextLine);
        }

        return false;
    }
    /// <summary>
    /// When the visible text holds atom chunks, this builds a new list on each call, with the child
    /// atoms first and then each chunk's atom in line and chunk order. Otherwise the base list is
    /// returned unchanged.
    /// </summary>
    public override ReadOnlyCollection<Atom> HitTestChildren
    {
        get
        {
            // FORCE ALL ATOM CHUNKS (like SymButtonChunk) TO BE IN THE HIT TEST LIST

            if (!HasVisibleAtomChunks())
                return base.HitTestChildren;

            // A fresh list is built because the base collection does not include atoms that are
            // embedded in text chunks.
            List<Atom> list = new List<Atom>();

            if (_children != null)
            {
                foreach (Atom atom in _children)
                    list.Add(atom);
            }

            TextLine currTextLine = _startLine;
            while (currTextLine != null)
            {
                foreach (ContentChunk chunk in currTextLine.Chunks)
                {
                    AtomChunk atomChunk = chunk as AtomChunk;
                    if (atomChunk != null)
                        list.Add(atomChunk.Atom);
                }
                if (currTextLine == _endLine)
                    break;
                currTextLine = _textContent.NextLine(currTextLine);
            }

            return list.AsReadOnly();
        }
    }
    /// <summary>
    /// Wrapping can change only while the window holds no plain text. If there is any text, the
    /// method throws InvalidOperationException and leaves _noWrap unchanged. On empty content, it
    /// also resets the horizontal justification of the whole range to Left. With no content yet,
    /// only _noWrap is stored, and InitializeTextContent copies it into the next content it builds.
    /// </summary>
    public void SetNoWrap(bool noWrap)
    {
        if (_textContent != null)
        {
            string text = GetText(GetTextType.Plain, false, false, false);
            if (text != null && text.Length > 0)
                throw new InvalidOperationException("Attempt to set wrapping on a non-empty message window.");
            
            _textContent.NoWrap = noWrap;
            _textContent.SetHorzJust(_textContent.StartPositionOf(), _textContent.EndPositionOf(), PelteMex.Core.HorizontalJust.Left);
        }
        _noWrap = noWrap;
    }
    public void Resize(Rectangle r)
    {
        // The bounds are set first so that ResizeContent works from the new rectangle.
        BoundingBox = r;
        ResizeContent();
    }

    public async Task Print()
    {
        // When Create returns null, nothing is printed and the task completes at once.
        var factory = MessageWindowPrinterFactory.Create();
        if (factory != null)
            await factory.Print(this);
    }
    /// <summary>
    /// The position is ignored; the whole window is repainted.
    /// </summary>
    private void DisplayLineFrom(TextPosition ipos)
    {
        Invalidate();
    }
    /// <summary>
    /// With no page, the window counts as on top only when its parent is the MainWindow. Otherwise
    /// a non-empty r is converted to screen coordinates, and the main window reports whether this
    /// atom is obscured there. An empty r is passed on unconverted.
    /// </summary>
    private bool OnTopPage(Rectangle r)
    {
        if (PageOf() == null)   // Provides assurance against a missing or mis-numbered page.
        {
            if (Parent is MainWindow)
                return true;
            else
                return false;
        }

        Rectangle screenRect = Rectangle.Empty;
        if (r != Rectangle.Empty)
        {
            screenRect = r;
            ClientToScreen(ref screenRect);
        }
        return !_mainWindow.IsAtomObscured(this, screenRect);
    }
    /// <summary>
    /// A selection exists only when both ends are set; a single set end counts as no selection.
    /// </summary>
    public bool HasSelection()
    {
        return _selectionStart != null && _selectionEnd != null;
    }
    /// <summary>
    /// Returns early when nothing is selected, so no event, repaint or spelling update happens
    /// then. Otherwise both ends are nulled, the highlights are dropped, and SelectionChanged fires
    /// with two null positions.
    /// </summary>
    public void ClearSelection()
    {
        if (!HasSelection())
            return;

        SetSelection(null, null, true);
        Invalidate();

        EvaluatePosition(false);
        UpdateSpelling(MsgWndActionType.ClearSelection);
    }

    /// <summary>
    /// Offers the other inflected forms of the word at the stem positions in a list dialog, and
    /// replaces the word with the user's pick. The stem is lowercased for lookup, and a lowercase
    /// pick is passed through Capitalize when the original started with a capital. The command
    /// stops silently when there is no active lemma service, no usable stem, no root, or no form
    /// other than the stem itself.
    /// </summary>
    public async Task ShowMorphVariants()
    {
        if (LWDataManager.ActiveLemmaBoss == null)
            return;

        string stem = GetMorphStem();
        if (stem == null || stem.Length == 0)
            return;

        // ensure lower case for the callers
        bool wasCaps = char.IsUpper(stem[0]);
        if (wasCaps)
            stem = Uncapitalize(stem);

        // An empty root list ends the command before any dialog is shown.
        List<Parteme> rootParteme = LWDataManager.ActiveLemmaBoss.GetRootPartemeList(stem, false);   // checks root and morphs
        if (rootParteme.Count == 0)
            return;

        // Forms from several roots are merged into one list, without duplicates and without the
        // stem itself; AddForms does the filtering.
        List<string> formList = new List<string>();
        foreach (Parteme referent in rootParteme)
            AddForms(referent, ref formList, stem);
        if (formList == null || formList.Count < 1)
            return;

        // Put up a list dialog and get the user's choice
        using (var slp = AppMngr.GetSystemDialog<IStringListPickerDialog>(this.MainWindow))
        {
            slp.SetListFontSize(24);
            slp.InitializeDialog("Select Word Form", formList);
            // Only OK with a non-empty choice changes the text; cancelling or an empty value
            // leaves the word as it was.
            if (await slp.ShowDlg() == DialogReturn.Ok && slp.CurrentValue != null && slp.CurrentValue.Length > 0)
            {
                string replacement = slp.CurrentValue;
                // if the original word was capitalized, capitalize the replacement if needed
                if (wasCaps && char.IsLower(replacement[0]))
                    replacement = Capitalize(replacement);

                // The undo frame wraps the whole replacement, which for a symbol button is a
                // delete followed by an insert, so one undo restores the original word.
                OpenUndoFrame();
                ReplaceMorphStem(TextContent.ConvertRawText(replacement));
                CloseUndoFrame();
            }
        }
    }

    // Assumes a word is selected when we are called

    public void ChangeMorphVariant(string targetPOS)
    {
        if (LWDataManager.ActiveLemmaBoss == null)
            return;

        string stem = GetMorphStem();
        if (stem == null || stem.Length == 0)
            return;

        bool wasCaps = char.IsUpper(stem[0]);
        if (wasCaps)
            stem = Uncapitalize(stem);  // ensure lower case for the caller

        string replacement = LWDataManager.ActiveLemmaBoss.GetInflectedWord(stem, targetPOS);
        if (replacement != null)
        {
            // if our original was capitalized, capitalize the replacement if needed
            if (wasCaps && char.IsLower(replacement[0]))
                replacement = Capitalize(replacement);
            ReplaceMorphStem(TextContent.ConvertRawText(replacement));
        }
    }

    /// <summary>
    /// Returns the trimmed plain text between the stem positions. It returns null when there are no
    /// stem positions, when the text is empty, or when the text still contains whitespace or any
    /// punctuation other than an apostrophe. For example, don't passes, but well-known fails
    /// because a hyphen counts as punctuation.
    /// </summary>
    private string GetMorphStem()
    {
        if (GetStemPositions(true, out TextPosition p1, out TextPosition p2) == false)
            return null;

        string stem = GetText(p1, p2, GetTextType.Plain, false, false, false);
        stem = stem.Trim();

        if (string.IsNullOrEmpty(stem))
            return null;

        for (int i = 0, n = stem.Length; i < n; i++)
        {
            char c = stem[i];
            if (Char.IsWhiteSpace(c) || Char.IsPunctuation(c) && c != '\'')  // Allow for a contraction; approximately covers expected cases
                return null;
        }

        return stem;
    }

    /// <summary>
    /// When the character at the stem start is not an embedded object, the plain-text path
    /// ReplaceStem is used. Otherwise that character must be a SymButtonChunk, or nothing happens.
    /// The button is then deleted, and a new button is inserted with the same symbol reference and
    /// the new word.
    /// </summary>
    private void ReplaceMorphStem(string newWord)
    {
        if (GetStemPositions(true, out TextPosition p1, out TextPosition p2) == false)
            return;

        if (IsEmbeddedObject(_textContent.CharacterAt(p1)) == false)
        {
            ReplaceStem(newWord, true);
            return;
        }

        SymButtonChunk chunk = _textContent.ChunkFromPosition(p1) as SymButtonChunk;
        if (chunk == null)
            return;

        // Remember the current position for later, and stick a marker there
        _textContent.EmbedPositionMarker(CurrentPosition, "ReplacePosition");

        // Remember the symbol (do this before selecting and deleting!)
        var symRef = chunk.SymbolRef;

        // Select it and delete
        Select(p1, _textContent.NextPosition(p2));
        // The selection runs to the position after p2 because selection ends sit one past the last
        // included character, the same convention GetOrderedSelection undoes with PrevPosition.
        DeleteSelection();

        // And insert it
        InsertButton(newWord, symRef, null, null);

        // Move to the remembered position
        TextPosition remembered = _textContent.ExtractPositionMarker("ReplacePosition");
        // The caret is stored as a named marker inside the content because the delete and insert
        // shift positions. It is restored only if the marker is found again.
        if (remembered != null)
            SafeMoveTo(true, remembered);
    }

    //
    // Accumulate all forms for a given root parteme. 
    // omitWord is the lower case indication of the input word, so we don't repeat 
    // it on the form list.
    //
    private void AddForms(Parteme rootParteme, ref List<string> formList, string omitWord)
    {
        if (LWDataManager.ActiveLemmaBoss == null)
            return;

        List<string> forms = LWDataManager.ActiveLemmaBoss.GetAllInflectedForms(rootParteme);
        if (forms != null)
        {
            foreach (string w in forms)
            {
                // Uses an exact, case-sensitive match, so only the lowercase input word and forms
                // already gathered from an earlier root are skipped.
                if (w == omitWord || formList.Contains(w))
                    continue;
                formList.Add(w);
            }
        }
    }

    /// <summary>
    /// A hidden window never takes focus. Outside Design mode, the window must be Selectable and
    /// its edit mode must include play. In Design mode, a PlayMode window refuses focus, and any
    /// other mode accepts it only while the window is selected and being edited in place.
    /// </summary>
    public virtual bool AcceptsFocusNow()
    {
        if (!IsVisible())
            return false;

        if (Mode != ApplicationMode.Design)
            return Selectable && (EditMode == MessageWindowEditMode.PlayMode || EditMode == MessageWindowEditMode.PlayAndDesignMode);

        if (EditMode == MessageWindowEditMode.PlayMode)
            return false;

        // Also focus on an atom message window when it is detected that user edit actions are happening
        return Selected && _editingInPlace;
    }
    /// <summary>
    /// Start puts the caret at the text position nearest the point without selecting anything, and
    /// returns null for a PlayMode window. Any other command ends in-place editing and clears the
    /// selection. Every path except the PlayMode refusal returns this window.
    /// </summary>
    public override Atom EditInPlace(EditInPlaceCmd eCmd, Point p)
    {
        if (eCmd == EditInPlaceCmd.Start)
        {
            if (EditMode == MessageWindowEditMode.PlayMode)
                return null;
            _editingInPlace = true;
            // The content scrolls horizontally by ContentXOffset, so the offset is added to turn
            // the window x into a content x before the hit test.
            int x = p.X + ContentXOffset;
            float offX, offY;
            ContentChunk chunk;
            TextPosition position = XYToPosition(x, p.Y, true, out chunk, out offX, out offY);  // returnClosest = true
            SafeMoveTo(false, position);
        }
        else
        {
            _editingInPlace = false;
            ClearSelection();
        }
        return this;
    }
    public override bool Selected
    {
        get
        {
            return base.Selected;
        }
        // In Design mode, assigning either true or false also makes this window the main window's
        // Focus.
        set
        {
            base.Selected = value;
            if (Mode == ApplicationMode.Design)
                _mainWindow.Focus = this;
        }
    }
    /// <summary>
    /// When focus is not accepted, HasFocus is cleared, and the method returns false for a request
    /// to gain focus and true for a loss. Otherwise ForceFocus keeps focus even on a loss request,
    /// and gaining focus places and shows the caret. A selection is repainted so its highlight
    /// reflects the new state.
    /// </summary>
    public override bool OnFocus(bool bFocus)
    {
        if (!AcceptsFocusNow())
        {
            HasFocus = false;
            if (bFocus)
                return false;
            else return true;
        }
        HasFocus = ForceFocus || bFocus;
        if (HasFocus)
        {
            _mainWindow.SetCaretRect(this, GetCursorRect());
            _mainWindow.ShowCaret(this);
        }
        if (HasSelection())
            Invalidate();
        return true;
    }

    /// <summary>
    /// Adds one screen item for each slot or slot-button chunk on the visible lines, with ids
    /// counting up from SlotBaseId. It then adds one item for each single-line misspelling, with
    /// ids counting up from 2000, and finally the base items.
    /// </summary>
    public override void OnAddToScreenModel(List<IScreenModelItem> modelList, ScreenModelFlags flags, bool isRootAtom)
    {
        TextLine currTextLine = _startLine;
        int slotId = SlotBaseId;
        while (currTextLine != null)
        {
            for (int i = 0; i < currTextLine.Chunks.Count; i++)
            {
                ContentChunk chunk = currTextLine.NthChunk(i);
                if (chunk is SlotButtonChunk || chunk is SlotChunk)
                {
                    TextPosition tp = new TextPosition(chunk);
                    // remember we are talking about nominal positions
                    _textContent.PositionToXY(_startLine, tp, out float x, out float y);
                    // PositionToXY measures from _startLine, and adding the line height minus the
                    // chunk height aligns the chunk to the bottom of its line. For example, a
                    // 30-pixel line with a 20-pixel chunk moves y down by 10.
                    y += currTextLine.GetHeight() - chunk.GetHeight(out float descent);
                    Rectangle r = Rectangle.Round(new RectangleF(x, y, chunk.GetWidth(), chunk.GetHeight(out descent)));
                    LocalToScreen(ref r);
                    modelList.Add(new ScreenModelItem(this, r, slotId, chunk.GetSpeakingText(0, 0),
                        ScreenModelItemFlags.IsSelectable, false));
                    slotId++;
                }
            }
            if (currTextLine == _endLine)
                break;
            currTextLine = _textContent.NextLine(currTextLine);
        }

        // Gather possible spelling correction actions
        slotId = 2000;
        foreach (TextRange range in _misspellings)
        {
            float left, upper, right, lower;
            if (range.GetXYs(this, out left, out upper, out right, out lower))
            {
                // Only ranges with equal top and bottom, which lie on one line, are reported; a
                // misspelling that wraps across lines is left out.
                if (upper == lower)
                {
                    // We're just going to use the term-level bounds to give Windows a reasonable
                    // idea of where the text insertion point is located... this is tricky with embedded 
                    // graphics so...fake it for now...
                    float lineDescent;
                    float lineHeight = _textContent.LineFromPosition(range.StartPos).GetHeightAndDescent(out lineDescent);
                    // The top is raised from upper by the line height minus its descent, and the
                    // box is one line tall. For example, a height of 20, a descent of 4 and an
                    // upper of 100 give a top of 84 and a height of 20.
                    Rectangle r = Rectangle.Round(new RectangleF(left, upper - (lineHeight - lineDescent), right - left, lineHeight));
                    ClientToScreen(ref r);
                    modelList.Add(new ScreenModelItem(this, r, slotId++, "spelling", ScreenModelItemFlags.IsSelectable, false));
                }
            }
        }
        base.OnAddToScreenModel(modelList, flags, isRootAtom);
    }

    /// <summary>
    /// Registers the range for undo before clearing the selection and deleting. After the delete, a
    /// full redisplay, or a no-wrap line that must scroll sideways, moves the caret through
    /// SafeMoveTo; in the common case CurrentPosition is set directly and the position and spelling
    /// state are refreshed.
    /// </summary>
    public void DeleteSelection()
    {
        if (!HasSelection())
            return;

        // p1 is the first selected position and p2 the last included one, whichever direction the
        // selection was made in.
        GetOrderedSelection(out TextPosition p1, out TextPosition p2);

        // If either endpoint of the range is dead, we don't have enough intelligence to do the right thing.
        // The safest thing is to clear the selection and not do the delete.
        if (!IsLivePosition(p1) || !IsLivePosition(p2))      // TextContent-level method
        {
            // Cached positions are checked again, and the selection is dropped without deleting
            // anything or touching the undo stack.
            ValidateCachedPositions();
            ClearSelection();
            Invalidate();
            return;
        }

        _undoStack.RegisterDelete(p1, p2);     // register the selected text for undo

        ClearSelection();
        // DeleteText may move _startLine through the ref parameter, and it reports whether the
        // whole view needs a redisplay. A null result returns before MarkAsModified, so the window
        // is not marked modified in that case.
        TextPosition iPos = _textContent.DeleteText(p1, p2, ref _startLine, out bool redisplay);
        if (iPos == null)
        {
            ValidateCachedPositions();
            Invalidate();
            return;
        }

        if (redisplay)
        {
            SafeMoveTo(true, iPos);
            // Called after the caret moves because SafeMoveTo and the delete may have changed
            // which line is first on screen.
            ResetStartLine(_startLine);
            Invalidate();
        }
        else if (_noWrap)
        {
            if (MustScrollLeftOrRight(iPos))
            {
                SafeMoveTo(true, iPos);
                Invalidate();
            }
            else
            {
                CurrentPosition = iPos;
                DisplayLineFrom(iPos);
                EvaluatePosition();
                UpdateSpelling(MsgWndActionType.Delete);
            }
        }
        else
        {
            CurrentPosition = iPos;
            DisplayLineFrom(iPos);
            EvaluatePosition();
            UpdateSpelling(MsgWndActionType.Delete);
        }
        MarkAsModified();
    }
    private void MarkAsModified()
    {
        _isModified = true;
    }
    /// <summary>
    /// Goes through the public SetSelection, so an invalid or equal pair clears the selection
    /// instead, and DeleteSelection then does nothing. p2 is an end position one past the last
    /// character to delete.
    /// </summary>
    public void DeleteRange(TextPosition p1, TextPosition p2)
    {
        SetSelection(p1, p2);
        DeleteSelection();
    }
    /// <summary>
    /// Orders the two selection ends, then steps the larger one back by one. For example, a start
    /// of 8 and an end of 3 give p1 = 3 and p2 = PrevPosition(8). With no selection, allForNone
    /// returns the whole content, or nulls if its ends are out of order or fail validation; without
    /// allForNone, both are null.
    /// </summary>
    private void GetOrderedSelection(out TextPosition p1, out TextPosition p2,
        bool allForNone)            // Default version doesn't take this argument.
    {
        if (!HasSelection())
        {
            if (allForNone == false)
                p1 = p2 = null;
            else
            {
                p1 = _textContent.StartPositionOf();
                p2 = _textContent.EndPositionOf();

                if (p1 > p2 || !_textContent.ValidatePosition(p1) || !_textContent.ValidatePosition(p2))
                    p1 = p2 = null;
            }
            return;
        }

        if (_selectionStart > _selectionEnd)
        {
            p1 = _selectionEnd;
            p2 = _textContent.PrevPosition(_selectionStart);
        }
        else
        {
            p1 = _selectionStart;
            p2 = _textContent.PrevPosition(_selectionEnd);
        }
    }
    private void GetOrderedSelection(out TextPosition p1, out TextPosition p2)
    {
        GetOrderedSelection(out p1, out p2, false);
    }
    /// <summary>
    /// Equal positions, or either position failing validation, clear the selection; otherwise both
    /// ends are stored and SelectionChanged fires. In both cases the position state, spelling and
    /// painting are refreshed afterward, so a clear that had a selection refreshes them twice.
    /// </summary>
    public void SetSelection(TextPosition pos1, TextPosition pos2)
    {
        if (!_textContent.ValidatePosition(pos1) || !_textContent.ValidatePosition(pos2) || pos1 == pos2)
            ClearSelection();
        else
            SetSelection(pos1, pos2, true);  // fire the Selection Changed event
        EvaluatePosition(false);
        UpdateSpelling(MsgWndActionType.SetSelection);
        Invalidate();
    }
    /// <summary>
    /// setPos1 and setPos2 let one end change while the other stays. When either end is null, the
    /// highlight list is dropped entirely. Otherwise the old highlights are cleared and one
    /// selection highlight is added from the smaller end to the position before the larger end,
    /// unless PrevPosition returns null.
    /// </summary>
    private void SetSelection(TextPosition pos1, bool setPos1, TextPosition pos2, bool setPos2,
        bool fireSelectionChangedEvent)
    {
        if (setPos1)
            _selectionStart = pos1;
        if (setPos2)
            _selectionEnd = pos2;
        if (_selectionStart == null || _selectionEnd == null)
            _highlights = null;
        else
        {
            // get rid of all highlights that correspond to the selection and
            // add the selection highlight
            ClearHighlights();
            TextPosition p1, p2;
            if (_selectionStart <= _selectionEnd)
            {
                p1 = _selectionStart;
                p2 = _textContent.PrevPosition(_selectionEnd);
            }
            else
            {
                p1 = _selectionEnd;
                p2 = _textContent.PrevPosition(_selectionStart);
            }
            if (p2 != null)
                AddToHighlights(p1, p2, TTSRangeHighlightType.MsgWndSelection, Color.Transparent);
        }

        // This is a bit of a hack.  When the message window's selection changes,
        // any selected resizable button needs to no longer be selected for resizing.
        // In order to avoid bidirectional dependencies by having button know about
        // selections in text containers, rather than add a direct call here, I add a
        // method to the TextContainer that the MessageWindow calls
        // when its selection changes.
        ClearResizingChunk();

        // The event fires last, after the highlights and the resizing chunk have already been
        // updated, so handlers see the final state.
        if (fireSelectionChangedEvent && SelectionChanged != null)
            SelectionChanged(this, _selectionStart, _selectionEnd);
    }
    /// <summary>
    /// Repaints only when a resizing chunk was actually cleared.
    /// </summary>
    private void ClearResizingChunk()
    {
        if (_textContent.HasResizingChunk)
        {
            _textContent.ClearResizeChunk();
            Invalidate();
        }
    }

    /// <summary>
    /// Returns an empty rectangle while text is selected, when there is no content, when the caret
    /// spot is obscured, or when the caret starts beyond the client area. The caret is as tall as
    /// its line, clipped at the client bottom. For example, a line from y 90 to 110 in a client 100
    /// high keeps a height of 10.
    /// </summary>
    private Rectangle GetCursorRect()
    {
        if ((HasSelection() || _textContent == null))
            return Rectangle.Empty;
        UpdateTransform();
        _textContent.PositionToXY(_startLine, _currentPosition, out float x, out float y);
        x -= ContentXOffset;
        TextLine currLine = _textContent.LineFromPosition(_currentPosition);
        // Falls back to the first displayed line when the caret position maps to no line.
        if (currLine == null)
            currLine = _startLine;

        Rectangle r = ClientRect;
        // Make the width of the 1-pixel exactly an integral number of pixels so that we don't get
        // "half-width" contributions for antialiasing of the second pixel.
        Rectangle cr = Rectangle.Round(new RectangleF(x, y, 1.0f, currLine.GetHeight()));
        if (!OnTopPage(cr))
            return Rectangle.Empty;
        if (cr.X > r.Width || cr.Y > r.Height)
            return Rectangle.Empty;
        if (cr.Bottom > r.Height)
            cr.Height -= (cr.Bottom - r.Height);
        ClientToScreen(ref cr);
        // The width is set after screen conversion, from the thick-cursor setting: 2 pixels when
        // it is on, otherwise 1.
        cr.Width = AppMngr.SettingsCache.MsgWndThickCursor ? 2 : 1;
        return cr;
    }
    private void SetSelection(TextPosition pos1, TextPosition pos2, bool fireSelectionChangedEvent)
    {
        SetSelection(pos1, true, pos2, true, fireSelectionChangedEvent);
    }

    /// <summary>
    /// Builds new, empty text content and disposes the old one, keeping its start paragraph format
    /// and vertical justification. With no old content, the default paragraph format with _hJust
    /// and the loaded _vJust are used. The caret goes to the start, the selection is cleared
    /// without firing SelectionChanged, and the strip-speech, no-wrap and symbolate settings are
    /// copied in. Text is not carried over, so Load inserts it afterward.
    /// </summary>
    protected void InitializeTextContent()
    {
        ParaFormatting paraFormat;
        VerticalJust vJust = _vJust;
        if (_textContent != null)
        {
            paraFormat = _textContent.ParaFormatAt(_textContent.StartPositionOf());
            vJust = _textContent.VJust;
            _textContent.Dispose();
        }
        else
            paraFormat = DefaultParaFormat(_hJust);

        _textContent = new TextContent(this, null, ContentWidth(), ContentHeight(),
            GetTextFormattingStyle(), paraFormat, vJust, ShowCodeNow(), _isPassword, false);

        _startLine = _textContent.GetFirstLine();
        ResetStartLine(_startLine);

        _currentPosition = _textContent.StartPositionOf();
        SetSelection(null, null, false);	// Don't invoke the Changed event
        _textContent.StripSpeech = AppMngr.SettingsCache.StripSpeechStyles;
        _textContent.NoWrap = _noWrap;
        _textContent.AlwaysSymbolate = Symbolate;
        ContentXOffset = 0;
    }
    /// <summary>
    /// Passes true to the content only while the window belongs to no page.
    /// </summary>
    private bool ShowCodeNow()
    {
        return PageOf() == null;
    }
    /// <summary>
    /// The client width, minus the scroll bar width unless the scroll bar is turned off. For
    /// example, a 300-pixel client with a 16-pixel bar gives 284.
    /// </summary>
    private int ContentWidth()
    {
        int result = ClientRect.Width;
        if (!_noScrollBar)
            result -= _ScrollBarWidth;

        return result;
    }
    private int ContentHeight()
    {
        return ClientRect.Height;
    }
    /// <summary>
    /// Every window gets the same fixed values; only the horizontal justification varies.
    /// </summary>
    public static ParaFormatting DefaultParaFormat(HorizontalJust hJust)
    {
        return new ParaFormatting(1.0f, 10.0f, hJust, 0.0f);
    }
    
    /// <summary>
    /// A theme helper's text formatting takes precedence; without a helper, the base class style is
    /// used.
    /// </summary>
    private TextFormatting GetBaseTextFormatting()
    {
        ThemePropHelper helper = GetThemePropHelper();
        if (helper != null)
            return helper.GetTextFormatting();

        return base.GetTextFormattingStyle();
    }
    /// <summary>
    /// Filled on first use and then cached, so a later change to the theme or base style is not
    /// seen until _defaultTextFormat is replaced, for example by Load.
    /// </summary>
    public override TextFormatting GetTextFormattingStyle()
    {
        if (_defaultTextFormat == null)
            _defaultTextFormat = GetBaseTextFormatting();
         return _defaultTextFormat;
    }
    /// <summary>
    /// Copies the current default format so the cached object is not changed in place, swaps in the
    /// font and passes the copy on. It reads _defaultTextFormat directly rather than through
    /// GetTextFormattingStyle, so the lazy fill does not run here.
    /// </summary>
    protected void SetDefaultTFFont(FontDescr descr)
    {
        TextFormatting tf = new TextFormatting(_defaultTextFormat);
        tf.FontDescr = descr;
        RefreshFromTextFormatChange(tf);
    }
}
