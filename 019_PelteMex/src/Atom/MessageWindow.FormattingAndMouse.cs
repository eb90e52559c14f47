/*
 * Handles the message window's editing commands and mouse input: text and paragraph formatting,
 * clipboard, undo/redo, caret and selection movement, spoken feedback while typing, and inserting
 * sounds, keys and speech styles. Most formatting commands run the same sequence. They register
 * the change on `_undoStack`, save the caret and selection as paragraph-plus-offset pairs, apply
 * the change to `_textContent`, then rebuild the positions, scroll the caret into view, repaint
 * and mark the window modified. Public entry points such as font-size and justification changes
 * wrap their work in an undo frame so one undo reverses the whole step. Mouse handlers check in a
 * fixed order: in-place child editing, then chunk resizing, then caret placement and drag
 * selection. `IsLivePosition` and `ValidateCachedPositions` keep cached positions tied to the
 * current content object.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading.Tasks;

using Common.Base;
using Microsoft.Extensions.Logging;
using Common.Base.DataTypes;

using Brevity;

using PelteMex.Core;
using ProjectSys;
using PelteMex.Interfaces;
using PelteMex.Themes;
using PelteMex.LWData;
using PelteMex.AppManager;
using PelteMex.Rubicon.Input;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

using AtlasCore.Refactor.RubiconRefactorInterfaces;

using AtomCursors = global::AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors;
using KeyState = global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState;

namespace PelteMex.Atom
{
	public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>, IOnScreenKeyboardInput
	{
		/// <summary>
		/// Does nothing unless `ReallyInDesignMode` is true and there is a selection. Otherwise it
		/// shows the speech-style editor and inserts the chosen style only when the dialog returns
		/// Ok.
		/// </summary>
		public async Task AskAndInsertSpeechStyle()
		{
			if (!DoInteractiveCommAction())
				return;

			if (!HasSelection())
			{
				return;
			}

            // The `using` declaration disposes the dialog when the method ends, including after
            // the awaited `ShowDlg`.
            using var sse = AppMngr.GetSystemDialog<ISpeechStyleEditor>(_mainWindow);
            if (sse == null)
                return;

            sse.InitializeDialog(null);
            if (await sse.ShowDlg() == DialogReturn.Ok)
                InsertSpeechStyle(sse.CurrentStyle);
        }
        

		/// <summary>
		/// Encodes the reference as sound markup and inserts it through the main window. A null or
		/// empty reference inserts nothing.
		/// </summary>
		public void InsertSoundFile(string soundRef)
		{
			if (string.IsNullOrEmpty(soundRef))
				return;
			
			_mainWindow.InsertMsgWndText(SoundChunk.EncodeMarkup(soundRef), "");
		}

		/// <summary>
		/// Needs a media manager. The picked audio file is turned into an embedded link, and that
		/// link is inserted through the string overload. A cancelled picker (null or empty path)
		/// inserts nothing.
		/// </summary>
		public async Task InsertSoundFile()
        {
            if (_mainWindow.MediaManager == null)
                return;

            var path = await AppMngr.AppUI.QueryFile(FilePickerOperation.OpenFile, "Select File", AppMngr.AppUI.AppStrings[26], new[] { FileExtensionManager.GetFileInfo(FileType.Audio) });
            if (!string.IsNullOrEmpty(path))
                InsertSoundFile(_mainWindow.MediaManager.CreateEmbeddedLink(path, null, EmbeddingLinkCreateOptions.None));
        }

		public void InsertKeyboardKey()
		{
            _mainWindow.InsertMsgWndText(KeyChunk.EncodeMarkup(), "");
		}

		/// <summary>
		/// Linear search for the first mapping whose modifier set equals `mk` exactly. A Shift+Ctrl
		/// state does not match a Shift-only mapping. With duplicate entries the earlier one wins.
		/// Returns null when nothing matches.
		/// </summary>
		public static KeyModifierMapping GetKeyModMap(
			List<KeyModifierMapping> modKeys,
			ModifierKeys mk)
		{
			foreach (KeyModifierMapping kmm in modKeys)
			{
				if (kmm.ModKeys == mk)
					return kmm;
			}
			return null;
		}

		/// <summary>
		/// Looks up the mapping for the modifiers held right now. It inserts its keys and notifies
		/// the keyboard manager only when the mapping exists and has at least one key.
		/// </summary>
		public void InsertKey(List<KeyModifierMapping> modKeys)
		{
			ModifierKeys mk = _mainWindow.KeyboardManager.ModifierKeyState();
			KeyModifierMapping kmm = GetKeyModMap(modKeys, mk);
			if (kmm != null && kmm.Keys != null && kmm.Keys.Length > 0)
			{
				_mainWindow.InsertMsgWndKey(kmm.Keys);
			    _mainWindow.KeyboardManager.AfterKeyInsert();
			}
		}

		
		/// <summary>
		/// True in design mode, or when the main window host retrieves dialogs in Windows mode. It
		/// gates the interactive actions below and suppresses the entry-speech methods.
		/// </summary>
		bool ReallyInDesignMode()
		{
			return Mode == ApplicationMode.Design || MainWindow.MainWindowHost.DialogMode == MainWindowDialogRetrievalMode.Windows;
		}
		
		/// <summary>
		/// Gives the same answer as `ReallyInDesignMode`.
		/// </summary>
		private bool DoInteractiveWritingSupportAction()
		{
			return ReallyInDesignMode();
		}
		/// <summary>
		/// Gives the same answer as `ReallyInDesignMode`. `AskAndInsertSpeechStyle` uses it as its
		/// gate.
		/// </summary>
		private bool DoInteractiveCommAction()
		{
			return ReallyInDesignMode();
		}
		private bool DoInteractiveSlotAction()
		{
			// Never permit responses to slots in design mode.
			return false;
		}
		
		/// <summary>
		/// The undo frame makes the size change a single undo step. The size goes up by one point
		/// at every selected position, or nothing changes if any position would leave the allowed
		/// range.
		/// </summary>
		public void IncreaseSelectedFontSize()
		{
			OpenUndoFrame();
			ChangeSelectedFontSize(1f);
			CloseUndoFrame();
		}

		/// <summary>
		/// Mirror of the increase: one point smaller, in its own undo frame.
		/// </summary>
		public void DecreaseSelectedFontSize()
		{
			OpenUndoFrame();
			ChangeSelectedFontSize(-1f);
			CloseUndoFrame();
		}
		/// <summary>
		/// `amount` is a relative delta that `ValidateTextFormatChange` checks against the
		/// font-size limits before it is applied.
		/// </summary>
		public void ChangeSelectedFontSize(float amount)
		{
			ChangeSelectedTextFormatting(TextFormatChange.ChangeSize, null, amount, AtomFontStyle.None, Color.White);
		}

		/// <summary>
		/// Passes `sz` under `SetSize`. Whether the range check applies depends on whether
		/// `SetSize` shares a bit with `ChangeSize`.
		/// </summary>
		public void SetSelectedFontSize(float sz)
		{
			ChangeSelectedTextFormatting(TextFormatChange.SetSize, null, sz, AtomFontStyle.None, Color.White);
		}

		public void AddSelectedFontStyle(AtomFontStyle style)
		{
			ChangeSelectedTextFormatting(TextFormatChange.AddStyle, null, 0, style, Color.White);
		}

		public void RemoveSelectedFontStyle(AtomFontStyle style)
		{
			ChangeSelectedTextFormatting(TextFormatChange.RemoveStyle, null, 0, style, Color.White);
		}

		public void SetSelectedFontFace(string face)
		{
			ChangeSelectedTextFormatting(TextFormatChange.SetFace, face, 0, AtomFontStyle.None, Color.White);
		}

		public void SetSelectedTextColor(System.Drawing.Color clr)
		{
			ChangeSelectedTextFormatting(TextFormatChange.SetColor, null, 0, AtomFontStyle.None, clr);
		}

		public void SetSelectedTextBkgColor(System.Drawing.Color clr)
		{
			ChangeSelectedTextFormatting(TextFormatChange.SetBackgroundColor, null, 0, AtomFontStyle.None, clr);
		}

		/// <summary>
		/// Central path for selection formatting. `p1`/`p2` come back in document order, and a null
		/// `p1` means there is nothing to format. The change is validated first, registered for
		/// undo, then applied to the content. The caret and selection are saved as paragraph and
		/// offset before the change and rebuilt from those afterward. For example, a caret at
		/// offset 5 of a paragraph comes back at offset 5 of that same paragraph, whatever happens
		/// to the position objects. No repaint or modified flag happens if validation fails.
		/// </summary>
		public void ChangeSelectedTextFormatting(TextFormatChange changeType, string face, float sz, AtomFontStyle style, Color clr)
		{
			TextPosition p1 = null;
			TextPosition p2 = null;

			GetOrderedSelection(out p1, out p2, true);
			if (p1 == null)
				// no selection
				return;

			if (!ValidateTextFormatChange(p1, p2, changeType, face, sz, style, clr))
				return;

			_undoStack.RegisterChangeTextFormat(p1, p2);

			Paragraph oldStartPara = null;
			Paragraph oldEndPara = null;
			Paragraph currParagraph = null;
			int oldStartOffset = 0;
			int oldEndOffset = 0;
			int currOffset = 0;

			// Saves the caret as paragraph plus offset so it can be rebuilt after
			// `ChangeTextFormatting`.
			_textContent.PositionToParaOffset(CurrentPosition, out currParagraph, out currOffset);

			// The old selection is saved only if one exists. Otherwise `oldStartPara` stays null
			// and the restore below is skipped.
			if (HasSelection())
			{
				_textContent.PositionToParaOffset(_selectionStart, out oldStartPara, out oldStartOffset);
				_textContent.PositionToParaOffset(_selectionEnd, out oldEndPara, out oldEndOffset);
			}

			_textContent.ChangeTextFormatting(p1, p2, changeType, face, sz, style, clr);

			// Rebuilds the caret from the saved paragraph and offset. `SetCurrentPosition` falls
			// back to `ValidateCachedPositions` if this yields null.
			TextPosition newCurrentPos = TextContent.ParaOffsetToPosition(currParagraph, currOffset);

			SetCurrentPosition(newCurrentPos);
			// Moves the first visible line so the rebuilt caret is on screen, then resets the view
			// from it.
			_startLine = MakePositionVisible(_startLine, CurrentPosition);
			ResetStartLine(_startLine);

			if (oldStartPara != null)
				SetSelection(TextContent.ParaOffsetToPosition(oldStartPara, oldStartOffset),
					TextContent.ParaOffsetToPosition(oldEndPara, oldEndOffset), true);
			
			Invalidate();
			MarkAsModified();
		}

		/// <summary>
		/// Only change types that share a bit with `ChangeSize` are checked. All others pass
		/// straight through. Every position from `p1` to `p2` inclusive is stepped through, adding
		/// `sz` to that position's current point size. A single result outside
		/// `_minFontSize`..`_maxFontSize` rejects the whole change. Example: with a minimum of 8,
		/// text at 8 pt and `sz` of -1 gives 7, so the method returns false and nothing is changed
		/// or registered for undo.
		/// </summary>
		private bool ValidateTextFormatChange(TextPosition p1, TextPosition p2, TextFormatChange changeType, string face, float sz, AtomFontStyle style, Color clr)
		{
			if ((changeType & TextFormatChange.ChangeSize) == 0)
				return true;

			// Make sure that all the changes will keep the font size within the valid range
			while (p1 != null && p1 <= p2)
			{
				float fontSize = _textContent.TextFormatAt(p1).FontDescr.PtSize + sz;
				if (fontSize < _minFontSize || fontSize > _maxFontSize)
					return false;

				p1 = _textContent.NextPosition(p1);
			}

			return true;
		}
		
		/// <summary>
		/// Speaks the current stem, taken from `GetStem(false)`. It requires speak-on-entry and
		/// autoprocessing on, speech not suppressed, and not `ReallyInDesignMode`. A null or empty
		/// stem speaks nothing.
		/// </summary>
		private void EntrySpeakStem()
		{
			if (!SpeakOnEntry || SuppressSpeech || !Autoprocessing || ReallyInDesignMode())
				return;

			string str = GetStem(false);
			if (str != null && str.Length > 0)
			{
				MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, str, false);
			}
		}

		/// <summary>
		/// Same gating as the stem version, but speaks the given text directly. Null or empty text
		/// is ignored.
		/// </summary>
		public void EntrySpeakText(string text)
		{
			if (text == null || text.Length == 0
				|| !SpeakOnEntry || SuppressSpeech || !Autoprocessing || ReallyInDesignMode())
				return;

			MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, text, false);
		}

		/// <summary>
		/// Joins the stem and the new text, then speaks only up to the last non-word character, so
		/// a word still being typed is not spoken. A null `newText` returns at once. An empty one
		/// just speaks the stem's completed words.
		/// </summary>
		public void EntrySpeakStemPlusText(string newText)
		{
			if (newText == null || !SpeakOnEntry || SuppressSpeech || !Autoprocessing || ReallyInDesignMode())
				return;

			string str = GetStem(false);
			if (str == null)
			{
				str = newText;
			}
			else
			{
				str += newText;
			}

			if (str == null || str.Length == 0)
				return;

			// Example: stem "hello wor" plus "ld" gives "hello world". The loop backs over "world"
			// and stops on the space at index 5, so "hello " is spoken. If the whole string is
			// word characters, `strEnd` reaches -1 and nothing is spoken.
			int strEnd = str.Length - 1;
			// Back up so we dont speak a iword
			// Back up to the last space, or to the beginning
			for (; strEnd >= 0 && LWDataManager.IsWordCharacter(str[strEnd]); strEnd--)
			{
			}
			if (strEnd < 0)
				return;

			MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, str.Substring(0, strEnd + 1), false);
		}
		
		/// <summary>
		/// Always sets `symbolRef` to null and returns null, whatever the arguments.
		/// </summary>
		public static string GetNewSlotValue(MainWindow mainWindow, string slotName, string slotValue, out SymbolReference symbolRef)
		{
			symbolRef = null;
			return null;
		}

		/// <summary>
		/// Keeps two copies of the selection. The plain text goes to the system clipboard and to
		/// `_lastSystemClipboard`; the document markup goes only to `_clipboardMarkup`.
		/// `PasteFromClipboard` compares the clipboard against `_lastSystemClipboard` to decide
		/// whether the markup still matches it.
		/// </summary>
		public void CopyToClipboard()
		{
			if (!HasSelection())
				return;

			TextPosition start;
			TextPosition end;
			GetOrderedSelection(out start, out end);

			_lastSystemClipboard = _textContent.GetText(start, end);
			// An empty plain-text result is replaced by a single space, so the clipboard gets a
			// non-empty string to compare later.
			if (string.IsNullOrEmpty(_lastSystemClipboard))
				_lastSystemClipboard = " ";
			_clipboardMarkup = _textContent.GetText(start, end, GetTextType.DocumentMarkup, true, true, true);
			global::AtlasCore.Refactor.RubiconRefactorInterfaces.Clipboard.SetText(_lastSystemClipboard, global::AtlasCore.Refactor.RubiconRefactorInterfaces.TextDataFormat.UnicodeText);
		}

		/// <summary>
		/// Copies first, then deletes the selection inside its own undo frame, so undo restores the
		/// cut text in one step. Without a selection, nothing happens.
		/// </summary>
		public void CutToClipboard()
		{
			if (!HasSelection())
				return;

			CopyToClipboard();

			OpenUndoFrame();

			DeleteSelection();

			CloseUndoFrame();
		}

		/// <summary>
		/// If the clipboard holds non-empty text different from what this window last copied, or no
		/// markup is saved, that plain text is inserted. Otherwise the saved markup is inserted,
		/// keeping its formatting. Example: copying "abc" here and pasting while the clipboard
		/// still says "abc" uses the markup; text copied from elsewhere takes the plain path. When
		/// the clipboard has no text, saved markup is still pasted.
		/// </summary>
		public void PasteFromClipboard()
		{
			if (global::AtlasCore.Refactor.RubiconRefactorInterfaces.Clipboard.ContainsText())
			{
				string strData = global::AtlasCore.Refactor.RubiconRefactorInterfaces.Clipboard.GetText();
				if (!string.IsNullOrEmpty(strData))
				{
					if (_lastSystemClipboard != strData || _clipboardMarkup == null)
					{
						// Each insertion path is bracketed by `PreMsgWndInsert` and
						// `PostMsgWndInsert` on the main window.
						_mainWindow.PreMsgWndInsert(this, strData);

						if (Symbolate)
							InsertSymbolatedText(strData);
						else
							InsertText(strData);

						_mainWindow.PostMsgWndInsert(this, false, false);

						return;
					}
				}
			}
			string strMarkup = _clipboardMarkup;
			if (!string.IsNullOrEmpty(strMarkup))
			{
				_mainWindow.PreMsgWndInsert(this, strMarkup);

				if (Symbolate)
					InsertSymbolatedText(strMarkup);
				else
					DoInsertText(strMarkup, false);

				_mainWindow.PostMsgWndInsert(this, false, false);
			}
		}

		/// <summary>
		/// Ignores invalid positions. Equal positions collapse to a plain caret move. Otherwise the
		/// range is selected and the caret ends at `p2`, so argument order decides which end holds
		/// the caret.
		/// </summary>
		public void Select(TextPosition p1, TextPosition p2)
		{
			if (!_textContent.ValidatePosition(p1) || !_textContent.ValidatePosition(p2))
				return;

			if (p1 == p2)
				MoveTo(p1);
			else
			{
				SetSelection(p1, p2, true);
                SafeMoveTo(false, p2);
				Invalidate();
			}
		}

		public void SelectAll()
		{
			SetSelection(_textContent.StartPositionOf(), _textContent.EndPositionOf());
		}

		public void SetHorzJust(HorizontalJust horizontalJust)
		{
			OpenUndoFrame();

			DoSetHorzJust(horizontalJust);

			CloseUndoFrame();
		}

		/// <summary>
		/// No-op in no-wrap mode. Without a selection, the start and end are both the caret, so
		/// only the paragraph at the caret is affected. The new justification is registered for
		/// undo before it is applied.
		/// </summary>
		public void DoSetHorzJust(HorizontalJust horizontalJust)
		{
			if (_noWrap)
				return;

			TextPosition start;
			TextPosition end;

			if (HasSelection())
				GetOrderedSelection(out start, out end);
			else
				start = end = CurrentPosition;

			_undoStack.RegisterHorzJust(start, end, horizontalJust);
			_textContent.SetHorzJust(start, end, horizontalJust);

			MarkAsModified();

			Invalidate();
		}

		public void SetVertJust(VerticalJust vJust)
		{
			OpenUndoFrame();

			DoSetVertJust(vJust);

			CloseUndoFrame();
		}

		/// <summary>
		/// Vertical justification is one setting for the whole content. The old and new values are
		/// both registered for undo before the assignment.
		/// </summary>
		public void DoSetVertJust(VerticalJust vJust)
		{
			_undoStack.RegisterVertJust(_textContent.VJust, vJust);

			_textContent.VJust = vJust;

			MarkAsModified();

			Invalidate();
		}

		/// <summary>
		/// Invalid positions are ignored. Valid ones go through `SafeMoveTo` without a forced
		/// spelling refresh.
		/// </summary>
		public void MoveTo(TextPosition pos)
		{
			if (_textContent.ValidatePosition(pos))
				SafeMoveTo(false, pos);
		}

		public bool CanUndo()
		{
			return _undoStack.CanUndo();
		}

		public bool CanRedo()
		{
			return _undoStack.CanRedo();
		}

		/// <summary>
		/// Spelling is suppressed while the undo stack replays, so intermediate states are not
		/// checked. It is then restored and updated once with the `UndoRedo` action.
		/// `EvaluatePosition` runs right after the replay.
		/// </summary>
		public void Undo()
		{
			if (!CanUndo())
				return;

            SuppressSpelling();

            _undoStack.Undo();
			EvaluatePosition(false);

            RestoreSpelling();

            UpdateSpelling(MsgWndActionType.UndoRedo, null);
        }

		/// <summary>
		/// Mirror of `Undo`, with the same spelling suppression and single update around the
		/// replay.
		/// </summary>
		public void Redo()
		{
			if (!CanRedo())
				return;
            
            SuppressSpelling();

            _undoStack.Redo();
			EvaluatePosition(false);

            RestoreSpelling();

            UpdateSpelling(MsgWndActionType.UndoRedo, null);
        }

		/// <summary>
		/// Maps the UI style to the matching atom style and toggles it on the selection. `Regular`
		/// and any unlisted value do nothing, though an empty undo frame is still opened and
		/// closed.
		/// </summary>
		public void ToggleFontStyle(TextFontStyle style)
		{
			OpenUndoFrame();

			switch (style)
			{
				default:
				case TextFontStyle.Regular:
					break;
				case TextFontStyle.Bold:
					ToggleSelectionStyle(AtomFontStyle.Bold);
					break;
				case TextFontStyle.Italic:
					ToggleSelectionStyle(AtomFontStyle.Italic);
					break;
				case TextFontStyle.Underline:
					ToggleSelectionStyle(AtomFontStyle.Underline);
					break;
				case TextFontStyle.Strikeout:
					ToggleSelectionStyle(AtomFontStyle.Strikeout);
					break;
			}

			CloseUndoFrame();
		}

		/// <summary>
		/// Decides from the first selected position only. If that character already has the style,
		/// it is removed from the whole selection; otherwise it is added to all of it. Example:
		/// selecting "ab" where only "a" is bold removes bold from both. Returns early with no
		/// selection or `AtomFontStyle.None`.
		/// </summary>
		public void ToggleSelectionStyle(AtomFontStyle style)
		{
			if (style == AtomFontStyle.None)
				return;

			TextPosition pos;
			TextPosition end;
			GetOrderedSelection(out pos, out end, true);
			if (pos == null)
				return;

			bool remove = _textContent.TextFormatAt(pos).FontDescr.GetStyleAttribute(style);
			if (remove)
				RemoveSelectedFontStyle(style);
			else
				AddSelectedFontStyle(style);
		}

		public void ChooseAndSetFont()
		{
		}

		/// <summary>
		/// Applies a complete text format to the ordered selection, using the same save-and-rebuild
		/// of caret and selection as `ChangeSelectedTextFormatting`. Here the selection is read
		/// from `_selectionStart`/`_selectionEnd` and always restored. The view is scrolled to the
		/// rebuilt caret, or the current one if rebuilding gives null. The caret is set after the
		/// selection is restored.
		/// </summary>
		public void SetTextFormat(TextFormatting format)
		{
			TextPosition start;
			TextPosition end;
			GetOrderedSelection(out start, out end);
			if (start == null)
				// no selection
				return;

			_undoStack.RegisterTextFormat(start, end, format);

			Paragraph oldStartPara;
			Paragraph oldEndPara;
			int oldStartOffset;
			int oldEndOffset;

			Paragraph currParagraph;
			int currOffset;

			_textContent.PositionToParaOffset(_selectionStart, out oldStartPara, out oldStartOffset);
			_textContent.PositionToParaOffset(_selectionEnd, out oldEndPara, out oldEndOffset);
			_textContent.PositionToParaOffset(CurrentPosition, out currParagraph, out currOffset);

			_textContent.SetTextFormat(start, end, format);

			TextPosition newCurrentPos = TextContent.ParaOffsetToPosition(currParagraph, currOffset);

			_startLine = MakePositionVisible(_startLine, newCurrentPos ?? CurrentPosition);
			ResetStartLine(_startLine);

			SetSelection(TextContent.ParaOffsetToPosition(oldStartPara, oldStartOffset),
				TextContent.ParaOffsetToPosition(oldEndPara, oldEndOffset), true);

			SetCurrentPosition(newCurrentPos);

			Invalidate();
			MarkAsModified();
		}

		/// <summary>
		/// Same sequence as `SetTextFormat`. The undo record wraps the font in a format with black
		/// text and a transparent background, and the content is changed through `SetFont`.
		/// </summary>
		public void SetFont(FontDescr fdescr)
		{
			TextPosition start;
			TextPosition end;
			GetOrderedSelection(out start, out end);
			if (start == null)
				// no selection
				return;

			_undoStack.RegisterTextFormat(start, end, new TextFormatting(fdescr, Color.Black, Color.Transparent));

			Paragraph oldStartPara;
			Paragraph oldEndPara;
			int oldStartOffset;
			int oldEndOffset;

			Paragraph currParagraph;
			int currOffset;

			_textContent.PositionToParaOffset(_selectionStart, out oldStartPara, out oldStartOffset);
			_textContent.PositionToParaOffset(_selectionEnd, out oldEndPara, out oldEndOffset);
			_textContent.PositionToParaOffset(CurrentPosition, out currParagraph, out currOffset);

			_textContent.SetFont(fdescr, start, end);

			TextPosition newCurrentPos = TextContent.ParaOffsetToPosition(currParagraph, currOffset);

			_startLine = MakePositionVisible(_startLine, newCurrentPos ?? CurrentPosition);
			ResetStartLine(_startLine);

			SetSelection(TextContent.ParaOffsetToPosition(oldStartPara, oldStartOffset),
				TextContent.ParaOffsetToPosition(oldEndPara, oldEndOffset), true);

			SetCurrentPosition(newCurrentPos);

			Invalidate();
			MarkAsModified();
		}

		/// <summary>
		/// Selects everything first. If that yields no selection, the format is assigned directly
		/// to the chunk at the end position. The selection is always cleared afterward.
		/// </summary>
		public void SetAllTextFormat(TextFormatting tf)
		{
			SelectAll();
			if (!HasSelection())
				_textContent.ChunkFromPosition(_textContent.EndPositionOf()).TextFormat = tf;
			else
				SetTextFormat(tf);
			ClearSelection();
		}

		/// <summary>
		/// Without a selection, the range collapses to the caret, so the caret's paragraph is
		/// formatted. The selection is saved and restored only when there was one. The caret is
		/// always rebuilt from its paragraph and offset.
		/// </summary>
		public void SetParagraphFormat(ParaFormatting format)
		{
            TextPosition start;
			TextPosition end;
			GetOrderedSelection(out start, out end);

			bool hadSelection = true;

			if (start == null)
			{
				start = end = CurrentPosition;
				hadSelection = false;
			}

			_undoStack.RegisterParaFormat(start, end, format);

			Paragraph oldStartPara = null;
			Paragraph oldEndPara = null;
			int oldStartOffset = 0;
			int oldEndOffset = 0;

			if (hadSelection)
			{
				_textContent.PositionToParaOffset(start, out oldStartPara, out oldStartOffset);
				_textContent.PositionToParaOffset(end, out oldEndPara, out oldEndOffset);
			}

			Paragraph currParagraph;
			int currOffset;
			_textContent.PositionToParaOffset(CurrentPosition, out currParagraph, out currOffset);

			_textContent.SetParaFormat(start, end, format);

			_startLine = MakePositionVisible(_startLine, CurrentPosition);
			ResetStartLine(_startLine);

			if (hadSelection)
				SetSelection(TextContent.ParaOffsetToPosition(oldStartPara, oldStartOffset), 
					TextContent.ParaOffsetToPosition(oldEndPara, oldEndOffset), true);

			SetCurrentPosition(TextContent.ParaOffsetToPosition(currParagraph, currOffset));

			Invalidate();
			MarkAsModified();
		}

		/// <summary>
		/// Sets both line leading and paragraph leading to the same value. The undo record is given
		/// the paragraph format at the caret, read before the change, for the whole range. No
		/// selection means only the caret's paragraph changes.
		/// </summary>
		public void SetLineAndParaLeading(int leading)
		{
			TextPosition start;
			TextPosition end;
			GetOrderedSelection(out start, out end);

			bool hadSelection = true;
			if (start == null)
			{
				start = end = CurrentPosition;
				hadSelection = false;
			}

			_undoStack.RegisterParaFormat(start, end, _textContent.ParaFormatAt(CurrentPosition));

			Paragraph oldStartPara = null;
			Paragraph oldEndPara = null;
			int oldStartOffset = 0;
			int oldEndOffset = 0;

			if (hadSelection)
			{
				_textContent.PositionToParaOffset(start, out oldStartPara, out oldStartOffset);
				_textContent.PositionToParaOffset(end, out oldEndPara, out oldEndOffset);
			}

			Paragraph currParagraph;
			int currOffset;
			_textContent.PositionToParaOffset(CurrentPosition, out currParagraph, out currOffset);

			_textContent.SetLineLeading(start, end, leading);
			_textContent.SetParaLeading(start, end, leading);

			_startLine = MakePositionVisible(_startLine, CurrentPosition);
			ResetStartLine(_startLine);

			if (hadSelection)
				SetSelection(TextContent.ParaOffsetToPosition(oldStartPara, oldStartOffset),
					TextContent.ParaOffsetToPosition(oldEndPara, oldEndOffset), true);

			SetCurrentPosition(TextContent.ParaOffsetToPosition(currParagraph, currOffset));

			Invalidate();
			MarkAsModified();
		}

		/// <summary>
		/// Applies `formats[i]` to paragraph `startIdx + i`. Example: `startIdx` 2 and `nParas` 3
		/// format paragraphs 2, 3 and 4 with entries 0 to 2. `formats` needs at least `nParas`
		/// entries. Indexes with no paragraph are skipped. Nothing is registered on the undo stack
		/// here.
		/// </summary>
		public void SetParagraphFormatRange(int startIdx, int nParas, List<ParaFormatting> formats)
		{
			Paragraph oldStartPara = null;
			Paragraph oldEndPara = null;
			int oldStartOffset = 0;
			int oldEndOffset = 0;

			if (HasSelection())
			{
				_textContent.PositionToParaOffset(_selectionStart, out oldStartPara, out oldStartOffset);
				_textContent.PositionToParaOffset(_selectionEnd, out oldEndPara, out oldEndOffset);
			}
			else
				oldStartPara = null;

			Paragraph currParagraph;
			int currOffset;
			_textContent.PositionToParaOffset(CurrentPosition, out currParagraph, out currOffset);

			for (int i = 0; i < nParas; i++)
			{
				Paragraph para = _textContent.NthParagraph(i + startIdx);
				if (para != null)
					_textContent.SetParaFormat(para.StartPositionOf(), para.StartPositionOf(), formats[i]);
			}

			_startLine = MakePositionVisible(_startLine, CurrentPosition);
			ResetStartLine(_startLine);

			if (oldStartPara != null)
				SetSelection(TextContent.ParaOffsetToPosition(oldStartPara, oldStartOffset),
				TextContent.ParaOffsetToPosition(oldEndPara, oldEndOffset));

			SetCurrentPosition(TextContent.ParaOffsetToPosition(currParagraph, currOffset));

			Invalidate();
			MarkAsModified();
		}

		/// <summary>
		/// Drops a selection or highlights that no longer point into the current content. Returns
		/// true if the caret is still live. Otherwise it scrolls to the first line, puts the caret
		/// at the end of the content, clears the selection and returns false. It also returns false
		/// when there is no content or no end position.
		/// </summary>
		private bool ValidateCachedPositions()
		{
			if (_textContent == null)
				return false;

			ValidateSelection();
			ValidateHighlights();

			if (IsLivePosition(_currentPosition))
				return true;

			TextPosition endPosition = _textContent.EndPositionOf();
			if (endPosition == null)
				return false;

			bool preserveSelection = HasSelection();
			_startLine = _textContent.GetFirstLine();
			ResetStartLine(_startLine);
			_currentPosition = endPosition;
			SetSelection(null, null, preserveSelection);

			Invalidate();
			return false;
		}

		private void ValidateSelection()
		{
			if (!HasSelection() || (IsLivePosition(_selectionStart) && IsLivePosition(_selectionEnd)))
				return;

			SetSelection(null, null, true);
		}

		private void ValidateHighlights()
		{
			if (_highlights == null)
				return;

			// Walks backward so that `RemoveAt` never shifts an entry that has not been checked
			// yet.
			for (int i = _highlights.Count - 1; i >= 0; i--)
			{
				var highlight = _highlights[i];
				if (!IsLivePosition(highlight.startPos) || !IsLivePosition(highlight.endPos))
					_highlights.RemoveAt(i);
			}
		}

		/// <summary>
		/// Live means non-null, owned by this exact content object (reference comparison) and valid
		/// in it. Positions kept from replaced content fail the ownership test.
		/// </summary>
		private bool IsLivePosition(TextPosition pos)
		{
			return pos != null && ReferenceEquals(pos.Content, _textContent) && _textContent.ValidatePosition(pos);
		}

		/// <summary>
		/// A null position is never stored. It triggers `ValidateCachedPositions`, which can move
		/// the caret to the end of the content.
		/// </summary>
		private void SetCurrentPosition(TextPosition pos)
		{
			if (pos == null)
			{
				ValidateCachedPositions();
				return;
			}

			CurrentPosition = pos;
		}
		
		/// <summary>
		/// sets the position - this method guarantees that the position
		/// you give it will be filled
		/// </summary>
		/// <param name="pos">the position to move to</param>
		private void SafeMoveTo(bool refreshSpelling, TextPosition pos)
		{
			// stop resizing images when the position changes
			ClearResizingChunk();

			bool modified;
			// Copies the caret before moving so the spelling update can work from the old
			// position. If that old position is no longer valid, a full refresh is done instead.
			TextPosition lastPosition = new TextPosition(CurrentPosition);
			SafeMoveToPosition(pos, out modified);
			EvaluatePosition(false);

			// A full spelling refresh is done when requested, when the view scrolled, or when the
			// old position is stale. Otherwise an incremental `Move` update runs.
			if (refreshSpelling | modified || !_textContent.ValidatePosition(lastPosition))
				UpdateSpelling(MsgWndActionType.Refresh, null);
			else
				UpdateSpelling(MsgWndActionType.Move, lastPosition);

			if (modified)
				Invalidate();
		}

		/// <summary>
		/// I mean moving the insertion point - this routine doesn't
		/// care whether its visible or not
		/// </summary>
		/// <param name="pos">the position you to move to</param>
		/// <param name="doInvalidate">tells you whether the view changed, forcing a repaint</param>
		private void SafeMoveToPosition(TextPosition pos, out bool doInvalidate)
		{
			// Horizontal scrolling applies only in no-wrap mode. Example with width 200, offset 0
			// and caret x 250.3: the caret is off the right side, so the offset becomes 250 - 200
			// + 2 = 52 with a thin cursor. A caret left of the offset sets the offset to its
			// rounded x.
			doInvalidate = false;

			TextLine validatedStartLine;
			if (_noWrap)
			{
				TextPosition posNotNull = pos;
				if (posNotNull == null)
					posNotNull = pos;
				float x;
				float y;
				_textContent.PositionToXY(_startLine, posNotNull, out x, out y);

				int contentWidth = ContentWidth();
				int extraNeeded = AppMngr.SettingsCache.MsgWndThickCursor ? 2 : 1; // one extra pixel needed to ensure cursor is visible (2 for thick cursor)
				extraNeeded++; // something in the xpl to image conversion seems to lose a pixel

				int oldOffset = ContentXOffset;

				if (x < ContentXOffset) // too far left
					ContentXOffset = (int)(x + 0.5f);
				else if (x > ContentXOffset + contentWidth) // too far right
					ContentXOffset = Math.Max(0, (int)(x + 0.5f) - contentWidth + extraNeeded);
				else if (ContentXOffset > 0)
				{
					// check the end of the line, to make sure its still in view
					float xEnd;
					// When already scrolled, this checks that the end of the first visible line
					// still reaches the right edge. Example: offset 100, width 200, line end 230
					// gives 300 > 230, so the offset drops to 230 - 200 + 2 = 32, never below 0.
					_textContent.PositionToXY(_startLine, _startLine.EndPositionOf(), out xEnd, out y);
					if (ContentXOffset + contentWidth > xEnd)
						ContentXOffset = Math.Max(0, (int)(xEnd + 0.5) - contentWidth + extraNeeded);
				}
				// Only a change of horizontal offset counts as needing a repaint here. Vertical
				// scrolling sets the flag separately below.
				doInvalidate = (oldOffset != ContentXOffset);
			}

			CurrentPosition = pos;

			// `MakePositionVisible` returns the start line that keeps the caret on screen. A
			// different object means the view scrolled vertically.
			validatedStartLine = MakePositionVisible(_startLine, pos);
			if (!ReferenceEquals(validatedStartLine, _startLine))
			{
				ResetStartLine(validatedStartLine);
				doInvalidate = true;
			}
		}

		/// <summary>
		/// Rechecks spelling only for the visible lines, from the start of `_startLine` to the end
		/// of `_endLine`. Returns if any of these is missing.
		/// </summary>
		public void RefreshSpelling()
		{
			if (_startLine == null || _endLine == null || _startLine.StartPositionOf() == null || _endLine.EndPositionOf() == null)
				return;

			ReevaluateSpellingFrom(_startLine.StartPositionOf(), _endLine.EndPositionOf());
		}

		/// <summary>
		/// Moves the caret to the end of the given paragraph, then deletes the range that starts
		/// and ends there. `DeleteText` may update `_startLine` through its `ref` parameter. The
		/// caret moves to the returned position, if any.
		/// </summary>
		public void JoinParagraphs(int paraIdx)
		{
			Paragraph para = _textContent.NthParagraph(paraIdx);
			SafeMoveTo(true, para.EndPositionOf());

			TextPosition pos = _textContent.DeleteText(CurrentPosition, CurrentPosition, ref _startLine, out bool startLineWasDeleted);
			if (pos != null)
			{
				SafeMoveTo(true, pos);
				ResetStartLine(_startLine);
			}

			Invalidate();
			MarkAsModified();
		}

		/// <summary>
		/// Revalidates cached positions first and stops if the caret is still invalid. Otherwise it
		/// splits at the caret and moves to the start of the new paragraph.
		/// </summary>
		public void NewParagraph()
		{
			ValidateCachedPositions();
			if (!_textContent.ValidatePosition(CurrentPosition))
				return;

			Paragraph para = _textContent.NewParagraph(CurrentPosition);
			SafeMoveTo(true, para.StartPositionOf());

			ResetStartLine(_startLine);
			Invalidate();
			MarkAsModified();
		}

		/// <summary>
		/// Callers bracket a group of edits between this and `CloseUndoFrame` so that one undo
		/// reverses them all.
		/// </summary>
		public void OpenUndoFrame()
		{
			_undoStack.OpenFrame(false);
		}

		public void CloseUndoFrame()
		{
			_undoStack.CloseFrame();
		}

		/// <summary>
		/// Clears both the redo and undo histories.
		/// </summary>
		public void ClearUndo()
		{
			_undoStack.ClearRedo();
			_undoStack.ClearUndo();
		}

		public TextPosition XYToPosition(int x, int y, bool returnClosest)
		{
            return XYToPosition(x, y, returnClosest, out _, out _, out _);
		}

		/// <summary>
		/// Converts window coordinates to client-area coordinates, measured from the first visible
		/// line. The hit chunk and offsets are returned too. Mouse handlers add `ContentXOffset` to
		/// x before calling.
		/// </summary>
		public TextPosition XYToPosition(int x, int y, bool returnClosest, out ContentChunk chunk, out float offX, out float offY)
		{
			Rectangle r = ClientRect;
			float lx = x - r.X;
			float ly = y - r.Y;
			return _textContent.XYToPosition(_startLine, lx, ly, returnClosest, out chunk, out offX, out offY);
		}

		/// <summary>
		/// Reverse of `XYToPosition`: content coordinates are shifted by the client rectangle and
		/// rounded half up. Example: 10.5 becomes 11.
		/// </summary>
		private void PositionToXY(TextPosition pos, out int x, out int y)
		{
			Rectangle r = ClientRect;
			float fx;
			float fy;
			_textContent.PositionToXY(_startLine, pos, out fx, out fy);
			fx += r.X;
			fy += r.Y;
			x = (int)(fx + 0.5f);
			y = (int)(fy + 0.5f);
		}

        /// <summary>
        /// A positive `inSoManyLines` is checked first. Example: a limit of 3 with 4 laid-out lines
        /// returns false. Zero or less skips the line check. The full text extent must then fit the
        /// bounding box in both width and height.
        /// </summary>
        public override bool DoesTheTextFit(int inSoManyLines)
		{
			if (inSoManyLines > 0 && _textContent.GetTotalLines() > inSoManyLines)
				return false;

			_textContent.GetFullExtent(out float actualWidth, out float actualHeight);

			if (actualWidth <= _boundingBox.Width &&
				 actualHeight <= _boundingBox.Height)
				 return true;

			return false;
		}

		#region Event Handlers
		/// <summary>
		/// Shows an I-beam outside design mode when the text is selectable. In all other cases it
		/// defers to the base cursor.
		/// </summary>
		public override void ClientCursor(Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea)
		{
			if (!bInDesignMode && Selectable)
			{
				cursor = AtomCursors.IBeam;
			}
			else
			{
				base.ClientCursor(p, bInDesignMode, ref cursor, ref bInEditableArea);
			}
		}

		/// <summary>
		/// Checks run in order: close the symbol window, route to an in-place edited child, capture
		/// the mouse, start a chunk resize on left click, then place the caret. Caret placement
		/// happens only for the move-cursor style responses, and only when no chunk handled the
		/// click.
		/// </summary>
		public override void OnMouseDown(MouseEventArgs e)
		{
			CloseSymbolWindow();

			if (RouteMouseToChild(ref e, out Atom hitChild))
			{
				hitChild.OnMouseDown(e);
				return;
			}

			MouseCapture = true;

			if (e.Button == MouseButtons.Left && _textContent.HasResizingChunk)
			{
				if (_textContent.BeginResizing(e.X - ClientRect.X, e.Y - ClientRect.Y, _startLine))
					return;
			}

			if (IsMoveCursorResponse(ResponseForMode))
			{
				ClearSelection();

				ContentChunk chunk;
				float x, y;
				// `ContentXOffset` is added so clicks land on the right character when the line is
				// scrolled horizontally.
				int ptX = e.X + ContentXOffset;
				TextPosition pos = XYToPosition(ptX, e.Y, true, out chunk, out x, out y);

				if (chunk == null || !ChunkHandleMouseDown(chunk, pos, e))
				{
					// With Shift held the selection is extended to the click; otherwise the caret
					// moves there and the selection stays cleared.
					if (((KeyState.ModifierKeys) & Keys.Shift) == Keys.Shift)
						ExtendSelection(pos);
					else
						SafeMoveTo(false, pos);

					_mainWindow.ShowCaret(this);
				}
			}
		}

		/// <summary>
		/// The three responses that all place the caret on click and extend the selection on drag.
		/// </summary>
		private static bool IsMoveCursorResponse(MsgWndResponse response)
		{
			return response == MsgWndResponse.MoveCursor ||
				   response == MsgWndResponse.SpeakWord ||
				   response == MsgWndResponse.ShowSymbol;
		}

		/// <summary>
		/// Routing happens only while editing in place. The first child whose box contains the
		/// point wins, and `e` is replaced with coordinates relative to that child, so the caller
		/// forwards child-local positions.
		/// </summary>
		private bool RouteMouseToChild(ref MouseEventArgs e, out Atom hitChild)
		{
			if (!_editingInPlace)
			{
				hitChild = null;
				return false;
			}

			var p = new Point(e.X, e.Y);
			foreach (Atom child in Children)
			{
				if (child.ContainsParentPoint(p))
				{
					e = new MouseEventArgs(e.Button, e.Clicks, e.X - child.BoundingBox.X, e.Y - child.BoundingBox.Y, e.Delta);
					hitChild = child;
					return true;
				}
			}

			hitChild = null;
			return false;
		}

		/// <summary>
		/// An active resize takes every move. Otherwise a hover over a resizable chunk sets its
		/// resize cursor. A left-button drag extends the selection or lets the chunk handle the
		/// drag.
		/// </summary>
		public override void OnMouseMove(MouseEventArgs e)
		{
			if (_textContent.CurrentlyResizing)
			{
				_textContent.UpdateResizing(e.X - ClientRect.X, e.Y - ClientRect.Y);
				return;
			}

			// If someone's editing, let it route to them.
			if (RouteMouseToChild(ref e, out Atom hitChild))
			{
				Cursor = AtomCursors.Arrow;
				hitChild.OnMouseMove(e);
				return;
			}

			Cursor = AtomCursors.IBeam;

			// are we over a resizable object?
			if (e.Button == MouseButtons.None && _textContent.HasResizingChunk)
			{
				Cursor = _textContent.ResizeCursorFromXY(_startLine, e.X - ClientRect.X, e.Y - ClientRect.Y);
				return;
			}

			if (e.Button != MouseButtons.Left)
				return;

			if (IsMoveCursorResponse(ResponseForMode))
			{
				ContentChunk chunk;
				float x, y;

				int ptX = e.X + ContentXOffset;

				// extend the selection to the line before the visible lines
				// for the start line, or after the visible lines for the end line
				if (e.Y > BoundingBox.Height)
				{
					// Dragging below the window extends the selection into the line after the last
					// visible one, one line per move event.
					TextLine nextLine = _textContent.NextLine(_endLine);
					if (nextLine != null)
					{
						// `PosFromX` takes line coordinates, so the client offset that
						// `XYToPosition` would subtract is removed here by hand.
						ptX -= ClientRect.X;
						TextPosition pos = nextLine.PosFromX(ptX, true, out chunk, out x);
						ExtendSelection(pos);
						return;
					}
				}
				else if (e.Y < 0)
				{
					// Dragging above the window extends into the line just before the first
					// visible one.
					TextLine prevLine = _textContent.PrevLine(_startLine);
					if (prevLine != null)
					{
						ptX -= ClientRect.X;
						TextPosition pos = prevLine.PosFromX(ptX, true, out chunk, out x);
						ExtendSelection(pos);
						return;
					}
				}
				else
				{
					TextPosition pos = XYToPosition(ptX, e.Y, true, out chunk, out x, out y);
					if (chunk == null || !ChunkHandleMouseDrag(chunk, pos, e))
					{
						ExtendSelection(pos);
					}
				}
			}
		}

		/// <summary>
		/// Ends an active resize first. Otherwise it routes to an in-place edited child, or
		/// releases capture. The capture state from before the release is passed to the selection
		/// response. Script `Selected`/`RightSelected` events fire only in Use mode, after the
		/// awaited response finishes.
		/// </summary>
		public override async void OnMouseUp(MouseEventArgs e)
		{
			if (_textContent.CurrentlyResizing)
			{
				EndResizing();
				MouseCapture = false;
				return;
			}

			// Check if the mouse click is over a child that is being edited.
			Atom hitChild;
			if (RouteMouseToChild(ref e, out hitChild))
			{
				hitChild.OnMouseUp(e);
				return;
			}

			bool hadCapture = MouseCapture;

			MouseCapture = false;

			if (e.Button == MouseButtons.Left)
			{
				await RespondToMouseSelection(e, hadCapture);
				if (Mode == ApplicationMode.Use)
					HandleEvent(ScriptEventType.Selected);
			}
			else if (e.Button == MouseButtons.Right)
			{
				await RespondToRightMouseSelection(e);
				if (Mode == ApplicationMode.Use)
					HandleEvent(ScriptEventType.RightSelected);
			}
		}
		#endregion
	}
}
