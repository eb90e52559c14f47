namespace PelteMex.AtlasCore.NetStandard.AseAtom
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AtomPageRef
    {

        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AtomPageRef()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("PelteMex.AtlasCore.NetStandard.AseAtom.AtomPageRef", typeof(AtomPageRef).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string BackPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("BackPage_DescriptionKey", resourceCulture);
            }
        }

        public static string CloseAllPopups_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("CloseAllPopups_DescriptionKey", resourceCulture);
            }
        }

        public static string ClosePopup_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("ClosePopup_DescriptionKey", resourceCulture);
            }
        }

        public static string FirstPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("FirstPage_DescriptionKey", resourceCulture);
            }
        }

        public static string ForwardPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("ForwardPage_DescriptionKey", resourceCulture);
            }
        }

        public static string GetActivityContents_activityName_desc
        {
            get
            {
                return ResourceManager.GetString("GetActivityContents_activityName_desc", resourceCulture);
            }
        }

        public static string GetActivityContents_contentType_desc
        {
            get
            {
                return ResourceManager.GetString("GetActivityContents_contentType_desc", resourceCulture);
            }
        }

        public static string GetActivityContents_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("GetActivityContents_DescriptionKey", resourceCulture);
            }
        }

        public static string GetActivityVariables_activityName_desc1
        {
            get
            {
                return ResourceManager.GetString("GetActivityVariables_activityName_desc1", resourceCulture);
            }
        }

        public static string GetActivityVariables_DescriptionKey1
        {
            get
            {
                return ResourceManager.GetString("GetActivityVariables_DescriptionKey1", resourceCulture);
            }
        }

        public static string GetActivityVariables_setupOnly_desc1
        {
            get
            {
                return ResourceManager.GetString("GetActivityVariables_setupOnly_desc1", resourceCulture);
            }
        }

        public static string GetBackPages_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("GetBackPages_DescriptionKey", resourceCulture);
            }
        }

        public static string GetCurrentPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("GetCurrentPage_DescriptionKey", resourceCulture);
            }
        }

        public static string GetCurrentPagePath_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("GetCurrentPagePath_DescriptionKey", resourceCulture);
            }
        }

        public static string GetForwardPages_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("GetForwardPages_DescriptionKey", resourceCulture);
            }
        }

        public static string GetTopPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("GetTopPage_DescriptionKey", resourceCulture);
            }
        }

        public static string HasBackPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("HasBackPage_DescriptionKey", resourceCulture);
            }
        }

        public static string HasForwardPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("HasForwardPage_DescriptionKey", resourceCulture);
            }
        }

        public static string HasNextPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("HasNextPage_DescriptionKey", resourceCulture);
            }
        }

        public static string HasPreviousPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("HasPreviousPage_DescriptionKey", resourceCulture);
            }
        }

        public static string LastPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("LastPage_DescriptionKey", resourceCulture);
            }
        }

        public static string NextPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("NextPage_DescriptionKey", resourceCulture);
            }
        }

        public static string OpenActivity_activityName_desc
        {
            get
            {
                return ResourceManager.GetString("OpenActivity_activityName_desc", resourceCulture);
            }
        }

        public static string OpenActivity_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("OpenActivity_DescriptionKey", resourceCulture);
            }
        }

        public static string OpenPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("OpenPage_DescriptionKey", resourceCulture);
            }
        }

        public static string OpenPage_pageName_desc
        {
            get
            {
                return ResourceManager.GetString("OpenPage_pageName_desc", resourceCulture);
            }
        }

        public static string OpenPopup_hJust_desc
        {
            get
            {
                return ResourceManager.GetString("OpenPopup_hJust_desc", resourceCulture);
            }
        }

        public static string OpenPopup_openExclusively_desc
        {
            get
            {
                return ResourceManager.GetString("OpenPopup_openExclusively_desc", resourceCulture);
            }
        }

        public static string OpenPopup_pageName_desc
        {
            get
            {
                return ResourceManager.GetString("OpenPopup_pageName_desc", resourceCulture);
            }
        }

        public static string OpenPopup_vJust_desc
        {
            get
            {
                return ResourceManager.GetString("OpenPopup_vJust_desc", resourceCulture);
            }
        }

        public static string OpenPopup_xOffset_desc
        {
            get
            {
                return ResourceManager.GetString("OpenPopup_xOffset_desc", resourceCulture);
            }
        }

        public static string OpenPopup_xPos_desc
        {
            get
            {
                return ResourceManager.GetString("OpenPopup_xPos_desc", resourceCulture);
            }
        }

        public static string OpenPopup_yOffset_desc
        {
            get
            {
                return ResourceManager.GetString("OpenPopup_yOffset_desc", resourceCulture);
            }
        }

        public static string OpenPopup_yPos_desc
        {
            get
            {
                return ResourceManager.GetString("OpenPopup_yPos_desc", resourceCulture);
            }
        }

        public static string OpenPopup1_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("OpenPopup1_DescriptionKey", resourceCulture);
            }
        }

        public static string OpenPopup2_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("OpenPopup2_DescriptionKey", resourceCulture);
            }
        }

        public static string OpenPopup3_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("OpenPopup3_DescriptionKey", resourceCulture);
            }
        }

        public static string OpenPopup4_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("OpenPopup4_DescriptionKey", resourceCulture);
            }
        }

        public static string OpenPopup5_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("OpenPopup5_DescriptionKey", resourceCulture);
            }
        }

        public static string OpenPopup6_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("OpenPopup6_DescriptionKey", resourceCulture);
            }
        }

        public static string OpenProject_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("OpenProject_DescriptionKey", resourceCulture);
            }
        }

        public static string OpenProject_projectName_desc
        {
            get
            {
                return ResourceManager.GetString("OpenProject_projectName_desc", resourceCulture);
            }
        }

        public static string PreviousPage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("PreviousPage_DescriptionKey", resourceCulture);
            }
        }

        public static string RenamePageOrFolder_currentName_desc
        {
            get
            {
                return ResourceManager.GetString("RenamePageOrFolder_currentName_desc", resourceCulture);
            }
        }

        public static string RenamePageOrFolder_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("RenamePageOrFolder_DescriptionKey", resourceCulture);
            }
        }

        public static string RenamePageOrFolder_newName_desc
        {
            get
            {
                return ResourceManager.GetString("RenamePageOrFolder_newName_desc", resourceCulture);
            }
        }

        public static string ResetActivity1_activityName_desc
        {
            get
            {
                return ResourceManager.GetString("ResetActivity1_activityName_desc", resourceCulture);
            }
        }

        public static string ResetActivity1_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("ResetActivity1_DescriptionKey", resourceCulture);
            }
        }

        public static string ResetActivity2_resetSubActivities_desc
        {
            get
            {
                return ResourceManager.GetString("ResetActivity2_resetSubActivities_desc", resourceCulture);
            }
        }

        public static string ResetActivity3_activityName_desc
        {
            get
            {
                return ResourceManager.GetString("ResetActivity3_activityName_desc", resourceCulture);
            }
        }

        public static string ResetActivity3_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("ResetActivity3_DescriptionKey", resourceCulture);
            }
        }

        public static string ResetActivity3_resetSavedVars1
        {
            get
            {
                return ResourceManager.GetString("ResetActivity3_resetSavedVars1", resourceCulture);
            }
        }

        public static string ResetPage0_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("ResetPage0_DescriptionKey", resourceCulture);
            }
        }

        public static string ResetPage2_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("ResetPage2_DescriptionKey", resourceCulture);
            }
        }

        public static string ResetPage2_pageName_desc
        {
            get
            {
                return ResourceManager.GetString("ResetPage2_pageName_desc", resourceCulture);
            }
        }

        public static string ResetPage2_resetSavedVars
        {
            get
            {
                return ResourceManager.GetString("ResetPage2_resetSavedVars", resourceCulture);
            }
        }

        public static string ResetProject0_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("ResetProject0_DescriptionKey", resourceCulture);
            }
        }

        public static string ResetProject2_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("ResetProject2_DescriptionKey", resourceCulture);
            }
        }

        public static string ResetProject2_resetSavedVars2
        {
            get
            {
                return ResourceManager.GetString("ResetProject2_resetSavedVars2", resourceCulture);
            }
        }

        public static string ResetProject2_resetSubActivities_desc
        {
            get
            {
                return ResourceManager.GetString("ResetProject2_resetSubActivities_desc", resourceCulture);
            }
        }

        public static string SaveAll_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("SaveAll_DescriptionKey", resourceCulture);
            }
        }

        public static string SavePage_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("SavePage_DescriptionKey", resourceCulture);
            }
        }

        public static string SetProjectComplete_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("SetProjectComplete_DescriptionKey", resourceCulture);
            }
        }

        public static string SubstituteActionText_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("SubstituteActionText_DescriptionKey", resourceCulture);
            }
        }

        public static string SubstituteActionText_recurse_desc
        {
            get
            {
                return ResourceManager.GetString("SubstituteActionText_recurse_desc", resourceCulture);
            }
        }

        public static string SubstituteActionText4_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("SubstituteActionText4_DescriptionKey", resourceCulture);
            }
        }

        public static string this_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("this_DescriptionKey", resourceCulture);
            }
        }
    }
}
