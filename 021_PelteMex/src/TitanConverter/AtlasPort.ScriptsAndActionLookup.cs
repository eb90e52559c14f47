using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using PelteMex.Atom;
using PelteMex.Themes;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon;
using PelteMex.Rubicon.InteropServices.Images;
using ProjectSys;

namespace PelteMex.TitanConverter
{
	// Class AtlasPort
	public partial class AtlasPort : PelteMex.Rubicon.Rubicon.IAtlasPort
	{
		#region import script

		// ImportScript
		// Called when an Atlas object is to have actions added to its script.
		public void ImportScript(List<TitanAction> actionList, ScriptEventType atomEventType, TitanButton titanButton, TitanBoard titanBoard)
		{
			if (actionList == null)
			{
				return;
			}

			// Block state is cleared before the actions are exported and again after the script is
			// imported, so no block left open leaks into the next button.
			RemoveBlocks();

			Atom.Atom targetAtom = CurrentAtlasButton;
			// Background button actions belong to the page, so a select on the background becomes
			// a page-enter event on the current page.
			if (titanButton == titanBoard.BackgroundButton)
			{
				targetAtom = CurrentAtlasPage;
				if (atomEventType == ScriptEventType.Selected)
				{
					atomEventType = ScriptEventType.PageOpen;
				}
			}

			List<string> scriptList = [];
			// Must run before the ExportAction loop; the loop can set NeedsVariableRefresh, which
			// is read right after it.
			PrepareForActionProcessing();

			foreach (TitanAction titanAction in actionList)
			{
				scriptList.AddRange(ExportAction(titanAction, actionList, titanButton, titanBoard));
			}

			// The refresh is added after all actions so it sees every variable they changed, and
			// before the quick mode wrapper closes the script.
			if (NeedsVariableRefresh)
			{
				scriptList.Add("RefreshAllVariables()");
			}

			// Quick mode handling is skipped for the background button, whose script goes to the
			// page's enter event rather than to a button.
			if (titanBoard.HasQuickMode && titanButton != titanBoard.BackgroundButton)
			{
				if (HasSpecificAction(titanButton, TitanActionEnum.QuickText))
				{
					// Wraps the whole button script so its normal actions run only outside quick
					// mode; each quick mode branch then appends its own ELSEIF arms and the
					// closing END.
					scriptList.Insert(0, "IF quickMode = \"None\"");
					scriptList.Add("ELSEIF quickMode = \"Display To Quick Text\"");
					scriptList.Add("SetText(thisObject, GetMessageWindowText())");
					scriptList.Add("ELSEIF quickMode = \"Quick Text To Display\"");
					scriptList.Add("IF quickOption = \"Clear Display First\"");
					scriptList.Add("ClearMessageWindow()");
					scriptList.Add("END");
					scriptList.Add("InsertLabel()");
					scriptList.Add("END");
					scriptList.Add("quickMode = \"None\"");
				}
				else if (HasSpecificAction(titanButton, TitanActionEnum.QuickPicture))
				{
					scriptList.Insert(0, "IF quickMode = \"None\"");
					scriptList.Add("ELSEIF quickMode = \"Copy To Quick Picture\"");
					scriptList.Add("SetSymbol(thisObject, GetSymbol(quickSource))");

					scriptList.Add("IF quickOption = \"Copy Everything\"");
					scriptList.Add("SetText(thisObject, GetText(quickSource))");
					scriptList.Add("END");

					// Flag 1 on the quick picture action asks for changes to be saved; SaveChanges
					// is emitted only when every quick picture on the board has that flag,
					// otherwise a warning is raised instead.
					if (GetSpecificAction(titanButton, TitanActionEnum.QuickPicture).HasFlag(TitanAction.SaveChangesBit))
					{
						if (AllQuickPicturesSaveChanges(titanBoard))
						{
							scriptList.Add("SaveChanges()");
						}
						else
						{
							AddWarning(WarningTypeEnum.QuickPictureSave, titanBoard);
						}
					}
					// Closes the IF quickMode block that was opened with the Insert at index 0.
					scriptList.Add("END");
					scriptList.Add("quickMode = \"None\"");
				}
				else
				{
					// Buttons with neither quick text nor quick picture still take part in quick
					// mode: any selection in quick mode only resets quickMode to "None".
					scriptList.Insert(0, "IF quickMode = \"None\"");
					scriptList.Add("ELSE");
					scriptList.Add("quickMode = \"None\"");
					scriptList.Add("END");
				}
			}

			// The quick mode lines are added to the list before this import, so they end up in the
			// same event as the actions they wrap.
			ImportSimpleScript(targetAtom, atomEventType, scriptList);
			ClearBlock(TitanBlockEnum.All);
		}

		// ImportSimpleScript
		// Given an Atlas object, a type, and string lines of the script
		// Imports the script in the specified way to that Atlas object
		public void ImportSimpleScript(Atom.Atom atom, ScriptEventType atomEventType, List<string> scriptList)
		{
			// If we don't have script for the event, add it
			ScriptEvent scriptEvent = atom.Events.GetEvent(atomEventType);
			// An event that is missing is created with a null script, so it takes the first-time
			// branch below.
			if (scriptEvent == null)
			{
				scriptEvent = new ScriptEvent(atomEventType, null);
				atom.Events.Add(scriptEvent);
			}

			// If there isn't any script in the event, add it
			if (scriptEvent.Script == null)
			{
				// Lines are joined with CRLF; an empty list gives an empty script, which is not
				// null, so later calls append after a leading blank line.
				scriptEvent.Script = string.Join("\r\n", scriptList.ToArray());
				return;
			}

			// Else, just add it to what we already have
			scriptEvent.Script = string.Format("{0}\r\n{1}", scriptEvent.Script, string.Join("\r\n", scriptList.ToArray()));
		}

