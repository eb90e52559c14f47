namespace PelteMex.AtlasCore.NetStandard.AseAtom
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AtomButtonRef
    {

        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AtomButtonRef()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("PelteMex.AtlasCore.NetStandard.AseAtom.AtomButtonRef", typeof(AtomButtonRef).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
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

        internal static string GetButtonHotspotData_Action
        {
            get
            {
                return ResourceManager.GetString("GetButtonHotspotData_Action", resourceCulture);
            }
        }

        internal static string GetButtonHotspotData_param_buttonObject
        {
            get
            {
                return ResourceManager.GetString("GetButtonHotspotData_param_buttonObject", resourceCulture);
            }
        }

        internal static string GetButtonType_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("GetButtonType_DescriptionKey", resourceCulture);
            }
        }

        internal static string GetButtonType_object_desc
        {
            get
            {
                return ResourceManager.GetString("GetButtonType_object_desc", resourceCulture);
            }
        }

        internal static string GetMarkedUpLabel_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("GetMarkedUpLabel_DescriptionKey", resourceCulture);
            }
        }

        internal static string GetMarkedUpLabel_object_desc
        {
            get
            {
                return ResourceManager.GetString("GetMarkedUpLabel_object_desc", resourceCulture);
            }
        }

        internal static string GetSelectable_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("GetSelectable_DescriptionKey", resourceCulture);
            }
        }

        internal static string GetSelectable_object_desc
        {
            get
            {
                return ResourceManager.GetString("GetSelectable_object_desc", resourceCulture);
            }
        }

        internal static string GetSymbolLayout_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("GetSymbolLayout_DescriptionKey", resourceCulture);
            }
        }

        internal static string GetSymbolLayout_object_desc
        {
            get
            {
                return ResourceManager.GetString("GetSymbolLayout_object_desc", resourceCulture);
            }
        }

        internal static string InsertLabel0_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("InsertLabel0_DescriptionKey", resourceCulture);
            }
        }

        internal static string InsertLabel1_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("InsertLabel1_DescriptionKey", resourceCulture);
            }
        }

        internal static string InsertLabel1_object_desc
        {
            get
            {
                return ResourceManager.GetString("InsertLabel1_object_desc", resourceCulture);
            }
        }

        internal static string InsertMessage0_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("InsertMessage0_DescriptionKey", resourceCulture);
            }
        }

        internal static string InsertMessage1_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("InsertMessage1_DescriptionKey", resourceCulture);
            }
        }

        internal static string InsertMessage1_object_desc
        {
            get
            {
                return ResourceManager.GetString("InsertMessage1_object_desc", resourceCulture);
            }
        }

        internal static string InsertSymbol0_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("InsertSymbol0_DescriptionKey", resourceCulture);
            }
        }

        internal static string InsertSymbol1_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("InsertSymbol1_DescriptionKey", resourceCulture);
            }
        }

        internal static string InsertSymbol1_object_desc
        {
            get
            {
                return ResourceManager.GetString("InsertSymbol1_object_desc", resourceCulture);
            }
        }

        internal static string NewButton_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("NewButton_DescriptionKey", resourceCulture);
            }
        }

        internal static string NewButton_name_desc
        {
            get
            {
                return ResourceManager.GetString("NewButton_name_desc", resourceCulture);
            }
        }

        internal static string NewButton_rect_desc
        {
            get
            {
                return ResourceManager.GetString("NewButton_rect_desc", resourceCulture);
            }
        }

        internal static string NewHotspotButton_Action
        {
            get
            {
                return ResourceManager.GetString("NewHotspotButton_Action", resourceCulture);
            }
        }

        internal static string NewHotspotButton_param_hotspotData
        {
            get
            {
                return ResourceManager.GetString("NewHotspotButton_param_hotspotData", resourceCulture);
            }
        }

        internal static string NewHotspotButton_param_parent
        {
            get
            {
                return ResourceManager.GetString("NewHotspotButton_param_parent", resourceCulture);
            }
        }

        internal static string NewHotspotButton_param_style
        {
            get
            {
                return ResourceManager.GetString("NewHotspotButton_param_style", resourceCulture);
            }
        }

        internal static string PictureSound1_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("PictureSound1_DescriptionKey", resourceCulture);
            }
        }

        internal static string PictureSound1_soundId_desc
        {
            get
            {
                return ResourceManager.GetString("PictureSound1_soundId_desc", resourceCulture);
            }
        }

        internal static string PictureSound2_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("PictureSound2_DescriptionKey", resourceCulture);
            }
        }

        internal static string PictureSound2_object_desc
        {
            get
            {
                return ResourceManager.GetString("PictureSound2_object_desc", resourceCulture);
            }
        }

        internal static string PictureSound2_soundId_desc
        {
            get
            {
                return ResourceManager.GetString("PictureSound2_soundId_desc", resourceCulture);
            }
        }

        internal static string PictureSpeech1_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("PictureSpeech1_DescriptionKey", resourceCulture);
            }
        }

        internal static string PictureSpeech1_speechText_desc
        {
            get
            {
                return ResourceManager.GetString("PictureSpeech1_speechText_desc", resourceCulture);
            }
        }

        internal static string PictureSpeech2_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("PictureSpeech2_DescriptionKey", resourceCulture);
            }
        }

        internal static string PictureSpeech2_object_desc
        {
            get
            {
                return ResourceManager.GetString("PictureSpeech2_object_desc", resourceCulture);
            }
        }

        internal static string PictureSpeech2_speechText_desc
        {
            get
            {
                return ResourceManager.GetString("PictureSpeech2_speechText_desc", resourceCulture);
            }
        }

        internal static string SetButtonType_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("SetButtonType_DescriptionKey", resourceCulture);
            }
        }

        internal static string SetButtonType_object_desc
        {
            get
            {
                return ResourceManager.GetString("SetButtonType_object_desc", resourceCulture);
            }
        }

        internal static string SetButtonType_value_desc
        {
            get
            {
                return ResourceManager.GetString("SetButtonType_value_desc", resourceCulture);
            }
        }

        internal static string SetMarkedUpLabel_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("SetMarkedUpLabel_DescriptionKey", resourceCulture);
            }
        }

        internal static string SetMarkedUpLabel_object_desc
        {
            get
            {
                return ResourceManager.GetString("SetMarkedUpLabel_object_desc", resourceCulture);
            }
        }

        internal static string SetMarkedUpLabel_value_desc
        {
            get
            {
                return ResourceManager.GetString("SetMarkedUpLabel_value_desc", resourceCulture);
            }
        }

        internal static string SetSelectable_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("SetSelectable_DescriptionKey", resourceCulture);
            }
        }

        internal static string SetSelectable_object_desc
        {
            get
            {
                return ResourceManager.GetString("SetSelectable_object_desc", resourceCulture);
            }
        }

        internal static string SetSelectable_value_desc
        {
            get
            {
                return ResourceManager.GetString("SetSelectable_value_desc", resourceCulture);
            }
        }

        internal static string SetSymbolLayout_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("SetSymbolLayout_DescriptionKey", resourceCulture);
            }
        }

        internal static string SetSymbolLayout_object_desc
        {
            get
            {
                return ResourceManager.GetString("SetSymbolLayout_object_desc", resourceCulture);
            }
        }

        internal static string SetSymbolLayout_value_desc
        {
            get
            {
                return ResourceManager.GetString("SetSymbolLayout_value_desc", resourceCulture);
            }
        }

        internal static string this_DescriptionKey
        {
            get
            {
                return ResourceManager.GetString("this_DescriptionKey", resourceCulture);
            }
        }
    }
}
