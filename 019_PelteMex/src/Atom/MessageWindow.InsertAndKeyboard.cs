/*
 * Inserts content at the cursor of the rich-text area (plain text, symbol buttons, inline images,
 * embedded atoms, slots, pauses, speech styles) and turns key, key-press, system-button and
 * drag-drop input into those edits. Most insert paths follow one order: delete any selection,
 * apply a pending clear or auto-capitalization, insert through `_textContent` (which returns the
 * position after the new content), move the cursor there, redraw, register the change on
 * `_undoStack` and mark the content modified. Several paths are wrapped in
 * `_mainWindow.PreMsgWndInsert`/`PostMsgWndInsert`. Shared state such as `_capitalizeNext`,
 * `_accent`, `ClearNext` and `_suspendAuto` carries intent between calls, so one key press or
 * insert can change how the next one behaves.
 */
using PelteMex.Interfaces;
using PelteMex.LWData;
using System.Globalization;

namespace PelteMex.Atom;

using PelteMex.AtlasCore.NetStandard;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Themes;
using PelteMex.Core;
using System;
using System.Threading.Tasks;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Input;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;
using KeyEventArgs = PelteMex.AtlasCore.Base.Input.KeyEventArgs;
using DragEventArgs = PelteMex.AtlasCore.Base.Input.DragEventArgs;
using KeyPressEventArgs = PelteMex.AtlasCore.Base.Input.KeyPressEventArgs;
using DragDropEffects = PelteMex.AtlasCore.Base.Input.DragDropEffects;