		// ImportSimpleScript
		// Overloads the ImportSimpleScript function
		// Allows you to do the same thing with an string instead of a List
		public void ImportSimpleScript(Atom.Atom atom, ScriptEventType atomEventType, string script)
		{
			List<string> scriptList = [];
			scriptList.Add(script);
			ImportSimpleScript(atom, atomEventType, scriptList);
		}
		#endregion

		#region export
		// Extracts certain if statements for certain movables:
		public List<TitanAction> ExtractMovableActions(TitanButton titanButton, TitanMovableTypeEnum titanMovableType)
		{
			List<TitanAction> result = [];

			// Stop now if this button is not movable at all
			if (titanButton.IsMovable == false && titanButton.IsTarget == false)
			{
				return result;
			}

			// Stop now if this button has no actions, or the movable type isn't None and there is no if-statement to process
			if (titanButton.ActionCount == 0 || (titanMovableType != TitanMovableTypeEnum.None && !HasSpecificAction(titanButton, TitanActionEnum.If)))
			{
				return result;
			}

			// Gather a collection of keywords to look for
			List<string> keyWordList = [];

			// If this is the exact request we need, add the exact keywords
			if (titanMovableType == TitanMovableTypeEnum.Target)
			{
				keyWordList.Add("svdestination");
				keyWordList.Add("svdestinationexists");
			}
			else if (titanMovableType == TitanMovableTypeEnum.Movable)
			{
				keyWordList.Add("svmovable");
				keyWordList.Add("svmovableexists");
			}
			else if (titanMovableType == TitanMovableTypeEnum.Source)
			{
				keyWordList.Add("svsource");
				keyWordList.Add("svsourceexists");
			}
			else if (titanMovableType == TitanMovableTypeEnum.LostMovable)
			{
				keyWordList.Add("svlostmovable");
				keyWordList.Add("svlostmovableexists");
			}
			else // This is the catch all, include everything
			{
				keyWordList.Add("svdestination");
				keyWordList.Add("svdestinationexists");
				keyWordList.Add("svmovable");
				keyWordList.Add("svmovableexists");
				keyWordList.Add("svsource");
				keyWordList.Add("svsourceexists");
				keyWordList.Add("svlostmovable");
				keyWordList.Add("svlostmovableexists");
			}

			// Start iterating the buttons actions, skipping everything until we find a relevent section
			int depth = 0; // how many levels of if/end have we seen
			bool include = false; // should we include what we're looking at

			// If we don't need to search for special if statements, include by default
			if (titanMovableType == TitanMovableTypeEnum.None)
			{
				include = true;
			}

			foreach (TitanAction titanAction in titanButton.ActionList)
			{
				// If we're not doing anything, make sure its an if statement and determine if it matches
				if (depth == 0)
				{
					// Look at if statements to see if they are movable statement, otherwise skip them all completely
					if (titanAction.ActionType == TitanActionEnum.If)
					{
						depth++;
						// The first string of the If data is the function tested; it is
						// lower-cased because the keywords are all lower case.
						GetTwoStringsFromDataBuffer(titanAction.Data, out string functionName, out string testName);
						functionName = functionName.ToLower();

						if (keyWordList.Contains(functionName) == true)
						{
							// if this is for target movable statements, we're on a relevent if statement, unless we're doing them all
							if (titanMovableType == TitanMovableTypeEnum.None)
							{
								include = false;
							}
							else
							{
								include = true;
							}
						}
					}

					// Copy the actions
					if (include == true)
					{
						result.Add(titanAction);
					}
					continue;
				}
				else
				{
					// We're in the middle of a movable-match if statement
					// Copy this action if we're including
					if (include == true)
					{
						result.Add(titanAction);
					}

					// End the if statement we saw
					if (titanAction.ActionType == TitanActionEnum.EndIf)
					{
						// Only an EndIf that brings the depth back to 0 closes the outer section.
						depth--;
						if (depth != 0)
						{
							continue;
						}

						// We've reached the end of the if statement
						if (titanMovableType == TitanMovableTypeEnum.None) // don't trim if we want everything
						{
							include = true;
							continue;
						}
						else if (include == false) // The movable if statement is done, and we didn't match it, don't continue onwards
						{
							continue;
						}

						// We done gathering our relevent actions for this if statement
						return result;
					}

					// Started a new if statement
					if (titanAction.ActionType == TitanActionEnum.If)
					{
						depth++;
						continue;
					}
				}
			}

			// Return the filtered result
			return result;
		}

