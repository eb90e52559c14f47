/*
 * Turns single Titan button actions into lines of the target script language, with one method for
 * each family of actions: variables and macros, infrared, text insertion, speech, board
 * navigation, and message-window editing. Each method receives the action, its button and its
 * board, collects zero or more script lines in a list, and returns that list. An action with no
 * target equivalent returns an empty list and may record a warning for the board through
 * AddWarning. The methods share class-level state: the static option flags, globals registered
 * through ExportGlobalVariable, and NeedsVariableRefresh, which is set whenever an assigned
 * variable appears in a label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AtlasCore;
using PelteMex.LWData;
using PelteMex.Rubicon;
using ProjectSys;
using SkiaSharp;
using Svg.Skia;

namespace PelteMex.TitanConverter
{
	public partial class AtlasPort : Rubicon.Rubicon.IAtlasPort
    {
        private static readonly SymbolReference FallbackSymbolRef = new("SYM:2835");

		// Configurable behaviors for conversion.
		public static bool UseEmbeddedTextForActions = false;

		/// <summary>
		/// When true, AdjustVariable wraps the current value in ToNumber so arithmetic runs on
		/// numbers, or in ToString when plain text is appended; when false it emits bare + and -
		/// expressions.
		/// </summary>
		public static bool UseTypeCoercion = true;

		public static bool UseBackgroundImages = false;

		public static bool UseScriptedCentering = false;

        /// <summary>
        /// These locks are static, so each one is shared by every AtlasPort instance rather than
        /// held per instance.
        /// </summary>
        private static readonly Lock ExportPageLock = new();
        private static readonly Lock ExportTextLock = new();

		/// <summary>
		/// Private, so only AtlasPort code can throw or catch it; its fixed message covers the case
		/// where no board was converted.
		/// </summary>
		private sealed class NoBoardsConvertedException : Exception
		{
			public NoBoardsConvertedException() : base("None of the boards could be converted.")
			{
			}
		}

		/// <summary>
		/// Declared in the order PopupScan, Preparation, Export, so their underlying values are 0,
		/// 1 and 2.
		/// </summary>
		internal enum BoardStage
		{
			PopupScan,
			Preparation,
			Export
		}

        /// <summary>
        /// Handles variable assignment and adjustment, macro calls, speaking and displaying
        /// variables, comments and delays; the two file-variable actions only add a warning. Most
        /// cases set a single result that is appended at the end, but exploding assignment builds
        /// several lines directly in resultList.
        /// </summary>
        public List<string> ExportActionProgramming(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			string assignee = null;
			string assignor = null;
			string result = null;
			List<string> resultList = [];

			switch (titanAction.ActionType)
			{
				case TitanActionEnum.AssignVariable:

					// Action data holds two strings, the target variable name and the value text,
					// split by GetTwoStringsFromDataBuffer.
					GetTwoStringsFromDataBuffer(titanAction.Data, out assignee, out assignor);
					// The raw value text is kept because the global declaration below receives it
					// before embedded references are converted.
					string priorAssignor = assignor;
					assignor = ConvertEmbeddedToExpression(assignor, titanButton, titanBoard);

					// Explosion branch: for assignee word<#> and a value of "cat", it emits
					// word_length = StringLength(...), a loop that sets word1..word3 to c, a and t
					// through Mid, and a second loop that sets word4 up to word{ExplosionLimit} to
					// NULL.
					if (assignee.EndsWith("<#>"))
					{
						// For Titan, when a variable is assigned to <#> they are converting it to a random, then
						// they can later convert the random to one of its composite set by using <n>, where n is 1,2,...
						assignee = assignee.Substring(0, assignee.Length - "<#>".Length);
						assignee = ConvertLeftSideVariable(assignee);
						string assigneeLength = null;
                        // A name wrapped in braces is a runtime-built name, so the suffix is added
                        // inside the expression; for example {"v" + n} becomes {"v" + n +
                        // "_length"}.
                        if (assignee.StartsWith('{') && assignee.EndsWith('}'))
						{
							assigneeLength = $"{assignee[..^1]} + \"_length\"}}";
                        }
						else
						{
							assigneeLength = $"{assignee}_length";
						}
						ExportGlobalVariable(assigneeLength, "");
						resultList.Add($"{assigneeLength} = StringLength({assignor})");
						// The numbered globals 1..ExplosionLimit are declared ahead of time only
						// when the name has no variable part, because a dynamic name is not known
						// until run time.
						if (!ContainsVariable(assignee))
						{
							for (int i=1; i <= ExplosionLimit; i++)
							{
								ExportGlobalVariable($"{assignee}{i}", "");
							}
                        }
						resultList.Add($"LOOP indexer FROM 1 TO {assigneeLength} STEP 1");
                        if (assignee.StartsWith('{') && assignee.EndsWith('}'))
                        {
                            resultList.Add($"{assignee[..^1]} + indexer}} = Mid({assignor}, indexer, 1)");
                        }
                        else
                        {
                            resultList.Add($"{{\"{assignee}\" + indexer}} = Mid({assignor}, indexer, 1)");
                        }
                        resultList.Add("END");
                        // Setting the remaining slots to NULL means characters from an earlier,
                        // longer value do not stay behind after a shorter one is assigned.
                        resultList.Add($"LOOP indexer FROM {assigneeLength} + 1 TO {ExplosionLimit} STEP 1");
						if (assignee.StartsWith('{') && assignee.EndsWith('}'))
						{
							resultList.Add($"{assignee[..^1]} + indexer}} = NULL");
						}
						else
						{
							resultList.Add($"{{\"{assignee}\" + indexer}} = NULL");
						}
                        resultList.Add("END");
					}
					else
					{
						// Titan based conversions will have a <d/c> at the end of a variable name to indicate
						// it is declared (0, a number) or constant(1, part of another assignment).
						// The V7 does not support constants.
						
						assignee = ConvertLeftSideVariable(assignee);

						// Create the variable if it is not a dynamic reference that cannot be created until
						// other actions run.
						if (!assignee.Contains('{'))
						{
							// Names containing '{' are built at run time, so only plain names are
							// registered as globals, together with the unconverted value text.
							ExportGlobalVariable(assignee, priorAssignor);
						}

						result = $"{assignee} = {assignor}";

						// Note that this saves a lot of time, in that only boards that use this
						// setting will need their labels changed.
						if (VariableEmbeddedInLabel(assignee))
							NeedsVariableRefresh = true;
					}
					break;

				case TitanActionEnum.AdjustVariable:

					// offset value DOES require a space between "+|-" and the number or the AT will not recognize
					// the offset and will only speak the leading label text.
					GetTwoStringsFromDataBuffer(titanAction.Data, out assignee, out assignor);
					// The branches below pick an operator from the shape of the value: "5" gives x
					// = ToNumber(x) + 5, and "-3" gives x = ToNumber(x) - 3, with the sign dropped
					// and subtraction emitted instead.
					assignee = ConvertLeftSideVariable(assignee);

					if (IsPositiveNumber(assignor))
					{
						if (UseTypeCoercion)
							result =$"{assignee} = ToNumber({assignee}) + {assignor}";
						else
							result =$"{assignee} = {assignee} + {assignor}";
					}
					else if (IsNegativeNumber(assignor))
					{
						if (UseTypeCoercion)
							result =$"{assignee} =	ToNumber({assignee}) - {assignor[1..]}";
						else
							result = $"{assignee} = {assignee} - {assignor[1..]}";
					}
					else if (assignor[0] == '-' && assignor[1..].StartsWith('{') && assignor.EndsWith('}'))
					{
						if (UseTypeCoercion)
							result =$"{assignee} = ToNumber({assignee}) - {ConvertEmbeddedToExpression(assignor[1..], titanButton, titanBoard)}";
						else
							result =$"{assignee} = {assignee} - {ConvertEmbeddedToExpression(assignor[1..], titanButton, titanBoard)}";
					}
					else if (UseTypeCoercion && !ContainsVariable(assignor))
					{
						result = $"{assignee} = ToString({assignee}) + {ConvertEmbeddedToExpression(assignor, titanButton, titanBoard)}";
					}
					else if (UseTypeCoercion)
					{
						result =$"{assignee} = ToNumber({assignee}) + {ConvertEmbeddedToExpression(assignor, titanButton, titanBoard)}";
					}
					else
					{
						result =$"{assignee} = {assignee} + {ConvertEmbeddedToExpression(assignor, titanButton, titanBoard)}";
					}

					// Note that this saves a lot of time, in that only boards that use this
					// setting will need their labels changed.
					if (VariableEmbeddedInLabel(assignee))
						NeedsVariableRefresh = true;

					break;

				// A macro name containing a variable is only known at run time, so it goes through
				// CallMacro with thisObject. A fixed name is looked up on the current page, and
				// its declared parameter names are passed through, so parameters a and b give
				// name(a, b). An unknown macro, or one without parameters, becomes name().
				case TitanActionEnum.RunMacro:
					
					// In V6.5 when a macro is not defined, it runs but does nothing.
					if (ContainsVariable(titanAction.GetString()))
					{
						result = $"CallMacro({GetMacroName(titanAction.GetString(), titanButton, titanBoard)}, thisObject)";
					}
					else
					{
						var name = GetMacroName(titanAction.GetString(), titanButton, titanBoard);
						MpsMacro macro = CurrentAtlasPage.PageRecord.GetMacro(name);
						if (macro != null && macro.Params.Length > 0)
						{
							var args = macro.Params[0].Name;
							for(int i = 1; i < macro.Params.Length; i++)
							{
								args = $"{args}, {macro.Params[i].Name}";
							}
							result = $"{name}({args})";
						}
						else
						{
							result = $"{name}()";
						}						
					}
					break;

				case TitanActionEnum.SpeakVariable:

					assignee = titanAction.GetString();
					assignee = ConvertLeftSideVariable(titanAction.GetString());
					// System variables are replaced by an expression that reads the value for this
					// board rather than by a plain variable name.
					if (IsSystemVariable(assignee))
						assignee = ConvertSystemVariableToExpression(assignee, titanBoard);
					result = $"SpeakText({assignee})";
					break;

				case TitanActionEnum.DisplayVariable:

					// Unlike SpeakVariable, the assignment markers are stripped from the name
					// before it is converted.
					assignee = titanAction.GetString();
					assignee = RemoveVariableAssignmentMarkers(assignee);
					assignee = ConvertLeftSideVariable(assignee);
					if (IsSystemVariable(assignee))
						assignee = ConvertSystemVariableToExpression(assignee, titanBoard);
					result = $"InsertText({assignee})";
					break;

				case TitanActionEnum.Comment:

					// The action text is written as a line starting with an apostrophe, the
					// comment form of the target script.
					result = $"' {titanAction.GetString()}";
					break;

				case TitanActionEnum.Delay:

					// With data present, the delay text is converted and read as milliseconds at
					// run time; without data, Flags holds the milliseconds, so a Flags value of
					// 1500 gives Sleep(1.5).
					if (titanAction.Data != null)
						result = $"Sleep(ToNumber({ConvertEmbeddedToAction(titanAction.GetString(), titanButton, titanBoard)}) / 1000)";
					else
						result = $"Sleep({titanAction.Flags / 1000.0f})";
					break;

				case TitanActionEnum.AssignFromDisplay:

					assignee = titanAction.GetString();
					assignee = ConvertLeftSideVariable(assignee);
					result = $"{assignee} = GetMessageWindowText()";
					// Reading the message window changes the variable, so labels that show it need
					// refreshing just as after an assignment.
					if (VariableEmbeddedInLabel(assignee))
						NeedsVariableRefresh = true;
					break;

				// Reading and writing variable files has no script form here; only a warning is
				// recorded and no line is emitted.
				case TitanActionEnum.ReadVariables:

					AddWarning(WarningTypeEnum.ReadWriteVariables, titanBoard);
					break;

				case TitanActionEnum.WriteVariable:

					AddWarning(WarningTypeEnum.ReadWriteVariables, titanBoard);
					break;
			}

			if (result != null)
				resultList.Add(result);
			return resultList;
		}

        /// <summary>
        /// result is never assigned in this method, so it returns an empty list for every action;
        /// the seven learn, send and upload infrared kinds also add an Infrared warning.
        /// </summary>
        public List<string> ExportActionInfrared(TitanAction titanAction,
			        TitanButton titanButton,
			        TitanBoard titanBoard)
		{
			string result = null;
			List<string> resultList = [];

			if (titanAction.ActionType is TitanActionEnum.LearnIr
											or TitanActionEnum.SendInfrared
											or TitanActionEnum.LearnIrChannel
											or TitanActionEnum.SendIrChannel
											or TitanActionEnum.LearnIrNec
											or TitanActionEnum.SendIrNec
											or TitanActionEnum.UploadIrNec)
			{
				AddWarning(WarningTypeEnum.Infrared, titanBoard);
			}

			if (result != null)
				resultList.Add(result);
			return resultList;
		}

		/// <summary>
		/// Covers typing text or keys into the message window and writing text to a file.
		/// </summary>
		public List<string> ExportActionInsert(TitanAction titanAction,
			        TitanButton titanButton,
			        TitanBoard titanBoard)
		{
			string result = null;
			List<string> resultList = [];

			switch (titanAction.ActionType)
			{
				case TitanActionEnum.Type:

					string stringToInsert = GetIndicatedText(titanAction, titanButton);

					bool insertCharacter = false;
					// A single character is normally sent as key presses instead of inserted text.
					if (stringToInsert.Length == 1)
					{
						insertCharacter = true;
					}

					if (insertCharacter)
					{
						// The key path is skipped only when both the label bit and the
						// append-space bit are set; in that case the character falls through to
						// the label handling below.
						if (!titanAction.HasFlag(TitanAction.UseLabelBit) || !titanAction.HasFlag(TitanAction.AppendSpaceBit))
						{
							char ch = stringToInsert[0];

							// Only letters have cases.
							if (char.IsLetter(ch))
							{
								if (char.IsUpper(ch))
								{
									result = $"InsertKey(\"None:{ch}\")";
									resultList.Add(result);
									result = $"InsertKey(\"Shift:{char.ToLower(ch)}\")";
								}
								else
								{
									result = $"InsertKey(\"None:{ch}\")";
									resultList.Add(result);
									result = $"InsertKey(\"Shift:{char.ToUpper(ch)}\")";
								}
							}
							else
							{
								// These are the same for a US keyboard, varies on others, 
								// so need to switch on the speciality symbols and letters.
								char shifted = ch;
								// Non-letters get their US-layout shifted symbol, so '1' gives
								// None:1 and Shift:!; a character with no entry keeps shifted
								// equal to ch.
								switch (ch)
								{
									case '1':
										shifted = '!';
										break;
									case '2':
										shifted = '@';
										break;
									case '3':
										shifted = '#';
										break;
									case '4':
										shifted = '$';
										break;
									case '5':
										shifted = '%';
										break;
									case '6':
										shifted = '^';
										break;
									case '7':
										shifted = '&';
										break;
									case '8':
										shifted = '*';
										break;
									case '9':
										shifted = '(';
										break;
									case '0':
										shifted = ')';
										break;
									case '-':
										shifted = '_';
										break;
									case '=':
										shifted = '+';
										break;
									case '[':
										shifted = '{';
										break;
									case ']':
										shifted = '}';
										break;
									case ';':
										shifted = ':';
										break;
									case '\'':
										shifted = '"';
										break;
									case ',':
										shifted = '<';
										break;
									case '.':
										shifted = '>';
										break;
									case '/':
										shifted = '?';
										break;
									case '`':
										shifted = '~';
										break;
									default:
										break;
								}
								
				                result = $"InsertKey(\"None:{ch}\")";

				                // Only characters that have a shifted form get a second line; for
				                // example a space emits just None: followed by a space.
				                if (shifted != ch)
				                {
					                resultList.Add(result);
					                result = $"InsertKey(\"Shift:{shifted}\")";
				                }
							}

			                // This break leaves the whole switch, so the newline, label and text
			                // handling below is not reached; the last key line is appended after
			                // the switch.
			                break;
						}
					}
					
					// Only an exact carriage-return and line-feed pair becomes a newline command;
					// other text goes through the label or text branches.
					if (stringToInsert == "\r\n")
					{
						result = "InsertNewLine()";
					}
					else if (titanAction.HasFlag(TitanAction.UseLabelBit))
					{
						// To insert line, but compensate for "times" and "pays" like is done in Titan to space correctly.
						result = "InsertLabel()";

						// Character is the text just typed before the label got inserted.
						if (!titanAction.HasFlag(TitanAction.AppendSpaceBit))
						{
							char character = '\0';
							if (stringToInsert.Length > 0)
							{
								character = stringToInsert[^1];
							}
							
							// An empty string leaves character as '\0', which takes the default
							// case. That case keeps InsertLabel() and then ends with Backspace(),
							// while a final space or punctuation mark emits InsertLabel() alone.
							switch (character)
							{
								case ' ':
								case '.':
								case '?':
								case '!':
								case ',':
								case ';':
								case ':':
									break;
								default:
									resultList.Add(result);
									result = "Backspace()";
									break;
							}
						}
					}
					else
					{
						// Embedded references are converted first, then line breaks are turned
						// into markup inside the inserted text.
						stringToInsert = ConvertEmbeddedToAction(stringToInsert, titanButton, titanBoard); 
						result = $"InsertText({ConvertReturnsToMarkup(stringToInsert)})";
					}
					break;

				case TitanActionEnum.WriteText:

					GetTwoStringsFromDataBuffer(titanAction.Data, out var fileName, out var fileText);
					fileText = fileText.Replace("\r\n", "\\r\\n"); // Replace in case text has intentional \r\n that is not a linebreak
					// A line feed is appended to each write; when the clear-file bit is set the
					// last argument is FALSE, and otherwise it is TRUE.
					result = $"WriteTextToFile({ConvertEmbeddedToAction(fileName, titanButton, titanBoard)}, {ConvertEmbeddedToAction(fileText, titanButton, titanBoard)} + \"\\n\", {(titanAction.HasFlag(TitanAction.UseClearFileBit) ? "FALSE" : "TRUE")})";
					break;
			}

			if (result != null)
				resultList.Add(result);
			return resultList;
        }

		/// <summary>
		/// Covers speaking text or the label, reading with highlighting, and speaking a file;
		/// cancel and pause only record warnings.
		/// </summary>
		public List<string> ExportActionSpeech(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			string result = null;
			var resultList = new List<string>();

			switch (titanAction.ActionType)
			{
				case TitanActionEnum.Speak:

					if (titanAction.HasFlag(TitanAction.UseLabelBit))
					{
						// Speak label.
						result = "SpeakLabel()";
					}
					else
					{
						string stringToSpeak = ConvertEmbeddedToAction(titanAction.GetString(), titanButton, titanBoard);								
						result = $"SpeakText({ConvertReturnsToMarkup(stringToSpeak, true)})";
					}
					break;
					
				case TitanActionEnum.ReadWithHighlighting:
					string setting = "HighlightWordAndSymbol";
					// The ReadTextOnly flag switches highlighting from word-and-symbol to word
					// only.
					if (titanAction.HasFlag(TitanAction.ReadTextOnly))
						setting = "HighlightWord";
					result = $"ReadAndHighlight(thisObject, \"{setting}\", TRUE)";
					break;
				case TitanActionEnum.SpeakFile:

					string speakFilePath = GetTextSourcePath(titanAction.GetString(), titanBoard);
					// Random mode reads the file now, during conversion, and emits a RANDOM ...
					// END block with one SpeakText line per non-empty trimmed line, escaping
					// quotes; lines "hi", "" and "ok" give two SpeakText lines.
					if (titanAction.HasFlag(TitanAction.UseRandom))
					{
						// A missing file produces only a warning and no lines at all.
						if (!File.Exists(speakFilePath))
						{
							AddWarning(WarningTypeEnum.SpeakFileRandomMissing, titanBoard);
						}
						else
						{
							var strArray = File.ReadAllLines(speakFilePath, TitanHelper.GetTitanEncoding(TitanHelper.CodePage));
							resultList.Add("RANDOM");
							foreach (string line in strArray)
							{
								string trimmed = line.Trim().Replace("\"", "\\\"");
								if (trimmed.Length > 0)
									resultList.Add($"SpeakText(\"{trimmed}\")");
							}
							resultList.Add("END");
						}
						// This break skips the generic file-speaking line below, so random mode
						// never also adds LoadTextFromFile.
						break;
					}

					// Without random mode the file is loaded at run time, and a SpeakFile warning
					// is recorded for the board as well.
					AddWarning(WarningTypeEnum.SpeakFile, titanBoard);
					result = $"SpeakText(LoadTextFromFile({ConvertEmbeddedToAction(speakFilePath, titanButton, titanBoard)}))";

					break;

				case TitanActionEnum.CancelSpeech:

					// Cancel and pause speech emit no script; only a warning is recorded for the
					// board.
					AddWarning(WarningTypeEnum.CancelSpeech, titanBoard);
					break;

				case TitanActionEnum.PauseSpeech:

					AddWarning(WarningTypeEnum.PauseSpeech, titanBoard);
					break;
			}

			if (result != null)
				resultList.Add(result);

			return resultList;
		}

        /// <summary>
        /// Runs two switches in order: the first may add ClearMessageWindow() for the four
        /// board-change kinds, and the second emits the navigation itself, so the clear always
        /// comes before the page change.
        /// </summary>
        public List<string> ExportActionNavigation(TitanAction titanAction,
			        TitanButton titanButton,
			        TitanBoard titanBoard)
		{
			string result = null;
			List<string> resultList = [];
			
			switch (titanAction.ActionType)
			{
				case TitanActionEnum.ChangeBoard:
				case TitanActionEnum.PopUpBoard:
				case TitanActionEnum.ChangeBoardBack:
				case TitanActionEnum.ChangeBoardForward:
					// The window is cleared only when the maintain-message-display flag is not
					// set.
					if (!titanAction.HasFlag(TitanAction.MaintainMessageDisplay)) // Is not checked, meaning clear label.
						resultList.Add("ClearMessageWindow()");
					break;
			}
			
			switch (titanAction.ActionType)
			{
				case TitanActionEnum.ChangeBoard:

					// Frames always navigate the same frame, so clear popup if open.
					if (titanBoard.IsPopup)
						resultList.Add("ClosePopup()");
					// The page identifier comes from the action string, with embedded references
					// resolved against the button and board.
					result = $"OpenPage({GetPageIdentifier(titanAction.GetString(), titanButton, titanBoard)})";


					break;

				case TitanActionEnum.PopUpBoard:

					// Data holds a null-terminated path followed by two 32-bit integers in machine
					// byte order, the x and then the y; for path "abc" the terminator is at index
					// 3, x is read from 4..7 and y from 8..11, and both go through
					// ConvertDimension.
					int pathLength = Array.IndexOf(titanAction.Data, (byte)0);
					// Titan coordinates are of the TOP LEFT of the popup in DVTiled coordinates.
					int xPos = ConvertDimension(BitConverter.ToInt32(titanAction.Data, pathLength + 1));
					int yPos = ConvertDimension(BitConverter.ToInt32(titanAction.Data, pathLength + 5));
					result = $"OpenPopup({GetPageIdentifier(titanAction.GetString(), titanButton, titanBoard)}, TRUE, {xPos}, {yPos})";

					break;

				case TitanActionEnum.SetBookmark:

					// The bookmark lives in the string setting PageBookmark, which
					// ReturnToBookmark reads back, so both cases must use the same key.
					result = "SetStringSetting(\"PageBookmark\", GetCurrentPagePath())";
					break;

				case TitanActionEnum.ReturnToBookmark:

					// Frames always navigate the same frame, so clear popup if open.
					if (titanBoard.IsPopup)
						resultList.Add("ClosePopup()");
					result = "OpenPage(GetStringSetting(\"PageBookmark\"))";
					break;

				// Inside a popup, going back closes the popup rather than moving through page
				// history.
				case TitanActionEnum.Return:
				case TitanActionEnum.ChangeBoardBack:

					// If popup then it needs to close, not go back.
					if (titanBoard.IsPopup)
						result = "ClosePopup()";
					else
						result = "BackPage()";

					break;

				case TitanActionEnum.ChangeBoardForward:

					result = "ForwardPage()";
					break;
			}

			if (result != null)
				resultList.Add(result);
			return resultList;
        }

        /// <summary>
        /// Maps message-window editing, cursor movement and speaking to their script calls, mostly
        /// one line per action. Selection actions emit a four-line block: BeginSelection, a move to
        /// the selection anchor, the movement, and EndSelection. The remaining listed kinds emit
        /// nothing here.
        /// </summary>
        public List<string> ExportActionMessageDisplay(TitanAction titanAction,
			        TitanButton titanButton,
			        TitanBoard titanBoard)
		{
			string result = null;
			List<string> resultList = [];

			switch (titanAction.ActionType)
			{
				case TitanActionEnum.Cut:

					result = "Cut()";
					break;

				case TitanActionEnum.Copy:

					result = "Copy()";
					break;

				case TitanActionEnum.Paste:
					result = "Paste()";
					break;

				case TitanActionEnum.Delete:
					result = "Backspace()";
					break;

				case TitanActionEnum.Clear:
					result = "ClearMessageWindow()";
					break;

				case TitanActionEnum.SelectAll:
					result = "SelectAll()";
					break;

				case TitanActionEnum.SayMessageDisplay:
					result = "Speak()";
					break;
				
				case TitanActionEnum.SaySelection:
					result = "Speak(\"Selection\")";
					break;

				case TitanActionEnum.PrintMessageDisplay:
					result = "PrintMessageWindow()";
					break;

				case TitanActionEnum.ScrollUp:
					result = "MoveCursor(\"PageDown\")";
					break;

				case TitanActionEnum.ScrollDown:
					result = "MoveCursor(\"PageUp\")";
					break;

				case TitanActionEnum.MoveUp:
					result = "MoveCursor(\"Up\")";
					break;

				case TitanActionEnum.MoveDown:
					result = "MoveCursor(\"Down\")";
					break;

				case TitanActionEnum.LeftChar:
					result = "MoveCursor(\"Left\")";
					break;

				case TitanActionEnum.LeftWord:
					result = "MoveCursor(\"WordBack\")";
					break;

				case TitanActionEnum.LeftSentence:
					result = "MoveCursor(\"SentenceBack\")";
					break;

				case TitanActionEnum.LeftReturn:
					result = "MoveCursor(\"ParagraphBack\")";
					break;

				case TitanActionEnum.LeftBegin:
					result = "MoveCursor(\"DocumentBegin\")";
					break;

				case TitanActionEnum.RightChar:
					result = "MoveCursor(\"Right\")";
					break;

				case TitanActionEnum.RightWord:
					result = "MoveCursor(\"WordForward\")";
					break;

				case TitanActionEnum.RightSentence:
					result = "MoveCursor(\"SentenceForward\")";
					break;

				case TitanActionEnum.RightReturn:
					result = "MoveCursor(\"ParagraphForward\")";
					break;

				case TitanActionEnum.RightEnd:
					result = "MoveCursor(\"DocumentEnd\")";
					break;

				case TitanActionEnum.RemoveLast:
					result = "Undo()";
					break;

				// Select actions move from the selection start towards the left or from the
				// selection end towards the right, growing the selection in that direction.
				case TitanActionEnum.SelectLeftChar:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionStart\")");
					resultList.Add("MoveCursor(\"Left\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.SelectLeftWord:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionStart\")");
					resultList.Add("MoveCursor(\"WordBackward\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.SelectLeftSentence:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionStart\")");
					resultList.Add("MoveCursor(\"SentenceBackward\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.SelectLeftReturn:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionStart\")");
					resultList.Add("MoveCursor(\"ParagraphBackward\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.SelectLeftBegin:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionStart\")");
					resultList.Add("MoveCursor(\"DocumentBegin\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.SelectRightChar:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionEnd\")");
					resultList.Add("MoveCursor(\"Right\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.SelectRightWord:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionEnd\")");
					resultList.Add("MoveCursor(\"WordForward\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.SelectRightSentence:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionEnd\")");
					resultList.Add("MoveCursor(\"SentenceForward\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.SelectRightReturn:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionEnd\")");
					resultList.Add("MoveCursor(\"ParagraphForward\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.SelectRightEnd:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionEnd\")");
					resultList.Add("MoveCursor(\"DocumentEnd\")");
					resultList.Add("EndSelection()");
					break;

				// Retract actions move the same anchor back in the opposite direction, shrinking
				// the selection that the matching Select action grew.
				case TitanActionEnum.RetractLeftChar:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionStart\")");
					resultList.Add("MoveCursor(\"Right\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.RetractLeftWord:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionStart\")");
					resultList.Add("MoveCursor(\"WordForward\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.RetractLeftSentence:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionStart\")");
					resultList.Add("MoveCursor(\"SentenceForward\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.RetractLeftReturn:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionStart\")");
					resultList.Add("MoveCursor(\"ParagraphForward\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.RetractRightChar:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionEnd\")");
					resultList.Add("MoveCursor(\"Left\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.RetractRightWord:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionEnd\")");
					resultList.Add("MoveCursor(\"WordBackward\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.RetractRightSentence:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionEnd\")");
					resultList.Add("MoveCursor(\"SentenceBackward\")");
					resultList.Add("EndSelection()");
					break;

				case TitanActionEnum.RetractRightReturn:
					resultList.Add("BeginSelection()");
					resultList.Add("MoveCursor(\"SelectionEnd\")");
					resultList.Add("MoveCursor(\"ParagraphBackward\")");
					resultList.Add("EndSelection()");
					break;

				// From here on each listed kind leaves result null, so the method returns an empty
				// list for it; SetBookmark, ReturnToBookmark, PauseSpeech and CancelSpeech are
				// handled by the navigation and speech methods instead.
				case TitanActionEnum.CapsNext:
					break;

				case TitanActionEnum.CapsOn:
					break;

				case TitanActionEnum.CapsOff:
					break;

                case TitanActionEnum.NormalVolumeUp:
					break;

				case TitanActionEnum.NormalVolumeDown:
					break;

                case TitanActionEnum.Quit:
					break;

				case TitanActionEnum.Shutdown:
					break;

				case TitanActionEnum.Picture:
					break;

				case TitanActionEnum.PictureSpeech:
					break;

				case TitanActionEnum.PictureSound:
					break;

				case TitanActionEnum.PictureMovie:
					break;

				case TitanActionEnum.Random:
					break;

				case TitanActionEnum.EndRandom:
					break;

				case TitanActionEnum.X10:
					break;

				case TitanActionEnum.Animate:
					break;

				case TitanActionEnum.LaunchApplication:
					break;

                case TitanActionEnum.PlayMovie:
					break;

                case TitanActionEnum.PreviewText:
					break;

                case TitanActionEnum.PreviewSpoken:
					break;

				case TitanActionEnum.PreviewSound:
					break;

				case TitanActionEnum.AccessMethod:
					break;

				case TitanActionEnum.SetBookmark:
					break;

				case TitanActionEnum.ReturnToBookmark:
					break;

				case TitanActionEnum.PauseSpeech:
					break;

				case TitanActionEnum.CancelSpeech:
					break;
				
				case TitanActionEnum.Design:
					break;
			}
			// Cases that built several lines in resultList leave result null, so only the
			// single-line cases add a line here.
			if (result != null)
				resultList.Add(result);
			return resultList;
		}
    }
}
