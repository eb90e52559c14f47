/*
 * Represents one board in a versioned binary format: a background button, a button list, optional
 * macros, and layout settings. Read parses the header fields, then the buttons. It then resolves
 * 1-based button indexes held in three dictionaries into references, checks the parent/child
 * links, rebuilds them from geometry with ReparentButtons when the check fails, and reads macros
 * for version 113 and later. Write emits the same layout. SaveBoard and SaveToBuffer prefix the
 * version number, trying 105 and falling back to 119 when Validate rejects it. The static Scale,
 * set by RecalculateViewCoordinates, converts board units to view units for every button and text
 * item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.Rubicon.Rubicon;
using IO = System.IO;

namespace PelteMex.TitanConverter
{
    public class TitanBoard
    {
        public const UInt16 UnknownID = 0;
        /// <summary>
        /// Highest readable version. It is also the version Validate accepts without checks, and
        /// the fallback used by the parameterless saves.
        /// </summary>
        public const int MaxBoardVersion = 119;

        public TitanButton BackgroundButton { get; set; }
        public TitanMessage MessageDisplay { get; set; }
        public List<TitanButton> ButtonList { get; set; }
        public List<TitanMacro>? MacroList { get; set; }

        public Int16 Version { get; set; }
        public int GridSize { get; set; }
        public int GapY { get; set; }
        public int GapX { get; set; }
        public bool InInches { get; set; }
        public bool IsLandscape { get; set; }
        public bool HasOrientation { get; set; }

        public string FullPath { get; set; }
        /// <summary>
        /// Folder and Name return an empty string while FullPath is null.
        /// </summary>
        public string Folder { get { return FullPath == null ? "" : IO.Path.GetDirectoryName(FullPath); } }
        public string Name { get { return FullPath == null ? "" : IO.Path.GetFileNameWithoutExtension(FullPath); } }

        public bool IsPopup { get; set; }
        public bool HasPreviewDisplay { get; set; }
        public bool HasQuickMode { get; set; }
        public bool HasQuickPicture { get; set; }
        public bool WasReparented { get; set; }

        /// <summary>
        /// Static, so one value is shared by all boards; the coordinate methods below read it.
        /// </summary>
        public static double Scale { get; set; }

        /// <summary>
        /// Each maps a button to the 1-based position of another button in ButtonList. Read turns
        /// these into references and ignores values outside 1..Count.
        /// </summary>
        public Dictionary<TitanButton, Int16> WhereNextDictionary { get; set; }
        public Dictionary<TitanButton, Int16> EncloseeDictionary { get; set; }
        public Dictionary<TitanButton, Int16> EncloserDictionary { get; set; }

        public int ButtonCount
        {
            get { return (ButtonList == null || ButtonList.Count == 0) ? 0 : ButtonList.Count; }
        }

        public int MacroCount
        {
            get { return (MacroList == null || MacroList.Count == 0) ? 0 : MacroList.Count; }
        }

        public TitanBoard()
        {
            BackgroundButton = new TitanButton();
            ButtonList = new List<TitanButton>();
            MacroList = new List<TitanMacro>();
            EncloserDictionary = new Dictionary<TitanButton, Int16>();
            EncloseeDictionary = new Dictionary<TitanButton, Int16>();
            WhereNextDictionary = new Dictionary<TitanButton, Int16>();
            // A new board defaults to the highest version and has no orientation until Read sets
            // HasOrientation.
            Version = TitanBoard.MaxBoardVersion;
            HasOrientation = false;
        }

        /// <summary>
        /// Scales each component and truncates toward zero. With Scale 0.01, the box (1050, 2000,
        /// 399, 100) becomes (10, 20, 3, 1).
        /// </summary>
        public static Rectangle RecalculateCoordinates(Rectangle boundingBox)
        {
            return new Rectangle(
                (int)(System.Convert.ToDouble(boundingBox.Left) * TitanBoard.Scale),
                (int)(System.Convert.ToDouble(boundingBox.Top) * TitanBoard.Scale),
                (int)(System.Convert.ToDouble(boundingBox.Width) * TitanBoard.Scale),
                (int)(System.Convert.ToDouble(boundingBox.Height) * TitanBoard.Scale));
        }

        public static Rectangle RecalculateTextCoordinates(TitanTextItem textItem, TitanButton parentButton, ITextMeasurementService textMeasurementService)
        {
            int width = 0;
            int height = 0;
            int lineHeight = 0;
            int initWidth = 0;
            // 'A' means no prefix. Any other letter comes from the prefix and selects the
            // anchoring below.
            char type = 'A';
            // Turns literal backslash-r sequences into real line breaks before measuring.
            string originalText = textItem.Text.Replace("\\r", "\r\n");

            // Rewrites a non-positive font size on the item itself to 10.
            if (textItem.Font.Size <= 0)
            {
                textItem.Font.Size = 10;
            }

            FontUtil fontUtil = new FontUtil();
            TextMeasurement textMeasurement = null;

            // The prefix form is "<@" plus one character plus ">". For example, "<@C>Hello" gives
            // type 'C' and text "Hello".
            if (originalText.StartsWith("<@")
                             && originalText.Length > 3
                             && originalText[3] == '>')
            {
                type = originalText[2];
                originalText = originalText.Substring(4);
                // Width for prefixed text: Near spans from the text's left to the parent's inner
                // right edge. Far adds the measured width to that span. Any other alignment takes
                // the parent's full inner width.
                switch (textItem.HorizontalAlign)
                {
                    case StringAlignment.Near:
                        initWidth = parentButton.BoundingBox.Right - parentButton.Thickness - textItem.BoundingBox.Left;
                        break;
                    case StringAlignment.Far:
                        textMeasurement = fontUtil.MeasureText(textItem, originalText, textMeasurementService);
                        // Dividing by Scale converts measured view units back to board units, and
                        // the added 0.99 followed by truncation rounds up. For example, 1230.2
                        // becomes 1231.
                        width = (int)((textMeasurement.Width / Scale) + 0.99); // 0.99, to round upto the next int
                        initWidth = parentButton.BoundingBox.Right - parentButton.Thickness - (textItem.BoundingBox.Left - width);
                        break;
                    default:
                        initWidth = parentButton.BoundingBox.Width - 2 * parentButton.Thickness;
                        break;
                }
                // Measures again after the switch, so the height comes from the text with its
                // prefix removed.
                textMeasurement = fontUtil.MeasureText(textItem, originalText, textMeasurementService);
            }
            else
            {
                try
                {
                    textMeasurement = fontUtil.MeasureText(textItem, originalText, textMeasurementService);
                }
                catch (Exception exc)
                {
                    exc.ToString();
                }

            }
            width = (int)((textMeasurement.Width / Scale) + 0.99); // 0.99, to round upto the next int
            height = (int)((textMeasurement.Height / Scale) + 0.99); // 0.99, to round upto the next int
            // Line height in board units, used only to place bottom-anchored text.
            lineHeight = (int)((fontUtil.GetLineHeight(textItem.Font, textMeasurementService) / Scale) + 0.99);

            // A positive initWidth, which only prefixed text can set, replaces the measured width;
            // otherwise the measured width gets the margin.
            if (initWidth > 0)
            {
                width = initWidth;
            }
            else
            {
                width += 5210; // from v3, The compiler figures out an extra margin around the text box 
                //because WPF draws the caret this much extra which causes the control to get bigger
            }

            Rectangle boundingBox;

            // Near shifts the left edge by a margin. Far ends the box at the parent's inner right
            // edge for prefixed text, or at the item's own left for plain text. Other alignments
            // start prefixed text at the parent's inner left and center plain text on the item's
            // left.
            switch (textItem.HorizontalAlign)
            {
                case StringAlignment.Near:
                    boundingBox = new Rectangle(textItem.BoundingBox.Left + 3126, textItem.BoundingBox.Top, width, height); // from v3, 3126 is for a margin on the left
                    break;
                case StringAlignment.Far:
                    if (type != 'A')
                    {
                        boundingBox = new Rectangle(parentButton.BoundingBox.Right - parentButton.Thickness - width, textItem.BoundingBox.Top, width, height);
                    }
                    else
                    {
                        boundingBox = new Rectangle(textItem.BoundingBox.Left - width, textItem.BoundingBox.Top, width, height);
                    }
                    break;

                default:

                    if (type != 'A')
                    {
                        boundingBox = new Rectangle(parentButton.BoundingBox.Left + parentButton.Thickness, textItem.BoundingBox.Top, width, height);
                    }
                    else
                    {
                        boundingBox = new Rectangle(textItem.BoundingBox.Left - (width / 2), textItem.BoundingBox.Top, width, height);
                    }

                    break;
            }

            if (type != 'A')
            {
                if (type == 'X')
                {
                    // 'X' chooses T, C or B from the text's top relative to the button's center,
                    // using a band of ±10% of the button height. For a button at top 0 with height
                    // 1000, the center is 500 and the band is 400–600. A text top of 350 gives
                    // 'T', 450 gives 'C' and 650 gives 'B'.
                    var centerThreshold = parentButton.BoundingBox.Height / 10;
                    var buttonCenter = parentButton.BoundingBox.Top + (parentButton.BoundingBox.Height / 2);
                    if (textItem.BoundingBox.Top < (buttonCenter - centerThreshold))
                    {
                        type = 'T';
                    }
                    else if (textItem.BoundingBox.Top > (buttonCenter + centerThreshold))
                    {
                        type = 'B';
                    }
                    else
                    {
                        type = 'C';
                    }
                }

                // T keeps the top. C moves the box up by half its height. B moves it up by its
                // height minus one line, so its last line starts at the original top. Other
                // letters leave the box unmoved.
                switch (type)
                {
                    case 'T':
                        break;
                    case 'C':
                        boundingBox.Offset(0, (-1 * boundingBox.Height / 2));
                        break;
                    case 'B':
                        boundingBox.Offset(0, (-1 * (boundingBox.Height - lineHeight)));
                        break;
                }
            }

            // Scaling comes last, so every step above works in board units.
            return RecalculateCoordinates(boundingBox);
        }

        public static void AddWarning(string message)
        {
        }

        public void RecalculateViewCoordinates(double scale, ITextMeasurementService textMeasurementService)
        {
            // Set before the loop, because each button's recalculation reads the static Scale.
            TitanBoard.Scale = scale;
            foreach (TitanButton button in this)
            {
                button.RecalculateViewCoordinates(textMeasurementService);
            }
        }

        /// <summary>
        /// Field order must match Write: timestamp, two flag bytes, gaps, grid, background button,
        /// button count, buttons, then macros from version 113. The caller has already consumed the
        /// version number.
        /// </summary>
        public void Read(IO.BinaryReader br, Int16 version)
        {
            Version = version;
            var timestamp = br.ReadInt64();

            IsLandscape = br.ReadByte() != 0;
            // Every board read from a stream counts as having an orientation.
            HasOrientation = true;
            InInches = br.ReadByte() != 0;
            GapX = br.ReadInt32();
            GapY = br.ReadInt32();
            GridSize = br.ReadInt32();

            BackgroundButton.Read(br, this, version);

            var numButtons = br.ReadInt32();
            // A count of zero or less keeps the empty list from the constructor.
            if (numButtons > 0)
            {
                ButtonList = new List<TitanButton>();
                for (int i = 0; i < numButtons; ++i)
                {
                    var button = new TitanButton();
                    ButtonList.Add(button);
                    button.Read(br, this, version);
                }
            }

            // Resolves 1-based indexes: a value of 1 means ButtonList[0]. A value of 0 or one
            // beyond the count leaves the property unset.
            foreach (var keyValuePair in EncloserDictionary)
            {
                if (keyValuePair.Value > 0 && keyValuePair.Value <= ButtonList.Count)
                    keyValuePair.Key.EncloserButton = ButtonList[keyValuePair.Value - 1];
            }

            foreach (var keyValuePair in EncloseeDictionary)
            {
                if (keyValuePair.Value > 0 && keyValuePair.Value <= ButtonList.Count)
                    keyValuePair.Key.EncloseeButton = ButtonList[keyValuePair.Value - 1];
            }

            foreach (var keyValuePair in WhereNextDictionary)
            {
                if (keyValuePair.Value > 0 && keyValuePair.Value <= ButtonList.Count)
                    keyValuePair.Key.WhereNextButton = ButtonList[keyValuePair.Value - 1];
            }

            // Older versions check links with symbolate parents disallowed, while version 119
            // checks only the symbolate rules. Either failure rebuilds the links from geometry.
            if (version < TitanBoard.MaxBoardVersion && !CheckSanity(false))
            {
                ReparentButtons(false);
            }
            else if (version == TitanBoard.MaxBoardVersion && !CheckSymbolateSanity())
            {
                ReparentButtons(false);
            }

            // The macro section exists only from version 113; a zero count keeps the constructor's
            // empty list.
            if (version >= 113)
            {
                var numMacros = br.ReadInt32();
                if (numMacros > 0)
                {
                    MacroList = new List<TitanMacro>();
                    for (var i = 0; i < numMacros; ++i)
                    {
                        var macro = new TitanMacro();
                        macro.Read(br, version);
                        MacroList.Add(macro);
                    }
                }
            }
        }

        /// <summary>
        /// Clears every link, including the background's, then gives each listed button its
        /// smallest eligible enclosing parent. The background button never receives a parent, and a
        /// parent's ChildButton records only the first child found in list order.
        /// </summary>
        public void ReparentButtons(bool allowSymbolateParents)
        {
            WasReparented = true;
            foreach (TitanButton button in this)
            {
                button.ParentButton = null;
                button.ChildButton = null;
            }

            if (ButtonCount == 0)
                return;

            foreach (TitanButton button in ButtonList)
            {
                button.ParentButton = GetImmediateParent(button, allowSymbolateParents);
                if (button.ParentButton != null && button.ParentButton.ChildButton == null)
                    button.ParentButton.ChildButton = button;
            }
        }

        public TitanButton GetImmediateParent(TitanButton button, bool allowSymbolateParents)
        {
            if (button.IsMovable) // if its moveable, it really doesn't have "parents"
                return null;

            TitanButton retVal = null;
            foreach (var btn in ButtonList)
            {
                if (btn == button)
                    continue;

                // A candidate must not be the button itself, must be neither sterile nor movable,
                // must be an Action button (or Symbolate when allowed), and must enclose the
                // button.
                if (btn.IsSterile || btn.IsMovable)
                    continue;

                if (btn.ButtonType != TitanButtonType.Action &&
                    (!allowSymbolateParents || btn.ButtonType != TitanButtonType.Symbolate))
                    continue;

                if (!button.IsEnclosedBy(btn))
                    continue;

                // Walks the candidate's ancestor chain as assigned so far. Reaching the button
                // means choosing this candidate would create a cycle, so it is skipped.
                var checkParent = btn.ParentButton;
                while (checkParent != null && checkParent != button)
                    checkParent = checkParent.ParentButton;

                if (checkParent != null)
                    continue;

                // The smallest area wins; on equal areas the earlier button in the list stays.
                if (retVal == null)
                {
                    retVal = btn;
                }
                else if (btn.BoundingBox.Width * btn.BoundingBox.Height < retVal.BoundingBox.Width * retVal.BoundingBox.Height)
                    retVal = btn;
            }

            return retVal;
        }

        /// <summary>
        /// Returns false at the first bad link: a self-link, a child whose parent doesn't point
        /// back, a parent with no child, a child not enclosed by its parent, or a symbolate parent
        /// when not allowed. An empty board passes.
        /// </summary>
        public bool CheckSanity(bool allowSymbolateParents)
        {
            if (ButtonCount == 0)
                return true;

            foreach (TitanButton button in this)
            {
                if (button.ChildButton != null)
                {
                    if (button == button.ChildButton)
                        return false;

                    var parentButton = button;
                    var childButton = button.ChildButton;

                    if (parentButton != childButton.ParentButton)
                        return false;
                    if (!childButton.IsEnclosedBy(parentButton))
                        return false;
                    if (!allowSymbolateParents && parentButton.ButtonType == TitanButtonType.Symbolate)
                        return false;
                }

                if (button.ParentButton != null)
                {
                    if (button.ParentButton == button)
                        return false;
                    if (button.ParentButton.ChildButton == null)
                        return false;

                    TitanButton parentButton = button.ParentButton;
                    TitanButton childButton = button;

                    if (!childButton.IsEnclosedBy(parentButton))
                        return false;

                    if (!allowSymbolateParents && parentButton.ButtonType == TitanButtonType.Symbolate)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks only that no symbolate button has a child or acts as a parent.
        /// </summary>
        public bool CheckSymbolateSanity()
        {
            if (ButtonCount == 0)
                return true;

            foreach (TitanButton button in this)
            {
                if (button.ButtonType == TitanButtonType.Symbolate)
                {
                    if (button.ChildButton != null)
                        return false;
                }

                if (button.ParentButton != null)
                {
                    if (button.ParentButton.ButtonType == TitanButtonType.Symbolate)
                        return false;
                }
            }
            return true;
        }

        public byte[] SaveToBuffer()
        {
            // Tries version 105 first. With skipWarnings, Validate stops at the first unsupported
            // feature, and 119 is used instead.
            Int16 version = 105;

            if (!Validate(version, true))
                version = TitanBoard.MaxBoardVersion;

            return SaveToBuffer(version);
        }

        public byte[] SaveToBuffer(Int16 version)
        {
            // Flushes before ToArray so every written byte is in the returned array.
            var ms = new IO.MemoryStream();
            var bw = new IO.BinaryWriter(ms);
            bw.Write(version);
            Write(bw, version);
            bw.Flush();
            var buffer = ms.ToArray();
            bw.Close();
            ms.Close();
            return buffer;
        }

        public void SaveBoard(string boardPath)
        {
            Int16 version = 105;
            if (!Validate(version, true))
                version = TitanBoard.MaxBoardVersion;
            SaveBoard(boardPath, version);
        }

        public void SaveBoard(string boardPath, Int16 version)
        {
            // File.Create overwrites any existing file at the path.
            var fs = IO.File.Create(boardPath);
            var bw = new IO.BinaryWriter(fs);

            bw.Write(version);
            Write(bw, version);

            bw.Close();
            fs.Close();
        }

        /// <summary>
        /// The timestamp is always written as 0, and booleans are written as single bytes so Read's
        /// ReadByte calls line up.
        /// </summary>
        public void Write(IO.BinaryWriter bw, Int16 version)
        {
            Int64 timestamp = 0;
            bw.Write(timestamp);
            TitanHelper.WriteBoolean(bw, this.IsLandscape);
            TitanHelper.WriteBoolean(bw, this.InInches);
            bw.Write(this.GapX);
            bw.Write(this.GapY);
            bw.Write(this.GridSize);
            BackgroundButton.Write(bw, this, version);

            // A null list is written as a count of zero with no entries.
            if (ButtonList == null)
                bw.Write(0);
            else
                bw.Write(ButtonList.Count);

            if (ButtonList != null)
                foreach (TitanButton button in ButtonList)
                {
                    button.Write(bw, this, version);
                }

            // Macros are written only from version 113; for lower versions they are left out of
            // the output.
            if (version >= 113)
            {
                bw.Write(this.MacroCount);

                if (this.MacroCount != 0)
                {
                    foreach (TitanMacro macro in this.MacroList)
                    {
                        macro.Write(bw, version);
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether the board fits the given version. With skipWarnings it returns at the
        /// first failure; without it, it checks every part and combines the results. Version 119 is
        /// accepted without checks.
        /// </summary>
        public bool Validate(Int16 version, bool skipWarnings)
        {
            bool result = true;

            if (version == 119)
                return true;

            // For version 105 with skipWarnings, any background actions or any macros reject it at
            // once.
            if (skipWarnings && version == 105)
            {
                if (BackgroundButton.ActionCount > 0)
                    return false;

                if (MacroCount > 0)
                    return false;
            }

            result &= BackgroundButton.Validate(version, skipWarnings);
            if (!result && skipWarnings)
                return false;

            if (ButtonList != null)
            {
                foreach (var button in ButtonList)
                {
                    result &= button.Validate(version, skipWarnings);
                    if (!result && skipWarnings)
                        return false;
                }
            }

            // Versions below 113 can't hold macros, so any macros make the result false.
            if (MacroList != null && MacroList.Count > 0)
                if (version < 113)
                {
                    result = false;
                    if (!result && skipWarnings)
                        return false;

                    AddWarning("Macros not supported");
                }
                else
                    foreach (var macro in MacroList)
                    {
                        result &= macro.Validate(version, skipWarnings);
                        if (!result && skipWarnings)
                            return false;
                    }

            return result;
        }

        /// <summary>
        /// Yields the background button first, then each listed button; this method is what lets
        /// foreach run over a board.
        /// </summary>
        public IEnumerator<TitanButton> GetEnumerator()
        {
            yield return BackgroundButton;
            foreach (var button in ButtonList)
            {
                yield return button;
            }
        }
    }
}