		// ExportMessageDisplay
		// Called when we find a message display button
		// Puts it into the atlas board
		public void ExportMessageDisplay(TitanButton titanButton, TitanButton parentButton, TitanBoard titanBoard)
		{
			TitanMessage titanMsgWindow = titanBoard.MessageDisplay;

			// Create an Atlas message window
			MessageWindow atlasMsgWindow = new MessageWindow(LocalMainWindow);

			// Add it to the parent atom
			CurrentAtlasAtom = atlasMsgWindow;
			CurrentAtlasParent.AddChild(CurrentAtlasAtom);

			ExportButtonName(titanButton, titanBoard);
			ExportButtonRegion(titanButton, parentButton);
			ExportButtonScan(titanButton, titanBoard);

			// Don't export position, Message Windows don't relocate

			// Don't Export graphics, Message windows have no graphics to translate
			// Don't export shape, message windows are always rectangular

			// Export the Font
			FontDescr fontDescr = ExportFont(titanButton.Status.Font);
			atlasMsgWindow.PropertyFont = fontDescr;

			// Export the colors
			atlasMsgWindow.TextBackgroundColor = ConvertColor(titanButton.BodyColor);
			atlasMsgWindow.PropertyColor = ConvertColor(titanButton.BodyColor); // Atom.Color;
			atlasMsgWindow.PropertyTextColor = ConvertColor(titanButton.Status.Color); // Atom.TextColor;

			// An odd thickness shows a dotted border; ConvertThickness is applied to the same
			// value as well.
			if (titanButton.Thickness % 2 == 1)
			{
				atlasMsgWindow.BorderStyle = ThemeLineStyle.RoundDot;
			}

			int borderThickness = ConvertThickness(titanButton.Thickness);
			// A zero border width is turned into a transparent one-pixel border rather than being
			// left at width zero.
			if (borderThickness == 0)
			{
				atlasMsgWindow.PropertyBorderColor = Color.Transparent;
				borderThickness = 1;
			}
			else
			{
				atlasMsgWindow.PropertyBorderColor = ConvertColor(titanButton.BorderColor); // Atom.BorderColor;
			}
			atlasMsgWindow.PropertyBorderWidth = borderThickness; // Atom.BorderWidth;

			// Export whether or not the button opens for each selection
			if (titanBoard.MessageDisplay.IsSelectable)
			{
				atlasMsgWindow.ResponseType = MsgWndResponse.Speak;
			}
			else
			{
				atlasMsgWindow.ResponseType = MsgWndResponse.MoveCursor;
			}

			// Warn about the shadow and corners
			if (titanButton.IsShadowed == true || titanButton.Corner != 0)
			{
				AddWarning(WarningTypeEnum.MessageDisplayLook, titanBoard);
			}

			// Export the what we care about of the MessageBoard
			atlasMsgWindow.SymbolateHgt = ConvertDimension(titanMsgWindow.PictureHeight);

			// Warn the user about the message display actions we couldn't convert
			if (titanMsgWindow.UseUniformLines || titanMsgWindow.UseSelectAll || titanMsgWindow.HighlightTime > 0 || titanMsgWindow.UseSayLetters || titanMsgWindow.UseSayWords)
			{
				AddWarning(WarningTypeEnum.MessageDisplayFunction, titanBoard);
			}
		}

		// ExportPreviewDisplay
		// Called when we need to create a preview display button
		// Puts it into the Atlas board
		public void ExportPreviewDisplay(TitanButton titanButton, TitanButton parentButton, TitanBoard titanBoard)
		{
			// Atlas doesn't have preview, warn about this
			AddWarning(WarningTypeEnum.PreviewText, titanBoard);

			// Create an Atlas button
			Button atlasButton = new Button(LocalMainWindow);
			CurrentAtlasButton = atlasButton;
			CurrentAtlasAtom = CurrentAtlasButton;

			// Add it to the parent atom
			CurrentAtlasParent.AddChild(CurrentAtlasButton);

			// It has to be a button to put text in it
			CurrentAtlasButton.ButtonType = ButtonType.Standard;

			// Centered object
			CurrentAtlasButton.SymbolLayout = SmartSymLayout.LabelOnlyCenter;


			// Can't interact with Atlas Preview
			CurrentAtlasButton.Selectable = false;

			// Preview is a rectangle
			CurrentAtlasButton.Shape = ShapeType.Rectangle;

			// Export the button name
			ExportButtonName(titanButton, titanBoard);

			// Export the button region
			ExportButtonRegion(titanButton, parentButton);

			// Export defaults for the visuals of the preview
			ExportButtonGraphics(titanButton, titanBoard);
			// The styling calls run before the text and font are set, so the text color and font
			// below are the last ones assigned.
			ExportButtonStyle(titanButton, titanBoard);

			// Set the button text
			CurrentAtlasButton.MarkedUpText = "Preview";
			CurrentAtlasButton.TextColor = ConvertColor(titanButton.Status.Color);

			// Export the font
			CurrentAtlasButton.Font = ExportFont(titanButton.Status.Font);
		}

