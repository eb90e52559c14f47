/*
 * Lets scripted actions read and drive a message window, which is an editable, paged text area
 * with speech, symbols, files and clipboard. Instance members act on the window wrapped at
 * construction. Most static members instead look up the main window's message window through
 * MsgWin(context) and do nothing, or return "", -1 or false, when there is none. Many actions also
 * check AseType.IsActionSupported with their own name first and quietly skip the work when it says
 * no. Page numbers are 1-based on the action side and are converted to and from the window's
 * 0-based numbering.
 */
using PelteMex.Atom;
using PelteMex.AseCore.Engine;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.AseActionCommon;
using AtlasCore.Refactor;
using System.Drawing;
using System.Threading.Tasks;
namespace PelteMex.AseAtom
{
	/// <summary>
	/// Wraps one MessageWindow atom. The attributes on the class and its members carry the string
	/// keys and parameter kinds that describe each action.
	/// </summary>
	[ActionAttr(null, "this_DescriptionKey", ActionCategory.MessageWindow)]
	public class AtomMessageWindowRef : AtomRef
	{
		/// <summary>
		/// Set once by the constructor. Most instance members dereference it without a null check;
		/// the instance ClearMessagewindow is the one exception.
		/// </summary>
		public MessageWindow _msgWin;

		/// <summary>
		/// Reads and writes the window's ResponseType directly, with no support check and no null
		/// check.
		/// </summary>
		public MsgWndResponse ResponseToSelection
		{
			[ActionAttr(null, "GetResponseToSelection_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetResponseToSelection_object_desc")]
			get
			{
				return _msgWin.ResponseType;
			}
			[ActionAttr(null, "SetResponseToSelection_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetResponseToSelection_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetResponseToSelection_value_desc")]
			set
			{
				_msgWin.ResponseType = value;
			}
		}

		/// <summary>
		/// The getter always reads the window's mode. The setter may drop the value, so a read
		/// right after a set can return the old mode.
		/// </summary>
		public MessageWindowSpellMode SpellMode
		{
			[ActionAttr(null, "GetSpellMode_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetSpellMode_object_desc")]
			get
			{
				return _msgWin.SpellMode;
			}
			[ActionAttr(null, "SetSpellMode_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetSpellMode_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetSpellMode_value_desc")]
			set
			{
				// When "SpellMode" is not a supported action, the assignment is skipped silently
				// and no error is raised.
				if (AseType.IsActionSupported(null, "SpellMode"))
				{
					_msgWin.SpellMode = value;
				}
			}
		}

		/// <summary>
		/// Plain pass-through to the window, like EditMode and KeyboardIntent below. None of these
		/// setters has a support gate.
		/// </summary>
		public SymbolMode SymbolMode
		{
			[ActionAttr(null, "GetSymbolMode_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetSymbolMode_object_desc")]
			get
			{
				return _msgWin.SymbolMode;
			}
			[ActionAttr(null, "SetSymbolMode_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetSymbolMode_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetSymbolMode_value_desc")]
			set
			{
				_msgWin.SymbolMode = value;
			}
		}

		public MessageWindowEditMode EditMode
		{
			[ActionAttr(null, "GetEditMode_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetEditMode_object_desc")]
			get
			{
				return _msgWin.EditMode;
			}
			[ActionAttr(null, "SetEditMode_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetEditMode_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetEditMode_value_desc")]
			set
			{
				_msgWin.EditMode = value;
			}
		}

		public KeyboardIntent KeyboardIntent
		{
			[ActionAttr(ActionFlags.PowerUser, "GetKeyboardIntent_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetKeyboardIntent_object_desc")]
			get
			{
				return _msgWin.KeyboardIntent;
			}
			[ActionAttr(ActionFlags.PowerUser, "SetKeyboardIntent_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetKeyboardIntent_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetKeyboardIntent_value_desc")]
			set
			{
				_msgWin.KeyboardIntent = value;
			}
		}

