/*
 * Snapshots, swaps and restores the message window's content, and keeps its symbol buttons,
 * spelling marks, capitalisation and word prediction in step with the text. Cursor and selection
 * are stored as paragraph index plus offset and are resolved back to positions only after the
 * markup has been reinserted. ExecuteCode and Resymbolate rebuild content in place and keep the
 * cursor by embedding a named marker before the rebuild and extracting it afterwards.
 * ResolveEmbeddedSlots turns slot markup into both display markup and spoken text in three passes.
 * Prediction requests run through FireAndForget, so the editor never waits on them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Timers;
using Brevity;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using PelteMex.Themes;

namespace PelteMex.Atom
{
    public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>, IOnScreenKeyboardInput
    {
		public static string XmlNode_Object = "messageWindow";

		/// <summary>
		/// Raised at the end of ToggleChatMode, after InChatMode has flipped, so handlers read the
		/// new mode.
		/// </summary>
		public event EventHandler OnChatModeChanged;

		/// <summary>
		/// Swaps between the normal document and an empty chat area. Entering chat mode stashes the
		/// whole document as markup, plus the cursor as paragraph index and offset, then clears.
		/// Leaving it clears the chat text and reinserts the stash. The flag flips only after the
		/// branch has run, so each branch sees the mode being left.
		/// </summary>
		public void ToggleChatMode()
		{
			if (InChatMode)
			{
				Clear();
				if (ChatSavedContent != null)
				{
					// SuppressSpeech is raised only while the stored markup is reinserted and is
					// dropped before the cursor moves.
					SuppressSpeech = true;
					InsertText(ChatSavedContent);
					SuppressSpeech = false;
					// The cursor is placed after insertion because the saved paragraph index is
					// resolved against the rebuilt content. If no position resolves, the cursor
					// stays where InsertText left it.
					MoveToParaOffset(ChatParaIndex, ChatParaOffset);
				}
			}
			else
			{
				// The cursor is kept as index and offset rather than as a TextPosition, so that it
				// can be resolved against the content that InsertText rebuilds after Clear.
				ChatSavedContent = GetText(GetTextType.DocumentMarkup, true, true, true);

				PositionToParaOffset(CurrentPosition, out int paraIdx, out int offset);
				ChatParaIndex = paraIdx;
				ChatParaOffset = offset;
	
				Clear();
			}

			InChatMode = !InChatMode;

			OnChatModeChanged?.Invoke(this, System.EventArgs.Empty);

			// The undo history described the content that was just swapped out, so it is dropped
			// after every toggle.
			ClearUndo();
		}


        /// <summary>
        /// Captures text, cursor, selection, chat stash, clipboard, undo stack and flags so that
        /// SetState or SetStateForCopy can rebuild an equivalent window later.
        /// </summary>
        public MessageWindowState GetState()
		{
			MessageWindowState state = new MessageWindowState();
			
			state.Content = GetText(GetTextType.DocumentMarkup, true, true, true);

			PositionToParaOffset(CurrentPosition, out int paraIdx, out int offset);
			state.CurrentPara = paraIdx;
			state.CurrentParaOffset = offset;

			// With no selection both paragraph indexes are set to -1 and the offsets keep their
			// defaults; SetSelectionFromState treats any negative index as "no selection".
			if (!HasSelection())
			{
				state.StartSelPara = -1;
				state.EndSelPara = -1;
			}
			else
			{
				PositionToParaOffset(_selectionStart, out paraIdx, out offset);
				state.StartSelPara = paraIdx;
				state.StartSelParaOffset = offset;

				PositionToParaOffset(_selectionEnd, out paraIdx, out offset);
				state.EndSelPara = paraIdx;
				state.EndSelParaOffset = offset;
			}

			state.InChatMode = InChatMode;
			state.ChatSavedContent = ChatSavedContent;
			state.ChatParaIndex = ChatParaIndex;
			state.ChatParaOffset = ChatParaOffset;

			state.ClearNext = ClearNext;
			state.IsModified = IsModified;
			state.Filename = Filename;
			state.ClipboardMarkup = _clipboardMarkup;
			state.LastSystemClipboard = _lastSystemClipboard;
			state.UndoStack = _undoStack.CreateCopy(this);
			state.IsSelecting = _isSelecting;

			return state;
		}

		/// <summary>
		/// Clears the window, reinserts the saved markup, places the cursor, restores the
		/// selection, and only then copies the stored fields. Because SetStateVariables runs last,
		/// fields such as the modified flag and the undo stack end up as saved even if the
		/// reinsertion changed them. With null Content the window stays empty and only the fields
		/// are restored.
		/// </summary>
		public void SetState(MessageWindowState state)
		{
			Clear();

			if (state.Content != null)
			{
				SuppressSpeech = true;

				InsertText(state.Content);

				SuppressSpeech = false;

				MoveToParaOffset(state.CurrentPara, state.CurrentParaOffset);

				SetSelectionFromState(state);
			}

			SetStateVariables(state);
		}

		public virtual bool GetsOrSetsState()
		{
			// True only in design edit mode while _saveInPlayMode is off.
			return (EditMode == MessageWindowEditMode.DesignMode && !_saveInPlayMode);
		}



		/// <summary>
		/// Variant of SetState that builds fresh text content and inserts into _textContent
		/// directly, rather than through the window's InsertText and speech flag. The canFit result
		/// is ignored, and the cursor goes through SetPositionFromParaOffset, which checks the
		/// paragraph for null.
		/// </summary>
		private void SetStateForCopy(MessageWindowState state)
		{
			InitializeTextContent();

			if (state.Content != null)
			{
				bool canFit;
				_textContent.InsertText(state.Content, null, out canFit);
				SetPositionFromParaOffset(state.CurrentPara, state.CurrentParaOffset);

				SetSelectionFromState(state);
			}

			SetStateVariables(state);
		}


		private void SetSelectionFromState(MessageWindowState state)
		{
			// A negative start or end index means no selection was saved. Each later lookup that
			// fails also returns early, so a selection is either restored whole or not at all.
			if (state.StartSelPara < 0 || state.EndSelPara < 0)
			{
				return;
			}


			// setup the selection
			Paragraph startPara = _textContent.NthParagraph(state.StartSelPara);
			if (startPara == null)
			{
				return;
			}
			TextPosition startSelPos = TextContent.ParaOffsetToPosition(startPara, state.StartSelParaOffset);
			if (startSelPos == null)
			{
				return;
			}

			Paragraph endPara = _textContent.NthParagraph(state.EndSelPara);
			if (endPara == null)
			{
				return;
			}
			TextPosition endSelPos = TextContent.ParaOffsetToPosition(endPara, state.EndSelParaOffset);
			if (endSelPos == null)
			{
				return;
			}

			SetSelection(startSelPos, endSelPos, true);
		
		}

		/// <summary>
		/// Copies the non-content fields back. The undo stack is taken through CreateCopy bound to
		/// this window, as GetState does in the other direction.
		/// </summary>
		private void SetStateVariables(MessageWindowState state)
		{
			InChatMode = state.InChatMode;
			ChatSavedContent = state.ChatSavedContent;
			ChatParaIndex = state.ChatParaIndex;
			ChatParaOffset = state.ChatParaOffset;

			ClearNext = state.ClearNext;
			_isModified = state.IsModified;
			Filename = state.Filename;
			_clipboardMarkup = state.ClipboardMarkup;
			_lastSystemClipboard = state.LastSystemClipboard;

			_undoStack = state.UndoStack.CreateCopy(this);

			_isSelecting = state.IsSelecting;
		}		

		private void MoveToParaOffset(int paraIdx, int offset)
		{
			// Moves only when the paragraph and offset resolve to a position; otherwise the cursor
			// is left alone.
			TextPosition pos = TextContent.ParaOffsetToPosition(_textContent.NthParagraph(paraIdx), offset);

			if (pos != null)
			{
				SafeMoveTo(false, pos);
			}
		}
		

		/// <summary>
		/// Unlike MoveToParaOffset, this checks the paragraph for null before resolving the offset,
		/// and it moves with SafeMoveToPosition.
		/// </summary>
		private void SetPositionFromParaOffset(int paraIdx, int offset)
		{
			Paragraph para = _textContent.NthParagraph(paraIdx);

			if (para != null)
			{
				TextPosition pos = TextContent.ParaOffsetToPosition(para, offset);
				if (pos != null)
				{
					SafeMoveToPosition(pos, out bool canFit);
				}
			}
		}


		private void PositionToParaOffset(TextPosition pos, out int paraIdx, out int offset)
		{
			// With no text content both outputs are 0, so GetState on an empty window records the
			// cursor as paragraph 0, offset 0.
			if (_textContent == null)
			{
				paraIdx = 0;
				offset = 0;
			}
			else
			{
				Paragraph para;
				_textContent.PositionToParaOffset(pos, out para, out offset);
				// The index comes from pos.ParaIdx, not from the paragraph that _textContent
				// returns; a null position maps to paragraph 0.
				paraIdx = (pos == null) ? 0 : pos.ParaIdx;
			}
		}


		/// <summary>
		/// Cycles the symbol button at the cursor to the next or previous alternative symbol for
		/// its text, wrapping around. With three alternatives and the current one at index 2,
		/// forward gives 0; backward from index 0 gives 2. If the current symbol is not in the
		/// list, newIndex stays 0 and the first alternative is used.
		/// </summary>
		private void ToggleSymButton(bool isForward)
		{
			SymButtonChunk symChunk = SymbolButtonAtPosition();
			if (symChunk == null)
			{
				return;
			}

			SymbolReference currentRef = symChunk.SymbolRef;
			List<SymbolReference> symbolRefs = LWDataManager.GetSymbolRefListForSymbolate(symChunk.UnicodeText.Text, currentRef, this.MainWindow.MediaManager);
			if (symbolRefs == null || symbolRefs.Count == 0)
			{
				return;
			}

			int newIndex = 0;
			int index = 0;
			foreach (SymbolReference symRef in symbolRefs)
			{
				if (SymbolIsSame(symRef, currentRef))
				{
					if (isForward)
					{
						newIndex = (index == symbolRefs.Count - 1) ? 0 : index + 1;
					}
					else
					{
						newIndex = (index == 0) ? symbolRefs.Count - 1 : index - 1;
					}
					break;
				}
				index++;
			}

			// The chunk is replaced only when the chosen symbol differs, so a one-entry list whose
			// entry is the current symbol changes nothing.
			if (!SymbolIsSame(symbolRefs[newIndex], currentRef))
			{
				ReplaceSymButtonChunk(symChunk, symChunk.UnicodeText.Text, symbolRefs[newIndex]);
			}
		}


		private bool SymbolIsSame(SymbolReference symbolRef1, SymbolReference symbolRef2)
		{
			// Null references and null identifiers both fall back to the same value, so two
			// missing symbols compare equal. Identifiers are matched ordinally, ignoring case.
			string id1 = symbolRef1?.Identifier ?? "";
			string id2 = symbolRef2?.Identifier ?? "";
			return string.Equals(id1, id2, StringComparison.OrdinalIgnoreCase);
		}


		private async Task<(bool, string, SymbolReference, List<SymbolReference>)> EditSymbolateButton(string label, List<SymbolReference> symbolRefList)
		{
			// Outside Use mode the symbol query dialog opens. AllowEndEditInPlace is held false
			// while it is awaited and reset afterwards.
			if (Mode != ApplicationMode.Use)
			{
				AllowEndEditInPlace = false;
				var result = await _mainWindow.AppMngr.AppUI.QuerySymbol(label, this.MainWindow.MediaManager);
				AllowEndEditInPlace = true;

				if (result.Result != PelteMex.AppManager.QueryResult.Cancel)
				{
					// The success tuple echoes the label and list unchanged and carries only the
					// newly picked symbol. Use mode and a cancelled query both give false with
					// null values.
					return (true, label, result.SymbolRef, symbolRefList);
				}
			}

			return (false, null, null, null);
		}


		/// <summary>
		/// Expands slot markup into display markup and, in parallel, into plain text for speech.
		/// First, slot buttons are turned back into plain slots. Next, paragraph tags are
		/// flattened. Then text runs and slot tags are taken alternately. Text runs are wrapped as
		/// symbol buttons using symbolRef unless symbols are off or the run holds only spaces and
		/// punctuation. Each slot gets a fresh value, and when symbols are on, its own
		/// best-matching symbol.
		/// </summary>
		public static string ResolveEmbeddedSlots(MainWindow mainWindow, string text, SymbolReference symbolRef, bool noSyms, 
													out string textToSpeak)
		{
			textToSpeak = "";
			if (text == null)
			{
				return "";
			}

			text = SubstituteForSlotButtons(mainWindow, text);

			text = DefeatureParagraphTags(text);

			string res = "";
			// Set after a text run has been wrapped as a symbol button, so the next text run is
			// preceded by a space in the spoken text.
			bool addExtraSpace = false;
			do
			{
				// Pick up any text at the beginning
				//
				string str;
				// The loop relies on ConsumeUpToTag advancing text and leaving it non-null only
				// while a slot tag follows; text becoming null ends the do/while.
				str = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.Slot, false, ref text);
				if (str != null && str.Length > 0)
				{
					if (addExtraSpace == true)
					{
						textToSpeak += " ";
					}

					textToSpeak += str;
					addExtraSpace = false;

					if (symbolRef == null || noSyms || DontAddSymbolToText(str))
					{
						res += str;
					}
					else
					{
						res +=	SymButtonChunk.EncodeMarkup(str, symbolRef);
						addExtraSpace = true;
					}
				}

				// Look for any slots in the text
				//
				if (text != null)
				{
					TextMarkupTag tag = TextMarkupTag.ParseOne(ref text);
					// A null value from GetNewSlotValue falls back to the value stored in the tag.
					// Every slot value is followed by a space in textToSpeak.
					string slotVal = GetNewSlotValue(mainWindow, tag.SlotName, tag.StringValue, out SymbolReference symRef);
					if (slotVal == null)
						slotVal = tag.StringValue;

					textToSpeak += slotVal + " ";

					if (symbolRef == null || noSyms)
					{
						res += SlotChunk.EncodeMarkup(tag.SlotName, slotVal);
					}
					else
					{
						MessageWindow msgWnd = mainWindow.MsgWnd;
						// The media manager is passed to the symbol lookup only while the main
						// message window is in Use mode; otherwise null is passed.
						ProjectSys.MpsMediaCacheManager manager =
							(msgWnd != null && msgWnd.Mode == ApplicationMode.Use) ?
							mainWindow.MediaManager : null;
						// When no message window exists, the lookup ignores the SymbolateWhat and
						// SymbolateWords settings.
						SymbolReference slotValSymbolRef =
							msgWnd != null ?
							LWDataManager.GetBestSymbolRef(slotVal, msgWnd.SymbolateWhat, msgWnd.SymbolateWords, manager) :
							LWDataManager.GetBestSymbolRef(slotVal, manager);

						if (slotValSymbolRef != null)
						{
							res += SlotButtonChunk.EncodeMarkup(slotVal, slotValSymbolRef, SymbolButtonHeight, tag.SlotName, slotVal);
						}
						else
						{
							res += SlotChunk.EncodeMarkup(tag.SlotName, slotVal);
						}
					}
				}
			} while (text != null);

			return res;
		}


		/// <summary>
		/// True for null, empty, or text made only of whitespace and punctuation: ", " gives true,
		/// but "a." gives false because 'a' is neither.
		/// </summary>
		private static bool DontAddSymbolToText(string text)
		{
			if (text == null || text.Length == 0)
			{
				return true;
			}

			for (int i = 0; i < text.Length; i++)
			{
				if (!char.IsWhiteSpace(text[i]) && !char.IsPunctuation(text[i]))
				{
					return false;
				}
			}

			return true;
		}


		/// <summary>
		/// Replaces every paragraph tag with the fixed "{:p}" token and drops the tag itself
		/// through SkipPastTag, keeping the text between tags unchanged.
		/// </summary>
		private static string DefeatureParagraphTags(string text)
		{
			string res = "";
			do
			{
				// Pick up any text at the beginning
				//
				string str;
				str = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.Paragraph, false, ref text);
				if (str != null && str.Length > 0)
				{
					res += str;
				}

				// Look for any paragraph tags in the text
				//
				if (text != null)
				{
					res += "{:p}";
					text = TextMarkupTag.SkipPastTag(text);
				}
			} while (text != null);

			return res;
		}


		/// <summary>
		/// Rewrites each slot-button tag as plain slot markup with the same name and value, so the
		/// slot pass in ResolveEmbeddedSlots resolves it again like any other slot.
		/// </summary>
		private static string SubstituteForSlotButtons(MainWindow mainWindow, string text)
		{
			string res = "";
			
			do
			{
				// Pick up any text at the beginning
				//
				string str;
				str = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.SlotButton, false, ref text);
				if (str != null && str.Length > 0)
				{
					res += str;
				}

				// Look for any slot buttons in the text
				//
				if (text != null)
				{
					TextMarkupTag tag = TextMarkupTag.ParseOne(ref text);
					res += SlotChunk.EncodeMarkup(tag.SlotName, tag.StringValue);
				}
			} while (text != null);

			return res;
		}



		public override void RecomputeCode()
		{
			ExecuteCode();
		}

		public void ExecuteCode()
		{
			// Runs only when the content holds code. The cursor is embedded as a marker before
			// execution because the rewrite can invalidate the old position; if the marker does
			// not come back, the old position is kept.
			if (_textContent != null)
			{
				if (_textContent.HasCode())
				{
					ValidateCachedPositions();
					_textContent.EmbedPositionMarker(_currentPosition, "ResizeCurPosition");

					_textContent.ExecuteCode(out bool _);

					CurrentPosition = _textContent.ExtractPositionMarker("ResizeCurPosition") ?? CurrentPosition;

					// After execution the view is re-anchored so that the cursor stays on a
					// displayed line.
					_startLine = MakePositionVisible(null, _currentPosition);
					ResetStartLine(_startLine);

					Invalidate();
				}
			}
		}


		//=============================================================================
		#region Spell Checking

		private void UpdateSpelling(MsgWndActionType action, TextPosition prevPos = null)
		{
			// Mode None empties the list of misspellings and stops there. Edits, undo/redo and
			// refresh recheck the displayed lines. A move checks only the word that was left.
			// Selection changes do nothing.
			if (SpellMode == MessageWindowSpellMode.None)
			{
				if (_misspellings != null)
				{
					_misspellings.Clear();
				}
				return;
			}

			switch (action)
			{
				case MsgWndActionType.Clear:
					_misspellings.Clear();
					Invalidate();
					break;

				case MsgWndActionType.Delete:
				case MsgWndActionType.InsertText:
				case MsgWndActionType.UndoRedo:
				case MsgWndActionType.Refresh:
					// Null bounds make ReevaluateSpellingFrom drop every range and rescan from the
					// first displayed line to the end of the last.
					ReevaluateSpellingFrom(null, null);
					break;

				case MsgWndActionType.Move:
					EvaluateSpellingAfterMove(prevPos);
					break;

				case MsgWndActionType.ClearSelection:
				case MsgWndActionType.SetSelection:
				case MsgWndActionType.ExtendSelection:
				default:
					break;
			}
		}

		/// <summary>
		/// If endPos is null, checking runs to the end of the last displayed line.
		/// </summary>
		private void ReevaluateSpellingFrom(TextPosition startPos, TextPosition endPos)
		{
			bool changed = false;


			// Get rid of any old ranges
			//
			TextPosition startPosOnLine = _startLine.StartPositionOf();
			if (startPos != null && startPos >= startPosOnLine)
			{
				int index = 0;
				while (index < _misspellings.Count)
				{
					if (_misspellings[index].EndPos >= startPos)
					{
						_misspellings.RemoveAt(index);
						changed = true;
					}
					else
					{
						index++;
					}
				}
			}
			else
			{
				if (_misspellings.Count > 0)
				{
					_misspellings.Clear();
					changed = true;
				}

				startPos = new TextPosition(startPosOnLine);
			}

			if (endPos == null)
			{
				endPos = _endLine.EndPositionOf();
			}

			// The scan backs up to the start of a word. It then moves word by word: FindWordEnd
			// gives the word's last character, NextPosition steps past it, and MoveToStartOfWord
			// finds the next word. Any null result ends the scan.
			startPos = _textContent.MoveToStartOfWord(startPos, false);

			while (startPos != null && startPos < endPos)
			{
				TextPosition wordPos = _textContent.FindWordEnd(startPos, false);

				if (wordPos != null)
				{
					if (CheckForMisspelling(startPos, wordPos))
					{
						changed = true;
					}
				}
				else
				{
					break;
				}

				startPos = _textContent.NextPosition(wordPos);
				if (startPos == null)
				{
					break;
				}

				startPos = _textContent.MoveToStartOfWord(startPos, false);
				if (startPos == null)
				{
					break;
				}
			}

			// Repaints only when a range was removed or added.
			if (changed)
			{
				Invalidate();
			}
		}

		private bool CheckForMisspelling(TextPosition startPos, TextPosition endWordPos)
		{
			// Use "NextPosition(endWordPos)" rather than "endWordPos" since endWordPos is the last character
			// of the word and not past it.
			//
			if (_textContent.NextPosition(endWordPos) != CurrentPosition && _textContent.ChunkFromPosition(startPos) is TextChunk)
			{
				string text = GetText(startPos, endWordPos, GetTextType.Plain, false, false, false);

				// When SpellCheck is null, the comparison is not true, so the word is recorded as
				// misspelled.
				if (!(LWDataManager.SpellCheck?.CheckWord(LWDataManager.ActiveLemmaBoss, text) == true))
				{
					_misspellings.Add(new TextRange(startPos, _textContent.NextPosition(endWordPos)));
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// If we are still in the same word as we were before the move, then do nothing.
		/// Otherwise...
		/// </summary>
		private void EvaluateSpellingAfterMove(TextPosition prevPos)
		{
			foreach (TextRange range in _misspellings)
			{
				// Both bounds are inclusive, so a cursor that was just past a marked word still
				// counts as inside it.
				if (range.StartPos <= prevPos &&
					range.EndPos >= prevPos)
				{
					// we are still in the same word (or a word from the previous highlight),
					// nothing more to do. We could be in a correctly spelled word, or a misspelling,
					// that doesn't matter to us.
					//
					return;
				}
			}

			// We have left the last word of the previous highlight (if there ever was one),
			// We just need to check of the word we finished is incorrectly spelled
			//
			if (_textContent.FindWordAtPosition(prevPos, false, out TextPosition startPos, out TextPosition endWordPos))
			{
				if (CheckForMisspelling(startPos, endWordPos))
				{
					Invalidate();
				}
			}
		}

		private async Task<bool> ProcessMisspelling(TextPosition pos)
		{
			// Returns true whenever pos lies in a recorded range, even if the recheck now finds
			// the word correct. Only a word that still fails is selected.
			string word = FindMisspelling(pos, out TextPosition startPos, out TextPosition endPos);
			if (word != null)
			{
				List<string> suggestions = null;
				if (LWDataManager.SpellCheck?.CheckWordAndSuggest(LWDataManager.ActiveLemmaBoss, word, out suggestions) != true)
				{
					ClearNext = false;
					// FindMisspelling returns the last character of the word, so the end is
					// stepped forward again to select the whole word.
					endPos = _textContent.NextPosition(endPos);
					Select(startPos, endPos);

					GetSentenceAtPosition(startPos, out TextPosition sentenceStart);
				}
				return true;
			}

			return false;
		}

		private string FindMisspelling(TextPosition pos, out TextPosition startPos, out TextPosition endPos)
		{
			foreach (TextRange range in _misspellings)
			{
				// The first range that contains pos wins. The stored end is exclusive, so
				// PrevPosition turns it back into the word's last character for GetText.
				if (pos >= range.StartPos && pos <= range.EndPos)
				{
					startPos = range.StartPos;
					endPos = _textContent.PrevPosition(range.EndPos);
					return GetText(startPos, endPos, GetTextType.Plain, false, false, false);
				}
			}

			startPos = null;
			endPos = null;
			return null;
		}

		#endregion
		//=============================================================================


		private void EvaluatePosition(bool afterInsert = false)
		{
			// Walks back over whitespace from the cursor. Capitalisation is set when the walk
			// reaches a sentence-ending character or an embedded object. For "Done.  |" the walk
			// passes two spaces and reaches '.', so the next letter is capitalised. For "word |"
			// it stops at 'd' and does not.
			if (Autoprocessing && Autocapitalize)
			{
				string prevChar;
				TextPosition pos = CurrentPosition;
				_capitalizeNext = false;

				do
				{
					prevChar = PrevCharacter(pos);
					pos = _textContent.PrevPosition(pos);

					if (IsEmbeddedObject(prevChar))
					{
						if (pos == null)
						{
							_capitalizeNext = true;
							break;
						}
						// An embedded object is judged by its last character, such as the final
						// character of a slot's value. An object with no position before it counts
						// as the start of the text.
						prevChar = EndCharOfChunk(pos);
					}

					if (IsEmbeddedObject(prevChar) || LWDataManager.IsEndSentenceCharacter(prevChar))
					{
						_capitalizeNext = true;
						break;
					}
				} while (prevChar != null && LWDataManager.IsWhiteSpace(prevChar));
			}

			// Prediction is refreshed after every evaluation, whether or not autocapitalisation is
			// on.
			UpdatePredictors();
		}

		/// <summary>
		/// With prediction on, the context is the text from the start of the current sentence
		/// (bounded by the paragraph start) up to the character before the cursor. At a paragraph
		/// start it is empty. With prediction off and outside design mode, an empty request with no
		/// media manager is sent. No request is awaited.
		/// </summary>
		public void UpdatePredictors()
		{
			if (_mainWindow == null || _mainWindow.ThePredictor == null)
			{
				return;
			}

			if (_mainWindow.ThePredictor.DoPrediction)
			{
				if (_textContent == null)
				{
					return;
				}

				Paragraph para = _textContent.ParagraphFromPosition(CurrentPosition);
				if (para == null)
				{
					return;
				}

				TextPosition paraStart = para.StartPositionOf();
				TextPosition prevPos = null;
				var manager = (Mode == ApplicationMode.Use) ? _mainWindow.MediaManager : null;

				if (CurrentPosition == paraStart || (prevPos = _textContent.PrevPosition(CurrentPosition)) == null)
				{
					FireAndForget(_mainWindow.ThePredictor.Predict(string.Empty, manager));
					return;
				}

				if (!_textContent.ValidatePosition(prevPos))
				{
					prevPos = null;
				}

				string sentence;
				if (prevPos == null)
				{
					sentence = "";
				}
				else
				{
					TextPosition sentenceStart = new TextPosition(prevPos);
					// Walks back until the character before sentenceStart ends a sentence. For
					// "Hi. How ar|" the walk stops just after '.', so the sentence sent is " How
					// ar", including the leading space.
					while (sentenceStart != paraStart && !LWDataManager.IsEndSentenceCharacter(PrevCharacter(sentenceStart)))
					{
						sentenceStart = _textContent.PrevPosition(sentenceStart);
					}
					sentence = GetText(sentenceStart, prevPos, GetTextType.Plain, false, false, false);
				}

				FireAndForget(_mainWindow.ThePredictor.Predict(sentence, manager));
				return;
			}

			if (_mainWindow.Mode != ApplicationMode.Design)
			{
				FireAndForget(_mainWindow.ThePredictor.Predict("", null));
			}
		}

		/// <summary>
		/// Gives the last character of the chunk at pos. A tab gives "\t", and a slot gives the
		/// last character of its value. Empty slots, empty text and other chunk types give an empty
		/// string.
		/// </summary>
		private string EndCharOfChunk(TextPosition pos)
		{
			ContentChunk chunk = _textContent.ChunkFromPosition(pos);
			if (chunk != null)
			{
				if (chunk is TabChunk)
				{
					return "\t";
				}

				if (chunk is SlotChunk slotChunk)
				{
					if (slotChunk.Value != null && slotChunk.Value.Length > 0)
					{
						return new string(slotChunk.Value[slotChunk.Value.Length - 1], 1);
					}
					return string.Empty;
				}

				if (chunk is TextChunk textChunk && textChunk.UnicodeText != null && textChunk.UnicodeText.Length > 0)
				{
					return textChunk.CharacterAt(textChunk.UnicodeText.Length - 1);
				}
			}

			return string.Empty;
		}


		/// <summary>
		/// Maps a base letter plus an accent to its precomposed letter. There are 44 entries:
		/// grave, acute, umlaut and circumflex for a, e, i, o and u, cedilla for c, and tilde for
		/// n, each in lower and upper case.
		/// </summary>
		private static AccentKeyMap[] _accentKeys = 
			{
				new AccentKeyMap('a', AccentKey.Grave, 'à'),
				new AccentKeyMap('a', AccentKey.Acute, 'á'),
				new AccentKeyMap('a', AccentKey.Umlaut, 'ä'),
				new AccentKeyMap('a', AccentKey.Circumflex, 'â'),

				new AccentKeyMap('c', AccentKey.Cedilla, 'ç'),

				new AccentKeyMap('e', AccentKey.Grave, 'è'),
				new AccentKeyMap('e', AccentKey.Acute, 'é'),
				new AccentKeyMap('e', AccentKey.Umlaut, 'ë'),
				new AccentKeyMap('e', AccentKey.Circumflex, 'ê'),

				new AccentKeyMap('i', AccentKey.Grave, 'ì'),
				new AccentKeyMap('i', AccentKey.Acute, 'í'),
				new AccentKeyMap('i', AccentKey.Umlaut, 'ï'),
				new AccentKeyMap('i', AccentKey.Circumflex, 'î'),

				new AccentKeyMap('n', AccentKey.Tilde, 'ñ'),

				new AccentKeyMap('o', AccentKey.Grave, 'ò'),
				new AccentKeyMap('o', AccentKey.Acute, 'ó'),
				new AccentKeyMap('o', AccentKey.Umlaut, 'ö'),
				new AccentKeyMap('o', AccentKey.Circumflex, 'ô'),

				new AccentKeyMap('u', AccentKey.Grave, 'ù'),
				new AccentKeyMap('u', AccentKey.Acute, 'ú'),
				new AccentKeyMap('u', AccentKey.Umlaut, 'ü'),
				new AccentKeyMap('u', AccentKey.Circumflex, 'û'),

				new AccentKeyMap('A', AccentKey.Grave, 'À'),
				new AccentKeyMap('A', AccentKey.Acute, 'Á'),
				new AccentKeyMap('A', AccentKey.Umlaut, 'Ä'),
				new AccentKeyMap('A', AccentKey.Circumflex, 'Â'),
				new AccentKeyMap('C', AccentKey.Cedilla, 'Ç'),

				new AccentKeyMap('E', AccentKey.Grave, 'È'),
				new AccentKeyMap('E', AccentKey.Acute, 'É'),
				new AccentKeyMap('E', AccentKey.Umlaut, 'Ë'),
				new AccentKeyMap('E', AccentKey.Circumflex, 'Ê'),

				new AccentKeyMap('I', AccentKey.Grave, 'Ì'),
				new AccentKeyMap('I', AccentKey.Acute, 'Í'),
				new AccentKeyMap('I', AccentKey.Umlaut, 'Ï'),
				new AccentKeyMap('I', AccentKey.Circumflex, 'Î'),

				new AccentKeyMap('N', AccentKey.Tilde, 'Ñ'),

				new AccentKeyMap('O', AccentKey.Grave, 'Ò'),
				new AccentKeyMap('O', AccentKey.Acute, 'Ó'),
				new AccentKeyMap('O', AccentKey.Umlaut, 'Ö'),
				new AccentKeyMap('O', AccentKey.Circumflex, 'Ô'),

				new AccentKeyMap('U', AccentKey.Grave, 'Ù'),
				new AccentKeyMap('U', AccentKey.Acute, 'Ú'),
				new AccentKeyMap('U', AccentKey.Umlaut, 'Ü'),
				new AccentKeyMap('U', AccentKey.Circumflex, 'Û'),
			};

        #region Symbolation

		/// <summary>
		/// Hides the inherited IsDisposed and reports this class's own flag, which Dispose sets.
		/// </summary>
		new public bool IsDisposed 
		{ 
			get 
			{ 
				return _disposed;
			} 
		}

		public override Atom.DrawResult Draw(IAtomDC dc)
		{
			// The content is resized on every draw, so layout matches the current bounds before
			// the base class paints.
			ResizeContent(false);
			return base.Draw(dc);
		}

		/// <summary>
		/// Normally, as a matter of efficiency, we should destroy the Timer and SymbolPopup when we are disposed.
		/// However, we can namely get disposed before the Timer Elapses and creates the SymbolBox.
		/// So it is safer to just let the Timer Elapse and the SymbolPopup automatically dispose itself after
		/// it creates itself instead of making it only conditional on our being disposed.
		/// 
		/// However, we do have to kill the timer since otherwise it will not die till it elapses a few minutes. :(
		/// And similarly some other things which it is safe to destroy here.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			// The base is disposed first. The _disposed guard means a second call releases nothing
			// more. Owned objects are released only when disposing is true, but the flag is set in
			// both cases.
			base.Dispose(disposing);

			if ( !_disposed )
			{
				// We don't exactly have to implement this but
				// it's good practice if ( disposing ) { ... }
				if ( disposing ) 
				{
					CloseSymbolWindow();
					if (_symbolWindowTimer != null)
					{
						_symbolWindowTimer.Dispose();
						_symbolWindowTimer = null;
					}

					if (_textContent != null)
					{
						_textContent.Dispose();
						_textContent = null;
					}

                    if (_ScrollV != null)
                    {
                        _ScrollV.Dispose();
                        _ScrollV = null;
                    }

					LWDataManager.Settings.RemoveSettingsChangeTracker(this);
				}

				_disposed = true;
			}
		}

		/// <summary>
		/// Height, location and same-width changes re-lay out the existing symbols without fetching
		/// them again, since Resymbolate receives false.
		/// </summary>
		public  int                                     SymbolateHgt 
		{ 
			get 
			{ 
				return _symbolateSymHt;
			} 

			set
			{ 
				_symbolateSymHt = value;
				Resymbolate(false);
			}
		}
		public PelteMex.Interfaces.SymbolateLocation     SymbolateLoc 
		{ 
			get 
			{ 
				return _symbolateLocation;
			} 
			set 
			{ 
				_symbolateLocation = value;
				Resymbolate(false);
			}
		}

		public bool                                     SymbolateAllSameWidth 
		{ 
			get 
			{ 
				return _symbolateSameWidth;
			} 
			set 
			{ 
				_symbolateSameWidth = value;
				Resymbolate(false);
			}
		}

		public  SymbolateWordType   SymbolateWhat 
		{ 
			get 
			{ 
				return _symbolateWhat;
			} 

			set
			{ 
				_symbolateWhat = value;
				// Changing which words get symbols forces symbols to be fetched again.
				Resymbolate(true);
			}
		}


		public System.Collections.Generic.List<string>      SymbolateWords 
		{ 
			get 
			{ 
				return _symbolateWordList;
			}
			
			set
			{ 
				_symbolateWordList = value;

				// The list matters only in the two list modes, so outside them a new list is
				// stored without resymbolating.
				if (SymbolateWhat == SymbolateWordType.WordsOnList || SymbolateWhat == SymbolateWordType.WordsNotOnList)
				{
					Resymbolate(true);
				}
			}
		}


		public PelteMex.Interfaces.SymbolateProperties SymbolateProps
		{ 
			get 
			{ 
				// Builds a new properties object from this window on every read.
				return new PelteMex.Interfaces.SymbolateProperties(this);
			} 
			set 
			{
				// The comparison has to run before the fields are overwritten. Assigning the
				// fields directly instead of through the setters makes Resymbolate run once, and
				// refetch only when the symbol choice changed.
				bool refetchSymbol = DoSymbolsChange(value);
				_symbolateSymHt = value.Height;
				_symbolateLocation = value.Location;
				_symbolateSameWidth = value.SymsAllSameWidth;
				_symbolateWordList = value.WordList;
				_symbolateWhat = value.SymbolateWhat;

				Resymbolate(refetchSymbol);
			}
		}

		private bool DoSymbolsChange(PelteMex.Interfaces.SymbolateProperties props)
		{
			// The word list is compared only in the two list modes, by count and then by
			// containment. Order is ignored, so [a, b] against [b, a] is unchanged. Duplicates can
			// hide a change: [a, a] against [a, b] has equal counts, and every entry is contained,
			// so it also reports no change.
			if (_symbolateWhat != props.SymbolateWhat)
			{
				return true;
			}

			if (_symbolateWhat == SymbolateWordType.WordsNotOnList ||
				_symbolateWhat == SymbolateWordType.WordsOnList)
			{
				if (_symbolateWordList == null)
				{
					return props.WordList != null;
				}
				if (props.WordList == null)
				{
					return true;
				}
				if (_symbolateWordList.Count != props.WordList.Count)
				{
					return true;
				}
				foreach (string str in _symbolateWordList)
				{
					if (!props.WordList.Contains(str))
					{
						return true;
					}
				}
			}

			return false;
		}
		

		private void Resymbolate(bool refetchSymbol)
		{
			// Does nothing without content. The selection is cleared and the cursor is carried
			// through the rebuild as an embedded marker, as in ExecuteCode; then the scroll bar
			// and first displayed line are recomputed for the new layout.
			if (_textContent != null)
			{
				ValidateCachedPositions();
				ClearSelection();

				_textContent.EmbedPositionMarker(_currentPosition, "ResizeCurPosition");

				_textContent.Resymbolate(refetchSymbol);

				_currentPosition = _textContent.ExtractPositionMarker("ResizeCurPosition") ?? _currentPosition;

				_startLine = MakePositionVisible(null, _currentPosition);

				ResizeScrollBar();
				ResetStartLine(_startLine);
				Invalidate();
			}
		}
        #endregion





		/// <summary>
		/// These overrides forward to the public properties, so changes made through the property
		/// interface also resymbolate.
		/// </summary>
		public override int PropertySymbolateHgt 
		{
			get
			{
				return this.SymbolateHgt;
			}
			set
			{
				this.SymbolateHgt = value;
			}
		}
		public override PelteMex.Interfaces.SymbolateLocation PropertySymbolateLoc 
		{
			get
			{
				return this.SymbolateLoc;
			}
			set
			{
				this.SymbolateLoc = value;
			}
		}
		public override SymbolateWordType PropertySymbolateWhat 
		{
			get
			{
				return this.SymbolateWhat;
			}
			set
			{
				this.SymbolateWhat = value;
			}
		}
		public override System.Collections.Generic.List<string> PropertySymbolateWords 
		{
			get
			{
				return this.SymbolateWords;
			}
			set
			{
				this.SymbolateWords = value;
			}
		}
		public override int PropertyLineLeading
		{ 
			get 
			{ 
				// Reports the line leading of the paragraph at the cursor, truncated to int; the
				// setter applies the value through SetLineAndParaLeading.
				return (int)_textContent.ParaFormatAt(CurrentPosition).LineLeading;
			} 
			
			set
			{ 
				this.SetLineAndParaLeading(value); 
			}
		}


		public override void DoSymbolateAll(bool changeMode)
		{
			// Optionally switches symbol mode first, then selects everything so that
			// SymbolateSelection covers the whole document.
			if (changeMode)
			{
				this.SymbolMode = SymbolMode.On;
			}
			SelectAll();
			SymbolateSelection();
		}

		public override void DoDesymbolateAll(bool changeMode)
		{
			if (changeMode)
			{
				this.SymbolMode = SymbolMode.Off;
			}
			SelectAll();
			DesymbolateSelection();
		}


		private sealed class HighlightSession
		{
			public TextPosition StartPosition;
			public TextPosition AfterHighlightPos;
			public TextPosition WordPos;
			public TextPosition WordEnd;
			public SymButtonChunk SymbolChunk;
		}

		public override void ReadAndHighlightYourText(TTSHighlightType hType, TTSRangeHighlightType highlightStyle1, Color highlightColor1, TTSRangeHighlightType highlightStyle2, Color highlightColor2, SoundFinishedCallback finishedCallback)
		{
			// Passes null bounds to GetSpeakingText and starts highlighting from the content's
			// start position.
			string text = _textContent.GetSpeakingText(null, null);
			SpeakTextAndHighlight(text, _textContent.StartPositionOf(), null, hType, 
									highlightStyle1, highlightColor1, highlightStyle2, highlightColor2, finishedCallback, true);
		}


        public delegate void TextChangeHandler (object sender);
		public delegate void CurrentPosChangedHandler(object sender, TextPosition pos);
		public delegate void SelectionChangedHandler(object sender, TextPosition selectionStart, TextPosition selectionEnd);
        public delegate void AfterSysKeyboardHandler(object sender);

		/// <summary>
		/// Awaits a task that nothing else waits on and swallows any exception, so a failing
		/// prediction cannot escape from this async void method. ConfigureAwait(false) is used
		/// because nothing after the await needs the original context.
		/// </summary>
		private async void FireAndForget(Task task)
		{
			try
			{
				await task.ConfigureAwait(false);
			}
			catch (Exception)
			{
			}
		}
    }

	/// <summary>
	/// Two characters, one representing the character to apply the accent to, and the char it represents the 
	/// accent is.
	/// For example: 
	///		e for inChar, Acute for accent, and é for outChar.
	/// </summary>
	public class AccentKeyMap
	{
		public AccentKey Accent {get; set;}
		public char InChar { get; set; }
		public char OutChar {get; set;}
		/// <summary>
		/// The constructor takes the base letter, then the accent, then the result, which differs
		/// from the order of the properties.
		/// </summary>
		public AccentKeyMap (char inChar, AccentKey acc, char outChar)
		{
			Accent = acc;
			InChar = inChar;
			OutChar = outChar;
		}
	}

	/// <summary>
	/// Window snapshot in which every position is a paragraph index plus offset. StartSelPara and
	/// EndSelPara set to -1 mean that no selection was saved, and their offsets are then ignored.
	/// </summary>
	public class MessageWindowState
	{
		public string			Content				{ get; set; }
		public int				CurrentPara			{ get; set; }
		public int				CurrentParaOffset	{ get; set; }
		public int				StartSelPara		{ get; set; }
		public int				StartSelParaOffset	{ get; set; }
		public int				EndSelPara			{ get; set; }
		public int				EndSelParaOffset	{ get; set; }

		public bool				InChatMode			{ get; set; }
		public bool				ClearNext			{ get; set; }
		public bool				IsModified			{ get; set; }
		public string			Filename			{ get; set; }
		public string			ClipboardMarkup		{ get; set; }
		public string			LastSystemClipboard	{ get; set; }
		public string			ChatSavedContent	{ get; set; }
		public int				ChatParaIndex		{ get; set; }
		public int				ChatParaOffset		{ get; set; }
		public MWUndoStack		UndoStack			{ get; set; }
		public bool				IsSelecting			{ get; set; }
	}
}
