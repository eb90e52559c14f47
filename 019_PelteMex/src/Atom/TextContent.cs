/*
 * Holds one atom's rich text as an ordered list of paragraphs, each made of wrapped lines of
 * content chunks, and addresses places in it with TextPosition values of paragraph, line, chunk
 * and in-chunk index. Edits such as inserts, deletes, formatting and speech styles are handed to
 * the paragraphs concerned and then rewrapped with WrapFrom. Because rewrapping moves positions, a
 * caller embeds a named position marker before the rewrap and extracts it afterwards. Insert and
 * delete calls are bracketed by PreChangeSymbolateCheck and PostChangeSymbolateCheck, which
 * resymbolate all content when the widest symbol button changes and the owner wants equal widths.
 * Layout queries walk lines across paragraph boundaries using line height plus leading, offset by
 * vertical justification; drawing is delegated to a renderer, with the drawing DC held in a field
 * for the length of the call, and chunk resizing runs as SetResizeChunk, BeginResizing,
 * UpdateResizing, EndResizing over shared resize fields.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Xml.XPath;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using Common.Base.DataTypes;
using ProjectSys;

namespace PelteMex.Atom
{
	/// <summary>
	/// One instance owns its paragraphs: disposing it disposes them, and a clone gets deep copies
	/// re-owned by the clone rather than shared paragraph objects.
	/// </summary>
	public class TextContent : ICloneable, IDisposable
	{
		// coloring the text background when highlighting is turned on
        public static Color HighlightColor = Color.FromArgb(128,100,130,255);

        /// <summary>
        /// Named bullet characters for paragraph bullets; NoBulletChar is the null character, the
        /// same one-character value that IsEmbeddedObject checks for.
        /// </summary>
        public static char NoBulletChar = '\0';
        public static char DefaultBulletCharacter = '\u2022';
        public static char FilledCircleBulletCharacter = '\u2022';
        public static char OpenCircleBulletCharacter = '\u25E6';
        public static char FilledSquareBulletCharacter = '\u25AA';
        public static char OpenSquareBulletCharacter = '\u25AB';
        public static char DashBulletCharacter = '\u2212';

        public const int MAX_IMAGE_SIZE = 100;

        /// <summary>
        /// Created by the factory in the base constructor; Draw, DrawForResize and
        /// InitResizeDoubleBuffer all delegate to it.
        /// </summary>
        private ITextContentRenderer _renderer;
        /// <summary>
        /// Every TextPosition.ParaIdx indexes this list, so inserting or removing a paragraph
        /// shifts the index of every later one and invalidates positions held past that point.
        /// </summary>
        private List<Paragraph> _paragraphs;
        /// <summary>
        /// Stays null until AddWraparoundChunk adds the first entry; AllowableLineWidth treats null
        /// as having no wraparound objects.
        /// </summary>
        private List<WraparoundChunk> _wraparoundChunks = null;
        /// <summary>
        /// Content-wide width, used for new paragraphs, for the wraparound width limit and for the
        /// width left beside a wraparound object.
        /// </summary>
        private float _maxWidth;
        /// <summary>
        /// Visible height limit used by the visible-line searches, PositionToXY,
        /// GetTextPositionVisibility and GetTopYOffset.
        /// </summary>
        private float _maxHeight;
        private VerticalJust _vJust;
        private float _hTabSize;
        /// <summary>
        /// Supplies the fallback DC, the client DC for resize drawing and the symbolate settings
        /// read through IAtomSymbolatable.
        /// </summary>
        private Atom _owner;
        /// <summary>
        /// Non-null only while Draw or DrawForResize is running, so the DC property hands renderer
        /// code the DC it is drawing into.
        /// </summary>
        private IAtomDC _drawingDC;

        /// <summary>
        /// Resolution order is the DC set for the current draw call, then the owner's DC, then null
        /// when there is no owner.
        /// </summary>
        internal IAtomDC DC {
            get {
                if (_drawingDC != null)
                    return _drawingDC;
                if (_owner != null)
                    return _owner.DC;
                return null;
            }
        }

        public List<WraparoundChunk> WraparoundChunks {
            get { return _wraparoundChunks; }
        }

        /// <summary>
        /// Set from the singleLine constructor flag; PreprocessInputText then strips paragraph
        /// tags, DoInsertText refuses paragraph breaks into non-empty content and DoDeleteText
        /// never removes the end-of-paragraph cap.
        /// </summary>
        internal bool NoWrap;
        public bool ShowCode;           //# if true, show {:onCode} and {:offCode} tags
        /// <summary>
        /// Read by DoInsertSymButton, which inserts the label as plain text instead of a symbol
        /// button chunk when this is set.
        /// </summary>
        public bool DontAllowSymbols;   //# if true, don't make image chunks
        /// <summary>
        /// Read by the quick-text constructor when it chooses the type of the initial chunk.
        /// </summary>
        public bool AlwaysSymbolate;    //# if true, inserted text is always {:symButton}

        /// <summary>
        /// Selected chunk for resizing, set by SetResizeChunk and cleared by ClearResizeChunk; the
        /// frame handles and hit tests are computed around it.
        /// </summary>
        private ContentChunk _resizingChunk;
        /// <summary>
        /// True from a successful BeginResizing until EndResizing, whether the resize is cancelled
        /// or applied.
        /// </summary>
        private bool _weAreResizing;
        /// <summary>
        /// Handle being dragged; it decides which edges follow the mouse in UpdateResizeRectangle
        /// and which stay fixed at the pivot.
        /// </summary>
        private ResizeFramePartType _resizingDragPoint;
        /// <summary>
        /// Fixed corner or edge of the drag, set by InitPivotPoint from the rectangle at drag
        /// start; middle handles set only one of the two coordinates.
        /// </summary>
        private float _resizingPivotX;
        private float _resizingPivotY;
        /// <summary>
        /// Current rectangle of the resized chunk in instance coordinates; UpdateResizing replaces
        /// it on each move and EndResizing applies its width and height.
        /// </summary>
        private RectangleF _resizingRect;

        /// <summary>
        /// Formatting that markup built with offsetFromBase is expressed relative to;
        /// CanSaveAsQuickText can overwrite it with the single chunk's formatting.
        /// </summary>
        private TextFormatting _baseTextFormat = null;

        public bool HasResizingChunk {
            get { return _resizingChunk != null; }
        }

        public bool CurrentlyResizing {
            get { return _weAreResizing; }
        }

        //# return or set base text format
        public TextFormatting BaseTextFormat {
            get { return _baseTextFormat; }
            set {
                _baseTextFormat = value;
            }
        }


        //# returns the font of the first char of the first paragraph
        public FontDescr Font {
            get {
                // A null position makes GetFont read the start of the content.
                return GetFont(null);
            }
            set {
                // Null positions make SetFont span the whole content, so the setter restyles all
                // text with the first character's formatting carrying the new font.
                SetFont(value, null, null);
            }
        }
        
        //# returns color of first char
        public Color Color {
            get {
                // Reads the first position only, so mixed-colour text reports just its first
                // character's colour.
                return TextFormatAt(StartPositionOf()).TheColor;
            }
            set {
                // The first character's formatting gets the new colour and that one formatting is
                // then applied across the whole content through SetTextFormat.
                TextFormatting tf = TextFormatAt(StartPositionOf());
                tf.TheColor = value;
                SetTextFormat(tf);
            }
        }

        //# returns background color of first char
        public Color BackgroundColor {
            get {
                return TextFormatAt(StartPositionOf()).BackgroundColor;
            }
            set {
                // Same pattern as Color: the first character's formatting with the new background
                // is applied to the full range.
                TextFormatting tf = TextFormatAt(StartPositionOf());
                tf.BackgroundColor = value;
                SetTextFormat(tf);
            }
        }

        //# returns an int representing the value of the current line's justification.
        public HorizontalJust HorzJust { 
            get {
                // With no paragraphs StartPositionOf returns paragraph index 0 with -1 line
                // indices, NthParagraph returns null and the getter falls back to Left.
                Paragraph para = ParagraphFromPosition(StartPositionOf());
                if (para == null) {
                    return HorizontalJust.Left;
                }
                return (para.Formatting.HorzJust);
            }
            set {
                // Sets the justification of every paragraph from the first to the last;
                // SetHorzJust does not rewrap anything.
                SetHorzJust(StartPositionOf(), EndPositionOf(), value);
            }
        }

        //# if isPassword, then display '<' and '>' characters around text
        public bool IsPassword { get; set; }

        //# The height in pixels of this TextContent.
        public float MaxHeight {
            get { return _maxHeight; }
            set { _maxHeight = value; }
        }

        //# The width in pixels of this TextContent.
        public float MaxWidth {
            get { return _maxWidth; }
            set { _maxWidth = value; }
        }
        //# The vertical justification in this TextContent.
        public VerticalJust VJust {
            get { return _vJust; }
            set { _vJust = value; }
        }
        
        public bool StripSpeech { get; set; }

        //# The horizontal tab size in pixels of this TextContent.
        public float HorzTabSize {
            // The private initializer sets this to 25 pixels; WidthToNextTabStop measures tab
            // stops against it.
            get { return _hTabSize; }
            set { _hTabSize = value; }
        }

        //# The list of paragraphs in this TextContent.
        public List<Paragraph> Paragraphs {
            get { return _paragraphs; }
            set { _paragraphs = value; }
        }

        //# The atom for this text content
        public Atom Owner {
            get { return _owner; }
            set { _owner = value; }
        }
         
        //# Take a "deep" copy of this TextContent and everything it contains
        public object Clone()
        {
            // Returns an independent copy through DeepCopyOf, so editing the clone's paragraphs
            // does not affect this content.
            return DeepCopyOf();
        }

        /// <summary>
        /// Clear an existing list of paragraphs, including disposing the contents
        /// </summary>
        private void ClearAndDisposeParagraphs()
        {
            // The list is copied and emptied before disposing, so no paragraph is disposed while
            // still in the list; an empty list is left untouched.
            if (_paragraphs.Count > 0)
            {
                var tempArray = _paragraphs.ToArray();
                _paragraphs.Clear();
                _paragraphs.TrimExcess();
                for (var i = 0; i < tempArray.Length; i++)
                    tempArray[i].Dispose();
            }
        }

        //# Take a "deep" copy of this TextContent and everything it contains
        private TextContent DeepCopyOf()
        {
            // The copy keeps the same owner but gets its own renderer and paragraph list from the
            // private constructor.
            TextContent retVal = new TextContent(_owner);

            retVal._maxWidth = MaxWidth;
            retVal._maxHeight = MaxHeight;
            retVal._vJust = VJust;
            retVal._hTabSize = HorzTabSize;

            // The base formatting goes through the TextFormatting copy constructor, so later
            // changes to one content's base format do not reach the other.
            retVal._baseTextFormat = new TextFormatting(_baseTextFormat);

            retVal.NoWrap = NoWrap;

            retVal.ShowCode = ShowCode;

            retVal.DontAllowSymbols = DontAllowSymbols;

            retVal.IsPassword = IsPassword;
            
            if (Paragraphs != null) {
                // Capacity is preset to the source count; each paragraph copy is re-pointed at the
                // new content so its positions and wrapping resolve against the copy.
                retVal._paragraphs.Capacity = Paragraphs.Count;
                for (int i = 0; i < Paragraphs.Count; i++) {
                    Paragraph para = Paragraphs[i].DeepCopyOf();
                    para.OwningContent = retVal;
                    retVal._paragraphs.Add(para);
                }
            }
            
            return retVal;
        }

        public static void GetTextExtent(Atom atom, string text, TextFormatting format,
                float maxWd, bool showCode, out float wd, out float hgt)
        {
            // Without an atom no TextContent can be built, so both outputs are zero.
            if (atom == null) { // This shouldn't really be possible.
                wd = hgt = 0;
                return;
            }
            
            // A throwaway content with a single left-justified paragraph, the given width and a
            // 500-pixel height is laid out with the caller's formatting, and its full extent is
            // read back.
            ParaFormatting parFormat = new ParaFormatting(1,1,HorizontalJust.Left,0);
            TextContent textContent = new TextContent(atom, text, 
                maxWd, 500, format, parFormat, VerticalJust.Top, showCode, false);

            float wd1, hgt1;
            textContent.GetFullExtent(out wd1, out hgt1);
            // Adds 0.5 and truncates, which rounds non-negative sizes to the nearest whole pixel:
            // 12.4 gives 12 and 12.5 gives 13.
            wd = (int)(wd1 + 0.5);
            hgt = (int)(hgt1 + 0.5);
        }

        public static string ConvertRawText(string text)
        {
            // Null gives an empty string; otherwise raw text becomes markup, e.g. "a{b\r\nc"
            // becomes "a{{b{:p}c".
            if (text == null)
                return "";
            
            // Braces are doubled before newlines become "{:p}", so the paragraph tags added next
            // are not themselves escaped.
            text = text.Replace("{", "{{");
            text = text.Replace("\r", "");
            return text.Replace("\n", "{:p}");
        }

        public static string ConvertParaToNewline(string str)
        {
            if ( str == null )
            {
                return "";
            }

            // Only the bare "{:p}" tag becomes a newline; paragraph tags carrying attributes are
            // left for StripMarkup to remove.
            return str.Replace("{:p}","\n");
        }
        
        public static string MakeASCIIViewableText(string str)
        {
            if (str == null)
                return null;
            
            // Specific tags are rewritten to readable forms first because StripMarkup at the end
            // deletes every remaining brace-delimited tag, e.g. a slot tag with value 'Bob'
            // becomes "<Bob>" rather than vanishing.
            str = ConvertSlotsToASCII(str);
            str = ConvertCodeToASCII(str);
            str = ConvertOthersToASCII(str);
            str = ConvertParaToNewline(str);
            
            return StripMarkup(str);
        }

        private static string ConvertOthersToASCII(string str)
        {
            // Each pattern is built per call; examples: "{:silence=2}" becomes "[pause:2]" and
            // "{:sound='x'}" becomes "[x]", with single or double quotes accepted.
            Regex regex = new Regex(@"{:keyboardKey}");
            str = regex.Replace(str, @"[key]");
            regex = new Regex(@"{:silence=(.+?)}");
            str = regex.Replace(str, @"[pause:$1]");
            regex = new Regex(@"{:sound=['""](.+?)['""]}");
            str = regex.Replace(str, @"[$1]");
            regex = new Regex(@"{:speechEffect=['""](.+?)['""]}");
            str = regex.Replace(str, @"[$1]");
            // A button keeps only its label: "{:button label='Go' act=1}" becomes "Go"; the
            // pattern needs at least one character after the closing quote.
            regex = new Regex(@"{:button label=['""](.+?)['""].+?}");
            str = regex.Replace(str, @"$1");

            return str;
        }

        /// <summary>
        /// check whether the given string contains a button
        /// </summary>
        /// <param name="str"></param>
        public static bool ContainsButton(string str) {
            // Uses the same button pattern as ConvertOthersToASCII, so any string that method
            // would reduce to a label is reported as containing a button.
            if (string.IsNullOrEmpty(str)) {
                return false;
            }

            Regex regex = new Regex(@"{:button label=['""](.+?)['""].+?}");
            return regex.IsMatch(str);
        }

        public static string ConvertSlotsToASCII(string str)
        {
            if (str == null)
                return null;
            
            // A slot tag needs whitespace between its name and value parts; "{:slot='n'
            // value='Bob'}" becomes "<Bob>".
            Regex regex = new Regex(@"{:slot=['""].+?['""]\s+value=['""](.+?)['""]}");
            str = regex.Replace(str, @"<$1>");

            // Convert :slotButton
            regex = new Regex(@"{:slotButton=.+? value=['""](.+?)['""]}");
            // Slot buttons keep only their value: "{:slotButton=x value='Sue'}" becomes "<Sue>".
            str = regex.Replace(str, @"<$1>");
            return str;
        }

        public static string ConvertCodeToASCII(string str)
        {
            // No null check here, unlike the neighbouring converters; "{:code='a+b'}" becomes
            // "[a+b]".
            Regex regex = new Regex(@"{:code=['""](.+?)['""]}");
            return regex.Replace(str, @"[$1]");
        }

        public static string StripMarkup(string str)
        {
            if (str == null)
                return "";
            // The non-greedy pattern removes each tag separately: "a{x}b{y}c" gives "abc" instead
            // of one match spanning from the first brace to the last.
            return Regex.Replace(str, @"\{.+?\}", "");
        }

        public static string EmbeddableLabel(string label)
        {
            if (string.IsNullOrEmpty(label))
                return "";
            // Undoes brace escaping, flattens newlines to spaces and backslash-escapes single
            // quotes: "It's\n{{x" becomes "It\'s {x".
            return label.Replace("{{", "{").Replace("\n", " ").Replace("'", @"\'");
        }

        public static bool IsReallyTextChunk(ContentChunk chunk)
        {
            // Exact type comparison, so any type derived from TextChunk is not treated as plain
            // text.
            return (chunk.GetType() == typeof(TextChunk));
        }

        public static TextChunk ToRealTextChunk(ContentChunk chunk)
        {
            // Returns null for derived chunk types as well as for non-text chunks.
            return (IsReallyTextChunk(chunk)) ? chunk as TextChunk : null;
        }

        public static bool GetTextChunk(ref String text, out String textChunk, out bool isWord)
        {
            // Splits off the leading run of word or non-word characters: "ab, c" yields "ab"
            // (isWord true) leaving ", c", then ", " leaving "c", then "c" leaving null.
            textChunk = "";
            int i;
            bool retVal = true;
            
            if (text == null || text.Length == 0) {
                isWord = false;
                return false;
            }

            // The first character alone decides whether this call collects a word run or a
            // non-word run.
            isWord = LWDataManager.IsWordCharacter(text[0]);
            i = 0;
            // first, get a chunk ("word" or other)
            if (isWord) {
                do {
                    textChunk += text[i++];
                    if (i >= text.Length)
                    	break;
                } while (LWDataManager.IsWordCharacter(text[i]));
            }
            else {
                do {
                    textChunk += text[i++];
                } while (i < text.Length && !LWDataManager.IsWordCharacter(text[i]));
            }
            // A fully consumed string is set to null rather than empty, which the next call
            // reports by returning false.
            if (i == text.Length) {
                text = null;
            }
            else {
                text = text.Substring(i);
            }
            
            return retVal;
        }
        
//-------------------INTERNAL/PRIVATE---------------------        
        
        private const int QTVersionField = 0;
        /// <summary>
        /// Indexes into a quick-text string split on '|': version, text, vertical and horizontal
        /// justification, optionally followed by colour, background colour, font name, point size
        /// and style.
        /// </summary>
        private const int QTTextField = 1;
        private const int QTVertJustField = 2;
        private const int QTHorzJustField = 3;
        //# old fields
        private const int QTMinFields = 4;
        //# new fields
        private const int QTColorField = 4;
        private const int QTBkgColorField = 5;
        private const int QTFontNameField = 6;
        private const int QTPtSizeField = 7;
        private const int QTFontStyleField = 8;
        /// <summary>
        /// Total field count of the long form, nine; ParseQuickText accepts only this count or the
        /// four-field short form.
        /// </summary>
        private const int QTTextFormatFields = QTFontStyleField + 1;

        private TextContent(Atom owner)
        {
            // Base for every constructor: an empty paragraph list, so the public constructors must
            // add the first paragraph before any position is used.
            _owner = owner;
            StripSpeech = false;
            DontAllowSymbols = false;

            _paragraphs = new List<Paragraph>();
			// The renderer receives this instance and is created once per content, clones
			// included.
			_renderer = TextContentRendererFactory.Create(this);
        }

        //# create a new TextContent with given maximum width and height and text
        //# constructor with all necessary formatting info
        public TextContent(Atom owner, string markedUpText, float wd, float hgt,
                    TextFormatting textForm, ParaFormatting paraForm,
                    VerticalJust vJust, bool showCode = false, bool isPassword = false, bool singleLine = false) 
                : this(owner, wd, hgt, showCode, isPassword, singleLine, textForm)
        {
            // The initializer constructor runs first, then a first paragraph is added so
            // InsertText has a valid end position; the text goes through full markup parsing and
            // wrapping, and its wrapped flag is discarded.
            _vJust = vJust;
            _paragraphs.Add(new Paragraph(this, wd, paraForm, textForm, null));
            InsertText(markedUpText, null, out _);
        }

        //# private initializer for public contructors
        private TextContent(Atom owner, float wd, float hgt, bool showCode, bool isPassword, bool singleLine, TextFormatting baseForm) 
			: this(owner)
        {
            _maxWidth = wd;
            _maxHeight = hgt;
            // Default horizontal tab size of 25 pixels.
            _hTabSize = 25;
            // Copied rather than shared, so later edits to the caller's formatting object do not
            // change this content's base.
            _baseTextFormat = new TextFormatting(baseForm);
            ShowCode = showCode;
            IsPassword = isPassword;
            NoWrap = singleLine;
        }

        //# create TextContent of given max sizes, using quickText
        public TextContent(Atom owner, float wd, float hgt, string quickText,
                    TextFormatting tf, TextFormatting qtf) 
                : this(owner, wd, hgt, false, false, false, tf)
        {
            string text;
            VerticalJust vJust;
            ParaFormatting paraForm;
            TextFormatting textForm;
            
            // If the quick text does not parse, the content falls back to top, left-justified text
            // with the caller's formatting and no text is inserted.
            bool quickTextSuccess = true;
            if (!ParseQuickText(quickText, out text, out vJust, out paraForm, out textForm))
            {
                quickTextSuccess = false;
                vJust = VerticalJust.Top;
                paraForm = new ParaFormatting(1, 1, HorizontalJust.Left, 0);
                textForm = tf;
                text = null;
            }
            else if (textForm == null) {
                // The four-field form returns no text formatting, so the paragraph takes the
                // caller's tf.
                textForm = tf;
            }
            _vJust = vJust;
            _paragraphs.Add(new Paragraph(this, wd, paraForm, textForm, null));
            
            // The chunk is inserted directly into the first line, bypassing InsertText, so the
            // text is not parsed as markup and no wrapping runs here.
            if (text != null && text.Length > 0) {
                // create a text chunk and insert after the position marker
                Paragraph para = _paragraphs[0];
                TextLine line = para.Lines[0];
                ContentChunk chunk;
                // A symbol button when AlwaysSymbolate is set; otherwise a text chunk, formatted
                // with qtf when parsing succeeded.
                if (AlwaysSymbolate) {
                    chunk = new SymButtonChunk(line, textForm, null, text, null, -1);
                }
                else if (quickTextSuccess) {
                    chunk = new TextChunk(line, qtf, null, text);
                }
                else {
                    chunk = new TextChunk(line, textForm, null, text);
                }
                // Placed at index 0, ahead of whatever chunks the new paragraph's first line
                // already holds.
                line.Chunks.Insert(0, chunk);
            }
        }


        public bool GetTextProperties(TextPosition pos1, TextPosition pos2, out TextProperties textProperties)
        {
            // Returns false with default properties when either end is null; otherwise the on/off
            // flags start true and are cleared by any position that lacks them.
            textProperties = new TextProperties();
            if (pos1 == null || pos2 == null)
                return false;

            textProperties._bold = textProperties._italic = textProperties._underline =
                textProperties._strikeout = textProperties._speechStyle = textProperties._slot = true;
            textProperties._symbolate = false;
            // Empty name and zero size mean nothing seen yet; after the first position a differing
            // value sets the name to null or the size to -1, e.g. sizes 12, 12, 14 give -1.
            textProperties._fontName = "";
            textProperties._fontSize = 0.0f;
            // Justification comes from the content-level properties, which read the first
            // paragraph, not from the selected range.
            textProperties._hJust = HorzJust;
            textProperties._vJust = VJust;
            textProperties._hasBullet = true;

            TextPosition startP, endP;
            // The range is normalised so the walk always goes forward.
            if (pos1 > pos2) {
                startP = pos2;
                endP = pos1;
            }
            else {
                startP = pos1;
                endP = pos2;
            }
            TextPosition pos = startP;
            // Visits positions from start up to but not including the end position, except that a
            // start equal to the end is visited once; it also stops if NextPosition returns null.
            do {
                ContentChunk chunk = ChunkFromPosition(pos);
                if (chunk != null) {
                    // Speech style stays true only if every visited chunk has some style set.
                    if (chunk.TheSpeechStyle == null || !chunk.TheSpeechStyle.AnyStyles())
                        textProperties._speechStyle = false;
                    // Symbolate becomes true if any visited chunk is a symbol button, unlike the
                    // other flags, which need every position.
                    if (chunk is SymButtonChunk)
                        textProperties._symbolate = true;
                    if (!(chunk is SlotChunk))
                        textProperties._slot = false;
                }
                TextFormatting textFormat = TextFormatAt(pos);
                if (textFormat != null) {
                    // Each style flag survives only if every visited position has that font style
                    // bit set.
                    if ((textFormat.FontDescr.Style & AtomFontStyle.Bold) == 0)
                        textProperties._bold = false;
                    if ((textFormat.FontDescr.Style & AtomFontStyle.Italic) == 0)
                        textProperties._italic = false;
                    if ((textFormat.FontDescr.Style & AtomFontStyle.Underline) == 0)
                        textProperties._underline = false;
                    if ((textFormat.FontDescr.Style & AtomFontStyle.Strikethrough) == 0)
                        textProperties._strikeout = false;
                    if (textProperties._fontSize != -1.0f) {
                        if (textProperties._fontSize == 0.0f) {
                            textProperties._fontSize = textFormat.FontDescr.PtSize;
                        }
                        else {
                            if (textProperties._fontSize != textFormat.FontDescr.PtSize)
                                textProperties._fontSize = -1.0f;
                        }
                    }
                    if (textProperties._fontName != null) {
                        if (textProperties._fontName == "") {
                            textProperties._fontName = textFormat.FontDescr.Name;
                        }
                        else {
                            if (textProperties._fontName != textFormat.FontDescr.Name)
                                textProperties._fontName = null;
                        }
                    }
                    
                    // Colours and bullet info are overwritten at each step, so they reflect the
                    // last position visited rather than the whole range.
                    textProperties._textColor = textFormat.TheColor;
                    textProperties._textBackgroundColor = textFormat.BackgroundColor;
                }
                ParaFormatting paraFormat = ParaFormatAt(pos);
                textProperties._hasBullet = paraFormat.HasBullet;
                textProperties._bulletChar = paraFormat.BulletChar;
                if (startP == endP)
                    break;
                pos = NextPosition(pos);
            }
            while (pos != null && pos != endP);

            return true;
        }

        private bool ParseQuickText(string quickText, out string text, out VerticalJust vJust, 
                    out ParaFormatting paraForm, out TextFormatting textForm)
        {
            // Every failure path goes through FailQuickText, so out values are set consistently
            // and the caller receives false.
            if (quickText == null)
                return FailQuickText(out text, out vJust, out paraForm, out textForm);

            string[] fields = quickText.Split('|');
            // Only the four-field short form and the nine-field long form are accepted;
            // "1|Hi|Top|Left" has four.
            if (fields.Length != 4 && fields.Length != 9)
                return FailQuickText(out text, out vJust, out paraForm, out textForm);

            Color color = Color.Black;
            Color bkgColor = Color.Transparent;
            AtomFontStyle fontStyle = 0;

            // Version must be the string "1" and both justifications must be enum names;
            // Enum.IsDefined with a string compares names case-sensitively, so "top" fails.
            if (fields[QTVersionField] != "1" || !Enum.IsDefined(typeof(VerticalJust), fields[QTVertJustField])
                    || !Enum.IsDefined(typeof(HorizontalJust), fields[QTHorzJustField])) {
                return FailQuickText(out text, out vJust, out paraForm, out textForm);
            }
            // Colour and style fields are checked only in the long form, before anything is
            // assigned to the out values.
            if (fields.Length == QTTextFormatFields) {
                if (!ParseColor(fields[QTColorField], out color) 
                        || !ParseColor(fields[QTBkgColorField], out bkgColor)
                        || !ParseFontStyle(fields[QTFontStyleField], out fontStyle)) {
                    return FailQuickText(out text, out vJust, out paraForm, out textForm);
                }
            }
            text = fields[QTTextField];
            // The fallbacks in TextConverter.Enum are defaults; the names were already checked
            // above.
            vJust = (VerticalJust) TextConverter.Enum(typeof(VerticalJust),
                            fields[QTVertJustField], VerticalJust.Top);
            paraForm = new ParaFormatting(1, 1, 
                            (HorizontalJust) TextConverter.Enum(typeof(HorizontalJust),
                                    fields[QTHorzJustField], HorizontalJust.Left), 0);
            // The long form builds full formatting from font name, point size and style; the short
            // form leaves textForm null to mean no change.
            if (fields.Length == QTTextFormatFields) {
                textForm = new TextFormatting(
                        new FontDescr(fields[QTFontNameField], TextConverter.Float(fields[QTPtSizeField], 0), fontStyle), 
                        color, bkgColor);
            }
            else {
                textForm = null;      // indicates no change
            }
            return true;
        }

        private bool ParseFontStyle(string str, out AtomFontStyle fontStyle)
        {
            // Only integers 0 through 15 are accepted; 16 or a negative value makes the whole
            // quick text fail.
            int style = TextConverter.Int(str, 0);
            if (style < 0 || style > 15) {
                fontStyle = 0;
                return false;
            }
            fontStyle = (AtomFontStyle) style;
            return true;
        }

        private bool ParseColor(string p, out Color color)
        {
            // Returns true for every input, so colour fields never reject a quick text;
            // Color.FromArgb(int) unpacks a packed ARGB integer.
            int rgb = TextConverter.Int(p, 0);
            color = Color.FromArgb(rgb);
            return true;
        }

        private bool FailQuickText(out string text, out VerticalJust vJust,
                out ParaFormatting paraForm, out TextFormatting textForm)
        {
            // Fills all out values with neutral defaults and returns false, so callers can write a
            // single return statement.
            text = null;
            vJust = VerticalJust.Top;
            paraForm = null;
            textForm = null;
            return false;
        }

        //# returns true if this textcontent fits quick text model
        public bool CanSaveAsQuickText()
        {
            // Quick text can represent only one paragraph of one line.
            if (_paragraphs.Count != 1)
                return false;
            Paragraph para = _paragraphs[0];
            if (para.Lines.Count != 1)
                return false;
            // A single-chunk line qualifies at once; as a side effect the base format is replaced
            // by that chunk's formatting, so the call changes state even though it reads like a
            // query.
            if (para.Lines[0].Chunks.Count == 1) {
                // adjust base TF if necessary
                if (para.Lines[0].Chunks[0].TextFormat != _baseTextFormat)
                    _baseTextFormat = para.Lines[0].Chunks[0].TextFormat;
                return true;
            }
            // Otherwise the line must hold exactly two chunks, the first of them exactly a
            // TextChunk.
            if (para.Lines[0].Chunks.Count != 2)
                return false;
            ContentChunk chunk = para.Lines[0].Chunks[0];
            if (chunk.GetType() != typeof(TextChunk))
                return false;
            TextChunk textChunk = chunk as TextChunk;
            // An empty first text chunk is accepted without touching the base format.
            if (textChunk.UnicodeText == null || textChunk.UnicodeText.Length == 0)
                return true;
            // A '|' in the text would add a field when the quick text is split, so such content is
            // rejected.
            if (textChunk.UnicodeText.Text.IndexOf('|') >= 0)
                return false;
            // adjust base TF if necessary
            if (textChunk.TextFormat != _baseTextFormat)
                _baseTextFormat = textChunk.TextFormat;
            return true;
        }

        //# given that this textcontent fits quick text model, create a string
        //# representing it
        public string MakeQuickText()
        {
            // Produces the four-field short form only, e.g. "1|Hello|Top|Left", which
            // ParseQuickText reads back with no text formatting.
            if (!CanSaveAsQuickText())
                return null;

            Paragraph para = _paragraphs[0];
            // When the single chunk is not a TextChunk this is null and the text field is left
            // empty.
            TextChunk textChunk = para.Lines[0].Chunks[0] as TextChunk;
            string quickText = "1|";
            if (textChunk != null)
            {
                quickText += textChunk.UnicodeText?.ToString();
            }
            quickText += "|" + _vJust.ToString() + "|" + para.Formatting.HorzJust.ToString();
            return quickText;
        }

        //# delete all contents from this TextContent
        internal void Clear()
        {
            // Keeps the first paragraph's text and paragraph formatting, disposes all paragraphs
            // and starts over with one empty paragraph; content with no paragraphs is left as is.
            Paragraph para = NthParagraph(0);
            if (para == null)
                return;
            TextFormatting tf = para.TextFormat;
            ParaFormatting pf = para.Formatting;
            ClearAndDisposeParagraphs();
            _paragraphs.Add(new Paragraph(this, _maxWidth, pf, tf, null));
        }
        
        
        public virtual void IncrementReferences(MpsMediaCacheManager mngr, string refPath)
        {
            // Registers every media reference held by chunks so the cache manager can track their
            // use under refPath.
            foreach(Paragraph para in _paragraphs) {
                foreach (TextLine line in para.Lines) {
                    foreach (ContentChunk chunk in line.Chunks) {
                        var soundChunk = chunk as SoundChunk;
                        // The checks form an else-chain, so a chunk is registered by the first
                        // type it matches: sound, then symbol button with a reference, then image.
                        if (soundChunk != null)
                            mngr.AddReference(soundChunk.SoundId, refPath);
                        else {
                            var symChunk = chunk as SymButtonChunk;
                            if (symChunk?.SymbolRef != null)
                                mngr.AddReference(symChunk.SymbolRef.Identifier, refPath);
                            else
                            {
                                var imageChunk = chunk as ImageChunk;
                                if (imageChunk != null)
                                    mngr.AddReference(imageChunk.SymbolRef.Identifier, refPath);
                            }
                        }
                    }
                }
            }
        }

        // gather up any slots or symbols that might need exporting with the Atom
        public void DiscoverExportDependencies(IExportDiscovery exportDiscovery)
        {
            // The checks are independent ifs, so a chunk matching more than one type reports each
            // matching slot or symbol.
            foreach (Paragraph para in _paragraphs) {
                foreach (TextLine line in para.Lines) {
                    foreach (ContentChunk chunk in line.Chunks) {
                        if (chunk is SlotChunk) {
                            exportDiscovery.AddSlot(((SlotChunk)chunk).SlotName);
                        }
                        if (chunk is SlotButtonChunk) {
                            exportDiscovery.AddSlot(((SlotButtonChunk)chunk).Slot);
                        }
                        if (chunk is SymButtonChunk) {
                            exportDiscovery.AddSymbol(((SymButtonChunk)chunk).SymbolRef.Identifier);
                    	}
					}
                }
            }
        }

        //# return the number of lines in this text content, including line wrapping
        public int GetTotalLines()
        {
            // Counts wrapped lines across all paragraphs, not paragraph breaks.
            int nLines = 0;
            foreach (Paragraph para in Paragraphs) {
                nLines += para.Lines.Count;
            }
            return nLines;
        }
        
        public float GetWidestSymButtonWidth()
        {
            // Starts at -1, so content with no symbol buttons returns -1 and any real width
            // compares as different.
            float maxWd = -1;
            foreach (Paragraph para in _paragraphs) {
                foreach (TextLine line in para.Lines) {
                    foreach (ContentChunk chunk in line.Chunks) {
                        if (chunk is SymButtonChunk) {
                            float wd = ((SymButtonChunk)chunk).GetLocalWidth();
                            if (wd > maxWd)
                                maxWd = wd;
                        }
                    }
                }
            }
            return maxWd;
        }
        
        //# does high-level handling for a change in symbolatable status for Text.
        //# first and last version of a single atomic change in symbolatable status
        public bool PreChangeSymbolateCheck(out float prevWd)
        {
            // Returns true only when the owner is symbolatable and wants all symbols the same
            // width; the current widest width is then captured for PostChangeSymbolateCheck.
            prevWd = 0;
            if (Owner != null) {
                var symbolatable = Owner as IAtomSymbolatable;
                if (symbolatable != null) {
                    if (!symbolatable.SymbolateAllSameWidth)
                        return false;
                    else {
                        prevWd = GetWidestSymButtonWidth();
                        return true;
                    }
                }
            }
            return false;
        }

        public TextPosition PostChangeSymbolateCheck(float prevWd, TextPosition newPos, out bool changed)
        {
            // variable size symbols can cause wrapping
            if (prevWd != GetWidestSymButtonWidth()) {
                // The widest button changed, e.g. from 40 to 60 after a wider insert, so every
                // button is resymbolated; the marker carries the caret position through the
                // resulting rewrap.
                EmbedPositionMarker(newPos, "Resymbolate");
                Resymbolate(false);
                newPos = ExtractPositionMarker("Resymbolate");
                changed = true;
            }
            else {
                changed = false;
            }

            return newPos;
        }

        //# insert text into this TextContent at given position.
        //# if pos == null, then insert at end of content
        //# warning ! call as sparingly as possible--it is implemented with a lot of successive
        //# calls to InsertText and WrapFrom!
        public TextPosition InsertText(string text, TextPosition pos, out bool wrapped)
        {
            // Wraps the real insert in the symbolate pre/post checks; the returned position is
            // just after the inserted text.
            float prevWd;
            bool symbolateHandling = PreChangeSymbolateCheck(out prevWd);
            TextPosition newPos = DoInsertTextWithPageBreaks(text, pos, out wrapped);
            if (symbolateHandling) {
                bool changed;
                newPos = PostChangeSymbolateCheck(prevWd, newPos, out changed);
                // A resymbolation rewraps content, so the caller is told text wrapped even if the
                // insert alone did not.
                if (changed)
                    wrapped = true;
            }
            return newPos;
        }

        private TextPosition DoInsertTextWithPageBreaks(string text, TextPosition pos, out bool wrapped)
        {
            // Splits the input at page-break tags: each text segment goes to DoInsertText and each
            // tag becomes a page-break paragraph, with the position carried forward.
            wrapped = false;
            while (true) {
                // Takes the text before the next page-break tag; a null remainder ends the loop,
                // otherwise the remainder starts with the tag that ParseOne removes below.
                string textChunk = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.PageBreak, false, ref text);
                if (!string.IsNullOrEmpty(textChunk)) {
                    bool wasWrapped;
                    pos = DoInsertText(textChunk, pos, out wasWrapped);
                    if (wasWrapped)
                        wrapped = true;
                }
                if (text == null)
                    break;
                // Any page break changes the layout, so it always reports wrapping.
                wrapped = true;
                TextMarkupTag.ParseOne(ref text);
                pos = InsertPageBreak(pos);
            }
            return pos;
        }

        private TextPosition InsertPageBreak(TextPosition pos)
        {
            // Splits the paragraph first unless the position is already at its start, so the break
            // always lands between two paragraphs.
            Paragraph para = ParagraphFromPosition(pos);
            if (pos != para.StartPositionOf()) {
                para = NewParagraph(pos);
                pos = para.StartPositionOf();
            }
            var pivotPara = new Paragraph(this, para.MaxWidth, ParaFormatAt(pos), TextFormatAt(pos), SpeechStyleAt(pos));
            pivotPara.IsPageBreak = true;
            // Post-increment inserts the break paragraph at the old index and moves the position
            // onto the content paragraph that shifted down: index 2 becomes 3.
            _paragraphs.Insert(pos.ParaIdx++, pivotPara);
            return pos;
        }

        private TextPosition DoInsertText(string text, TextPosition pos, out bool wrapped)
        {
            wrapped = false;
            // Newlines become paragraph tags before any other test, so "a\nb" takes the
            // multi-paragraph path.
            text = PreprocessInputText(text, NoWrap);
            
            // Nothing to insert: returns a copy of the given position, or null when none was
            // given.
            if (text == null || text.Length == 0)
            {
                if (pos == null)
                    return null;
                return new TextPosition(pos);
            }

            // If no position is given, insert at the end of content
            if (pos == null)
                pos = EndPositionOf();

            Paragraph para = NthParagraph(pos.ParaIdx);
            if (para == null)
                return new TextPosition(pos);  // Shouldn't happen
            // Text never goes into a page-break paragraph; a new content paragraph is inserted at
            // its index, pushing the break after the new text.
            if (para.IsPageBreak) {
                para = new Paragraph(this, para.MaxWidth, ParaFormatAt(pos), TextFormatAt(pos), SpeechStyleAt(pos));
                _paragraphs.Insert(pos.ParaIdx, para);
            }

            // Without paragraph tags the text goes into a single paragraph at the position.
            if (!HasParaBreaks(text)) {
                //# no embedded paragraphs, so it's a simple insert
                int wdLineIdx = pos.LineIdx;
                // Records the line's height before the insert; the variable holds a height despite
                // its name, and growth means the line gained wrapped content.
                float oldWd = para.Lines[wdLineIdx].GetHeight();
                TextPosition endOfInsert = para.InsertText(text, pos);
                if (oldWd < para.Lines[wdLineIdx].GetHeight())
                    wrapped = true;

                // helps keep track of the new position after rewrapping
                para.EmbedPositionMarker(endOfInsert, "PositionMarker");

                // scan backwards to catch hanging words
                if (wdLineIdx > 0)
                    wdLineIdx--;

                // Wrapping starts one line earlier so a word that now fits can be pulled back onto
                // the previous line; the marker then yields the position after the inserted text.
                bool textWrapped = para.WrapFrom(wdLineIdx);
                wrapped = wrapped || textWrapped;
                return para.ExtractPositionMarker("PositionMarker");
            }

            // disallow paragraph breaks in a NoWrap text content
            if (NoWrap)
            {
                // Paragraph breaks are allowed into NoWrap content only when it is still a single
                // empty paragraph; otherwise nothing is inserted.
                if (_paragraphs.Count != 1 || !_paragraphs[0].IsEmpty())
                    return new TextPosition(pos);   // can only insert plain text into NoWrap content
            }

            wrapped = true;

            //# do the insert, paragraph by paragraph
            string markedUpTextChunk = ConsumeUpToPara(ref text);
            // Text starting with a paragraph tag has an empty leading piece, treated as nothing to
            // insert in the current paragraph, e.g. "{:p}abc".
            if (markedUpTextChunk.Length == 0)
                markedUpTextChunk = null;
            if (markedUpTextChunk == null && text == null)
                return new TextPosition(pos);

            // Index after which the next created paragraph is inserted, advanced once per
            // paragraph tag.
            int curParaIdx = pos.ParaIdx;
            TextPosition endOfText;
            // The leading piece joins the existing paragraph at the position and that paragraph is
            // rewrapped from the line before.
            if (markedUpTextChunk != null) {
                endOfText = para.InsertText(markedUpTextChunk, pos);
                para.EmbedPositionMarker(endOfText, "PositionMarker");
                int wdLineIdx = pos.LineIdx;
                if (wdLineIdx > 0)
                    wdLineIdx--;
                para.WrapFrom(wdLineIdx);
                endOfText = para.ExtractPositionMarker("PositionMarker");
            } else {
                endOfText = new TextPosition(pos);
            }

            bool firstTime = true;
            // Each pass consumes one paragraph tag with CreateParaFormat and the text up to the
            // next tag.
            while (text != null) {
                // get a new ParaFormatting and marked-up text
                var paraForm = CreateParaFormat(para.Formatting, ref text);

                // skip this process for first paragraph if paragraph is empty
                if (firstTime && _paragraphs.Count == 1 && _paragraphs[0].IsEmpty()) {
                    // When the content is a single empty paragraph the first tag reformats it
                    // instead of adding a paragraph, so no leading blank paragraph remains.
                    para = _paragraphs[0];
                    para.SetParaFormat(paraForm);
                }
                else {
                    // A new paragraph inherits the text formatting and speech style found at the
                    // end of the paragraph before it.
                    TextPosition endOfPara = para.EndPositionOf();
                    TextFormatting tf = para.TextFormatAt(endOfPara);
                    SpeechStyle ss = para.SpeechStyleAt(endOfPara);

                    //# add a new paragraph into the list
                    para = new Paragraph(this, _maxWidth, paraForm, tf, ss);
                    // Pre-increment inserts directly after the previous new paragraph.
                    _paragraphs.Insert(++curParaIdx, para);
                }
                firstTime = false;

                // Takes the text between this tag and the next one, or null once the input is
                // exhausted.
                markedUpTextChunk = ConsumeUpToPara(ref text);
                if (markedUpTextChunk != null) {
                    endOfText = para.InsertText(markedUpTextChunk, null);
                    para.EmbedPositionMarker(endOfText, "PositionMarker");
                    para.WrapFrom(0);
                    endOfText = para.ExtractPositionMarker("PositionMarker");
                } else {
                    // A paragraph that received no text yields its start position built from the
                    // index directly.
                    endOfText = new TextPosition(this, curParaIdx, 0, 0, 0);
                }
            }
            return endOfText;
        }

        private string PreprocessInputText(string text, bool noWrap)
        {
            if (text == null)
                return null;
            // Carriage returns are dropped before newlines become tags, so "\r\n" yields one
            // "{:p}" rather than two.
            string processed = text.Replace("\r", "");
            processed = processed.Replace("\n","{:p}");
            // In NoWrap content every tag starting with "{:p" is deleted, attributes included, so
            // "a{:p}b" becomes "ab".
            if (noWrap)
                processed = Regex.Replace(processed, @"{:p.*?}", "");

            return processed;
        }

        private TextPosition InsertChunk(ContentChunk chunk, TextPosition pos)
        {
            // If no position is given, insert at the end of content
            if (pos == null)
                pos = EndPositionOf();

            // A position past the content throws instead of returning, unlike the text insert
            // path.
            Paragraph para = NthParagraph(pos.ParaIdx);
            if (para == null)
                throw new ArgumentException("Bad insertion position in TextContent.InsertChunk");

            TextPosition endOfChunk = para.InsertChunk(chunk, pos);
                        
            para.EmbedPositionMarker(endOfChunk, "PositionMarker");
            // Rewraps from the insertion line itself, unlike text inserts, which start one line
            // earlier.
            para.WrapFrom(pos.LineIdx);
            return para.ExtractPositionMarker("PositionMarker");
        }
    
        //# changes the base text format of this text content
        //# essentially clears out all contents and start fresh with TF info,
        //# inserting new markup text.
        public void ResetBaseTextFormatting(TextFormatting newBaseTF)
        {
            // Captures the content as markup relative to the old base format, clears it, installs
            // the new base and reinserts the markup, so explicit local formatting differences are
            // kept against the new base.
            string markupMinusBaseStyle = GetMarkUpMinusBaseStyle();
            // Clear everything out
            Clear();
            _baseTextFormat = newBaseTF;
            SetTextFormat(newBaseTF);

            if (markupMinusBaseStyle != null) {
                bool wrapped;
                InsertText(markupMinusBaseStyle, StartPositionOf(), out wrapped);
                
            }
        }

        //# insert a symbol button chunk
        public TextPosition InsertSymButton(string label, SymbolReference symbolRef, int height,
                TextPosition pos, string soundFile, string speechText)
        {
            // Same symbolate bracketing as InsertText, but the changed flag is not passed to the
            // caller.
            float prevWd;
            bool symbolateHandling = PreChangeSymbolateCheck(out prevWd);
            TextPosition newPos = DoInsertSymButton(label, symbolRef, height, pos, soundFile, speechText);
            if (symbolateHandling) {
                bool changed;
                newPos = PostChangeSymbolateCheck(prevWd, newPos, out changed);
            }
            return newPos;
        }

        private TextPosition DoInsertSymButton(string label, SymbolReference symbolRef, int height,
                TextPosition pos, string soundFile, string speechText)
        {
            // With symbols disallowed the label is inserted as plain text through InsertText,
            // which does its own symbolate handling.
            if (DontAllowSymbols) {
                bool wrapped;
                return InsertText(label, pos, out wrapped);
            }

            var symbolateable = Owner as IAtomSymbolatable;
            // A non-symbolatable owner gives -1 for the symbol height.
            var sHgt = symbolateable?.SymbolateHgt ?? -1;

            SymButtonChunk chunk = new SymButtonChunk(null, TextFormatAt(pos),
                SpeechStyleAt(pos), label, symbolRef, soundFile, speechText, sHgt);

            return InsertChunk(chunk, pos);
        }

        //# insert an image chunk
        public TextPosition InsertInlineImage(SymbolReference symRef, int wd, int hgt, TextPosition pos)
        {
            // The image picks up the text formatting and speech style at the insertion point.
            ImageChunk chunk = new ImageChunk(null, TextFormatAt(pos),
                SpeechStyleAt(pos), symRef, wd, hgt);
            return InsertChunk(chunk, pos);
        }

        //# insert another atom
        public TextPosition InsertInlineAtom(Atom atom, TextPosition pos)
        {
            // The atom chunk also receives the owner atom along with the embedded atom.
            AtomChunk chunk = new AtomChunk(null, TextFormatAt(pos), 
                SpeechStyleAt(pos), atom, Owner);
            return InsertChunk(chunk, pos);
        }

        //# insert an image as a wraparound object
        public bool InsertWraparoundImage(SymbolReference symRef, int x, int y, int wd, int hgt)
        {
            // Images wider than two thirds of the content width are refused and false is returned.
            if (TooWideForWraparound(wd))
                return false;
            // A wraparound image has no line, formatting or speech style; it sits in the
            // wraparound list rather than in a line.
            ImageChunk imageChunk = new ImageChunk(null, null, null, symRef, wd, hgt);
            AddWraparoundChunk(imageChunk, x, y);
            // Lines from the paragraph at the image's y to the end are rewrapped, since
            // AllowableLineWidth now narrows lines beside it.
            TextLine wrapLine = LineFromGlobalY(y);
            if (wrapLine != null && wrapLine.OwningParagraph != null) {
                WrapParasFrom(wrapLine.OwningParagraph);
            }
            return true;
        }

        //# resize a resizeable chunk
        public void ResizeChunk(ContentChunk chunk, float wd, float hgt)
        {
            // Does nothing for chunks that cannot resize or that are not attached to a paragraph's
            // line.
            if (!chunk.CanResize())
                return;
            Paragraph para = chunk.OwningLine == null ? null : chunk.OwningLine.OwningParagraph;
            if (para == null)
                return;

            chunk.Resize(wd, hgt);
            // The whole owning paragraph is rewrapped because the chunk's new size can move breaks
            // on earlier lines too.
            para.WrapFrom(0);
        }

        //# given a valid chunk object, calcuate the rectangle in doc coordinates
        //# occupied by that object.
        public bool ChunkRectangle(TextLine topVizLine, ContentChunk chunk,
                    ref RectangleF rect)
        {
            // The rectangle starts at the chunk's first position as laid out from topVizLine;
            // false when that position is not currently placed.
            TextPosition pos = new TextPosition(chunk, 0);
            float x, y;
            if (!PositionToXY(topVizLine, pos, out x, out y))
                return false;
            rect.X = x;
            rect.Y = y;
            rect.Width = chunk.GetWidth();
            rect.Height = chunk.GetHeight();
            return true;
        }

        internal void ClearResizeChunk()
        {
            // Drops the selection and any drag in progress without applying a size.
            _resizingChunk = null;
            _weAreResizing = false;
        }

        //# Manage resizing code
        public ContentChunk GetResizeChunk()
        {
            return _resizingChunk;
        }

        internal void SetResizeChunk(ContentChunk chunk)
        {
            _resizingChunk = chunk;
        }

        internal bool BeginResizing(int x, int y, TextLine startLine)
        {
            // A drag starts only with a selected chunk and the point on a corner or middle handle;
            // the strips between handles are Intermediate and do not start one.
            if (_resizingChunk == null)
                return false;
            ResizeFramePart part = ResizePartFromXY(startLine, _resizingChunk, x, y);
            if (part == null || part.PartType == ResizeFramePartType.Intermediate)
                return false;
            _weAreResizing = true;
            _resizingDragPoint = part.PartType;
            // The starting rectangle, pivot and double buffer are set in this order because the
            // pivot reads the rectangle.
            ChunkRectangle(startLine, _resizingChunk, ref _resizingRect); // element boundary rectangle in instance coordinates
            InitPivotPoint();
            InitResizeDoubleBuffer();
            return true;
        }
        
        internal void InitResizeDoubleBuffer()
        {
            // The selection is cleared and the chunk's drawing suppressed so the buffered
            // background is captured without the chunk or its frame; both are restored afterwards.
            ContentChunk restoreChunk = _resizingChunk;
            // to preserve while we fiddle
            _resizingChunk = null;
            // protect whatever chunk we are resizing from being drawn
            restoreChunk.SuppressDraw(true);
            
			_renderer.InitResizeDoubleBuffer();
            
            //# unsuppress this chunk from being drawn.
            restoreChunk.SuppressDraw(false);
            
            //# put resize chunk back
            _resizingChunk = restoreChunk;

        }
        
        internal void UpdateResizing(int x, int y)
        {
            // The redraw area is the union of the old and new rectangles, padded by one handle
            // size on every side so handles drawn at the edges are repainted.
            RectangleF newRect = UpdateResizeRectangle(x, y);
            RectangleF refreshRect = UnionRects(newRect, _resizingRect);
            _resizingRect = newRect;
            // With a 10-pixel handle size a union at (20,20,50,40) becomes a refresh rectangle of
            // (10,10,70,60).
            refreshRect.X -= TextContent.ResizeFramePartSize;
            refreshRect.Y -= TextContent.ResizeFramePartSize;
            refreshRect.Width += 2 * ResizeFramePartSize;
            refreshRect.Height += 2 * ResizeFramePartSize;
            DrawForResize(_resizingRect, refreshRect, _resizingChunk);
        }
        
        internal void DrawForResize(RectangleF rect, RectangleF refreshRect, ContentChunk chunk)
        {
            // The client DC is held in the shared field for the renderer and its saved state
            // restored afterwards; this path has no try/finally, so an exception leaves the field
            // set.
            AtomDcState savedState;
            IAtomDC dc = Owner.GetClientDC(out savedState);
            _drawingDC = dc;
            _renderer.DrawForResize(dc, rect, refreshRect, chunk);
            dc.SetState(savedState);
            _drawingDC = null;
        }
        
        internal TextPosition EndResizing(TextPosition currentPosition,
            bool cancelResize)
        {
            // The drag flag is cleared even on cancel, which returns null and leaves the chunk at
            // its original size.
            _weAreResizing = false;

            if (cancelResize)
                return null;
            
            // use position-marker trick to preserve text's current selection position
            if (currentPosition != null)
            {
                // The caret is saved as a marker because the resize rewraps the paragraph and
                // moves positions.
                EmbedPositionMarker(currentPosition, "EndResizing");
                
                ResizeChunk(_resizingChunk, _resizingRect.Width, _resizingRect.Height);
                return ExtractPositionMarker("EndResizing");
            } else
            {
                ResizeChunk(_resizingChunk, _resizingRect.Width, _resizingRect.Height);
                return null;
            }
        }

		internal TextPosition AfterChunkResize(ContentChunk chunk, TextPosition currentPosition)
		{
			// Rewraps a chunk's paragraph after its size was changed elsewhere; a detached chunk
			// returns the position unchanged.
			Paragraph para = chunk.OwningLine == null ? null : chunk.OwningLine.OwningParagraph;
            if (para == null)
				return currentPosition;

			if (currentPosition != null)
            {
                EmbedPositionMarker(currentPosition, "EndResizing");
                
                para.WrapFrom(0);
                return ExtractPositionMarker("EndResizing");
            }
            
			para.WrapFrom(0);
			return null;
		}

        //# pivot point is that which remains unchanged while other pieces adjust
        internal void InitPivotPoint()
        {
            // The pivot is the side opposite the dragged handle: dragging LowerRight keeps the
            // rectangle's left and top fixed.
            switch (_resizingDragPoint)
            {
                case ResizeFramePartType.LowerLeft:
                    _resizingPivotX = _resizingRect.Right;
                    _resizingPivotY = _resizingRect.Top;
                    break;
                case ResizeFramePartType.LowerRight:
                    _resizingPivotX = _resizingRect.Left;
                    _resizingPivotY = _resizingRect.Top;
                    break;
                case ResizeFramePartType.UpperLeft:
                    _resizingPivotX = _resizingRect.Right;
                    _resizingPivotY = _resizingRect.Bottom;
                    break;
                case ResizeFramePartType.UpperRight:
                    _resizingPivotX = _resizingRect.Left;
                    _resizingPivotY = _resizingRect.Bottom;
                    break;
                // Middle handles fix only one axis; the other pivot coordinate keeps its old
                // value, which UpdateResizeRectangle does not read for these handles.
                case ResizeFramePartType.MiddleLeft:
                    _resizingPivotX = _resizingRect.Right;
                    break;
                case ResizeFramePartType.MiddleRight:
                    _resizingPivotX = _resizingRect.Left;
                    break;

                case ResizeFramePartType.LowerMiddle:
                    _resizingPivotY = _resizingRect.Top;
                    break;
                case ResizeFramePartType.UpperMiddle:
                    _resizingPivotY = _resizingRect.Bottom;
                    break;
                
            }
        }
        
        internal RectangleF UnionRects(RectangleF r1, RectangleF r2)
        {
            // Smallest rectangle covering both, plus one pixel each way: (0,0,10,10) and
            // (5,5,10,10) give (0,0,16,16).
            RectangleF rc = new RectangleF(Math.Min(r1.Left, r2.Left), Math.Min(r1.Top, r2.Top),0,0);
            rc.Width = Math.Max(r1.Right - rc.Left, r2.Right - rc.Left) +  1;
            rc.Height = Math.Max(r1.Bottom - rc.Top, r2.Bottom - rc.Top) + 1;
            
            return rc;
        }
        
        internal RectangleF UpdateResizeRectangle(int x, int y)
        {
            float left, right, top, bottom;
            
            // middle nodes can only extend in one direction
            if (_resizingDragPoint == ResizeFramePartType.UpperMiddle || _resizingDragPoint == ResizeFramePartType.LowerMiddle)
            {
                // Top and bottom middle handles keep the original left and right and move only the
                // top or bottom edge.
                left = _resizingRect.Left;
                right = _resizingRect.Right;
                
                if (y < _resizingPivotY) {
                    top = y;
                    bottom = _resizingPivotY;
                } else {
                    top = _resizingPivotY;
                    bottom = y;
                }
                return new RectangleF(left, top, right - left, bottom - top);
            }
            
            // middle nodes can only extend in one direction
            if (_resizingDragPoint == ResizeFramePartType.MiddleLeft || _resizingDragPoint == ResizeFramePartType.MiddleRight)
            {
                // Left and right middle handles keep the original top and bottom and move only one
                // side.
                top = _resizingRect.Top;
                bottom = _resizingRect.Bottom;
                
                if (x < _resizingPivotX) {
                    left = x;
                    right = _resizingPivotX;
                } else {
                    left = _resizingPivotX;
                    right = x;
                }
                return new RectangleF(left, top, right - left, bottom - top);
            }
            
            // Corner handles move both axes, and the rectangle flips when dragged past the pivot:
            // pivot (10,20) with the mouse at (0,5) gives (0,5,10,15).
            if (x < _resizingPivotX) {
                left = x;
                right = _resizingPivotX;
            }
            else {
                left = _resizingPivotX;
                right = x;
            }

            if (y < _resizingPivotY) {
                top = y;
                bottom = _resizingPivotY;
            }
            else {
                top = _resizingPivotY;
                bottom = y;
            }

            return new RectangleF(left, top, right - left, bottom - top);
        }

        public List<ResizeFramePart> GetResizeFrameParts(TextLine startLine, ContentChunk chunk)
        {
            // No chunk, or a chunk not currently laid out, gives null rather than an empty list.
            if (chunk == null)
                return null;
            RectangleF chunkR = new RectangleF();
            if (!ChunkRectangle(startLine, chunk, ref chunkR))
                return null;
            return GetResizeFrameParts(chunkR);
        }
        
        public List<ResizeFramePart> GetResizeFrameParts(RectangleF chunkR)
        {
            // Corners are added first and ResizePartFromXY returns the first hit, so corners win
            // over any overlapping middle handle or strip.
            List<ResizeFramePart> parts = new List<ResizeFramePart>();
            parts.Add(new ResizeFramePart(
                new RectangleF(chunkR.Left, chunkR.Top, ResizeFramePartSize, ResizeFramePartSize),
                ResizeFramePartType.UpperLeft));
            parts.Add(new ResizeFramePart(
                new RectangleF(chunkR.Right - ResizeFramePartSize, chunkR.Top, 
                    ResizeFramePartSize, ResizeFramePartSize), ResizeFramePartType.UpperRight));
            parts.Add(new ResizeFramePart(
                new RectangleF(chunkR.Right - ResizeFramePartSize,
                    chunkR.Bottom - ResizeFramePartSize, ResizeFramePartSize, ResizeFramePartSize),
                ResizeFramePartType.LowerRight));
            parts.Add(new ResizeFramePart(
                new RectangleF(chunkR.Left, chunkR.Bottom - ResizeFramePartSize,
                    ResizeFramePartSize, ResizeFramePartSize), ResizeFramePartType.LowerLeft));

            //# keep middle handles within boundry
            if (chunkR.Width >= ResizeMinMiddleSize) {
                // Middle handles appear only when the width is at least ResizeMinMiddleSize; with
                // a 100-pixel width at left 0 the top handle sits at x 45, with 35-pixel strips on
                // each side.
                float centerX = chunkR.Left + chunkR.Width / 2f - ResizeFramePartSize / 2f;
                //# middles are drawn after inters so they'll take precedence in overlap
                parts.Add(new ResizeFramePart(
                    new RectangleF(centerX, chunkR.Top, ResizeFramePartSize, ResizeFramePartSize),
                    ResizeFramePartType.UpperMiddle));
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Left + ResizeFramePartSize, chunkR.Top,
                        centerX - (chunkR.Left + ResizeFramePartSize), ResizeFramePartSize),
                    ResizeFramePartType.Intermediate));
                parts.Add(new ResizeFramePart(
                    new RectangleF(centerX + ResizeFramePartSize, chunkR.Top,
                        chunkR.Right - ResizeFramePartSize - (centerX + ResizeFramePartSize),
                        ResizeFramePartSize), ResizeFramePartType.Intermediate));
                parts.Add(new ResizeFramePart(
                    new RectangleF(centerX, chunkR.Bottom - ResizeFramePartSize, 
                        ResizeFramePartSize, ResizeFramePartSize),
                    ResizeFramePartType.LowerMiddle));
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Left + ResizeFramePartSize, chunkR.Bottom - ResizeFramePartSize, 
                        centerX - (chunkR.Left + ResizeFramePartSize), ResizeFramePartSize),
                    ResizeFramePartType.Intermediate));
                parts.Add(new ResizeFramePart(
                    new RectangleF(centerX + ResizeFramePartSize, chunkR.Bottom - ResizeFramePartSize, 
                        chunkR.Right - ResizeFramePartSize - (centerX + ResizeFramePartSize), ResizeFramePartSize),
                    ResizeFramePartType.Intermediate));
            }
            else {
                // A narrower frame gets one strip per edge between the corners: a 24-pixel width
                // leaves 4 pixels of strip.
                float wd = chunkR.Width - 2 * ResizeFramePartSize;
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Left + ResizeFramePartSize, chunkR.Top,
                        wd, ResizeFramePartSize), ResizeFramePartType.Intermediate));
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Left + ResizeFramePartSize, chunkR.Bottom - ResizeFramePartSize,
                        wd, ResizeFramePartSize), ResizeFramePartType.Intermediate));
            }
            // Side middle handles need a height strictly greater than ResizeMinMiddleSize; a
            // height of 40 at top 0 puts them at y 15 with 5-pixel strips above and below.
            if (chunkR.Height > ResizeMinMiddleSize) {
                float centerY = chunkR.Top + chunkR.Height / 2f - ResizeFramePartSize / 2f;
                //# middles are drawn after inters so they'll take precedence in overlap
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Left, centerY, 
                        ResizeFramePartSize, ResizeFramePartSize),
                    ResizeFramePartType.MiddleLeft));
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Left, chunkR.Top + ResizeFramePartSize,
                        ResizeFramePartSize, centerY - (chunkR.Top + ResizeFramePartSize)),
                    ResizeFramePartType.Intermediate));
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Left, centerY + ResizeFramePartSize,
                        ResizeFramePartSize, chunkR.Bottom - ResizeFramePartSize - (centerY + ResizeFramePartSize)),
                    ResizeFramePartType.Intermediate));
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Right - ResizeFramePartSize, centerY, 
                        ResizeFramePartSize, ResizeFramePartSize),
                    ResizeFramePartType.MiddleRight));
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Right - ResizeFramePartSize, chunkR.Top + ResizeFramePartSize, 
                        ResizeFramePartSize, centerY - (chunkR.Top + ResizeFramePartSize)),
                    ResizeFramePartType.Intermediate));
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Right - ResizeFramePartSize, centerY + ResizeFramePartSize, 
                        ResizeFramePartSize, chunkR.Bottom - ResizeFramePartSize - (centerY + ResizeFramePartSize)),
                    ResizeFramePartType.Intermediate));
            }
            else {
                // Short frames get a single strip per side between the corners.
                float hgt = chunkR.Height - 2 * ResizeFramePartSize;
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Left, chunkR.Top + ResizeFramePartSize,
                        ResizeFramePartSize, hgt), ResizeFramePartType.Intermediate));
                parts.Add(new ResizeFramePart(
                    new RectangleF(chunkR.Right - ResizeFramePartSize, chunkR.Top + ResizeFramePartSize,
                        ResizeFramePartSize, hgt), ResizeFramePartType.Intermediate));
            }
            return parts;
        }

        //# return the cursor to show at a point over the resizing chunk's frame
        internal AtomCursor ResizeCursorFromXY(TextLine startLine, int x, int y)
        {
            // Outside a resize selection, or away from every handle, the text cursor is shown.
            if (_resizingChunk == null)
                return global::AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.IBeam;
            ResizeFramePart part = ResizePartFromXY(startLine, _resizingChunk, x, y);
            if (part == null)
                return global::AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.IBeam;
            return part.CursorOf;
        }

        //# return the resize frame part of a chunk under a point, or null
        internal ResizeFramePart ResizePartFromXY(TextLine startLine, ContentChunk chunk, int x, int y)
        {
            // Parts are tested in list order and the first containing the point wins.
            List<ResizeFramePart> parts = GetResizeFrameParts(startLine, chunk);
            if (parts != null) {
                foreach (ResizeFramePart part in parts) {
                    if (part.Rect.Contains(x, y))
                        return part;
                }
            }
            return null;
        }


        //# stuff for "merge down"
        private void WrapParasFrom(Paragraph para)
        {
            // A paragraph not in this content is ignored; otherwise it and every later paragraph
            // are rewrapped from their first line.
            int i = _paragraphs.IndexOf(para);
            if (i < 0)
                return;
            for (int paraNum = i; paraNum < _paragraphs.Count; paraNum++) {
                _paragraphs[paraNum].WrapFrom(0);
            }
        }

        private TextLine LineFromGlobalY(float y)
        {
            float topYOffset = GetTopYOffset();
            TextLine line = GetFirstLine();
            TextLine retVal = line;
            while (line != null) {
                float lineHgt = FullLineHeight(line);
                if (topYOffset + lineHgt >= y)
                    break;
                retVal = line;
                line = NextLine(line);
                topYOffset += lineHgt;
            }

            // A y below all text yields the last line; empty content yields null.
            if (line == null)
                line = retVal;      // must be below bottom, so use last line

            return line;
        }

        public float GlobalYOfLine(TextLine line)
        {
            // Adds full line heights from the top offset down to the line; a line not found in
            // this content gives the total height.
            float yOffset = GetTopYOffset();
            for (TextLine wkLine = GetFirstLine(); wkLine != line; wkLine = NextLine(wkLine)) {
                if (wkLine == null)
                    break;
                yOffset += FullLineHeight(wkLine);
            }
            return yOffset;
        }

        //# return width of a line, taking into account wraparound objects
        public float AllowableLineWidth(TextLine line)
        {
            float xOff;
            return AllowableLineWidth(line, out xOff);
        }

        //# return width of a line, taking into account wraparound objects.
        //# set an x offset amount too, if there is one
        public float AllowableLineWidth(TextLine line, out float x)
        {
            // The first wraparound overlapping the line vertically decides: with width 300 and an
            // object from x 200 to 280, text keeps the left 197 pixels.
            if (_wraparoundChunks != null) {
                float lineTop = GlobalYOfLine(line);
                float lineBot = lineTop + line.GetHeight();
                foreach (WraparoundChunk wraparound in _wraparoundChunks) {
                    if (lineTop <= wraparound.Bottom &&
                            lineBot >= wraparound.Y) {
                        if (wraparound.X > _maxWidth - wraparound.Right) {
                            x = 0;
                            return wraparound.X - WraparoundMargin;
                        }
                        else {
                            // The object sits nearer the left, so text starts 3 pixels past its
                            // right edge: an object from 20 to 100 gives x 103 and width 197.
                            x = wraparound.Right + WraparoundMargin;
                            return _maxWidth - x;
                        }
                    }
                }
            }

            // Without an overlapping object the paragraph indentation is the x offset and is
            // subtracted from the paragraph's width.
            x = line.OwningParagraph.Formatting.Indentation;
            return line.OwningParagraph.MaxWidth - line.OwningParagraph.Formatting.Indentation;
        }

        //# return true if a chunk of width wd cannot be successfully wrapped
        public bool TooWideForWraparound(float wd)
        {
            // With a 300-pixel content width anything over 200 is too wide.
            return wd > 2 * (_maxWidth / 3f);
        }

        /// <summary>
        /// Gap in pixels kept between a wraparound object and the text beside it.
        /// </summary>
        private const float WraparoundMargin = 3.0f;

        private void AddWraparoundChunk(ContentChunk chunk, float x, float y)
        {
            // The list is created on first use.
            if (_wraparoundChunks == null)
                _wraparoundChunks = new List<WraparoundChunk>();
            _wraparoundChunks.Add(new WraparoundChunk(chunk, x, y));
        }

        //# delete a range of text from this TextContent.  startLine might get new contents
        public TextPosition DeleteText(TextPosition ipos1, TextPosition ipos2,
                        ref TextLine startLine, out bool wrapped)
        {
            // The delete is bracketed by the symbolate checks; a resymbolation forces wrapped and
            // moves startLine to the line holding the new position.
            float prevWd;
            bool symbolateHandling = PreChangeSymbolateCheck(out prevWd);
            TextPosition newPos = DoDeleteText(ipos1, ipos2, ref startLine, out wrapped);
            if (symbolateHandling) {
                bool changed;
                newPos = PostChangeSymbolateCheck(prevWd, newPos, out changed);
                if (changed) {
                    wrapped = true;
                    startLine = LineFromPosition(newPos);
                }
                    
            }
            return newPos;
        }

        private TextPosition DoDeleteText(TextPosition ipos1, TextPosition ipos2, 
                        ref TextLine startLine, out bool wrapped)
        {
            wrapped = false;
            TextPosition pos1, pos2;
            // Null ends default to the content's start and end; an invalid range returns null
            // without deleting.
            if (!AdjustRange(ipos1, ipos2, out pos1, out pos2)) {
                return null;
            }

            // Speech styles spanning into the range are cleared first, before any chunks are
            // removed.
            ClearSpeechStylesInRange(pos1, pos2);   // remember slots with overlapping speech styles

            bool checkStartLine = false;
            // Whether the range touches the first displayed line; only then can that line be
            // removed by the delete.
            bool lookIn = (pos1 <= startLine.EndPositionOf() && pos2 >= startLine.StartPositionOf());
            Paragraph para1 = NthParagraph(pos1.ParaIdx);
            if (para1 == null)
                throw new ArgumentException("Bad text position in TextContent.DeleteText");
            // The character offset of the start inside its paragraph survives the delete, so the
            // new position is rebuilt from it afterwards.
            int charOff = para1.CharOffsetOf(pos1);
            if (pos1.ParaIdx == pos2.ParaIdx) {
                //# in same paragraph
                ContentChunk chunk2 = ChunkFromPosition(pos2);
                // Deleting up to a paragraph's end chunk merges in the next paragraph; in NoWrap
                // content the end is moved back one so the cap is kept.
                bool wasCap = chunk2 is EndOfParaChunk;
                if (wasCap && NoWrap) {
                    wasCap = false;
                    pos2 = PrevPosition(pos2);  // never actually delete the cap
                }
                // Formatting and speech style are read before deleting because that chunk may be
                // gone afterwards.
                TextFormatting tf = chunk2.TextFormat;
                SpeechStyle ss = chunk2.TheSpeechStyle;

                para1.DeleteText(pos1, pos2);
                if (wasCap) {
                    //# reappend an end-of-paragraph chunk (line cap)
                    ReappendEndPara(pos1, para1, tf, ss);
                    wrapped = true;
                } else {
                    int i = pos1.LineIdx == 0 ? pos1.LineIdx : pos1.LineIdx - 1;     //# to re-wrap whole paragraph
                    wrapped = para1.WrapFrom(i);
                }

                if (lookIn)
                    checkStartLine = (para1.Lines.IndexOf(startLine) < 0);
            } else {
                //# in different paragraphs
                wrapped = true;
                Paragraph para2 = NthParagraph(pos2.ParaIdx);
                if (para2 == null)
                    throw new ArgumentException("Bad text position in TextContent.DeleteText");
                // Across paragraphs: the first loses everything from the start position on, the
                // last loses everything up to the end, and the two are joined.
                para1.DeleteText(pos1, null);
                ContentChunk chunk2 = ChunkFromPosition(pos2);
                bool wasCap = chunk2 is EndOfParaChunk;
                TextFormatting tf = chunk2.TextFormat;
                SpeechStyle ss = chunk2.TheSpeechStyle;

                //# delete any whole paragraphs in between
                if (pos2.ParaIdx > pos1.ParaIdx + 1) {
                    // Paragraphs wholly inside the range are removed: from paragraph 1 to
                    // paragraph 4, indices 2 and 3 go.
                    _paragraphs.RemoveRange(pos1.ParaIdx + 1, pos2.ParaIdx - (pos1.ParaIdx + 1));
                }

                //# delete from start of para2 to pos2
                para2.DeleteText(null, pos2);
                // The join uses para2 by reference, so the index shift caused by the removal above
                // does not matter.
                JoinParagraphs(para1, para2, tf, ss);
                if (wasCap) {
                    //# reappend an end-of-paragraph chunk (line cap)
                    ReappendEndPara(pos1, para1, tf, ss);
                }

                if (lookIn)
                    checkStartLine = (para1.Lines.IndexOf(startLine) < 0);
            }

            //# get a new position from the saved char offset
            TextPosition newPos = para1.PositionFromOffset(charOff);

            //# if the startLine was unwrapped, need to choose a new startLine
            if (checkStartLine) {
                // The first displayed line was merged or rewrapped away, so the line holding the
                // new position becomes the first displayed line.
                TextLine newStartLine = LineFromPosition(newPos);
                if (newStartLine != startLine) {
                    startLine = newStartLine;
                    wrapped = true;
                }
            }

            return newPos;
        }

        private void ClearSpeechStylesInRange(TextPosition pos1, TextPosition pos2)
        {
            // Walks chunks from the start until one ends at or after the end position; each style
            // marker chunk met clears its style from the run of chunks after it.
            for (ContentChunk chunk = ChunkFromPosition(pos1); chunk != null; chunk = NextChunk(chunk)) {
                if (chunk is SpeechStyleChunk) {
                    ResetSpeechStyleRun(NextChunk(chunk), ((SpeechStyleChunk)chunk).TheSpeechStyle, null);
                }
                if (ChunkEndsAtOrAfter(chunk, pos2))
                    break;
            }
        }

        public void ResetSpeechStyles(ContentChunk chunk, SpeechStyle oldStyle, SpeechStyle newStyle)
        {
            // Replaces oldStyle on the contiguous run starting at the chunk, stopping at the first
            // chunk with a different style, then rewraps the starting chunk's paragraph.
            ContentChunk theChunk = chunk;
            while (chunk != null && chunk.TheSpeechStyle == oldStyle) {
                chunk.TheSpeechStyle = newStyle;
                chunk = NextChunk(chunk);
            }
            if (theChunk != null && theChunk.OwningLine != null && theChunk.OwningLine.OwningParagraph != null) {
                theChunk.OwningLine.OwningParagraph.WrapFrom(0);
            }
        }

        //# reset speech styles of a run of contiguous symbols
        private void ResetSpeechStyleRun(ContentChunk chunk, SpeechStyle oldStyle, SpeechStyle newStyle)
        {
            // Same run walk as ResetSpeechStyles but without the rewrap, for callers that rewrap
            // afterwards.
            while (chunk != null && chunk.TheSpeechStyle == oldStyle) {
                chunk.TheSpeechStyle = newStyle;
                chunk = NextChunk(chunk);
            }
        }

        private bool ChunkEndsAtOrAfter(ContentChunk chunk, TextPosition pos2)
        {
            // Compares the position of the chunk's last index with the range end.
            TextPosition chunkEnd = new TextPosition(chunk, chunk.LastIndex());
            return chunkEnd >= pos2;
        }

        //# cause a new endOfPara chunk into a paragraph
        private void ReappendEndPara(TextPosition pos1, Paragraph para1, 
                        TextFormatting format, SpeechStyle style)
        {
            // Ensure that the content ends with the right chunks
            if (pos1.ParaIdx < _paragraphs.Count - 1)
                JoinParagraphs(para1, _paragraphs[pos1.ParaIdx + 1], format, style);
            else if (para1.Lines.Count > 0)
                para1.Lines[para1.Lines.Count - 1].AppendEndOfPara(format, style);
        }

        //# return true if range is valid.
        //# replace nulls in call params with start and end positions.  set pos1 < pos2
        private bool AdjustRange(TextPosition ipos1, TextPosition ipos2, out TextPosition pos1, out TextPosition pos2)
        {
            // Null ends are replaced by the content's start and end; given ends are copied so the
            // caller's positions are not changed by the swap below.
            if (ipos1 == null)
                pos1 = StartPositionOf();
            else
                pos1 = new TextPosition(ipos1);

            if (ipos2 == null)
                pos2 = EndPositionOf();
            else
                pos2 = new TextPosition(ipos2);

            if (!ValidatePosition(pos1) || !ValidatePosition(pos2))
                return false;

            // After validation the earlier position is put first, so callers may pass the ends in
            // either order.
            OrderPositions(ref pos1, ref pos2);
            return true;
        }

        //# return the font type
        public FontDescr GetFont(TextPosition pos)
        {
            // A null position reads the start of the content.
            if (pos == null)
                pos = StartPositionOf();
            return TextFormatAt(pos).FontDescr;
        }

        //# set the font-type
        public void SetFont(FontDescr font, TextPosition p1, TextPosition p2)
        {
            // A null font changes nothing; null ends span the whole content.
            if (font == null)
                return;

            if (p1 == null)
                p1 = StartPositionOf();
            if (p2 == null)
                p2 = EndPositionOf();

            // The name, size and style are copied into the formatting at the start position, which
            // is then applied to the whole range, so the range takes that position's colours too.
            TextFormatting tf = TextFormatAt(p1);
            tf.FontDescr.Name = font.Name;
            tf.FontDescr.PtSize = font.PtSize;
            tf.FontDescr.Style = font.Style;
            SetTextFormat(p1, p2, tf);
        }

        //# set the full text content to the given TextFormatting
        public void SetTextFormat(TextFormatting tf)
        {
            SetTextFormat(StartPositionOf(), EndPositionOf(), tf);
        }

        internal void SetTextFormat(TextPosition ipos1, TextPosition ipos2, TextFormatting format)
        {
            TextPosition pos1, pos2;
            // Single-paragraph ranges rewrap from the start line; multi-paragraph ranges split
            // into the first paragraph's tail, whole middle paragraphs and the last paragraph's
            // head.
            if (!AdjustRange(ipos1, ipos2, out pos1, out pos2)) {
                return;
            }
            Paragraph para1 = NthParagraph(pos1.ParaIdx);
            if (pos1.ParaIdx == pos2.ParaIdx) {
                para1.SetTextFormat(pos1, pos2, format);
                para1.WrapFrom(pos1.LineIdx);
                return;
            }
            //# multi-paragraph range
            Paragraph para2 = NthParagraph(pos2.ParaIdx);
            para1.SetTextFormat(pos1, null, format);
            para1.WrapFrom(pos1.LineIdx);
            for (int i = pos1.ParaIdx + 1; i < pos2.ParaIdx; i++) {
                Paragraph wkPara = _paragraphs[i];
                wkPara.SetTextFormat(null, null, format);
                wkPara.WrapFrom(0);
            }
            para2.SetTextFormat(null, pos2, format);
            para2.WrapFrom(0);
        }

        //# set the speech style
        internal void SetSpeechStyle(TextPosition ipos1, TextPosition ipos2, SpeechStyle style)
        {
            // Same three-part split and rewrap as SetTextFormat, applied to speech styles.
            TextPosition pos1, pos2;
            if (!AdjustRange(ipos1, ipos2, out pos1, out pos2)) {
                return;
            }
            Paragraph para1 = NthParagraph(pos1.ParaIdx);
            if (pos1.ParaIdx == pos2.ParaIdx) {
                para1.SetSpeechStyle(pos1, pos2, style);
                para1.WrapFrom(pos1.LineIdx);
                return;
            }
            //# multi-paragraph range
            Paragraph para2 = NthParagraph(pos2.ParaIdx);
            para1.SetSpeechStyle(pos1, null, style);
            para1.WrapFrom(pos1.LineIdx);
            for (int i = pos1.ParaIdx + 1; i < pos2.ParaIdx; i++) {
                Paragraph wkPara = _paragraphs[i];
                wkPara.SetSpeechStyle(null, null, style);
                wkPara.WrapFrom(0);
            }
            para2.SetSpeechStyle(null, pos2, style);
            para2.WrapFrom(0);
        }

        public void ChangeTextFormatting(TextPosition ipos1, TextPosition ipos2, TextFormatChange changeType,
                        string face, float sz, AtomFontStyle style, Color clr)
        {
            // The kind of change is passed to each paragraph, which applies only the named
            // attribute, while the range is split the same way as in SetTextFormat.
            TextPosition pos1, pos2;
            if (!AdjustRange(ipos1, ipos2, out pos1, out pos2)) {
                return;
            }
            Paragraph para1 = NthParagraph(pos1.ParaIdx);
            if (pos1.ParaIdx == pos2.ParaIdx) {
                para1.ChangeTextFormatting(pos1, pos2, changeType, face, sz, style, clr);
                para1.WrapFrom(pos1.LineIdx);
                return;
            }
            //# multi-paragraph range
            Paragraph para2 = NthParagraph(pos2.ParaIdx);
            para1.ChangeTextFormatting(pos1, null, changeType, face, sz, style, clr);
            para1.WrapFrom(pos1.LineIdx);
            for (int i = pos1.ParaIdx + 1; i < pos2.ParaIdx; i++) {
                Paragraph wkPara = _paragraphs[i];
                wkPara.ChangeTextFormatting(null, null, changeType, face, sz, style, clr);
                wkPara.WrapFrom(0);
            }
            para2.ChangeTextFormatting(null, pos2, changeType, face, sz, style, clr);
            para2.WrapFrom(0);
        }

        // note that ParaFormats only change at the paragraph level
        public void SetParaFormat(TextPosition ipos1, TextPosition ipos2, ParaFormatting format)
        {
            // Paragraph formatting is whole-paragraph, so every paragraph touched by the range
            // takes the format and is rewrapped from its first line.
            TextPosition pos1, pos2;
            if (!AdjustRange(ipos1, ipos2, out pos1, out pos2)) {
                return;
            }
            
            // any modified paragraph comes back completely rewrapped
            for (int i = pos1.ParaIdx; i <= pos2.ParaIdx; i++) {
                _paragraphs[i].SetParaFormat(format);
                _paragraphs[i].WrapFrom(0);
            }
        }

        public void SetLineLeading(TextPosition ipos1, TextPosition ipos2, int leading)
        {
            TextPosition pos1, pos2;
            if (!AdjustRange(ipos1, ipos2, out pos1, out pos2)) {
                return;
            }

            // Just change paraformat - don't need to wrap paragraphs
            for (int i = pos1.ParaIdx; i <= pos2.ParaIdx; i++) {
                // Leading only adds vertical space after lines in FullLineHeight, so the formats
                // are replaced without rewrapping.
                ParaFormatting newFormat = new ParaFormatting(_paragraphs[i].Formatting);
                newFormat.LineLeading = leading;
                _paragraphs[i].SetParaFormat(newFormat);
            }
        }

        public void SetParaLeading(TextPosition ipos1, TextPosition ipos2, int leading)
        {
            TextPosition pos1, pos2;
            if (!AdjustRange(ipos1, ipos2, out pos1, out pos2)) {
                return;
            }

            // Just change paraformat - don't need to wrap paragraphs
            for (int i = pos1.ParaIdx; i <= pos2.ParaIdx; i++) {
                ParaFormatting newFormat = new ParaFormatting(_paragraphs[i].Formatting);
                newFormat.ParaLeading = leading;
                _paragraphs[i].SetParaFormat(newFormat);
            }
        }

        //# set paragaphs to start with or no longer start with a bullet
        public void SetBullet(TextPosition ipos1, TextPosition ipos2, bool doBullet, char bulletChar, out bool wrapped)
        {
            // Each paragraph touched by the range is set; wrapped is true if any of them
            // rewrapped.
            wrapped = false;
            TextPosition pos1, pos2;
            if (!AdjustRange(ipos1, ipos2, out pos1, out pos2)) {
                return;
            }
            for (int i = pos1.ParaIdx; i <= pos2.ParaIdx; i++) {
                bool pwrapped;
                _paragraphs[i].SetBullet(doBullet, bulletChar, out pwrapped);
                if (pwrapped)
                    wrapped = true;
            }
        }

        //# change indent by a fixed amount, wrapped is true if it causes wrapping
        public void ChangeIndent(TextPosition ipos1, TextPosition ipos2, int delta, out bool wrapped)
        {
            // Shifts the indent of every paragraph touched by the range by delta; wrapped reports
            // whether any paragraph rewrapped.
            wrapped = false;
            TextPosition pos1, pos2;
            if (!AdjustRange(ipos1, ipos2, out pos1, out pos2)) {
                return;
            }
            for (int i = pos1.ParaIdx; i <= pos2.ParaIdx; i++) {
                if (_paragraphs[i].ChangeIndent(delta))
                    wrapped = true;
            }
        }

        //# set justification
        public void SetHorzJust(TextPosition p1, TextPosition p2, HorizontalJust just)
        {
            // Takes the range as given, without AdjustRange, so both ends must be non-null and in
            // order; paragraphs are not rewrapped.
            for (int paraIdx = p1.ParaIdx; paraIdx <= p2.ParaIdx; paraIdx++) {
                Paragraph para = NthParagraph(paraIdx);
                if (para != null)
                    para.Formatting.HorzJust = just;
            }
        }

        //# return the character at a text position
        public string CharacterAt(TextPosition pos)
        {
            // Throws for a paragraph index outside the content; the paragraph resolves the rest of
            // the position.
            Paragraph para = NthParagraph(pos.ParaIdx);
            if (para == null)
                throw new ArgumentException("Bad text position in TextContent.CharacterAt");
            return para.CharacterAt(pos);
        }

        //# return the TextFormatting set at a given position
        public TextFormatting TextFormatAt(TextPosition pos)
        {
            // Throws rather than returning null, so callers such as the Color property need a
            // valid position.
            Paragraph para = NthParagraph(pos.ParaIdx);
            if (para == null)
                throw new ArgumentException("Bad text position in TextContent.TextFormatAt");
            return para.TextFormatAt(pos);
        }
        
        //# return the SpeechStyle at a given position
        public SpeechStyle SpeechStyleAt(TextPosition pos)
        {
            Paragraph para = NthParagraph(pos.ParaIdx);
            if (para == null)
                throw new ArgumentException("Bad text position in TextContent.SpeechStyleAt");
            return para.SpeechStyleAt(pos);
        }

        //# return the ParaFormatting set at a given position
        public ParaFormatting ParaFormatAt(TextPosition pos)
        {
            // Paragraph formatting is per paragraph, so only the paragraph index of the position
            // matters.
            Paragraph para = NthParagraph(pos.ParaIdx);
            if (para == null)
                throw new ArgumentException("Bad text position in TextContent.ParaFormatAt");
            return para.Formatting;
        }

        public string GetMarkUpMinusBaseStyle()
        {
            // Whole content as document markup with formatting, code and speech tags, expressed
            // relative to the base text format.
            return GetTextHelper(StartPositionOf(), EndPositionOf(),
                                 GetTextType.DocumentMarkup, true, true, true, true);
        }


        //# return a string similar to the text content, which depends on the getType
        //# first and last functions are convenient entry points
        public string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
        {
            // Null ends mean the whole content.
            return GetText(null, null, type, includeFormatting, includeCode, includeSpeech);
        }

        //# return a plain unicode string for the given range
        public string GetText(TextPosition ipos1 = null, TextPosition ipos2 = null)
        {
            return GetText(ipos1, ipos2, GetTextType.Plain, false, false, false);
        }

        //# get text for the given range, limited by getType, and also by flags indicating
        //# whether to include code markup tags, speech style tags, and formatting tags
        public string GetText(TextPosition ipos1, TextPosition ipos2, GetTextType type,
                                    bool includeFormatting, bool includeCode, bool includeSpeech)
        {
            TextPosition pos1, pos2;
            if (!AdjustRange(ipos1, ipos2, out pos1, out pos2)) {
                return null;
            }
            // Markup from here is absolute, not relative to the base format; an invalid range
            // gives null.
            return GetTextHelper(pos1, pos2, type, includeFormatting, includeCode, includeSpeech, false);
        }

        public string GetSpeakingText(TextPosition ipos1 = null, TextPosition ipos2 = null)
        {
            // Speaking text keeps speech tags but drops formatting and code.
            return GetText(ipos1, ipos2, GetTextType.Speaking, false, false, true);
        }


        //# Search functions
        //# return true if we found text within the TextContent.
        //# if found, startMatch and endMatch delimit the match.
        public bool Find(string text, bool bMatchCase,
                TextPosition startSearch, TextPosition endSearch,
                out TextPosition startMatch, out TextPosition endMatch)
        {
            // Empty search text never matches and both matches come back null.
            startMatch = null;
            endMatch = null;
            if (text == null || text.Length == 0) {
                return false;
            }
            TextPosition workStartPos;
            if (startSearch == null)
                workStartPos = new TextPosition(StartPositionOf());
            else
                workStartPos = new TextPosition(startSearch);

            TextPosition workEndPos;
            if (endSearch == null) {
                workEndPos = new TextPosition(EndPositionOf());
                // The default end is one position before the content end, so the final end chunk
                // is not searched.
                workEndPos = PrevPosition(workEndPos);
            }
            else
                workEndPos = endSearch;

            Paragraph para = NthParagraph(workStartPos.ParaIdx);
            if (para == null) {
                return false;
            }

            // For a case-insensitive search the needle is lowercased here and the paragraphs are
            // told the mode.
            string matchText = bMatchCase ? text : text.ToLower();

            if (workStartPos.ParaIdx == workEndPos.ParaIdx) {
                return para.Find(matchText, bMatchCase, workStartPos, workEndPos, out startMatch, out endMatch);
            }
            //# have to check multiple paragraphs

            Paragraph matchPara = NthParagraph(workEndPos.ParaIdx);
            if (matchPara == null) {
                return false;
            }

            // Each paragraph is searched on its own, so a match spanning a paragraph break is not
            // found: first the start paragraph's tail, then whole middle paragraphs, then the end
            // paragraph's head.
            if (para.Find(matchText, bMatchCase, workStartPos, null, out startMatch, out endMatch))
                return true;
            for (int matchParaIdx = workStartPos.ParaIdx + 1; matchParaIdx < workEndPos.ParaIdx; matchParaIdx++) {
                Paragraph wkPara = NthParagraph(matchParaIdx);
                if (wkPara != null && wkPara.Find(matchText, bMatchCase, null, null,
                                        out startMatch, out endMatch))
                    return true;
            }
            return matchPara.Find(matchText, bMatchCase, null, workEndPos, out startMatch, out endMatch);
        }


        //# Draw the whole content in a DC, as clipped by the specified rectangle.
        //# Returns shapes that should be redrawn specially on top of everything else
        public IEnumerable<IDrawShape> Draw(IAtomDC dc, RectangleF iBounds, TextLine startLine,
                TextLine endLine, List<TextHighlightRange> highlights)
        {
            // The DC is published for the renderer and reset in finally even if drawing throws.
            _drawingDC = dc;
            try {
                return _renderer.Draw(dc, iBounds, startLine, endLine, highlights);
            }
            finally {
                _drawingDC = null;
            }   
        }

        public IEnumerable<IDrawShape> Draw(IAtomDC dc, int x, int y, TextLine startLine, TextLine 
            endLine, List<TextHighlightRange> highlights)
        {
            // Draws with a 5000 by 5000 clip rectangle anchored at the given point.
            return Draw(dc, new Rectangle(x, y, 5000, 5000), startLine, endLine, highlights);
        }

        //# return topmost line
        public TextLine GetFirstLine()
        {
            // Skips paragraphs without lines; null when no paragraph has any.
            for (int i = 0; i < _paragraphs.Count; i++) {
                if (_paragraphs[i].GetFirstLine() != null)
                    return _paragraphs[i].GetFirstLine();
            }
            return null;
        }

        //# return bottommost line
        public TextLine GetLastLine()
        {
            for (int i = _paragraphs.Count - 1; i >= 0; i--) {
                if (_paragraphs[i].GetLastLine() != null)
                    return _paragraphs[i].GetLastLine();
            }
            return null;
        }

        //# return true if there is code to be evaluated
        public bool HasCode()
        {
            // True as soon as any chunk anywhere can be evaluated.
            for (int i = 0; i < _paragraphs.Count; i++) {
                Paragraph para = _paragraphs[i];
                for (int lineIdx = 0; lineIdx < para.Lines.Count; lineIdx++) {
                    TextLine line = para.Lines[lineIdx];
                    for (int chunkIdx = 0; chunkIdx < line.Chunks.Count; chunkIdx++) {
                        if (line.Chunks[chunkIdx].CanEvaluate())
                            return true;
                    }
                }
            }
            return false;
        }

        public void ExecuteCode(out bool wrapped)
        {
            // Every evaluable chunk is evaluated, and each paragraph is rewrapped from its first
            // line that held code, since results can change chunk widths.
            wrapped = false;
            for (int i = 0; i < _paragraphs.Count; i++) {
                Paragraph para = _paragraphs[i];
                int firstCodeLine = -1;
                for (int lineIdx = 0; lineIdx < para.Lines.Count; lineIdx++) {
                    TextLine line = para.Lines[lineIdx];
                    bool evalCode = false;
                    for (int chunkIdx = 0; chunkIdx < line.Chunks.Count; chunkIdx++) {
                        if (line.Chunks[chunkIdx].CanEvaluate()) {
                            line.Chunks[chunkIdx].Evaluate();
                            evalCode = true;
                        }
                    }
                    if (evalCode && firstCodeLine < 0)
                        firstCodeLine = lineIdx;
                }
                if (firstCodeLine >= 0) {
                    para.WrapFrom(firstCodeLine);
                    wrapped = true;
                }
            }
        }

        //# given a starting line for a possible set of displayed lines, return the
        //# last line that could be shown in the position's height
        public TextLine GetLastVisibleLine(TextLine topVizLine)
        {
            // Returns only lines that fit fully, within the one-pixel tolerance below.
            return GetLastVisibleLine(topVizLine, false);
        }

        public TextLine GetLastVisibleLine(TextLine topVizLine, bool allowPartial)
        {
            // Accepts a line while the running total plus its height is at most one pixel over the
            // limit, the total growing by height minus 0.5: with a 60 limit and 20-pixel lines
            // three lines fit.
            TextLine lastVizLine = topVizLine;
            float accumHgt = FullLineHeight(lastVizLine);
            TextLine nextLine = null;
            // Stops at a line in a page-break paragraph so a page never shows content past its
            // break.
            while (!LineInPageBreak(lastVizLine) && (nextLine = NextLine(lastVizLine)) != null) {
                float lineHgt = FullLineHeight(nextLine) - 0.5f;
                if (accumHgt + lineHgt - _maxHeight > 0.5)
                    break;
                accumHgt += lineHgt;
                lastVizLine = nextLine;
            }
            // With allowPartial the first line that did not fit is returned, unless the text ended
            // first.
            if (!allowPartial || nextLine == null) {
                return lastVizLine;
            }
            return nextLine;
        }

        private bool LineInPageBreak(TextLine line)
        {
            // A null line is not in a page break, which lets the callers' loops end on their own
            // null checks.
            if (line == null)
                return false;
            return (line.OwningParagraph != null && line.OwningParagraph.IsPageBreak);
        }

        //# given a bottom line for a possible set of displayed lines, return the
        //# first line that could be shown in the position's height
        public TextLine GetFirstVisibleLine(TextLine bottomVizLine)
        {
            // Walks upward from the bottom line while lines fit strictly within the height,
            // stopping before a page-break paragraph.
            TextLine firstVizLine = bottomVizLine;
            float accumHgt = FullLineHeight(firstVizLine);
            TextLine prevLine;
            // The page-break test runs first and treats null as no break; the null test then ends
            // the walk at the first line.
            while (!LineInPageBreak(prevLine = PrevLine(firstVizLine)) && prevLine != null) {
                float lineHgt = FullLineHeight(prevLine);
                if (accumHgt + lineHgt > _maxHeight)
                    break;
                accumHgt += lineHgt;
                firstVizLine = prevLine;
            }
            return firstVizLine;
        }

        //# given a point in the text content, return the nearest text position
        //# knowing the line from which we're starting helps a lot
        public TextPosition XYToPosition(TextLine startLine, float x, float y,
                        bool bClosest, out ContentChunk chunk, out float offX, out float offY)
        {
            // Treats startLine as drawn at the top offset: with no offset and 20-pixel lines, y 45
            // lands on the third line with offY 5.
            float curYOffset = GetTopYOffset();
            TextLine curLine = startLine;
            TextLine lastLine = curLine;

            while (curLine != null) {
                float height = FullLineHeight(curLine);
                if (curYOffset + height > y) {
                    break;
                }
                lastLine = curLine;
                curLine = NextLine(curLine);
                curYOffset += height;
            }

            // Below the last line the result is null unless bClosest asks for the last line, in
            // which case the chunk is still reported as null.
            bool reachedTextEnd = (curLine == null);
            offY = y - curYOffset;
            if (curLine == null) {
                if (!bClosest || ((curLine = lastLine) == null)) {
                    chunk = null;
                    offX = 0;
                    offY = 0;
                    return null;
                }
            }
            // The line's own x offset, from justification and indent, is removed before asking the
            // line for a position.
            float lineX = curLine.OwningParagraph.CalculateLineX(curLine);
            TextPosition retVal = curLine.PosFromX(x - lineX, bClosest, out chunk, out offX);
            if (reachedTextEnd)
                chunk = null;
            return retVal;
        }

        //# return the amount in pixels of y offset for displaying text in a TextContent
        public float GetTopYOffset()
        {
            // Returns 0 as soon as the text reaches the height limit, so overflowing content
            // always starts at the top.
            float fullHgt = 0;
            TextLine curLine = GetFirstLine();

            //# can't start off on a line that's past the max height
            while (curLine != null) {
                fullHgt += FullLineHeight(curLine);
                if (fullHgt >= _maxHeight)
                    return 0;
                curLine = NextLine(curLine);
            }

            // For a 100-pixel height holding 60 pixels of text, center gives 20 and bottom 40.
            switch (_vJust) {
                case VerticalJust.Top:
                    return 0;
                case VerticalJust.Center:
                    return (_maxHeight - fullHgt) / 2f;
                case VerticalJust.Bottom:
                    return _maxHeight - fullHgt;
            }

            return 0;
        }

        //# given a text position and a starting line, return an x and y for the position's
        //# location from the upper left hand corner
        public bool PositionToXY(TextLine topVizLine, TextPosition pos, out float x, out float y)
        {
            // Fails when the position comes before the top visible line or when either input is
            // null, with y set to the top offset.
            float curYOffset = GetTopYOffset();
            if (pos == null || topVizLine == null) {
                x = 0;
                y = curYOffset;
                return false;
            }
            int vizLineIdx = LineIndexOf(topVizLine);
            int vizParaIdx = ParagraphIndexOf(topVizLine.OwningParagraph);
            if (vizLineIdx < 0 || vizParaIdx < 0 ||
                    (vizParaIdx > pos.ParaIdx || (vizParaIdx == pos.ParaIdx && vizLineIdx > pos.LineIdx))) {
                x = 0;
                y = curYOffset;
                return false;
            }

            TextLine curLine = topVizLine;
            while (curLine != null) {
                float height = FullLineHeight(curLine);
                // Lines past the height limit end the search, but the top line is always checked
                // even if it alone does not fit.
                if (curYOffset + height > _maxHeight) {
                    if (curLine != topVizLine)  //# draw at least one, even if it doesn't fit
                        break;
                }
                if (ParagraphIndexOf(curLine.OwningParagraph) == pos.ParaIdx
                        && LineIndexOf(curLine) == pos.LineIdx) {
                    y = curYOffset;
                    float lineX = curLine.OwningParagraph.CalculateLineX(curLine);
                    x = curLine.XFromPos(pos) + lineX;
                    return true;
                }
                curYOffset += height;

                curLine = NextLine(curLine);
            }
            y = curYOffset;
            x = 0;
            return false;
        }

        internal void GetFullExtent(out float wd, out float hgt)
        {
            // Width is the widest line and height the sum of full line heights including leading.
            wd = 0;
            hgt = 0;
            for (TextLine line = GetFirstLine(); line != null; line = NextLine(line)) {
                float lineWd = line.GetWidth();
                if (lineWd > wd)
                    wd = lineWd;
                hgt += FullLineHeight(line);
            }
        }

        private int ParagraphIndexOf(Paragraph para)
        {
            return Paragraphs.IndexOf(para);
        }

        private static int LineIndexOf(TextLine line)
        {
            // A null line counts as index 0.
            if (line == null)
                return 0;
            return line.OwningParagraph.Lines.IndexOf(line);
        }
        //# given a text position, return the line to set as the top line in the
        //# TextContent's viewable area so that the indicated position is in the viewable area.
        //# return startLine if unchanged.
        public TextLine MakePositionVisible(TextLine startLine, TextPosition pos)
        {
            // A position with no line returns the current start line, or the first line when there
            // is none.
            Paragraph para = ParagraphFromPosition(pos);
            TextLine line = (para == null) ? null : para.NthLine(pos.LineIdx);
            if (line == null)
                return (startLine == null) ? GetFirstLine() : startLine;
            if (startLine == null)
                return GetFirstVisibleLine(line);

            // A visible position keeps the start line; one above the display becomes the top line;
            // one below is placed at the bottom through GetFirstVisibleLine.
            TextPositionVisibility visibility = GetTextPositionVisibility(startLine, pos);
            if (visibility == TextPositionVisibility.Visible)
                return startLine;
            else if (visibility == TextPositionVisibility.BeforeDisplay) {
                return line;    //# show line on top
            }
            return GetFirstVisibleLine(line);
        }

        //# return a concise value for whether a text position is visible
        //# in the content display.
        public TextPositionVisibility GetTextPositionVisibility(TextLine startLine, TextPosition pos)
        {
            // Null inputs or a position that does not resolve to a line are reported as after the
            // display.
            if (pos == null || startLine == null)
                return TextPositionVisibility.AfterDisplay;
            Paragraph para = NthParagraph(pos.ParaIdx);
            if (para == null || para.NthLine(pos.LineIdx) == null)
                return TextPositionVisibility.AfterDisplay;
            int vizLineIdx = LineIndexOf(startLine);
            int vizParaIdx = ParagraphIndexOf(startLine.OwningParagraph);
            if (vizLineIdx < 0 || vizParaIdx < 0 ||
                    (vizParaIdx > pos.ParaIdx || (vizParaIdx == pos.ParaIdx && vizLineIdx > pos.LineIdx))) {
                return TextPositionVisibility.BeforeDisplay;
            }

            TextLine curLine = startLine;
            // Counting starts at 0 and adds each line before testing it, so a line counts as
            // visible only if its bottom fits within the height.
            float curYOffset = 0;
            while (curLine != null) {
                float height = FullLineHeight(curLine);
                curYOffset += height;
                if (curYOffset > _maxHeight)
                    break;
                if (ParagraphIndexOf(curLine.OwningParagraph) == pos.ParaIdx
                        && LineIndexOf(curLine) == pos.LineIdx) {
                    return TextPositionVisibility.Visible;
                }
                curLine = NextLine(curLine);
            }
            return TextPositionVisibility.AfterDisplay;
        }

        //# Embed, extract a text position marker.  Used to save info over
        //# operations like wordwrap
        public bool EmbedPositionMarker(TextPosition pos, string name)
        {
            // False when the position does not resolve to a paragraph of this content.
            Paragraph para = ParagraphFromPosition(pos);
            if (para == null)
                return false;
            return para.EmbedPositionMarker(pos, name);
        }

        public TextPosition ExtractPositionMarker(string name)
        {
            // Markers may move to another paragraph during rewrapping, so all paragraphs are
            // searched; null when the name is not found.
            for (int i = 0; i < _paragraphs.Count; i++) {
                TextPosition pos;
                if ((pos = _paragraphs[i].ExtractPositionMarker(name)) != null)
                    return pos;
            }
            return null;
        }

        //# resize the max width
        public void Resize(float newWd, float newHgt)
        {
            // Height is only stored; each paragraph is resized to the new width.
            _maxWidth = newWd;
            _maxHeight = newHgt;
            for (int i = 0; i < _paragraphs.Count; i++)
                _paragraphs[i].Resize(newWd);
        }

        //# force re-symbolation if all chunks need to be same size
        public void Resymbolate(bool refetchSymbol)
        {
            // refetchSymbol is passed to every paragraph unchanged.
            for (int i = 0; i < _paragraphs.Count; i++)
                _paragraphs[i].Resymbolate(refetchSymbol);
        }

        //# return start and end TextPositions
        public TextPosition StartPositionOf()
        {
            // Content with no paragraphs yields a position with -1 line, chunk and in-chunk
            // indices, which fails ValidatePosition.
            if (_paragraphs.Count == 0) {
                return new TextPosition(this, 0, -1, -1, -1);
            }
            return _paragraphs[0].StartPositionOf();
        }

        public TextPosition EndPositionOf()
        {
            // Unlike StartPositionOf, an empty content throws here.
            if (_paragraphs.Count == 0)
                throw new InvalidOperationException("TextContent has no paragraphs");
            return _paragraphs[_paragraphs.Count - 1].EndPositionOf();
        }

        public void GetLineInfo(TextLine startLine, TextLine endLine, out int nStart, out int nDisplayed, out int nTotal)
        {
            // Counts lines globally: a start line at index 3 and an end line at index 7 give
            // nStart 3 and nDisplayed 5; if either is missing nDisplayed is 0.
            nStart = -1;
            nDisplayed = 0;
            nTotal = 0;
            int nEnd = -1;

            for (int i = 0; i < _paragraphs.Count; i++) {
                Paragraph para = _paragraphs[i];
                for (int j = 0; j < para.Lines.Count; j++) {
                    TextLine line = para.Lines[j];
                    if (line == startLine)
                        nStart = nTotal;
                    if (line == endLine)
                        nEnd = nTotal;
                    nTotal++;
                }
            }
            if (nStart < 0 || nEnd < 0) {
                nDisplayed = 0;
            }
            else {
                nDisplayed = nEnd + 1 - nStart;
            }
        }

        public int NumberOfLines()
        {
            int retVal = 0;

            for (int i = 0; i < _paragraphs.Count; i++)
                retVal += _paragraphs[i].Lines.Count;
            return retVal;
        }

        //# return the nth line in the whole atom, 0-based
        public TextLine NthGlobalLine(int nth)
        {
            for (int i = 0; i < _paragraphs.Count; i++) {
                Paragraph para = _paragraphs[i];
                if (nth < para.Lines.Count)
                    return para.NthLine(nth);
                nth -= para.Lines.Count;
            }
            return null;
        }

        //# return true if this text position represents the beginning
        //# of a sentence
        public bool IsSentenceBeginning(TextPosition iPos)
        {
            // Walks back over whitespace inside the paragraph: true at the paragraph start or
            // after a sentence-ending character, so the position after "Hi. " is a beginning.
            TextPosition pos = new TextPosition(iPos);

            Paragraph para = ParagraphFromPosition(pos);
            if (para == null)
                return false;

            TextPosition firstPara = para.StartPositionOf();

            while (pos > firstPara) {
                TextPosition pos1 = PrevPosition(pos);
                if (pos1 == null)
                    break; // at beginning of atom

                string c = CharacterAt(pos1);

                if (LWDataManager.IsEndSentenceCharacter(c))
                    break; // valid sent boundary

                if (!LWDataManager.IsWhiteSpace(c))
                    return false; // not if there are preceding characters

                // char preceding is whitespace, so keep going
                pos = pos1;

            }
            return true;
        }

        public void SentenceBoundaryFromPosition(TextPosition pos,
            out TextPosition startSentPos, out TextPosition endSentPos)
        {
            // If the position is not a sentence start the start is moved back, falling back to the
            // position itself when that fails.
            startSentPos = new TextPosition(pos);

            if (!IsSentenceBeginning(startSentPos)) {
                startSentPos = MoveBackSentence(startSentPos);
                if (startSentPos == null) {
                    startSentPos = new TextPosition(pos);
                }
            }

            endSentPos = new TextPosition(startSentPos);
            TextPosition endTc = EndPositionOf();

            // The end is the position after the first sentence-ending character, or the content
            // end.
            while (endSentPos < endTc) {
                string c = CharacterAt(endSentPos);
                if (LWDataManager.IsEndSentenceCharacter(c)) {
                    endSentPos = NextPosition(endSentPos);
                    break;
                }
                endSentPos = NextPosition(endSentPos);
            }
        }

        public TextPosition MoveBackParagraph(TextPosition pos)
        {
            // Inside a paragraph this goes to its start; at a start it goes to the previous
            // paragraph's start, or null in the first paragraph.
            Paragraph para = ParagraphFromPosition(pos);
            TextPosition endPara = para.StartPositionOf();

            if (pos != endPara) {
                return endPara;
            }

            if (pos.ParaIdx == 0)
                return null;

            para = NthParagraph(pos.ParaIdx - 1);

            if (para == null)
                return null;

            return para.StartPositionOf();

        }

        public TextPosition MoveForwardParagraph(TextPosition pos)
        {
            // Goes to the next paragraph's start, or to the end of the last paragraph.
            Paragraph para = NthParagraph(pos.ParaIdx + 1);

            if (para == null) {
                para = ParagraphFromPosition(pos);
                if (para == null)
                    return null;

                return para.EndPositionOf();
            }

            return para.StartPositionOf();
        }

        public TextPosition MoveForwardSentence(TextPosition pos)
        {
            // Null at the content end; otherwise scans to the next sentence-ending character, then
            // skips over what is neither a word character nor an embedded object.
            TextPosition ret = new TextPosition(pos);

            TextPosition endDoc = EndPositionOf();

            if (ret == endDoc)
                return null;

            while (ret != endDoc)
            {
                string c = CharacterAt(ret);
                if (LWDataManager.IsEndSentenceCharacter(c))
                    break;

                ret = NextPosition(ret);
            }

            // ok, ret is at the end of the sentence

            string c1 = CharacterAt(ret);

            while (ret != endDoc && !LWDataManager.IsWordCharacter(c1) && !IsEmbeddedObject(c1)) {
                ret = NextPosition(ret);
                c1 = CharacterAt(ret);
            }

            return ret;
        }

        public TextPosition MoveBackSentence(TextPosition pos)
        {
            // Not at a sentence start, it backs to the previous terminator and skips forward: from
            // inside "Three" in "One. Two. Three" it lands on "Three"; from the start of "Three"
            // it lands on "Two".
            TextPosition ret = new TextPosition(pos);

            TextPosition beginDoc = StartPositionOf();

            // can't move back sentence from top
            if (ret == beginDoc) {
                return null;
            }

            bool isSentBegin = IsSentenceBeginning(ret);

            // At a sentence start, the terminator ending the previous sentence is passed first so
            // the walk below reaches the one before it.
            if (isSentBegin) {
                do {
                    ret = PrevPosition(ret);
                }
                while (ret != beginDoc && !LWDataManager.IsEndSentenceCharacter(CharacterAt(ret)));

                if (ret == beginDoc)
                    return ret;

            }

            do {
                ret = PrevPosition(ret);
            }
            while (ret != beginDoc && !LWDataManager.IsEndSentenceCharacter(CharacterAt(ret)));

            // ok, ret is at the end of the previous sentence

            TextPosition endDoc = EndPositionOf();

            string c = CharacterAt(ret);

            // Skips the terminator and spaces forward to the first word character or embedded
            // object.
            while (ret != endDoc && !LWDataManager.IsWordCharacter(c) &&
                !IsEmbeddedObject(c)) {
                ret = NextPosition(ret);
                c = CharacterAt(ret);
            }

            return ret;
        }

        public TextPosition MoveForwardWord(TextPosition pos)
        {
            // Skips the rest of the current word, then the non-word gap: from the "f" of "foo bar"
            // it reaches the "b".
            TextPosition ret = new TextPosition(pos);
            TextPosition endDoc = EndPositionOf();

            if (ret == endDoc)
                return null;

            string c1 = CharacterAt(ret);

            while (ret != endDoc && (LWDataManager.IsWordCharacter(c1) || IsEmbeddedObject(c1))) {
                ret = NextPosition(ret);
                c1 = CharacterAt(ret);
            }

            while (ret != endDoc && !LWDataManager.IsWordCharacter(c1)
                && !IsEmbeddedObject(c1)) {
                ret = NextPosition(ret);
                c1 = CharacterAt(ret);
            }
            return ret;
        }

        public TextPosition MoveBackWord(TextPosition pos)
        {
            // Null at the content start; backs over non-word characters, then over the word, and
            // returns the position after the last non-word character.
            TextPosition ret = new TextPosition(pos);
            TextPosition beginDoc = StartPositionOf();

            if (ret == beginDoc)
                return null;
            string c;
            do {
                ret = PrevPosition(ret);
                c = CharacterAt(ret);
            }
            while (ret != beginDoc && (!LWDataManager.IsWordCharacter(c) &&
                   !IsEmbeddedObject(c)));

            // An embedded object counts as a word by itself and is returned directly.
            if (IsEmbeddedObject(c)) {
                return ret;
            }
            do {
                if (ret == beginDoc) {
                    return ret;
                }
                ret = PrevPosition(ret);
                c = CharacterAt(ret);
            }
            while (LWDataManager.IsWordCharacter(c));

            return NextPosition(ret);
        }

        public TextPosition MoveToStartOfWord(TextPosition pos, bool alsoSlots)
        {
            // Moves forward to the first word character, symbol button or embedded atom, or to
            // slot chunks when alsoSlots is set; null if none before the end.
            TextPosition it = new TextPosition(pos);
            TextPosition endDoc = EndPositionOf();
            while (it != null && it < endDoc) {
                string c = CharacterAt(it);

                if (LWDataManager.IsWordCharacter(c) || (IsEmbeddedObject(c) &&
                     ChunkFromPosition(it) is SymButtonChunk) || (IsEmbeddedObject(c) && 
                     ChunkFromPosition(it) is AtomChunk) || (alsoSlots && IsEmbeddedObject(c) &&
                     (ChunkFromPosition(it) is SlotChunk || ChunkFromPosition(it) is SlotButtonChunk)))

                    return it;
                it = NextPosition(it);
            }
            return null;
        }

        public TextPosition FindWordEnd(TextPosition pos, bool checkPictureSound)
        {
            // A symbol button with a sound file counts as a whole word, so its last position is
            // returned directly.
            if (checkPictureSound)
            {
                // a symbol button with a sound counts as a whole word
                var symchunk = ChunkFromPosition(pos) as SymButtonChunk;
                if (symchunk != null && !string.IsNullOrEmpty(symchunk.SoundFile))
                    return new TextPosition(symchunk, symchunk.LastIndex());
            }

            var it = new TextPosition(pos);
            var endDoc = EndPositionOf();

            // Stops on the last word character, the one whose next character is not a word
            // character; null when the end is reached first.
            while (it < endDoc) {
                string nextChar = NextCharacter(it);
                if (!LWDataManager.IsWordCharacter(nextChar))
                    return it;

                it = NextPosition(it);
            }

            return null;
        }

        //# starting from the given position and working back, find the word boundaries.
        //# symbolOK indicates whether symbol buttons in the atom count as words
        public bool FindWordAtPosition(TextPosition pos, bool symbolOK, out TextPosition startWordPos,
                                out TextPosition endWordPos)
        {
            // Backs up to a word character, or, with symbolOK, to an embedded object, which
            // becomes a one-position word; false when the content start is reached first.
            startWordPos = new TextPosition(pos);
            TextPosition startTc = StartPositionOf();

            while (!LWDataManager.IsWordCharacter(CharacterAt(startWordPos))) {
                if (startTc == startWordPos) {
                    endWordPos = null;
                    return false;
                }
                startWordPos = PrevPosition(startWordPos);

                string nextChar = CharacterAt(startWordPos);

                if (symbolOK && IsEmbeddedObject(nextChar)) {
                    endWordPos = startWordPos;
                    return true;
                }
            }

            // Extends the start back and the end forward over adjacent word characters, so both
            // ends sit on word characters.
            endWordPos = new TextPosition(startWordPos);
            while (startWordPos != startTc && LWDataManager.IsWordCharacter(PrevCharacter(startWordPos))) {
                startWordPos = PrevPosition(startWordPos);
            }

            while (LWDataManager.IsWordCharacter(NextCharacter(endWordPos))) {
                endWordPos = NextPosition(endWordPos);
            }

            return true;
        }

        private string NextCharacter(TextPosition pos)
        {
            // Empty string at the content end, which no caller treats as a word character.
            TextPosition next = NextPosition(pos);
            if (next == null)
                return string.Empty;
            return CharacterAt(next);
        }

        private string PrevCharacter(TextPosition pos)
        {
            TextPosition prev = PrevPosition(pos);
            if (prev == null)
                return string.Empty;
            return CharacterAt(prev);
        }

        public bool IsEmbeddedObject(string ch)
        {
            // Embedded objects are recognised by the one-character null string.
            return (ch == "\0");
        }

        public void JoinParagraphs(Paragraph para1, Paragraph para2, TextFormatting tf, SpeechStyle style)
        {
            // Blank lines are removed from both paragraphs first so no empty line is left inside
            // the joined paragraph.
            ClearBlankLines(para1);
            ClearBlankLines(para2);

            // Remove end-of-para chunk from end of first para
            TextPosition endOfPara = para1.EndPositionOf();
            // A paragraph without an end position has its lines dropped; otherwise only its
            // end-of-paragraph chunk is removed.
            if (endOfPara == null) {
                if (para1.Lines.Count > 0)
                    para1.Lines.RemoveRange(0, para1.Lines.Count);
            }
            else {
                para1.RemoveEndPara();
            }

            // Add lines of para2 to para1
            if (!para2.IsEmpty()) {
                // Lines move to the first paragraph, and the second paragraph's slots are nulled
                // so it no longer refers to them before it is disposed.
                for (int j = 0; j < para2.Lines.Count; j++) {
                    para1.Lines.Add(para2.Lines[j]);
                    para2.Lines[j].OwningParagraph = para1;
                    para2.Lines[j] = null;
                }
            }
            else {
                // An empty second paragraph contributes no lines, so an end-of-paragraph chunk is
                // appended to keep the first paragraph capped.
                para1.AppendEndPara(tf, style);   // emtpy para gets an end-of-para marker
            }

            // Remove + dispose para2
            int para2Idx = _paragraphs.IndexOf(para2);
            // The second paragraph is removed and disposed here, so callers must not use it
            // afterwards.
            _paragraphs.RemoveAt(para2Idx);
            para2.Dispose();

            // Rewrapping starts at the line where the first paragraph used to end.
            if (endOfPara == null)
                endOfPara = para1.StartPositionOf();
            para1.WrapFrom(endOfPara.LineIdx);
        }

        private void ClearBlankLines(Paragraph para)
        {
            //# delete completely blank lines
            int lineIdx = 0;
            // The index advances only when no line was removed, since removal shifts the next line
            // into the same slot.
            while (lineIdx < para.Lines.Count) {
                if (para.Lines[lineIdx].Chunks.Count == 0)
                    para.Lines.RemoveAt(lineIdx);
                else
                    lineIdx++;
            }
        }

        //# get the nth paragraph, 0-based (straightforward list index except returns null on failure)
        public Paragraph NthParagraph(int nth)
        {
            // Out-of-range indices, negative ones included, give null instead of throwing.
            if (nth < 0 || nth >= _paragraphs.Count)
                return null;
            return _paragraphs[nth];
        }

        //# return height of a line + space to account for line leading
        private static float FullLineHeight(TextLine line)
        {
            if (line == null)
                return 0;
            // Line height plus line leading, or paragraph leading on a paragraph's last line:
            // height 18, line leading 2 and paragraph leading 6 give 20 and 24.
            float retVal = line.GetHeight();
            // Paragraph leading applies after last line
            if (line == line.OwningParagraph.GetLastLine())
                retVal += line.OwningParagraph.Formatting.ParaLeading;
            else
                retVal += line.OwningParagraph.Formatting.LineLeading;
            return retVal;
        }

        //# utility functions useful for layout things
        //# return nextLine after this one, even across paragraph boundaries, or null if
        //# there isn't one
        public TextLine NextLine(TextLine line)
        {
            // Moves to the next line in the paragraph, else to the first line of the next
            // paragraph that has lines; null for a line not in its paragraph.
            if (line == null)
                return null;
            Paragraph para = line.OwningParagraph;
            int lineIdx = para.Lines.IndexOf(line);
            if (lineIdx < 0)
                return null;
            if (lineIdx < para.Lines.Count - 1)
                return para.Lines[lineIdx + 1];
            int paraIdx = _paragraphs.IndexOf(para);
            for (int paraNum = paraIdx + 1; paraNum < _paragraphs.Count; paraNum++) {
                if (_paragraphs[paraNum].GetFirstLine() != null)
                    return _paragraphs[paraNum].GetFirstLine();
            }
            return null;
        }

        //# equivalent to NextLine, but in opposite direction
        public TextLine PrevLine(TextLine line)
        {
            // Mirror of NextLine, skipping earlier paragraphs without lines.
            if (line == null)
                return null;
            Paragraph para = line.OwningParagraph;
            int lineIdx = para.Lines.IndexOf(line);
            if (lineIdx < 0)
                return null;
            if (lineIdx > 0)
                return para.Lines[lineIdx - 1];
            int paraIdx = _paragraphs.IndexOf(para);
            for (int paraNum = paraIdx - 1; paraNum >= 0; paraNum--) {
                if (_paragraphs[paraNum].GetLastLine() != null)
                    return _paragraphs[paraNum].GetLastLine();
            }
            return null;
        }

        // comparison logic
        private static void OrderPositions(ref TextPosition pos1, ref TextPosition pos2)
        {
            // Swaps when the first is later, leaving equal positions as they are.
            if (pos1 > pos2) {
                TextPosition t = pos1;
                pos1 = pos2;
                pos2 = t;
            }
        }

        //# internal helper function.
        //# this is the core routine shared by public functions for getting text of
        //# ranges in various format types.  Could be kind of hard to follow if
        //# you don't keep the different types in mind.
        private string GetTextHelper(TextPosition pos1, TextPosition pos2,
                GetTextType gtType,
                bool includeFormatting, bool includeCode, bool includeSpeech,
                bool offsetFromBase)
        {
            // The base format is only passed when markup should be relative to it; each
            // paragraph's markup is otherwise relative to what precedes it.
            TextFormatting baseTF = offsetFromBase ? _baseTextFormat : null;
            TextFormatting actualTF = null;
            SpeechStyle actualSS = null;
            Paragraph para1 = NthParagraph(pos1.ParaIdx);
            // Get info on positions
            string retVal;
            // Document markup starts with the vertical justification tag, which is added only for
            // the whole content.
            if (gtType == GetTextType.DocumentMarkup) {
                retVal = GetTextContentMarkup(pos1, pos2);
            }
            else {
                retVal = "";
            }

            if (pos1.ParaIdx == pos2.ParaIdx) {
                //# all in a single paragraph
                if (gtType == GetTextType.TextMarkup || gtType == GetTextType.DocumentMarkup) {
                    // In a single paragraph the paragraph format tag is added only when the range
                    // spans the whole paragraph.
                    if (pos1 == para1.StartPositionOf() && pos2 == para1.EndPositionOf() && 
                            gtType == GetTextType.DocumentMarkup) {
                        retVal += para1.Formatting.GetMarkup();
                    }
                    return retVal + para1.GetText(baseTF, null, pos1, pos2, gtType, includeFormatting,
                                            includeCode, includeSpeech, out actualTF, out actualSS);
                }
                else if (gtType == GetTextType.Plain) {
                    return para1.GetText(pos1, pos2);
                }
                else if (gtType == GetTextType.Speaking) {
                    return para1.GetSpeakingText(pos1, pos2);
                }
            }

            // multi-paragraph processing
            Paragraph para2 = NthParagraph(pos2.ParaIdx);
            // Multi-paragraph markup includes the first paragraph's format tag only when the range
            // starts at its start.
            if (gtType == GetTextType.TextMarkup || gtType == GetTextType.DocumentMarkup) {
                if (pos1 == para1.StartPositionOf() && gtType == GetTextType.DocumentMarkup) {
                    retVal += para1.Formatting.GetMarkup();
                }
                retVal += para1.GetText(baseTF, null, pos1, null, gtType, includeFormatting,
                                        includeCode, includeSpeech, out actualTF, out actualSS);
            }
            else if (gtType == GetTextType.Plain) {
                retVal = para1.GetText(pos1, null);
            }
            else if (gtType == GetTextType.Speaking) {
                retVal = para1.GetSpeakingText(pos1, null);
            }
            // Go to the next line for unformatted text
            switch (gtType) {
                case GetTextType.TextMarkup:    break;
                case GetTextType.DocumentMarkup:  break;
                // Plain and speaking text mark each paragraph break with a newline; markup relies
                // on the paragraph tags.
                default:    retVal += "\n";     break;
            }


            // Each paragraph's markup is built relative to the formatting and speech style the
            // previous one ended with, so unchanged formatting is not repeated.
            TextFormatting lastTF = actualTF;
            SpeechStyle lastSS = actualSS;
            for (int curParaIdx = pos1.ParaIdx + 1; curParaIdx < pos2.ParaIdx; curParaIdx++) {
                Paragraph para = _paragraphs[curParaIdx];
                if (gtType == GetTextType.TextMarkup || gtType == GetTextType.DocumentMarkup) {
                    // Document markup writes each paragraph's full format; text markup writes only
                    // a paragraph marker.
                    retVal += (gtType == GetTextType.DocumentMarkup) ?
                                    para.Formatting.GetMarkup() : para.Formatting.GetParagraphMarker();
                    retVal += para.GetText(lastTF, lastSS, null, null, gtType, includeFormatting,
                                        includeCode, includeSpeech, out actualTF, out actualSS);
                }
                else if (gtType == GetTextType.Plain) {
                    retVal += para.GetText(null, null);
                }
                else if (gtType == GetTextType.Speaking) {
                    retVal += para.GetSpeakingText(null, null);
                }

                // Go to the next line for unformatted text
                switch (gtType) {
                    case GetTextType.TextMarkup:    break;
                    case GetTextType.DocumentMarkup:  break;
                    default:    retVal += "\n"; break;
                }
                lastTF = actualTF;
                lastSS = actualSS;
            }

            if (gtType == GetTextType.TextMarkup || gtType == GetTextType.DocumentMarkup) {
                retVal += (gtType == GetTextType.DocumentMarkup) ?
                                    para2.Formatting.GetMarkup() : para2.Formatting.GetParagraphMarker();
                retVal += para2.GetText(lastTF, lastSS, null, pos2, gtType, includeFormatting,
                                        includeCode, includeSpeech, out actualTF, out actualSS);
            }
            else if (gtType == GetTextType.Plain) {
                retVal += para2.GetText(null, pos2);
            }
            else if (gtType == GetTextType.Speaking) {
                retVal += para2.GetSpeakingText(null, pos2);
            }
            return retVal;
        }

        private string GetTextContentMarkup(TextPosition p1, TextPosition p2)
        {
            // Empty unless the range is the whole content, since vertical justification applies to
            // the content, not to a range.
            if (p1 != StartPositionOf() || p2 != EndPositionOf())
                return "";

            //# VJust is content-level, not paragraph-level
            switch (_vJust) {
                case VerticalJust.Top: return "{:vjust=top}";
                case VerticalJust.Center: return "{:vjust=center}";
                case VerticalJust.Bottom: return "{:vjust=bottom}";
            }
            return "{:vjust=top}";
        }

        private static ParaFormatting CreateParaFormat(ParaFormatting prevFormat, ref string text)
        {
            // Create the paragraph format from the tag
            TextMarkupTag tag = TextMarkupTag.ParseOne(ref text);
            // The text must start with a paragraph tag, otherwise this throws.
            if (tag == null || tag.TagType != TextMarkupTagType.Paragraph)
                throw new ArgumentException("Bad paragraph tag");
            var newPF = new ParaFormatting(tag.ParaFormatValue);
            // inherit any unspecified fields
            if (newPF.HorzJust == HorizontalJust.Inherit)
                newPF.HorzJust = prevFormat.HorzJust;
            // -1 fields and Inherit justification take the previous paragraph's values.
            if (newPF.Indentation == -1)
                newPF.Indentation = prevFormat.Indentation;
            if (newPF.LineLeading == -1)
                newPF.LineLeading = prevFormat.LineLeading;
            if (newPF.ParaLeading == -1)
                newPF.ParaLeading = prevFormat.ParaLeading;
            return newPF;
        }

        private static string ConsumeUpToPara(ref string text)
        {
            // Null text gives null, which ends the paragraph loop in DoInsertText.
            if (text == null)
                return null;
            return TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.Paragraph, false, ref text);
        }

        private static bool HasParaBreaks(string text)
        {
            return TextMarkupTag.HasTag(text, TextMarkupTagType.Paragraph);
        }

        //# return true if the position is valid
        internal bool ValidatePosition(TextPosition pos)
        {
            // Valid only if paragraph, line and chunk all exist and the in-chunk index lies from 0
            // up to the chunk's last index inclusive.
            if (pos == null)
                return false;
            Paragraph para = NthParagraph(pos.ParaIdx);
            if (para == null)
                return false;
            TextLine line = para.NthLine(pos.LineIdx);
            if (line == null)
                return false;
            ContentChunk chunk = line.NthChunk(pos.ChunkIdx);
            if (chunk == null)
                return false;
            if (pos.InChunkIdx < 0 || pos.InChunkIdx > chunk.LastIndex())
                return false;
            return true;
        }

        //# return the position that is one to the right
        public TextPosition NextPosition(TextPosition pos)
        {
            // Steps within a chunk, then to the next chunk, line and paragraph: with last index 4,
            // index 4 moves to the next chunk's index 0; null at the content end.
            if (!ValidatePosition(pos))
                return null;
            ContentChunk chunk = ChunkFromPosition(pos);
            if (chunk == null)
                return null;

            TextPosition retVal = new TextPosition(pos);
            if (pos.InChunkIdx < chunk.LastIndex()) {
                retVal.InChunkIdx++;
                return retVal;
            }
            TextLine line = chunk.OwningLine;
            if (pos.ChunkIdx < line.Chunks.Count - 1) {
                retVal.ChunkIdx++;
                retVal.InChunkIdx = 0;
                return retVal;
            }
            Paragraph para = chunk.OwningLine.OwningParagraph;
            if (pos.LineIdx < para.Lines.Count - 1) {
                retVal.LineIdx++;
                retVal.ChunkIdx = retVal.InChunkIdx = 0;
                return retVal;
            }
            if (pos.ParaIdx < _paragraphs.Count - 1) {
                retVal.ParaIdx++;
                retVal.LineIdx = retVal.ChunkIdx = retVal.InChunkIdx = 0;
                return retVal;
            }
            return null;
        }

        //# return the position one to the left
        public TextPosition PrevPosition(TextPosition pos)
        {
            // Mirror of NextPosition, landing on the last index of the previous chunk, line or
            // paragraph; null at the content start or for an invalid position.
            if (!ValidatePosition(pos)) {
                return null;
            }
            ContentChunk chunk = ChunkFromPosition(pos);
            if (chunk == null) // should not happen
                return null;

            TextPosition retVal = new TextPosition(pos);
            if (pos.InChunkIdx > 0) {
                retVal.InChunkIdx--;
                return retVal;
            }
            if (pos.ChunkIdx > 0) {
                retVal.ChunkIdx--;
                chunk = ChunkFromPosition(retVal);
                retVal.InChunkIdx = chunk.LastIndex();
                return retVal;
            }
            if (pos.LineIdx > 0) {
                retVal.LineIdx--;
                // The previous line's last chunk is looked up, and its index is left alone when
                // the line has no chunks.
                TextLine line = LineFromPosition(retVal);
                retVal.ChunkIdx = line.Chunks.Count - 1;
                chunk = line.NthChunk(retVal.ChunkIdx);
                if (chunk != null)
                    retVal.InChunkIdx = chunk.LastIndex();
                return retVal;
            }
            if (pos.ParaIdx > 0) {
                retVal.ParaIdx--;
                Paragraph para = NthParagraph(retVal.ParaIdx);
                retVal.LineIdx = para.Lines.Count - 1;
                TextLine line = para.NthLine(retVal.LineIdx);
                retVal.ChunkIdx = line.Chunks.Count - 1;
                chunk = line.NthChunk(retVal.ChunkIdx);
                retVal.InChunkIdx = chunk.LastIndex();
                return retVal;
            }
            return null;
        }

        //# return the next chunk, or null if at end of content
        public ContentChunk NextChunk(ContentChunk chunk)
        {
            // Crosses line and paragraph boundaries, but returns null when the next line or
            // paragraph has no chunks rather than skipping ahead.
            TextLine line = chunk.OwningLine;  int i;
            if (line == null || (i = line.Chunks.IndexOf(chunk)) < 0)
                return null;
            if (i < line.Chunks.Count - 1)
                return line.Chunks[i + 1];
            Paragraph para = line.OwningParagraph;
            if (para == null || (i = para.Lines.IndexOf(line)) < 0)
                return null;
            if (i < para.Lines.Count - 1) {
                line = para.Lines[i + 1];
                if (line.Chunks == null || line.Chunks.Count == 0)
                    return null;
                return line.Chunks[0];
            }
            int Lidx;
            if ((Lidx = _paragraphs.IndexOf(para)) < 0 || Lidx >= _paragraphs.Count - 1)
                return null;
            para = _paragraphs[Lidx + 1];
            if (para.Lines == null || para.Lines.Count == 0 || para.Lines[0].Chunks == null || 
                    para.Lines[0].Chunks.Count == 0)
                return null;
            return para.Lines[0].Chunks[0];
        }

        //# Get position at end of line
        internal TextPosition LineEnd(TextPosition pos)
        {
            // Throws when the position has no line.
            TextLine line = LineFromPosition(pos);
            if (line == null)
                throw new ArgumentException("Bad position in TextContent.LineEnd");
            
            return line.EndPositionOf();
        }


        internal Paragraph NewParagraph(TextPosition pos)
        {
            // Splits at the position and inserts the new paragraph right after the old one, so
            // later paragraph indices rise by one.
            Paragraph oldPara = ParagraphFromPosition(pos);
            if (oldPara == null)
                throw new ArgumentException("Bad position in TextContent.NewParagraph");
            Paragraph newPara = oldPara.SplitAt(pos);
            _paragraphs.Insert(pos.ParaIdx+1, newPara);
            return newPara;
        }

        //# return an actual paragraph object from a text position, or null.
        public Paragraph ParagraphFromPosition(TextPosition pos)
        {
            if (pos == null)
                return null;
            // Null position gives null.
            return NthParagraph(pos.ParaIdx);
        }

        //# return an actual line object from a text position, or null.
        public TextLine LineFromPosition(TextPosition pos)
        {
            Paragraph para = ParagraphFromPosition(pos);
            if (para == null)
                return null;
            return para.NthLine(pos.LineIdx);
        }

        //# return an actual chunk object from a text position, or null.
        public ContentChunk ChunkFromPosition(TextPosition pos)
        {
            TextLine line = LineFromPosition(pos);
            if (line == null)
                return null;
            return line.NthChunk(pos.ChunkIdx);
        }

        //# convert a TextPosition to a paragraph and a char offset in the paragraph
        public void PositionToParaOffset(TextPosition pos, out Paragraph para, out int off)
        {
            // A position outside the content gives a null paragraph and offset 0.
            para = ParagraphFromPosition(pos);
            off = para == null ? 0 : para.CharOffsetOf(pos);
        }

        //# given a paragraph and an offset, convert back to TextPosition
        public static TextPosition ParaOffsetToPosition(Paragraph para, int off)
        {
            if (para == null)
                return null;
            return para.PositionFromOffset(off);
        }

        //# these measurements are in doc coordinates
        //# calculate the distance to the next tab stop from a doc x-position
        //# Remember _hTabSize is in pixels (doc coordinates)
        public float WidthToNextTabStop(float x)
        {
            // Distance to the next multiple of the tab size: with 25, x 30 gives 20, and x 50
            // gives a full 25 rather than 0.
            return _hTabSize - x % _hTabSize;
        }
        #region Dispose stuff

        /// <summary>
        /// Set once by Dispose; further Dispose calls return early.
        /// </summary>
        public bool IsDisposed { get; private set; }

        // ReSharper disable once UnusedMember.Global
        ~TextContent()
        {
            // finalizer calls Dispose(false)  
            Dispose(false);
        }

        // public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            // Suppresses the finalizer since the paragraphs were already disposed.
            Dispose(true);
            GC.SuppressFinalize(this);           
        }

        // protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            // Paragraphs are disposed only on an explicit Dispose; the finalizer path leaves them
            // alone.
            if (disposing) {
                ClearAndDisposeParagraphs();
            }
            IsDisposed = true;
        }

        #endregion

	    /// <summary>
	    /// Handle size and the minimum frame size for middle handles, in pixels, used by the frame
	    /// geometry, hit tests and redraw padding.
	    /// </summary>
	    public static float ResizeFramePartSize = 10;
	    public static float ResizeMinMiddleSize = 30;
    }
}
