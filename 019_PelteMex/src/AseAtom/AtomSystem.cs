/*
 * Exposes static, attribute-tagged actions that scripts call to reach settings, variables,
 * dialogs, speech, files, launching, printing, date and time, and vocabulary and symbol lookup.
 * Most actions take an AtomContext and reach the running program through context.MainWindow, while
 * settings and language lookups go through the static LWDataManager. Actions that change settings,
 * touch files or query the dictionary first ask AseType.IsActionSupported and return a neutral
 * value (null, "", false or a completed task) when it says no. Overloads with fewer parameters
 * forward to fuller ones with fixed defaults, and the private helpers at the end build the symbol
 * tables and lists. Script lists and tables are indexed from 1, so every loop that reads or writes
 * them is offset to match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Brevity;
using Common.NetStandard.RubiconInterface;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Engine;
using PelteMex.AtlasCore.NetStandard;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using ProjectSys;
using PelteMex.Rubicon.Input;

namespace PelteMex.AseAtom
{
    /// <summary>
    /// Grouped under ActionCategory.System as a whole, while several methods below override the
    /// category in their own attribute (Speech, DateTime, Vocabulary).
    /// </summary>
    [ActionAttr(null, null, null, PelteMex.AseActionCommon.ActionCategory.System)]
    public class AtomSystem
    {
        // Script -> Settings

        [ActionAttr(null, "Evaluate1_DescriptionKey")]
        public static object Evaluate(AtomContext context, [ActionParam("Evaluate_expression_desc")] string expression)
        {
            // Both locals stay null and are passed as is, so Evaluate is called with no folder and
            // no variable settings supplied by this action.
            MpsFolder relativeProject = null;
            EventObjectSetting[] varSettings = null;

            return context.MainWindow.ProjectContext.Evaluate(expression, relativeProject, varSettings);
        }

        [ActionAttr(null, "GetVariable1_DescriptionKey")]
        public static object GetVariable(AtomContext context,
                                         [ActionParam("GetVariable_varName_desc")] string varName)
        {
            // Name resolution is left to ProjectContext; an unresolved name gives a null reference
            // rather than an exception, handled next.
            AseVarRef avr = context.MainWindow.ProjectContext.GetVariableRelative(varName);
            if (avr == null)
            {
                // Unknown variable names read as null instead of failing the script.
                return null;
            }
            AseVariable av = avr.Var;
            // A reference can exist without a bound variable, so this second check is needed as
            // well; only when both are present is the stored value returned.
            return (av == null) ? null : av.Value;
        }

        [ActionAttr(null, "SetVariable2_DescriptionKey")]
        public static void SetVariable(AtomContext context,
                                       [ActionParam("SetVariable_varName_desc")]string varName,
                                       [ActionParam("SetVariable_value_desc")]object value)
        {
            // No checks here: the name, null value and any error are left to SetVariableRelative.
            context.MainWindow.ProjectContext.SetVariableRelative(varName, value);
        }

        [ActionAttr(null, "GetStringSetting_DescriptionKey")]
        public static string GetStringSetting([ActionParam("GetStringSetting_settingName_desc")] string settingName)
        {
            try
            {
                // Any exception from the settings store, such as an unknown name, is turned into
                // null, so a script can't tell a missing setting from one whose value is null.
                return LWDataManager.Settings.GetString(settingName);
            }
            catch
            {
                return null;
            }
        }

        [ActionAttr(null, "SetStringSetting_DescriptionKey")]
        public static void SetStringSetting([ActionParam("SetStringSetting_settingName_desc")] string settingName,
                                            [ActionParam("SetStringSetting_value_desc")] string value)
        {
            // The setters in this group return silently when the action is not supported, leaving
            // the stored setting unchanged.
            if (!AseType.IsActionSupported(null, "SetStringSetting"))
                return;

            LWDataManager.Settings.SetString(settingName, value);
        }

        [ActionAttr(null, "GetBooleanSetting_DescriptionKey")]
        public static bool GetBooleanSetting([ActionParam("GetBooleanSetting_settingName_desc")] string settingName)
        {
            try
            {
                // Same pattern as GetStringSetting: any failure reads as false, indistinguishable
                // from a stored false.
                return LWDataManager.Settings.GetBoolean(settingName);
            }
            catch
            {
                return false;
            }
        }

        [ActionAttr(null, "SetBooleanSetting_DescriptionKey")]
        public static void SetBooleanSetting([ActionParam("SetBooleanSetting_settingName_desc")]string settingName,
                                             [ActionParam(ActionParamType.Bool, "SetBooleanSetting_value_desc")]bool value)
        {
            if (!AseType.IsActionSupported(null, "SetBooleanSetting"))
                return;

            LWDataManager.Settings.SetBoolean(settingName, value);
        }

        [ActionAttr(null, "GetNumberSetting_DescriptionKey")]
        public static double GetNumberSetting([ActionParam("GetNumberSetting_settingName_desc")] string settingName)
        {
            try
            {
                // The setting is read as an int and widened to double, so this only ever returns
                // whole numbers; any failure reads as 0.
                return LWDataManager.Settings.GetInteger(settingName);
            }
            catch
            {
                return 0;
            }
        }

        [ActionAttr(null, "SetNumberSetting_DescriptionKey")]
        public static void SetNumberSetting([ActionParam("SetNumberSetting_settingName_desc")]string settingName,
                                            [ActionParam("SetNumberSetting_value_desc")]double value)
        {
            if (!AseType.IsActionSupported(null, "SetNumberSetting"))
                return;

            // The cast truncates toward zero before storing, so 3.9 is saved as 3 and -2.7 as -2;
            // reading it back gives the truncated value.
            LWDataManager.Settings.SetInteger(settingName, (int)value);
        }

        // Script -> System

        [ActionAttr(null, "ShowMessage_DescriptionKey")]
        public static Task ShowMessage(AtomContext context, [ActionParam(ActionParamType.RichText, "ShowMessage_messageText_desc")]string messageText, [ActionParam(ActionParamType.RichText, "ShowMessage_buttonText_desc")]string buttonText)
        {
            // The task from the message box is returned so a script can await the user's dismissal
            // before continuing.
            return AtomMessageBox.Show(context.MainWindow, messageText, buttonText);
        }

        [ActionAttr(null, "ExitRunMode0_DescriptionKey")]
        public static Task ExitRunMode(AtomContext context)
        {
            // The zero-argument form exits run mode with no confirmation prompt.
            return ExitRunMode(context, false);
        }

        [ActionAttr(null, "ExitRunMode1_DescriptionKey")]
        public static Task ExitRunMode(AtomContext context, [ActionParam(ActionParamType.Bool, "ExitRunMode1_boolean")]bool confirm)
        {
            // Unwraps the context so the MainWindow overload can also be called directly by code
            // that has no AtomContext.
            return ExitRunMode(context.MainWindow, confirm);
        }

        public static async Task ExitRunMode(MainWindow mainWindow, bool confirm)
        {
            // With confirm set, the prompt is awaited first and any answer other than Yes,
            // including closing the dialog, leaves run mode active.
            if (confirm)
            {
                // The key carries an English fallback used when no translation is found;
                // ExitApplication uses the same key and text.
                string exitingPrompt = TranslationService.Instance.Translate(new TranslatableString("playMode.exitPrompt", "Are you sure you want to exit?"));
                DialogReturn userChoice = await AtomMessageBox.AskYesNo(mainWindow, exitingPrompt);
                if (userChoice != DialogReturn.Yes)
                    return;
            }

            // Only reached after a Yes or when no confirmation was asked for.
            mainWindow.AppMngr.AppUI.TryExitRun();
        }

        [ActionAttr(ActionFlags.Rubicon, "ExitApplication0_DescriptionKey")]
        public static Task ExitApplication(AtomContext context)
        {
            // The zero-argument form does ask for confirmation (confirm true) and passes
            // alwaysExit false, unlike the zero-argument ExitRunMode.
            return ExitApplication(context, true, false);
        }

        [ActionAttr(null, "ExitApplication1_DescriptionKey")]
        public static Task ExitApplication(AtomContext context,
                                           [ActionParam(ActionParamType.Bool, "ExitApplication1_boolean1")]bool confirm,
                                           [ActionParam(ActionParamType.Bool, "ExitApplication1_boolean2")]bool alwaysExit)
        {
            // Forwards both flags unchanged to the MainWindow overload.
            return ExitApplication(context.MainWindow, confirm, alwaysExit);
        }

        public static async Task ExitApplication(MainWindow mainWindow, bool confirm, bool alwaysExit)
        {
            // Mirrors ExitRunMode: a non-Yes answer returns without exiting.
            if (confirm)
            {
                string exitingPrompt = TranslationService.Instance.Translate(new TranslatableString("playMode.exitPrompt", "Are you sure you want to exit?"));

                DialogReturn userChoice = await AtomMessageBox.AskYesNo(mainWindow, exitingPrompt);
                if (userChoice != DialogReturn.Yes)
                    return;
            }

            // alwaysExit is passed straight to ExitApp; this method attaches no other meaning to
            // it.
            mainWindow.AppMngr.AppUI.ExitApp(alwaysExit);
        }

        [ActionAttr(null, "GetNumber_DescriptionKey")]
        public static async Task<int> GetNumber(AtomContext context, int startingValue = 0, int min = 0, int max = Int32.MaxValue)
        {
            // The picker is obtained per call from the app manager and must be initialized before
            // it is shown.
            INumberPicker np = context.MainWindow.AppMngr.GetSystemDialog<INumberPicker>(context.MainWindow);
            // Defaults give a starting value of 0 and a range of 0 to Int32.MaxValue when a script
            // omits them.
            np.InitializeDialog(startingValue, min, max);

            DialogReturn result = await np.ShowDlg();

            // Only an Ok result returns the picked number; every other result returns 0, so a
            // cancel reads the same as picking 0.
            if (result == DialogReturn.Ok)
                return np.IntResult;

            return 0;
        }

        [ActionAttr(null, "AskForString_DescriptionKey")]
        public static async Task<string> AskForString(AtomContext context, [ActionParam(ActionParamType.RichText, "AskForString_prompt_desc")] string prompt)
        {
            // A null prompt is replaced by a fixed English label; an empty string is kept as
            // given.
            if (prompt == null)
            {
                prompt = "Enter Text";
            }

            // The keyboard starts with an empty string, and the awaited result is returned as is.
            return await context.MainWindow.KeyboardManager.GetStringWithSysKeyboard(prompt, "", false);
        }

        [ActionAttr(null, "RefreshAllVariables_DescriptionKey")]
        public static void RefreshAllVariables(AtomContext context)
        {
            // Delegates entirely to MainWindow.RecomputeEmbeddedCode; no variable is named or
            // checked here.
            context.MainWindow.RecomputeEmbeddedCode();
        }

        [ActionAttr(null, "AddVariable_DescriptionKey")]
        public static void AddVariable(AtomContext context, [ActionParam(ActionParamType.PlainText, "AddVariable_var_name")] string varName, [ActionParam(ActionParamType.PlainText, "AddVariable_var_path")] string varPath, [ActionParam(ActionParamType.Bool, "AddVariable_is_persistent")] bool isPersistent)
        {
            // Both name and path are required; a null for either silently adds nothing.
            if (varName == null || varPath == null)
                return;

            // The path locates the project that will own the variable; if it does not resolve,
            // nothing is added.
            MpsProject containingProject = context.MainWindow.ProjectContext.GetProjectRelative(varPath);
            if (containingProject == null)
                return;

            // Every variable added here carries the Setup flag; SaveToProject is added on top only
            // when isPersistent is true.
            MpsVarFlags scriptedFlags = MpsVarFlags.Setup;
            if (isPersistent)
                scriptedFlags |= MpsVarFlags.SaveToProject;

            // The initial value is a new AseSingleVar constructed with "text", shared by nothing
            // else.
            AseSingleVar emptyString = new AseSingleVar("text");
            MpsVariable newVariable = new MpsVariable(varName, emptyString, scriptedFlags);
            // Adding goes straight into the owning project's VariableStore; duplicate names are
            // left to AddVariable.
            containingProject.VariableStore.AddVariable(newVariable);
        }

        [ActionAttr(null, "SetInitialValue_DescriptionKey")]
        public static void SetInitialValue(AtomContext context, [ActionParam(ActionParamType.PlainText, "SetInitialValue_var_name")] string varName, [ActionParam(ActionParamType.Expression, "SetInitialValue_value")] object value)
        {
            // Only a null name is rejected; the value, which may be null, is passed through
            // unchecked.
            if (varName == null)
                return;

            context.MainWindow.ProjectContext.SetVariableInitRelative(varName, value);
        }

        // Script -> Speech

        [ActionAttr(ActionFlags.Rubicon, "SpeakText1_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Speech)]
        public static void SpeakText(AtomContext context,
                                     [ActionParam(ActionParamType.RichText, "SpeakText1_text_desc")] string text)
        {
            // The one-text form speaks without blocking the script.
            SpeakText(context, text, false);
        }

        [ActionAttr(ActionFlags.Rubicon, "SpeakText2_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Speech)]
        public static void SpeakText(AtomContext context,
                                     [ActionParam(ActionParamType.RichText, "SpeakText2_text_desc")] string text,
                                     [ActionParam(ActionParamType.Bool, "SpeakText2_wait_desc")] bool wait)
        {
            // StartWait is called before speech starts, so the EndWait that the finish callback
            // calls always follows it.
            if (wait)
                context.StartWait();

            // No callback is passed when not waiting, so nothing ends a wait that was never
            // started.
            context.MainWindow.SoundManager.SpeakText(context.MainWindow.MediaManager, text,
                (wait) ? new SoundFinishedCallback(context.EndWait) : null);
        }

        [ActionAttr(ActionFlags.Rubicon, "StopAllSound_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Speech)]
        public static void StopAllSound(AtomContext context)
        {
            // Stops every sound on the SoundManager, not only speech started by these actions.
            context.MainWindow.SoundManager.HaltAllSounds();
        }

        [ActionAttr(null, "GetVoice_DescriptionKey")]
        public static string GetVoice(AtomContext context)
        {
            // Unlike GetStringSetting there is no try/catch here, so an error from the settings
            // store reaches the caller.
            return LWDataManager.Settings.GetString("SpeechVoice");
        }

        [ActionAttr(null, "SetVoice_DescriptionKey")]
        public static void SetVoice(AtomContext context,
                                    [ActionParam("SetVoice_value_desc")] string value)
        {
            if (!AseType.IsActionSupported(null, "SetVoice"))
                return;

            // The voice is both saved to the settings and applied to the live SoundManager, so the
            // change is used immediately and also kept.
            LWDataManager.Settings.SetString("SpeechVoice", value);
            context.MainWindow.SoundManager.TTSVoice = value;
        }

        [ActionAttr(null, "GetAccessMethod_DescriptionKey")]
        public static string GetAccessMethod(AtomContext context)
        {
            // The cached input method type is turned into its display name by
            // InputMethod.InputMethodName.
            return InputMethod.InputMethodName(context.MainWindow.AppMngr.SettingsCache.InputMethodType);
        }

        [ActionAttr(null, "SetAccessMethod_DescriptionKey")]
        public static void SetAccessMethod(AtomContext context, [ActionParam("SetAccessMethod_value_desc")] string value)
        {
            if (!AseType.IsActionSupported(null, "SetAccessMethod"))
                return;

            // The name is converted to a type and stored in the settings cache first, because the
            // next line reads it back from there.
            context.MainWindow.AppMngr.SettingsCache.InputMethodType = InputMethod.InputMethodFromName(value);
            // Copying the cached type to the current window applies the new access method at once,
            // not only for later windows.
            context.MainWindow.AppMngr.AppUI.CurrentWindow.InputType = context.MainWindow.AppMngr.SettingsCache.InputMethodType;
        }

        // Script -> Text Input

        [ActionAttr(null, "LoadTextFromFile_DescriptionKey")]
        public static string LoadTextFromFile([ActionParam(ActionParamType.FilePicker, "LoadTextFromFile_file_desc")] string file)
        {
            // Returns "" rather than null when unsupported, matching ExtractTextFromFile's result
            // for a failed read.
            if (!AseType.IsActionSupported(null, "LoadTextFromFile"))
                return "";

            return ExtractTextFromFile(file);
        }

        [ActionAttr(null, "WriteTextToFile_DescriptionKey")]
        public static void WriteTextToFile([ActionParam(ActionParamType.FileSaver, "WriteTextToFile_file_desc")] string file, [ActionParam("WriteTextToFile_text_desc")] string text, [ActionParam(ActionParamType.Bool, "WriteTextToFile_append_desc")] bool append)
        {
            if (!AseType.IsActionSupported(null, "WriteTextToFile"))
                return;

            try
            {
                // Only paths the extension manager classes as text files are written; any other
                // path returns without touching the disk.
                if (!FileExtensionManager.IsFileType(FileType.Text, file))
                {
                    return;
                }

                FileStream f;

                // A missing file is created; an existing one is opened for write in the mode
                // chosen below.
                if (!File.Exists(file))
                {
                    // create
                    f = File.Open(file, FileMode.Create, FileAccess.Write);
                }
                else
                {
                    // append or overwrite existing file
                    FileMode fileMode;

                    // Truncate empties the existing file before writing, while Append keeps its
                    // contents and writes after them.
                    fileMode = (append) ? FileMode.Append : FileMode.Truncate;
                    f = File.Open(file, fileMode, FileAccess.Write);
                }

                using (StreamWriter sw = new StreamWriter(f))
                {
                    // Turns typed escape sequences into real CRLF line breaks: the literal four
                    // characters backslash r backslash n must be replaced first, because replacing
                    // backslash n first would leave a stray literal backslash r before each new
                    // break. For example a text of a\nb is written as a, CRLF, b.
                    text = text.Replace(@"\r\n", "\r\n").Replace(@"\n", "\r\n");
                    // Disposing the writer at the end of the using block also closes the
                    // FileStream opened above.
                    sw.Write(text);
                }
            }
            catch
            {
                // ignore all errors
            }
        }

        /// <summary>
        /// Shared reader for LoadTextFromFile; every failure case gives "" so callers need no null
        /// check.
        /// </summary>
        private static string ExtractTextFromFile(string file)
        {
            string fileText = "";

            // Only text files are read
            if (!FileExtensionManager.IsFileType(FileType.Text, file))
            {
                return fileText;
            }

            try
            {
                // ReadAllText still honours a byte order mark if present; Encoding.Default is used
                // only when none is found.
                fileText = File.ReadAllText(file, Encoding.Default);
            }
            catch
            {
                // Any read error, such as a missing or locked file, is mapped to "".
                fileText = "";
            }

            return fileText;
        }

        [ActionAttr(null, "ResetPrediction_DescriptionKey")]
        public static void ResetPrediction(AtomContext context)
        {
            // Delegates entirely to MainWindow.ResetPrediction.
            context.MainWindow.ResetPrediction();
        }

        [ActionAttr(ActionFlags.Rubicon, "Sleep_DescriptionKey")]
        public static void Sleep(AtomContext context,
            [ActionParam("Sleep_seconds_desc")] double seconds)
        {
            // Negative durations are clamped to zero so the conversion never receives a negative
            // number of seconds.
            if (seconds < 0)
                seconds = 0;

            // Seconds are converted by EngineFuncs.DoubleToMsec and the wait is handed to the
            // context rather than blocking the thread here.
            context.Sleep(EngineFuncs.DoubleToMsec(seconds));
        }

        [ActionAttr(null, "CancelDragDrop_DescriptionKey")]
        public static void CancelDragDrop(AtomContext context)
        {
            // The pending drag is cancelled before the input method is reset.
            context.MainWindow.MainWindowHost.CancelLastDragDrop();
            context.MainWindow.MainWindowHost.ResetInputMethod();
        }

        // Script -> Date and Time

        [ActionAttr(null, "CurrentDay_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.DateTime)]
        public static string CurrentDay()
        {
            return DateAndTime.Day;
        }

        [ActionAttr(null, "CurrentDate_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.DateTime)]
        public static string CurrentDate()
        {
            return DateAndTime.Date;
        }

        [ActionAttr(null, "CurrentMonth_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.DateTime)]
        public static string CurrentMonth()
        {
            return DateAndTime.Month;
        }

        [ActionAttr(null, "CurrentYear_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.DateTime)]
        public static string CurrentYear()
        {
            // Year is converted with ToString, so the result uses the current culture's number
            // formatting.
            return DateAndTime.Year.ToString();
        }

        [ActionAttr(null, "CurrentTime12_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.DateTime)]
        public static string CurrentTime12()
        {
            // Hour and minute are read as two separate properties, so a call made exactly as the
            // minute rolls over could mix values from two different readings.
            int hour = DateAndTime.Hour;
            int minute = DateAndTime.Minute;
            // Midnight hour 0 is shown as 12, hours 13 to 23 lose 12, and hours 1 to 12 stay as
            // they are; no AM or PM marker is added. For example 0:07 gives "12:07" and 15:30
            // gives "3:30".
            if (hour == 0)
            {
                hour = 12;
            }
            if (hour > 12)
            {
                hour = hour - 12;
            }
            // D2 pads the minute to two digits, so minute 5 becomes "05", while the hour is not
            // padded.
            return hour.ToString() + ":" + minute.ToString("D2");
        }

        [ActionAttr(null, "CurrentTime24_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.DateTime)]
        public static string CurrentTime24()
        {
            int hour = DateAndTime.Hour;
            int minute = DateAndTime.Minute;
            // Hours run 0 to 23 unpadded, so 9:05 is "9:05" and 21:05 is "21:05".
            return hour.ToString() + ":" + minute.ToString("D2");
        }

        [ActionAttr(null, "TransformWord_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static string TransformWord([ActionParam("TransformWord_word_desc")] string word, [ActionParam(ActionParamType.Morph, "TransformWord_targetPOS_desc")] string targetPOS)
        {
            if (!AseType.IsActionSupported(null, "TransformWord"))
                return String.Empty;

            // An empty word or no active lemma data returns "" without a lookup.
            if (string.IsNullOrEmpty(word) || LWDataManager.ActiveLemmaBoss == null)
            {
                return string.Empty;
            }
            // The single-word inflection is tried first; only if it fails and the input contains a
            // space is the phrase form tried, so "run" never reaches the phrase lookup.
            string text = LWDataManager.ActiveLemmaBoss.GetInflectedWord(word, targetPOS);
            if (text == null && word.Contains(' '))
            {
                text = LWDataManager.ActiveLemmaBoss.GetInflectedWordPhrase(word, targetPOS);
            }
            // A failed lookup gives "" rather than null, so scripts always receive a string.
            if (text == null)
            {
                text = string.Empty;
            }
            return text;
        }

        [ActionAttr(null, "IsPartOfSpeech_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static bool IsPartOfSpeech([ActionParam("IsPartOfSpeech_word_desc")] string word, [ActionParam(ActionParamType.Enum, "IsPartOfSpeech_pos_desc")] PartOfSpeech pos)
        {
            if (!AseType.IsActionSupported(null, "IsPartOfSpeech"))
                return false;

            // Unlike the other vocabulary actions, word is passed on without a null or empty
            // check.
            return LWDataManager.WordMatchesPOSLiteral(word, pos);
        }

        [ActionAttr(null, "IsWordInDictionary_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static bool IsWordInDictionary([ActionParam("IsWordInDictionary_word_desc")] string word)
        {
            if (!AseType.IsActionSupported(null, "IsWordInDictionary"))
                return false;

            if (string.IsNullOrEmpty(word) || LWDataManager.ActiveLemmaBoss == null)
                return false;

            // The word is first checked exactly as written, for any part of speech.
            bool isKnownWord = LWDataManager.ActiveLemmaBoss.IsKnownWord(word, PartOfSpeech.All);
            if (!isKnownWord)
            {
                // A capitalised word such as "Apple" that is unknown as written gets a second try
                // as "apple"; an already lowercase unknown word stops at the next check without a
                // second lookup.
                string lowercaseWord = word.ToLower();

                // if the lowercase version of the word is the same as the original, 
                // then the word should already officially be in the dictionary.
                // Since IsKnownWord already returns False for this case,
                // we don't need to check any further.
                if (string.CompareOrdinal(lowercaseWord, word) == 0)
                    return false;

                isKnownWord = LWDataManager.ActiveLemmaBoss.IsKnownWord(lowercaseWord, PartOfSpeech.All);
            }
            return isKnownWord;
        }

        [ActionAttr(null, "WordsFromTag_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static AseListVar WordsFromTag([ActionParam("WordsFromTag_tag_desc")] string tag)
        {
            if (!AseType.IsActionSupported(null, "WordsFromTag"))
                return null;

            // The empty list created here is replaced by the next line's result.
            List<Parteme> parteme_list = new List<Parteme>();
            parteme_list = LWDataManager.LanguageManager.GetPartemeListFromTag(tag);

            List<string> word_list = new List<string>();
            foreach (Parteme parteme in parteme_list)
            {
                // Several partemes can share a lemma; Contains keeps only the first, so each lemma
                // appears once.
                if (!word_list.Contains(parteme.Lemma))
                {
                    word_list.Add(parteme.Lemma);
                }
            }
            // Sorted with the default string comparer for the current culture, so the order
            // doesn't depend on the order of the partemes.
            word_list.Sort();

            return new AseListVar(word_list);
        }

        [ActionAttr(null, "SymbolateText2_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static AseTableVar SymbolateText(AtomContext context, [ActionParam("SymbolateText2_text_desc")]string text, [ActionParam(ActionParamType.Enum, "SymbolateText2_symbolateType_desc")]SymbolateWordType symbolateType)
        {
            if (!AseType.IsActionSupported(null, "SymbolateText"))
                return null;

            // Empty text and an empty result both return null rather than an empty table.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Passing null for the word list is what separates this overload from the one that
            // takes symbolateWords.
            List<SymbolatedTextPair> results = MessageWindow.GetSymbolatedText(text, symbolateType, null, context.MainWindow);
            if (results == null || results.Count == 0)
            {
                return null;
            }

            // Columns are added in the same order the row values are added below: word, symbol,
            // part of speech.
            AseTableVar resultTable = new AseTableVar();
            resultTable.AddColumn("word");
            resultTable.AddColumn("symbol");
            resultTable.AddColumn("part of speech");

            foreach (SymbolatedTextPair pair in results)
            {
                List<string> rowStrings = new List<string>(3);
                // A null word becomes "" so every row has a string in the word column; the symbol
                // ID is added as is.
                rowStrings.Add((pair.Word == null) ? "" : pair.Word);
                rowStrings.Add(pair.SymbolID);
                rowStrings.Add(PartOfSpeechFromPair(pair));

                // Each pair becomes one row, so the table has as many rows as results, in result
                // order.
                resultTable.AddRow(null, rowStrings);
            }

            return resultTable;
        }


        [ActionAttr(null, "SymbolateText3_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static AseTableVar SymbolateText(AtomContext context, [ActionParam("SymbolateText3_text_desc")]string text, [ActionParam(ActionParamType.Enum, "SymbolateText3_symTypesymbolateType_desc")]SymbolateWordType symbolateType, [ActionParam("SymbolateText3_symbolateWords_desc")]AseListVar symbolateWords)
        {
            if (!AseType.IsActionSupported(null, "SymbolateText"))
                return null;

            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // A null script list stays null after conversion, so this overload then behaves like
            // the two-argument one.
            List<string> symbolateWordStrings = AseStringListToStringList(symbolateWords);
            List<SymbolatedTextPair> results = MessageWindow.GetSymbolatedText(text, symbolateType, symbolateWordStrings, context.MainWindow);
            if (results == null || results.Count == 0)
            {
                return null;
            }

            AseTableVar resultTable = new AseTableVar();
            resultTable.AddColumn("word");
            resultTable.AddColumn("symbol");
            resultTable.AddColumn("part of speech");

            foreach (SymbolatedTextPair pair in results)
            {
                List<string> rowStrings = new List<string>(3);
                rowStrings.Add((pair.Word == null) ? "" : pair.Word);
                rowStrings.Add(pair.SymbolID);
                rowStrings.Add(PartOfSpeechFromPair(pair));

                resultTable.AddRow(null, rowStrings);
            }

            return resultTable;
        }


        [ActionAttr(null, "ClearSymbolateOverrides_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static void ClearSymbolateOverrides()
        {
            // The null-conditional makes this a no-op when no symbolate preferences are active.
            LWDataManager.EffectiveSymbolatePrefs?.ClearOverrides();
        }

        [ActionAttr(null, "SetSymbolateOverrides_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static void SetSymbolateOverrides([ActionParam("SetSymbolateOverrides_overrides_desc")]AseTableVar overrides)
        {
            // Existing overrides are cleared first, so the table replaces the previous set instead
            // of merging with it.
            LWDataManager.EffectiveSymbolatePrefs?.ClearOverrides();

            // Table rows are numbered from 1, so the loop runs from 1 to Count inclusive.
            for (int row = 1; row <= overrides.Count; ++row)
            {
                AseListVar pairRow = overrides.GetRow(row);
                if (pairRow != null)
                {
                    // Column 1 holds the word and column 2 the symbol ID; a cell that is not a
                    // string reads as null.
                    string word = pairRow.GetElement(1) as string;
                    string symbolID = pairRow.GetElement(2) as string;
                    // Rows with an empty or missing word are skipped.
                    if (!string.IsNullOrEmpty(word))
                    {
                        // it's okay if symbolID is null. That forces no symbolation.
                        LWDataManager.EffectiveSymbolatePrefs?.AddOverride(word, symbolID);
                    }
                }
            }
        }

        // Script -> Launching

        [ActionAttr(ActionFlags.Rubicon, "LaunchWebSite_DescriptionKey")]
        public static void LaunchWebSite([ActionParam(ActionParamType.RichText, "LaunchWebSite_webAddress_desc")] string webAddress)
        {
            // The address is passed through TextContent.MakeASCIIViewableText and then launched as
            // a URL; LaunchWebSite is the only caller that sets isUrl.
            Launch(TextContent.MakeASCIIViewableText(webAddress), null, true);
        }

        [ActionAttr(ActionFlags.Rubicon, "LaunchFile1_DescriptionKey")]
        public static void LaunchFile([ActionParam(ActionParamType.FilePicker, "LaunchFile1_fileName_desc")] string fileName)
        {
            // The one-argument forms pass null arguments; both LaunchFile and LaunchApplication go
            // through the same non-URL path.
            Launch(fileName, null);
        }

        [ActionAttr(null, "LaunchFile2_DescriptionKey")]
        public static void LaunchFile([ActionParam(ActionParamType.FilePicker, "LaunchFile2_fileName_desc")] string fileName, [ActionParam("LaunchFile2_arguments_desc")] string arguments)
        {
            Launch(fileName, arguments);
        }

        [ActionAttr(ActionFlags.Rubicon, "LaunchApplication1_DescriptionKey")]
        public static void LaunchApplication([ActionParam(ActionParamType.ExeFilePicker, "LaunchApplication1_applicationName_desc")] string applicationName)
        {
            Launch(applicationName, null);
        }

        [ActionAttr(null, "LaunchApplication2_DescriptionKey")]
        public static void LaunchApplication([ActionParam(ActionParamType.ExeFilePicker, "LaunchApplication2_applicationName_desc")] string applicationName, [ActionParam("LaunchApplication2_arguments_desc")] string arguments)
        {
            Launch(applicationName, arguments);
        }

        /// <summary>
        /// Launch an application, web site, or open a file.
        /// </summary>
        private static void Launch(string name, string arguments, bool isUrl = false)
        {
            // A null or empty name launches nothing.
            if (string.IsNullOrEmpty(name))
                return;

            if (isUrl)
            {
                // URLs go to LaunchUrl; any arguments are not used on this path.
                LauncherServiceProvider.Instance.LaunchUrl(name);
                return;
            }

            // Files and applications both use LaunchApplication, with the arguments string passed
            // as given.
            LauncherServiceProvider.Instance.LaunchApplication(name, arguments);
        }

        // Script -> Printing

        [ActionAttr(null, "PrintProject0_DescriptionKey")]
        public static Task PrintProject(AtomContext context)
        {
            // Returns a completed task rather than null so that an awaiting caller finishes
            // normally when printing is not supported or there is no window.
            if (!AseType.IsActionSupported(null, "PrintProject"))
                return Task.CompletedTask;

            MainWindow window = context.MainWindow;
            if (window == null)
                return Task.CompletedTask;

            // A new printer is created per call and prints the root project, not the current page,
            // with PrintType.Scale.
            return ScriptAtomPrinterFactory.Create().PrintProject(context, window.AppMngr, window.ProjectContext.RootProject, PrintType.Scale, true);
        }

        // Script -> Vocabulary

        [ActionAttr(null, "LoadWordList_DescriptionKey")]
        public static AseListVar LoadWordList([ActionParam("LoadWordList_fileName_desc")] string fileName)
        {
            if (!AseType.IsActionSupported(null, "LoadWordList"))
                return null;

            // A missing file gives null, which a script can tell apart from an empty file, which
            // gives an empty list.
            if (File.Exists(fileName) == false)
            {
                return null;
            }

            List<string> list = new List<string>();

            try
            {
                // The true argument lets the reader detect the encoding from a byte order mark, so
                // files written by SaveWordList read back correctly.
                using (StreamReader sr = new StreamReader(fileName, true))
                {
                    string word;
                    while ((word = sr.ReadLine()) != null)
                    {
                        // Each line is trimmed but blank lines are kept as empty strings, so a
                        // file with a blank line yields an empty element.
                        list.Add(word.Trim());
                    }

                    return new AseListVar(list);
                }
            }
            catch (IOException)
            {
                // Only IOException is mapped to null; other exceptions go to the caller.
                return null;
            }
        }

        [ActionAttr(null, "SaveWordList_DescriptionKey")]
        public static void SaveWordList([ActionParam("SaveWordList_filename_desc")] string filename, [ActionParam("SaveWordList_words_desc")] AseListVar words)
        {
            if (!AseType.IsActionSupported(null, "SaveWordList"))
                return;

            // Will overwrite an existing file or create a new one.
            try
            {
                // The false argument overwrites any existing file; Encoding.Unicode writes UTF-16
                // with a byte order mark.
                using (StreamWriter sw = new StreamWriter(filename, false, Encoding.Unicode))
                {
                    if (sw == null)
                    {
                        return;
                    }

                    // The loop is 0-based while script lists are 1-based, hence the index + 1 when
                    // reading.
                    for (int index = 0; index < words.Count; index++)
                    {
                        // put each item on its own line
                        string word = words.GetElement(index + 1) as string;
                        // Elements that are not strings are skipped, so the file can have fewer
                        // lines than the list has elements.
                        if (word != null)
                        {
                            sw.WriteLine(word);
                        }
                    }
                }
            }
            catch (IOException)
            {
                return;
            }
        }

        /// <summary>
        /// Finds a part of speech for one symbolated word by trying sources in order: the sense's
        /// default active lexeme, then that of its linked sense, then the symbol's best lexeme for
        /// the word in the active language. If none gives a part of speech, the most frequent
        /// inexact parteme for the word decides.
        /// </summary>
        static string PartOfSpeechFromPair(SymbolatedTextPair pair)
        {
            PartOfSpeech pos = PartOfSpeech.Unknown;
            // Pairs without a symbol reference or ID skip straight to the parteme fallback.
            if (pair.SymbolRef != null && !string.IsNullOrEmpty(pair.SymbolID))
            {
                Lexeme lexeme = null;
                Sense sense = pair.SymbolRef.GetSense();
                if (sense != null)
                {
                    lexeme = sense.DefaultActiveLexeme;
                    if (lexeme == null)
                    {
                        // Only consulted when the sense itself has no default active lexeme.
                        Sense link = sense.GetLinkedToken(TagRelationEnum.Unknown) as Sense;
                        if (link != null)
                        {
                            lexeme = link.DefaultActiveLexeme;
                        }
                    }
                }
                if (lexeme == null)
                {
                    Symbol symbol = pair.SymbolRef.GetSymbol();
                    if (symbol != null)
                    {
                        lexeme = symbol.GetBestLexeme(pair.Word, LWDataManager.ActiveLanguage);
                    }
                }
                if (lexeme != null)
                {
                    pos = lexeme.ParentParteme.POS;
                }
            }
            // Also reached when a lexeme was found but its part of speech is Unknown.
            if (pos == PartOfSpeech.Unknown && LWDataManager.ActiveLemmaBoss != null)
            {
                List<Parteme> partemes = LWDataManager.ActiveLemmaBoss.GetInexactPartemeList(pair.Word);
                if (partemes != null && partemes.Count > 0)
                {
                    // The comparer sorts by descending Frequency, so with frequencies 5 and 9 the
                    // parteme with 9 comes first and supplies the part of speech.
                    partemes.Sort(delegate (Parteme parteme1, Parteme parteme2)
                    {
                        return parteme2.Frequency - parteme1.Frequency;
                    });
                    pos = partemes[0].POS;
                }
            }
            return StringFromPOS(pos);
        }

        static string StringFromPOS(PartOfSpeech pos)
        {
            string posStr = pos.ToString();
            // This is here because PartOfSpeech.ToString() may return
            // a string that contains the same POS repeated a couple
            // of times, each time in a longer form. (e.g.,
            // "prepositional, preposition, prep") The repeats are
            // aliases, and we just want to return the shortest form.
            string[] posParts = posStr.Split(',');
            if (posParts.Length == 0)
            {
                return posStr;
            }
            // Only the first comma-separated part is kept, with surrounding spaces trimmed.
            return posParts[0].Trim();
        }

        /// <summary>
        /// Converts a script list into a plain list; a null input gives null rather than an empty
        /// list, which callers pass straight on.
        /// </summary>
        static List<string> AseStringListToStringList(AseListVar aseList)
        {
            List<string> list = null;

            if (aseList != null)
            {
                list = new List<string>();

                // Script lists are 1-based, so indices run from 1 to Count inclusive.
                for (int index = 1; index <= aseList.Count; ++index)
                {
                    string name = aseList.GetElement(index) as string;

                    // Non-string and empty elements are dropped, so the result can be shorter than
                    // the input.
                    if (!string.IsNullOrEmpty(name))
                    {
                        list.Add(name);
                    }
                }
            }

            return list;
        }

        [ActionAttr(null, "SymbolsForWord1_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static AseListVar SymbolsForWord([ActionParam("SymbolsForWord1_label_desc")] string label)
        {
            if (!AseType.IsActionSupported(null, "SymbolsForWord"))
                return null;

            // The one-argument form uses an exact match and no library filter.
            return SymbolsForWord(label, true, null);
        }

        [ActionAttr(null, "SymbolsForWord2_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static AseListVar SymbolsForWord([ActionParam("SymbolsForWord2_label_desc")] string label, [ActionParam("SymbolsForWord2_exactMatch_desc")] bool exactMatch)
        {
            if (!AseType.IsActionSupported(null, "SymbolsForWord"))
                return null;

            return SymbolsForWord(label, exactMatch, null);
        }

        [ActionAttr(null, "SymbolsForWord3_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static AseListVar SymbolsForWord([ActionParam("SymbolsForWord3_label_desc")] string label, [ActionParam("SymbolsForWord3_exactMatch_desc")] bool exactMatch, [ActionParam("SymbolsForWord3_library_desc")] string library)
        {
            if (!AseType.IsActionSupported(null, "SymbolsForWord"))
                return null;

            // The three-argument form does the lookup; the shorter forms repeat the support check
            // before forwarding here.
            List<SymbolReference> refList = LWDataManager.LanguageManager.GetSymbolRefListFromExactLabel(label, exactMatch, library);
            // No matches gives null, not an empty list.
            if (refList == null || refList.Count == 0)
                return null;

            List<string> idList = new List<string>();
            foreach (SymbolReference symRef in refList)
            {
                // Duplicate identifiers are removed while keeping first-seen order; the list is
                // not sorted.
                if (!idList.Contains(symRef.Identifier))
                    idList.Add(symRef.Identifier);
            }

            return new AseListVar(idList);
        }

        [ActionAttr(null, "SymbolsFromTag1_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static AseListVar SymbolsFromTag([ActionParam("SymbolsFromTag1_tag_desc")] string tag)
        {
            if (!AseType.IsActionSupported(null, "SymbolsFromTag"))
                return null;

            // A null library is passed through to the lookup.
            return SymbolsFromTag(tag, null);
        }

        [ActionAttr(null, "SymbolsFromTag2_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static AseListVar SymbolsFromTag([ActionParam("SymbolsFromTag2_tag_desc")] string tag, [ActionParam("SymbolsFromTag2_library_desc")] string library)
        {
            if (!AseType.IsActionSupported(null, "SymbolsFromTag"))
                return null;

            List<Symbol> symList = LWDataManager.LanguageManager.GetSymbolListFromTag(tag, library);
            if (symList == null || symList.Count == 0)
                return null;

            var idList = new List<string>();
            foreach (Symbol sym in symList)
            {
                // Each identifier gets a SYM: prefix here, unlike SymbolsForWord, which returns
                // identifiers as stored.
                string id = $"SYM:{sym.Identifier}";
                // Duplicates are checked after prefixing, keeping first-seen order.
                if (!idList.Contains(id))
                    idList.Add(id);
            }

            return new AseListVar(idList);
        }

        [ActionAttr(null, "BestSymbolForWord_DescriptionKey", PelteMex.AseActionCommon.ActionCategory.Vocabulary)]
        public static string BestSymbolForWord(AtomContext context,
            [ActionParam("BestSymbolForWord_word_desc")] string word)
        {
            // The lookup is passed the window's MediaManager; an empty or unknown word gives null
            // here, not an exception.
            SymbolReference symRef = LWDataManager.GetBestSymbolRef(word, context.MainWindow.MediaManager);
            if (symRef == null)
                return null;

            return symRef.Identifier;
        }

        // Script -> On screen keyboard

        [ActionAttr(ActionFlags.Rubicon, "ShowSystemKeyboard", PelteMex.AseActionCommon.ActionCategory.Speech)]
        public static void ShowSystemKeyboard()
        {
            // Asks for the text layout of the on-screen keyboard; no script text or target is
            // passed.
            OnScreenKeyboardFactory.Instance.ShowKeyboard(KeyboardIntent.Text);
        }

        [ActionAttr(ActionFlags.Rubicon, "HideSystemKeyboard", PelteMex.AseActionCommon.ActionCategory.Speech)]
        public static void HideSystemKeyboard()
        {
            // Hides the on-screen keyboard; calling it when no keyboard is shown is left to
            // HideKeyboard.
            OnScreenKeyboardFactory.Instance.HideKeyboard();
        }
    }
}