		// ExportPredictionButton
		// Called when we need to create a prediction button
		// Puts it into the Atlas board
		public void ExportPredictionButton(TitanButton titanButton, TitanButton parentButton, TitanBoard titanBoard)
		{
			// Create an Atlas button
			Button atlasButton = new Button(LocalMainWindow);
			CurrentAtlasButton = atlasButton;
			CurrentAtlasAtom = CurrentAtlasButton;

			// Add it to the parent atom
			CurrentAtlasParent.AddChild(CurrentAtlasButton);

			// If it doesn't have an action touse as a button, at least make it give feedback
			CurrentAtlasButton.ButtonType = ButtonType.Standard;
			CurrentAtlasButton.LayoutType = AtomLayoutType.Fill;
			CurrentAtlasButton.LayoutEnabled = true;
			CurrentAtlasButton.Shape = ShapeType.Rectangle;
			CurrentAtlasButton.SymbolLayout = SmartSymLayout.LabelOnlyCenter;

			// Get the alignment right
			CurrentAtlasButton.VertJust = VerticalJust.Center;
			if (titanButton.Status.HorizontalAlign == StringAlignment.Near)
			{
				CurrentAtlasButton.HorzJust = HorizontalJust.Left;
			}
			else if (titanButton.Status.HorizontalAlign == StringAlignment.Center)
			{
				CurrentAtlasButton.HorzJust = HorizontalJust.Center;
			}
			else
			{
				CurrentAtlasButton.HorzJust = HorizontalJust.Right;
			}


			// Warn the user about predictions
			AddWarning(WarningTypeEnum.Prediction, titanBoard);

			// Export button aspects generic to every button
			ExportButtonName(titanButton, titanBoard);
			ExportButtonRegion(titanButton, parentButton);
			ExportButtonGraphics(titanButton, titanBoard);
			ExportButtonStatus(titanButton, titanBoard);
			ExportButtonStyle(titanButton, titanBoard);
			ExportButtonScan(titanButton, titanBoard);
			ExportButtonPreview(titanButton, titanBoard);
			CurrentAtlasButton.TextColor = ConvertColor(titanButton.Status.Color);
			CurrentAtlasButton.PropertyFont = ExportFont(titanButton.Status.Font);

			// Export button actions
			ExportButtonActions(titanButton, titanBoard);
		}



		// ExportQuickLabel
		// Given an action, a current Atlas button (converted currently recording button), and a board
		// Adds the action to the current Atlas button, which is done a bit differently
		public void ExportQuickLabel(TitanAction specialAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			// Quick labels are shown as text with no actions; any other action type leaves the
			// definition null before conversion.
			CurrentAtlasButton.ButtonType = ButtonType.Standard;

			string definition = null;
			if (specialAction.ActionType == TitanActionEnum.QuickDay)
			{
				definition = "{svDay}";
			}
			else if (specialAction.ActionType == TitanActionEnum.QuickDate)
			{
				// The date label shows the day name and the date, for example "{svDay}, {svDate}".
				definition = "{svDay}, {svDate}";
			}
			else if (specialAction.ActionType == TitanActionEnum.QuickTime)
			{
				definition = "{svTime}";
			}
			else if (specialAction.ActionType == TitanActionEnum.QuickMessageFileName)
			{
				definition = "{svMessageFile}";
			}
			else if (specialAction.ActionType == TitanActionEnum.QuickText)
			{
				definition = specialAction.GetString();
			}

			string textValue = ConvertEmbeddedToEmbedded(definition, titanButton, titanBoard);
			CurrentAtlasButton.MarkedUpText = textValue;

			CurrentAtlasButton.TextColor = ConvertColor(titanButton.Status.Color);
			CurrentAtlasButton.PropertyFont = ExportFont(titanButton.Status.Font);

			// Only free quick text gets the alignment warning; the date and time labels do not.
			if (specialAction.ActionType == TitanActionEnum.QuickText)
			{
				AddWarning(WarningTypeEnum.QuickTextAlignment, titanBoard);
			}

			// Near maps to left, Far to right, and any other value to center; each branch returns
			// at once.
			if (titanButton.Status.HorizontalAlign == StringAlignment.Near)
			{
				CurrentAtlasButton.SymbolLayout = SmartSymLayout.LabelRightSymbolLeft;
				return;
			}
			else if (titanButton.Status.HorizontalAlign == StringAlignment.Far)
			{
				CurrentAtlasButton.SymbolLayout = SmartSymLayout.LabelLeftSymbolRight;
				return;
			}
			else
			{
				CurrentAtlasButton.SymbolLayout = SmartSymLayout.LabelOnlyCenter;
				return;
			}
		}


		// GenerateChildList
		// Given a parent button and the board that parent is in
		// Returns a list of all children of the given parent
		public List<TitanButton> GenerateChildList(TitanButton parentButton, TitanBoard titanBoard, bool useRecursion)
		{
			List<TitanButton> childList = [];
			// Gives only the direct children, in board order; a child is matched by reference to
			// its parent.
			foreach (TitanButton titanButton in titanBoard.ButtonList)
			{
				if (titanButton.ParentButton == parentButton)
				{
					childList.Add(titanButton);
				}
			}

			// If we're not recursive, stop now
			if (useRecursion == false)
			{
				return childList;
			}

			// If we are recursive, walk the children of folders, checkbuttons, and radiobuttons
			foreach (TitanButton childButton in childList)
			{
				// The result of the recursive call is not added to childList, so the list returned
				// holds the direct children in both modes.
				if (childButton.ChildButton != null)
				{
					List<TitanButton> isChildOfList = GenerateChildList(childButton, titanBoard, true);
				}
			}

			return childList;
		}