/// <summary>
/// MessageWindow — editable/viewable rich-text area.
/// </summary>
public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>, IOnScreenKeyboardInput
{
		/// <summary>
		/// When symbols are disallowed, the button collapses to its plain text without autospace,
		/// and that insert registers its own undo. Otherwise the button is inserted with its
		/// symbol, sound and speech text, and the undo entry stores the encoded button markup
		/// rather than the bare text, so redo can rebuild the button.
		/// </summary>
		public void InsertButton(string text, SymbolReference symbolRef, string soundFile = null, string speechText = null)
		{
			if (DontAllowSymbols)
			{
				DoInsertText(text, false);
				return;
			}
			if (HasSelection())
			{
				DeleteSelection();
			}
			// `ClearNext` is consumed once: it is reset whether or not the clear actually runs,
			// and the clear runs only when both `ClearAfterSpeech` and `Autoprocessing` are set.
			if (ClearNext)
			{
				if (ClearAfterSpeech && Autoprocessing)
				{
					DoClear();
				}
				ClearNext = false;
			}
			EntrySpeakStem();
			// The undo start is taken after the selection delete and any clear, so the registered
			// range covers only the inserted button.
			MWUndoPosition start = new MWUndoPosition(CurrentPosition);
			// `_capitalizeNext` is cleared even when the text doesn't start lowercase. "hello"
			// becomes "Hello", while "9am" stays unchanged and still uses up the flag.
			if (Autocapitalize && _capitalizeNext && Autoprocessing)
			{
				_capitalizeNext = false;
				if (!string.IsNullOrEmpty(text) && char.IsLower(text[0]))
				{
					string s = new string(char.ToUpper(text[0]), 1);
					if (text.Length > 1)
						text = s + text.Substring(1);
					else
						text = s;
				}
			}
			// The returned position is just after the button; it becomes both the new cursor and
			// the undo end.
			TextPosition after = _textContent.InsertSymButton(text, symbolRef, _symbolateSymHt, CurrentPosition, soundFile, speechText);
			EntrySpeakText(text);
			SafeMoveTo(false, after);
			ResetStartLine(_startLine);
			Invalidate();
			MWUndoPosition end = new MWUndoPosition(after);
			_undoStack.RegisterInsert(SymButtonChunk.EncodeMarkup(text, symbolRef), start, end);
			MarkAsModified();
		}

		public void InsertImage(SymbolReference symRef)
		{
			InsertImage(symRef, -1, -1);
		}

		/// <summary>
		/// A string id is wrapped in a `SymbolReference` built on the main window's media manager;
		/// -1 for width and height asks `CalculateImageDimensions` to derive them.
		/// </summary>
		public void InsertImage(string symbolId)
		{
			InsertImage(new SymbolReference(symbolId, 0, _mainWindow.MediaManager), -1, -1);
		}

		public void InsertImage(string symbolId, int wd, int hgt)
		{
			InsertImage(new SymbolReference(symbolId, 0, _mainWindow.MediaManager), wd, hgt);
		}

		/// <summary>
		/// A null reference does nothing. Size is resolved before any edit. The undo start is taken
		/// as the position just before the returned insertion point, not captured beforehand.
		/// </summary>
		public void InsertImage(SymbolReference symbolRef, int wd, int hgt)
		{
			if (symbolRef == null)
				return;
			CalculateImageDimensions(symbolRef, ref wd, ref hgt);
			// Paired with the `PostMsgWndInsert` call at the end, so the main window sees the
			// whole insert as one operation.
			_mainWindow.PreMsgWndInsert(this, "");
			if (HasSelection())
			{
				DeleteSelection();
			}
			EntrySpeakStem();
			TextPosition after = _textContent.InsertInlineImage(symbolRef, wd, hgt, CurrentPosition);
			SafeMoveTo(false, after);
			ResetStartLine(_startLine);
			Invalidate();
			TextPosition start = _textContent.PrevPosition(after);
			_undoStack.RegisterInsert(ImageChunk.EncodeMarkup(symbolRef, wd, hgt), start, after);
			MarkAsModified();
			_mainWindow.PostMsgWndInsert(this, false, false);
		}

		/// <summary>
		/// A size ≤ 0 means "derive". Each defaulted axis starts from the native size, capped at
		/// `MAX_DROP_IMAGE_SIZE`, then the pair is shrunk to fit the content area. A defaulted axis
		/// is then recomputed from the other to keep the native aspect ratio. Example: request
		/// (400, -1) with native 800×600, no cap hit and a fit: width stays 400 and height becomes
		/// 400*600/800 = 300. When both are defaulted, only width is recomputed, from height,
		/// because of the early return.
		/// </summary>
		void CalculateImageDimensions(SymbolReference symbolRef, ref int width, ref int height)
		{
			int nativeWidth = symbolRef.NativeWidth;
			int nativeHeight = symbolRef.NativeHeight;
			int requestedWidth = width;
			int requestedHeight = height;
			if (width <= 0)
			{
				width = nativeWidth;
				if (width > MAX_DROP_IMAGE_SIZE)
				{
					width = MAX_DROP_IMAGE_SIZE;
				}
			}
			if (height <= 0)
			{
				height = nativeHeight;
				if (height > MAX_DROP_IMAGE_SIZE)
				{
					height = MAX_DROP_IMAGE_SIZE;
				}
			}
			float nPercent;
			if (NeedToScaleImage(width, height, out nPercent))
			{
				width = (int)((float)width * nPercent);
				height = (int)((float)height * nPercent);
			}
			if (requestedWidth <= 0)
			{
				width = (int)((float)(height * nativeWidth) / (float)nativeHeight);
				return;
			}
			if (requestedHeight <= 0)
			{
				height = (int)((float)(width * nativeHeight) / (float)nativeWidth);
			}
		}

		/// <summary>
		/// The usable area is the content's maximum width and height minus 20 each. The smaller of
		/// the two ratios is used so both sides fit. Example: a 520×320 content area gives 500×300.
		/// For a 1000×400 image the ratios are 0.5 and 0.75, so 0.5 is chosen, giving 500×200.
		/// `nPercent` stays 0 when no scaling is needed.
		/// </summary>
		bool NeedToScaleImage(int imageWd, int imageHgt, out float nPercent)
		{
			nPercent = 0f;
			float maxWidth = _textContent.MaxWidth - 20f;
			float maxHeight = _textContent.MaxHeight - 20f;
			if ((float)imageWd <= maxWidth && (float)imageHgt <= maxHeight)
			{
				return false;
			}
			float widthRatio = maxWidth / (float)imageWd;
			float heightRatio = maxHeight / (float)imageHgt;
			if (heightRatio < widthRatio)
				nPercent = heightRatio;
			else
				nPercent = widthRatio;
			return true;
		}

		/// <summary>
		/// The atom loses its `AllowSend` capability before being embedded; the rest mirrors
		/// `InsertImage`, with undo storing the atom's encoded markup.
		/// </summary>
		public void InsertAtom(Atom atom)
		{
			atom.Capabilities &= ~Capability.AllowSend;
			_mainWindow.PreMsgWndInsert(this, "");
			if (HasSelection())
			{
				DeleteSelection();
			}
			EntrySpeakStem();
			TextPosition after = _textContent.InsertInlineAtom(atom, CurrentPosition);
			SafeMoveTo(false, after);
			ResetStartLine(_startLine);
			Invalidate();
			TextPosition start = _textContent.PrevPosition(after);
			_undoStack.RegisterInsert(AtomChunk.EncodeMarkup(atom), start, after);
			MarkAsModified();
			_mainWindow.PostMsgWndInsert(this, false, false);
		}

		/// <summary>
		/// Only atoms hosted in this window's content are relaid out. `AfterChunkResize` returns
		/// the adjusted cursor position, which is then reapplied. The base handler runs either way.
		/// </summary>
		public override void AfterOwnedAtomResized(Atom atom)
		{
			ContentChunk chunk = ChunkFromAtom(atom);
			if (chunk != null)
			{
				TextPosition pos = _textContent.AfterChunkResize(chunk, CurrentPosition);
				SafeMoveTo(true, pos);
				Invalidate();
			}
			base.AfterOwnedAtomResized(atom);
		}

		/// <summary>
		/// The cursor is put at offset 0 of the hosting chunk, then the same delete used by the
		/// Delete key runs there, so the chunk is removed before the atom goes away.
		/// </summary>
		public override void BeforeOwnedAtomDeleted(Atom atom)
		{
			ContentChunk chunk = ChunkFromAtom(atom);
			if (chunk != null)
			{
				TextPosition pos = new TextPosition(chunk, 0);
				SafeMoveTo(false, pos);
				DoDelete();
			}
			base.BeforeOwnedAtomDeleted(atom);
		}

		/// <summary>
		/// Linear scan of every line and chunk, comparing atoms by reference. It returns the first
		/// match, or null when the atom isn't hosted here; cost grows with document length.
		/// </summary>
		ContentChunk ChunkFromAtom(Atom atom)
		{
			TextLine line = _textContent.GetFirstLine();
			while (line != null)
			{
				foreach (ContentChunk contentChunk in line.Chunks)
				{
					AtomChunk atomChunk;
					if ((atomChunk = (contentChunk as AtomChunk)) != null && atomChunk.Atom == atom)
					{
						return contentChunk;
					}
				}
				line = _textContent.NextLine(line);
			}
			return null;
		}

		/// <summary>
		/// The dialog may be unavailable (null), in which case nothing happens. A chosen id is
		/// prefixed with "SYM:" and passed to the string overload, so default sizing applies.
		/// </summary>
		public async Task AskAndInsertImage()
		{
			using (ISymbolPickerDialog sp = AppMngr.GetSystemDialog<ISymbolPickerDialog>(this.MainWindow))
			{
				if (sp != null)
				{
					sp.InitializeDialog(this.MainWindow.MediaManager, "Select Symbol", null, true, false, false);
					if (await sp.ShowDlg() == DialogReturn.Ok && sp.SelectedSymbolId != null)
					{
						this.InsertImage("SYM:" + sp.SelectedSymbolId);
					}
				}
			}
		}

		/// <summary>
		/// Drops are refused while a system dialog is open. Images, text and sound are offered as a
		/// copy; anything else is refused.
		/// </summary>
		public override void OnDragEnter(DragEventArgs e)
		{
			IDataObjectHelper data = e.Data;
			if (_mainWindow.InSystemDialog())
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			if (data.HasImage() || data.HasText() || data.HasSound())
			{
				e.Effect = DragDropEffects.Copy;
				return;
			}
			e.Effect = DragDropEffects.None;
		}

		/// <summary>
		/// Drops proceed only in Use mode, or in Design mode when the edit mode isn't
		/// `PlayAndDesignMode`. For example, Design with `PlayAndDesignMode` returns at once, and
		/// any other mode also returns.
		/// </summary>
		public override void OnDragDrop(DragEventArgs e)
		{
			if (Mode != ApplicationMode.Use && (Mode != ApplicationMode.Design || _editMode == MessageWindowEditMode.PlayAndDesignMode))
			{
				return;
			}
			IDataObjectHelper data = e.Data;
			if (_mainWindow.InSystemDialog())
			{
				return;
			}
			// Design-mode drops are bracketed by pre- and post-page-edit calls with the same
			// label; the post call is skipped if the page can't be found.
			if (Mode == ApplicationMode.Design)
			{
				MainWindowHost.OnPrePageEdit(this.PageOf(), "Drag & Drop");
			}
			// Only one payload is used, in the order image, then a `SymbolReference` object, then
			// text, then sound.
			if (data.HasImage())
			{
				SymbolReference symbolReference = data.ToSymbolRef(_mainWindow.MediaManager);
				if (symbolReference != null)
				{
					int _ = symbolReference.NativeWidth;
					// The cursor moves to the drop point before each insert, so content lands
					// under the pointer; if the point maps to no position, the current cursor is
					// kept.
					MoveToXY(e.X, e.Y);
					InsertImage(symbolReference);
				}
			}
			else
			{
				if (data.HasType(typeof(SymbolReference)))
				{
					SymbolReference symbolRef = (SymbolReference)data.GetData(typeof(SymbolReference));
					MoveToXY(e.X, e.Y);
					InsertImage(symbolRef);
				}
				else if (data.HasText())
				{
					string textContent = data.GetTextContent();
					if (!string.IsNullOrEmpty(textContent))
					{
						MoveToXY(e.X, e.Y);
						// Dropped text is converted from raw form and goes through the autospacing
						// insert.
						InsertText(TextContent.ConvertRawText(textContent));
					}
				}
				else if (data.HasSound())
				{
					string sound = data.GetSound();
					if (!string.IsNullOrEmpty(sound))
					{
						// A sound becomes an embedded link from the media manager. Its encoded
						// markup is inserted without autospace, inside `Pre`/`PostMsgWndInsert`,
						// and nothing is inserted if no link is returned.
						string text = this.MainWindow.MediaManager.CreateEmbeddedLink(sound, null, ProjectSys.EmbeddingLinkCreateOptions.None);
						if (!string.IsNullOrEmpty(text))
						{
							MoveToXY(e.X, e.Y);
							_mainWindow.PreMsgWndInsert(this, "");
							DoInsertText(SoundChunk.EncodeMarkup(text), false);
							_mainWindow.PostMsgWndInsert(this, false, false);
						}
					}
				}
			}
			if (Mode == ApplicationMode.Design)
			{
				Page? page = this.PageOf();
				if (page != null)
				{
					MainWindowHost.OnPostPageEdit(page, "Drag & Drop");
				}
			}
		}

		private void MoveToXY(int x, int y)
		{
			TextPosition textPosition = XYToPosition(x, y, true);
			if (textPosition != null)
			{
				SafeMoveTo(false, textPosition);
			}
		}

		/// <summary>
		/// Letter shortcuts act only with Control held; without it they break with no action, since
		/// character entry comes through `OnKeyPress`.
		/// </summary>
		public override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
			case Keys.A:
				if (!e.Control)
				{
					break;
				}
				SelectAll();
				break;
			case Keys.B:
				if (!e.Control)
				{
					break;
				}
				ToggleFontStyle(TextFontStyle.Bold);
				break;
			// For E, L and R, Shift selects vertical justification (center, top, bottom) and no
			// Shift selects horizontal (center, left, right).
			case Keys.E:
				if (!e.Control)
				{
					break;
				}
				if (e.Shift)
				{
					SetVertJust(VerticalJust.Center);
				}
				else
				{
					SetHorzJust(HorizontalJust.Center);
				}
				break;
			case Keys.F:
				if (!e.Control)
				{
					break;
				}
				// `DoInteractiveWritingSupportAction` is evaluated only when Shift is held. If it
				// returns false, Ctrl+Shift+F falls back to `Search` like plain Ctrl+F.
				if (e.Shift && DoInteractiveWritingSupportAction())
				{
					ChooseAndSetFont();
				}
				else
				{
					Search();
				}
				break;
			case Keys.G:
				if (!e.Control)
				{
					break;
				}
				// Returned tasks from the dialog-based helpers here are not awaited, so
				// `ShowCaret` below runs while a dialog may still be open.
				AskAndInsertSpeechStyle();
				break;
			case Keys.I:
				if (!e.Control)
				{
					break;
				}
				_iIsDown = true;
				ToggleFontStyle(TextFontStyle.Italic);
				break;
			case Keys.J:
				if (!e.Control)
				{
					break;
				}
				// The only case that returns early, which skips the `ShowCaret` call at the end.
				if (!DoInteractiveCommAction())
				{
					return;
				}
				InsertKeyboardKey();
				break;
			case Keys.L:
				if (!e.Control)
				{
					break;
				}
				if (e.Shift)
				{
					SetVertJust(VerticalJust.Top);
				}
				else
				{
					SetHorzJust(HorizontalJust.Left);
				}
				break;
			case Keys.N:
				if (!e.Control)
				{
					break;
				}
				Clear();
				break;
			case Keys.P:
				if (!e.Control)
				{
					break;
				}
				AskAndInsertPause();
				break;
			case Keys.R:
				if (!e.Control)
				{
					break;
				}
				if (e.Shift)
				{
					SetVertJust(VerticalJust.Bottom);
				}
				else
				{
					SetHorzJust(HorizontalJust.Right);
				}
				break;
			case Keys.U:
				if (!e.Control)
				{
					break;
				}
				ToggleFontStyle(TextFontStyle.Underline);
				break;
			case Keys.Y:
				if (!e.Control)
				{
					break;
				}
				Redo();
				break;
			case Keys.Z:
				if (!e.Control)
				{
					break;
				}
				Undo();
				break;
			case Keys.Return:
				InsertNewLine();
				break;
			case Keys.Back:
				DoBackspace();
				break;
			// Delete raises `TextChanged` here itself; Backspace does not.
			case Keys.Delete:
				DoDelete();
				if (TextChanged != null)
				{
					TextChanged(this);
				}
				break;
			// For arrows, Shift extends the selection and Control jumps by word (left/right) or
			// paragraph (up/down).
			case Keys.Left:
				if (e.Shift)
				{
					if (e.Control)
						ExtendSelection(CursorMove.WordBack);
					else
						ExtendSelection(CursorMove.Left);
				}
				else if (e.Control)
					MoveCursor(CursorMove.WordBack);
				else
					MoveCursor(CursorMove.Left);
				break;
			case Keys.Up:
				if (e.Shift)
				{
					if (e.Control)
						ExtendSelection(CursorMove.ParagraphBegin);
					else
						ExtendSelection(CursorMove.Up);
				}
				else if (e.Control)
					MoveCursor(CursorMove.ParagraphBegin);
				else
					MoveCursor(CursorMove.Up);
				break;
			case Keys.Right:
				if (e.Shift)
				{
					if (e.Control)
						ExtendSelection(CursorMove.WordForward);
					else
						ExtendSelection(CursorMove.Right);
				}
				else if (e.Control)
					MoveCursor(CursorMove.WordForward);
				else
					MoveCursor(CursorMove.Right);
				break;
			case Keys.Down:
				if (e.Shift)
				{
					if (e.Control)
						ExtendSelection(CursorMove.ParagraphEnd);
					else
						ExtendSelection(CursorMove.Down);
				}
				else if (e.Control)
					MoveCursor(CursorMove.ParagraphEnd);
				else
					MoveCursor(CursorMove.Down);
				break;
			// Unshifted End/Home use `CursorMove.End` and `Home`, while Shift without Control
			// extends to the paragraph end or begin instead.
			case Keys.End:
				if (e.Shift)
				{
					if (e.Control)
						ExtendSelection(CursorMove.DocumentEnd);
					else
						ExtendSelection(CursorMove.ParagraphEnd);
				}
				else if (e.Control)
					MoveCursor(CursorMove.DocumentEnd);
				else
					MoveCursor(CursorMove.End);
				break;
			case Keys.Home:
				if (e.Shift)
				{
					if (e.Control)
						ExtendSelection(CursorMove.DocumentBegin);
					else
						ExtendSelection(CursorMove.ParagraphBegin);
				}
				else if (e.Control)
					MoveCursor(CursorMove.DocumentBegin);
				else
					MoveCursor(CursorMove.Home);
				break;
			case Keys.Next:
				PageDown();
				break;
			case Keys.Prior:
				PageUp();
				break;
			case Keys.F1:
				ToggleSymButton(false);
				break;
			case Keys.F2:
				ToggleSymButton(true);
				break;
			case Keys.F3:
				SearchAgain();
				break;
			case Keys.OemOpenBrackets:
				if (e.Control)
					DecreaseSelectedFontSize();
				break;
			case Keys.OemCloseBrackets:
				if (e.Control)
					IncreaseSelectedFontSize();
				break;
			// These accent keys only set a pending `_accent`; the next `OnKeyPress` combines it
			// with the typed character. Oemtilde gives tilde with Shift and grave without it;
			// OemSemicolon needs both Control and Shift.
			case Keys.OemQuotes:
				if (e.Control)
					_accent = AccentKey.Acute;
				break;
			case Keys.Oemtilde:
				if (e.Control)
				{
					if (e.Shift)
						_accent = AccentKey.Tilde;
					else
						_accent = AccentKey.Grave;
				}
				break;
			case Keys.Oemcomma:
				if (e.Control)
					_accent = AccentKey.Cedilla;
				break;
			case Keys.OemSemicolon:
				if (e.Control && e.Shift)
					_accent = AccentKey.Umlaut;
				break;
			// F4 is consumed with no action so it can't reach the default branch.
			case Keys.F4:
				break;
			default:
				// D6 has no case of its own, so Ctrl+Shift+D6 (circumflex) is recognised here.
				if (e.Control && e.Shift && e.KeyCode == Keys.D6)
				{
					_accent = AccentKey.Circumflex;
				}
				break;
			}
			_mainWindow.ShowCaret(this);
		}

		/// <summary>
		/// A typed-over selection is deleted in its own undo frame, then the character is inserted
		/// in a second frame. Positions are revalidated first because earlier edits may have left
		/// cached positions stale.
		/// </summary>
		public override void OnKeyPress(KeyPressEventArgs e)
		{
			ValidateCachedPositions();
			char c = e.KeyChar;
			if (HasSelection())
			{
				OpenUndoFrame();
				DeleteSelection();
				CloseUndoFrame();
			}
			// A pending accent is used up by one key press even when it has no mapping for that
			// character, in which case the character is unchanged.
			if (_accent != AccentKey.None)
			{
				c = MessageWindow.ProcessAccent(_accent, c);
				_accent = AccentKey.None;
			}
			string s;
			// A literal '{' is written as "{{", so it isn't read as the start of a markup tag such
			// as the brace-led strings used elsewhere here.
			if (c == '{')
				s = "{{";
			else
				s = new string(c, 1);
			_undoStack.OpenFrame(true);
			InsertText(s);
			CloseUndoFrame();
			if (TextChanged != null)
			{
				TextChanged(this);
			}
		}

		public override void OnKeyUp(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
			case Keys.I:
				_iIsDown = false;
				break;
			}
		}

		/// <summary>
		/// Save is consumed without action and never reaches the base class; only buttons not
		/// listed here fall through to the base class.
		/// </summary>
		public override void OnSysButtonDown(SysButton eBtn)
		{
			switch (eBtn)
			{
			case SysButton.Copy:
				CopyToClipboard();
				break;
			case SysButton.SelectAll:
				SelectAll();
				break;
			case SysButton.Cut:
				CutToClipboard();
				break;
			case SysButton.Paste:
				PasteFromClipboard();
				break;
			case SysButton.Save:
				break;
			case SysButton.Undo:
				Undo();
				break;
			case SysButton.Redo:
				Redo();
				break;
			default:
				base.OnSysButtonDown(eBtn);
				break;
			}
		}

		/// <summary>
		/// One undo frame covers both the selection delete and the paragraph split. The new
		/// paragraph is registered at the cursor before the split happens.
		/// </summary>
		public void InsertNewLine()
		{
			ValidateCachedPositions();
			OpenUndoFrame();
			if (HasSelection())
			{
				DeleteSelection();
			}
			_undoStack.RegisterNewParagraph(CurrentPosition);
			NewParagraph();
			CloseUndoFrame();
		}

		/// <summary>
		/// Linear lookup in `_accentKeys` for the first entry matching both accent and input
		/// character; with no match the character comes back unchanged.
		/// </summary>
		static char ProcessAccent(AccentKey acc, char ch)
		{
			for (int i = 0; i < _accentKeys.Length; i++)
			{
				if (_accentKeys[i].Accent == acc && _accentKeys[i].InChar == ch)
				{
					return _accentKeys[i].OutChar;
				}
			}
			return ch;
		}

		/// <summary>
		/// Raw user text is converted first, and text that is empty after conversion returns before
		/// any main-window notification. Embedded slots are resolved into display text plus
		/// separate speech text. If that speech is to be spoken now, the insertion start is saved
		/// as paragraph and offset, because positions may not survive the insert. The span from
		/// that start to the character before the cursor is then spoken with highlighting.
		/// Otherwise the speech text is handed to `PreMsgWndInsert` instead.
		/// </summary>
		public void InsertText(string text, bool isUserText, SymbolateType symbolateType)
		{
			if (isUserText)
			{
				text = TextContent.ConvertRawText(text);
			}
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			string resolvedText = ResolveEmbeddedSlots(_mainWindow, text, null, true, out var speechText);
			bool speakNow = !string.IsNullOrEmpty(speechText) && SpeakOnEntry && !SuppressSpeech && Autoprocessing && !ReallyInDesignMode();
			Paragraph p = null;
			int offset = 0;
			if (speakNow)
			{
				ValidateCachedPositions();
				_textContent.PositionToParaOffset(GetInsertSpeechStart(), out p, out offset);
			}
			_mainWindow.PreMsgWndInsert(this, speakNow ? null : speechText);
			// `Always` forces symbolation. `Default` symbolates only when `Symbolate` is set and
			// the text contains no button markup. `Never` turns off the content's
			// `AlwaysSymbolate` for this insert only.
			bool symbolate = false;
			bool alwaysSymbolate = _textContent.AlwaysSymbolate;
			if (symbolateType == SymbolateType.Always)
			{
				symbolate = true;
			}
			else if (symbolateType == SymbolateType.Default && Symbolate)
			{
				if (!TextContent.ContainsButton(resolvedText))
				{
					symbolate = true;
				}
			}
			else if (symbolateType == SymbolateType.Never)
			{
				_textContent.AlwaysSymbolate = false;
			}
			if (symbolate)
			{
				InsertSymbolatedText(resolvedText);
			}
			else
			{
				InsertText(resolvedText);
			}
			// `AlwaysSymbolate` is restored on every branch, so a `Never` insert doesn't change
			// later inserts.
			_textContent.AlwaysSymbolate = alwaysSymbolate;
			_mainWindow.PostMsgWndInsert(this, false, false);
			if (speakNow)
			{
				// Falls back to the document start if the saved paragraph/offset no longer maps to
				// a position.
				TextPosition textPosition = TextContent.ParaOffsetToPosition(p, offset) ?? _textContent.StartPositionOf();
				TextPosition? textPosition2 = _textContent.PrevPosition(CurrentPosition);
				if (textPosition2 != null)
				{
					string speakingText = _textContent.GetSpeakingText(textPosition, textPosition2);
					if (!string.IsNullOrEmpty(speakingText))
					{
						SpeakTextAndHighlight(speakingText, textPosition);
					}
				}
			}
		}

		/// <summary>
		/// Speech starts at the front of the selection when there is one. Otherwise it starts at
		/// the start of the stem being typed, and failing that at the cursor.
		/// </summary>
		TextPosition GetInsertSpeechStart()
		{
			if (HasSelection())
			{
				TextPosition a;
				TextPosition textPosition;
				GetOrderedSelection(out a, out textPosition);
				if (a != null)
				{
					return a;
				}
			}
			GetStemPositions(false, out var start, out var _);
			return start ?? CurrentPosition;
		}

		/// <summary>
		/// Returns true if the text holds any of six tag types: speech effect, speech style,
		/// button, code, sound or paragraph.
		/// </summary>
		public static bool ContainsIllegalButtonText(string text)
		{
			if (!TextMarkupTag.HasTag(text, TextMarkupTagType.SpeechEffect) && !TextMarkupTag.HasTag(text, TextMarkupTagType.SpeechStyle) && !TextMarkupTag.HasTag(text, TextMarkupTagType.Button) && !TextMarkupTag.HasTag(text, TextMarkupTagType.Code) && !TextMarkupTag.HasTag(text, TextMarkupTagType.Sound))
			{
				return TextMarkupTag.HasTag(text, TextMarkupTagType.Paragraph);
			}
			return true;
		}

		public void InsertText(string str)
		{
			DoInsertText(str, true);
		}

		/// <summary>
		/// Spelling is suppressed for the whole insert and restored on both exits. A selection is
		/// deleted even when the new string is empty, and `ClearNext` and auto-capitalization
		/// behave as in `InsertButton`.
		/// </summary>
		public void DoInsertText(string str, bool doAutospace = true)
		{
			ValidateCachedPositions();
			SuppressSpelling();
			if (HasSelection())
			{
				DeleteSelection();
			}
			if (str == null || str.Length == 0)
			{
				RestoreSpelling();
				return;
			}
			if (ClearNext)
			{
				if (ClearAfterSpeech && Autoprocessing)
				{
					DoClear();
				}
				ClearNext = false;
			}
			MWUndoPosition start = new MWUndoPosition(CurrentPosition);
			if (Autocapitalize && _capitalizeNext && Autoprocessing)
			{
				_capitalizeNext = false;
				if (char.IsLower(str[0]))
				{
					string s = new string(char.ToUpper(str[0]), 1);
					if (str.Length > 1)
						str = s + str.Substring(1);
					else
						str = s;
				}
			}
			_textContent.PositionToParaOffset(CurrentPosition, out var para, out var offset);
			bool movedBack = false;
			if (doAutospace && Autospace && Autoprocessing)
			{
				// With autospace on, a single end- or mid-sentence character typed after
				// whitespace is placed before that whitespace. Example: "hello |" plus "." gives
				// "hello. |". If the text instead ends in such a character and the next character
				// isn't whitespace, a space is appended, so "ok," becomes "ok, ".
				if (str.Length == 1 && (LWDataManager.IsEndSentenceCharacter(str[0]) || LWDataManager.IsMidSentenceCharacter(str[0])) && LWDataManager.IsWhiteSpace(PrevCharacter(CurrentPosition)))
				{
					CurrentPosition = _textContent.PrevPosition(CurrentPosition);
					movedBack = true;
				}
				else if ((LWDataManager.IsEndSentenceCharacter(str[str.Length - 1]) || LWDataManager.IsMidSentenceCharacter(str[str.Length - 1])) && !LWDataManager.IsWhiteSpace(_textContent.CharacterAt(CurrentPosition)))
				{
					str += " ";
				}
			}
			EntrySpeakStemPlusText(str);
			TextPosition textPosition = _textContent.InsertText(str, CurrentPosition, out var newLines);
			// After a move-back, the result is stepped past the whitespace and the full move path
			// is forced.
			if (movedBack)
			{
				textPosition = _textContent.NextPosition(textPosition);
				newLines = true;
			}
			// Four redraw paths: no position, so revalidate and repaint; new lines, so move and
			// reset the start line; no-wrap text needing a horizontal scroll, so move and repaint;
			// otherwise set the cursor directly and redraw only from the paragraph where the
			// insert began.
			if (textPosition == null)
			{
				ValidateCachedPositions();
				Invalidate();
			}
			else if (newLines)
			{
				SafeMoveTo(false, textPosition);
				ResetStartLine(_startLine);
				Invalidate();
			}
			else if (_noWrap && MustScrollLeftOrRight(textPosition))
			{
				SafeMoveTo(false, textPosition);
				Invalidate();
			}
			else
			{
				// The paragraph and offset saved before the insert are turned back into a
				// position, since the earlier position may not survive the insert.
				TextPosition para2 = TextContent.ParaOffsetToPosition(para, offset) ?? textPosition;
				CurrentPosition = textPosition;
				DisplayLineFrom(para2);
			}
			// Undo is registered only when the insert returned a position.
			if (textPosition != null)
			{
				_undoStack.RegisterInsert(str, start, new MWUndoPosition(textPosition));
			}
			EvaluatePosition(true);
			RestoreSpelling();
			UpdateSpelling(MsgWndActionType.InsertText, start.TextPositionOf(this));
			MarkAsModified();
		}

		/// <summary>
		/// Only with autospace active. On whitespace the cursor steps right over it; otherwise a
		/// space is inserted unless the previous character is already whitespace. At the very start
		/// of the content there is no previous position, so a space is inserted.
		/// </summary>
		public void SmartAddSpace()
		{
			if (Autospace && Autoprocessing)
			{
				if (LWDataManager.IsWhiteSpace(_textContent.CharacterAt(CurrentPosition)))
				{
					TextPosition textPosition = NewCursorPos(CursorMove.Right, CurrentPosition);
					if (textPosition != null)
					{
						SafeMoveTo(false, textPosition);
					}
				}
				else
				{
					TextPosition a = _textContent.PrevPosition(CurrentPosition);
					if (a == null || !LWDataManager.IsWhiteSpace(_textContent.CharacterAt(a)))
					{
						DoInsertText(" ", false);
					}
				}
			}
		}

		/// <summary>
		/// Uses the current culture's title casing, which affects every word: "hello world" gives
		/// "Hello World".
		/// </summary>
		public static string Capitalize(string value)
		{
			return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value);
		}

		/// <summary>
		/// Lowercases only the first character: "Hello World" gives "hello World". Null or empty
		/// input comes back as given.
		/// </summary>
		public static string Uncapitalize(string value)
		{
			if (!string.IsNullOrEmpty(value) && char.IsUpper(value[0]))
			{
				string text = new string(char.ToLower(value[0]), 1);
				if (value.Length > 1)
					value = text + value.Substring(1);
				else
					value = text;
			}
			return value;
		}

		bool MustScrollLeftOrRight(TextPosition pos)
		{
			TextPosition textPosition = pos;
			if (textPosition == null)
			{
				textPosition = pos;
			}
			// x is measured from `_startLine`. Scrolling is needed when x falls left of the
			// horizontal offset, past the visible width, or at a line end while the view is
			// scrolled right.
			_textContent.PositionToXY(_startLine, textPosition, out var x, out var _);
			bool atLineEnd = _textContent.LineEnd(pos) == pos;
			return x < (float)ContentXOffset || x > (float)ContentXOffset + ContentWidth() || (atLineEnd && ContentXOffset > 0);
		}

		/// <summary>
		/// Does nothing if either argument is null; otherwise the encoded slot markup goes through
		/// the autospacing insert.
		/// </summary>
		public void InsertSlot(string slotName, string value)
		{
			if (slotName == null || value == null)
			{
				return;
			}
			InsertText(SlotChunk.EncodeMarkup(slotName, value));
		}

		/// <summary>
		/// Falls back to a plain slot when symbols are disallowed. Otherwise `SuppressSpeech` is
		/// raised only around inserting the markup, and the value is spoken afterwards through
		/// `EntrySpeakText`. The value serves as both the button label and the slot value.
		/// </summary>
		public void InsertSlotButton(string slotName, string value, SymbolReference symbolRef)
		{
			if (DontAllowSymbols)
			{
				InsertSlot(slotName, value);
			}
			else
			{
				if (slotName == null || value == null || symbolRef == null)
				{
					return;
				}
				EntrySpeakStem();
				SuppressSpeech = true;
				InsertText(SlotButtonChunk.EncodeMarkup(value, symbolRef, SymbolButtonHeight, slotName, value));
				SuppressSpeech = false;
				EntrySpeakText(value);
			}
		}

		/// <summary>
		/// Each of these routes encoded markup through the main window's insert path, with an empty
		/// second argument, rather than inserting directly.
		/// </summary>
		public void InsertPageBreak()
		{
			_mainWindow.InsertMsgWndText("{:pb}", "");
		}

		public void InsertPause(int msecs)
		{
			_mainWindow.InsertMsgWndText(SilenceChunk.EncodeMarkup(msecs), "");
		}

		public void InsertSpeechEffect(string effect)
		{
			_mainWindow.InsertMsgWndText(SpeechEffectChunk.EncodeMarkup(effect), "");
		}

		/// <summary>
		/// The slider covers 0–10000, and its label text comes from `PauseValueCallback`. A
		/// confirmed value is inserted as pause markup, and the dialog is disposed on every path.
		/// </summary>
		public async Task AskAndInsertPause()
		{
			if (DoInteractiveCommAction())
			{
			using ISliderNumberPicker np = AppMngr.GetSystemDialog<ISliderNumberPicker>(_mainWindow);
				np.InitializeDialog("Select Pause Time", "0", "10", 0, 10000, SlotBaseId, MAX_DROP_IMAGE_SIZE, MAX_DROP_IMAGE_SIZE, new SliderValueCallback(PauseValueCallback));
				if (await np.ShowDlg() == DialogReturn.Ok)
				{
					InsertPause(np.IntResult);
				}
			}
		}

		/// <summary>
		/// Milliseconds are shown as seconds with one decimal in the current culture, so 2500 gives
		/// "2.5 seconds".
		/// </summary>
		private string PauseValueCallback(int val)
		{
			double seconds = (double)val / 1000.0;
			return $"{seconds:0.0} seconds";
		}

		/// <summary>
		/// Needs a selection. A style with nothing set becomes null. The selection is cleared and
		/// its ends are saved as paragraph and offset, then restored after `SetSpeechStyle`
		/// restructures the chunks. The speech-style change is registered on undo before it is
		/// applied.
		/// </summary>
		public void InsertSpeechStyle(SpeechStyle style)
		{
			if (!HasSelection())
			{
				return;
			}
			if (!style.AnyStyles())
			{
				style = null;
			}
			GetOrderedSelection(out var first, out var last);
			SetSelection(null, null, true);
			if (first == null)
			{
				return;
			}
			_mainWindow.PreMsgWndInsert(this, null);
			_textContent.PositionToParaOffset(first, out var para, out var offset);
			_textContent.PositionToParaOffset(last, out var para2, out var offset2);
			_undoStack.RegisterSpeechStyle(first, last, style);
			_textContent.SetSpeechStyle(first, last, style);
			first = TextContent.ParaOffsetToPosition(para, offset) ?? first;
			last = TextContent.ParaOffsetToPosition(para2, offset2) ?? last;
			TextPosition textPosition = _textContent.NextPosition(last);
			_suspendAuto = true;
			// A named marker after the range tracks where the cursor ends up across the inserts
			// that follow.
			_textContent.EmbedPositionMarker(textPosition, "InsertSpeechStyle");
			// If the text after the range had a different non-null style, that style's markup is
			// re-inserted there so the following text keeps it. This happens before the insert at
			// `first`, so the earlier insert can't displace this position.
			if (textPosition != null)
			{
				ContentChunk contentChunk = _textContent.ChunkFromPosition(last);
				ContentChunk contentChunk2 = _textContent.ChunkFromPosition(textPosition);
				if (contentChunk != null && contentChunk2 != null && contentChunk2.TheSpeechStyle != null && contentChunk.TheSpeechStyle != contentChunk2.TheSpeechStyle)
				{
					SafeMoveTo(false, textPosition);
					DoInsertText(SpeechStyleChunk.EncodeMarkup(contentChunk2.TheSpeechStyle), false);
				}
			}
			SafeMoveTo(false, first);
			if (style != null)
			{
				DoInsertText(SpeechStyleChunk.EncodeMarkup(style), false);
			}
			_mainWindow.PostMsgWndInsert(this, false, true);
			// The marker is taken back out and its current position becomes the cursor;
			// `_suspendAuto` is reset only after this.
			TextPosition textPosition2 = _textContent.ExtractPositionMarker("InsertSpeechStyle");
			SafeMoveTo(false, textPosition2);
			_suspendAuto = false;
		}
	}
