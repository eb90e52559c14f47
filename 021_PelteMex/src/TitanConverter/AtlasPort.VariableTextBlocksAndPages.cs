/*
 * Converts Titan board content into Atlas pages. It finds {variable} placeholders in Titan text
 * and rewrites them either as embedded {:code='...'} markup or as " + "-joined expressions,
 * mapping system variables (names starting with "sv") to Atlas function calls. A list used as a
 * stack tracks which If, Else and Random blocks are open while actions are translated.
 * ExportBoardWithOptionalDivide may split a board into sheets through BoardPaginator, giving each
 * sheet its own progress slice and a content offset in _divideOrigin. Each sheet, or the whole
 * board, then goes through ExportPage, which builds, fills, saves and closes one page under
 * ExportPageLock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DataManager;
using PelteMex.Atom;
using PelteMex.Rubicon;
using PelteMex.Themes;
using Microsoft.Extensions.Logging;
using ProjectSys;

namespace PelteMex.TitanConverter {
    public partial class AtlasPort:PelteMex.Rubicon.Rubicon.IAtlasPort {
        /// <summary>The resolved font substitutions.</summary>
        public IReadOnlyList<PelteMex.Rubicon.Rubicon.FontSubstitution> GetFontSubstitutions() => _fontSubstitutions
            .Select(s => new PelteMex.Rubicon.Rubicon.FontSubstitution { OriginalFont = s.Key, SubstituteFont = s.Value }).ToList();
        /// <summary>
        /// True when a '{' is followed by a '}' at least two positions later, so at least one
        /// character sits between them: "{a}" is true, while "{}" and "a}" are false. Only the
        /// first '{' in the text is tested.
        /// </summary>
        public bool ContainsVariable(string text) {
            int index=text.IndexOf('{');
            if(index<0)
                return false;
            if(text.IndexOf('}',index+1+1)<0)
                return false;
            return true;
        }
        /// <summary>
        /// Same test for double braces: "}}" must start at least three positions after "{{", so
        /// "{{a}}" is true and "{{}}" is false.
        /// </summary>
        public bool ContainsLiveVariable(string text) {
            int index=text.IndexOf("{{");
            if(index<0)
                return false;
            if(text.IndexOf("}}",index+3)<0)
                return false;
            return true;
        }
        public string StripLiveVariable(string text) {
            throw new Exception("Unimplemented");
        }
        /// <summary>
        /// Case-insensitive test for an "sv" prefix, so "SVTime" counts. Names shorter than two
        /// characters are never system variables.
        /// </summary>
        public bool IsSystemVariable(string variable) {
            if(variable.Length<2)
                return false;
            if(variable.Substring(0,2).ToLower().StartsWith("sv"))
                return true;
            return false;
        }
        /// <summary>
        /// Collects user variable names found inside braces, in order and with duplicates. For "Hi
        /// {Name::Bob} at {svTime}" it returns only the cleaned "Name", because the "::" suffix is
        /// cut and system variables are skipped. A brace group that holds another '{' is not added;
        /// its span is only measured so the scan resumes after it. Scanning stops at the first '{'
        /// that has no later '}'.
        /// </summary>
        public List<string> GetVariableListFromEmbedded(string embeddedText) {
            List<string> list=new List<string>();
            int startPos=embeddedText.IndexOf('{');
            if(startPos<0)
                return list;
            int endPos;
            string variable;
            int poundIndex;
            for(int pos=0;startPos>=0;pos=endPos+1,startPos=embeddedText.IndexOf('{',pos)) {
                endPos=embeddedText.IndexOf('}',startPos+1);
                if(endPos<0)
                    return list;
                variable=embeddedText.Substring(startPos+1,endPos-startPos-1);
                poundIndex=variable.IndexOf("::");
                if(poundIndex>=0)
                    variable=variable.Substring(0,poundIndex);
                // Nested braces are measured by depth, starting at 1 for the opening '{'; the
                // matching '}' is where the depth drops to 0. If it never does, endPos keeps the
                // first '}' found.
                if(variable.Contains('{')) {
                    int count=1;
                    for(int i=startPos+1;i<embeddedText.Length;i++) {
                        if(embeddedText[i]=='{')
                            count++;
                        else if(embeddedText[i]=='}')
                            count--;
                        if(count==0) {
                            endPos=i;
                            variable=embeddedText.Substring(startPos+1,endPos-startPos-1);
                            break;
                        }
                    }
                }
                else if(!IsSystemVariable(variable)) {
                    variable=CleanVariableName(variable);
                    list.Add(variable);
                }
            }
            return list;
        }
        /// <summary>
        /// Accepts an optional leading '-' followed by one or more digits. "-" alone, decimal
        /// points and a leading '+' are all rejected.
        /// </summary>
        public bool IsNumber(string text) {
            if(string.IsNullOrEmpty(text))
                return false;
            if(text[0]=='-')
                text=text.Substring(1);
            return IsPositiveNumber(text);
        }
        public bool IsPositiveNumber(string text) {
            if(string.IsNullOrEmpty(text))
                return false;
            foreach(char c in text) {
                if(!char.IsDigit(c))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Needs the '-' and at least one digit after it, so "-" and "5" are both false.
        /// </summary>
        public bool IsNegativeNumber(string text) {
            if(string.IsNullOrEmpty(text))
                return false;
            if(text.Length<2)
                return false;
            if(text[0]!='-')
                return false;
            return IsPositiveNumber(text.Substring(1));
        }
        /// <summary>
        /// Maps a system variable to an Atlas expression. A suffix after the first '@' (when it is
        /// not at position 0) names the target object, quoted, in place of thisObject:
        /// "svButtonText@Other" gives GetText("Other"). A second '@' in that suffix adds a
        /// RemoterVariable warning and drops everything from it on, so "svButtonText@Other@Far"
        /// also targets "Other".
        /// </summary>
        public string ConvertSystemVariableToExpression(string variable,TitanBoard titanBoard) {
            string ofObject="thisObject";
            int index=variable.IndexOf('@');
            if(index>0) {
                ofObject=string.Format("\"{0}\"",variable.Substring(index+1));
                variable=variable.Substring(0,index);
                int remoteIndex=ofObject.IndexOf('@');
                if(remoteIndex>0) {
                    AddWarning(WarningTypeEnum.RemoterVariable,titanBoard);
                    ofObject=ofObject.Substring(0,remoteIndex)+"\"";
                }
            }
            // Matching is case-insensitive; the original casing survives only in the default
            // return.
            string cleanVariable=variable.ToLower();
            // The text after "svrandom" is inserted verbatim (already lowercased) as the argument:
            // "svRandom10" becomes RandomNumber(10).
            if(cleanVariable.StartsWith("svrandom")) {
                string extra=cleanVariable.Substring("svrandom".Length);
                return string.Format("RandomNumber({0})", extra);
            }
            switch(cleanVariable) {
                case "svbuttontext": return string.Format("GetText({0})", ofObject);
                case "svbuttonname": return string.Format("GetName({0})", ofObject);
                case "svbuttonsymbol": return string.Format("GetSymbol({0})", ofObject);
                case "svbuttonposition": return string.Format("GetPosition({0})", ofObject);
                case "svbuttonpositionx": return string.Format("GetXpos({0})", ofObject);
                case "svbuttonpositiony": return string.Format("GetYpos({0})", ofObject);
                case "svbuttoncenter": return string.Format("NewPosition(GetXpos({0}) + GetWidth({0})/2, GetYpos({0}) + GetHeight({0})/2)", ofObject);
                case "svbuttoncenterx": return string.Format("GetXpos({0}) + GetWidth({0})/2", ofObject);
                case "svbuttoncentery": return string.Format("GetYpos({0}) + GetHeight({0})/2", ofObject);
                case "svbuttonwidth": return string.Format("GetWidth({0})", ofObject);
                case "svbuttonheight": return string.Format("GetHeight({0})", ofObject);
                case "svboardname": return "GetName(GetCurrentPage())";
                case "svsecond": return "GetSecond(Now())";
                case "svminute": return "GetMinute(Now())";
                case "svhour12":
                case "svhour": return "GetHour(Now())";
                case "svhour24": return "GetHour(Now())";
                case "svday": return "CurrentDay()";
                case "svdaynumber": return "GetDayOfWeek(Now())";
                case "svdayofmonth": return "GetDay(Now())";
                case "svmonth": return "CurrentMonth()";
                case "svmonthnumber": return "GetMonth(Now())";
                case "svyear": return "CurrentYear()";
                case "svtime": return "CurrentTime12()";
                case "svdate": return "CurrentMonth() + \" \" + GetDay(Now()) + \", \" + CurrentYear()";
                case "svtimer": return "SystemTic() * 1000";
                case "svmovable": return "GetName(dragObject)";
                case "svmovableexists": return "(dragObject != NULL)";
                case "svdestination": return "GetName(targetObject)";
                case "svdestinationexists": return "(targetObject != NULL)";
                case "svsource": return "GetName(targetObject)";
                case "svsourceexists": return "(dragObject != NULL)";
                case "svlostmovable": return "GetName(dragObject)";
                case "svlostmovableexists": return "(dragObject != NULL)";
                case "svplatformname": return "Windows";
                case "svdisplaytext": return "GetMessageWindowText()";
                case "svselectedtext": return "GetSelectedText()";
                case "svclipboardtext": return "GetClipboardText()";
                case "svboardpath": return "GetCurrentPagePath()";
                case "svmessagefile": return "GetMessageFileName()";
                case "svformattexttop": return "<@T>";
                case "svformattextcenter": return "<@C>";
                case "svformattextbottom": return "<@B>";
                case "svformattextsmart": return "<@X>";
                case "svexplodeword": return "<#>";
                // These listed names have no mapping and share the default with unknown names: a
                // SystemVariable warning is added and the name is returned in its original casing,
                // without its '@' suffix.
                case "svaccesssupportsdragging":
                case "svboardchangeindicators":
                case "svmachineboardversion":
                default:
                    AddWarning(WarningTypeEnum.SystemVariable,titanBoard);
                    return variable;
            }
        }
        /// <summary>
        /// Prefixes every double quote with '~'. The expression and action converters apply this
        /// before the text is placed inside quotes.
        /// </summary>
        public string AddAtlasEscapes(string text) {
            return text.Replace("\"","~\"");
        }
        public string ConvertReturnsToMarkup(string text) {
            return ConvertReturnsToMarkup(text,false);
        }
        // Line breaks are normalised to "\r" and each is then replaced with a paragraph tag.
        public string ConvertReturnsToMarkup(string text,bool addSpace) {
            text=text.Replace("\r\n","\r").Replace("\n","\r");
            // With addSpace each break becomes a space followed by the paragraph tag, so the words
            // on either side of the break stay separated.
            if(addSpace)
                text=text.Replace("\r"," {:p just=left indent=0 linelead=1 paralead=10}");
            else
                text=text.Replace("\r","{:p just=left indent=0 linelead=1 paralead=10}");
            return text;
        }
        // Convert Titan text returns to spaces.
        public string ConvertReturnsToSpaces(string text) {
            // CRLF is collapsed first, so a Windows line break yields one space, not two.
            text=text.Replace("\r\n","\r").Replace("\n","\r");
            text=text.Replace("\r"," ");
            return text;
        }
        /// <summary>
        /// Titan stores returns as the two characters backslash and r, which become CRLF here.
        /// Spaces before each break are then stripped. This repeats because one Replace pass
        /// removes only one space per break, so "a  \r\n" needs two passes. The result is converted
        /// in embedded mode.
        /// </summary>
        public string ConvertTitanTextToAtlasText(string titanText,TitanButton titanButton,TitanBoard titanBoard) {
            titanText=titanText.Replace("\\r","\r\n");
            while(titanText.Contains(" \r\n"))
                titanText=titanText.Replace(" \r\n","\r\n");
            return ConvertEmbeddedToEmbedded(titanText,titanButton,titanBoard);
        }

        /// <summary>
        /// Expression mode. Quotes are escaped first because literal text ends up inside "..."
        /// pieces joined with " + ".
        /// </summary>
        public string ConvertEmbeddedToExpression(string embeddedText,TitanButton titanButton,TitanBoard titanBoard) {
            return ConvertEmbeddedToX(AddAtlasEscapes(embeddedText),titanButton,titanBoard,false,false);
        }
        public string ConvertEmbeddedToEmbedded(string embeddedText,TitanButton titanButton,TitanBoard titanBoard) {
            return ConvertEmbeddedToX(embeddedText,titanButton,titanBoard,true,false);
        }
        /// <summary>
        /// When UseEmbeddedTextForActions is set, the action gets embedded markup wrapped in one
        /// pair of quotes. Otherwise it gets the same expression form as
        /// ConvertEmbeddedToExpression.
        /// </summary>
        public string ConvertEmbeddedToAction(string embeddedText,TitanButton titanButton,TitanBoard titanBoard) {
            string convertedText=ConvertEmbeddedToX(AddAtlasEscapes(embeddedText),titanButton,titanBoard,UseEmbeddedTextForActions,false);
            if(UseEmbeddedTextForActions)
                return string.Format("\"{0}\"",convertedText);
            else
                return convertedText;
        }
        /// <summary>
        /// Variable mode works like expression mode, but without quote escaping, and literal text
        /// pieces are passed through CleanVariableName.
        /// </summary>
        public string ConvertEmbeddedToVariable(string embeddedText,TitanButton titanButton,TitanBoard titanBoard) {
            return ConvertEmbeddedToX(embeddedText,titanButton,titanBoard,false,true);
        }
        /// <summary>
        /// Core converter. With useEmbedded the text is copied and each {name} becomes
        /// {:code='expr'}. Otherwise the result is an expression that joins quoted literal parts,
        /// bare numbers and converted variables with " + ". For "Hi {Name}!", expression mode gives
        /// "Hi " + Name + "!" (with Name cleaned), and embedded mode gives Hi {:code='Name'}!.
        /// isVariable only matters outside embedded mode, where it passes literal parts through
        /// CleanVariableName.
        /// </summary>
        public string ConvertEmbeddedToX(string embeddedText,TitanButton titanButton,TitanBoard titanBoard,bool useEmbedded,bool isVariable) {
            StringBuilder build=new StringBuilder(2*embeddedText.Length);
            int prevEndPos=0;
            int startPos=embeddedText.IndexOf('{');
            // Text with no '{' is returned whole. It stays as it is in embedded mode or when it is
            // a number, is cleaned in variable mode, and otherwise becomes one quoted literal.
            if(startPos<0) {
                if(useEmbedded)
                    return embeddedText;
                else {
                    if(IsNumber(embeddedText))
                        return embeddedText;
                    else {
                        if(isVariable)
                            return CleanVariableName(embeddedText);
                        else
                            return string.Format("\"{0}\"",embeddedText);
                    }
                }
            }
            int endPos;
            string variable;
            string textPart;
            int poundIndex;
            for(int pos=0;startPos>=0;pos=endPos+1,startPos=embeddedText.IndexOf('{',pos)) {
                // A '{' with no later '}' ends the scan; the remainder, brace included, is then
                // emitted as trailing literal text.
                endPos=embeddedText.IndexOf('}',startPos+1);
                if(endPos<0)
                    break;
                variable=embeddedText.Substring(startPos+1,endPos-startPos-1);
                // A "::" default value is dropped with a DefaultVariable warning, and only the
                // name before it is kept.
                poundIndex=variable.IndexOf("::");
                if(poundIndex>=0) {
                    AddWarning(WarningTypeEnum.DefaultVariable,titanBoard);
                    variable=variable.Substring(0,poundIndex);
                }
                // A nested group is measured by brace depth. If it never closes, its braces become
                // 'X' and the first '}' still ends it. If it closes, its inside is converted
                // recursively in variable mode and wrapped in braces again.
                if(variable.Contains('{')) {
                    int count=1;
                    for(int i=startPos+1;i<embeddedText.Length;i++) {
                        if(embeddedText[i]=='{')
                            count++;
                        else if(embeddedText[i]=='}')
                            count--;
                        if(count==0) {
                            endPos=i;
                            variable=embeddedText.Substring(startPos+1,endPos-startPos-1);
                            break;
                        }
                    }
                    if(count>0)
                        variable=variable.Replace('}','X').Replace('{','X');
                    else
                        variable=string.Format("{{{0}}}",ConvertEmbeddedToX(variable,titanButton,titanBoard,false,true));
                }
                else if(IsSystemVariable(variable))
                    variable=ConvertSystemVariableToExpression(variable,titanBoard);
                else
                    variable=CleanVariableName(variable);

                // first add any text that existed prior to the embedded text entity
                if(startPos>prevEndPos) {
                    // Literal text between the previous '}' and this '{' is emitted first. In
                    // expression mode the very first piece gets no leading " + ", numbers are left
                    // unquoted, and variable mode cleans the text.
                    textPart=embeddedText.Substring(prevEndPos,startPos-prevEndPos);
                    if(build.Length==0) {
                        if(useEmbedded)
                            build.Append(textPart);
                        else {
                            if(IsNumber(textPart))
                                build.Append(textPart);
                            else {
                                if(isVariable)
                                    build.AppendFormat("\"{0}\"",CleanVariableName(textPart));
                                else
                                    build.AppendFormat("\"{0}\"",textPart);
                            }
                        }
                    }
                    else {
                        if(useEmbedded)
                            build.Append(textPart);
                        else {
                            if(IsNumber(textPart))
                                build.AppendFormat(" + {0}",textPart);
                            else {
                                if(isVariable)
                                    build.AppendFormat(" + \"{0}\"",CleanVariableName(textPart));
                                else
                                    build.AppendFormat(" + \"{0}\"",textPart);
                            }
                        }
                    }
                }
                // prevEndPos and startPos are advanced here, before the variable is appended,
                // because the coercion test below needs to know whether anything follows this
                // group. The loop header then recomputes the same startPos.
                prevEndPos=endPos+1;
                startPos=embeddedText.IndexOf('{',prevEndPos);
                
                if(useEmbedded)
                    build.AppendFormat("{{:code='{0}'}}",variable);
                else if(build.Length==0) {
                    // With UseTypeCoercion, a leading variable is wrapped in ToString unless it is
                    // the entire text: "{n}" stays n, while "{n} items" gives ToString(n) + "
                    // items".
                    if(UseTypeCoercion) {
                        // Coerce to a string unless the variable is the whole text, in which
                        // case keep the bare name.
                        if(startPos<0&&embeddedText.Length==prevEndPos)
                            build.Append(variable);
                        else
                            build.AppendFormat("ToString({0})",variable);
                    } else
                        build.Append(variable);
                }
                else
                    build.AppendFormat(" + {0}",variable);
            }
            
            // Text after the last variable is appended with " + " when something precedes it. The
            // build can be empty here when the first '{' has no matching '}'.
            if(embeddedText.Length>prevEndPos) {
                textPart=embeddedText.Substring(prevEndPos);
                string joiner=build.Length>0?" + ":"";
                if(useEmbedded)
                    build.Append(textPart);
                else if(IsNumber(textPart))
                    build.AppendFormat("{0}{1}",joiner,textPart);
                else {
                    if(isVariable)
                        build.AppendFormat("{0}\"{1}\"",joiner,CleanVariableName(textPart));
                    else
                        build.AppendFormat("{0}\"{1}\"",joiner,textPart);
                }
            }
            return build.ToString();
        }
        /// <summary>
        /// Adds the lowercased target of each PopUpBoard action on the board to popupBoardPathList.
        /// Targets holding a {variable} and targets already listed are skipped, so the list keeps
        /// first-seen order without duplicates.
        /// </summary>
        public void AddPopups(TitanBoard titanBoard,List<string> popupBoardPathList) {
            List<TitanAction> popupActionList=GetSpecificActionList(titanBoard,TitanActionEnum.PopUpBoard);
            foreach(TitanAction popupAction in popupActionList) {
                string popupBoard=popupAction.GetString().ToLower();
                // Skip if text does not contain a constant (i.e. likely a variable)
                if(ContainsVariable(popupBoard))
                    continue;
                // Skip if board already in list
                if(popupBoardPathList.Contains(popupBoard))
                    continue;
                popupBoardPathList.Add(popupBoard);
            }
        }
        /// <summary>
        /// Compares file names only, ignoring folder and extension: "folder/Home.bm2" matches an
        /// entry "home". The candidate side is not lowercased, so a match relies on list entries
        /// being lowercase, as AddPopups stores them.
        /// </summary>
        public bool IsBoardPathInList(string boardPath,List<string> popupBoardPathList) {
            string shortBoardPath=(Path.GetFileNameWithoutExtension(boardPath)).ToLower();
            foreach(string candidateBoardPath in popupBoardPathList) {
                string popupBoardPath=Path.GetFileNameWithoutExtension(candidateBoardPath);
                if(shortBoardPath==popupBoardPath)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Appends every *.bm2 file under basePath to boardPathList, including subfolders when
        /// useRecursion is set. A missing folder adds nothing, and existing entries are kept
        /// without de-duplication.
        /// </summary>
        public void FillBoardPathList(string basePath,List<string> boardPathList,bool useRecursion) {
            if(!Directory.Exists(basePath))
                return;
            string[] files=Directory.GetFiles(basePath,"*.bm2",useRecursion?SearchOption.AllDirectories:SearchOption.TopDirectoryOnly); 
            if(files!=null&&files.Length>0)
                boardPathList.AddRange(files);
        }
        /// <summary>
        /// Empties the open-block stack that PushBlock, PopBlock and the other block methods share.
        /// </summary>
        public void RemoveBlocks() {
            TitanBlockList.Clear();
        }
        /// <summary>
        /// Block types form a stack whose tail is the innermost open block. Nothing is removed when
        /// the tail is Null.
        /// </summary>
        public TitanBlockEnum PopBlock() {
            TitanBlockEnum block=BlockTail;
            if(block!=TitanBlockEnum.Null)
                TitanBlockList.RemoveAt(TitanBlockList.Count-1);
            return block;
        }
        /// <summary>
        /// Opens a block by appending it as the new innermost entry.
        /// </summary>
        public void PushBlock(TitanBlockEnum blockType) {
            TitanBlockList.Add(blockType);
        }
        /// <summary>
        /// True when any open block matches, searching from the innermost outward. All matches
        /// whenever any block is open, and group targets such as AnyIf are resolved by
        /// IsBlockMatch.
        /// </summary>
        public bool InBlock(TitanBlockEnum targetBlockType) {
            if(!InAnyBlock)
                return false;
            if(targetBlockType==TitanBlockEnum.All)
                return true;
            for(int i=TitanBlockList.Count-1;i>=0;i--) {
                TitanBlockEnum currentBlockType=TitanBlockList[i];
                if(IsBlockMatch(targetBlockType,currentBlockType))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// AnyIf matches If and ElseIf, AnyConditional also matches Else, and AnyRandom matches
        /// both random kinds. Any other target needs an exact match.
        /// </summary>
        public bool IsBlockMatch(TitanBlockEnum targetBlockType,TitanBlockEnum currentBlockType) {
            if(targetBlockType==TitanBlockEnum.AnyIf) {
                if((currentBlockType==TitanBlockEnum.If)||(currentBlockType==TitanBlockEnum.ElseIf))
                    return true;
            }
            else if(targetBlockType==TitanBlockEnum.AnyConditional) {
                if((currentBlockType==TitanBlockEnum.If)||(currentBlockType==TitanBlockEnum.ElseIf)||(currentBlockType==TitanBlockEnum.Else))
                    return true;
            }
            else if(targetBlockType==TitanBlockEnum.AnyRandom) {
                if((currentBlockType==TitanBlockEnum.RandomWithOption)||(currentBlockType==TitanBlockEnum.RandomWithoutOption))
                    return true;
            }
            else {
                if(currentBlockType==targetBlockType)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Closes the innermost matching block and every block opened inside it. With
        /// [RandomWithOption, If, Else] and the target AnyRandom, it pops Else, If and
        /// RandomWithOption, leaving the stack empty. Nothing is popped when no open block matches.
        /// </summary>
        public void ClearBlock(TitanBlockEnum targetBlockType) {
            if(!InBlock(targetBlockType))
                return;
            TitanBlockEnum currentBlockType;
            do {
                currentBlockType=PopBlock();
                if(currentBlockType==TitanBlockEnum.Null)
                    return;
            } while(IsBlockMatch(targetBlockType,currentBlockType)==false&&currentBlockType!=TitanBlockEnum.Null);
        }
        /// <summary>
        /// Replaces the innermost matching entry in place, keeping its depth, and reports whether
        /// one was found. [If] with (AnyIf, Else) becomes [Else].
        /// </summary>
        public bool SwapBlock(TitanBlockEnum oldBlockType,TitanBlockEnum newBlockType) {
            for(int i=TitanBlockList.Count-1;i>=0;i--) {
                TitanBlockEnum currentBlockType=TitanBlockList[i];
                if(IsBlockMatch(oldBlockType,currentBlockType)) {
                    TitanBlockList[i]=newBlockType;
                    return true;
                }
            }
            return false;
        }
        public void ExportPageFolder(TitanBoard titanBoard) {
        }
        // Internal methods
        private void ExportBoardWithOptionalDivide(TitanBoard titanBoard,Dictionary<string,string> boardParams,float boardProgressStart,float boardProgressEnd) {
            // Without auto-divide the board is still fitted to a single sheet and snapped to it
            // when a plan exists. The resolved sheet size, or Size.Empty, is recorded before the
            // single export.
            if(!AutoDividePages || titanBoard==null) {
                if(titanBoard!=null) {
                    PaginationPlan singlePlan=BoardPaginator.FitSingleSheet(titanBoard);
                    if(singlePlan!=null)
                        SnapPageToMatchedSheet(titanBoard,singlePlan);
                    RecordResolvedSheet(singlePlan?.SheetSize??Size.Empty);
                }
                ExportPage(titanBoard);
                return;
            }
            // With auto-divide the plan picks the sheet size and grid. A plan that does not divide
            // still snaps the page to its sheet and exports once.
            PaginationPlan plan=BoardPaginator.ComputePlan(titanBoard,DivideTargetPageSize,DivideOrientation);
            LogBoardDimensions(titanBoard,plan);
            RecordResolvedSheet(plan.SheetSize);
            if(!plan.ShouldDivide) {
                SnapPageToMatchedSheet(titanBoard,plan);
                ExportPage(titanBoard);
                return;
            }

            List<TitanBoard> sheets=BoardPaginator.Split(titanBoard,plan);
            // If splitting yields no sheets, the whole board is exported as one page.
            if(sheets.Count==0) {
                ExportPage(titanBoard);
                return;
            }
            ReportDivideProgress(plan,sheets.Count);
            if(plan.OverflowTileCount>0)
                AddWarning(WarningTypeEnum.ContentClippedOnDivide,titanBoard.FullPath);

            // The board's progress range is cut into equal slices, one per sheet plus one more
            // when the undivided page is also kept. With a range of 0 to 1, three sheets and
            // KeepUndividedPage, there are four pages: sheet i gets i/4 to (i+1)/4 and the whole
            // page gets 0.75 to 1.
            int logicalPageCount=sheets.Count+(KeepUndividedPage?1:0);
            for(int i=0;i<sheets.Count;i++) {
                float sheetProgressStart=Progress.InterpolateProgress(boardProgressStart,boardProgressEnd,(float)i/(float)logicalPageCount);
                float sheetProgressEnd=Progress.InterpolateProgress(boardProgressStart,boardProgressEnd,(float)(i+1)/(float)logicalPageCount);
                // Each sheet gets its own copy of boardParams with a 1-based pageIndex and the
                // shared pageCount, so the caller's dictionary is left unchanged.
                Dictionary<string,string> sheetParams=new Dictionary<string,string>(boardParams);
                sheetParams["pageIndex"]=(i+1).ToString();
                sheetParams["pageCount"]=logicalPageCount.ToString();
                _progress.BeginBoard(sheets[i].ButtonCount,sheetParams,sheetProgressStart,
                    sheetProgressEnd,"importingBoardPage");
                _progress.ReportBoardMessage("importingBoardPage",sheetParams,0F);
                // _divideOrigin carries the tile's content offset into ExportPage. It is reset in
                // finally, together with EndBoard, so a failing sheet leaves no offset or open
                // progress board behind for later pages.
                _divideOrigin=ComputeDivideOrigin(plan.Tiles[i],plan.SheetSize,CenterDividedContent);
                try {
                    ExportPage(sheets[i]);
                } finally {
                    _divideOrigin=Point.Empty;
                    _progress.EndBoard();
                }
            }
            // The undivided board is exported last, as the final pageIndex, with _divideOrigin
            // already back at Point.Empty.
            if(KeepUndividedPage) {
                float completeStart=Progress.InterpolateProgress(boardProgressStart,boardProgressEnd,(float)sheets.Count/(float)logicalPageCount);
                Dictionary<string,string> completeParams=new Dictionary<string,string>(boardParams);
                completeParams["pageIndex"]=logicalPageCount.ToString();
                completeParams["pageCount"]=logicalPageCount.ToString();
                _progress.BeginBoard(titanBoard.ButtonCount,completeParams,completeStart,boardProgressEnd,
                    "importingBoardPage");
                _progress.ReportBoardMessage("importingBoardPage",completeParams,0F);
                try {
                    ExportPage(titanBoard);
                } finally {
                    _progress.EndBoard();
                }
            }
        }
        // Where a divided sheet's content lands on the sheet (the content offset). With centering the
        // sheet is centered on the content: the offset is the tile position recentred on the sheet.
        public static Point ComputeDivideOrigin(PaginationTile tile,Size sheetSize,bool center) {
            // Example: a tile at (1000,0) sized 800x600 on a 1056x816 sheet leaves 256 and 216
            // spare, giving origin (872,-108), so the tile sits in the middle of the sheet. On any
            // axis where the tile is at least as large as the sheet, the tile's own coordinate is
            // kept.
            Rectangle region=tile.Region;
            if(!center||sheetSize.IsEmpty)
                return region.Location;
            int extraWidth=sheetSize.Width-region.Width;
            int extraHeight=sheetSize.Height-region.Height;
            int originX=region.Left-(extraWidth>0?extraWidth/2:0);
            int originY=region.Top-(extraHeight>0?extraHeight/2:0);
            return new Point(originX,originY);
        }
        // The page's bounding box and orientation are made to match the sheet chosen by the plan.
        private static void SnapPageToMatchedSheet(TitanBoard titanBoard,PaginationPlan plan) {
            // Does nothing without a board, background button, plan or sheet size. The box keeps
            // its location and only takes the sheet's size, and IsLandscape follows the plan.
            if(titanBoard?.BackgroundButton==null||plan==null||plan.SheetSize.IsEmpty)
                return;
            Rectangle box=titanBoard.BackgroundButton.ViewBoundingBox;
            titanBoard.BackgroundButton.ViewBoundingBox=new Rectangle(box.Location,
                plan.SheetSize);
            titanBoard.IsLandscape=plan.Landscape;
        }
        private void LogBoardDimensions(TitanBoard titanBoard,PaginationPlan plan) {
            if(_logger==null)
                return;
            Rectangle box=titanBoard.BackgroundButton!=null
                ? titanBoard.BackgroundButton.ViewBoundingBox
                : Rectangle.Empty;
            // Pixels are converted at 96 per inch, so 1056 px logs as 11 in. A board with no
            // background button logs a zero-sized box.
            double widthInches=box.Width/96.0;
            double heightInches=box.Height/96.0;
            if(plan.ShouldDivide) {
                _logger.LogInformation(
                    "Auto-divide: board \"{Board}\" (v{Version}, {Orientation}, {WidthPx}x{HeightPx}px / " +
                    "{WidthIn:0.##}x{HeightIn:0.##}in) -> {Pages} page(s) on {PageSize} {PlanOrientation} " +
                    "({Rows}x{Columns} grid, {Overflow} overflowing).",
                    titanBoard.Name,titanBoard.Version,OrientationText(titanBoard.IsLandscape),
                    box.Width,box.Height,widthInches,heightInches,plan.Tiles.Count,plan.PageSizeName,
                    OrientationText(plan.Landscape),plan.Rows,plan.Columns,plan.OverflowTileCount);
            } else {
                _logger.LogInformation(
                    "Auto-divide: board \"{Board}\" (v{Version}, {Orientation}, {WidthPx}x{HeightPx}px / " +
                    "{WidthIn:0.##}x{HeightIn:0.##}in) fits a single page; no division.",
                    titanBoard.Name,titanBoard.Version,OrientationText(titanBoard.IsLandscape),
                    box.Width,box.Height,widthInches,heightInches);
            }
        }
        private static string OrientationText(bool landscape) {
            return landscape?"landscape":"portrait";
        }
        /// <summary>
        /// Posts one "dividingBoard" message carrying the page count, the grid rows and columns,
        /// and the page size name.
        /// </summary>
        private void ReportDivideProgress(PaginationPlan plan,int pageCount) {
            Dictionary<string,string> progressParams=new Dictionary<string,string> {
                {"pageCount",pageCount.ToString()},
                {"rows",plan.Rows.ToString()},
                {"columns",plan.Columns.ToString()},
                {"pageSize",plan.PageSizeName}
            };
            _progress.ReportBoardMessage("dividingBoard",progressParams,0F);
        }
        public void ExportPage(TitanBoard titanBoard) {
            // The whole page export runs under ExportPageLock. The scope is released on leaving
            // the using block, including on an early return or an exception.
            using(Lock.Scope scope=ExportPageLock.EnterScope()) {
                // The page goes into the project for the board's page folder, which is created if
                // missing. It falls back to ParentProject when there is no folder or when the
                // folder can be neither found nor added.
                string pageFolder=GetAtlasPageFolder(titanBoard);
                MpsProject pageProject=ParentProject;
                if(!string.IsNullOrEmpty(pageFolder))
                pageProject=ParentProject.GetProjectRelative(pageFolder);
                if(pageProject==null)
                pageProject=ParentProject.AddRelativeProject(pageFolder);
                if(pageProject==null)
                pageProject=ParentProject;

                CurrentAtlasPage=Page.Factory(LocalMainWindow);
                CurrentAtlasPage.PreparePageForBoardmakerImport(titanBoard.FullPath);

                string pageName=titanBoard.Name;
                // A clashing name gets a numbered suffix: "Home", then "Home 1", "Home 2" and so
                // on, with at most 999 numbered names tried.
                int i=1;
                while(pageProject.Contains(pageName)&&i<1000) {
                    pageName=string.Format("{0} {1}",titanBoard.Name,i++);
                }
                CurrentAtlasPage.Name=pageName;
                // If the page cannot be added, nothing more is converted or saved for this board.
                if(!Page.AddPage(LocalMainWindow.ProjectContext,CurrentAtlasPage,pageProject,null,false))
                    return;
                if(CurrentAtlasPage?.PageRecord!=null)
                    _importedPageRecords.Add(CurrentAtlasPage.PageRecord);

                // The new page becomes the current parent, and the current button and atom are
                // cleared, so the export methods below attach their content to this page.
                CurrentAtlasParent=CurrentAtlasPage;
                CurrentAtlasButton=null;
                CurrentAtlasAtom=null;

                // Movable/target
                AnalyzeMovableButtons(titanBoard);
                // With snapback off, the page itself is a drop target.
                if(SnapbackMethod==TitanSnapbackEnum.SnapbackOff)
                    CurrentAtlasPage.IsTarget=true;

                // Variables
                FindEmbeddedVariables(titanBoard);
                ExportLocalMacros(titanBoard);
                ExportLocalVariables(titanBoard);

                // Copy the starting Titan board button info
                CurrentAtlasPage.BoundingBox=titanBoard.BackgroundButton.ViewBoundingBox;
                EstablishButtonNames(titanBoard);

                _progress.ReportBoard("preparingPage",0.25F);

                // Implement background color
                CurrentAtlasPage.BgColor=ConvertColor(titanBoard.BackgroundButton.BodyColor);
                CurrentAtlasPage.BorderColor=Color.Transparent;
                CurrentAtlasPage.BorderWidth=0;

                // A background image is used only when UseBackgroundImages is set and a graphic is
                // found; it is stretched to fill the page.
                if(UseBackgroundImages&&HasBackgroundImage(titanBoard)) {
                    TitanItem boardGraphic=GetBackgroundGraphic(titanBoard);
                    if (boardGraphic!=null) {
                        CurrentAtlasPage.BkgImage=CreateSymbolRef(boardGraphic);
                        CurrentAtlasPage.BkgImageWrap=AtomImageWrap.Stretch;
                    }
                }

                // Check for message button existance now because it will probably be animated
                GetSpecificButton(titanBoard,TitanButtonType.Message);

                // QuickText and QuickPicture
                if(titanBoard.HasQuickMode) {
                    // Quick mode state lives in page variables that are reset to their defaults
                    // both when the page opens and when it closes. quickSource exists only for
                    // boards with QuickPicture.
                    ExportLocalVariable("quickMode","None");
                    ExportLocalVariable("quickOption","Default");
                    if(titanBoard.HasQuickPicture)
                        ExportLocalVariable("quickSource","Default");
                    ImportSimpleScript(CurrentAtlasPage,ScriptEventType.PageOpen,"quickMode = \"None\"");
                    ImportSimpleScript(CurrentAtlasPage,ScriptEventType.PageOpen,"quickOption = \"Default\"");
                    if(titanBoard.HasQuickPicture)
                        ImportSimpleScript(CurrentAtlasPage,ScriptEventType.PageOpen,"quickSource = \"Default\"");
                    ImportSimpleScript(CurrentAtlasPage,ScriptEventType.PageClose,"quickMode = \"None\"");
                    ImportSimpleScript(CurrentAtlasPage,ScriptEventType.PageClose,"quickOption = \"Default\"");
                    if(titanBoard.HasQuickPicture)
                        ImportSimpleScript(CurrentAtlasPage,ScriptEventType.PageClose,"quickSource = \"Default\"");
                    // QuickText changes are saved on page close only if every quick picture saves
                    // changes. Otherwise a QuickTextSave warning is added and no save script is
                    // attached.
                    if(HasSpecificAction(titanBoard,TitanActionEnum.QuickText)) {
                        if(AllQuickPicturesSaveChanges(titanBoard))
                            ImportSimpleScript(CurrentAtlasPage,ScriptEventType.PageClose,"SaveChanges()");
                        else
                            AddWarning(WarningTypeEnum.QuickTextSave,titanBoard);
                    }
                }
                if(titanBoard.HasPreviewDisplay) {
                    // the preview button's text is cleared when the page is highlighted.
                    ImportSimpleScript(CurrentAtlasPage,ScriptEventType.Highlighted,"if isHighLight\nSetText(\"preview_button\", \"\")\nend");
                }

                // Add actions at the background level
                if(titanBoard.BackgroundButton.HasActions) {
                    // Background-level actions, and then items, are exported before any groups,
                    // with items reporting progress at 0.35.
                    ExportButtonActions(titanBoard.BackgroundButton,titanBoard);
                }
                if(titanBoard.BackgroundButton.HasItems) {
                    _progress.ReportBoard("exportingPageItems",0.35F);
                    ExportButtonItems(titanBoard.BackgroundButton,titanBoard);
                }

                // Group; 0.45 - 0.92
                _progress.ReportBoard("exportingButtonsAndGroups",0.45F);
                // A null group exports the board's top-level buttons and groups, covering progress
                // from 0.45 to 0.92.
                ExportGroup(null,titanBoard);

                // A target page with snapback on gets a TargetAdd script that cancels the drop.
                if(CurrentAtlasPage.IsTarget&&SnapbackMethod==TitanSnapbackEnum.SnapbackOn)
                    ImportSimpleScript(CurrentAtlasPage,ScriptEventType.TargetAdd,"CancelDragDrop()\r\nRETURN");
                _progress.ReportBoard("savingPage",0.92F);
                // The converted atoms get their ids, by which the saved page's thumbnail nests them.
                CurrentAtlasPage.RecursiveValidateUniqueId();
                // The page is parented to the main window only while it saves. It is saved,
                // detached and reset, reattached and saved again, then detached and closed.
                CurrentAtlasPage.Parent=LocalMainWindow;
                CurrentAtlasPage.Save();
                CurrentAtlasPage.Parent=null;
                CurrentAtlasPage.Reset(false);
                CurrentAtlasPage.Parent=LocalMainWindow;
                CurrentAtlasPage.Save();
                CurrentAtlasPage.Parent=null;
                CurrentAtlasPage.Close();
                _progress.ReportBoard("savingPage",1.0F);
            }
        }
    }
}