		// EstablishButtonNames
		// Gives each button a name, or some facsimilie of one, that looks like Titans and is hopefully unique.
		public void EstablishButtonNames(TitanBoard titanBoard)
		{
			// Establish button names
			int counter = 1;
			// Keys are lower-cased names, so names that differ only by case count as duplicates;
			// the first button with a name keeps that key.
			Dictionary<string, TitanButton> buttonNames = [];
			foreach (TitanButton titanButton in titanBoard.ButtonList)
			{
				// Take the name we have if we can
				if (titanButton.HasName == true)
				{
					// Could be duplicates
					if (!buttonNames.Where(c => c.Key == titanButton.Name.ToLower()).Any())
					{
						buttonNames.Add(titanButton.Name.ToLower(), titanButton);
					}
				}
			}

			// Establish the names we don't have, based on successful checks to make them unique
			foreach (TitanButton titanButton in titanBoard.ButtonList)
			{
				if (titanButton.HasName == false)
				{
					// Message windows
					if (titanButton.ButtonType == TitanButtonType.Message)
					{
						titanButton.Name = "message_window";
						buttonNames.Add(titanButton.Name.ToLower(), titanButton);
						continue;
					}

					// Preview windows
					if (titanButton.ButtonType == TitanButtonType.Preview)
					{
						titanButton.Name = "preview_button";
						buttonNames.Add(titanButton.Name.ToLower(), titanButton);
						continue;
					}

					// General case, just noted unnamed buttons
					do
					{
						titanButton.Name = string.Format("button_{0}", counter++);
					} while (buttonNames.ContainsKey(titanButton.Name));

					buttonNames.Add(titanButton.Name, titanButton);
					continue;
				}
			}
		}

		// HasBackgroundImage
		// Given a particular board, finds if it has a background picture in the background button
		// Section 4.5
		public bool HasBackgroundImage(TitanBoard titanBoard)
		{
			foreach (TitanItem titanItem in titanBoard.BackgroundButton.ItemList)
			{
				if (!(titanItem is TitanBitmapItem || titanItem is TitanMetafileItem))
				{
					continue;
				}

				// Only bitmap and metafile items are tested, and the first one whose box fits the
				// background wins.
				if (!IsBackgroundImage(titanBoard, titanItem))
				{
					continue;
				}

				return true;
			}
			return false;
		}

		// GetBackgroundGraphic
		// Given a particular board, finds a background picture in the background button
		// Section 4.5
		public TitanItem GetBackgroundGraphic(TitanBoard titanBoard)
		{
			foreach (TitanItem titanItem in titanBoard.BackgroundButton.ItemList)
			{
				if (!(titanItem is TitanBitmapItem || titanItem is TitanMetafileItem))
				{
					continue;
				}

				if (!IsBackgroundImage(titanBoard, titanItem))
				{
					continue;
				}

				return titanItem;
			}
			// Uses the same test as HasBackgroundImage, so null is returned exactly when that
			// method returns false.
			return null;
		}

		// IsBackgroundImage
		// Section 4.5
		public bool IsBackgroundImage(TitanBoard titanBoard, TitanItem titanPicture)
		{
			TitanButton titanButton = titanBoard.BackgroundButton;

			// If we're identical as a button (not really expected beyond just picture buttons)
			if (titanPicture.BoundingBox == titanButton.BoundingBox)
			{
				return true;
			}

			// If we're close-enough to counting
			if (titanPicture.BoundingBox.Left > -5000 && titanPicture.BoundingBox.Left < 5000)
			{
				if (titanPicture.BoundingBox.Top > -5000 && titanPicture.BoundingBox.Top < 5000)
				{
					int widthDelta = titanBoard.BackgroundButton.BoundingBox.Right - titanPicture.BoundingBox.Right;
					int heightDelta = titanBoard.BackgroundButton.BoundingBox.Bottom - titanPicture.BoundingBox.Bottom;
					if (widthDelta >= -5000 && widthDelta < 5000 && heightDelta > -5000 && heightDelta < 5000)
					{
						return true;
					}
				}
			}

			return false;
		}
		#endregion

		#region utility

		// ExpandBoardPathList
		// Given a path list, expands the list with what boards the board refers to
		// Also, does the same thing with the expanded boards, going outwards etc, until
		// the expandedList is at a given limit, or no new boards (unique, not leading to another loaded board) can be found
		public void ExpandBoardPathList(List<string> boardPathList, int boardLimit, string rootPath)
		{

			// Lower case everything, so our string compares aren't weird
			rootPath = rootPath?.ToLower().Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);

