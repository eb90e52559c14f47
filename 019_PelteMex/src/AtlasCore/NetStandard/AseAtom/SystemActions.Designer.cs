namespace PelteMex.AtlasCore.NetStandard.AseAtom {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class SystemActions {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SystemActions() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PelteMex.AtlasCore.NetStandard.AseAtom.SystemActions", typeof(SystemActions).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AddVariable_DescriptionKey {
            get {
                return ResourceManager.GetString("AddVariable_DescriptionKey", resourceCulture);
            }
        }
        
        public static string AddVariable_is_persistent {
            get {
                return ResourceManager.GetString("AddVariable_is_persistent", resourceCulture);
            }
        }
        
        public static string AddVariable_var_name {
            get {
                return ResourceManager.GetString("AddVariable_var_name", resourceCulture);
            }
        }
        
        public static string AddVariable_var_path {
            get {
                return ResourceManager.GetString("AddVariable_var_path", resourceCulture);
            }
        }
        
        public static string AskForString_DescriptionKey {
            get {
                return ResourceManager.GetString("AskForString_DescriptionKey", resourceCulture);
            }
        }
        
        public static string AskForString_prompt_desc {
            get {
                return ResourceManager.GetString("AskForString_prompt_desc", resourceCulture);
            }
        }
        
        public static string BestSymbolForWord_DescriptionKey {
            get {
                return ResourceManager.GetString("BestSymbolForWord_DescriptionKey", resourceCulture);
            }
        }
        
        public static string BestSymbolForWord_word_desc {
            get {
                return ResourceManager.GetString("BestSymbolForWord_word_desc", resourceCulture);
            }
        }
        
        public static string CancelDragDrop_DescriptionKey {
            get {
                return ResourceManager.GetString("CancelDragDrop_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ClearSymbolateOverrides_DescriptionKey {
            get {
                return ResourceManager.GetString("ClearSymbolateOverrides_DescriptionKey", resourceCulture);
            }
        }
        
        public static string CurrentDate_DescriptionKey {
            get {
                return ResourceManager.GetString("CurrentDate_DescriptionKey", resourceCulture);
            }
        }
        
        public static string CurrentDay_DescriptionKey {
            get {
                return ResourceManager.GetString("CurrentDay_DescriptionKey", resourceCulture);
            }
        }
        
        public static string CurrentMonth_DescriptionKey {
            get {
                return ResourceManager.GetString("CurrentMonth_DescriptionKey", resourceCulture);
            }
        }
        
        public static string CurrentTime12_DescriptionKey {
            get {
                return ResourceManager.GetString("CurrentTime12_DescriptionKey", resourceCulture);
            }
        }
        
        public static string CurrentTime24_DescriptionKey {
            get {
                return ResourceManager.GetString("CurrentTime24_DescriptionKey", resourceCulture);
            }
        }
        
        public static string CurrentYear_DescriptionKey {
            get {
                return ResourceManager.GetString("CurrentYear_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Evaluate_expression_desc {
            get {
                return ResourceManager.GetString("Evaluate_expression_desc", resourceCulture);
            }
        }
        
        public static string Evaluate1_DescriptionKey {
            get {
                return ResourceManager.GetString("Evaluate1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ExitApplication0_DescriptionKey {
            get {
                return ResourceManager.GetString("ExitApplication0_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ExitApplication1_boolean1 {
            get {
                return ResourceManager.GetString("ExitApplication1_boolean1", resourceCulture);
            }
        }
        
        public static string ExitApplication1_boolean2 {
            get {
                return ResourceManager.GetString("ExitApplication1_boolean2", resourceCulture);
            }
        }
        
        public static string ExitApplication1_DescriptionKey {
            get {
                return ResourceManager.GetString("ExitApplication1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ExitRunMode0_DescriptionKey {
            get {
                return ResourceManager.GetString("ExitRunMode0_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ExitRunMode1_boolean {
            get {
                return ResourceManager.GetString("ExitRunMode1_boolean", resourceCulture);
            }
        }
        
        public static string ExitRunMode1_DescriptionKey {
            get {
                return ResourceManager.GetString("ExitRunMode1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetAccessMethod_DescriptionKey {
            get {
                return ResourceManager.GetString("GetAccessMethod_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetBooleanSetting_DescriptionKey {
            get {
                return ResourceManager.GetString("GetBooleanSetting_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetBooleanSetting_settingName_desc {
            get {
                return ResourceManager.GetString("GetBooleanSetting_settingName_desc", resourceCulture);
            }
        }
        
        public static string GetNumberSetting_DescriptionKey {
            get {
                return ResourceManager.GetString("GetNumberSetting_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetNumberSetting_settingName_desc {
            get {
                return ResourceManager.GetString("GetNumberSetting_settingName_desc", resourceCulture);
            }
        }
        
        public static string GetStringSetting_DescriptionKey {
            get {
                return ResourceManager.GetString("GetStringSetting_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetStringSetting_settingName_desc {
            get {
                return ResourceManager.GetString("GetStringSetting_settingName_desc", resourceCulture);
            }
        }
        
        public static string GetVariable_varName_desc {
            get {
                return ResourceManager.GetString("GetVariable_varName_desc", resourceCulture);
            }
        }
        
        public static string GetVariable1_DescriptionKey {
            get {
                return ResourceManager.GetString("GetVariable1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetVoice_DescriptionKey {
            get {
                return ResourceManager.GetString("GetVoice_DescriptionKey", resourceCulture);
            }
        }
        
        public static string IsPartOfSpeech_DescriptionKey {
            get {
                return ResourceManager.GetString("IsPartOfSpeech_DescriptionKey", resourceCulture);
            }
        }
        
        public static string IsPartOfSpeech_pos_desc {
            get {
                return ResourceManager.GetString("IsPartOfSpeech_pos_desc", resourceCulture);
            }
        }
        
        public static string IsPartOfSpeech_word_desc {
            get {
                return ResourceManager.GetString("IsPartOfSpeech_word_desc", resourceCulture);
            }
        }
        
        public static string IsWordInDictionary_DescriptionKey {
            get {
                return ResourceManager.GetString("IsWordInDictionary_DescriptionKey", resourceCulture);
            }
        }
        
        public static string IsWordInDictionary_word_desc {
            get {
                return ResourceManager.GetString("IsWordInDictionary_word_desc", resourceCulture);
            }
        }
        
        public static string LaunchApplication1_applicationName_desc {
            get {
                return ResourceManager.GetString("LaunchApplication1_applicationName_desc", resourceCulture);
            }
        }
        
        public static string LaunchApplication1_DescriptionKey {
            get {
                return ResourceManager.GetString("LaunchApplication1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string LaunchApplication2_applicationName_desc {
            get {
                return ResourceManager.GetString("LaunchApplication2_applicationName_desc", resourceCulture);
            }
        }
        
        public static string LaunchApplication2_arguments_desc {
            get {
                return ResourceManager.GetString("LaunchApplication2_arguments_desc", resourceCulture);
            }
        }
        
        public static string LaunchApplication2_DescriptionKey {
            get {
                return ResourceManager.GetString("LaunchApplication2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string LaunchFile1_DescriptionKey {
            get {
                return ResourceManager.GetString("LaunchFile1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string LaunchFile1_fileName_desc {
            get {
                return ResourceManager.GetString("LaunchFile1_fileName_desc", resourceCulture);
            }
        }
        
        public static string LaunchFile2_arguments_desc {
            get {
                return ResourceManager.GetString("LaunchFile2_arguments_desc", resourceCulture);
            }
        }
        
        public static string LaunchFile2_DescriptionKey {
            get {
                return ResourceManager.GetString("LaunchFile2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string LaunchFile2_fileName_desc {
            get {
                return ResourceManager.GetString("LaunchFile2_fileName_desc", resourceCulture);
            }
        }
        
        public static string LaunchLogMeInCallingCard_DescriptionKey {
            get {
                return ResourceManager.GetString("LaunchLogMeInCallingCard_DescriptionKey", resourceCulture);
            }
        }
        
        public static string LaunchWebSite_DescriptionKey {
            get {
                return ResourceManager.GetString("LaunchWebSite_DescriptionKey", resourceCulture);
            }
        }
        
        public static string LaunchWebSite_webAddress_desc {
            get {
                return ResourceManager.GetString("LaunchWebSite_webAddress_desc", resourceCulture);
            }
        }
        
        public static string LoadTextFromFile_DescriptionKey {
            get {
                return ResourceManager.GetString("LoadTextFromFile_DescriptionKey", resourceCulture);
            }
        }
        
        public static string LoadTextFromFile_file_desc {
            get {
                return ResourceManager.GetString("LoadTextFromFile_file_desc", resourceCulture);
            }
        }
        
        public static string LoadWordList_DescriptionKey {
            get {
                return ResourceManager.GetString("LoadWordList_DescriptionKey", resourceCulture);
            }
        }
        
        public static string LoadWordList_fileName_desc {
            get {
                return ResourceManager.GetString("LoadWordList_fileName_desc", resourceCulture);
            }
        }
        
        public static string PrintProject0_DescriptionKey {
            get {
                return ResourceManager.GetString("PrintProject0_DescriptionKey", resourceCulture);
            }
        }
        
        public static string PrintProject2_DescriptionKey {
            get {
                return ResourceManager.GetString("PrintProject2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string PrintProject2_landscape_desc {
            get {
                return ResourceManager.GetString("PrintProject2_landscape_desc", resourceCulture);
            }
        }
        
        public static string PrintProject2_printType_desc {
            get {
                return ResourceManager.GetString("PrintProject2_printType_desc", resourceCulture);
            }
        }
        
        public static string RefreshAllVariables_DescriptionKey {
            get {
                return ResourceManager.GetString("RefreshAllVariables_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ResetPrediction_DescriptionKey {
            get {
                return ResourceManager.GetString("ResetPrediction_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SaveWordList_DescriptionKey {
            get {
                return ResourceManager.GetString("SaveWordList_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SaveWordList_filename_desc {
            get {
                return ResourceManager.GetString("SaveWordList_filename_desc", resourceCulture);
            }
        }
        
        public static string SaveWordList_words_desc {
            get {
                return ResourceManager.GetString("SaveWordList_words_desc", resourceCulture);
            }
        }
        
        public static string SetAccessMethod_DescriptionKey {
            get {
                return ResourceManager.GetString("SetAccessMethod_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetAccessMethod_value_desc {
            get {
                return ResourceManager.GetString("SetAccessMethod_value_desc", resourceCulture);
            }
        }
        
        public static string SetBooleanSetting_DescriptionKey {
            get {
                return ResourceManager.GetString("SetBooleanSetting_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetBooleanSetting_settingName_desc {
            get {
                return ResourceManager.GetString("SetBooleanSetting_settingName_desc", resourceCulture);
            }
        }
        
        public static string SetBooleanSetting_value_desc {
            get {
                return ResourceManager.GetString("SetBooleanSetting_value_desc", resourceCulture);
            }
        }
        
        public static string SetInitialValue_DescriptionKey {
            get {
                return ResourceManager.GetString("SetInitialValue_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetInitialValue_value {
            get {
                return ResourceManager.GetString("SetInitialValue_value", resourceCulture);
            }
        }
        
        public static string SetInitialValue_var_name {
            get {
                return ResourceManager.GetString("SetInitialValue_var_name", resourceCulture);
            }
        }
        
        public static string SetNumberSetting_DescriptionKey {
            get {
                return ResourceManager.GetString("SetNumberSetting_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetNumberSetting_settingName_desc {
            get {
                return ResourceManager.GetString("SetNumberSetting_settingName_desc", resourceCulture);
            }
        }
        
        public static string SetNumberSetting_value_desc {
            get {
                return ResourceManager.GetString("SetNumberSetting_value_desc", resourceCulture);
            }
        }
        
        public static string SetStringSetting_DescriptionKey {
            get {
                return ResourceManager.GetString("SetStringSetting_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetStringSetting_settingName_desc {
            get {
                return ResourceManager.GetString("SetStringSetting_settingName_desc", resourceCulture);
            }
        }
        
        public static string SetStringSetting_value_desc {
            get {
                return ResourceManager.GetString("SetStringSetting_value_desc", resourceCulture);
            }
        }
        
        public static string SetSymbolateOverrides_DescriptionKey {
            get {
                return ResourceManager.GetString("SetSymbolateOverrides_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetSymbolateOverrides_overrides_desc {
            get {
                return ResourceManager.GetString("SetSymbolateOverrides_overrides_desc", resourceCulture);
            }
        }
        
        public static string SetVariable_value_desc {
            get {
                return ResourceManager.GetString("SetVariable_value_desc", resourceCulture);
            }
        }
        
        public static string SetVariable_varName_desc {
            get {
                return ResourceManager.GetString("SetVariable_varName_desc", resourceCulture);
            }
        }
        
        public static string SetVariable2_DescriptionKey {
            get {
                return ResourceManager.GetString("SetVariable2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetVoice_DescriptionKey {
            get {
                return ResourceManager.GetString("SetVoice_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetVoice_value_desc {
            get {
                return ResourceManager.GetString("SetVoice_value_desc", resourceCulture);
            }
        }
        
        public static string ShowMessage_buttonText_desc {
            get {
                return ResourceManager.GetString("ShowMessage_buttonText_desc", resourceCulture);
            }
        }
        
        public static string ShowMessage_DescriptionKey {
            get {
                return ResourceManager.GetString("ShowMessage_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ShowMessage_messageText_desc {
            get {
                return ResourceManager.GetString("ShowMessage_messageText_desc", resourceCulture);
            }
        }
        
        public static string Sleep_DescriptionKey {
            get {
                return ResourceManager.GetString("Sleep_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Sleep_seconds_desc {
            get {
                return ResourceManager.GetString("Sleep_seconds_desc", resourceCulture);
            }
        }
        
        public static string SpeakText1_DescriptionKey {
            get {
                return ResourceManager.GetString("SpeakText1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SpeakText1_text_desc {
            get {
                return ResourceManager.GetString("SpeakText1_text_desc", resourceCulture);
            }
        }
        
        public static string SpeakText2_DescriptionKey {
            get {
                return ResourceManager.GetString("SpeakText2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SpeakText2_text_desc {
            get {
                return ResourceManager.GetString("SpeakText2_text_desc", resourceCulture);
            }
        }
        
        public static string SpeakText2_wait_desc {
            get {
                return ResourceManager.GetString("SpeakText2_wait_desc", resourceCulture);
            }
        }
        
        public static string StopAllSound_DescriptionKey {
            get {
                return ResourceManager.GetString("StopAllSound_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SymbolateText2_DescriptionKey {
            get {
                return ResourceManager.GetString("SymbolateText2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SymbolateText2_symbolateType_desc {
            get {
                return ResourceManager.GetString("SymbolateText2_symbolateType_desc", resourceCulture);
            }
        }
        
        public static string SymbolateText2_text_desc {
            get {
                return ResourceManager.GetString("SymbolateText2_text_desc", resourceCulture);
            }
        }
        
        public static string SymbolateText3_DescriptionKey {
            get {
                return ResourceManager.GetString("SymbolateText3_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SymbolateText3_symbolateType_desc {
            get {
                return ResourceManager.GetString("SymbolateText3_symbolateType_desc", resourceCulture);
            }
        }
        
        public static string SymbolateText3_symWords_desc {
            get {
                return ResourceManager.GetString("SymbolateText3_symWords_desc", resourceCulture);
            }
        }
        
        public static string SymbolateText3_text_desc {
            get {
                return ResourceManager.GetString("SymbolateText3_text_desc", resourceCulture);
            }
        }
        
        public static string SymbolsForWord1_DescriptionKey {
            get {
                return ResourceManager.GetString("SymbolsForWord1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SymbolsForWord1_label_desc {
            get {
                return ResourceManager.GetString("SymbolsForWord1_label_desc", resourceCulture);
            }
        }
        
        public static string SymbolsForWord2_DescriptionKey {
            get {
                return ResourceManager.GetString("SymbolsForWord2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SymbolsForWord2_exactMatch_desc {
            get {
                return ResourceManager.GetString("SymbolsForWord2_exactMatch_desc", resourceCulture);
            }
        }
        
        public static string SymbolsForWord2_label_desc {
            get {
                return ResourceManager.GetString("SymbolsForWord2_label_desc", resourceCulture);
            }
        }
        
        public static string SymbolsForWord3_DescriptionKey {
            get {
                return ResourceManager.GetString("SymbolsForWord3_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SymbolsForWord3_exactMatch_desc {
            get {
                return ResourceManager.GetString("SymbolsForWord3_exactMatch_desc", resourceCulture);
            }
        }
        
        public static string SymbolsForWord3_label_desc {
            get {
                return ResourceManager.GetString("SymbolsForWord3_label_desc", resourceCulture);
            }
        }
        
        public static string SymbolsForWord3_library_desc {
            get {
                return ResourceManager.GetString("SymbolsForWord3_library_desc", resourceCulture);
            }
        }
        
        public static string SymbolsFromTag1_DescriptionKey {
            get {
                return ResourceManager.GetString("SymbolsFromTag1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SymbolsFromTag1_tag_desc {
            get {
                return ResourceManager.GetString("SymbolsFromTag1_tag_desc", resourceCulture);
            }
        }
        
        public static string SymbolsFromTag2_DescriptionKey {
            get {
                return ResourceManager.GetString("SymbolsFromTag2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SymbolsFromTag2_library_desc {
            get {
                return ResourceManager.GetString("SymbolsFromTag2_library_desc", resourceCulture);
            }
        }
        
        public static string SymbolsFromTag2_tag_desc {
            get {
                return ResourceManager.GetString("SymbolsFromTag2_tag_desc", resourceCulture);
            }
        }
        
        public static string TransformWord_DescriptionKey {
            get {
                return ResourceManager.GetString("TransformWord_DescriptionKey", resourceCulture);
            }
        }
        
        public static string TransformWord_targetPOS_desc {
            get {
                return ResourceManager.GetString("TransformWord_targetPOS_desc", resourceCulture);
            }
        }
        
        public static string TransformWord_word_desc {
            get {
                return ResourceManager.GetString("TransformWord_word_desc", resourceCulture);
            }
        }
        
        public static string WordsFromTag_DescriptionKey {
            get {
                return ResourceManager.GetString("WordsFromTag_DescriptionKey", resourceCulture);
            }
        }
        
        public static string WordsFromTag_tag_desc {
            get {
                return ResourceManager.GetString("WordsFromTag_tag_desc", resourceCulture);
            }
        }
        
        public static string WriteTextToFile_append_desc {
            get {
                return ResourceManager.GetString("WriteTextToFile_append_desc", resourceCulture);
            }
        }
        
        public static string WriteTextToFile_DescriptionKey {
            get {
                return ResourceManager.GetString("WriteTextToFile_DescriptionKey", resourceCulture);
            }
        }
        
        public static string WriteTextToFile_file_desc {
            get {
                return ResourceManager.GetString("WriteTextToFile_file_desc", resourceCulture);
            }
        }
        
        public static string WriteTextToFile_text_desc {
            get {
                return ResourceManager.GetString("WriteTextToFile_text_desc", resourceCulture);
            }
        }
    }
}
