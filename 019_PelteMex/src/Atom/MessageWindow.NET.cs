/*
 * Keeps a text message window's content in a page variable across activation, turns mouse and scan
 * selections into cursor moves, speech, symbol popups or chunk-specific editing, and speaks text
 * while highlighting what is being spoken. Mouse handlers add ContentXOffset to the click's X, map
 * it to a content position with XYToPosition, and then offer the hit chunk to spell suggestions,
 * chunk handlers or the configured response. All speaking funnels into SpeakTextAndHighlight,
 * which builds a HighlightSession whose TTS bookmark callbacks rebuild _highlights word by word
 * and restore the cursor when speech ends. The highlight list, ForceHighlight and the symbol popup
 * are shared state that each handler updates before calling Invalidate.
 */
using CommonRefactor.Base.Threading;
using PelteMex.AseCore.Ast;
using PelteMex.AtlasCore.Base;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using PelteMex.Themes;
using ProjectSys;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Timers;
using static PelteMex.LWData.LWDataManager;

namespace PelteMex.Atom
{
    public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>, IOnScreenKeyboardInput
    {
        /// <summary>
        /// Activation restores the saved text and deactivation saves it, before the base class
        /// handles the change; both helpers return at once unless _saveInPlayMode is set.
        /// </summary>
        public override void OnActivate(bool bActivate)
        {
            if (bActivate)
                TryLoadPersistentText();
            else
                TrySavePersistentText();

            base.OnActivate(bActivate);


        }

        /// <summary>
        /// Reads the string stored under PersistenceVariableName in the page's variable store and,
        /// if it is non-empty, replaces the window content with it. A missing page, record,
        /// variable or Var, or a value that is not a string, leaves the content as it is.
        /// </summary>
        void TryLoadPersistentText()
        {
            if (!_saveInPlayMode)
                return;

            var page = PageOf();
            // Loading needs HasVariables, so a page whose store has no variables is skipped
            // entirely.
            if (page != null && page.PageRecord != null && page.PageRecord.HasVariables)
            {
                string varName = PersistenceVariableName;
                var tmpVar = page.PageRecord.VariableStore.GetVariable(varName);
                // The variable is converted to AseVarRef so that its underlying Var can be tested
                // for null and its value read.
                AseVarRef varRef = tmpVar;

                if (tmpVar != null && varRef.Var != null)
                {
                    // The as cast yields null for a non-string value, which the empty check below
                    // treats the same as having no saved text.
                    string tmpTxt = varRef.Var.Value as string;

                    if (!string.IsNullOrEmpty(tmpTxt))
                    {
                        // Clear runs only when there is text to restore, and speech is suppressed
                        // around the insert so the restored text is not spoken aloud.
                        Clear();
                        SuppressSpeech = true;
                        InsertText(tmpTxt);
                        SuppressSpeech = false;
                    }

                }
            }

        }

        /// <summary>
        /// Writes the current document markup to the page variable, updating it in place when it
        /// exists or adding a new SaveToUser variable otherwise. An empty window still saves an
        /// empty value, which TryLoadPersistentText then ignores.
        /// </summary>
        void TrySavePersistentText()
        {
            if (!_saveInPlayMode)
                return;

            var page = PageOf();
            // Unlike loading, saving only needs a variable store to exist and does not require
            // HasVariables, because it may be creating the first variable.
            if (page != null && page.PageRecord != null && page.PageRecord.VariableStore != null)
            {
                // The markup form is what TryLoadPersistentText later passes back to InsertText.
                string tmpVal = GetText(GetTextType.DocumentMarkup, true, true, true);
                string varName = PersistenceVariableName;

                var textVal = new AseSingleVar(tmpVal);
                if (page.PageRecord.VariableStore.HasVariable(varName))
                {
                    page.PageRecord.VariableStore.SetVariable(varName, textVal);
                }
                else
                {
                    var pmVar = new MpsVariable(varName, textVal, MpsVarFlags.SaveToUser);
                    page.PageRecord.VariableStore.AddVariable(pmVar);
                }
            }



        }


        /// <summary>
        /// Finishes a chunk resize: the text content computes the new cursor position, the cursor
        /// and start line are reapplied, and the resize chunk is set back afterwards. With no
        /// resize chunk active, only a redraw happens.
        /// </summary>
        void EndResizing()
        {
            ContentChunk resizeChunk = _textContent.GetResizeChunk();
            if (resizeChunk != null)
            {
                TextPosition newPos = _textContent.EndResizing(CurrentPosition, false);
                SafeMoveTo(true, newPos);
                ResetStartLine(_startLine);

                //Retain resize information until next insert.
                _textContent.SetResizeChunk(resizeChunk);
            }

            Invalidate();
        }

        /// <summary>
        /// Moves the cursor to p's coordinates and inserts the atom there, so the insert lands at
        /// the drop point. A null atom is refused with false, and origParent is not used.
        /// </summary>
        public override bool InsertAtPos(Atom atom, AtomInsertPos p, AtomOpen origParent)
        {
            if (atom == null)
                return false;

            MoveToXY(p.X, p.Y);
            InsertAtom(atom);
            return true;
        }

        /// <summary>
        /// Spelling suggestions are offered only in ShowAndSuggest mode; in any other spell mode
        /// clicks never reach misspelling handling.
        /// </summary>
        private bool DoSpellSuggestions()
        {
            return SpellMode == MessageWindowSpellMode.ShowAndSuggest;
        }

        /// <summary>
        /// For a right-click on a TextChunk with suggestions on, ProcessMisspelling gets the first
        /// try, and a true result consumes the click. Otherwise, or when it declines, the chunk's
        /// right-click handler runs. For example, a click on a symbol button skips spelling and
        /// goes straight to ChunkHandleRightClick.
        /// </summary>
        public async Task RespondToRightMouseSelection(MouseEventArgs e)
        {
            float offsetX, offsetY;
            // X is shifted by ContentXOffset so that horizontally offset content maps to the right
            // position; Y is used unchanged.
            var adjustedX = e.X + ContentXOffset;
            ContentChunk clickedChunk;
            var clickPos = XYToPosition(adjustedX, e.Y, true, out clickedChunk, out offsetX, out offsetY);

            bool handleRightClick = !(DoSpellSuggestions() && clickedChunk is TextChunk);
            // Give spell suggestions first opportunity to handle right mouse interaction.
            if (!handleRightClick)
            {
                handleRightClick = !await ProcessMisspelling(clickPos);
            }

            if (handleRightClick)
                await ChunkHandleRightClick(clickedChunk, clickPos, e);
        }

        /// <summary>
        /// A double-click goes to the child atom under the mouse if there is one. Otherwise an
        /// editable symbol button takes priority, and in move-cursor mode with focus the word under
        /// the pointer is selected.
        /// </summary>
        public override async void OnMouseDoubleClick(MouseEventArgs e)
        {
            Atom child;
            if (RouteMouseToChild(ref e, out child))
            {
                child.OnMouseDoubleClick(e);
            }
            else
            {
                ContentChunk chunk;
                float offset, offsetY;

                var adjustedX = e.X + ContentXOffset;
                var pos = XYToPosition(adjustedX, e.Y, true, out chunk, out offset, out offsetY);

                // ChunkHandleRightClick returns true only when the hit chunk was a non-blank
                // symbol button and its editor was shown; word selection is then skipped.
                if (await ChunkHandleRightClick(chunk, pos, e))
                    return;

                // It took two mouse up actions to get to
                // double click, so we've lost our focus,
                // but since they are double clicking, 
                // better give them the focus back.
                if (ResponseForMode == MsgWndResponse.MoveCursor && HasFocus)
                {
                    // Also, set the cursor to where they double clicked
                    // and select the word.
                    ClearSelection();
                    // The selection is cleared first, so SelectWord starts from a bare cursor at
                    // the double-click point.
                    SafeMoveTo(false, pos);
                    SelectWord();
                }
            }
        }

        /// <summary>
        /// On mouse-up, non-scanning input or an open system dialog defers to the base class.
        /// Scanning input instead stops speech in progress, picks a misspelling, or runs the mode
        /// response and then the Selected script event in Use mode.
        /// </summary>
        public async override void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e)
        {
            if (type == OnSelectType.Up)
            {
                if (MainWindowHost.InputType != InputMethodType.Scanning || _mainWindow.InSystemDialog())
                {
                    base.OnSelect(type, selected, id, e);
                }
                else
                {
                    // A selection made while real speech (not an audio cue) is playing only halts
                    // that speech and does nothing else.
                    if (MainWindow.SoundManager.IsPlaying() && !MainWindow.SoundManager.IsPlayingAudioCue())
                    {
                        MainWindow.SoundManager.Halt();
                        return;
                    }

                    // before, this wasn't supported in scan mode, but now we need to
                    // support it.
                    if (id >= 2000)
                    {
                        // Ids from 2000 upward pick a misspelling by index: id 2003 processes
                        // _misspellings[3], the fourth entry, and an out-of-range index does
                        // nothing.
                        await ProcessNthMisspelling(id - 2000);
                        return;
                    }

                    // wasCapture is true here, so the Speak and MoveCursor responses also try
                    // chunk-specific mouse-up handling.
                    await RespondToMouseSelection(e, true);

                    if (Mode == ApplicationMode.Use)
                    {
                        HandleEvent(ScriptEventType.Selected);
                    }
                }
            }
            else if (type == OnSelectType.Up)
            {
                if (MainWindowHost.InputType != InputMethodType.Scanning || _mainWindow.InSystemDialog())
                {
                    base.OnSelect(type, selected, id, e);
                }
            }
        }