			// The list grows while it is walked, so boards that are found are scanned in turn,
			// breadth first, until the limit is reached or nothing new turns up.
			for (int counter = 0; counter < boardPathList.Count; counter++)
			{
				// Load the board
				TitanBoard titanBoard = TitanHelper.LoadBoard(boardPathList[counter]);
				if (titanBoard == null) // skip null boards, because they can't have additional boards in them to share
				{
					continue;
				}

				// Inside the board, look for any boards it specifically mentions
				List<TitanAction> actionList = GetSpecificActionList(titanBoard, TitanActionEnum.AnyNamedBoardChange);
				foreach (TitanAction specificAction in actionList)
				{
					// Get theboard name the action specifies
					string actionboardPath = specificAction.GetString();

					// If we're a cross-platform import, this may actually just be an absolute path
					actionboardPath = actionboardPath.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
					// A single leading separator is dropped so the path is treated as relative,
					// for example "\boards\x" becomes "boards\x"; a double separator (UNC) is
					// kept.
					if (actionboardPath.Length > 1 && actionboardPath[0] == Path.DirectorySeparatorChar && actionboardPath[1] != Path.DirectorySeparatorChar)
					{
						actionboardPath = actionboardPath[1..];
					}

					// Don't convert actions that call upon variable containing paths
					if (ContainsVariable(actionboardPath) == true)
					{
						continue;
					}

					// Construct this new board's path so we can add it to our list
					string newBoardPath = ConstructBoardPath(actionboardPath, titanBoard);

					// Stop now if the file doesn't exist
					if (File.Exists(newBoardPath) == false)
					{
						continue;
					}

					// Figure if this new board is unique
					string lowerPath = newBoardPath.ToLower(); // Lower path because compare strings is probably case-sensitive

					// Skip the board if it goes outside of our root, when we only want boards inside it
					if (rootPath != null && !lowerPath.StartsWith(rootPath))
					{
						continue;
					}

					// Check each known board
					bool isUnique = true;
					foreach (string existingBoardPath in boardPathList)
					{
						// Skip if the board is not unique and is already found
						if (string.CompareOrdinal(lowerPath, existingBoardPath.ToLower()) == 0)
						{
							isUnique = false;
							break;
						}
					}

					// Skip to the next board, because this one is already included
					if (isUnique == false)
					{
						continue;
					}

					// Record the new path found to load new boards later
					boardPathList.Add(newBoardPath);

					// Stop now if we've found the limited number of boards
					if (boardPathList.Count >= boardLimit)
					{
						break;
					}
				}

				// Sop if we've found the limited number of boards
				if (boardPathList.Count >= boardLimit)
				{
					break;
				}
			}
		}

		// ConstructBoardPath
		// Given a board, and a name that could be a variable name, determines the path to load a board
		public string ConstructBoardPath(string boardName, TitanBoard referenceTitanBoard)
		{
			// Get the file extension if we have one
			string extension = Path.GetExtension(boardName);

			// If no extension, assume its a .bm2
			if (extension == null || extension.ToLower() != ".bm2")
			{
				boardName += ".bm2";
			}

			// If the desired file name is an absolute path (found by looking for these characters)
			if (boardName.StartsWith(new string(Path.DirectorySeparatorChar, 2)) || boardName.Contains(":"))
			{
				return boardName;
			}

			// Return a combination of the current folder, and the name of the board we were given
			return CombinePathElements(referenceTitanBoard.Folder, boardName);
		}

		// GetSpecificButton
		// Given a board, and a type of button, finds a button of that type in a board.
		// If there's no button of that type, returns null
		// If there's more than one button, returns just the first one encountered (taken this way, Atlas doesn't allow multiple copies of similar button types)
		public TitanButton GetSpecificButton(TitanBoard titanBoard, TitanButtonType buttonType)
		{
			foreach (TitanButton titanButton in titanBoard.ButtonList)
			{
				if (titanButton.ButtonType == buttonType)
				{
					return titanButton;
				}
			}

			return null;
		}

		// AllQuickPicturesSaveChanges
		// Examines quick pictures in a board and confirms if they all save changes (as that's an Atlas requirement for this feature to work)
		public bool AllQuickPicturesSaveChanges(TitanBoard titanBoard)
		{
			List<TitanAction> quickPictureActionList = GetSpecificActionList(titanBoard, TitanActionEnum.QuickPicture);

			foreach (TitanAction titanAction in quickPictureActionList)
			{
				if (titanAction.HasFlag(TitanAction.SaveChangesBit) == false)
				{
					return false; // one action didn't save, we don't allow quick pictures in this manner unless they all do
				}
			}

			return true; // all quick pictures saved changes
		}

		// HasSpecificAction
		public bool HasSpecificAction(TitanBoard titanBoard, TitanActionEnum targetActionType)
		{
			// The board's buttons are searched first and its macros after them.
			foreach (TitanButton titanButton in titanBoard)
			{
				if (HasSpecificAction(titanButton, targetActionType) == true)
				{
					return true;
				}
			}

			foreach (TitanMacro titanMacro in titanBoard.MacroList)
			{
				if (HasSpecificAction(titanMacro, targetActionType) == true)
				{
					return true;
				}
			}

			return false;
		}

		// HasSpecificAction
		public bool HasSpecificAction(TitanMacro titanMacro, TitanActionEnum targetActionType)
		{
			return HasSpecificAction(titanMacro.ActionList, targetActionType);
		}

		// HasSpecificAction
		public bool HasSpecificAction(TitanButton titanButton, TitanActionEnum targetActionType)
		{
			return HasSpecificAction(titanButton.ActionList, targetActionType);
		}

		// HasSpecificAction
		public bool HasSpecificAction(List<TitanAction> actionList, TitanActionEnum targetActionType)
		{
			return GetSpecificAction(actionList, targetActionType) != null;
		}

		// GetSpecificAction
		// Returns the first action of this type in the macro, or null if there is none
		public TitanAction GetSpecificAction(TitanMacro titanMacro, TitanActionEnum targetActionType)
		{
			return GetSpecificAction(titanMacro.ActionList, targetActionType);
		}

		// GetSpecificAction
		// Returns the first action of this type in the button, or null if there is none
		public TitanAction GetSpecificAction(TitanButton titanButton, TitanActionEnum targetActionType)
		{
			return GetSpecificAction(titanButton.ActionList, targetActionType);
		}

		// Called by the other GetSpecificAction functions
		private TitanAction GetSpecificAction(List<TitanAction> actionList, TitanActionEnum targetActionType)
		{
			// A null action list counts as having no actions, giving null here and an empty list
			// in GetSpecificActionList.
			if (actionList == null)
			{
				return null;
			}

			foreach (TitanAction titanAction in actionList)
			{
				if (IsSpecificAction(titanAction, targetActionType) == true)
				{
					return titanAction;
				}
			}

			return null;
		}

