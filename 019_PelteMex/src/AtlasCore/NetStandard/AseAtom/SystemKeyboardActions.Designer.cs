namespace PelteMex.AtlasCore.NetStandard.AseAtom {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class SystemKeyboardActions {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SystemKeyboardActions() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PelteMex.AtlasCore.NetStandard.AseAtom.SystemKeyboardActions", typeof(SystemKeyboardActions).Assembly);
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
        
        public static string CloseKeyboard_DescriptionKey {
            get {
                return ResourceManager.GetString("CloseKeyboard_DescriptionKey", resourceCulture);
            }
        }
        
        public static string InsertKeyAction_DescriptionKey {
            get {
                return ResourceManager.GetString("InsertKeyAction_DescriptionKey", resourceCulture);
            }
        }
        
        public static string InsertKeyboardKey_DescriptionKey {
            get {
                return ResourceManager.GetString("InsertKeyboardKey_DescriptionKey", resourceCulture);
            }
        }
        
        public static string param_CloseKeyboard_result_desc {
            get {
                return ResourceManager.GetString("param_CloseKeyboard_result_desc", resourceCulture);
            }
        }
    }
}
