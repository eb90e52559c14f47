/*
 * Translates each source action into a list of target script statements, with one method per
 * family of action types. Every method switches on ActionType, puts a single statement in
 * resultAction or several in resultList, appends resultAction after the list and returns the list.
 * An action type a method does not convert gives an empty list, sometimes with a warning recorded
 * against the board through AddWarning. Text payloads are rewritten through shared helpers such as
 * ConvertEmbeddedToAction and ConvertEmbeddedToExpression. ExportActionBlock also updates a shared
 * block stack through PushBlock, SwapBlock and ClearBlock, so actions must arrive in source order
 * for IF, ELSE and END to line up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon;
using ProjectSys;

namespace PelteMex.TitanConverter
{
    /// <summary>
    /// Public interface required by client of ActionProcessor.
    /// </summary>
    public partial class AtlasPort : PelteMex.Rubicon.Rubicon.IAtlasPort
    {
        #region Delegate methods
        /// <summary>
        /// Return a list of boardmaker action statements that correspond to
        /// compatible DV Titan actions.
        /// </summary>
        public List<string> ExportActionSet(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
        {
            // object1 holds the target object reference read from the action data; object2 holds
            // the second string payload, whose meaning depends on the action type.
            string object1 = null;
            string object2 = null;
            // The result to return.
            string resultAction = null;
            // Multi-statement results go straight into resultList, while a single statement waits
            // in resultAction and is appended after them at the end, so it always follows any list
            // entries.
            var resultList = new List<string>();

            // Every case except SetProperties also sets object2, and every case maps "@" in
            // object1 to thisObject before any other rewriting.
            switch (titanAction.ActionType)
            {
                case TitanActionEnum.SetProperties:
                    // The literal "@" names the button that owns the action, so it becomes
                    // thisObject; any other text is resolved as an object expression by
                    // ConvertEmbeddedToAction.
                    object1 = titanAction.GetString();
                    if (object1 == "@")
                        object1 = "thisObject";
                    else
                        object1 = ConvertEmbeddedToAction(object1, titanButton, titanBoard);
                    // Get all the flag data
                    var flags = GetSetPropertiesParameters(titanAction.Data);
                    // The flags array is read as fill, line color, line width, text color,
                    // visibility, and uint.MaxValue in a slot means that property is not set and
                    // emits nothing.
                    uint fillColor = flags[0];
                    uint lineColor = flags[1];
                    uint lineWidth = flags[2];
                    uint textColor = flags[3];
                    uint visibility = flags[4];
                    // Set properties based on available flags.
                    if (fillColor != uint.MaxValue)
                        resultList.Add(string.Format("SetColor({0}, {1})", object1, GetNewColorScript(fillColor)));
                    // Statements are emitted as fill, border color and text color, then border
                    // width, which is not the order of the flags array.
                    if (lineColor != uint.MaxValue)
                        resultList.Add(string.Format("SetBorderColor({0}, {1})", object1, GetNewColorScript(lineColor)));
                    if (textColor != uint.MaxValue)
                        resultList.Add(string.Format("SetTextColor({0}, {1})", object1, GetNewColorScript(textColor)));
                    // Width is passed through ConvertDimension as a size rather than through the
                    // color script conversion.
                    if (lineWidth != uint.MaxValue)
                        resultList.Add(string.Format("SetBorderWidth({0}, {1})", object1, ConvertDimension((int)lineWidth)));
                    // Handle hide/show
                    if ((titanAction.Flags & TitanAction.UseHiddenBits) != 0)
                    {
                        // Inside the UseHiddenBits mask the set bit is tested first, so if both
                        // bits are present the result is Hide; with neither bit the emitted
                        // expression toggles the current hidden state.
                        if (titanAction.HasFlag(TitanAction.UseHiddenSetBit))
                            resultList.Add(string.Format("Hide({0})", object1));
                        else if (titanAction.HasFlag(TitanAction.UseHiddenUnsetBit))
                            resultList.Add(string.Format("Show({0})", object1));
                        else
                            resultList.Add(string.Format("SetHidden({0}, !GetHidden({0}))", object1));
                    }

                    // Handle selectable
                    if ((titanAction.Flags & TitanAction.UseUnselectBits) != 0)
                    {
                        // Uses the same rule as the hidden bits: the set bit wins over the unset
                        // bit, and with neither bit the statement flips the current selectable
                        // state.
                        if (titanAction.HasFlag(TitanAction.UseUnselectSetBit))
                            resultList.Add(string.Format("SetSelectable({0}, FALSE)", object1));
                        else if (titanAction.HasFlag(TitanAction.UseUnselectUnsetBit))
                            resultList.Add(string.Format("SetSelectable({0}, TRUE)", object1));
                        else
                            resultList.Add(string.Format("SetSelectable({0}, !GetSelectable({0}))", object1));
                    }
                    break;

                case TitanActionEnum.SetLabel:
                    // For a label change the first string is the target object and the second is
                    // the new label text.
                    GetTwoStringsFromDataBuffer(titanAction.Data, out object1, out object2);
                    if (object1 == "@")
                        object1 = "thisObject";
                    else
                        object1 = ConvertEmbeddedToAction(object1, titanButton, titanBoard);

                    // Process markers at the beginning
                    if (object2.StartsWith("<@") && object2.Length > 4 && object2[3] == '>')
                    {
                        // We just got a format marker.
                        AddWarning(WarningTypeEnum.FormatMarker, titanBoard);
                        // A marker has the form "<@", one character, ">", so for "<@B>Hello"
                        // markerChar is 'B' and object2 becomes "Hello"; the Length > 4 test means
                        // a bare four-character marker with no text is left in place.
                        char markerChar = object2[2];
                        // Chop off all 4 characters
                        object2 = object2.Substring(4);
                        // Every branch only breaks, so the marker character has no effect on the
                        // output; the marker is removed and the warning above is all that records
                        // it.
                        switch (markerChar)
                        {
                            case 'T':
                            case 'B':
                            case 'C':
                            default:
                                break;
                        }
                    }

                    // Convert EOLs.
                    // Keep in mind the \r may be \\r if inside quotes.
                    object2 = object2.Replace(@"\r", "\r\n");
                    // Do we have a system variable we should warn about?
                    if (ContainsLiveVariable(object2))
                        AddWarning(WarningTypeEnum.SetLabelLive, titanBoard);

                    // The live-variable check above runs on the text before this conversion, so it
                    // sees the source syntax rather than the converted expression.
                    object2 = ConvertEmbeddedToExpression(object2, titanButton, titanBoard);

                    // Done.
                    resultAction = string.Format("SetText({0}, {1})", object1, object2);
                    break;

                case TitanActionEnum.SetPosition:
                    // For a position change the first string is the target object and the second
                    // holds the coordinates.
                    GetTwoStringsFromDataBuffer(titanAction.Data, out object1, out object2);
                    if (object1 == "@")
                        object1 = "thisObject";
                    else
                        object1 = ConvertEmbeddedToAction(object1, titanButton, titanBoard);
                    // Splitting on spaces, commas and tabs with empty entries dropped turns "10,
                    // 20" into two tokens, while a single token means one point expression.
                    var xy = object2.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    // A single token is used only when it is wrapped in braces; any other single
                    // token, or an empty string, produces no statement.
                    if (xy.Length == 1)
                    {
                        // Only an embedded expression can stand for a single point.
                        if (object2.StartsWith('{') && object2.EndsWith('}'))
                        {
                            // With the center flag the point expression is wrapped in NewPosition
                            // to read its X and Y, and half the target's width and height is
                            // subtracted so the object is centered on that point.
                            object2 = ConvertEmbeddedToExpression(object2, titanButton, titanBoard);
                            if (titanAction.HasFlag(TitanAction.UseOffsetBit))
                                resultAction = string.Format("MovePosition({0}, {1})", object1, object2);
                            else if (titanAction.HasFlag(TitanAction.UseCenterBit))
                                resultList.Add(string.Format(
                                    "SetPosition({0}, GetXpos(NewPosition({1})) - GetWidth({0})/2, GetYpos(NewPosition({1})) - GetHeight({0})/2)", object1, object2));
                            else
                                resultAction = string.Format("SetPosition({0}, {1})", object1, object2);
                        }
                    }
                    else if (xy.Length >= 2)
                    {
                        // Only the first two tokens are used; any extra tokens are ignored.
                        string x = ConvertEmbeddedToExpression(xy[0], titanButton, titanBoard);
                        string y = ConvertEmbeddedToExpression(xy[1], titanButton, titanBoard);
                        // Rowcol numbers are percentages of 100 in titan
                        // Convert to absolute values if numbers.
                        if (IsNumber(x))
                            x = ConvertDimension(100 * Convert.ToInt32(x)).ToString();
                        // A numeric coordinate is scaled by 100 before ConvertDimension, so "5"
                        // becomes ConvertDimension(500); a token that is not a number after
                        // conversion is passed through as an expression.
                        if (IsNumber(y))
                            y = ConvertDimension(100 * Convert.ToInt32(y)).ToString();

                        // The offset flag is tested before the center flag, so if both are set a
                        // relative MovePosition is emitted.
                        if (titanAction.HasFlag(TitanAction.UseOffsetBit))
                            resultAction = string.Format("MovePosition({0}, {1}, {2})", object1, x, y);
                        else if (titanAction.HasFlag(TitanAction.UseCenterBit))
                            resultAction = string.Format("SetPosition({0}, {1} - GetWidth({0})/2, {2} - GetHeight({0})/2)", object1, x, y);
                        else
                            resultAction = string.Format("SetPosition({0}, {1}, {2})", object1, x, y);
                    }
                    break;

                case TitanActionEnum.SetPicture:
                    // The image encoding in object2 has several forms, picked by its first
                    // character in the switch below.
                    GetTwoStringsFromDataBufferSafely(titanAction.Data, out object1, out object2);
                    // Thats the object to set. 
                    // The major tricky part is figuring out what the image is. It has several
                    // types of encodings.
                    var startChars = (object1.Length + object2.Length) + 2;
                    // startChars is computed before object1 is rewritten, because mapping "@" to
                    // thisObject would change its length; with strings of length 1 and 3 the image
                    // bytes start at offset 6 of Data.
                    if (object1 == "@")
                        object1 = "thisObject";
                    else
                        object1 = ConvertEmbeddedToAction(object1, titanButton, titanBoard);

                    // Convert this into a call to the correct function
                    switch (object2[0])
                    {
                        // The first character of object2 picks the encoding, and the payload
                        // starts at index 2; for 'b' the symbol is copied from another object, and
                        // a payload starting with "@" means this object.
                        case 'b':
                            string object3 = "thisObject";
                            if (object2[2] != '@')
                                object3 = ConvertEmbeddedToExpression(object2.Substring(2), titanButton, titanBoard);
                            resultAction = string.Format("SetSymbol({0}, GetSymbol({1}))", object1, object3);
                            break;
                        // For 'i' the payload is prefixed with "SYM:" before conversion, so the
                        // expression converter receives it as a symbol reference.
                        case 'i':
                            var temp = string.Format("SYM:{0}", object2.Substring(2));
                            temp = ConvertEmbeddedToExpression(temp, titanButton, titanBoard);
                            resultAction = string.Format("SetSymbol({0}, {1})", object1, temp);
                            break;
					case 's':
						// For 's' the payload is a word whose best matching symbol is looked up at
						// run time; the "&&" prefix emits a guarded block so a failed match leaves
						// the current symbol unchanged.
						string wordText = object2.Substring(2);
						if(wordText.StartsWith("&&"))
						{
							wordText = wordText.Substring("&&".Length);
							wordText = ConvertEmbeddedToExpression(wordText, titanButton, titanBoard);
							resultList.Add(string.Format("LOCAL _symbolMatch = BestSymbolForWord({0})",wordText));
							resultList.Add("IF _symbolMatch != NULL");
							resultList.Add(string.Format("SetSymbol({0}, _symbolMatch)", object1));
							resultList.Add("END");
						}
						else if (wordText.StartsWith("!!"))
						{
							// The "!!" prefix and the plain form emit the same statement; they
							// differ only in whether the prefix has to be removed first.
							wordText = wordText.Substring("!!".Length);
							wordText = ConvertEmbeddedToExpression(wordText, titanButton, titanBoard);
							resultAction = string.Format("SetSymbol({0}, BestSymbolForWord({1}))", object1, wordText);
						}
						else 
						{
							wordText = ConvertEmbeddedToExpression(wordText, titanButton, titanBoard);
							resultAction = string.Format("SetSymbol({0}, BestSymbolForWord({1}))", object1, wordText);
						}
						break;
					case 'd':
                        // For 'd' the image bytes follow the two strings in Data; an 'm' at index
                        // 2 skips decoding entirely.
                        bool useMissingImage = false;
                        // If we have a file with the data, use it as is.
                        string source = null;

                        if (object2[2] == 'm')
                        {
                            // d m == "missing image"
                            useMissingImage = true;
                        }

                        // See if we can actually decode the bitmap.
                        if (useMissingImage == false)
                        {
                            // The bytes after startChars are copied into the helper, converted by
                            // GetBmpBuffer, loaded as an image and linked into local media; any
                            // exception here leaves source null, including when Data is shorter
                            // than startChars.
                            try
                            {
                                TitanSymbolHelper symbol = new TitanSymbolHelper();
                                symbol.Buffer = new byte[titanAction.Data.Length - startChars];
                                Array.Copy(titanAction.Data, startChars, symbol.Buffer, 0, symbol.Buffer.Length);
                                IImage img = ImageFactory.LoadFromData(symbol.GetBmpBuffer());
                                source = LocalMediaManager.CreateLinkedImage(img);
                            }
                            catch
                            {
                                // Darn.
                            }
                        }

                        // If the image could not be decoded or linked, no statement is emitted and
                        // a warning is recorded instead.
                        if (!string.IsNullOrEmpty(source))
                        {
                            resultAction = string.Format("SetSymbol({0}, \"{1}\")", object1, source);
                        }
                        else
                            AddWarning(WarningTypeEnum.SetPictureData, titanBoard);
                        break;
                    // The 'n' and 'u' encodings, like any first character not listed, produce no
                    // statement.
                    case 'n':
                        break;
                    case 'u':
                        break;

                }
                // Special flag options
                if (titanAction.HasFlag(2))
                    AddWarning(WarningTypeEnum.SetPictureOverlay, titanBoard);
                // Flag value 2 only adds an overlay warning above; it does not change the emitted
                // statements.
                break;
        }

            // Most common option to return one action to add.
            if (resultAction != null)
            resultList.Add(resultAction);

        // Process the global setting argument.
        if (titanAction.HasFlag(TitanAction.SaveChangesBit))
        {
            // This bit is checked for every action type, including those the switch does not
            // handle, and SaveChanges() is appended last, after resultAction.
            AddWarning(WarningTypeEnum.SetButtonXSaveChanges, titanBoard);
            resultList.Add("SaveChanges()");
        }
        return resultList;
    }
        /// <summary>
        /// Handles message-file actions: four types map one to one onto script calls, while OK,
        /// Cancel, NextFiles and PrevFiles only record the same warning and emit nothing.
        /// </summary>
        public List<string> ExportActionMessageFile(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
        {
            string resultAction = null;
            var resultList = new List<string>();

            switch (titanAction.ActionType)
            {
                case TitanActionEnum.OpenMessageFile:
                    resultAction = "LoadText()";
                    break;

                case TitanActionEnum.NewMessageFile:
                    resultAction = "FileNew()";
                    break;

                case TitanActionEnum.SaveMessageFile:
                    resultAction = "SaveText()";
                    break;

                case TitanActionEnum.SaveMessageFileAs:
                    resultAction = "SaveTextAs()";
                    break;

                case TitanActionEnum.OK:
                    AddWarning(WarningTypeEnum.MessageFile, titanBoard);
                    break;

                case TitanActionEnum.Cancel:
                    AddWarning(WarningTypeEnum.MessageFile, titanBoard);
                    break;

                case TitanActionEnum.NextFiles:
                    AddWarning(WarningTypeEnum.MessageFile, titanBoard);
                    break;

                case TitanActionEnum.PrevFiles:
                    AddWarning(WarningTypeEnum.MessageFile, titanBoard);
                    break;
			}

            if (resultAction != null)
                resultList.Add(resultAction);
            return resultList;
        }
        /// <summary>
        /// Handles media actions: sounds and movies are referred to by identifiers built from the
        /// action and board.
        /// </summary>
        public List<string> ExportActionMedia(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
        {
            string resultAction = null;
            var resultList = new List<string>();

            switch (titanAction.ActionType)
            {
                case TitanActionEnum.PlaySound:
                    // The identifier is inserted between quotes, so it is emitted as a string
                    // literal.
                    var normal = CreateSoundIdentifier(titanAction, titanBoard);
                    resultAction = string.Format("PlaySound(\"{0}\", TRUE)", normal);
                    break;
                case TitanActionEnum.PlayMovie:
                    // Flag value 2 gives a popup with no position arguments; otherwise the video
                    // is placed over a screen rectangle.
                    if (titanAction.HasFlag(2))
                        resultAction = string.Format("PopupVideo(\"{0}\")", CreateVideoIdentifier(titanAction, titanBoard));
                    else
                    {
                        // The rectangle is this object's by default and the message window's when
                        // PlayMovieInMessageDisplay is set.
                        string relative = "GetScreenRectangle(thisObject)";
                        if (titanAction.HasFlag(TitanAction.PlayMovieInMessageDisplay))
                            relative = "GetScreenRectangle(GetScreenObject(\"message_window\"))";

                        // The LOCAL assignment must come before PopupVideo because the call reads
                        // the rectangle's position and size from that variable.
                        resultList.Add(string.Format("LOCAL videoRectangle = {0}", relative));
                        resultList.Add(string.Format("PopupVideo(\"{0}\", GetXpos(videoRectangle), GetYpos(videoRectangle), GetWidth(videoRectangle), GetHeight(videoRectangle))",
                            CreateVideoIdentifier(titanAction, titanBoard)));
                    }
                    break;

            }
            if (resultAction != null)
                resultList.Add(resultAction);
            return resultList;
        }
        /// <summary>
        /// Every listed case breaks without output, and unlisted types fall through the same way,
        /// so this method always returns an empty list.
        /// </summary>
        public List<string> ExportActionLegacy(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
        {
            string resultAction = null;
            var resultList = new List<string>();

            switch (titanAction.ActionType)
            {
                // Scratch port options.
                case TitanActionEnum.NotAButton:
                case TitanActionEnum.NotAGroup:
                case TitanActionEnum.SetPicture:
                case TitanActionEnum.SetLabel:
                case TitanActionEnum.SetName:
                case TitanActionEnum.SetSprite:
                case TitanActionEnum.SetTarget:
                case TitanActionEnum.X10:
                case TitanActionEnum.Animate:
                    break;
            }
            if (resultAction != null)
                resultList.Add(resultAction);
            return resultList;
        }
        /// <summary>
        /// Unlike the other methods this one also takes the button's full action list, because a
        /// picture action's behavior depends on a separate supplemental action.
        /// </summary>
        public List<string> ExportActionPicture(TitanAction titanAction, List<TitanAction> titanActionList, TitanButton titanButton, TitanBoard titanBoard)
        {
            // There are checks everywhere to call "InsertSymbol" after an options
            // is handled. This is only done if another picture speech action
            // didn't happen. Note some sounds/actions are okay to play, but not snapshot.
            string resultAction = null;
            var resultList = new List<string>();

            switch (titanAction.ActionType)
            {
                case TitanActionEnum.Picture:
                    // If no supplemental action is found only InsertSymbol() is emitted; if one is
                    // found but is neither speech nor sound, the Picture case emits nothing.
                    TitanAction pictureParameterAction = GetSpecificAction(titanActionList, TitanActionEnum.AnySupplementalPictureAction);
                    // Warn that looks are broken.
                    AddWarning(WarningTypeEnum.PictureButtonLook, titanBoard);
                    // If options (other than none) warn about function.
                    if (titanAction.HasAnyFlag())
                        AddWarning(WarningTypeEnum.PictureButtonText, titanBoard);

                    // If there were parameteres, find the one to return. All other pr types are ignore.
                    if (pictureParameterAction == null)
                        resultAction = "InsertSymbol()";
                    else if (pictureParameterAction.ActionType == TitanActionEnum.PictureSpeech)
                    {
                        // Empty text is replaced by one space before conversion, so
                        // ConvertEmbeddedToExpression never receives an empty string.
                        var text = GetIndicatedText(pictureParameterAction, titanButton);
                        if (string.IsNullOrEmpty(text))
                            text = " "; //MUST NOT CHANGE
                        text = ConvertEmbeddedToExpression(text, titanButton, titanBoard);
                        // With UseLabelBit the statements read the button's label at run time and
                        // ignore the resolved text.
                        if (pictureParameterAction.HasFlag(TitanAction.UseLabelBit))
                            resultList.Add(string.Format("PictureSpeech(GetText(thisObject))"));
                        else
                            resultList.Add(string.Format("PictureSpeech({0})", ConvertReturnsToMarkup(text, true)));
                        // PictureSpeech is always emitted, but the matching speak statement is
                        // skipped when SuppressSpeech is set.
                        if (!pictureParameterAction.HasFlag(TitanAction.SuppressSpeech))
                        {
                            if (pictureParameterAction.HasFlag(TitanAction.UseLabelBit))
                                resultList.Add(string.Format("SpeakLabel()"));
                            else
                                resultList.Add(string.Format("SpeakText({0})", ConvertReturnsToMarkup(text, true)));
                        }
                    }
                    else if (pictureParameterAction.ActionType == TitanActionEnum.PictureSound)
                    {
                        // The sound is attached to the picture, and it is also played right away
                        // only when the supplemental action has no flags.
                        var normal = CreateSoundIdentifier(pictureParameterAction, titanBoard);
                        resultList.Add(string.Format("PictureSound(\"{0}\")", normal));
                        if (!pictureParameterAction.HasAnyFlag())
                            resultList.Add(string.Format("PlaySound(\"{0}\")", normal));
                    }
                    break;
                case TitanActionEnum.PictureSpeech:
                    // Handled by button action.
                    break;
                case TitanActionEnum.PictureSound:
                    // Handled by button action.
                    break;
                case TitanActionEnum.PictureMovie:
                    break;
            }
            if (resultAction != null)
                resultList.Add(resultAction);
            return resultList;
        }
        /// <summary>
        /// Handles quick-text actions, mostly by emitting label statements or assignments to the
        /// quickMode and quickOption script variables.
        /// </summary>
        public List<string> ExportActionQuick(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
        {
            string resultAction = null;
            var resultList = new List<string>();

            switch (titanAction.ActionType)
            {
                case TitanActionEnum.QuickSpeak:
                case TitanActionEnum.ButtonSpeak:
                    // A button with a quick label speaks it; otherwise a prediction button speaks
                    // and then inserts its label; any other button gets nothing.
                    if (HasSpecificAction(titanButton, TitanActionEnum.AnyQuickLabel))
                        resultAction = "SpeakLabel()";
                    else if (titanButton.ButtonType == TitanButtonType.Prediction)
                    {
                        resultList.Add("SpeakLabel()");
                        resultList.Add("InsertLabel()");
                    }
                    break;
                case TitanActionEnum.ButtonDisplay:
                case TitanActionEnum.QuickType:
                    if (HasSpecificAction(titanButton, TitanActionEnum.AnyQuickLabel))
                    {
                        // Any flag adds ClearMessageWindow() to the list, and because resultAction
                        // is appended last, the clear always runs before InsertLabel().
                        if (titanAction.HasAnyFlag())
                            resultList.Add("ClearMessageWindow()");
                        resultAction = "InsertLabel()";
                    }
                    break;
                case TitanActionEnum.DisplayToQuickText:
                    // The verbatim strings emit an assignment of a quoted text value to the
                    // quickMode script variable.
                    resultAction = @"quickMode = ""Display To Quick Text""";
                    break;
                case TitanActionEnum.QuickTextToDisplay:
                    resultList.Add(@"quickMode = ""Quick Text To Display""");
                    if (titanAction.HasAnyFlag())
                        resultList.Add(@"quickOption = ""Clear Display First""");
                    else
                        resultList.Add(@"quickOption = ""Default""");
                    break;
                case TitanActionEnum.VariableToQuickText:
                    // The variable name is normalized in three steps: assignment markers are
                    // removed, the name is converted as a left-side variable, and a system
                    // variable is then turned into an expression; the result becomes this object's
                    // text.
                    var variableName = titanAction.GetString();
                    variableName = RemoveVariableAssignmentMarkers(variableName);
                    variableName = ConvertLeftSideVariable(variableName);
                    if (IsSystemVariable(variableName))
                        variableName = ConvertSystemVariableToExpression(variableName, titanBoard);
                    resultAction = string.Format("SetText(thisObject, {0})", variableName);
                    break;
                case TitanActionEnum.CopyToQuickPicture:
                    resultList.Add(@"quickMode = ""Copy To Quick Picture""");
                    if (titanAction.HasAnyFlag())
                        resultList.Add(@"quickOption = ""Copy Everything""");
                    else
                        resultList.Add(@"quickOption = ""Default""");
                    // CopyToQuickPicture also records this object's name in quickSource, after the
                    // mode and option assignments.
                    resultList.Add("quickSource = GetName(thisObject)");
                    break;
                case TitanActionEnum.SetQuickRecord:
                    AddWarning(WarningTypeEnum.QuickRecord, titanBoard);
                    break;
                // These types produce no statement and no warning.
                case TitanActionEnum.Otherwise:
                case TitanActionEnum.RemoveLast:
                case TitanActionEnum.NewMessageFile:
                case TitanActionEnum.QuickText:
                case TitanActionEnum.QuickDay:
                case TitanActionEnum.QuickDate:
                case TitanActionEnum.QuickTime:
                case TitanActionEnum.QuickMessageFileName:
                case TitanActionEnum.QuickPicture:
                case TitanActionEnum.QuickRecord:
                    break;
            }
            if (resultAction != null)
                resultList.Add(resultAction);
            return resultList;
        }
        /// <summary>
        /// Handles setting actions: a few map to modifier or setting calls, and most of the rest
        /// only record a warning.
        /// </summary>
        public List<string> ExportActionSettings(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
        {
            string resultAction = null;
            var resultList = new List<string>();

            switch (titanAction.ActionType)
            {
                case TitanActionEnum.CapsNext:
                    resultAction = "ToggleKeyModifier(\"Shift\")";
                    break;
                case TitanActionEnum.ExpandAbbreviation:
                    resultAction = "ExpandAbbreviation()";
                    break;
                case TitanActionEnum.PredictionToggle:
                    // The IF/ELSE block flips the Prediction setting, and ResetPrediction() sits
                    // after END so it runs in either branch.
                    resultList.Add("IF GetBooleanSettings(\"Prediction\")");
                    resultList.Add("SetBooleanSetting(\"Prediction\", FALSE)");
                    resultList.Add("ELSE");
                    resultList.Add("SetBooleanSetting(\"Prediction\", TRUE)");
                    resultList.Add("END");
                    resultList.Add("ResetPrediction()");
                    break;
                case TitanActionEnum.CapsOn:
                    resultAction = "EnableKeyModifier(\"CapsLock\")";
                    break;
                case TitanActionEnum.CapsOff:
                    resultAction = "DisableKeyModifier(\"CapsLock\")";
                    break;
                case TitanActionEnum.ShortcutSetting:
                    // Only the autocapitalize setting is tested, and both settings are then set to
                    // the opposite value, so autospace always ends up matching autocapitalize.
                    resultList.Add("IF GetBooleanSettings(\"MsgWndAutocapitalize\")");
                    resultList.Add("SetBooleanSetting(\"MsgWndAutocapitalize\", FALSE)");
                    resultList.Add("SetBooleanSetting(\"MsgWndAutospace\", FALSE)");
                    resultList.Add("ELSE");
                    resultList.Add("SetBooleanSetting(\"MsgWndAutocapitalize\", TRUE)");
                    resultList.Add("SetBooleanSetting(\"MsgWndAutospace\", TRUE)");
                    resultList.Add("END");
                    break;
                case TitanActionEnum.NormalVolumeUp:
                    AddWarning(WarningTypeEnum.NormalVolume, titanBoard);
                    break;
                case TitanActionEnum.NormalVolumeDown:
                    AddWarning(WarningTypeEnum.NormalVolume, titanBoard);
                    break;
                case TitanActionEnum.PreviewVolumeUp:
                    AddWarning(WarningTypeEnum.PreviewVolume, titanBoard);
                    break;
                case TitanActionEnum.PreviewVolumeDown:
                    AddWarning(WarningTypeEnum.PreviewVolume, titanBoard);
                    break;
                case TitanActionEnum.UseLoudSettings:
                    AddWarning(WarningTypeEnum.UseLoudSoftSettings, titanBoard);
                    break;
                case TitanActionEnum.UseSoftSettings:
                    AddWarning(WarningTypeEnum.UseLoudSoftSettings, titanBoard);
                    break;
                case TitanActionEnum.Voice1:
                case TitanActionEnum.Voice2:
                case TitanActionEnum.Voice3:
                case TitanActionEnum.Voice4:
                    AddWarning(WarningTypeEnum.UserVoice, titanBoard);
                    break;
                case TitanActionEnum.RestToggle:
                    AddWarning(WarningTypeEnum.RestToggle, titanBoard);
                    break;
                case TitanActionEnum.AccessMethod:
                    string accessMethod = null;
                    // The flag value is shifted down by one before the cast, so a Flags value of 1
                    // selects the enum member whose value is 0.
                    switch ((TitanAccessMethodEnum)(titanAction.Flags - 1))
                    {
                        // Only four access methods have a target name; every other value leaves
                        // accessMethod null, which leads to the warning below.
                        case TitanAccessMethodEnum.PointClick:
                            accessMethod = "Simple Touch";
                            break;
                        case TitanAccessMethodEnum.PointTime:
                            accessMethod = "Mouse Pause";
                            break;
                        case TitanAccessMethodEnum.TouchRelease:
                            accessMethod = "Touch Exit";
                            break;
                        case TitanAccessMethodEnum.AutoKey:
                            accessMethod = "Scanning";
                            break;
                        case TitanAccessMethodEnum.StepClickKey:
                        case TitanAccessMethodEnum.StepClickTime:
                        case TitanAccessMethodEnum.StepKeyClick:
                        case TitanAccessMethodEnum.StepKeyKey:
                        case TitanAccessMethodEnum.StepKeyTime:
                        case TitanAccessMethodEnum.InverseClickKey:
                        case TitanAccessMethodEnum.InverseClickTime:
                        case TitanAccessMethodEnum.InverseKeyClick:
                        case TitanAccessMethodEnum.InverseKeyKey:
                        case TitanAccessMethodEnum.InverseKeyTime:
                        case TitanAccessMethodEnum.ArrowsClick:
                        case TitanAccessMethodEnum.ArrowsKey:
                        case TitanAccessMethodEnum.ArrowsTime:
                        case TitanAccessMethodEnum.StepLeftRight:
                        case TitanAccessMethodEnum.InverseLeftRight:
                        case TitanAccessMethodEnum.AutoSwitch:
                        case TitanAccessMethodEnum.StepClickSwitch:
                        case TitanAccessMethodEnum.StepKeySwitch:
                        case TitanAccessMethodEnum.StepSwitchClick:
                        case TitanAccessMethodEnum.StepSwitchKey:
                        case TitanAccessMethodEnum.StepSwitchTime:
                        case TitanAccessMethodEnum.StepSwitchSwitch:
                        case TitanAccessMethodEnum.InverseClickSwitch:
                        case TitanAccessMethodEnum.InverseKeySwitch:
                        case TitanAccessMethodEnum.InverseSwitchClick:
                        case TitanAccessMethodEnum.InverseSwitchKey:
                        case TitanAccessMethodEnum.InverseSwitchTime:
                        case TitanAccessMethodEnum.InverseSwitchSwitch:
                        default:
                            break;
                    }
                    if (accessMethod != null)
                        resultAction = string.Format("SetAccessMethod(\"{0}\")", accessMethod);
                    else
                        AddWarning(WarningTypeEnum.AccessMethod, titanBoard);
                    break;
                case TitanActionEnum.ResetStopwatch:
                    AddWarning(WarningTypeEnum.Stopwatch, titanBoard);
                    break;
                case TitanActionEnum.LockBoard:
                    AddWarning(WarningTypeEnum.LockBoard, titanBoard);
                    break;
            }
            if (resultAction != null)
                resultList.Add(resultAction);
            return resultList;
        }
        /// <summary>
        /// Handles system actions: quit, design mode and printing map to script calls,
        /// LaunchApplication is rebuilt from its path, and the rest only warn.
        /// </summary>
        public List<string> ExportActionSystem(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
        {
            string resultAction = null;
            var resultList = new List<string>();

            switch (titanAction.ActionType)
            {
                case TitanActionEnum.Quit:
                    resultAction = "ExitApplication()";
                    break;
                case TitanActionEnum.Shutdown:
                    AddWarning(WarningTypeEnum.Shutdown, titanBoard);
                    break;
                case TitanActionEnum.Design:
                    resultAction = "ExitRunMode()";
                    break;
                case TitanActionEnum.Hibernate:
                    AddWarning(WarningTypeEnum.Hibernate, titanBoard);
                    break;
                case TitanActionEnum.Restart:
                    AddWarning(WarningTypeEnum.Restart, titanBoard);
                    break;
                case TitanActionEnum.SetBrightness:
                    AddWarning(WarningTypeEnum.SetBrightness, titanBoard);
                    break;
                case TitanActionEnum.PrintBoard:
                    resultAction = "Print()";
                    break;
                case TitanActionEnum.LaunchApplication:
                    // The string has the form path "??" arguments, so "app.exe??-x" splits into
                    // "app.exe" and "-x"; because index must be above zero, a string starting with
                    // "??" is not split and stays a path.
                    bool foundLocalPath = false;
                    // LA exe "??" params
                    string aPath = titanAction.GetString();
                    // Separate into file and arguments.
                    int index = aPath.IndexOf("??");
                    string arguments = null;
                    if (index > 0)
                    {
                        arguments = aPath.Substring(index + 2);
                        aPath = aPath.Substring(0, index);
                    }
                    // Is this an absolute path?
                    if (!Path.IsPathRooted(aPath))
                    {
                        // A relative path is tried under the Externals folder and replaced by the
                        // combined path only if that file exists; otherwise the original relative
                        // path is kept and a warning follows.
                        string aRelativePath = Path.Combine(GetTitanFolderFromRegistry(TitanFolderEnum.Externals), aPath);
                        if (File.Exists(aRelativePath))
                        {
                            foundLocalPath = true;
                            aPath = aRelativePath;
                        }
                    }
                    else if (File.Exists(aPath))
                        foundLocalPath = true;

                    // The file checks run on the machine doing the conversion, so a missing file
                    // only adds a warning and the statement is still emitted.
                    if (foundLocalPath == false)
                        AddWarning(WarningTypeEnum.LaunchApplication, titanBoard);

                    // An empty argument part, as in "app.exe??", gives the one-argument form; path
                    // and arguments each pass through ConvertEmbeddedToAction.
                    if (string.IsNullOrEmpty(arguments))
                        resultAction = string.Format("LaunchApplication({0})", ConvertEmbeddedToAction(aPath, titanButton, titanBoard));
                    else
                        resultAction = string.Format("LaunchApplication({0}, {1})", ConvertEmbeddedToAction(aPath, titanButton, titanBoard), ConvertEmbeddedToAction(arguments, titanButton, titanBoard));
                    break;
            }
            if (resultAction != null)
                resultList.Add(resultAction);
            return resultList;
        }
        /// <summary>
        /// Turns conditional and random block actions into IF, ELSEIF, ELSE, RANDOM and END,
        /// tracking open blocks on the shared block stack so later actions can check where they
        /// are.
        /// </summary>
        public List<string> ExportActionBlock(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
        {
            string resultAction = null;
            var resultList = new List<string>();

            switch (titanAction.ActionType)
            {
                // If pushes a new block; ElseIf turns the current If-family block into ElseIf, and
                // outside one it records a warning but still emits an ELSEIF statement.
                case TitanActionEnum.If:
                case TitanActionEnum.ElseIf:
                    // Update what we are doing. Order matters here if we go from if to .. and remove the if.
                    if (titanAction.ActionType == TitanActionEnum.If)
                        PushBlock(TitanBlockEnum.If);
                    else if (InBlock(TitanBlockEnum.AnyIf))
                        SwapBlock(TitanBlockEnum.AnyIf, TitanBlockEnum.ElseIf);
                    else
                        AddWarning(WarningTypeEnum.BadConditional, titanBoard);

                    // The first string is the variable being tested and the second is the value it
                    // is compared with.
                    GetTwoStringsFromDataBuffer(titanAction.Data, out var left, out var right);

                    // Hack. There appears to be a choose variable selection that uses background.
                    // This variable doesn't exist, and generates options with the target as @
                    // I think we need to change the original action to target the current page, so
                    // that the action still works.
                    left = ConvertLeftSideVariable(left);
                    if (IsSystemVariable(left))
                        left = ConvertSystemVariableToExpression(left, titanBoard);
                    right = ConvertEmbeddedToExpression(right, titanButton, titanBoard);
                    // Lowercasing makes the match case-insensitive, but the converted right side
                    // must be exactly the quoted word, with nothing around it.
                    if (right.ToLower() == @"""background""" && left.Contains("targetObject"))
                    {
                        right = @"GetName(GetCurrentPage())";
                        CurrentAtlasPage.IsTarget = true; // Force the page to have a name and set as target.
                    }

                    // Map comparison to Rubicon.
                    var comparison = "=";
                    // A comparison type not listed keeps the default "=".
                    switch (titanAction.GetComparisonType())
                    {
                        case TitanComparisonTypeEnum.Equal:
                            comparison = "=";
                            break;
                        case TitanComparisonTypeEnum.NotEqual:
                            comparison = "!=";
                            break;
                        case TitanComparisonTypeEnum.GreaterThan:
                            comparison = ">";
                            break;
                        case TitanComparisonTypeEnum.GreaterThanOrEqual:
                            comparison = ">=";
                            break;
                        case TitanComparisonTypeEnum.LessThan:
                            comparison = "<";
                            break;
                        case TitanComparisonTypeEnum.LessThanOrEqual:
                            comparison = "<=";
                            break;
                        case TitanComparisonTypeEnum.Or:
                            comparison = "OR";
                            break;
                        case TitanComparisonTypeEnum.And:
                            comparison = "AND";
                            break;
                    }

                    // The titan editor has a test page. When comparing a variable target to a number, it never
                    // works. The normal script route requires type coercion to work right.
                    if (UseTypeCoercion && comparison != "=" && comparison != "!=")
                    {
                        // Coercion applies only to ordering and logical operators; a right side
                        // that is a number or contains a variable gives ToNumber, for example
                        // "@IF@ ToNumber(x) > 5", and any other right side gives ToString.
                        bool treatNumeric = true;
                        // Numbers are coerced. 
                        if (ContainsVariable(right) == false && IsNumber(right) == false)
                            treatNumeric = false;
                        if (treatNumeric)
                            resultAction = string.Format("@IF@ ToNumber({0}) {1} {2}", left, comparison, right);
                        else
                            resultAction = string.Format("@IF@ ToString({0}) {1} {2}", left, comparison, right);
                    }
                    else
                    {
                        resultAction = string.Format("@IF@ {0} {1} {2}", left, comparison, right);
                    }
                    // The @IF@ placeholder lets If and ElseIf share the same formatting, and it is
                    // replaced only once the keyword is known.
                    if (titanAction.ActionType == TitanActionEnum.If)
                        resultAction = resultAction.Replace("@IF@", "IF");
                    else
                        resultAction = resultAction.Replace("@IF@", "ELSEIF");
                    break;
                case TitanActionEnum.Otherwise:
                    // Otherwise is valid only inside an If-family block, where it changes the
                    // block to Else; outside one it only warns and emits nothing.
                    if (InBlock(TitanBlockEnum.AnyIf))
                    {
                        SwapBlock(TitanBlockEnum.AnyIf, TitanBlockEnum.Else);
                        resultAction = "ELSE";
                    }
                    else
                        AddWarning(WarningTypeEnum.BadConditional, titanBoard);
                    break;
                case TitanActionEnum.EndIf:
                    // EndIf clears any open conditional block and closes it with END; without one
                    // it only warns and emits nothing.
                    if (InBlock(TitanBlockEnum.AnyConditional))
                    {
                        ClearBlock(TitanBlockEnum.AnyConditional);
                        resultAction = "END";
                    }
                    else
                        AddWarning(WarningTypeEnum.BadConditional, titanBoard);
                    break;
                case TitanActionEnum.Random:
                    // Random is pushed with no check on what is already open.
                    PushBlock(TitanBlockEnum.RandomWithoutOption);
                    resultAction = "RANDOM";
                    break;
                case TitanActionEnum.EndRandom:
                    // Remove all random blocks from the stack
                    ClearBlock(TitanBlockEnum.AnyRandom);
                    // END is emitted even when no Random block was open, since ClearBlock is
                    // called without checking InBlock first.
                    resultAction = "END";
                    break;
            }
            if (resultAction != null)
                resultList.Add(resultAction);
            return resultList;
        }
        #endregion
    }
}