		// GetSpecificActionList
		public List<TitanAction> GetSpecificActionList(TitanBoard titanBoard, TitanActionEnum targetActionType)
		{
			List<TitanAction> actionList = [];

			foreach (TitanButton titanButton in titanBoard)
			{
				actionList.AddRange(GetSpecificActionList(titanButton, targetActionType));
			}

			foreach (TitanMacro titanMacro in titanBoard.MacroList)
			{
				actionList.AddRange(GetSpecificActionList(titanMacro, targetActionType));
			}

			return actionList;
		}

		// GetSpecificActionList
		public List<TitanAction> GetSpecificActionList(TitanMacro titanMacro, TitanActionEnum targetActionType)
		{
			return GetSpecificActionList(titanMacro.ActionList, targetActionType);
		}

		// GetSpecificActionList
		public List<TitanAction> GetSpecificActionList(TitanButton titanButton, TitanActionEnum targetActionType)
		{
			return GetSpecificActionList(titanButton.ActionList, targetActionType);
		}

		// GetSpecificActionList
		public List<TitanAction> GetSpecificActionList(List<TitanAction> actionList, TitanActionEnum targetActionType)
		{
			List<TitanAction> result = [];

			if (actionList == null)
			{
				return result;
			}

			foreach (TitanAction titanAction in actionList)
			{
				if (IsSpecificAction(titanAction, targetActionType) == true)
				{
					result.Add(titanAction);
				}
			}

			return result;
		}

		// IsSpecificAction
		public bool IsSpecificAction(TitanAction titanAction, TitanActionEnum targetActionType)
		{
			// Values below 154 are single action types matched exactly; higher values are group
			// types expanded by the switch below.
			if (targetActionType < TitanActionEnum.Limit) // before spec actions
			{
				return titanAction.ActionType == targetActionType;
			}

			TitanActionEnum actionType = titanAction.ActionType;
			switch (targetActionType)
			{
				case TitanActionEnum.AnyQuickLabel:
					if (actionType == TitanActionEnum.QuickDay)
					{
						return true;
					}
					if (actionType == TitanActionEnum.QuickDate)
					{
						return true;
					}
					if (actionType == TitanActionEnum.QuickTime)
					{
						return true;
					}
					if (actionType == TitanActionEnum.QuickMessageFileName)
					{
						return true;
					}
					if (actionType == TitanActionEnum.QuickText)
					{
						return true;
					}
					break;
				case TitanActionEnum.AnyActiveLabel:
					if (actionType == TitanActionEnum.QuickDay)
					{
						return true;
					}
					if (actionType == TitanActionEnum.QuickDate)
					{
						return true;
					}
					if (actionType == TitanActionEnum.QuickTime)
					{
						return true;
					}
					if (actionType == TitanActionEnum.QuickMessageFileName)
					{
						return true;
					}
					break;
				case TitanActionEnum.AnyPreview:
					if (actionType == TitanActionEnum.PreviewSpoken)
					{
						return true;
					}
					if (actionType == TitanActionEnum.PreviewSound)
					{
						return true;
					}
					if (actionType == TitanActionEnum.PreviewText)
					{
						return true;
					}
					break;
				// Matches every action that is not one of the three preview types.
				case TitanActionEnum.AnyNonPreview:
					if (actionType == TitanActionEnum.PreviewSpoken)
					{
						break;
					}
					if (actionType == TitanActionEnum.PreviewSound)
					{
						break;
					}
					if (actionType != TitanActionEnum.PreviewText)
					{
						return true;
					}
					break;
				case TitanActionEnum.AnyRecordedSound:
					switch (actionType)
					{
						case TitanActionEnum.PlaySound:
							return true;
						case TitanActionEnum.PreviewSound:
							return true;
						default:
							if (actionType != TitanActionEnum.PictureSound)
							{
								break;
							}
							return true;
					}
					break;
				case TitanActionEnum.AnyMovie:
					if (actionType == TitanActionEnum.PlayMovie)
					{
						return true;
					}
					if (actionType == TitanActionEnum.PictureMovie)
					{
						return true;
					}
					break;
				case TitanActionEnum.AnyTextFile:
					// A SpeakFile counts as a text file only when its flags are 0.
					if (actionType == TitanActionEnum.SpeakFile && titanAction.Flags == 0)
					{
						return true;
					}
					break;
				case TitanActionEnum.AnyNamedBoardChange:
					if (actionType == TitanActionEnum.ChangeBoard)
					{
						return true;
					}
					if (actionType == TitanActionEnum.PopUpBoard)
					{
						return true;
					}
					break;
				case TitanActionEnum.AnySupplementalPictureAction:
					if (actionType == TitanActionEnum.PictureSpeech)
					{
						return true;
					}
					if (actionType == TitanActionEnum.PictureSound)
					{
						return true;
					}
					if (actionType == TitanActionEnum.PictureMovie)
					{
						return true;
					}
					break;
				case TitanActionEnum.AnyQuickMode:
					switch (actionType)
					{
						case TitanActionEnum.DisplayToQuickText:
							return true;
						case TitanActionEnum.QuickTextToDisplay:
							return true;
						case TitanActionEnum.CopyToQuickPicture:
							return true;
						default:
							if (actionType != TitanActionEnum.SetQuickRecord)
							{
								break;
							}
							return true;
					}
					break;
				case TitanActionEnum.AnyName:
					if (actionType == TitanActionEnum.SetName)
					{
						return true;
					}
					if (actionType == TitanActionEnum.SetSprite)
					{
						return true;
					}
					if (actionType == TitanActionEnum.SetTarget)
					{
						return true;
					}
					break;
			}
			return false;
		}