		/// <summary>
		/// The base receives the same object, and the typed copy is kept so members can call
		/// MessageWindow methods without casting.
		/// </summary>
		public AtomMessageWindowRef(MessageWindow mw)
			: base(mw)
		{
			_msgWin = mw;
		}

		/// <summary>
		/// Builds a new window owned by context.MainWindow, with the given name and bounds. The
		/// AseRectangle is converted to Rectangle by an explicit cast.
		/// </summary>
		[ActionAttr(null, "NewMessageWindow_DescriptionKey")]
		public static AtomMessageWindowRef NewMessageWindow(AtomContext context, [ActionParam("NewMessageWindow_name_desc")] string name, [ActionParam("NewMessageWindow_rect_desc")] AseRectangle rect)
		{
			MessageWindow atom = new MessageWindow(context.MainWindow)
			{
				Name = name,
				BoundingBox = (Rectangle)rect
			};
			// The atom is placed on the current page before it is wrapped, so the returned
			// reference already points at an on-page atom.
			AtomRef.AddAtomToCurrentPage(context, atom);
			return new AtomMessageWindowRef(atom);
		}

		/// <summary>
		/// Returns null for any atom that is not a MessageWindow, including a null atom, because
		/// the pattern match fails on null.
		/// </summary>
		public static AtomMessageWindowRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			if (!(atom is MessageWindow atom2))
			{
				return null;
			}
			return new AtomMessageWindowRef(atom2);
		}

		/// <summary>
		/// Resolves the window the static actions work on: the main window's MsgWnd, or null when
		/// the context has no main window. Each caller treats null as "do nothing".
		/// </summary>
		private static MessageWindow MsgWin(AtomContext context)
		{
			if (context.MainWindow != null)
			{
				return context.MainWindow.MsgWnd;
			}
			return null;
		}

