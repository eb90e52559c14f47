/*
 * Implements the editing side of a message window: single-character, word, sentence and paragraph
 * deletion, cursor movement and selection, an interactive spell-check pass, file save and load,
 * text search, and turning a selection into symbol buttons or back into plain formatted text. Each
 * edit that changes text is bracketed by OpenUndoFrame/CloseUndoFrame, and each deletion is
 * registered on _undoStack before the text content changes, so the undo record still sees the old
 * text. Cursor requests go through NewCursorPos, which maps a CursorMove to a target TextPosition.
 * MoveCursor then either moves the cursor or, while _isSelecting is set, extends the selection to
 * that target. SuppressSpelling and RestoreSpelling share _saveSpellMode, so they must be paired
 * and not nested: a second suppress would save None as the mode to restore.
 */
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using PelteMex.Themes;
using ProjectSys;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace PelteMex.Atom
{
	public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IOnScreenKeyboardInput, IWeakMessageHandler<UserSettingsChangedMessage>
	{
		#region public props

        /// <summary>
        /// Copies the current default format, changes only the text colour, and hands the copy to
        /// RefreshFromTextFormatChange so the whole document and the stored default change
        /// together.
        /// </summary>
        protected void SetDefaultTFTextColor(Color color)
        {
            TextFormatting newTf = new TextFormatting(_defaultTextFormat);
            newTf.TheColor = color;
            RefreshFromTextFormatChange(newTf);
        }

        /// <summary>
        /// Same path as SetDefaultTFTextColor, but only the background colour of the copied default
        /// format changes.
        /// </summary>
        protected void SetDefaultTFTextBkgColor(Color color)
        {
            TextFormatting newTf = new TextFormatting(_defaultTextFormat);
            newTf.BackgroundColor = color;
            RefreshFromTextFormatChange(newTf);
        }

        /// <summary>
        /// Reapplies a new base format to all text while keeping the cursor where it was. The
        /// selection is dropped first. The cursor is saved as a paragraph and offset rather than as
        /// a TextPosition, then mapped back after the content has been reformatted.
        /// </summary>
        private void RefreshFromTextFormatChange(TextFormatting newTf)
        {
            if (newTf == null) // Should never do this
                return;

            ClearSelection();
            // Record where we are so we can restore it.
            int para;
            int paraOffset;
            PositionToParaOffset(CurrentPosition, out para, out paraOffset);

            // The content is reset before the field is updated, so later typing picks up the new
            // format as its default.
            _textContent.ResetBaseTextFormatting(newTf);
            _defaultTextFormat = newTf;

            // And restore where we are.
            MoveToParaOffset(para, paraOffset);

            Invalidate();
            MarkAsModified();
        }
		#endregion

        #region public methods
        /// <summary>
        /// Wraps DoClear in one undo frame, so the whole clear is undone in a single step.
        /// </summary>
        public void Clear()
        {
            OpenUndoFrame();
            DoClear();
            CloseUndoFrame();
        }

        /// <summary>
        /// Empties the document and brings the cursor, predictor and spelling state back to a fresh
        /// start.
        /// </summary>
        private void DoClear()
        {
            if (_undoStack != null)
            {
                // The full start-to-end range is recorded as deleted before InitializeTextContent
                // replaces the content, so undo can bring the old text back. The step is skipped
                // when there is no undo stack.
                _undoStack.RegisterDelete(_textContent.StartPositionOf(), _textContent.EndPositionOf(), false);
            }

            InitializeTextContent();
            Invalidate();
            MarkAsModified();
            // The predictor's previous-text context is cleared, because the text it was based on
            // is gone.
            if (_mainWindow.ThePredictor != null)
                _mainWindow.ThePredictor.ClearPrevious();
            MoveCursor(CursorMove.DocumentBegin);
            EvaluatePosition(false);
            UpdateSpelling(MsgWndActionType.Clear);
        }

        // Turn off spelling before it is too late.  This is needed
        // to avoid unwanted complaints while deleting text.
        private void SuppressSpelling()
        {
            _saveSpellMode = _spellMode;
            _spellMode = MessageWindowSpellMode.None;
        }

        private void RestoreSpelling()
        {
            _spellMode = _saveSpellMode;
        }

        /// <summary>
        /// Deletes the selection if there is one, otherwise the character before the cursor. When
        /// PrevPosition gives null, because the cursor is at the very start, nothing is deleted and
        /// no undo frame is opened.
        /// </summary>
        public void DoBackspace()
        {
            // If the cached positions fail validation, the method does nothing at all.
            if (!ValidateCachedPositions())
                return;

            if (HasSelection())
            {
                OpenUndoFrame();
                DeleteSelection();
                CloseUndoFrame();
                return;
            }

            TextPosition newPos = _textContent.PrevPosition(CurrentPosition);

            if (newPos == null)
                return;

            OpenUndoFrame();

            // The single character at newPos is registered before DeleteText runs, so the undo
            // entry is made while the character still exists.
            _undoStack.RegisterDelete(newPos, newPos, true);

            bool bSpecial;

            // See if the effect of this single character deletion is beyond the
            // current line.  If so, call ResetStartLine.
            TextLine currentLine = _textContent.LineFromPosition(newPos);
            // The line height is taken before the delete. Comparing it with the height afterwards
            // decides whether a redraw of just this line is enough.
            float currentHeight = currentLine.GetHeight();

            // Spelling is off only around DeleteText. It is restored before UpdateSpelling, so
            // that update runs under the user's own mode.
            SuppressSpelling();
            // DeleteText may move _startLine through the ref argument, returns the new cursor
            // position, and sets bSpecial when the effect reaches past the current line. If it
            // returns null, the cursor is left alone, but spelling, the modified flag and the undo
            // frame are still handled below.
            if ((newPos = _textContent.DeleteText(newPos, newPos, ref _startLine, out bSpecial)) != null)
            {
                currentLine = _textContent.LineFromPosition(newPos);
                // There are three outcomes: the delete reached beyond the line or changed its
                // height, so the view is repositioned from the start line and fully repainted; in
                // no-wrap mode the cursor needs horizontal scrolling, so a full move and repaint
                // happen; otherwise only the current line is redrawn.
                if (bSpecial || currentLine.GetHeight() != currentHeight)
                {
                    // The effect of the delete went beyond the current line.
                    // Also, when deleting the last char on a line, we're not
                    // getting set to x = 0 of the next line, so use SafeMoveTo
                    // here instead of resetting CurrentPosition.
                    SafeMoveTo(false, newPos);
                    ResetStartLine(_startLine);
                    Invalidate();
                }
                else if (_noWrap && MustScrollLeftOrRight(newPos))
                {
                    SafeMoveTo(false, newPos);
                    Invalidate();
                }
                else
                {
                    // Our current position was not changed by the delete,
                    // or is in the same place it was (for the case of deleting
                    // front italic).
                    CurrentPosition = newPos;
                    DisplayLineFrom(newPos);
                    EvaluatePosition(false);
                }
            }
            RestoreSpelling();
            UpdateSpelling(MsgWndActionType.Delete);
            MarkAsModified();
            CloseUndoFrame();
        }

        /// <summary>
        /// Forward delete: removes the selection if there is one, otherwise the character at the
        /// cursor. When NextPosition gives null the cursor is at the document end and nothing is
        /// deleted. Redraw handling matches DoBackspace.
        /// </summary>
        public void DoDelete()
        {
            if (!ValidateCachedPositions())
                return;

            if (HasSelection())
            {
                OpenUndoFrame();
                DeleteSelection();
                CloseUndoFrame();
                return;
            }
            if (_textContent.NextPosition(CurrentPosition) == null)
                return;
            OpenUndoFrame();
            // The character at the cursor is registered for undo before it is removed.
            _undoStack.RegisterDelete(CurrentPosition, CurrentPosition, false);
            TextPosition newPos;
            bool bSpecial;
            // See if the effect of this single character deletion is beyond the
            // current line.  If so, call ResetStartLine.
            TextLine currentLine = _textContent.LineFromPosition(CurrentPosition);
            float currentHeight = currentLine.GetHeight();
            SuppressSpelling();
            // DeleteText gets the same single-character range at the cursor. The returned position
            // and bSpecial drive the same three redraw cases as in DoBackspace.
            if ((newPos = _textContent.DeleteText(CurrentPosition, CurrentPosition, ref _startLine, out bSpecial)) != null)
            {
                currentLine = _textContent.LineFromPosition(newPos);
                if (bSpecial || currentLine.GetHeight() != currentHeight)
                {
                    // The effect of the delete went beyond the current line.
                    // Also, when deleting the last char on a line, we're not
                    // getting set to x = 0 of the next line, so use SafeMoveTo
                    // here instead of resetting CurrentPosition.
                    SafeMoveTo(false, newPos);
                    ResetStartLine(_startLine);
                    Invalidate();
                }
                else if (_noWrap && MustScrollLeftOrRight(newPos))
                {
                    SafeMoveTo(false, newPos);
                    Invalidate();
                }
                else
                {
                    // Our current position was not changed by the delete,
                    // or it is in the same place it was (for the case of deleting
                    // in italic).
                    CurrentPosition = newPos;
                    DisplayLineFrom(newPos);
                    EvaluatePosition(false);
                }
            }
            RestoreSpelling();
            UpdateSpelling(MsgWndActionType.Delete);
            MarkAsModified();
            CloseUndoFrame();
        }



        /// <summary>
        /// Returns the target position for a move, or null when the move is impossible: no previous
        /// or next line for Up and Down, null from the content helpers at the document edges, or a
        /// CursorMove not handled here such as SelectionStart. PageUp and PageDown move the cursor
        /// themselves, and their case returns the already-updated CurrentPosition.
        /// </summary>
        private TextPosition NewCursorPos(CursorMove mv, TextPosition pos)
        {
            switch (mv)
            {
                case CursorMove.Left:
                    return _textContent.PrevPosition(pos);
                case CursorMove.Right:
                    return _textContent.NextPosition(pos);
                case CursorMove.Up:
                    {
                        TextLine line = _textContent.LineFromPosition(pos);
                        TextLine prevLine = _textContent.PrevLine(line);

                        if (prevLine == null)
                            return null;

                        // The horizontal pixel offset keeps the column visually. For example, a
                        // cursor drawn at x = 42 on this line lands on whichever position of the
                        // previous line PosFromX finds at x = 42, whatever the character counts of
                        // the two lines.
                        float x = line.XFromPos(pos);
                        float unused;
                        ContentChunk obj;
                        return prevLine.PosFromX(x, true, out obj, out unused);
                    }
                case CursorMove.Down:
                    {
                        TextLine line = _textContent.LineFromPosition(pos);
                        TextLine nextLine = _textContent.NextLine(line);

                        if (nextLine == null)
                            return null;

                        float x = line.XFromPos(pos);
                        float unused;
                        ContentChunk obj;
                        return nextLine.PosFromX(x, true, out obj, out unused);
                    }
                case CursorMove.Home:
                    return _textContent.LineFromPosition(pos).StartPositionOf();
                case CursorMove.End:
                    return _textContent.LineFromPosition(pos).EndPositionOf();
                case CursorMove.ParagraphBegin:
                    return _textContent.ParagraphFromPosition(pos).StartPositionOf();
                case CursorMove.ParagraphEnd:
                    return _textContent.ParagraphFromPosition(pos).EndPositionOf();
                case CursorMove.DocumentBegin:
                    return _textContent.StartPositionOf();
                case CursorMove.DocumentEnd:
                    return _textContent.EndPositionOf();
                case CursorMove.WordBack:
                    return _textContent.MoveBackWord(pos);
                case CursorMove.WordForward:
                    return _textContent.MoveForwardWord(pos);
                case CursorMove.SentenceBack:
                    return _textContent.MoveBackSentence(pos);
                case CursorMove.SentenceForward:
                    return _textContent.MoveForwardSentence(pos);
                case CursorMove.ParagraphBack:
                    return _textContent.MoveBackParagraph(pos);
                case CursorMove.ParagraphForward:
                    return _textContent.MoveForwardParagraph(pos);
                case CursorMove.PageDown:
                    PageDown();
                    return CurrentPosition;     // PageDown() sets CurrentPosition
                case CursorMove.PageUp:
                    PageUp();
                    return CurrentPosition;     // PageUp() set CurrentPosition
            }
            return null;
        }

        /// <summary>
        /// Returns the text from the word start to the end position FindWordAtPosition reports, or
        /// null when there is no word at pos. startWordPos is still set through the out parameter
        /// either way.
        /// </summary>
        public string GetWordAtPosition(TextPosition pos, out TextPosition startWordPos)
        {
            TextPosition endWordPos;

            if (_textContent.FindWordAtPosition(pos, true, out startWordPos, out endWordPos))
            {
                return _textContent.GetText(startWordPos, endWordPos);
            }
            return null;
        }

        /// <summary>
        /// Deletes the word at the cursor as one undo step. Nothing happens and no frame is opened
        /// when there is no word there.
        /// </summary>
        public void DeleteWord()
        {
            TextPosition startPosition;
            TextPosition endPosition;
            if (!_textContent.FindWordAtPosition(CurrentPosition, true, out startPosition, out endPosition))
                return;


            OpenUndoFrame();

            // The found end is the word's last character, so it is advanced one place to act as
            // the exclusive end of the selection.
            endPosition = _textContent.NextPosition(endPosition);

            // If the cursor sits past the word, for example after trailing spaces, the selection
            // is stretched to the cursor so that the gap is deleted too.
            if (endPosition < CurrentPosition)
            {
                endPosition = CurrentPosition;
            }

            Select(startPosition, endPosition);
            DeleteSelection();
            CloseUndoFrame();
        }

        /// <summary>
        /// Selects the word at the cursor, using the same exclusive-end adjustment as DeleteWord.
        /// No undo frame is opened because no text changes.
        /// </summary>
        public void SelectWord()
        {
            TextPosition startPosition;
            TextPosition endPosition;

            if (!_textContent.FindWordAtPosition(CurrentPosition, true,
                                                 out startPosition, out endPosition))
                return;

            endPosition = _textContent.NextPosition(endPosition);
            Select(startPosition, endPosition);
        }

        /// <summary>
        /// Returns the trimmed word at the cursor. It never returns null: an empty string stands
        /// for "no word".
        /// </summary>
        public string GetCurrentWord()
        {
            TextPosition startPosition;
            TextPosition endPosition;

            if (!_textContent.FindWordAtPosition(CurrentPosition, true,
                                                 out startPosition, out endPosition))
                return "";

            string result = _textContent.GetText(startPosition, endPosition);

            if (result == null)
                return ""; // should never happen?

            return result.Trim();
        }

        /// <summary>
        /// Walks the document word by word from the start. Each word that is not an embedded object
        /// is checked, and a misspelled one is selected and shown in the spell-check dialog. Cancel
        /// stops the pass. Afterwards the cursor goes back to its saved paragraph and offset, or to
        /// that paragraph's end when the offset no longer exists, and a completion message is
        /// shown.
        /// </summary>
        public async Task SpellCheck()
        {
            Paragraph para;
            int offset;
            _textContent.PositionToParaOffset(CurrentPosition, out para, out offset);

            MoveCursor(CursorMove.DocumentBegin);

            // Let's not run this via AutoSpell or it will run forever.
            _suspendAuto = true;

            TextPosition startPos;
            TextPosition endPos;

            // The loop ends when no further word start is found, or below when a word has no end.
            while ((startPos = _textContent.MoveToStartOfWord(CurrentPosition, false)) != null)
            {
                if ((endPos = _textContent.FindWordEnd(startPos, false)) == null)
                    break;
                // The word is taken as plain text for the dictionary lookup.
                string wordAtPos = GetText(startPos, endPos, GetTextType.Plain, false, false, false);
                
                TextPosition sentenceStartPos;
                string sentenceAtPos = GetSentenceAtPosition(startPos, out sentenceStartPos);
                List<string> alternatives = null;

                // selection is start=inclusive end=exclusive. endPos is inclusive, so next position it.
                // i.e. selecting between a space and a M should select the M
                endPos = _textContent.NextPosition(endPos);
                if (!IsEmbeddedObject(_textContent.CharacterAt(startPos)))
                {
                    // Because of the != true test, both a false result and a missing spell checker
                    // (null from the ?. chain) count as a misspelling and open the dialog.
                    if (PelteMex.LWData.LWDataManager.SpellCheck?.CheckWordAndSuggest(PelteMex.LWData.LWDataManager.ActiveLemmaBoss, wordAtPos, out alternatives) != true)
                    {
                        // Highlight it and put up a dialog
                        // first, select the miss-spelled word

                        Select(startPos, endPos);
                        using (var scm = AppMngr.GetSystemDialog<ISpellCheckDialog>(MainWindow))
                        {
                            if (scm == null)
                                return;

                            scm.InitializeDialog(_mainWindow, this,
                                                wordAtPos, sentenceAtPos, true,
                                                this is LabelEditor, alternatives);
                            // Ending in-place editing is disabled while the dialog is open and
                            // allowed again once it returns.
                            AllowEndEditInPlace = false;
                            DialogReturn result = await scm.ShowDlg();
                            AllowEndEditInPlace = true;
                            // On Cancel the selection is dropped and the loop is left. The cursor
                            // restore and completion message after the loop still run.
                            if (result == DialogReturn.Cancel)
                            {
                                ClearSelection();
                                break;
                            }
                        }
                        
                        // Both branches skip the advance to endPos, so the next round starts
                        // wherever MoveToEndOfSelection or the dialog left the cursor. This means
                        // a corrected word is checked again.
                        if (HasSelection())  // could have backed out on the dialog!!
                        {
                            // If the user modified the word, see if it is
                            // in the dictionary now.  We have to do this
                            // here since the dialog is execute modal.
                            MoveToEndOfSelection();
                            continue;
                        }
                        continue;
                    }
                }
                // A null endPos means the word ended at the document end.
                if (endPos == null)  // hit end of doc
                    break;
                CurrentPosition = endPos;
            }
            _suspendAuto = false;
            // The saved paragraph and offset are mapped back. Null means the paragraph became too
            // short while words were being corrected.
            endPos = TextContent.ParaOffsetToPosition(para, offset);
            if (endPos == null)
            {
                // line was deleted.
                endPos = para.EndPositionOf();
            }
            MoveTo(endPos);
           
            AtomMessageBox.AskOk(MainWindow, "The spelling check is complete.");
        }

        public bool IsEmbeddedObject(string ch)
        {
            return _textContent.IsEmbeddedObject(ch);
        }

        /// <summary>
        /// Returns the trimmed sentence around pos, or null when GetText returns null. startSentPos
        /// is set through the out parameter either way.
        /// </summary>
        public string GetSentenceAtPosition(TextPosition pos, out TextPosition startSentPos)
        {
            TextPosition endSentPos;

            // Records, via the current language rules, where the start and end
            // the sentence at position is.
            _textContent.SentenceBoundaryFromPosition(pos, out startSentPos, out endSentPos);
            // Get the full text of the sentence.  Start position inclusive, to exclusive.  Since the
            // end position is the start of the next sentence, we are covered data wise.
            string result = _textContent.GetText(startSentPos, endSentPos);
            if (result != null)
                result = result.Trim();
            return result;
        }

        /// <summary>
        /// Selects the cursor's paragraph from its start position to its end position and deletes
        /// that range. No undo frame is opened here, so any grouping comes from the caller.
        /// </summary>
        public void DeleteParagraph()
        {
            Paragraph para = _textContent.ParagraphFromPosition(CurrentPosition);
            if (para == null)
                return;

            _textContent.NextPosition(para.EndPositionOf());
            Select(para.StartPositionOf(), para.EndPositionOf());
            DeleteSelection();
        }

        /// <summary>
        /// The sentence end from SentenceBoundaryFromPosition is the start of the next sentence. It
        /// already serves as an exclusive end, so the range is selected without adjustment.
        /// </summary>
        public void DeleteSentence()
        {
            TextPosition startPos, endPos;

            _textContent.SentenceBoundaryFromPosition(CurrentPosition, out startPos, out endPos);

            Select(startPos, endPos);
            DeleteSelection();
        }

        /// <summary>
        /// Returns the run of word characters just before the cursor, or just before the end of the
        /// selection, as found by GetStemPositions. Returns an empty string when there is none.
        /// </summary>
        public string GetStem(bool skipOverSpace)
        {
            TextPosition p1, p2;
            if (!GetStemPositions(skipOverSpace, out p1, out p2))
                return "";

            return _textContent.GetText(p1, p2);
        }

        /// <summary>
        /// Selects the stem and returns true. When there is no stem, or no position after its last
        /// character, the cursor moves to the point where the scan stopped and false is returned.
        /// </summary>
        public bool SelectStem(bool skipOverSpace)
        {
            TextPosition p1, p2;
            if (!GetStemPositions(skipOverSpace, out p1, out p2))
            {
                MoveTo(p1);
                return false;
            }

            TextPosition end = _textContent.NextPosition(p2);
            if (end == null)
            {
                MoveTo(p1);
                return false;
            }

            Select(p1, end);
            return true;
        }

        /// <summary>
        /// A named marker is embedded at the cursor so that its spot can be found again after the
        /// insert has shifted positions. The marker is then extracted, and the cursor is moved to
        /// it when it is found.
        /// </summary>
        public void ReplaceStem(string newStem, bool skipOverSpace)
        {
            this._textContent.EmbedPositionMarker(CurrentPosition, "ReplacePosition");

            this.SelectStem(skipOverSpace);
            this.InsertText(newStem);

            TextPosition p = this._textContent.ExtractPositionMarker("ReplacePosition");

            if (p != null)
                this.SafeMoveTo(true, p);
        }

        /// <summary>
        /// Moves the cursor to the earlier end of the selection. Outside selecting mode the
        /// selection is cleared. In selecting mode it is kept, with its bounds swapped when needed
        /// so that _selectionEnd holds the earlier position.
        /// </summary>
        public void MoveToStartOfSelection()
        {
            TextPosition s, e;

            if (!this.HasSelection())
                return;

            this.GetOrderedSelection(out s, out e);

            if (_isSelecting)
            {
                if (this._selectionStart < this._selectionEnd)
                {
                    this.SwapSelectionBonds();
                }
            }
            else
            {
                this.ClearSelection();
            }

            SafeMoveTo(false, s);
        }

        /// <summary>
        /// Moves the cursor just past the last selected character, or onto it when that character
        /// ends the document. In selecting mode the bounds are swapped when needed so that
        /// _selectionEnd holds the later position; otherwise the selection is cleared.
        /// </summary>
        private void MoveToEndOfSelection()
        {
            TextPosition s, e;

            if (!HasSelection())
                return;

            GetOrderedSelection(out s, out e);
            TextPosition t = _textContent.NextPosition(e);
            if (t == null)
            {
                t = e;
            }

            if (_isSelecting)
            {
                if (this._selectionStart > this._selectionEnd)
                {
                    SwapSelectionBonds();
                }
            }
            else
            {
                ClearSelection();
            }

            SafeMoveTo(false, t);
        }

        /// <summary>
        /// Exchanges the two selection bound fields. The cursor and any redraw are left to the
        /// caller.
        /// </summary>
        public void SwapSelectionBonds()
        {
            TextPosition temp = this._selectionStart;
            _selectionStart = _selectionEnd;
            _selectionEnd = temp;
        }

        /// <summary>
        /// Scans backward from a starting point to find the word-character run ending just before
        /// it. The starting point is the position after the last selected character, or the cursor.
        /// On success p1 is the run's first character and p2 its last, both inclusive. For example,
        /// in "run fast" with the cursor after "t", p2 is "t" and p1 is "f". With skipOverSpace,
        /// spaces before the starting point are passed over first.
        /// </summary>
        private bool GetStemPositions(bool skipOverSpace, out TextPosition p1, out TextPosition p2)
        {
            p1 = null;
            p2 = null;

            TextPosition p;
            if (HasSelection())
            {
                TextPosition t;
                GetOrderedSelection(out t, out p);

                // A selection whose last character has no following position gives no stem, and p1
                // stays null in that case.
                if ((p == null) || ((p = _textContent.NextPosition(p)) == null))
                    return false;

            }
            else
            {
                p = new TextPosition(CurrentPosition);
            }

            Paragraph paragraph = _textContent.ParagraphFromPosition(p);
            // Without a paragraph, p1 is set to a copy of the cursor so that callers have a place
            // to move to.
            if (paragraph == null)
            {
                p1 = new TextPosition(CurrentPosition);
                return false;
            }

            TextPosition startOfText = paragraph.StartPositionOf();
            if (skipOverSpace)
            {
                while (p > startOfText)
                {
                    if (!LWDataManager.IsWhiteSpace(PrevCharacter(p)))
                        break;
                    p = _textContent.PrevPosition(p);
                }
            }
            string prevChar = PrevCharacter(p);
            // If the start of the paragraph is reached or the previous character is not a word
            // character, there is no stem. p1 then marks where the scan stopped.
            if (p == startOfText || !LWDataManager.IsWordCharacter(prevChar))
            {
                p1 = new TextPosition(p);
                return false;
            }

            p1 = _textContent.PrevPosition(p);
            p2 = new TextPosition(p1);
            // p1 steps back while the character before it is still a word character. The scan
            // stops at the paragraph start at the latest.
            while (p1 > startOfText)
            {
                string prevCh = PrevCharacter(p1);
                if (LWDataManager.IsWordCharacter(prevCh) == false)
                    break;
                p1 = _textContent.PrevPosition(p1);
            }
            return true;
        }

        /// <summary>
        /// Returns the character before pos, or an empty string when pos is the first position.
        /// </summary>
        private string PrevCharacter(TextPosition pos)
        {
            TextPosition prev = _textContent.PrevPosition(pos);
            if (prev == null)
                return String.Empty;
            return _textContent.CharacterAt(prev);
        }

        /// <summary>
        /// SelectionStart and SelectionEnd are handled directly. In selecting mode every other move
        /// extends the selection. Otherwise the selection is dropped and the cursor moves, but only
        /// when NewCursorPos finds a target. The caret is shown in every non-selecting case.
        /// </summary>
        public void MoveCursor(CursorMove cursorMove)
        {
            if (cursorMove == CursorMove.SelectionStart)
            {
                MoveToStartOfSelection();
                return;
            }
            if (cursorMove == CursorMove.SelectionEnd)
            {
                MoveToEndOfSelection();
                return;
            }

            if (_isSelecting)
            {
                ExtendSelection(cursorMove);
                return;
            }
            ClearSelection();
            TextPosition newPos = NewCursorPos(cursorMove, CurrentPosition);

            if (newPos != null)
                SafeMoveTo(false, newPos);

            _mainWindow.ShowCaret(this);
        }

        /// <summary>
        /// Turns a cursor move into a selection extension. The call is ignored when the move has no
        /// target.
        /// </summary>
        public void ExtendSelection(CursorMove cursorMove)
        {
            TextPosition newPos = NewCursorPos(cursorMove, CurrentPosition);

            if (newPos != null)
                ExtendSelection(newPos);
        }
        /// <summary>
        /// Turns on the mode in which MoveCursor extends the selection instead of moving the
        /// cursor.
        /// </summary>
        public void BeginSelection()
        {
            _isSelecting = true;
        }
        public void EndSelection()
        {
            _isSelecting = false;
        }
        /// <summary>
        /// Extends the selection from its anchor, or from the cursor when there is none yet, to
        /// newPos, and puts the cursor there. Moving back onto _selectionStart collapses the
        /// selection. The caret is hidden while a selection exists and shown again when it
        /// disappears, and is toggled only when that state changes.
        /// </summary>
        public void ExtendSelection(TextPosition newPos)
        {
            bool old = HasSelection();

            if ((newPos != null) && (newPos != CurrentPosition))
            {
                if (HasSelection() && (newPos == _selectionStart))
                {
                    ClearSelection();
                    SafeMoveTo(false, newPos);
                }
                else
                {
                    // The first call fixes the anchor at the cursor, and the second moves the
                    // other end to newPos.
                    if (!HasSelection())
                        SetSelection(CurrentPosition, true, null, false, false);

                    SetSelection(null, false, newPos, true, true);

                    CurrentPosition = newPos;

                    // The view scrolls only when the new position needs a different first visible
                    // line.
                    TextLine newStartLine = MakePositionVisible(_startLine, newPos);
                    if (!ReferenceEquals(newStartLine, _startLine))
                    {
                        ResetStartLine(newStartLine);
                    }
                    EvaluatePosition(false);
                    UpdateSpelling(MsgWndActionType.ExtendSelection);
                }

                Invalidate();
            }

            bool current = HasSelection();
            if (old != current)
            {
                if (current)
                    _mainWindow.HideCaret(this);
                else
                    _mainWindow.ShowCaret(this);
            }
        }

        /// <summary>
        /// Saves to _filename, asking for a name first when it is empty. It returns false if there
        /// is still no name, for example when the picker was cancelled. Any missing directory is
        /// created, the file is overwritten as UTF-16 (Encoding.Unicode), and the modified flag is
        /// cleared.
        /// </summary>
        public async Task<bool> SaveFile()
        {
            if (String.IsNullOrEmpty(_filename))
            {
                _filename = await AskForFileName(ASK_TEXT_PROMPT);
            }

            if (String.IsNullOrEmpty(_filename))
                return false;

            FileInfo fi = new FileInfo(_filename);
            if (!fi.Directory.Exists)
                fi.Directory.Create();

            using (StreamWriter writer = new StreamWriter(fi.FullName, false, Encoding.Unicode))
            {
                string text = _textContent.GetText(null, null, GetTextType.Plain, true, true, true);
                if (text != null)
                    writer.Write(text);
            }
            _isModified = false;
            return true;
        }

        /// <summary>
        /// Offers to save only when there is unsaved, non-empty text. If a chosen save does not
        /// complete, the window is left as it is. Otherwise the filename is forgotten and the
        /// content is cleared.
        /// </summary>
        public async Task NewFile()
        {
            var text = _textContent.GetText();
            if (_isModified && (text != null) && (text.Length > 0))
            {
                var result = await AtomMessageBox.AskYesNo(_mainWindow,
                    "Do you want to save the current message window contents?");
                if (result == DialogReturn.Yes)
                {
                    if (await SaveFile() == false)
                        return;
                }
            }
            _filename = null;
            Clear();
        }

        /// <summary>
        /// Proposes the first numbered name not yet in the text folder. For example, if File1 and
        /// File2 with the first extension of the text type exist, File3 is suggested. The picker's
        /// result is returned, which is null when the user cancels.
        /// </summary>
        private async Task<string> AskForFileName(string prompt)
        {
            FileExtInfo info = FileExtensionManager.GetFileInfo(FileType.Text);
            string startPath = TextStartPath();
            int ix = 1;
            string filename;
            do
            {
                string numberText = ix.ToString();
                filename = "File" + numberText + info.ExtensionList[0];
                ix++;
            } while (File.Exists(Path.Combine(startPath, filename)));

            string sugg = Path.Combine(startPath, filename);


            string res = await AppMngr.AppUI.QueryFile(FilePickerOperation.SaveFile,
                                            prompt, sugg, new FileExtInfo[] { info });
            if (res == null)
                return null;
            return res;
        }

        /// <summary>
        /// Asks for a new name and saves under it. On cancel the current filename stays as it was
        /// and false is returned.
        /// </summary>
        public async Task<bool> SaveFileAs()
        {
            string res = await AskForFileName(ASK_TEXT_PROMPT);
            if (res != null)
            {
                _filename = res;
                return await SaveFile();
            }
            return false;
        }

        // AppStrings slot of the user text files folder.
        private const int TextDirIndex = 24;

        private string TextStartPath()
        {
            return AppMngr.AppUI.AppStrings[TextDirIndex];
        }

        /// <summary>
        /// Writes the plain text as UTF-8 to a freshly chosen file. Unlike SaveFile, it changes
        /// neither _filename nor the modified flag.
        /// </summary>
        public async Task<bool> SaveAsText()
        {
            string res = await AskForFileName("File Name");
            if (res == null)
                return false;
            using (StreamWriter tw = new StreamWriter(res, false, Encoding.UTF8))
            {
                var s = _textContent.GetText();
                if (s != null)
                    tw.Write(s);
            }
            return true;
        }

        private bool HasMarkup(string text)
        {
            return TextMarkupTag.HasTag(text, TextMarkupTagType.AnyTag);
        }

        /// <summary>
        /// Replaces the document with a file's content. It returns false, leaving the document
        /// untouched, when the name is empty or the file does not exist. bWasFormatted reports
        /// whether the raw text contained markup tags.
        /// </summary>
        private bool DoLoadFile(string fileName, out bool bWasFormatted)
        {
            bWasFormatted = false;

            if (string.IsNullOrEmpty(fileName))
                return false;

            if (!File.Exists(fileName))
                return false;

            DoClear();

            string text = "";
            // With detection turned on, the reader uses a byte order mark when one is present and
            // otherwise falls back to Encoding.Default.
            using (StreamReader reader = new StreamReader(fileName, Encoding.Default, true))
            {
                text = reader.ReadToEnd();

                // Wherever we read new text, we need to convert it to use embedded
                // objects, etc.

                if (text != null && text.Length > 0)
                {
                    bWasFormatted = HasMarkup(text);
                    // Text without our identifying string is converted from raw text before it is
                    // inserted.
                    text = MaybeConvertFromASCII(text);

                    // Speech is suppressed so that the loaded text is not spoken as it is
                    // inserted.
                    SuppressSpeech = true;
                    bool bSpecial;
                    _textContent.InsertText(text, null, out bSpecial);
                    SuppressSpeech = false;
                }
            }

            TextPosition startPos = _textContent.StartPositionOf();
            _startLine = _textContent.LineFromPosition(startPos);
            SafeMoveTo(true, startPos);
            ResetStartLine(_startLine);
            Invalidate();

            // Together with the delete that DoClear registered, this insert lets the caller's undo
            // frame reverse a load in one step.
            _undoStack.RegisterInsert(text, _textContent.StartPositionOf(), _textContent.EndPositionOf());
            // The content now matches the file, so it is not treated as modified.
            _isModified = false;
            return true;
        }

        private string MaybeConvertFromASCII(string text)
        {
            if (IsOurText(text) == false)
            {
                text = TextContent.ConvertRawText(text);
            }
            return text;
        }

        private bool IsOurText(string text)
        {
            // Text counts as our own format when it contains _ourTextId anywhere.
            return text.Contains(_ourTextId);
        }

        /// <summary>
        /// Offers to save unsaved text, lets the user pick a file, then loads it. Symbolation runs
        /// only for files without markup, and only when it is requested or the Symbolate setting is
        /// on. The load and the symbolation share one undo frame.
        /// </summary>
        public async Task ChooseAndLoadFile(bool doSymbolate)
        {
            // If we have text, asked if user want to save it
            var s = _textContent.GetText();
            if (_isModified && s != null && s.Length > 0)
            {
                var result = await AtomMessageBox.AskYesNo(_mainWindow, "Do you want to save the current message window contents?");
                if (result == DialogReturn.Yes)
                {
                    if (await SaveFile() == false)
                        return;
                }
            }


            string startPath = TextStartPath();
            FileExtInfo[] arr = new FileExtInfo[] { FileExtensionManager.GetFileInfo(FileType.Text) };
            string res = await AppMngr.AppUI.QueryFile(FilePickerOperation.OpenFile, "Select Text To Load", startPath, arr);
            if (res == null)
                return;

            OpenUndoFrame();

            bool bWasFormatted;
            DoLoadFile(res, out bWasFormatted);
            if ((bWasFormatted == false) && (doSymbolate || Symbolate))
            {
                SelectAll();
                DoSymbolateSelection();
            }

            CloseUndoFrame();
        }
        /// <summary>
        /// Asks for a search string; a null answer counts as cancel and returns false. The string
        /// is stored for SearchAgain and the first search runs immediately.
        /// </summary>
        public async Task<bool> Search()
        {
            // PRE query user for search text

            string queryResult = await this.MainWindow.KeyboardManager.GetStringWithSysKeyboard("Enter Search", "", false);
            if (queryResult == null)
                return false;
            ClearSelection();
            _searchString = queryResult;
            return await SearchAgain();
        }

        /// <summary>
        /// Looks forward from the cursor to the document end, then wraps from the start to just
        /// before the cursor. For example, with matches at offsets 5 and 20 and the cursor at 21,
        /// the first pass fails and the second finds offset 5. Returns false when neither pass
        /// finds a match.
        /// </summary>
        public async Task<bool> SearchAgain()
        {
            // With no stored string this behaves like a fresh Search.
            if (_searchString == null)
                return await Search();
            TextPosition foundStart;
            TextPosition foundEnd;
            TextPosition docEnd;
            TextPosition docStart;
            if (HasSelection())
            {
                TextPosition selStart;
                TextPosition selEnd;
                GetOrderedSelection(out selStart, out selEnd);
                // The cursor is placed after the last selected character, so a repeated search
                // skips the match it has just found.
                CurrentPosition = _textContent.NextPosition(selEnd);
                ClearSelection();
            }

            docEnd = _textContent.EndPositionOf();
            if (_textContent.Find(_searchString, false, CurrentPosition, docEnd,
                                    out foundStart, out foundEnd))
            {
                // The found end is inclusive, so it is advanced one place for the exclusive
                // selection end.
                Select(foundStart, _textContent.NextPosition(foundEnd));
                return true;
            }
            docStart = _textContent.StartPositionOf();
            TextPosition prevPos = _textContent.PrevPosition(CurrentPosition);
            if ((prevPos != null) &&
                _textContent.Find(_searchString, false, docStart, prevPos,
                                    out foundStart, out foundEnd))
            {
                Select(foundStart, _textContent.NextPosition(foundEnd));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps DoSymbolateSelection in one undo frame.
        /// </summary>
        public void SymbolateSelection()
        {
            OpenUndoFrame();
            DoSymbolateSelection();
            CloseUndoFrame();
        }


        /// <summary>
        /// Splits the selection into formatted chunks, deletes the selected text, and reinserts the
        /// chunks as symbol buttons. Each group of chunks keeps the format of its first chunk.
        /// FindLongestSymbolateMatch advances idx by at least one chunk on each call, so the loop
        /// always ends. Speech and spelling are off while the text is reinserted.
        /// </summary>
        private void DoSymbolateSelection()
        {
            if (!HasSelection())
                return;

            SuppressSpeech = true;
            SuppressSpelling();
            List<TextFormatPair> textPairs = BuildTextPairsFromSelection();
            DeleteSelection();
            if (textPairs != null)
            {
                int idx = 0;
                while (idx < textPairs.Count)
                {
                    string symLabel;
                    SymbolReference symRef;
                    TextFormatting tf = textPairs[idx].Format;
                    FindLongestSymbolateMatch(textPairs, ref idx, out symLabel, out symRef);
                    string s = EncodeSymbolButton(tf, symLabel, symRef);

                    _mainWindow.PreMsgWndInsert(this, "");    // Set the text format to our TF
                    if (symLabel == "\0")   // Not sure when this can happen!
                        NewParagraph();
                    else
                        DoInsertText(s);
                    _mainWindow.PostMsgWndInsert(this, false, false);
                }
            }
            SuppressSpeech = false;
            RestoreSpelling();
        }

        /// <summary>
        /// Cuts the ordered selection, end inclusive, into alternating word and non-word chunks.
        /// Each chunk carries a copy of the format at its first character and flags for word and
        /// punctuation. Returns null when there is no selection start.
        /// </summary>
        private List<TextFormatPair> BuildTextPairsFromSelection()
        {
            TextPosition sp;
            TextPosition ep;
            GetOrderedSelection(out sp, out ep);
            if (sp == null)
                return null;
            List<TextFormatPair> result = new List<TextFormatPair>();
            while (sp <= ep)
            {
                TextFormatting tf = _textContent.TextFormatAt(sp);
                string chunk;
                bool word;
                bool hasPunc;
                if (GetTextChunk(ref sp, ep, out chunk, out word, out hasPunc) == false)
                    break;
                result.Add(new TextFormatPair(chunk, new TextFormatting(tf), word, hasPunc));
            }
            return result;
        }

        /// <summary>
        /// Reads one chunk starting at pos and advances pos past it: either a run of word
        /// characters or a run of other characters. A non-word run also stops at an empty
        /// character. For example, "hi, yo" gives "hi", then ", " with hasPunc set, then "yo".
        /// Returns false once pos is past endPos.
        /// </summary>
        public bool GetTextChunk(ref TextPosition pos, TextPosition endPos, out string textChunk,
                                 out bool isWord, out bool hasPunc)
        {
            textChunk = "";
            hasPunc = false;
            if (pos > endPos)
            {
                isWord = false;
                return false;
            }
            isWord = LWDataManager.IsWordCharacter(_textContent.CharacterAt(pos));
            if (isWord)
            {
                do
                {
                    textChunk += _textContent.CharacterAt(pos);
                    pos = _textContent.NextPosition(pos);
                    if (pos > endPos)
                        break;
                } while (LWDataManager.IsWordCharacter(_textContent.CharacterAt(pos)));
            }
            else
            {
                do
                {
                    string chAt = _textContent.CharacterAt(pos);
                    // Only the first character of the returned string is tested for punctuation.
                    if (!String.IsNullOrEmpty(chAt) && Char.IsPunctuation(chAt, 0))
                        hasPunc = true;
                    textChunk += chAt;
                    pos = _textContent.NextPosition(pos);

                    string t = _textContent.CharacterAt(pos);
                    if ((pos > endPos) || (LWDataManager.IsWordCharacter(t) ||
                        (t == String.Empty)))
                    {
                        break;
                    }
                } while (true);
            }
            return true;
        }

        /// <summary>
        /// Outside the two list modes, exactly one chunk is taken and given its best symbol. In
        /// list modes a non-word chunk passes through with no symbol. A word chunk is tried as the
        /// longest phrase that reaches up to the first punctuation chunk, shortened one chunk at a
        /// time, and the first phrase with a symbol wins. For example, "ice"," ","cream","." tries
        /// "ice cream", then "ice ", then "ice". Without any match, one chunk passes through with
        /// no symbol.
        /// </summary>
        private void FindLongestSymbolateMatch(List<TextFormatPair> pairs, ref int idx,
                                               out string label,
                                               out SymbolReference symbolRef)
        {
            if (SymbolateWhat != SymbolateWordType.WordsNotOnList &&
                 SymbolateWhat != SymbolateWordType.WordsOnList)
            {
                label = pairs[idx++].Text;
                // The media manager is passed only in Use mode; in other modes null is passed.
                if (Mode == ApplicationMode.Use)
                    symbolRef = LWDataManager.GetBestSymbolRef(label, SymbolateWhat, null, this.MainWindow.MediaManager);
                else
                    symbolRef = LWDataManager.GetBestSymbolRef(label, SymbolateWhat, null, null);
                return;
            }
            // Step one - find contiguous chunk of words
            if (idx >= pairs.Count)
            {
                label = null;
                symbolRef = null;
                return;
            }

            if (!pairs[idx].IsWord)
            {
                label = pairs[idx++].Text;
                symbolRef = null;
                return;
            }
            int firstPunc = -1;
            for (int n = idx; n < pairs.Count; ++n)
            {
                if (pairs[n].HasPunc)
                {
                    firstPunc = n;
                    break;
                }
            }
            int endWord;
            if (firstPunc < 0)
                endWord = pairs.Count - 1;
            else
                endWord = firstPunc;

            // The end is pulled back to the last word chunk so that a phrase never ends in spacing
            // or punctuation.
            while ((endWord > idx) && (!pairs[endWord].IsWord))
                --endWord;


            for (int n = endWord; n >= idx; n--)
            {
                string labelToTest = BuildLabelFromTextPairs(pairs, idx, n);
                if (Mode == ApplicationMode.Use)
                   symbolRef = LWDataManager.GetBestSymbolRef(labelToTest, SymbolateWhat, SymbolateWords, this.MainWindow.MediaManager);
                else
                   symbolRef = LWDataManager.GetBestSymbolRef(labelToTest, SymbolateWhat, SymbolateWords, null);
                if (symbolRef != null)
                {
                    // idx jumps past every chunk the match covers.
                    idx = n + 1;
                    label = labelToTest;
                    return;
                }
            }
            symbolRef = null;
            label = pairs[idx++].Text;
        }

        /// <summary>
        /// Joins chunks si to ei inclusive, keeping word chunks as they are and turning each
        /// non-word chunk into a single space. It stops before any punctuation chunk. For example,
        /// "ice","  ","cream" becomes "ice cream".
        /// </summary>
        private string BuildLabelFromTextPairs(List<TextFormatPair> pairs, int si, int ei)
        {
            StringBuilder sb = new StringBuilder();
            for (int n = si; n <= ei; n++)
            {
                if (pairs[n].HasPunc)
                    break;
                if (pairs[n].IsWord)
                    sb.Append(pairs[n].Text);
                else
                    sb.Append(" ");
            }
            return sb.ToString();
        }

        private string EncodeSymbolButton(TextFormatting format, string label,
                                          SymbolReference symbolRef)
        {
            // GetMarkup is given no previous format, and its output comes first, so the button
            // markup follows the format of this group.
            return format.GetMarkup(null) + SymButtonChunk.EncodeMarkup(label, symbolRef);
        }

        /// <summary>
        /// Converts the text to viewable form, then tries the whole text as one symbol, with
        /// newlines removed. Otherwise it inserts chunk by chunk: chunks holding newlines go in as
        /// text with paragraph markup, and every other chunk goes in as a button, even when no
        /// symbol was found for it.
        /// </summary>
        private void InsertSymbolatedText(string text)
        {
            string chunk;
            bool isWord;

            text = TextContent.MakeASCIIViewableText(text);
            
            SymbolReference s = LWDataManager.GetBestSymbolRef(text, SymbolateWhat, SymbolateWords, this.MainWindow.MediaManager);
            if (s != null)
            {
                if (text.Contains('\n'))
                    text = text.Replace("\n", "");
                InsertButton(text, s);
                return;
            }


            while (TextContent.GetTextChunk(ref text, out chunk, out isWord) == true)
            {
                if (chunk.Contains('\n'))
                {
                    InsertText(chunk.Replace("\n", "{:p}")); // replace new lines with paragraph breaks
                }
                else
                {
                    s = LWDataManager.GetBestSymbolRef(chunk, SymbolateWhat, SymbolateWords, this.MainWindow.MediaManager);
                    InsertButton(TextContent.ConvertRawText(chunk), s);
                }
            }
        }
        /// <summary>
        /// Returns the whole text as one pair when it has a symbol. Otherwise it returns one pair
        /// per word chunk without newlines, and a pair's symbol may be null. Returns null when no
        /// pair was produced.
        /// </summary>
        public static List<SymbolatedTextPair> GetSymbolatedText(string text,
                                      SymbolateWordType symType, List<string> symWords,
                                      MainWindow mainWindow)
        {
            var res = new List<SymbolatedTextPair>();
            SymbolReference s = LWDataManager.GetBestSymbolRef(text, symType, symWords,mainWindow.MediaManager);
            if (s != null)
            {
                res.Add(new SymbolatedTextPair(text, s));
                return res;
            }

            string chunk;
            bool isWord;
            while (TextContent.GetTextChunk(ref text, out chunk, out isWord) == true)
            {
                if (!isWord || chunk.Contains('\n'))
                    continue;
                s = LWDataManager.GetBestSymbolRef(chunk, symType, symWords,mainWindow.MediaManager);
                res.Add(new SymbolatedTextPair(chunk, s));
            }
            if (res.Count == 0)
                return null;
            return res;
        }

        /// <summary>
        /// Replaces the selection with its chunks as ordinary text, each preceded by format markup
        /// built against the previous chunk's format. Speech and spelling are off meanwhile. No
        /// undo frame is opened here.
        /// </summary>
        public void DesymbolateSelection()
        {
            if (!HasSelection())
                return;

            SuppressSpeech = true;
            SuppressSpelling();
            List<TextFormatPair> textPairs = BuildTextPairsFromSelection();
            DeleteSelection();
            if (textPairs != null)
            {
                TextFormatting lastTf = null;
                for (int idx = 0; idx < textPairs.Count; ++idx)
                {
                    string s = textPairs[idx].Format.GetMarkup(lastTf);
                    lastTf = textPairs[idx].Format;
                    _mainWindow.PreMsgWndInsert(this, "");    // Set the text format to our TF
                    if (textPairs[idx].Text == "\0")   // Not sure when this can happen!
                        NewParagraph();
                    else
                        DoInsertText(s + textPairs[idx].Text);
                    _mainWindow.PostMsgWndInsert(this, false, false);
                }
            }
            SuppressSpeech = false;
            RestoreSpelling();
        }
        #endregion
    }
}