		// GetSymbolIdentifier
		// Given a picture, get its symbol identifier
		public string GetSymbolIdentifier(TitanItem graphicItem)
		{
			TitanMetafileItem titanMetafileItem = graphicItem as TitanMetafileItem;
			if (titanMetafileItem != null)
			{
				return GetSymbolIdentifier(titanMetafileItem);
			}

			TitanBitmapItem titanBitmapItem = graphicItem as TitanBitmapItem;
			if (titanBitmapItem != null)
			{
				return GetSymbolIdentifier(titanBitmapItem);
			}

			return null;
		}


		// GetSymbolIdentifier
		// Given a picture, get its symbol identifier
		public string GetSymbolIdentifier(TitanMetafileItem titanMetafile)
		{
			if (titanMetafile == null)
			{
				return null;
			}

			// IDs above 60000 are reset to 0 and so return null; other IDs are looked up again
			// from the metafile data, which changes the item's ID.
			if (titanMetafile.ID > 60000) // deep symbol
			{
				titanMetafile.ID = 0;
			}
			else
			{
				// Base symbol
				titanMetafile.ID = MetafileHelper.FindID(titanMetafile.Data, titanMetafile.ID, LWDataManager.ApplicationDataPath);
			}

			if (titanMetafile.ID == 0) // couldn't find it
			{
				return null;
			}

			string symbolID = string.Format("SYM:{0}", titanMetafile.ID);

			// A failed symbol record lookup is only logged, and the code falls through to the
			// image ID form.
			try
			{
				if (LWDataManager.LanguageManager.HasSymbolRecord(symbolID))
				{
					return symbolID;
				}
			}
			catch (Exception)
			{
				Console.WriteLine("There was an issue determining if we have found the symbol or not.");
			}

			// An ID with no symbol record is returned in image form, for example "IMAGE:ID=123"
			// rather than "SYM:123".
			return string.Format("IMAGE:ID={0}", titanMetafile.ID); // Return image ID since we were not found.
		}

		// CreateSoundIdentifier
		public string CreateSoundIdentifier(TitanAction titanAction, TitanBoard titanBoard)
		{
			string soundName = titanAction.GetString();

			string soundPath = GetSoundSourcePath(soundName, titanBoard);
			// A missing sound file adds a warning and returns an empty string rather than null.
			if (File.Exists(soundPath) == false)
			{
				AddWarning(WarningTypeEnum.MissingAudio, titanBoard);
				return "";
			}

			// Determine a linkname that will prefix files under that name with the board name and the path (separated by a hyphen, at least for now)
			string [] elements = soundName.Split('\t');
			string boardSource = elements[0];
			string linkName = elements.Length > 1 ? elements[1] : elements[0];

			string titanSoundLink = string.Format("{0}-{1}-{2}", titanBoard.Name, boardSource, linkName);

			// KeepExisting is passed when the link is created.
			return LocalMediaManager.CreateEmbeddedLink(soundPath, titanSoundLink, null, EmbeddingLinkCreateOptions.KeepExisting);
		}

		// CreateVideoIdentifier
		public string CreateVideoIdentifier(TitanAction titanAction, TitanBoard titanBoard)
		{
			string movie = titanAction.GetString();

			string moviePath = GetMovieSourcePath(movie, titanBoard);
			if (File.Exists(moviePath) == false)
			{
				AddWarning(WarningTypeEnum.MissingVideo, titanBoard);
				return "";
			}

			// Determine a linkname that will prefix files under that name with the board name and the path (separated by a hyphen, at least for now)
			string titanMovieLink = string.Format("{0}-{1}", titanBoard.Name, Path.GetFileNameWithoutExtension(movie));

			return LocalMediaManager.CreateEmbeddedLink(moviePath, titanMovieLink, null, EmbeddingLinkCreateOptions.KeepExisting);
		}

		// GetSymbolIdentifier
		// Given a picture, get its symbol identifier
		public string GetSymbolIdentifier(TitanBitmapItem titanBitmap)
		{
			// Error - We have no way of determining a symbol ID from a bmp, I dunno if the parent game file actually identifies those things or not.
			return null;
		}

		// CreateSymbolRef
		// Given a picture, creates an Atlas symbol reference for that picture (needed for enregistry entries)
		public SymbolReference CreateSymbolRef(TitanItem graphicItem)
		{
			TitanMetafileItem titanMetafileItem = graphicItem as TitanMetafileItem;
			if (titanMetafileItem != null)
			{
				// Metafiles are passed on with a null second argument; items that are neither a
				// metafile nor a bitmap give null.
				return CreateSymbolRef(titanMetafileItem, null);
			}

			TitanBitmapItem titanBitmapItem = graphicItem as TitanBitmapItem;
			if (titanBitmapItem != null)
			{
				return CreateSymbolRef(titanBitmapItem);
			}

			return null;
		}
		#endregion
	}
}