		/// <summary>
		/// Clears the selection, if there is one, on the main message window. It performs no
		/// support check.
		/// </summary>
		[ActionAttr(null, "DeSelect_DescriptionKey")]
		public static void DeSelect(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.ClearSelection();
			}
		}

		/// <summary>
		/// BeginSelection and EndSelection only forward to the window. Any pairing between them is
		/// left to the window itself.
		/// </summary>
		[ActionAttr(null, "BeginSelection_DescriptionKey")]
		public static void BeginSelection(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.BeginSelection();
			}
		}

		[ActionAttr(null, "EndSelection_DescriptionKey")]
		public static void EndSelection(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.EndSelection();
			}
		}

		/// <summary>
		/// Symbolate and Desymbolate act on the current selection, not on the whole text.
		/// </summary>
		[ActionAttr(null, "Symbolate_DescriptionKey")]
		public static void Symbolate(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.SymbolateSelection();
			}
		}

		[ActionAttr(null, "Desymbolate_DescriptionKey")]
		public static void Desymbolate(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.DesymbolateSelection();
			}
		}

		/// <summary>
		/// The font-size steps also act on the selected text only. Both are forwarded to the window
		/// as plain calls.
		/// </summary>
		[ActionAttr(null, "IncreaseFontSize_DescriptionKey")]
		public static void IncreaseFontSize(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.IncreaseSelectedFontSize();
			}
		}

		[ActionAttr(null, "DecreaseFontSize_DescriptionKey")]
		public static void DecreaseFontSize(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.DecreaseSelectedFontSize();
			}
		}

		[ActionAttr(null, "SelectAll_DescriptionKey")]
		public static void SelectAll(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.SelectAll();
			}
		}

		[ActionAttr(null, "SelectWord_DescriptionKey")]
		public static void SelectWord(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.SelectWord();
			}
		}

		/// <summary>
		/// The CursorMove value goes to the window unchanged. How each value moves the cursor is
		/// decided there.
		/// </summary>
		[ActionAttr(null, "MoveCursor_DescriptionKey")]
		public static void MoveCursor(AtomContext context, [ActionParam(ActionParamType.Enum, "MoveCursor_cursorMove_desc")] CursorMove cursorMove)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.MoveCursor(cursorMove);
			}
		}

		/// <summary>
		/// The short form fixes isUserText to false and symbolateType to SymbolateType.Default. It
		/// then delegates, so both overloads share one window lookup.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "InsertText1_DescriptionKey")]
		public static void InsertText(AtomContext context, [ActionParam(ActionParamType.RichText, "InsertText1_text_desc")] string text)
		{
			InsertText(context, text, isUserText: false, SymbolateType.Default);
		}

		/// <summary>
		/// Passes the rich text and both options straight to the window. No support check applies
		/// to insertion.
		/// </summary>
		[ActionAttr(null, "InsertText2_DescriptionKey")]
		public static void InsertText(AtomContext context, [ActionParam(ActionParamType.RichText, "InsertText2_text_desc")] string text, [ActionParam(ActionParamType.Bool, "InsertText2_isUserText_desc")] bool isUserText, [ActionParam(ActionParamType.Enum, "InsertText2_symbolateType_desc")] SymbolateType symbolateType)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.InsertText(text, isUserText, symbolateType);
			}
		}

		[ActionAttr(ActionFlags.Rubicon, "InsertNewLine_DescriptionKey")]
		public static void InsertNewLine(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.InsertNewLine();
			}
		}

		[ActionAttr(null, "InsertPageBreak_DescriptionKey")]
		public static void InsertPageBreak(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.InsertPageBreak();
			}
		}

		[ActionAttr(null, "InsertPause_DescriptionKey")]
		public static void InsertPause(AtomContext context, [ActionParam("InsertPause_pauseLen_desc", 0, 10000, 100, "Select Pause Time", "0s", "10s", ActionNumberSliderType.Pause)] double pauseLen)
		{
			// The gate is tested before the window is looked up. An unsupported pause therefore
			// inserts nothing, even when a window exists.
			if (AseType.IsActionSupported(null, "InsertPause"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					// The slider passes milliseconds in 0 to 10000 steps of 100 per its attribute,
					// and the window takes whole milliseconds; the cast truncates toward zero, so
					// 1.5 gives 1.
					messageWindow.InsertPause((int)pauseLen);
				}
			}
		}

		/// <summary>
		/// Awaits the window's sound-file insertion. When the action is unsupported or there is no
		/// window, the returned task completes without doing anything.
		/// </summary>
		[ActionAttr(null, "InsertSoundFile_DescriptionKey")]
		public static async Task InsertSoundFile(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "InsertSoundFile"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					await messageWindow.InsertSoundFile();
				}
			}
		}

		/// <summary>
		/// Only style.Style reaches the window. It is read only after a window is found, so a null
		/// style matters only in that case.
		/// </summary>
		[ActionAttr(null, "ApplySpeechStyle_DescriptionKey")]
		public static void ApplySpeechStyle(AtomContext context, [ActionParam("ApplySpeechStyle_style_desc")] AseSpeechStyle style)
		{
			if (AseType.IsActionSupported(null, "ApplySpeechStyle"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					messageWindow.InsertSpeechStyle(style.Style);
				}
			}
		}

		/// <summary>
		/// The interactive overload waits for the window to ask for and insert an image. It is the
		/// only InsertImage overload with a support gate.
		/// </summary>
		[ActionAttr(null, "InsertImage0_DescriptionKey")]
		public static async Task InsertImage(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "InsertImage"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					await messageWindow.AskAndInsertImage();
				}
			}
		}

		/// <summary>
		/// Inserts the image named by imageId, with no prompt.
		/// </summary>
		[ActionAttr(null, "InsertImage1_DescriptionKey")]
		public static void InsertImage(AtomContext context, [ActionParam(ActionParamType.Symbol, "InsertImage1_imageId_desc")] string imageId)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.InsertImage(imageId);
			}
		}

		/// <summary>
		/// Same as the overload above, but passes an explicit width and height along with the id.
		/// </summary>
		[ActionAttr(null, "InsertImage3_DescriptionKey")]
		public static void InsertImage(AtomContext context, [ActionParam(ActionParamType.Symbol, "InsertImage3_param")] string imageId, [ActionParam("InsertImage3_width_desc")] int width, [ActionParam("InsertImage3_height_desc")] int height)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.InsertImage(imageId, width, height);
			}
		}

		[ActionAttr(null, "InsertSpeechEffect_DescriptionKey")]
		public static void InsertSpeechEffect(AtomContext context, [ActionParam(ActionParamType.Enum, "InsertSpeechEffect_effect_desc")] SpeechEffect effect)
		{
			if (AseType.IsActionSupported(null, "InsertSpeechEffect"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					// The enum reaches the window as its name string. A numeric value that matches
					// no member would arrive as digits instead.
					messageWindow.InsertSpeechEffect(effect.ToString());
				}
			}
		}

		/// <summary>
		/// Static form: prints the main message window, and only when printing is a supported
		/// action.
		/// </summary>
		[ActionAttr(null, "PrintMessageWindow0_DescriptionKey")]
		public static async Task PrintMessageWindow(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "PrintMessageWindow"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					await messageWindow.Print();
				}
			}
		}

		/// <summary>
		/// Instance form. It returns Task.CompletedTask when printing is unsupported, so callers
		/// can always await the result.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "PrintMessageWindow1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "PrintMessageWindow1_object_desc")]
		public Task PrintMessageWindow()
		{
			if (AseType.IsActionSupported(null, "PrintMessageWindow"))
			{
				return _msgWin.Print();
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// The shorter Speak overloads fill in defaults and end in the four-argument form. This one
		/// speaks everything, with advance false and wait false.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "Speak0_DescriptionKey", ActionCategory.MessageWindow | ActionCategory.Speech)]
		public static void Speak(AtomContext context)
		{
			Speak(context, ContentType.All, advance: false, wait: false);
		}

		/// <summary>
		/// Speaks the chosen content once, without advancing and without waiting.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "Speak1_DescriptionKey", ActionCategory.MessageWindow | ActionCategory.Speech)]
		public static void Speak(AtomContext context, [ActionParam(ActionParamType.Enum, "Speak1_contentType_desc")] ContentType contentType)
		{
			Speak(context, contentType, advance: false, wait: false);
		}

		/// <summary>
		/// Adds the choice of advancing past the spoken part. Waiting stays off.
		/// </summary>
		[ActionAttr(null, "Speak2_DescriptionKey", ActionCategory.MessageWindow | ActionCategory.Speech)]
		public static void Speak(AtomContext context, [ActionParam(ActionParamType.Enum, "Speak2_contentType_desc")] ContentType contentType, [ActionParam(ActionParamType.Bool, "Speak2_advance_desc")] bool advance)
		{
			Speak(context, contentType, advance, wait: false);
		}

		/// <summary>
		/// With wait set, the context is put into a waiting state, and EndWait is handed to the
		/// window as the sound-finished callback. Without wait, the callback is null.
		/// </summary>
		[ActionAttr(null, "Speak3_DescriptionKey", ActionCategory.MessageWindow | ActionCategory.Speech)]
		public static void Speak(AtomContext context, [ActionParam(ActionParamType.Enum, "Speak3_contentType_desc")] ContentType contentType, [ActionParam(ActionParamType.Bool, "Speak3_advance_desc")] bool advance, [ActionParam(ActionParamType.Bool, "Speak3_wait_desc")] bool wait)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				if (wait)
				{
					// StartWait runs before any speech is started, so the matching EndWait passed
					// as callback follows it.
					context.StartWait();
				}
				SoundFinishedCallback callback = (wait ? new SoundFinishedCallback(context.EndWait) : null);
				// Only Paragraph, Sentence and Word use advance. All and Selection ignore it, and
				// a ContentType value not listed here speaks nothing.
				switch (contentType)
				{
				case ContentType.All:
					messageWindow.SpeakAll(callback);
					break;
				case ContentType.Paragraph:
					messageWindow.SpeakParagraph(advance, callback);
					break;
				case ContentType.Selection:
					messageWindow.SpeakSelection(callback);
					break;
				case ContentType.Sentence:
					messageWindow.SpeakSentence(advance, callback);
					break;
				case ContentType.Word:
					messageWindow.SpeakCurrentWord(advance, callback);
					break;
				}
			}
		}

		/// <summary>
		/// Static form: clears the main message window. It runs no support check.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "ClearMessagewindow0_DescriptionKey", ActionCategory.MessageWindow)]
		public static void ClearMessagewindow(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.Clear();
			}
		}

		/// <summary>
		/// Instance form: the only instance member that tolerates a null _msgWin. In that case it
		/// does nothing.
		/// </summary>
		[ActionAttr(null, "ClearMessagewindow1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "ClearMessagewindow1_object_desc")]
		public void ClearMessagewindow()
		{
			if (_msgWin != null)
			{
				_msgWin.Clear();
			}
		}

		/// <summary>
		/// Backspace and Delete forward single-step editing to the window's DoBackspace and
		/// DoDelete.
		/// </summary>
		[ActionAttr(null, "Backspace_DescriptionKey")]
		public static void Backspace(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.DoBackspace();
			}
		}

		[ActionAttr(null, "Delete0_DescriptionKey")]
		public static void Delete(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.DoDelete();
			}
		}

		/// <summary>
		/// Uses the same ContentType choices as Speak. All maps to Clear, and any value not listed
		/// deletes nothing.
		/// </summary>
		[ActionAttr(null, "Delete1_DescriptionKey")]
		public static void Delete(AtomContext context, [ActionParam(ActionParamType.Enum, "Delete1_contentType_desc")] ContentType contentType)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				switch (contentType)
				{
				case ContentType.Word:
					messageWindow.DeleteWord();
					break;
				case ContentType.All:
					messageWindow.Clear();
					break;
				case ContentType.Paragraph:
					messageWindow.DeleteParagraph();
					break;
				case ContentType.Selection:
					messageWindow.DeleteSelection();
					break;
				case ContentType.Sentence:
					messageWindow.DeleteSentence();
					break;
				}
			}
		}

		/// <summary>
		/// Copy, Cut and Paste use the window's own clipboard methods, not the clipboard wrapper
		/// that GetClipboardText reads.
		/// </summary>
		[ActionAttr(null, "Copy_DescriptionKey")]
		public static void Copy(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.CopyToClipboard();
			}
		}

		[ActionAttr(null, "Cut_DescriptionKey")]
		public static void Cut(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.CutToClipboard();
			}
		}

		[ActionAttr(null, "Paste_DescriptionKey")]
		public static void Paste(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.PasteFromClipboard();
			}
		}

		/// <summary>
		/// Undo and Redo go straight to the window. The depth of its history is kept there.
		/// </summary>
		[ActionAttr(null, "Undo_DescriptionKey")]
		public static void Undo(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.Undo();
			}
		}

		[ActionAttr(null, "Redo_DescriptionKey")]
		public static void Redo(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.Redo();
			}
		}

		/// <summary>
		/// FileNew and SaveText are synchronous and gated by their own action names. SaveTextAs and
		/// SaveToTextFile below await the window instead.
		/// </summary>
		[ActionAttr(null, "FileNew_DescriptionKey")]
		public static void FileNew(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "FileNew"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					messageWindow.NewFile();
				}
			}
		}

		[ActionAttr(null, "SaveText_DescriptionKey")]
		public static void SaveText(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "SaveText"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					messageWindow.SaveFile();
				}
			}
		}

		/// <summary>
		/// Awaits the window's save-as flow. When unsupported or when there is no window, it
		/// returns a completed task.
		/// </summary>
		[ActionAttr(null, "SaveTextAs_DescriptionKey")]
		public static async Task SaveTextAs(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "SaveTextAs"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					await messageWindow.SaveFileAs();
				}
			}
		}

		/// <summary>
		/// Awaits the window's SaveAsText call. It is gated under its own action name,
		/// "SaveToTextFile".
		/// </summary>
		[ActionAttr(null, "SaveToTextFile_DescriptionKey")]
		public static async Task SaveToTextFile(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "SaveToTextFile"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					await messageWindow.SaveAsText();
				}
			}
		}

		/// <summary>
		/// Loads a file chosen by the user with doSymbolate false. LoadTextAndSymbolate below
		/// differs only in passing true and in its gate name.
		/// </summary>
		[ActionAttr(null, "LoadText0_DescriptionKey")]
		public static async Task LoadText(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "LoadText"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					await messageWindow.ChooseAndLoadFile(doSymbolate: false);
				}
			}
		}

		/// <summary>
		/// Instance form of LoadText, gated under the same "LoadText" name. It performs no null
		/// check on the wrapped window.
		/// </summary>
		[ActionAttr(null, "LoadText1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "LoadText1_object_desc")]
		public async Task LoadText()
		{
			if (AseType.IsActionSupported(null, "LoadText"))
			{
				await _msgWin.ChooseAndLoadFile(doSymbolate: false);
			}
		}

		[ActionAttr(null, "LoadTextAndSymbolate_DescriptionKey")]
		public static async Task LoadTextAndSymbolate(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "LoadTextAndSymbolate"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					await messageWindow.ChooseAndLoadFile(doSymbolate: true);
				}
			}
		}

		/// <summary>
		/// Forwards the style toggle to the window. The TextFontStyle value is passed through
		/// unchanged.
		/// </summary>
		[ActionAttr(null, "ToggleFontStyle_DescriptionKey")]
		public static void ToggleFontStyle(AtomContext context, [ActionParam(ActionParamType.Enum, "ToggleFontStyle_style_desc")] TextFontStyle style)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.ToggleFontStyle(style);
			}
		}

		/// <summary>
		/// Converts the caller's 1-based page to the window's 0-based index: page 1 becomes 0 and
		/// page 3 becomes 2.
		/// </summary>
		[ActionAttr(null, "GoToPage1_DescriptionKey")]
		public static void GoToPage(AtomContext context, [ActionParam("GoToPage1_pageNumber_desc")] int pageNumber)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.GoToPage(pageNumber - 1);
			}
		}

		/// <summary>
		/// Instance form of GoToPage, with the same 1-based to 0-based conversion.
		/// </summary>
		[ActionAttr(null, "GoToPage2_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GoToPage2_object_desc")]
		public void GoToPage([ActionParam("GoToPage2_pageNumber_desc")] int pageNumber)
		{
			_msgWin.GoToPage(pageNumber - 1);
		}

		/// <summary>
		/// Adds one to a non-negative 0-based index, so 0 gives 1 and 4 gives 5. A negative result
		/// is returned unchanged, so -1 from the window stays -1, the same value returned when
		/// there is no window.
		/// </summary>
		[ActionAttr(null, "CurrentPageNumber0_DescriptionKey")]
		public static int CurrentPageNumber(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				int pageNumber = messageWindow.CurrentPageNumber();
				if (pageNumber >= 0)
				{
					pageNumber++;
				}
				return pageNumber;
			}
			return -1;
		}

		/// <summary>
		/// Instance form of CurrentPageNumber. It applies the same +1 rule to non-negative results
		/// only.
		/// </summary>
		[ActionAttr(null, "CurrentPageNumber1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "CurrentPageNumber1_object_desc")]
		public int CurrentPageNumber()
		{
			int pageNumber = _msgWin.CurrentPageNumber();
			if (pageNumber >= 0)
			{
				pageNumber++;
			}
			return pageNumber;
		}

		/// <summary>
		/// Returns "" when the action is unsupported or there is no window. Otherwise it returns
		/// the window's Filename as is.
		/// </summary>
		[ActionAttr(null, "GetMessageFileName_DescriptionKey")]
		public static string GetMessageFileName(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "GetMessageFileName"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					return messageWindow.Filename;
				}
			}
			return "";
		}

		/// <summary>
		/// Defaults the text type to ActionTextType.TextOnly.
		/// </summary>
		[ActionAttr(null, "GetMessageWindowText0_DescriptionKey")]
		public static string GetMessageWindowText(AtomContext context)
		{
			return GetMessageWindowText(context, ActionTextType.TextOnly);
		}

		/// <summary>
		/// The text is extracted by AtomRef.GetAtomText, not by a method on the window.
		/// </summary>
		[ActionAttr(null, "GetMessageWindowText1_DescriptionKey")]
		public static string GetMessageWindowText(AtomContext context, [ActionParam("GetMessageWindowText1_type_desc")] ActionTextType type)
		{
			MessageWindow atom = MsgWin(context);
			if (atom != null)
			{
				return AtomRef.GetAtomText(atom, type);
			}
			return "";
		}

		[ActionAttr(null, "GetSelectedText0_DescriptionKey")]
		public static string GetSelectedText(AtomContext context)
		{
			return GetSelectedText(context, ActionTextType.TextOnly);
		}

		/// <summary>
		/// ConvertTextType turns one ActionTextType into a GetTextType plus three print flags. The
		/// flags are out parameters the callee must assign, so the local starting values never
		/// reach GetSelectedText.
		/// </summary>
		[ActionAttr(null, "GetSelectedText1_DescriptionKey")]
		public static string GetSelectedText(AtomContext context, [ActionParam(ActionParamType.Enum, "GetSelectedText1_type_desc")] ActionTextType type)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				GetTextType type2 = GetTextType.Plain;
				bool isPrintNonSymbols = false;
				bool isPrintLogicalLineBreaks = false;
				bool isPrintPhysicalLineBreaks = false;
				AtomRef.ConvertTextType(type, out type2, out isPrintNonSymbols, out isPrintLogicalLineBreaks, out isPrintPhysicalLineBreaks);
				return messageWindow.GetSelectedText(type2, isPrintNonSymbols, isPrintLogicalLineBreaks, isPrintPhysicalLineBreaks);
			}
			return "";
		}

		/// <summary>
		/// Ignores the context and reads the shared clipboard wrapper. A missing, null or empty
		/// text all give "", so this never returns null.
		/// </summary>
		[ActionAttr(null, "GetClipboardText_DescriptionKey")]
		public static string GetClipboardText(AtomContext context)
		{
			if (global::AtlasCore.Refactor.RubiconRefactorInterfaces.Clipboard.ContainsText())
			{
				string text = global::AtlasCore.Refactor.RubiconRefactorInterfaces.Clipboard.GetText();
				if (!string.IsNullOrEmpty(text))
				{
					return text;
				}
			}
			return "";
		}

		/// <summary>
		/// Returns the word at the window's cursor, or "" when there is no window.
		/// </summary>
		[ActionAttr(null, "GetCurrentWord0_DescriptionKey")]
		public static string GetCurrentWord(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				return messageWindow.GetCurrentWord();
			}
			return "";
		}

		[ActionAttr(null, "GetCurrentWord1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetCurrentWord1_object_desc")]
		public string GetCurrentWord()
		{
			return _msgWin.GetCurrentWord();
		}

		/// <summary>
		/// Opens the symbol window at the message window's CurrentPosition, read at the time of the
		/// call.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "ShowSymbolWindow0_DescriptionKey")]
		public static void ShowSymbolWindow(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.OpenSymbolWindow(messageWindow.CurrentPosition);
			}
		}

		[ActionAttr(null, "ShowSymbolWindow1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "ShowSymbolWindow1_object_desc")]
		public void ShowSymbolWindow()
		{
			_msgWin.OpenSymbolWindow(_msgWin.CurrentPosition);
		}

		/// <summary>
		/// Returns the raw page count, with no offset, unlike CurrentPageNumber. It returns -1 when
		/// there is no window, so a real count of 0 stays distinguishable.
		/// </summary>
		[ActionAttr(null, "GetNumberOfPages0_DescriptionKey")]
		public static int GetNumberOfPages(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				return messageWindow.NumPages();
			}
			return -1;
		}

		[ActionAttr(null, "GetNumberOfPages1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetNumberOfPages1_object_desc")]
		public int GetNumberOfPages()
		{
			return _msgWin.NumPages();
		}

		/// <summary>
		/// PageDown and PageUp forward to the window. The instance forms do not null-check the
		/// wrapped window.
		/// </summary>
		[ActionAttr(null, "PageDown0_DescriptionKey")]
		public static void PageDown(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.PageDown();
			}
		}

		[ActionAttr(null, "PageDown1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "PageDown1_object_desc")]
		public void PageDown()
		{
			_msgWin.PageDown();
		}

		[ActionAttr(null, "PageUp0_DescriptionKey")]
		public static void PageUp(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.PageUp();
			}
		}

		[ActionAttr(null, "PageUp1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "PageUp1_object_desc")]
		public void PageUp()
		{
			_msgWin.PageUp();
		}

		/// <summary>
		/// Justification values are forwarded unchanged, for horizontal here and vertical below.
		/// </summary>
		[ActionAttr(null, "SetHorzJustification_DescriptionKey")]
		public static void SetHorzJustification(AtomContext context, [ActionParam(ActionParamType.Enum, "SetHorzJustification_justification_desc")] HorizontalJust justification)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.SetHorzJust(justification);
			}
		}

		[ActionAttr(null, "SetVertJustification_DescriptionKey")]
		public static void SetVertJustification(AtomContext context, [ActionParam(ActionParamType.Enum, "SetVertJustification_justification_desc")] VerticalJust justification)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.SetVertJust(justification);
			}
		}

		/// <summary>
		/// Search and SearchAgain forward to the window. Any state linking the two calls is kept
		/// inside the window.
		/// </summary>
		[ActionAttr(null, "Search_DescriptionKey")]
		public static void Search(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.Search();
			}
		}

		[ActionAttr(null, "SearchAgain_DescriptionKey")]
		public static void SearchAgain(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.SearchAgain();
			}
		}

		/// <summary>
		/// Awaits the window's morph-variant display, and only when "ChangeWordVariant" is
		/// supported.
		/// </summary>
		[ActionAttr(null, "ChangeWordVariant_DescriptionKey")]
		public static async Task ChangeWordVariant(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "ChangeWordVariant"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					await messageWindow.ShowMorphVariants();
				}
			}
		}

		/// <summary>
		/// Passes the part-of-speech string to the window's ChangeMorphVariant, gated by
		/// "ChangeWordForm".
		/// </summary>
		[ActionAttr(null, "ChangeWordForm_DescriptionKey")]
		public static void ChangeWordForm(AtomContext context, [ActionParam(ActionParamType.Morph, "ChangeWordForm_partOfSpeech_desc")] string partOfSpeech)
		{
			if (AseType.IsActionSupported(null, "ChangeWordForm"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					messageWindow.ChangeMorphVariant(partOfSpeech);
				}
			}
		}

		/// <summary>
		/// Awaits the window's spell check. It is skipped entirely when unsupported or when there
		/// is no window.
		/// </summary>
		[ActionAttr(null, "SpellCheck_DescriptionKey")]
		public static async Task SpellCheck(AtomContext context)
		{
			if (AseType.IsActionSupported(null, "SpellCheck"))
			{
				MessageWindow messageWindow = MsgWin(context);
				if (messageWindow != null)
				{
					await messageWindow.SpellCheck();
				}
			}
		}

		/// <summary>
		/// Flips chat mode on the main window. The current state can be read back with
		/// IsInChatMode.
		/// </summary>
		[ActionAttr(ActionFlags.PowerUser, "ToggleChatMode_DescriptionKey")]
		public static void ToggleChatMode(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow != null)
			{
				messageWindow.ToggleChatMode();
			}
		}

		/// <summary>
		/// Reports false when there is no window. In this method, false cannot tell "not in chat
		/// mode" apart from "no window".
		/// </summary>
		[ActionAttr(ActionFlags.PowerUser, "IsInChatMode_DescriptionKey")]
		public static bool IsInChatMode(AtomContext context)
		{
			MessageWindow messageWindow = MsgWin(context);
			if (messageWindow == null)
			{
				return false;
			}
			return messageWindow.InChatMode;
		}
	}
}