        /// <summary>
        /// Checks nth against _misspellings, where a null list or one that is too short means
        /// nothing happens, then processes the misspelling at that range's StartPos.
        /// </summary>
        private async Task ProcessNthMisspelling(int nth)
        {
            if ((nth >= 0) && ((_misspellings != null) && (_misspellings.Count > nth)))
            {
                var rng = _misspellings[nth];
                await ProcessMisspelling(rng.StartPos);
            }
        }

        /// <summary>
        /// Design mode always moves the cursor, whatever _responseType is configured, so
        /// design-time clicks never speak or open symbol popups.
        /// </summary>
        private MsgWndResponse ResponseForMode
        {
            get
            {
                if (Mode == ApplicationMode.Design)
                    return MsgWndResponse.MoveCursor;
                return _responseType;
            }
        }

        /// <summary>
        /// Runs the configured response to a selection. Speak halts speech already playing, or else
        /// lets the clicked chunk act and speaks everything if the chunk did not handle the click.
        /// MoveCursor may open a keyboard page to replace the whole text, SpeakWord speaks a
        /// button's label or the current word, and ShowSymbol pops up the symbol for the cursor
        /// position.
        /// </summary>
        private async Task RespondToMouseSelection(MouseEventArgs e, bool wasCapture)
        {
            ContentChunk chunk;
            MsgWndResponse response = this.ResponseForMode;
            switch (response)
            {
                case MsgWndResponse.Speak:
                    if (MainWindow.SoundManager.IsPlaying() && !MainWindow.SoundManager.IsPlayingAudioCue())
                        MainWindow.SoundManager.Halt();
                    else
                    {
                        if (wasCapture)
                        {
                            (bool chunkProcessed, chunk) = await DoChunkSpecificProcessing(e);
                            // The whole text is spoken only when no chunk handled the click; for
                            // example, clicking a speech-style chunk opens its editor instead.
                            if (!chunkProcessed)
                            {
                                SpeakAll(null);
                            }
                        }
                    }
                    break;

                case MsgWndResponse.MoveCursor:
                    MainWindow.SoundManager.Halt();
                    // When input goes through the keyboard page, the full current markup is
                    // offered for editing. A null result means it was cancelled and nothing
                    // changes; otherwise the clear and the insert run inside one undo frame.
                    if (_mainWindow.UseKeyboardPageForInput(false, true))
                    {
                        string newText = await _mainWindow.KeyboardManager.GetString("Enter String", GetText(GetTextType.DocumentMarkup, true, true, true), true);
                        if (newText != null)
                        {
                            OpenUndoFrame();
                            DoClear();
                            InsertText(newText);

                            // TextChanged and AfterSysKeyboard are both raised before the undo
                            // frame closes.
                            if (TextChanged != null)
                                TextChanged(this);

                            if (AfterSysKeyboard != null)
                                AfterSysKeyboard(this);
                            CloseUndoFrame();
                        }
                    }
                    else
                    {
                        // Without the keyboard page the click only gets chunk-specific handling,
                        // and the returned chunk is not used afterwards.
                        if (wasCapture)
                        {
                            (_, chunk) = await DoChunkSpecificProcessing(e);
                        }
                    }

                    break;
                case MsgWndResponse.SpeakWord:
                    MainWindow.SoundManager.Halt();
                    (bool doWordSpeaking, chunk) = await DoChunkSpecificProcessing(e);
                    // If no chunk handled the click, a symbol or slot button under the pointer
                    // speaks its own text and returns, even when that text is empty and nothing is
                    // spoken. Any other position speaks the word at the cursor.
                    if (!doWordSpeaking)
                    {
                        if (chunk != null)
                        {
                            if (chunk is SymButtonChunk || chunk is SlotButtonChunk)
                            {
                                var btnText = chunk.GetText();
                                if (!string.IsNullOrEmpty(btnText))
                                {
                                    MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager,
                                        btnText, false);
                                }
                                return;
                            }
                        }

                        SpeakCurrentWord(false, null);
                    }
                    break;

                case MsgWndResponse.ShowSymbol:
                    // Uses CurrentPosition rather than the mouse coordinates carried in e.
                    OpenSymbolWindow(CurrentPosition);
                    break;
            }
        }

        /// <summary>
        /// Closes any open symbol popup, then scrolls pos into view, looks up the word range and
        /// its symbol, highlights the range in yellow with ForceHighlight set, and creates a new
        /// popup. When no valid symbol is found, the old popup is still closed and nothing new
        /// appears.
        /// </summary>
        public void OpenSymbolWindow(TextPosition pos)
        {
            CloseSymbolWindow();

            // bring it into view
            ScrollToPosition(pos);

            TextPosition startPos, endPos;
            SymbolReference symbolRef;
            int offy;

            bool inRange = WordAndSymbolFromPosition(pos, out startPos, out endPos, out symbolRef, out offy);
            if (!inRange)
            {
                return;
            }

            // highlight this it!
            ClearHighlights();
            AddToHighlights(startPos, endPos, TTSRangeHighlightType.Word, Color.Yellow);
            ForceHighlight = true;
            Invalidate();

            CreateSymbolWindow(symbolRef, startPos, endPos, offy);
        }

        /// <summary>
        /// A symbol button with a valid SymbolRef supplies its whole extent and its own symbol. A
        /// button without a valid symbol keeps offy at SymbolateHgt and falls through to the word
        /// lookup. Otherwise the word around pos is matched to a best symbol, using the media
        /// manager only in Use mode. Returns false when no word or no valid symbol is found.
        /// </summary>
        private bool WordAndSymbolFromPosition(TextPosition pos, out TextPosition startPos, out TextPosition endPos, out SymbolReference symbolRef, out int offy)
        {
            // cope with buttons
            offy = 0;
            ContentChunk chunk = _textContent.ChunkFromPosition(pos);
            SymButtonChunk sbc = chunk as SymButtonChunk;
            if (sbc != null)
            {
                offy = SymbolateHgt;
                if (SymbolReference.IsValid(sbc.SymbolRef))
                {
                    startPos = new TextPosition(sbc, 0);
                    endPos = new TextPosition(sbc, sbc.LastIndex());
                    symbolRef = sbc.SymbolRef;
                    return true;
                }
            }

            // look it up where we are
            if (!_textContent.FindWordAtPosition(pos, true, out startPos, out endPos))
            {
                symbolRef = null;
                return false;
            }

            // what symbol does it have?
            string text = _textContent.GetText(startPos, endPos);
            if (Mode == ApplicationMode.Use)
            {
                symbolRef = LWDataManager.GetBestSymbolRef(text, MainWindow.MediaManager);
            }
            else
            {
                symbolRef = LWDataManager.GetBestSymbolRef(text, null);
            }

            if (symbolRef == null)
            {
                return false;
            }
            return SymbolReference.IsValid(symbolRef);
        }

        /// <summary>
        /// Converts the highlighted range to screen coordinates, builds the popup rectangle and
        /// creates the SmartSym, then raises ShowSymbolWindow and starts a 2-second timer that
        /// closes the popup. The timer is created once and reused; its SynchronizingObject routes
        /// Elapsed calls through a SynchronizationContextInvoke.
        /// </summary>
        private void CreateSymbolWindow(SymbolReference symbolRef, TextPosition startPos, TextPosition endPos, int offy)
        {
            // calc where this text is on the screen
            int startX, startY, endX, endY;
            // The end point is taken from the position after endPos so the popup spans the last
            // character. At the end of content NextPosition returns null, and a copy of endPos is
            // used instead.
            var adjEndPos = _textContent.NextPosition(endPos);
            if (adjEndPos == null)
            {
                adjEndPos = new TextPosition(endPos);
            }

            PositionToXY(startPos, out startX, out startY);
            PositionToXY(adjEndPos, out endX, out endY);

            int textHeight = (int)_textContent.LineFromPosition(startPos).GetHeight();
            // offy shifts both points down by the same amount, for example by SymbolateHgt for a
            // symbol button.
            startY += offy;
            endY += offy;

            Point topLeft = new Point(startX, startY);
            Point bottomRight = new Point(endX, endY);
            // The points pass through this atom's ClientToScreen and then the host's PointToScreen
            // before the rectangle is computed.
            ClientToScreen(ref topLeft);
            ClientToScreen(ref bottomRight);

            topLeft = MainWindowHost.PointToScreen(topLeft);
            bottomRight = MainWindowHost.PointToScreen(bottomRight);

            // position new window
            Rectangle winRect = CreateSymbolWindowRect(topLeft, bottomRight, textHeight);

            // create the window
            _symbolWindow = new SmartSym(_mainWindow, winRect, symbolRef, null, SmartSymLayout.SymbolOnly);

            // setup and start the close timer
            if (_symbolWindowTimer == null)
            {
                _symbolWindowTimer = new System.Timers.Timer();
                _symbolWindowTimer.SynchronizingObject = new SynchronizationContextInvoke(_symbolWindowTimer);
                _symbolWindowTimer.Interval = 2000;  // 2 seconds
                _symbolWindowTimer.Elapsed += _symbolWindowTimer_Tick;
            }
            ShowSymbolWindow?.Invoke(this, new SymbolWindowEventArgs() { atomId = _uniqueId, smartSym = _symbolWindow });
            _symbolWindowTimer.Start();
        }

        /// <summary>
        /// Builds a fixed 130 by 130 rectangle, centred horizontally over the text and placed above
        /// it, or below the text line if the top would be above the client area. Example: text from
        /// x=100 to x=140 gives winStartX = 100 + (40 - 130) / 2 = 55. With start.Y=100 the top
        /// would be -30, so with a client top of 0 the window moves to 100 + textHeight.
        /// </summary>
        private Rectangle CreateSymbolWindowRect(Point start, Point end, int textHeight)
        {
            // move new window above text if it fits on the screen
            int winHgt = 130;
            int winWid = 130;

            int winStartX = (start.X + (end.X - start.X - winWid) / 2);
            int winStartY = (start.Y - winHgt);
            Rectangle mainWinRct = _mainWindow.ClientRect;

            if (winStartY < mainWinRct.Y)
            {
                winStartY = start.Y + textHeight;
            }
            if (winStartX < mainWinRct.X)
            {
                winStartX = mainWinRct.X;
            }
            // A start beyond the right edge is pulled back so the window ends at the client area's
            // right edge.
            if (winStartX > mainWinRct.X + mainWinRct.Width)
            {
                winStartX = mainWinRct.X + mainWinRct.Width - winWid;
            }

            return new Rectangle(winStartX, winStartY, winWid, winHgt);
        }

        /// <summary>
        /// Timer expiry closes the popup, and CloseSymbolWindow stops the timer so it does not fire
        /// again.
        /// </summary>
        private void _symbolWindowTimer_Tick(object sender, EventArgs e)
        {
            CloseSymbolWindow();
        }

        /// <summary>
        /// Clears ForceHighlight, stops the timer, drops the popup and its highlights, and raises
        /// HideSymbolWindow in every case, even when no popup was open.
        /// </summary>
        private void CloseSymbolWindow()
        {
            ForceHighlight = false;

            if (_symbolWindowTimer != null)
            {
                _symbolWindowTimer.Stop();
            }

            if (_symbolWindow != null)
            {
                ClearHighlights();

                // cause a redraw
                _symbolWindow = null;
                Invalidate();
            }

            HideSymbolWindow?.Invoke(this, new SymbolWindowEventArgs() { atomId = _uniqueId });
        }

        /// <summary>
        /// Gives the chunk under the mouse its own mouse-up behaviour and returns whether it
        /// handled the click together with the chunk that was hit. While a selection exists it
        /// returns (false, null) without hit-testing.
        /// </summary>
        private async Task<(bool, ContentChunk)> DoChunkSpecificProcessing(MouseEventArgs e)
        {
            if (HasSelection())
            {
                // No.  Disabling processing when selection is made.
                return (false, null);
            }

            float offsetX, offsetY;
            var adjustedX = e.X + ContentXOffset;
            ContentChunk chunk;
            var pos = XYToPosition(adjustedX, e.Y, true, out chunk, out offsetX, out offsetY);

            if (chunk != null)
            {
                // Some types of chunks have their own mouse-up behavior...
                if (await ChunkHandleMouseUp(chunk, pos, e))
                {
                    return (true, chunk);
                }
            }
            return (false, chunk);
        }
        #region Speaking-related
        /// <summary>
        /// Speaks the word at the cursor and highlights it. With advance, the position past the
        /// next word is computed before speaking and becomes the cursor's destination after
        /// highlighting. An empty word calls finishedCallback at once so that callers waiting on it
        /// still continue.
        /// </summary>
        public void SpeakCurrentWord(bool advance, SoundFinishedCallback finishedCallback)
        {
            TextPosition nextPos = advance ? _textContent.MoveForwardWord(CurrentPosition) : null;
            string text = GetWordAtPosition(CurrentPosition, out var startPosition);

            if (!ValidateSpeakingParams(string.IsNullOrEmpty(text), finishedCallback))
            {
                return;
            }
            SpeakTextAndHighlight(text, startPosition, nextPos, finishedCallback);
        }

        /// <summary>
        /// Shared guard: when the condition is true, the callback (if any) runs immediately and
        /// false is returned, so a caller chaining speech is not left waiting for a sound that
        /// never plays.
        /// </summary>
        public bool ValidateSpeakingParams(bool invalid_condition, SoundFinishedCallback callback)
        {
            if (invalid_condition && callback != null)
            {
                callback();
            }
            return !invalid_condition;
        }

        /// <summary>
        /// Same pattern as SpeakCurrentWord, but for the sentence around the cursor; with advance,
        /// the cursor ends up at the start of the following sentence.
        /// </summary>
        public void SpeakSentence(bool advance, SoundFinishedCallback finishedCallback)
        {
            string text = GetSentenceAtPosition(CurrentPosition, out var sentenceStartPos);

            if (!ValidateSpeakingParams(string.IsNullOrEmpty(text), finishedCallback))
            {
                return;
            }

            SpeakTextAndHighlight(text, sentenceStartPos, advance ? _textContent.MoveForwardSentence(CurrentPosition) : null, finishedCallback);
        }

        /// <summary>
        /// Speaks the whole paragraph under the cursor, from its start position to its end
        /// position. With no paragraph, the callback fires and nothing is spoken.
        /// </summary>
        public void SpeakParagraph(bool advance, SoundFinishedCallback finishedCallback)
        {
            var para = _textContent.ParagraphFromPosition(CurrentPosition);

            if (!ValidateSpeakingParams(para == null, finishedCallback))
            {
                return;
            }
            var text = _textContent.GetText(para.StartPositionOf(), para.EndPositionOf());
            SpeakTextAndHighlight(text, para.StartPositionOf(), advance ? _textContent.MoveForwardParagraph(CurrentPosition) : null, finishedCallback);
        }

        /// <summary>
        /// Speaks the plain text of the selection with no highlighting and no cursor movement; with
        /// no selection, only the callback runs.
        /// </summary>
        public void SpeakSelection(SoundFinishedCallback finishedCallback)
        {
            if (!ValidateSpeakingParams(!HasSelection(), finishedCallback))
            {
                return;
            }

            string text = GetSelectedText(GetTextType.Plain, false, false, false);
            MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, text, false, null, finishedCallback);
        }

        /// <summary>
        /// Speaks the content's speaking text, highlighting from the start of the content. If
        /// speech starts and both ClearAfterSpeech and Autoprocessing are set, ClearNext is set as
        /// well.
        /// </summary>
        public void SpeakAll(SoundFinishedCallback finishedCallback)
        {
            string text = _textContent.GetSpeakingText(null, null);

            if (!ValidateSpeakingParams(string.IsNullOrEmpty(text), finishedCallback))
            {
                return;
            }

            if (SpeakTextAndHighlight(text, _textContent.StartPositionOf(), null, finishedCallback)
                && ClearAfterSpeech && Autoprocessing)
            {
                ClearNext = true;
            }
        }

        /// <summary>
        /// Core speaking routine; it returns false only for empty text. With highlighting Off, the
        /// text is simply spoken. Otherwise the selection is cleared, prediction is suspended, and
        /// a HighlightSession records where highlighting starts and where the cursor goes
        /// afterwards. The bookmark lambda captures that session and passes every TTS event on to
        /// HighlightCallback.
        /// </summary>
        private bool SpeakTextAndHighlight(string text, TextPosition startPos, TextPosition afterHighlightPos,
            TTSHighlightType hType,
            TTSRangeHighlightType highlightStyle1, Color highlightColor1,
            TTSRangeHighlightType highlightStyle2, Color highlightColor2,
            SoundFinishedCallback finishedCallback, bool restorePositionAfterHighlight = true)
        {
            if (!ValidateSpeakingParams(string.IsNullOrEmpty(text), finishedCallback))
            {
                return false;
            }
            if (hType == TTSHighlightType.Off)
            {
                MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, text, false, null, finishedCallback);
                // With no highlight callback to restore the cursor later, the move to
                // afterHighlightPos happens immediately, and only if it differs from the current
                // position.
                if (afterHighlightPos != null && afterHighlightPos != CurrentPosition)
                {
                    SafeMoveTo(false, afterHighlightPos);
                }
            }
            else
            {
                ClearSelection();

                // AfterHighlightPos falls back to the current cursor so the cursor returns there
                // once speech ends. When restorePositionAfterHighlight is false it stays null, and
                // CleanupAfterHighlight leaves the cursor alone.
                HighlightSession session = new HighlightSession
                {
                    StartPosition = startPos,
                    AfterHighlightPos = restorePositionAfterHighlight ? (afterHighlightPos ?? CurrentPosition) : null
                };

                // Prediction is suspended here and resumed in CleanupAfterHighlight when the Ended
                // bookmark arrives for this session.
                if (_mainWindow.ThePredictor != null)
                {
                    _mainWindow.ThePredictor.SuspendPrediction();
                }

                var highlightInfo = new TTSBookmarkInfo(
                    hType,
                    highlightStyle1,
                    highlightColor1,
                    highlightStyle2,
                    highlightColor2,
                    (type, bookmark, bookmarkInfo) =>
                    {
                        HighlightCallback(session, type, bookmarkInfo);
                    });

                MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, text, false, highlightInfo, finishedCallback);
            }
            return true;
        }

        /// <summary>
        /// Convenience overload that takes the highlight type, styles and colours from the user
        /// settings cache.
        /// </summary>
        private bool SpeakTextAndHighlight(string text, TextPosition startPos, TextPosition afterHighlightPos = null,
                    SoundFinishedCallback finishedCallback = null,
                    bool restorePositionAfterHighlight = true)
        {
            return SpeakTextAndHighlight(text, startPos, afterHighlightPos,
                AppMngr.SettingsCache.TextHighlightType,
                AppMngr.SettingsCache.TextHighlightStyle1, AppMngr.SettingsCache.TextHighlightColor1,
                AppMngr.SettingsCache.TextHighlightStyle2, AppMngr.SettingsCache.TextHighlightColor2,
                finishedCallback, restorePositionAfterHighlight);
        }

        /// <summary>
        /// MakePositionVisible returns a start line that shows pos, and the view is reset only when
        /// that line differs, so already-visible positions cause no scroll.
        /// </summary>
        private void ScrollToPosition(TextPosition pos)
        {
            TextLine newStartLine = MakePositionVisible(_startLine, pos);
            if (newStartLine != _startLine)
            {
                ResetStartLine(newStartLine);
            }
        }

        /// <summary>
        /// Drives word, sentence and symbol highlighting from TTS bookmarks. Started always
        /// reinitialises the session. A Word event from a session that is not active takes over the
        /// highlight, while an Ended from a non-active session is ignored so it cannot undo a newer
        /// one. Each Word event advances WordPos past the previous word, snaps it to a word start
        /// and highlights according to info.Type.
        /// </summary>
        private void HighlightCallback(HighlightSession session, TTSBookmarkCallbackType type, TTSBookmarkInfo info)
        {
            // if we have killed the session_textContent in
            // the meantime then bail out...
            if (_textContent == null)
            {
                return;
            }

            if (type == TTSBookmarkCallbackType.Started)
            {
                BeginHighlight(session);
                return;
            }

            if (_activeHighlight != session)
            {
                if (type == TTSBookmarkCallbackType.Ended)
                {
                    return;
                }

                BeginHighlight(session);
            }

            if (type == TTSBookmarkCallbackType.Word)
            {
                ClearHighlights();

                // WordEnd left by the previous event marks where the last word stopped, and the
                // search for the next word starts from the position after it. On the first Word
                // event WordEnd is null and WordPos is still the word at the session start.
                if (session.WordEnd != null)
                {
                    session.WordPos = _textContent.NextPosition(session.WordEnd);
                    session.WordEnd = null;
                }

                // When no next position exists, WordPos is null and this and later Word events
                // return without redrawing.
                if (session.WordPos == null)
                {
                    return;
                }

                session.WordPos = _textContent.MoveToStartOfWord(session.WordPos, true);
                TextPosition wordPos = session.WordPos;
                if (wordPos != null)
                {
                    if (info.Type == TTSHighlightType.Word)
                    {
                        var wordEnd = _textContent.FindWordEnd(wordPos, true);
                        if (wordEnd == null)
                        {
                            return;
                        }
                        session.WordEnd = wordEnd;
                        ScrollToPosition(wordPos);
                        AddToHighlights(wordPos, wordEnd, info.Style1, info.Color1);
                        session.WordEnd = _textContent.NextPosition(wordEnd);
                    }
                    else if (info.Type == TTSHighlightType.Sentence)
                    {
                        ScrollToPosition(wordPos);
                        TextPosition sentenceStart, sentenceEnd;
                        // Sentence mode highlights the whole sentence containing the word but
                        // still records the word end, so the next event moves on to the following
                        // word.
                        _textContent.SentenceBoundaryFromPosition(wordPos, out sentenceStart, out sentenceEnd);
                        AddToHighlights(sentenceStart, sentenceEnd, info.Style1, info.Color1);

                        var wordEnd = _textContent.FindWordEnd(wordPos, true);
                        session.WordEnd = wordEnd;
                    }
                    else if (info.Type == TTSHighlightType.WordAndSentence)
                    {
                        ScrollToPosition(wordPos);
                        TextPosition sentenceStart, sentenceEnd;
                        _textContent.SentenceBoundaryFromPosition(wordPos, out sentenceStart, out sentenceEnd);
                        // Combined mode adds the sentence with Style2/Color2 and then the word
                        // with Style1/Color1; each range is skipped when its bounds are missing.
                        if (sentenceStart != null && sentenceEnd != null)
                        {
                            AddToHighlights(sentenceStart, sentenceEnd, info.Style2, info.Color2);
                        }

                        var wordEnd = _textContent.FindWordEnd(wordPos, true);
                        session.WordEnd = wordEnd;
                        if (wordEnd != null)
                        {
                            AddToHighlights(wordPos, wordEnd, info.Style1, info.Color1);
                        }

                    }
                    else if (info.Type == TTSHighlightType.Symbol)
                    {
                        // Symbol mode flags a symbol button instead of adding text ranges. The
                        // previous button is unflagged when the word moves to a different chunk,
                        // and a position that is not a button leaves no symbol flagged.
                        var sbc = _textContent.ChunkFromPosition(wordPos) as SymButtonChunk;
                        if (session.SymbolChunk != null && session.SymbolChunk != sbc)
                        {
                            session.SymbolChunk.HighlightSymbol = false;
                        }

                        session.SymbolChunk = sbc;
                        if (session.SymbolChunk != null)
                        {
                            session.SymbolChunk.HighlightSymbol = true;
                        }

                        var wordEnd = _textContent.FindWordEnd(wordPos, true);
                        session.WordEnd = wordEnd;
                        if (wordEnd != null)
                        {
                            ScrollToPosition(wordPos);
                        }
                    }
                }

                // ForceHighlight is set and a redraw requested after every Word event that gets
                // this far, even when no range was added.
                ForceHighlight = true;
                Invalidate();
            }
            else if (type == TTSBookmarkCallbackType.Ended)
            {
                // Only the active session reaches this point, because a stale Ended returned
                // earlier.
                ClearSymbolHighlight(session);
                _activeHighlight = null;
                CleanupAfterHighlight(session);
            }
        }
        /// <summary>
        /// Makes session the active one, unflagging any symbol left by a different active session,
        /// and rewinds it to the start of the word at StartPosition with no word end or symbol
        /// chunk yet.
        /// </summary>
        private void BeginHighlight(HighlightSession session)
        {
            if (_activeHighlight != null && _activeHighlight != session)
            {
                ClearSymbolHighlight(_activeHighlight);
            }
            _activeHighlight = session;
            session.WordPos = _textContent.MoveToStartOfWord(session.StartPosition, true);
            session.WordEnd = null;
            session.SymbolChunk = null;
        }

        private static void ClearSymbolHighlight(HighlightSession session)
        {
            if (session.SymbolChunk != null)
            {
                session.SymbolChunk.HighlightSymbol = false;
                session.SymbolChunk = null;
            }
        }

        /// <summary>
        /// Ends a highlight session: drops the highlight list, moves the cursor to
        /// AfterHighlightPos once and clears it, resumes prediction and refreshes predictors.
        /// Nothing happens if the text content is gone.
        /// </summary>
        private void CleanupAfterHighlight(HighlightSession session)
        {
            // Also, if the text or something has changed...
            // then don't bother continuing any of this...
            if (_textContent == null)
            {
                return;
            }

            // _highlights becomes null here, so ClearHighlights must run before AddToHighlights is
            // used again.
            _highlights = null;
            ForceHighlight = false;
            if (session.AfterHighlightPos != null)
            {
                ClearSelection();
                MoveTo(session.AfterHighlightPos);
                session.AfterHighlightPos = null;
            }

            if (_mainWindow.ThePredictor != null)
            {
                _mainWindow.ThePredictor.ResumePrediction();
            }

            UpdatePredictors();
            Invalidate();
        }
        #endregion

        #region Highlight-related

        /// <summary>
        /// Creates the list when it is null and empties it otherwise. AddToHighlights depends on
        /// this having run, because it never creates the list itself.
        /// </summary>
        public void ClearHighlights()
        {
            if (_highlights == null)
            {
                _highlights = new List<TextHighlightRange>();
            }
            else
            {
                _highlights.Clear();
            }

        }

        public void AddToHighlights(TextPosition startPos, TextPosition endPos, TTSRangeHighlightType hiType, Color color)
        {
            _highlights.Add(new TextHighlightRange(hiType, startPos, endPos, color));
        }
        #endregion

        #region Chunk Handlers
        /// <summary>
        /// A mouse-down on a slot or slot button moves the cursor onto it and reports the event as
        /// handled; other chunks return false.
        /// </summary>
        private bool ChunkHandleMouseDown(ContentChunk chunk, TextPosition pos, MouseEventArgs e)
        {
            var slotChunk = chunk as SlotButtonChunk;
            if (null != slotChunk || chunk is SlotChunk)
            {
                SafeMoveTo(false, pos);
                return true;
            }

            return false;
        }

        private bool ChunkHandleMouseDrag(ContentChunk chunk, TextPosition pos, MouseEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Chunk-specific mouse-up handling. A speech-style chunk opens the style editor and always
        /// consumes the click; on OK its style is reset, or the chunk is deleted when the new style
        /// sets nothing. Outside real design mode, spell suggestions decide for clicks on text, and
        /// a resizable chunk is then selected for resizing.
        /// </summary>
        private async Task<bool> ChunkHandleMouseUp(ContentChunk chunk, TextPosition pos, MouseEventArgs e)
        {
            if (chunk is SpeechStyleChunk)
            {
                ClearNext = false;

                var spChunk = chunk as SpeechStyleChunk;
                using (var sse = AppMngr.GetSystemDialog<ISpeechStyleEditor>(_mainWindow))
                {
                    sse.InitializeDialog(spChunk.TheSpeechStyle);
                    // AllowEndEditInPlace is off while the dialog is open and switched back on
                    // when it returns, whatever the result.
                    AllowEndEditInPlace = false;
                    DialogReturn result = await sse.ShowDlg();
                    AllowEndEditInPlace = true;
                    if (result == DialogReturn.Ok)
                    {
                        SpeechStyle ss = sse.CurrentStyle;
                        if (!ss.AnyStyles())
                            ss = null;
                        Paragraph paragraph = null;
                        int offset = 0;
                        if (ss != null)
                        {
                            // The cursor is saved as paragraph and offset before the styles are
                            // reset, and rebuilt afterwards with ParaOffsetToPosition; it is only
                            // needed when a style remains.
                            _textContent.PositionToParaOffset(CurrentPosition, out paragraph, out offset);
                        }

                        _textContent.ResetSpeechStyles(chunk, chunk.TheSpeechStyle, ss);

                        // if reset given no style - we should delete the
                        // new speechstyle chunk (which no longer has any style)
                        if (ss == null)
                        {
                            // Selecting from pos to the next position and deleting removes the
                            // style chunk that was clicked.
                            Select(pos, _textContent.NextPosition(pos));
                            DeleteSelection();
                        }
                        else
                        {
                            // With the deletion of the original chunk, the current position may 
                            // potentially change.
                            SetCurrentPosition(TextContent.ParaOffsetToPosition(paragraph, offset));

                            // Now make sure we are pointed at an OK part of the content...
                            _startLine = MakePositionVisible(_startLine, CurrentPosition);
                            ResetStartLine(_startLine);

                            Invalidate();
                            MarkAsModified();
                        }
                    }
                }
                return true;
            }

            // ProcessMisspelling's result decides whether the click counts as handled; false lets
            // the caller fall back to its default response.
            if (!(ReallyInDesignMode()) && DoSpellSuggestions() && chunk is TextChunk)
            {
                return await ProcessMisspelling(pos);
            }

            if (this.CanResizeChunk(chunk))
            {
                SelectResizeChunk(chunk);
                return true;
            }

            return false;
        }

        private bool CanResizeChunk(ContentChunk chunk)
        {
            return false;
        }

        /// <summary>
        /// Moves the cursor to the chunk's start and marks it as the resize chunk; EndResizing
        /// later completes the resize.
        /// </summary>
        private void SelectResizeChunk(ContentChunk chunk)
        {
            TextPosition pos = new TextPosition(chunk, 0);
            SafeMoveTo(false, pos);

            _textContent.SetResizeChunk(chunk);
            Invalidate();
        }

        /// <summary>
        /// On a symbol button whose text is not blank, offers the symbol choices for that text in
        /// the symbolate editor and, on OK, replaces the button with the chosen label and symbol.
        /// Returns true whenever the editor was shown, even if it was cancelled. Returns false for
        /// other chunks, blank buttons, or when no symbols are available.
        /// </summary>
        private async Task<bool> ChunkHandleRightClick(ContentChunk chunk, TextPosition pos, MouseEventArgs e)
        {
            var symbolatePrefs = LWDataManager.EffectiveSymbolatePrefs;
            SymButtonChunk sbChunk = chunk as SymButtonChunk;
            if (sbChunk != null)
            {
                // The null-conditional Trim combined with IsNullOrEmpty treats null, empty and
                // whitespace-only text the same way.
                if (!string.IsNullOrEmpty(sbChunk.UnicodeText.Text?.Trim()))
                {
                    var symList = LWDataManager.GetSymbolRefListForSymbolate(sbChunk.UnicodeText.Text, sbChunk.SymbolRef, MainWindow.MediaManager);
                    if (symList == null || symList.Count == 0)
                    {
                        return false;
                    }

                    var (OKed, newText, newSymbolRef, newSymList) = await EditSymbolateButton(sbChunk.UnicodeText.Text, symList);

                    if (OKed)
                    {
                        if (!string.IsNullOrEmpty(newText))
                        {
                            var idList = new List<string>();
                            foreach (var smRef in newSymList)
                            {
                                idList.Add(smRef.Identifier);
                            }
                        }

                        // The replacement runs whenever the editor is confirmed, including when
                        // newText is empty.
                        ReplaceSymButtonChunk(sbChunk, newText, newSymbolRef);
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces a symbol button by selecting from its start to the start of the next chunk and
        /// inserting a new button over that selection, between PreMsgWndInsert and
        /// PostMsgWndInsert. A named marker placed at the next chunk is read back after the insert
        /// to put the cursor there, if it is found. A button with no following chunk is left
        /// unchanged.
        /// </summary>
        private void ReplaceSymButtonChunk(SymButtonChunk sbChunk, string newLabel, SymbolReference newSymbolRef)
        {
            var sbpos = new TextPosition(sbChunk, 0);
            ContentChunk nextChunk = _textContent.NextChunk(sbChunk);
            if (nextChunk != null)
            {
                var nextPosition = new TextPosition(nextChunk, 0);
                _textContent.EmbedPositionMarker(nextPosition, "SymbolReplace");
                _mainWindow.PreMsgWndInsert(this, "");
                Select(sbpos, nextPosition);
                // A symbol reference without a valid symbol becomes null before the button is
                // inserted.
                if (newSymbolRef != null && !newSymbolRef.HasValidSymbol)
                {
                    newSymbolRef = null;
                }
                InsertButton(newLabel, newSymbolRef, null, null);
                var pos = _textContent.ExtractPositionMarker("SymbolReplace");
                if (pos != null)
                {
                    SafeMoveTo(false, pos);
                }

                _mainWindow.PostMsgWndInsert(this, false, false);
            }
        }

        /// <summary>
        /// A button qualifies when some character of its text is a word character or its first char
        /// is a digit; a null chunk or empty text fails.
        /// </summary>
        private bool IsGoodSymButton(SymButtonChunk chunk)
        {
            if (chunk == null || string.IsNullOrEmpty(chunk.UnicodeText?.Text)) return false;

            for (int i = 0; i < chunk.UnicodeText.Length; i++)
            {
                string s = chunk.CharacterAt(i);
                if (!string.IsNullOrEmpty(s))
                {
                    if (IsWordCharacter(s) || char.IsDigit(s, 0))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for a qualifying symbol button at the cursor and, failing that, at the position
        /// before it, which covers a cursor sitting just after the button. Returns null when
        /// neither qualifies or there is no previous position.
        /// </summary>
        private SymButtonChunk SymbolButtonAtPosition()
        {
            SymButtonChunk sbc = _textContent.ChunkFromPosition(CurrentPosition) as SymButtonChunk;
            if (IsGoodSymButton(sbc))
            {
                return sbc;
            }

            // maybe we clicked the ending position ?
            TextPosition prevPos = _textContent.PrevPosition(CurrentPosition);
            if (prevPos == null)
            {
                return null;
            }

            sbc = _textContent.ChunkFromPosition(prevPos) as SymButtonChunk;
            if (IsGoodSymButton(sbc))
            {
                return sbc;
            }
            return null;
        }

        #endregion
    }
}
