/// <summary>
/// Namespace for converting Titan boards to atlas page
/// </summary>
namespace PelteMex.TitanConverter
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Text;
	using System.Collections.Generic;
	using PelteMex.Core;
	using PelteMex.Atom;
	using PelteMex.LWData;
	using PelteMex.Themes;
	using PelteMex.Rubicon;
	using System.Text.RegularExpressions;

	///<summary>
	/// This class contains the office to translate far side (atlas) 
	/// datatypes into near side (titan) datatypes. 
	/// No other class should understad may atlas or titan data objects.
	///</summary>
	public partial class AtlasPort : PelteMex.Rubicon.Rubicon.IAtlasPort
	{
		#region Atlas Data

		/// <summary>
		/// Implements the button preview behavior (if any) by adding script
		/// commands to the given atlas button. 
		/// </summary>
		/// <param name="titanButton">Current button being imported.</param>
		/// <param name="titanBoard">The board that contains the button.</param>
		public void ExportButtonPreview(TitanButton titanButton, TitanBoard titanBoard)
		{
			TitanAction previewAction =
				GetSpecificAction(titanButton, TitanActionEnum.AnyPreview);

			// Import the command to clear the preview text if the board contains the
			// preview display
			if (titanBoard.HasPreviewDisplay)
			{
				// The clear is skipped when the button sets its own preview text, because that
				// script overwrites the same field on highlight.
				if ((previewAction == null) ||
					(previewAction.ActionType != TitanActionEnum.PreviewText))
				{
					string script = $"if isHighLight\nSetText(\"preview_button\", \"\")\nend";
					ImportSimpleScript(CurrentAtlasAtom, ScriptEventType.Highlighted, script);
				}
			}

			// The preview display clear above is added even for buttons with no preview action.
			if (previewAction == null)
			{
				return;
			}

			string titanPath;
			string script2;

			switch (previewAction.ActionType)
			{
				case TitanActionEnum.PreviewSpoken:
					titanPath = GetIndicatedText(previewAction, titanButton);
					// Spoken text holding variables has to be evaluated when the button is
					// highlighted, so it goes through a script. Plain text is stored directly as
					// the audio cue.
					if (ContainsVariable(titanPath))
					{
						titanPath = ConvertEmbeddedToExpression(titanPath, titanButton, titanBoard);
						script2 = $"if isHighLight\nSpeakText({ConvertReturnsToMarkup(titanPath, true)})\nend";
						ImportSimpleScript(CurrentAtlasAtom, ScriptEventType.Highlighted, script2);
					}
					else
					{
						titanPath = ConvertEmbeddedToEmbedded(titanPath, titanButton, titanBoard);
						CurrentAtlasButton.AudioCue = titanPath;
					}
					break;
				case TitanActionEnum.PreviewSound:
					string soundId = CreateSoundIdentifier(previewAction, titanBoard);
					script2 = $"if isHighLight\nPlaySound(\"{soundId}\")\nend";
					ImportSimpleScript(CurrentAtlasAtom, ScriptEventType.Highlighted, script2);
					break;
				case TitanActionEnum.PreviewText:
					// Preview text is dropped when the board has no display to show it in.
					if (titanBoard.HasPreviewDisplay)
					{
						titanPath = GetIndicatedText(previewAction, titanButton);
						titanPath = ConvertEmbeddedToAction(titanPath, titanButton, titanBoard);
						script2 = $"if isHighLight\nSetText(\"preview_button\", {titanPath})\nend";
						ImportSimpleScript(CurrentAtlasAtom, ScriptEventType.Highlighted, script2);
					}
					break;
			}
		}

		#endregion // Atlas Specific Data

		#region Titan Data

		/// <summary>
		/// Builds the Titan page path given a Titan button name.
		/// </summary>
		/// <param name="titanBoard">The board that contains the button.</param>
		/// <returns>Path to Titan board. Note that this is truely a page Id and
		/// does not match an absolute path.</returns>
		public string GetAtlasPageIdentifier(TitanBoard titanBoard)
		{
			string boardFullPath = titanBoard.FullPath;
			// Boards already registered in PageDictionary use the mapped id. Otherwise the bare
			// board name is used, which has no folder part.
			if (PageDictionary.TryGetValue(boardFullPath, out string pageIdentifier))
			{
				return pageIdentifier;
			}

			return titanBoard.Name;
		}

		/// <summary>
		/// Provides the folder location of the page identifier
		/// </summary>
		/// <param name="titanBoard"></param>
		/// <returns></returns>
		public string GetAtlasPageFolder(TitanBoard titanBoard)
		{
			string folder = Path.GetDirectoryName(GetAtlasPageIdentifier(titanBoard));

			// GetDirectoryName returns null for a root path and an empty string for a bare name.
			// Both map to "" so callers can combine without a null check.
			if (folder == null)
			{
				return "";
			}
			return folder;
		}

		/// <summary>
		/// Builds the Titan path given a Titan button name.
		/// </summary>
		/// <param name="targetBoardName">Name of Titan button to motion structure.</param>
		/// <param name="titanButton">The button that contains the padded link structure.</param>
		/// <param name="titanBoard">The board that contains the button.</param>       
		/// <returns>Padded Titan page path in C# string format. (ready to pass to Atlas)</returns>
		public string GetPageIdentifier(string targetBoardName, TitanButton titanButton, TitanBoard titanBoard)
		{
			// Strips one leading slash so "\dir\Core 84" is treated as relative. A doubled slash
			// such as a UNC-style "\\server" is kept rooted.
			if (targetBoardName.Length > 1)
			{
				// cleanup bad paths ex. "\dir\Core 84" and "/dir/Core 84"
				if (((targetBoardName[0] == '\\') && (targetBoardName[1] != '\\')) ||
					((targetBoardName[0] == '/') && (targetBoardName[1] != '/')))
				{
					targetBoardName = targetBoardName.Substring(1);
				}
			}

			string backOne = $"..{Path.DirectorySeparatorChar}";

			if (!Path.IsPathRooted(targetBoardName))
			{
				return ConvertEmbeddedToAction(targetBoardName, titanButton, titanBoard);
			}

			string castType = targetBoardName;
			// Strip the root and trailing backslash for constructing the board path
			ConstructBoardPath(targetBoardName, titanBoard);
			if (Path.IsPathRooted(targetBoardName))
			{
				string sourceBoardFolder = Path.GetDirectoryName(titanBoard.FullPath).ToLower();
				string destBoardFolder = Path.GetDirectoryName(targetBoardName).ToLower();

				// Folders are compared after ToLower, so boards whose paths differ only in letter
				// case count as the same folder.
				if (destBoardFolder == sourceBoardFolder)
				{
					// Resolve to a local path
					targetBoardName = Path.GetFileName(targetBoardName);
				}
				else if (destBoardFolder.StartsWith(sourceBoardFolder))
				{
					// Resolve to a forward progress local path
					targetBoardName = targetBoardName.Substring(sourceBoardFolder.Length + 1);
				}
				else if (sourceBoardFolder.StartsWith(destBoardFolder))
				{
					// Resolve to local path that starts with "..\"
					string suffix = sourceBoardFolder.Substring(destBoardFolder.Length + 1);
					string backDirs = backOne.ToString();
					// One "..\" for the removed level, plus one more for every separator left in
					// the remaining suffix. Example: a suffix of "a\b" yields "..\..\".
					int index = suffix.IndexOf(Path.DirectorySeparatorChar);
					while (index >= 0)
					{
						backDirs += backOne;
						index = suffix.IndexOf(Path.DirectorySeparatorChar, index + 1);
					}
					targetBoardName = backDirs + Path.GetFileName(targetBoardName);
				}
				else if (Path.GetPathRoot(sourceBoardFolder) == Path.GetPathRoot(destBoardFolder))
				{
					// Resolve to local path that starts with as many "..\" as needed
					string backDirs = backOne.ToString();

					sourceBoardFolder = Path.GetDirectoryName(sourceBoardFolder);

					// Climbs the source folder until it is a prefix of the destination or reaches
					// the root, adding one "..\" per step. Both folders share the same root here.
					while ((sourceBoardFolder.Length > Path.GetPathRoot(sourceBoardFolder).Length) &&
						sourceBoardFolder.Contains(Path.DirectorySeparatorChar))
					{
						if (destBoardFolder.StartsWith(sourceBoardFolder))
						{
							break;
						}
						else
						{
							backDirs += backOne;
							sourceBoardFolder = Path.GetDirectoryName(sourceBoardFolder);
						}
					}

					targetBoardName = backDirs + targetBoardName.Substring(sourceBoardFolder.Length + 1);
				}
				else
				{
					// Return fully qualified path to Atlas converter
					castType = $"\"{targetBoardName}\"";
					return castType;
				}
			}

			// The return value is ignored here; GetAtlasPageFolder below looks the identifier up
			// again.
			GetAtlasPageIdentifier(titanBoard);

			string atlasCurrentPageFolder = GetAtlasPageFolder(titanBoard);

			// A target holding a variable becomes a script expression instead of a quoted literal,
			// so it is resolved when the page runs.
			if (ContainsVariable(targetBoardName))
			{
				castType = CombinePathElements(atlasCurrentPageFolder, targetBoardName, Path.DirectorySeparatorChar);
				castType = ConvertEmbeddedToAction(castType, titanButton, titanBoard);
				return castType;
			}

			castType = CombinePathElements(atlasCurrentPageFolder, targetBoardName, Path.DirectorySeparatorChar);
			return $"\"{castType}\"";

		}

		/// <summary>
		/// Combines the base path with the suffix path by walking down the line and
		/// folding back the base path on itself. It returns the path in the divider 
		/// mark.
		/// 
		/// </summary>
		/// <param name="basePath">The basePath that will eventually yield the first 
		/// pathElements of the returned path.</param>
		/// <param name="suffixPath"></param>
		/// <returns>combined path with '\\' dividers.</returns>
		public string CombinePathElements(string basePath, string suffixPath)
		{
			return CombinePathElements(basePath, suffixPath, Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Combines the base path with the suffix path by walking down the line and
		/// folding back the base path on itself. It returns the path in the divider 
		/// mark.
		/// 
		/// </summary>
		/// <param name="basePath">The basePath that will eventually yield the first 
		/// pathElements of the returned path.</param>
		/// <param name="suffixPath"></param>
		/// <param name="divider">This is the direction ('\\' or  '/') that the combined 
		/// path will take. example CombinePathElmenets("hi", "bye", '/') yeilds "hi/bye"</param>
		/// <returns>combined path with @divider dividers.</returns>
		public string CombinePathElements(string basePath, string suffixPath, char divider)
		{
			basePath = basePath.Replace('/', divider).Replace('\\', divider);
			suffixPath = suffixPath.Replace('/', divider).Replace('\\', divider);

			// An empty base returns the suffix unchanged, so ".." segments in it are never folded.
			while (basePath.Length == 0)
			{
				return suffixPath;
			}
			while (basePath.EndsWith(divider.ToString()))
			{
				basePath = basePath.Substring(0, basePath.Length - 1);
			}

			// Joins with '\' whatever the divider is, so the ".." scan below sees one separator
			// style. The final Replace turns it back into the divider.
			string combinedPath = $"{basePath}\\{suffixPath}";

			// The folding below works on '\' separators only, which is why both inputs were first
			// normalized to the divider. A "\..\" removes the element before it. Example: "a\b"
			// and "..\c" fold to "a\c".
			int retryIndex = combinedPath.IndexOf("\\..\\");

			// Handle backupable directories to a point, and remove any we get
			// otherwise the combined path is invalid.
			while (retryIndex >= 0)
			{
				int traceBackIndex = combinedPath.Substring(0, retryIndex).LastIndexOf('\\');

				// There is no element left to back out of, so the leading part and the ".." are
				// dropped together.
				if (traceBackIndex < 0)
				{
					combinedPath = combinedPath.Substring(retryIndex + 4);
				}
				else
				{
					combinedPath = $"{combinedPath.Substring(0, traceBackIndex)}\\{combinedPath.Substring(retryIndex + 4)}";
				}

				retryIndex = combinedPath.IndexOf("\\..\\");
			}

			return combinedPath.Replace('\\', divider);
		}

		/// <summary>
		/// Returns the indicated text for the given action.
		/// Handles the case of "indirect" actions by inspecting the button text.
		/// </summary>
		/// <param name="titanAction">The action we are extracting text for.</param>
		/// <param name="titanButton">The actions parent button.</param>
		/// <returns>Indicated text</returns>
		public string GetIndicatedText(TitanAction titanAction, TitanButton titanButton)
		{
			if (titanAction != null)
			{
				// Flag 0x02 marks an indirect action whose text is taken from the button's first
				// text item. If the button has no text item, the result is "".
				if (titanAction.HasFlag(TitanAction.UseLabelBit))
				{
					// Button contents
					if (titanButton != null)
					{
						TitanTextItem textItem = titanButton.GetFirstTextItem();
						if (textItem != null)
						{
							return textItem.Text;
						}
					}
				}
				else
				{
					return titanAction.GetString();
				}
			}

			return "";
		}

		/// <summary>
		/// Provides the equivilent of button.GetSoundSourcePath
		/// </summary>
		/// <param name="rawName"></param>
		/// <param name="titanBoard"></param>
		/// <returns></returns>
		public string GetSoundSourcePath(string rawName, TitanBoard titanBoard)
		{
			string soundName;
			// extract the "path" (for the installer's advanced package option)
			// it will be after the TAB.  TAB@@"Oval\\Part1\\Disk3\\startup.wav"
			int tabIndex = rawName.IndexOf('\t');
			// A tab at index 0 is not treated as a separator, so the whole raw name, tab included,
			// becomes the sound name.
			if (tabIndex > 0)
			{
				soundName = rawName.Substring(0, tabIndex);
			}
			else
			{
				soundName = rawName;
			}

			soundName = soundName + ".wav";

			// Board media lives in a sibling folder named after the board plus ".mm".
			string soundDir = $"{titanBoard.Name}.mm";

			// Full Source File Path
			return Path.Combine(titanBoard.Folder, soundDir, soundName);
		}

		/// <summary>
		/// Provides the equivilent of button.GetMovieSourcePath
		/// </summary>
		/// <param name="rawName"></param>
		/// <param name="titanBoard"></param>
		/// <returns></returns>
		public string GetMovieSourcePath(string rawName, TitanBoard titanBoard)
		{
			string mediaDir = $"{titanBoard.Name}.mm";

			// Full Source File Path
			return Path.Combine(titanBoard.Folder, mediaDir, rawName);
		}

		/// <summary>
		/// Provides the equivilent of button.GetTextSourcePath
		/// </summary>
		/// <param name="rawName"></param>
		/// <param name="titanBoard"></param>
		/// <returns></returns>
		public string GetTextSourcePath(string rawName, TitanBoard titanBoard)
		{
			// Message text files come from the shared message folder, not the board folder; the
			// board argument is not used.
			string sourceDirectory = GetTitanFolderFromRegistry(TitanFolderEnum.MessageFiles);

			string textName = $"{rawName}.txt";

			return Path.Combine(sourceDirectory, textName);
		}

		/// <summary>
		/// Converts a TITAN variable to a suitable atlas variable name
		/// </summary>
		private string RemoveVariableAssignmentMarkers(string variable)
		{
			if (variable.StartsWith('{') && variable.EndsWith('}'))
			{
				return variable.Substring(1, variable.Length - 2);
			}

			return variable;
		}

		/// <summary>
		/// Converts a TITAN variable used in an assignment
		/// </summary>
		/// <param name="variable"></param>
		/// <returns></returns>
		private string ConvertLeftSideVariable(string variable)
		{
			variable = RemoveVariableAssignmentMarkers(variable);

			// Only names that still hold braces after the outer pair is removed are treated as
			// embedded. The result is wrapped back in braces.
			if (variable.Contains('{') && variable.Contains('}'))
			{
				// Embedded
				return $"{{{ConvertEmbeddedToVariable(variable, null, null)}}}";
			}
			else
			{
				// Single variable
				return CleanVariableName(variable);
			}
		}

		/// <summary>
		/// Constructs a color script function call.
		/// </summary>
		/// <param name="colorData">The data for the color.</param>
		/// <returns>The color script.</returns>
		private string GetNewColorScript(uint colorData)
		{
			// This exact value marks a fully transparent color. It becomes a four-argument
			// NewColor with zero alpha instead of an RGB color.
			if ((colorData & 0xFFFFFF) == 0x010000)
			{
				return "NewColor(0, 0, 0, 0)";
			}
			else
			{
				// The stored value keeps red in the low byte and blue in the third byte.
				uint blue = (colorData & 0xFF0000) >> 16;
				uint green = (colorData & 0x00FF00) >> 8;
				uint red = (colorData & 0x0000FF);

				// Scales each 0-255 channel to a rounded 0-100 percentage. Example: red 128 gives
				// 100 * 128 / 255 = 50.2, plus .5, cast to int, which is 50.
				return $"NewColor({(int)((100 * red / 255.0) + .5)}, {(int)((100 * green / 255.0) + .5)}, {(int)((100 * blue / 255.0) + .5)})";
			}
		}

		/// <summary>
		/// This function returns the byte array as the two nullterminated
		/// strings that were backed to it.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="string1"></param>
		/// <param name="string2"></param>
		///<seealso cref="GetTwoStringsFromDataBuffer"/>
		private void GetTwoStringsFromDataBuffer(byte[] data, out string string1,
			out string string2)
		{
			// In version 8.2 and later the Titan (.map file) is encoded in
			// Western European (Windows) aka cp1252, with the old
			// 8 bit cp437 box glyphs being mapped to unicode.
			// NOTE: if any button text contains characters outside of the cp1252 character
			// set, the string will be corrupted before being written to the Atlas page.
			System.Text.Encoding encoding = TitanHelper.GetTitanEncoding(TitanHelper.CodePage);

			// This routine assumes that the first 
			// string terminates 
			// before the end of the buffer.
			int stringLength = Array.IndexOf(data, (byte)0);
			if (stringLength < 0)
			{
				stringLength = data.Length; // oh well
			}
			string1 = encoding.GetString(data, 0, stringLength);

			// Takes everything after the first terminator except the last byte, treating that byte
			// as the second string's terminator. Example: a 10-byte buffer with its first zero at
			// index 3 gives 10 - 3 - 2 = 5 bytes starting at index 4.
			int tooHighLength = data.Length - stringLength - 2;
			if (tooHighLength > 0)
			{
				string2 = encoding.GetString(data, stringLength + 1, tooHighLength);
			}
			else
			{
				string2 = "";
			}
		}

		/// <summary>
		/// This function returns the byte array as the two null-terminated
		/// strings that were backed to it. Additionally it null-pads the
		/// strings to be consistent with Dyna formatting.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="string1"></param>
		/// <param name="string2"></param>
		///<seealso cref="GetTwoStringsFromDataBuffer"/>
		private void GetTwoStringsFromDataBufferSafely(byte[] data, out string string1,
			out string string2)
		{
			// In version 8.2 and later the Titan (.map file) is encoded in
			// Western European (Windows) aka cp1252, with the old
			// 8 bit cp437 box glyphs being mapped to unicode.
			// NOTE: if any button text contains characters outside of the cp1252 character
			// set, the string will be corrupted before being written to the Atlas page.
			Encoding encoding = TitanHelper.GetTitanEncoding(TitanHelper.CodePage);

			// This routine assumes that the first 
			// string terminates 
			// before the end of the buffer.
			int stringLength = Array.IndexOf(data, (byte)0);

			if (stringLength < 0)
			{
				stringLength = data.Length; // oh well
			}

			string1 = encoding.GetString(data, 0, stringLength);

			// Finds the second string's terminator by searching from just past the first one, so
			// trailing padding is left out. If no second terminator exists, IndexOf returns -1,
			// the length goes negative and the second string is empty.
			int tooHighLength = Array.IndexOf(data, (byte)0, stringLength + 1) - stringLength - 1;
			if (tooHighLength > 0)
			{
				string2 = encoding.GetString(data, stringLength + 1, tooHighLength);
			}
			else
			{
				string2 = "";
			}
		}

		/// <summary>
		/// This function returns the parameters for the setproperties command.
		/// There are 5 parameters stored as 32 bit values
		/// </summary>
		/// <param name="data">Raw data obtained from the titan action</param>
		/// <returns>An array of 5 32 bit values - each correspond to parameters </returns>
		private uint[] GetSetPropertiesParameters(byte[] data)
		{
			uint[] parameters = new uint[5];

			// This routine assumes that the first 
			// string terminates 
			// before the end of the buffer.
			int stringLength = Array.IndexOf(data, (byte)0);

			if (stringLength < 0)
			{
				stringLength = data.Length; // oh well
			}

			for (int i = 0; i < 5; i++)
			{
				// Reads five 4-byte values right after the first string's terminator, so the
				// buffer must hold at least stringLength + 21 bytes or BitConverter throws.
				parameters[i] = BitConverter.ToUInt32(data, stringLength + 1 + (i * 4));
			}

			return parameters;
		}

		/// <summary>
		/// This function returns the specified Titan folder name from the
		/// registry.
		/// </summary>
		/// <param name="folderType">Lower case environment variable key identifier</param>
		/// <returns>Titan folder path name obtained from the user's registry, if TITAN
		///          is installed. Empty string if TITAN is not installed
		/// </returns>
		public static string GetTitanFolderFromRegistry(TitanFolderEnum folderType)
		{
			// folderName is never assigned, so each known folder type returns its fixed default.
			// Any other type returns "".
			string folderName = null;
			if (folderType == TitanFolderEnum.MessageFiles)
			{
				if (folderName == null)
					return @"C:\Program Files\Boardmaker with SD Pro\SDP Message Files";
			}
			else if (folderType == TitanFolderEnum.SymbolFolder)
			{
				if (folderName == null)
					return @"C:\Program Files\Boardmaker with SD Pro\Symbol Folder";
			}
			else if (folderType == TitanFolderEnum.MySymbols)
			{
				return @"C:\Program Files\Boardmaker with SD Pro\Symbol Folder\MySymbols";
			}
			else if (folderType == TitanFolderEnum.Externals)
			{
				if (folderName == null)
					return @"C:\Program Files\Boardmaker with SD Pro\SDP Externals";
			}
			else if (folderType == TitanFolderEnum.MyBoards)
			{
				if (folderName == null)
				{
					// The only default built per user, under the user's Documents folder.
					return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "My Boards");
				}
			}

			return "";
		}

		#endregion // Titan Data

		#region Converter Mechanics

		/// <summary>
		/// Handles the the export of the items on a Titan button.
		/// </summary>
		/// <param name="titanButton">Titan button to export items from.</param>
		/// <param name="titanBoard">The board that contains the button.</param>
		public void ExportButtonItems(TitanButton titanButton, TitanBoard titanBoard)
		{
			// do not export any items for buttons that don't have any
			if (titanButton.ItemCount == 0)
			{
				return;
			}

			foreach (TitanItem titanItem in titanButton.ItemList)
			{
				// This need to save off what the parent was because the child
				// will chenge it
				Atom currentParent = CurrentAtlasAtom;
				// If the item exports itself as a button it will be the parent so set it to null
				CurrentAtlasAtom = null; 

				switch (titanItem)
				{
					case TitanTextItem titanTextItem:
						ExportTextItem(titanTextItem, titanButton, titanBoard);
						break;
					case TitanMetafileItem titanMetafileItem:
						ExportMetafileItem(titanMetafileItem, titanButton, titanBoard);
						break;
					case TitanBitmapItem titanBitmapItem:
						ExportBitmapItem(titanBitmapItem, titanButton, titanBoard);
						break;
					case TitanLineItem titanLineItem:
						ExportLineItem(titanLineItem, titanButton, titanBoard);
						break;
				}

				// It if it titan anchored then it will be locked after intial positioning
				if (titanItem.IsAnchored && CurrentAtlasAtom != null)
				{
					CurrentAtlasAtom.Locked = true;
				}

				// it if it titan target then it should be locked
				// unless we are using the scripting method
				if (!UseScriptedCentering && (titanButton.IsTarget && 
					titanButton.HasFlag(TitanButtonFlag.TargetCenter) && 
					CurrentAtlasAtom != null ))
				{
					CurrentAtlasAtom.Locked = true;
				}

				// return the current atom to original 

				CurrentAtlasAtom = currentParent;
			}
		}

		/// <summary>
		/// Helper function to filter out characters in Text that aren't valid in XML.
		/// 
		/// NOTE - I added " */ about about 0x100000-x10FFFF because those code pages area also
		/// not valid within XML.  Deleting them gets rid of unwanted chars in textItems. 
		/// </summary>
		/// <param name="text">UTF-8 string to filter out chars from</param>
		/// <returns>Filtered text file that has been stripped of Non-UTF-8 chars.</returns>
		public static string CleanInvalidXmlChars(string text)
		{
			// From xml spec valid chars:
			// #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]
			// any Unicode character, excluding the surrogate blocks, FFFE, and FFFF.
			string re = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]";
			return Regex.Replace(text, re, "");
		}

		/// <summary>
		/// Exports a TitanTextItem to the Far Side while locking the text field
		/// for extended periods of time until all the necessary commands need
		/// to translate the TITAN text item to Atlas completed.
		/// </summary>
		/// <param name="textItem">Text Item of the Titan button</param>
		/// <param name="titanButton">button containing the Titan text item.</param>
		/// <param name="titanBoard">The board that contains the button.</param>
		public void ExportTextItem(TitanTextItem textItem, TitanButton titanButton, TitanBoard titanBoard)
		{
			using (System.Threading.Lock.Scope scope = ExportTextLock.EnterScope())
			{
				// If the StringFormat from the textItem is used, .Trimming or .FormatFlags
				// needs to be checked for a NoWrap != flag. However, the offical TITAN2
				// converter has decided to let the auto grow label mimic the Titan behavior.
				// After TITAN2 Converter has been stablized, the following facts should
				// be considered in the decision to use the StringFlags or not:
				//      1) An entire board containing only labels will take 4 times as long to
				//          export when labels are resized multiple times.
				//      2) Testing indicates that there is no visual difference in looks and its
				//          faster to not use the string format.
				textItem.Text = CleanInvalidXmlChars(textItem.Text);
				// Line endings are normalized first so the empty and newline-only checks below
				// catch a bare "\r\n" too.
				string text = textItem.Text.Replace("\r\n", "\n");
				// Don't create abels that do not have any text to store.
				if (text.Length == 0)
				{
					return;
				}
				if ((text.Length == 1) && (text[0] == '\n'))
				{
					return;
				}
				// A label that starts with a newline gets a leading space, so it does not
				// auto-shrink.
				if (text[0] == '\n')
				{
					// Cancel out the autoshrink - labels don't start with a CR
					// in atlas.
					text = " " + text;
				}

				HorizontalJust xAlign = HorizontalJust.Center;
				if (textItem.HorizontalAlign == StringAlignment.Near)
				{
					xAlign = HorizontalJust.Left;
				}
				else if (textItem.HorizontalAlign == StringAlignment.Far)
				{
					xAlign = HorizontalJust.Right;
				}

				VerticalJust yAlign = VerticalJust.Top;

				Rectangle itemRectangle = new(0, 0, 100, 50);

				// convert the text for substitution by the localizing script
				// Use the name of the font on the Peltemex side
				TextFormatting textFormat = new(ExportFont(textItem.Font),
					ConvertColor(textItem.ItemColor), Color.Transparent);
				Label textLabel = new(LocalMainWindow, "test", textFormat,
					xAlign, yAlign, itemRectangle);
				CurrentAtlasAtom = textLabel;

				if (CurrentAtlasButton == null)
				{
					CurrentAtlasPage.AddChild(textLabel);
				}
				else
				{
					CurrentAtlasButton.AddChild(textLabel);
				}

				ExportItemRegion(textItem, titanButton);

				// Sized once with a placeholder text before the real markup is set. Only
				// multi-line or marker labels are resized again below.
				textLabel.ResizeContent();

				// Deal with the text formatting exception where there was
				// a format string that specified the center-leading/
				// trailing flag of the string format.
				char desiredCenteringJustification = 'A';

				// Handles a four-character "<@X>" prefix. X is kept as the wanted justification,
				// and the fixed length of "<@C>" strips the marker whatever letter X is.
				if ((text.StartsWith("<@") && (text.Length > 3) && (text[3] == '>')))
				{
					AddWarning(WarningTypeEnum.FormatMarker, titanBoard);
					desiredCenteringJustification = text[2];
					text = text.Substring("<@C>".Length);
				}

				// convert the text ready for display
				string label = ConvertTitanTextToAtlasText(text, titanButton, titanBoard);
				textLabel.SetMarkupText(label);
				textLabel.HorzJust = xAlign;

				// Multi-Line labels really need to have some height otherwise
				// the layout process doesn't yield the same results as TITAN
				// which handled text boxes as either being either vertical or horizontal.
				// So we will grow vertically until we can contain our text too
				if ((desiredCenteringJustification != 'A') || (text.Contains('\n') || text.Contains('\r')))
				{
					textLabel.AutoGrow = AutogrowLabel.Both;
					textLabel.ResizeContent();
				}
			}
		}

		/// <summary>
		/// Reads and parses a text file looking for random text items to load
		/// </summary>
		/// <param name="textPath"></param>
		/// <returns></returns>
		public List<string> GetRandomList(string textPath)
		{
			List<string> list = [];

			if (!File.Exists(textPath))
			{
				return list;
			}

			StreamReader reader = new(textPath);

			string textContent = reader.ReadToEnd();
			reader.Close();

			// Empty entries are removed, so blank lines never appear in the list, and a "\r\n"
			// pair does not produce an empty entry.
			string[] lines = textContent.Split(['\n', '\r'], StringSplitOptions.RemoveEmptyEntries);

			if ((lines != null) && (lines.Length > 0))
			{
				foreach (string line in lines)
				{
					list.Add(line);
				}
			}

			return list;
		}

		/// <summary>
		/// Strips the invalid characters from the Titan variable name to
		/// create a valid Atlas variable name. Here, the rawName is split up into
		/// valid characters, separated by underscores.  Invalid characters match 
		/// anything except for "_", letters, and digits.
		/// </summary>
		/// <param name="rawName">Titan variable name.</param>
		public string CleanVariableName(string rawName)
		{
			return CleanMacroName(rawName);
		}

		/// <summary>
		/// Strips the invalid characters from the Titan macro name to
		/// create a valid Atlas Macro name (which is a derivative of
		/// an Atlas Variable).
		/// </summary>
		/// <param name="rawName">Titan variable name.</param>
		public string CleanMacroName(string rawName)
		{
			bool validName = true;

			foreach (char nameChar in rawName)
			{
				// All valid characers letters, numbers, and underscore.
				if (!char.IsLetter(nameChar) && !char.IsNumber(nameChar) && (nameChar != '_'))
				{
					validName = false;
					break;
				}
			}

			if (validName)
			{
				return rawName;
			}

			// deal with a "count" macro, which ends with #
			if (rawName[rawName.Length - 1] == '#')
			{
				rawName = rawName.Replace("#", "_length");
			}

			StringBuilder cleanName = new(rawName);

			// Replace each invalid character with an underscore.
			for (int cleanIndex = 0; cleanIndex < rawName.Length; cleanIndex++)
			{
				char nameChar = rawName[cleanIndex];
				if (!char.IsLetter(nameChar) && !char.IsNumber(nameChar) && (nameChar != '_'))
				{
					cleanName[cleanIndex] = '_';
				}
			}

			return cleanName.ToString();
		}

		/// <summary>
		/// This forms an clean variable identifier from the variable and possibly the pageset
		/// </summary>
		/// <param name="rawMacroName"></param>
		/// <param name="titanButton"></param>
		/// <param name="titanBoard"></param>
		/// <returns></returns>
		public string GetMacroName(string rawMacroName, TitanButton titanButton, TitanBoard titanBoard)
		{
			string varName = rawMacroName;
			string titanName = titanBoard.Name;

			int atIndex = rawMacroName.IndexOf('@');
			// An '@' at index 0 is not a separator. A later one splits the name into a macro and
			// the board that owns it.
			if (atIndex > 0)
			{
				// this is a remoter macro, cleave the portions
				varName = rawMacroName.Substring(0, atIndex);
				titanName = rawMacroName.Substring(atIndex + 1);
				if (!UseGlobalMacros)
				{
					AddWarning(WarningTypeEnum.RemoterMacro, titanBoard);
				}
			}

			string useMacroName = varName;
			if (UseGlobalMacros)
			{
				// Global macros carry the board name as a prefix, so macros of the same name on
				// different boards stay separate.
				useMacroName = $"{titanName}_{varName}";
			}

			if (ContainsVariable(useMacroName))
			{
				return ConvertEmbeddedToVariable(useMacroName, titanButton, titanBoard);
			}

			return CleanMacroName(useMacroName);
		}


		/// <summary>
		/// This function exports a Titan symbol item as an Atlas metafile library object.
		/// </summary>
		/// <param name="titanItem">the Titan symbol  to export.</param>
		/// <param name="titanButton">the button that contains the Titan symbol item.</param>
		public void ExportSymbolItem(TitanItem titanItem, TitanButton titanButton, TitanBoard titanBoard)
		{
		}

		/// <summary>
		/// This function exports a Titan metafile button to Atlas as a SmartSym
		/// object.
		/// </summary>
		/// <param name="metafileItem">the Titan symbol item to export.</param>
		/// <param name="titanButton">the button that contains the Titan symbol.</param>
		/// <param name="titanBoard">the board that contains the button</param>
		public void ExportMetafileItem(TitanMetafileItem metafileItem, TitanButton titanButton, TitanBoard titanBoard)
		{
			if (metafileItem.Data == null)
			{
				// some icons to not have any data
				return;
			}

			// This is a bit of a hack - we have to figure out if we exporting a background image
			// here.
			bool exportingAsBackgroundImage =
				(titanButton == titanBoard.BackgroundButton) &&
				IsBackgroundImage(titanBoard, metafileItem);


			// This boolean controls whether the background images are incorporated into
			// the atlas tree or dropped (making each "board" portion be separate and not 
			// able to know about any other portion).

			if (UseBackgroundImages && exportingAsBackgroundImage)
			{
				return;
			}

			SmartSym symObject = new(LocalMainWindow);

			CurrentAtlasAtom = symObject;

			if (CurrentAtlasButton == null)
			{
				CurrentAtlasPage.AddChild(symObject);
			}
			else
			{
				CurrentAtlasButton.AddChild(symObject);
			}

			ExportItemRegion(metafileItem, titanButton);

			// If we are not going to use them, then we should make the bitmap smartsym objects that
			// don't scale other portions of the board.
			if (!UseBackgroundImages && exportingAsBackgroundImage)
			{
				// A dropped background picture becomes a locked, stretchable symbol instead, so it
				// fills its region without scaling other parts of the board.
				symObject.MaintainAspect = false;
				symObject.Locked = true;
			}

			SymbolReference fileReference = CreateSymbolRef((TitanItem)metafileItem);
			symObject.SymbolRef = fileReference;
		}

		/// <summary>
		/// This function exports a Titan bitmap button to Atlas as a SmartSym
		/// object.
		/// </summary>
		/// <param name="bitmapItem">the Titan symbol item to export.</param>
		/// <param name="titanButton">the button that contains the Titan symbol.</param>
		/// <param name="titanBoard">the board that contains the button</param>
		public void ExportBitmapItem(TitanBitmapItem bitmapItem, TitanButton titanButton, TitanBoard titanBoard)
		{
			//Apparently exporting Titan icons as bitmaps creates issues because of
			//transparent pixels when shadows are present!  This is a temporary fix.
			if (!ExportingBitmaps)
			{
				return;
			}

			if ((bitmapItem.Data == null)
				|| (bitmapItem.LocalInfo == null) || (bitmapItem.BoundingBox.Width == 0) || (bitmapItem.BoundingBox.Height == 0))
			{
				// Bitmap Icons without content don't display anything, 
				// yet their viewRect's correctly respond to sizing from .map
				// files.
				return;
			}

			// This is a bit of a hack - we have to figure out if we exporting a background image
			// here.
			bool exportingAsBackgroundImage =
				(titanButton == titanBoard.BackgroundButton) &&
				IsBackgroundImage(titanBoard, bitmapItem);


			// This boolean controls whether the background images are incorporated into
			// the atlas tree or dropped (making each "board" portion be separate and not 
			// able to know about any other portion).

			if (UseBackgroundImages && exportingAsBackgroundImage)
			{
				return;
			}

			SmartSym symObject = new(LocalMainWindow);

			CurrentAtlasAtom = symObject;

			if (CurrentAtlasButton == null)
			{
				CurrentAtlasPage.AddChild(symObject);
			}
			else
			{
				CurrentAtlasButton.AddChild(symObject);
			}

			ExportItemRegion(bitmapItem, titanButton);

			// If we are not going to use them, then we should make the bitmap smartsym objects that
			// don't scale other portions of the board.
			if (!UseBackgroundImages && exportingAsBackgroundImage)
			{
				symObject.MaintainAspect = false;
				symObject.Locked = true;
			}
			else
			{
				// * Figure out whether we should set MaintainAspect to true or false
				//
				// The following formula determines when we should keep the aspect for bitmaps.
				double bitmapAspect = (double)bitmapItem.LocalInfo.Width / (double)bitmapItem.LocalInfo.Height;
				double boundsAspect = (double)bitmapItem.BoundingBox.Width / (double)bitmapItem.BoundingBox.Height;
				double ratio = bitmapAspect / boundsAspect;
				// Aspect is kept only when the bitmap's own proportions are within 5% of its
				// region. Example: a 200x100 bitmap in a 210x100 box has a ratio of 2 / 2.1, about
				// 0.952, so aspect is kept.
				if ((ratio < .95) || (ratio > 1.05))
				{
					// if the bitmap is significantly longer than it is high..
					symObject.MaintainAspect = false;
				}
				else
				{
					symObject.MaintainAspect = true;
				}
			}

			// Create the file reference ("symbol" in the atlas speak).
			SymbolReference fileReference = CreateSymbolRef(bitmapItem);

			// Tell the atlas symbol the symbol to display.
			symObject.SymbolRef = fileReference;
		}

		/// <summary>
		/// This function exports a Titan line button to Atlas as a line object.
		/// </summary>
		/// <param name="lineItem">The Titan line to export.</param>
		/// <param name="titanButton">The button that contains the Titan line.</param>
		/// <param name="titanBoard">The board that contains the button</param>
		public void ExportLineItem(TitanLineItem lineItem, TitanButton titanButton, TitanBoard titanBoard)
		{
			Line lineObject = new(LocalMainWindow);

			CurrentAtlasAtom = lineObject;

			if (CurrentAtlasButton == null)
			{
				CurrentAtlasPage.AddChild(lineObject);
			}
			else
			{
				CurrentAtlasButton.AddChild(lineObject);
			}

			ExportItemRegion(lineItem, titanButton);

			// Set the direction of the slope
			// This is necessary becuase you can't have a negative bounding
			// box withen Titan - so lines were alway viewed to trend downward on 
			// TITAN maps.
			if (lineItem.ViewBoundingBox.Width < 0)
			{
				if (lineItem.ViewBoundingBox.Height < 0)
				{
					// if both hieght and width and negative, it's trending down.
					lineObject.SlopeDown = true;
				}
				else
				{
					// only when the height is negative is it trending up.
					lineObject.SlopeDown = false;
				}
			}
			else
			{
				if (lineItem.ViewBoundingBox.Height < 0)
				{
					// only when the height is negative is it trending up.
					lineObject.SlopeDown = false;
				}
				else
				{
					// when both are positive it's trending down.
					lineObject.SlopeDown = true;
				}
			}

			lineObject.BorderColor = ConvertColor(lineItem.ItemColor);

			// An odd thickness maps to a dashed style and an even thickness to a heavy dash.
			if ((lineItem.Thickness % 2) == 1)
			{
				lineObject.BorderStyle = ThemeLineStyle.SquareDash;
			}
			else
			{
				lineObject.BorderStyle = ThemeLineStyle.RoundDash;
			}

			// The bounding box is saved before the width change and written back literally, so
			// setting BorderWidth does not leave it changed.
			Rectangle oldtBoundingBox = lineObject.BoundingBox;
			lineObject.BorderWidth = ConvertThickness(lineItem.Thickness);
			lineObject.LiteralBoundingBox = oldtBoundingBox;

			// Titan Maps will have zero width or height when it's supposed to be level.
			// In that case we need to add the width of the line to the opposite axis so TITAN will
			// see it as horizontal or vertical.
			if (lineItem.ViewBoundingBox.Height == 0)
			{
				// Set minumum buffer size to 10px
				int buffer = 10;
				// Buffer based on thickness if the thickness is larger
				if (lineObject.BorderWidth > buffer)
				{
					buffer = (int)lineObject.BorderWidth;
				}

				lineObject.BoundingBox = new Rectangle(
													   lineObject.BoundingBox.Left - (lineObject.BorderWidth / 2),
													   lineObject.BoundingBox.Top - (buffer / 2),
													   lineObject.BoundingBox.Width + lineObject.BorderWidth,
													   buffer);
			}
			else if (lineItem.ViewBoundingBox.Width == 0)
			{
				// Set minumum buffer size to 10px
				int buffer = 10;
				// Buffer based on thickness if the thickness is larger
				if (lineObject.BorderWidth > buffer)
				{
					buffer = (int)lineObject.BorderWidth;
				}

				lineObject.BoundingBox = new Rectangle(
													   lineObject.BoundingBox.Left - (buffer / 2),
													   lineObject.BoundingBox.Top - (lineObject.BorderWidth / 2),
													   buffer,
													   lineObject.BoundingBox.Height + lineObject.BorderWidth);
			}
			else
			{
				// A sloped line's box grows by half the line width on each side, so the stroke
				// ends are not clipped.
				lineObject.BoundingBox = new Rectangle(
													   lineObject.BoundingBox.Left - (lineObject.BorderWidth / 2),
													   lineObject.BoundingBox.Top - (lineObject.BorderWidth / 2),
													   lineObject.BoundingBox.Width + lineObject.BorderWidth,
													   lineObject.BoundingBox.Height + lineObject.BorderWidth);
			}
		}

		/// <summary>
		/// This function handles the conversion of Titan actions on a button to
		/// Atlas script entities on the exported button.
		/// </summary>
		/// <param name="titanButton">Titan button to handle actions for.</param>
		/// <param name="titanBoard">The board that contains the button.</param>
		public void ExportButtonActions(TitanButton titanButton, TitanBoard titanBoard)
		{
			// Movable, target and prediction buttons still carry on with no actions, because
			// centering, snap-back or events may be added for them.
			if (titanButton.ActionCount == 0
				&& !titanButton.IsMovable && !titanButton.IsTarget && titanButton.ButtonType != TitanButtonType.Prediction)
			{
				// do not export any actions for buttons or boards without any
				return;
			}

			List<TitanAction> actionList = null;

			if (titanButton.IsMovable)
			{
				actionList = ExtractMovableActions(titanButton, TitanMovableTypeEnum.Target);
				if (actionList.Count > 0)
				{
					ImportScript(actionList, ScriptEventType.DragDrop, titanButton, titanBoard);
					int level = 0;
					// Only an Otherwise at nesting level 0 of the drop actions marks the page as a
					// target. Nested ones are skipped.
					foreach (TitanAction titanAction in actionList)
					{
						if (titanAction.ActionType == TitanActionEnum.If)
						{
							level++;
						}
						else if (titanAction.ActionType == TitanActionEnum.EndIf)
						{
							level--;
						}
						else if (titanAction.ActionType == TitanActionEnum.Otherwise)
						{
							if (level == 0)
							{
								// Only this level acceptable
								CurrentAtlasPage.IsTarget = true;
								break;
							}
						}
					}
				}

				actionList = ExtractMovableActions(titanButton, TitanMovableTypeEnum.Source);
				if (actionList.Count > 0)
				{
					// We don't do anything with this now. Only target does something in Atlas
					AddWarning(WarningTypeEnum.MovableSource, titanBoard);
				}

				actionList = ExtractMovableActions(titanButton, TitanMovableTypeEnum.None);
				if (actionList.Count > 0)
				{
					ImportScript(actionList, ScriptEventType.Selected, titanButton, titanBoard);
				}
			}
			else if (titanButton.IsTarget)
			{
				actionList = ExtractMovableActions(titanButton, TitanMovableTypeEnum.Movable);

				// This is a pseudo event that should be handled.
				if (titanButton.HasFlag(TitanButtonFlag.TargetCenter) && titanButton.ItemCount > 0)
				{
					if (UseScriptedCentering)
					{
						string script = "SetPosition(dragObject, NewPosition((GetWidth(thisObject) - GetWidth(dragObject))/2, " +
							"(GetHeight(thisObject) - GetHeight(dragObject))/2))";

						TitanAction action = new(TitanActionEnum.Custom, script);

						// Inserted at index 0 so the dragged object is centred, or brought to the
						// front, before any of the button's own actions run.
						actionList.Insert(0, action);
					}
					else
					{
						string script = "BringToFront(dragObject)";

						TitanAction action = new(TitanActionEnum.Custom, script);

						actionList.Insert(0, action);
					}
				}

				// SnapBack needs to be the step after centering
				if (SnapbackMethod == TitanSnapbackEnum.SnapbackOn)
				{
					// With no actions, the script just returns false, so a dropped object always
					// snaps back.
					if (actionList.Count == 0)
					{
						// If there is no Otherwise action, then it will be always True.
						// To make this always false, enter the Otherwise condition and
						// return false - which means that it will snap back no matter what
						// has happened in the other block of if/endif's
						actionList.Add(new TitanAction(TitanActionEnum.ReturnFalse));
					}
					else if (!HasSpecificAction(actionList, TitanActionEnum.Otherwise))
					{
						// If there's already an Otherwise conditional, 
						// then we better be working with that because anything we add will 
						// be ignored.  We want the first Otherwise.
						TitanAction lastAction = actionList[actionList.Count - 1];
						// Adds an Otherwise/ReturnFalse branch inside the last EndIf, so drops
						// that match no condition snap back. If the list does not end in EndIf,
						// nothing is added.
						if (lastAction.ActionType == TitanActionEnum.EndIf)
						{
							// insert an otherwise - return false - endif into the stream
							actionList.RemoveAt(actionList.Count - 1);
							actionList.Add(new TitanAction(TitanActionEnum.Otherwise));
							actionList.Add(new TitanAction(TitanActionEnum.ReturnFalse));
							actionList.Add(lastAction);
						}
					}
				}

				if (actionList.Count > 0)
				{
					ImportScript(actionList, ScriptEventType.TargetAdd, titanButton, titanBoard);
				}

				actionList = ExtractMovableActions(titanButton, TitanMovableTypeEnum.Source);
				if (actionList.Count > 0)
				{
					AddWarning(WarningTypeEnum.MovableSource, titanBoard);
				}

				actionList = ExtractMovableActions(titanButton, TitanMovableTypeEnum.LostMovable);
				if (actionList.Count > 0)
				{
					ImportScript(actionList, ScriptEventType.TargetRemove, titanButton, titanBoard);
				}

				actionList = ExtractMovableActions(titanButton, TitanMovableTypeEnum.None);
				if (actionList.Count > 0)
				{
					ImportScript(actionList, ScriptEventType.Selected, titanButton, titanBoard);
				}
			}
			else
			{
				// gets rid of it being an "isMovable" button
				actionList = titanButton.ActionList;
				TitanButtonType buttonType = titanButton.ButtonType;

				ImportScript(actionList, ScriptEventType.Selected, titanButton, titanBoard);
			}
		}
		#endregion
	}
}
