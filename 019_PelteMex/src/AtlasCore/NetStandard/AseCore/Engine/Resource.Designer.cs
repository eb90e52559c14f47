namespace PelteMex.AtlasCore.NetStandard.AseCore.Engine {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PelteMex.AtlasCore.NetStandard.AseCore.Engine.Resource", typeof(Resource).Assembly);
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
        
        public static string Abs_DescriptionKey {
            get {
                return ResourceManager.GetString("Abs_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Abs_value_desc {
            get {
                return ResourceManager.GetString("Abs_value_desc", resourceCulture);
            }
        }
        
        public static string Acos_DescriptionKey {
            get {
                return ResourceManager.GetString("Acos_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Acos_value_desc {
            get {
                return ResourceManager.GetString("Acos_value_desc", resourceCulture);
            }
        }
        
        public static string AddDays_DescriptionKey {
            get {
                return ResourceManager.GetString("AddDays_DescriptionKey", resourceCulture);
            }
        }
        
        public static string AddDays_object_desc {
            get {
                return ResourceManager.GetString("AddDays_object_desc", resourceCulture);
            }
        }
        
        public static string AddDays_value_desc {
            get {
                return ResourceManager.GetString("AddDays_value_desc", resourceCulture);
            }
        }
        
        public static string AddHours_DescriptionKey {
            get {
                return ResourceManager.GetString("AddHours_DescriptionKey", resourceCulture);
            }
        }
        
        public static string AddHours_object_desc {
            get {
                return ResourceManager.GetString("AddHours_object_desc", resourceCulture);
            }
        }
        
        public static string AddHours_value_desc {
            get {
                return ResourceManager.GetString("AddHours_value_desc", resourceCulture);
            }
        }
        
        public static string AddMinutes_DescriptionKey {
            get {
                return ResourceManager.GetString("AddMinutes_DescriptionKey", resourceCulture);
            }
        }
        
        public static string AddMinutes_object_desc {
            get {
                return ResourceManager.GetString("AddMinutes_object_desc", resourceCulture);
            }
        }
        
        public static string AddMinutes_value_desc {
            get {
                return ResourceManager.GetString("AddMinutes_value_desc", resourceCulture);
            }
        }
        
        public static string AddMonths_DescriptionKey {
            get {
                return ResourceManager.GetString("AddMonths_DescriptionKey", resourceCulture);
            }
        }
        
        public static string AddMonths_object_desc {
            get {
                return ResourceManager.GetString("AddMonths_object_desc", resourceCulture);
            }
        }
        
        public static string AddMonths_value_desc {
            get {
                return ResourceManager.GetString("AddMonths_value_desc", resourceCulture);
            }
        }
        
        public static string AddSeconds_DescriptionKey {
            get {
                return ResourceManager.GetString("AddSeconds_DescriptionKey", resourceCulture);
            }
        }
        
        public static string AddSeconds_object_desc {
            get {
                return ResourceManager.GetString("AddSeconds_object_desc", resourceCulture);
            }
        }
        
        public static string AddSeconds_value_desc {
            get {
                return ResourceManager.GetString("AddSeconds_value_desc", resourceCulture);
            }
        }
        
        public static string AddTableColumn_DescriptionKey {
            get {
                return ResourceManager.GetString("AddTableColumn_DescriptionKey", resourceCulture);
            }
        }
        
        public static string AddTableColumn_name_desc {
            get {
                return ResourceManager.GetString("AddTableColumn_name_desc", resourceCulture);
            }
        }
        
        public static string AddTableColumn_table_desc {
            get {
                return ResourceManager.GetString("AddTableColumn_table_desc", resourceCulture);
            }
        }
        
        public static string AddYears_DescriptionKey {
            get {
                return ResourceManager.GetString("AddYears_DescriptionKey", resourceCulture);
            }
        }
        
        public static string AddYears_object_desc {
            get {
                return ResourceManager.GetString("AddYears_object_desc", resourceCulture);
            }
        }
        
        public static string AddYears_value_desc {
            get {
                return ResourceManager.GetString("AddYears_value_desc", resourceCulture);
            }
        }
        
        public static string Asin_DescriptionKey {
            get {
                return ResourceManager.GetString("Asin_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Asin_value_desc {
            get {
                return ResourceManager.GetString("Asin_value_desc", resourceCulture);
            }
        }
        
        public static string Atan_DescriptionKey {
            get {
                return ResourceManager.GetString("Atan_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Atan_value_desc {
            get {
                return ResourceManager.GetString("Atan_value_desc", resourceCulture);
            }
        }
        
        public static string Ceiling_DescriptionKey {
            get {
                return ResourceManager.GetString("Ceiling_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Ceiling_value_desc {
            get {
                return ResourceManager.GetString("Ceiling_value_desc", resourceCulture);
            }
        }
        
        public static string ChangeSize2_DescriptionKey {
            get {
                return ResourceManager.GetString("ChangeSize2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ChangeSize2_object_desc {
            get {
                return ResourceManager.GetString("ChangeSize2_object_desc", resourceCulture);
            }
        }
        
        public static string ChangeSize2_value_desc {
            get {
                return ResourceManager.GetString("ChangeSize2_value_desc", resourceCulture);
            }
        }
        
        public static string ChangeSize3_DescriptionKey {
            get {
                return ResourceManager.GetString("ChangeSize3_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ChangeSize3_height_desc {
            get {
                return ResourceManager.GetString("ChangeSize3_height_desc", resourceCulture);
            }
        }
        
        public static string ChangeSize3_object_desc {
            get {
                return ResourceManager.GetString("ChangeSize3_object_desc", resourceCulture);
            }
        }
        
        public static string ChangeSize3_width_desc {
            get {
                return ResourceManager.GetString("ChangeSize3_width_desc", resourceCulture);
            }
        }
        
        public static string ColorClass_this_DescriptionKey {
            get {
                return ResourceManager.GetString("ColorClass_this_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Cos_DescriptionKey {
            get {
                return ResourceManager.GetString("Cos_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Cos_value_desc {
            get {
                return ResourceManager.GetString("Cos_value_desc", resourceCulture);
            }
        }
        
        public static string Cosh_DescriptionKey {
            get {
                return ResourceManager.GetString("Cosh_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Cosh_value_desc {
            get {
                return ResourceManager.GetString("Cosh_value_desc", resourceCulture);
            }
        }
        
        public static string DateTimeClass_this_DescriptionKey {
            get {
                return ResourceManager.GetString("DateTimeClass_this_DescriptionKey", resourceCulture);
            }
        }
        
        public static string DateTimeString_DescriptionKey {
            get {
                return ResourceManager.GetString("DateTimeString_DescriptionKey", resourceCulture);
            }
        }
        
        public static string DateTimeString_format_desc {
            get {
                return ResourceManager.GetString("DateTimeString_format_desc", resourceCulture);
            }
        }
        
        public static string DateTimeString_object_desc {
            get {
                return ResourceManager.GetString("DateTimeString_object_desc", resourceCulture);
            }
        }
        
        public static string DbPrint_DescriptionKey {
            get {
                return ResourceManager.GetString("DbPrint_DescriptionKey", resourceCulture);
            }
        }
        
        public static string DbPrint_value_desc {
            get {
                return ResourceManager.GetString("DbPrint_value_desc", resourceCulture);
            }
        }
        
        public static string DeleteListItem_DescriptionKey {
            get {
                return ResourceManager.GetString("DeleteListItem_DescriptionKey", resourceCulture);
            }
        }
        
        public static string DeleteListItem_item_desc {
            get {
                return ResourceManager.GetString("DeleteListItem_item_desc", resourceCulture);
            }
        }
        
        public static string DeleteListItem_list_desc {
            get {
                return ResourceManager.GetString("DeleteListItem_list_desc", resourceCulture);
            }
        }
        
        public static string DeleteTableRow_DescriptionKey {
            get {
                return ResourceManager.GetString("DeleteTableRow_DescriptionKey", resourceCulture);
            }
        }
        
        public static string DeleteTableRow_row_desc {
            get {
                return ResourceManager.GetString("DeleteTableRow_row_desc", resourceCulture);
            }
        }
        
        public static string DeleteTableRow_table_desc {
            get {
                return ResourceManager.GetString("DeleteTableRow_table_desc", resourceCulture);
            }
        }
        
        public static string E_DescriptionKey {
            get {
                return ResourceManager.GetString("E_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Exp_DescriptionKey {
            get {
                return ResourceManager.GetString("Exp_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Exp_value_desc {
            get {
                return ResourceManager.GetString("Exp_value_desc", resourceCulture);
            }
        }
        
        public static string FindTableRow_DescriptionKey {
            get {
                return ResourceManager.GetString("FindTableRow_DescriptionKey", resourceCulture);
            }
        }
        
        public static string FindTableRow_searchColumn_desc {
            get {
                return ResourceManager.GetString("FindTableRow_searchColumn_desc", resourceCulture);
            }
        }
        
        public static string FindTableRow_searchValue_desc {
            get {
                return ResourceManager.GetString("FindTableRow_searchValue_desc", resourceCulture);
            }
        }
        
        public static string FindTableRow_table_desc {
            get {
                return ResourceManager.GetString("FindTableRow_table_desc", resourceCulture);
            }
        }
        
        public static string FindTableValue_DescriptionKey {
            get {
                return ResourceManager.GetString("FindTableValue_DescriptionKey", resourceCulture);
            }
        }
        
        public static string FindTableValue_resultColumn_desc {
            get {
                return ResourceManager.GetString("FindTableValue_resultColumn_desc", resourceCulture);
            }
        }
        
        public static string FindTableValue_searchColumn_desc {
            get {
                return ResourceManager.GetString("FindTableValue_searchColumn_desc", resourceCulture);
            }
        }
        
        public static string FindTableValue_searchValue_desc {
            get {
                return ResourceManager.GetString("FindTableValue_searchValue_desc", resourceCulture);
            }
        }
        
        public static string FindTableValue_table_desc {
            get {
                return ResourceManager.GetString("FindTableValue_table_desc", resourceCulture);
            }
        }
        
        public static string Floor_DescriptionKey {
            get {
                return ResourceManager.GetString("Floor_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Floor_value_desc {
            get {
                return ResourceManager.GetString("Floor_value_desc", resourceCulture);
            }
        }
        
        public static string GetBlueValue_DescriptionKey {
            get {
                return ResourceManager.GetString("GetBlueValue_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetBlueValue_object_desc {
            get {
                return ResourceManager.GetString("GetBlueValue_object_desc", resourceCulture);
            }
        }
        
        public static string GetBrightness_DescriptionKey {
            get {
                return ResourceManager.GetString("GetBrightness_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetBrightness_object_desc {
            get {
                return ResourceManager.GetString("GetBrightness_object_desc", resourceCulture);
            }
        }
        
        public static string GetDateTime_DescriptionKey {
            get {
                return ResourceManager.GetString("GetDateTime_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetDateTime_object_desc {
            get {
                return ResourceManager.GetString("GetDateTime_object_desc", resourceCulture);
            }
        }
        
        public static string GetDay_DescriptionKey {
            get {
                return ResourceManager.GetString("GetDay_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetDay_object_desc {
            get {
                return ResourceManager.GetString("GetDay_object_desc", resourceCulture);
            }
        }
        
        public static string GetDayOfWeek_DescriptionKey {
            get {
                return ResourceManager.GetString("GetDayOfWeek_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetDayOfWeek_object_desc {
            get {
                return ResourceManager.GetString("GetDayOfWeek_object_desc", resourceCulture);
            }
        }
        
        public static string GetDayOfYear_DescriptionKey {
            get {
                return ResourceManager.GetString("GetDayOfYear_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetDayOfYear_object_desc {
            get {
                return ResourceManager.GetString("GetDayOfYear_object_desc", resourceCulture);
            }
        }
        
        public static string GetGreenValue_DescriptionKey {
            get {
                return ResourceManager.GetString("GetGreenValue_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetGreenValue_object_desc {
            get {
                return ResourceManager.GetString("GetGreenValue_object_desc", resourceCulture);
            }
        }
        
        public static string GetHeight_DescriptionKey {
            get {
                return ResourceManager.GetString("GetHeight_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetHeight_object_desc {
            get {
                return ResourceManager.GetString("GetHeight_object_desc", resourceCulture);
            }
        }
        
        public static string GetHour_DescriptionKey {
            get {
                return ResourceManager.GetString("GetHour_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetHour_object_desc {
            get {
                return ResourceManager.GetString("GetHour_object_desc", resourceCulture);
            }
        }
        
        public static string GetHue_DescriptionKey {
            get {
                return ResourceManager.GetString("GetHue_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetHue_object_desc {
            get {
                return ResourceManager.GetString("GetHue_object_desc", resourceCulture);
            }
        }
        
        public static string GetListLength_DescriptionKey {
            get {
                return ResourceManager.GetString("GetListLength_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetListLength_list_desc {
            get {
                return ResourceManager.GetString("GetListLength_list_desc", resourceCulture);
            }
        }
        
        public static string GetMinute_DescriptionKey {
            get {
                return ResourceManager.GetString("GetMinute_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetMinute_object_desc {
            get {
                return ResourceManager.GetString("GetMinute_object_desc", resourceCulture);
            }
        }
        
        public static string GetMonth_DescriptionKey {
            get {
                return ResourceManager.GetString("GetMonth_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetMonth_object_desc {
            get {
                return ResourceManager.GetString("GetMonth_object_desc", resourceCulture);
            }
        }
        
        public static string GetNumberTableColumns_DescriptionKey {
            get {
                return ResourceManager.GetString("GetNumberTableColumns_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetNumberTableColumns_table_desc {
            get {
                return ResourceManager.GetString("GetNumberTableColumns_table_desc", resourceCulture);
            }
        }
        
        public static string GetNumberTableEntries1_DescriptionKey {
            get {
                return ResourceManager.GetString("GetNumberTableEntries1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetNumberTableEntries1_table_desc {
            get {
                return ResourceManager.GetString("GetNumberTableEntries1_table_desc", resourceCulture);
            }
        }
        
        public static string GetNumberTableEntries2_DescriptionKey {
            get {
                return ResourceManager.GetString("GetNumberTableEntries2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetNumberTableEntries2_stopAtFirstEmpty_desc {
            get {
                return ResourceManager.GetString("GetNumberTableEntries2_stopAtFirstEmpty_desc", resourceCulture);
            }
        }
        
        public static string GetNumberTableEntries2_table_desc {
            get {
                return ResourceManager.GetString("GetNumberTableEntries2_table_desc", resourceCulture);
            }
        }
        
        public static string GetOpacity_DescriptionKey {
            get {
                return ResourceManager.GetString("GetOpacity_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetOpacity_object_desc {
            get {
                return ResourceManager.GetString("GetOpacity_object_desc", resourceCulture);
            }
        }
        
        public static string GetPosition_DescriptionKey {
            get {
                return ResourceManager.GetString("GetPosition_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetPosition_object_desc {
            get {
                return ResourceManager.GetString("GetPosition_object_desc", resourceCulture);
            }
        }
        
        public static string GetRectangle_DescriptionKey {
            get {
                return ResourceManager.GetString("GetRectangle_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetRectangle_object_desc {
            get {
                return ResourceManager.GetString("GetRectangle_object_desc", resourceCulture);
            }
        }
        
        public static string GetRedValue_DescriptionKey {
            get {
                return ResourceManager.GetString("GetRedValue_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetRedValue_object_desc {
            get {
                return ResourceManager.GetString("GetRedValue_object_desc", resourceCulture);
            }
        }
        
        public static string GetSaturation_DescriptionKey {
            get {
                return ResourceManager.GetString("GetSaturation_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetSaturation_object_desc {
            get {
                return ResourceManager.GetString("GetSaturation_object_desc", resourceCulture);
            }
        }
        
        public static string GetSecond_DescriptionKey {
            get {
                return ResourceManager.GetString("GetSecond_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetSecond_object_desc {
            get {
                return ResourceManager.GetString("GetSecond_object_desc", resourceCulture);
            }
        }
        
        public static string GetSize_DescriptionKey {
            get {
                return ResourceManager.GetString("GetSize_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetSize_object_desc {
            get {
                return ResourceManager.GetString("GetSize_object_desc", resourceCulture);
            }
        }
        
        public static string GetTableColumns_DescriptionKey {
            get {
                return ResourceManager.GetString("GetTableColumns_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetTableColumns_table_desc {
            get {
                return ResourceManager.GetString("GetTableColumns_table_desc", resourceCulture);
            }
        }
        
        public static string GetTableLength_DescriptionKey {
            get {
                return ResourceManager.GetString("GetTableLength_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetTableLength_table_desc {
            get {
                return ResourceManager.GetString("GetTableLength_table_desc", resourceCulture);
            }
        }
        
        public static string GetWidth_DescriptionKey {
            get {
                return ResourceManager.GetString("GetWidth_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetWidth_object_desc {
            get {
                return ResourceManager.GetString("GetWidth_object_desc", resourceCulture);
            }
        }
        
        public static string GetXpos_DescriptionKey {
            get {
                return ResourceManager.GetString("GetXpos_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetXpos_object_desc {
            get {
                return ResourceManager.GetString("GetXpos_object_desc", resourceCulture);
            }
        }
        
        public static string GetYear_DescriptionKey {
            get {
                return ResourceManager.GetString("GetYear_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetYear_object_desc {
            get {
                return ResourceManager.GetString("GetYear_object_desc", resourceCulture);
            }
        }
        
        public static string GetYpos_DescriptionKey {
            get {
                return ResourceManager.GetString("GetYpos_DescriptionKey", resourceCulture);
            }
        }
        
        public static string GetYpos_object_desc {
            get {
                return ResourceManager.GetString("GetYpos_object_desc", resourceCulture);
            }
        }
        
        public static string IIf_DescriptionKey {
            get {
                return ResourceManager.GetString("IIf_DescriptionKey", resourceCulture);
            }
        }
        
        public static string IIf_expression_desc {
            get {
                return ResourceManager.GetString("IIf_expression_desc", resourceCulture);
            }
        }
        
        public static string IIf_falseObject_desc {
            get {
                return ResourceManager.GetString("IIf_falseObject_desc", resourceCulture);
            }
        }
        
        public static string IIf_trueObject_desc {
            get {
                return ResourceManager.GetString("IIf_trueObject_desc", resourceCulture);
            }
        }
        
        public static string InsertListItem_afterItem_desc {
            get {
                return ResourceManager.GetString("InsertListItem_afterItem_desc", resourceCulture);
            }
        }
        
        public static string InsertListItem_DescriptionKey {
            get {
                return ResourceManager.GetString("InsertListItem_DescriptionKey", resourceCulture);
            }
        }
        
        public static string InsertListItem_list_desc {
            get {
                return ResourceManager.GetString("InsertListItem_list_desc", resourceCulture);
            }
        }
        
        public static string InsertListItem_value_desc {
            get {
                return ResourceManager.GetString("InsertListItem_value_desc", resourceCulture);
            }
        }
        
        public static string InsertTableRow2_DescriptionKey {
            get {
                return ResourceManager.GetString("InsertTableRow2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string InsertTableRow2_rowAfter_desc {
            get {
                return ResourceManager.GetString("InsertTableRow2_rowAfter_desc", resourceCulture);
            }
        }
        
        public static string InsertTableRow2_table_desc {
            get {
                return ResourceManager.GetString("InsertTableRow2_table_desc", resourceCulture);
            }
        }
        
        public static string InsertTableRow3_DescriptionKey {
            get {
                return ResourceManager.GetString("InsertTableRow3_DescriptionKey", resourceCulture);
            }
        }
        
        public static string InsertTableRow3_list_desc {
            get {
                return ResourceManager.GetString("InsertTableRow3_list_desc", resourceCulture);
            }
        }
        
        public static string InsertTableRow3_rowAfter_desc {
            get {
                return ResourceManager.GetString("InsertTableRow3_rowAfter_desc", resourceCulture);
            }
        }
        
        public static string InsertTableRow3_table_desc {
            get {
                return ResourceManager.GetString("InsertTableRow3_table_desc", resourceCulture);
            }
        }
        
        public static string InsertTableRowV_columnValues_desc {
            get {
                return ResourceManager.GetString("InsertTableRowV_columnValues_desc", resourceCulture);
            }
        }
        
        public static string InsertTableRowV_DescriptionKey {
            get {
                return ResourceManager.GetString("InsertTableRowV_DescriptionKey", resourceCulture);
            }
        }
        
        public static string InsertTableRowV_rowAfter_desc {
            get {
                return ResourceManager.GetString("InsertTableRowV_rowAfter_desc", resourceCulture);
            }
        }
        
        public static string InsertTableRowV_table_desc {
            get {
                return ResourceManager.GetString("InsertTableRowV_table_desc", resourceCulture);
            }
        }
        
        public static string IsNullOrEmpty_DescriptionKey {
            get {
                return ResourceManager.GetString("IsNullOrEmpty_DescriptionKey", resourceCulture);
            }
        }
        
        public static string IsNullOrEmpty_value_desc {
            get {
                return ResourceManager.GetString("IsNullOrEmpty_value_desc", resourceCulture);
            }
        }
        
        public static string IsTableRowEmpty_DescriptionKey {
            get {
                return ResourceManager.GetString("IsTableRowEmpty_DescriptionKey", resourceCulture);
            }
        }
        
        public static string IsTableRowEmpty_row_desc {
            get {
                return ResourceManager.GetString("IsTableRowEmpty_row_desc", resourceCulture);
            }
        }
        
        public static string IsTableRowEmpty_table_desc {
            get {
                return ResourceManager.GetString("IsTableRowEmpty_table_desc", resourceCulture);
            }
        }
        
        public static string Left_DescriptionKey {
            get {
                return ResourceManager.GetString("Left_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Left_length_desc {
            get {
                return ResourceManager.GetString("Left_length_desc", resourceCulture);
            }
        }
        
        public static string Left_value_desc {
            get {
                return ResourceManager.GetString("Left_value_desc", resourceCulture);
            }
        }
        
        public static string Ln_DescriptionKey {
            get {
                return ResourceManager.GetString("Ln_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Ln_value_desc {
            get {
                return ResourceManager.GetString("Ln_value_desc", resourceCulture);
            }
        }
        
        public static string Log10_DescriptionKey {
            get {
                return ResourceManager.GetString("Log10_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Log10_value_desc {
            get {
                return ResourceManager.GetString("Log10_value_desc", resourceCulture);
            }
        }
        
        public static string LongDateString_DescriptionKey {
            get {
                return ResourceManager.GetString("LongDateString_DescriptionKey", resourceCulture);
            }
        }
        
        public static string LongDateString_object_desc {
            get {
                return ResourceManager.GetString("LongDateString_object_desc", resourceCulture);
            }
        }
        
        public static string LongTimeString_DescriptionKey {
            get {
                return ResourceManager.GetString("LongTimeString_DescriptionKey", resourceCulture);
            }
        }
        
        public static string LongTimeString_object_desc {
            get {
                return ResourceManager.GetString("LongTimeString_object_desc", resourceCulture);
            }
        }
        
        public static string Max_DescriptionKey {
            get {
                return ResourceManager.GetString("Max_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Max_value1_desc {
            get {
                return ResourceManager.GetString("Max_value1_desc", resourceCulture);
            }
        }
        
        public static string Max_value2_desc {
            get {
                return ResourceManager.GetString("Max_value2_desc", resourceCulture);
            }
        }
        
        public static string Mid_DescriptionKey {
            get {
                return ResourceManager.GetString("Mid_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Mid_length_desc {
            get {
                return ResourceManager.GetString("Mid_length_desc", resourceCulture);
            }
        }
        
        public static string Mid_start_desc {
            get {
                return ResourceManager.GetString("Mid_start_desc", resourceCulture);
            }
        }
        
        public static string Mid_value_desc {
            get {
                return ResourceManager.GetString("Mid_value_desc", resourceCulture);
            }
        }
        
        public static string Min_DescriptionKey {
            get {
                return ResourceManager.GetString("Min_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Min_value1_desc {
            get {
                return ResourceManager.GetString("Min_value1_desc", resourceCulture);
            }
        }
        
        public static string Min_value2_desc {
            get {
                return ResourceManager.GetString("Min_value2_desc", resourceCulture);
            }
        }
        
        public static string MovePosition2_DescriptionKey {
            get {
                return ResourceManager.GetString("MovePosition2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string MovePosition2_object_desc {
            get {
                return ResourceManager.GetString("MovePosition2_object_desc", resourceCulture);
            }
        }
        
        public static string MovePosition2_value_desc {
            get {
                return ResourceManager.GetString("MovePosition2_value_desc", resourceCulture);
            }
        }
        
        public static string MovePosition3_DescriptionKey {
            get {
                return ResourceManager.GetString("MovePosition3_DescriptionKey", resourceCulture);
            }
        }
        
        public static string MovePosition3_object_desc {
            get {
                return ResourceManager.GetString("MovePosition3_object_desc", resourceCulture);
            }
        }
        
        public static string MovePosition3_x_desc {
            get {
                return ResourceManager.GetString("MovePosition3_x_desc", resourceCulture);
            }
        }
        
        public static string MovePosition3_y_desc {
            get {
                return ResourceManager.GetString("MovePosition3_y_desc", resourceCulture);
            }
        }
        
        public static string NewColor0_DescriptionKey {
            get {
                return ResourceManager.GetString("NewColor0_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewColor1_DescriptionKey {
            get {
                return ResourceManager.GetString("NewColor1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewColor1_colorName_desc {
            get {
                return ResourceManager.GetString("NewColor1_colorName_desc", resourceCulture);
            }
        }
        
        public static string NewColor3_DescriptionKey {
            get {
                return ResourceManager.GetString("NewColor3_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewColor3_blue_desc {
            get {
                return ResourceManager.GetString("NewColor3_blue_desc", resourceCulture);
            }
        }
        
        public static string NewColor3_green_desc {
            get {
                return ResourceManager.GetString("NewColor3_green_desc", resourceCulture);
            }
        }
        
        public static string NewColor3_red_desc {
            get {
                return ResourceManager.GetString("NewColor3_red_desc", resourceCulture);
            }
        }
        
        public static string NewColor4_DescriptionKey {
            get {
                return ResourceManager.GetString("NewColor4_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewColor4_blue_desc {
            get {
                return ResourceManager.GetString("NewColor4_blue_desc", resourceCulture);
            }
        }
        
        public static string NewColor4_green_desc {
            get {
                return ResourceManager.GetString("NewColor4_green_desc", resourceCulture);
            }
        }
        
        public static string NewColor4_opacity_desc {
            get {
                return ResourceManager.GetString("NewColor4_opacity_desc", resourceCulture);
            }
        }
        
        public static string NewColor4_red_desc {
            get {
                return ResourceManager.GetString("NewColor4_red_desc", resourceCulture);
            }
        }
        
        public static string NewDate_day_desc {
            get {
                return ResourceManager.GetString("NewDate_day_desc", resourceCulture);
            }
        }
        
        public static string NewDate_DescriptionKey {
            get {
                return ResourceManager.GetString("NewDate_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewDate_month_desc {
            get {
                return ResourceManager.GetString("NewDate_month_desc", resourceCulture);
            }
        }
        
        public static string NewDate_year_desc {
            get {
                return ResourceManager.GetString("NewDate_year_desc", resourceCulture);
            }
        }
        
        public static string NewDateTime0_DescriptionKey {
            get {
                return ResourceManager.GetString("NewDateTime0_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewDateTime1_DescriptionKey {
            get {
                return ResourceManager.GetString("NewDateTime1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewDateTime1_dateTime_desc {
            get {
                return ResourceManager.GetString("NewDateTime1_dateTime_desc", resourceCulture);
            }
        }
        
        public static string NewDateTime6_day_desc {
            get {
                return ResourceManager.GetString("NewDateTime6_day_desc", resourceCulture);
            }
        }
        
        public static string NewDateTime6_DescriptionKey {
            get {
                return ResourceManager.GetString("NewDateTime6_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewDateTime6_hour_desc {
            get {
                return ResourceManager.GetString("NewDateTime6_hour_desc", resourceCulture);
            }
        }
        
        public static string NewDateTime6_minute_desc {
            get {
                return ResourceManager.GetString("NewDateTime6_minute_desc", resourceCulture);
            }
        }
        
        public static string NewDateTime6_month_desc {
            get {
                return ResourceManager.GetString("NewDateTime6_month_desc", resourceCulture);
            }
        }
        
        public static string NewDateTime6_second_desc {
            get {
                return ResourceManager.GetString("NewDateTime6_second_desc", resourceCulture);
            }
        }
        
        public static string NewDateTime6_year_desc {
            get {
                return ResourceManager.GetString("NewDateTime6_year_desc", resourceCulture);
            }
        }
        
        public static string NewList0_DescriptionKey {
            get {
                return ResourceManager.GetString("NewList0_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewListV_DescriptionKey {
            get {
                return ResourceManager.GetString("NewListV_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewListV_items_desc {
            get {
                return ResourceManager.GetString("NewListV_items_desc", resourceCulture);
            }
        }
        
        public static string NewPosition_DescriptionKey {
            get {
                return ResourceManager.GetString("NewPosition_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewPosition_textValue_desc {
            get {
                return ResourceManager.GetString("NewPosition_textValue_desc", resourceCulture);
            }
        }
        
        public static string NewPosition0_DescriptionKey {
            get {
                return ResourceManager.GetString("NewPosition0_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewPosition2_DescriptionKey {
            get {
                return ResourceManager.GetString("NewPosition2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewPosition2_x_desc {
            get {
                return ResourceManager.GetString("NewPosition2_x_desc", resourceCulture);
            }
        }
        
        public static string NewPosition2_y_desc {
            get {
                return ResourceManager.GetString("NewPosition2_y_desc", resourceCulture);
            }
        }
        
        public static string NewRectangle0_DescriptionKey {
            get {
                return ResourceManager.GetString("NewRectangle0_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewRectangle1_DescriptionKey {
            get {
                return ResourceManager.GetString("NewRectangle1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewRectangle1_rectangle_desc {
            get {
                return ResourceManager.GetString("NewRectangle1_rectangle_desc", resourceCulture);
            }
        }
        
        public static string NewRectangle4_DescriptionKey {
            get {
                return ResourceManager.GetString("NewRectangle4_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewRectangle4_height_desc {
            get {
                return ResourceManager.GetString("NewRectangle4_height_desc", resourceCulture);
            }
        }
        
        public static string NewRectangle4_width_desc {
            get {
                return ResourceManager.GetString("NewRectangle4_width_desc", resourceCulture);
            }
        }
        
        public static string NewRectangle4_x_desc {
            get {
                return ResourceManager.GetString("NewRectangle4_x_desc", resourceCulture);
            }
        }
        
        public static string NewRectangle4_y_desc {
            get {
                return ResourceManager.GetString("NewRectangle4_y_desc", resourceCulture);
            }
        }
        
        public static string NewShuffleList_DescriptionKey {
            get {
                return ResourceManager.GetString("NewShuffleList_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewShuffleList_numItems_desc {
            get {
                return ResourceManager.GetString("NewShuffleList_numItems_desc", resourceCulture);
            }
        }
        
        public static string NewSize0_DescriptionKey {
            get {
                return ResourceManager.GetString("NewSize0_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewSize1_DescriptionKey {
            get {
                return ResourceManager.GetString("NewSize1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewSize1_textValue_desc {
            get {
                return ResourceManager.GetString("NewSize1_textValue_desc", resourceCulture);
            }
        }
        
        public static string NewSize2_DescriptionKey {
            get {
                return ResourceManager.GetString("NewSize2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewSize2_height_desc {
            get {
                return ResourceManager.GetString("NewSize2_height_desc", resourceCulture);
            }
        }
        
        public static string NewSize2_width_desc {
            get {
                return ResourceManager.GetString("NewSize2_width_desc", resourceCulture);
            }
        }
        
        public static string NewTable0_DescriptionKey {
            get {
                return ResourceManager.GetString("NewTable0_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewTableV_colNames_desc {
            get {
                return ResourceManager.GetString("NewTableV_colNames_desc", resourceCulture);
            }
        }
        
        public static string NewTableV_DescriptionKey {
            get {
                return ResourceManager.GetString("NewTableV_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewTime_DescriptionKey {
            get {
                return ResourceManager.GetString("NewTime_DescriptionKey", resourceCulture);
            }
        }
        
        public static string NewTime_hour_desc {
            get {
                return ResourceManager.GetString("NewTime_hour_desc", resourceCulture);
            }
        }
        
        public static string NewTime_minute_desc {
            get {
                return ResourceManager.GetString("NewTime_minute_desc", resourceCulture);
            }
        }
        
        public static string NewTime_second_desc {
            get {
                return ResourceManager.GetString("NewTime_second_desc", resourceCulture);
            }
        }
        
        public static string Now_DescriptionKey {
            get {
                return ResourceManager.GetString("Now_DescriptionKey", resourceCulture);
            }
        }
        
        public static string PI_DescriptionKey {
            get {
                return ResourceManager.GetString("PI_DescriptionKey", resourceCulture);
            }
        }
        
        public static string PositionClass_this_DescriptionKey {
            get {
                return ResourceManager.GetString("PositionClass_this_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Power_DescriptionKey {
            get {
                return ResourceManager.GetString("Power_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Power_power_desc {
            get {
                return ResourceManager.GetString("Power_power_desc", resourceCulture);
            }
        }
        
        public static string Power_value_desc {
            get {
                return ResourceManager.GetString("Power_value_desc", resourceCulture);
            }
        }
        
        public static string RandomNumber1_DescriptionKey {
            get {
                return ResourceManager.GetString("RandomNumber1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string RandomNumber1_max_desc {
            get {
                return ResourceManager.GetString("RandomNumber1_max_desc", resourceCulture);
            }
        }
        
        public static string RandomNumber2_DescriptionKey {
            get {
                return ResourceManager.GetString("RandomNumber2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string RandomNumber2_max_desc {
            get {
                return ResourceManager.GetString("RandomNumber2_max_desc", resourceCulture);
            }
        }
        
        public static string RandomNumber2_min_desc {
            get {
                return ResourceManager.GetString("RandomNumber2_min_desc", resourceCulture);
            }
        }
        
        public static string RectangleClass_this_DescriptionKey {
            get {
                return ResourceManager.GetString("RectangleClass_this_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Right_DescriptionKey {
            get {
                return ResourceManager.GetString("Right_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Right_length_desc {
            get {
                return ResourceManager.GetString("Right_length_desc", resourceCulture);
            }
        }
        
        public static string Right_value_desc {
            get {
                return ResourceManager.GetString("Right_value_desc", resourceCulture);
            }
        }
        
        public static string Round1_DescriptionKey {
            get {
                return ResourceManager.GetString("Round1_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Round1_value_desc {
            get {
                return ResourceManager.GetString("Round1_value_desc", resourceCulture);
            }
        }
        
        public static string Round2_DescriptionKey {
            get {
                return ResourceManager.GetString("Round2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Round2_places_desc {
            get {
                return ResourceManager.GetString("Round2_places_desc", resourceCulture);
            }
        }
        
        public static string Round2_value_desc {
            get {
                return ResourceManager.GetString("Round2_value_desc", resourceCulture);
            }
        }
        
        public static string SetBlueValue_DescriptionKey {
            get {
                return ResourceManager.GetString("SetBlueValue_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetBlueValue_object_desc {
            get {
                return ResourceManager.GetString("SetBlueValue_object_desc", resourceCulture);
            }
        }
        
        public static string SetBlueValue_value_desc {
            get {
                return ResourceManager.GetString("SetBlueValue_value_desc", resourceCulture);
            }
        }
        
        public static string SetBrightness_DescriptionKey {
            get {
                return ResourceManager.GetString("SetBrightness_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetBrightness_object_desc {
            get {
                return ResourceManager.GetString("SetBrightness_object_desc", resourceCulture);
            }
        }
        
        public static string SetBrightness_value_desc {
            get {
                return ResourceManager.GetString("SetBrightness_value_desc", resourceCulture);
            }
        }
        
        public static string SetDateTime_DescriptionKey {
            get {
                return ResourceManager.GetString("SetDateTime_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetDateTime_object_desc {
            get {
                return ResourceManager.GetString("SetDateTime_object_desc", resourceCulture);
            }
        }
        
        public static string SetDateTime_value_desc {
            get {
                return ResourceManager.GetString("SetDateTime_value_desc", resourceCulture);
            }
        }
        
        public static string SetDay_DescriptionKey {
            get {
                return ResourceManager.GetString("SetDay_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetDay_object_desc {
            get {
                return ResourceManager.GetString("SetDay_object_desc", resourceCulture);
            }
        }
        
        public static string SetDay_value_desc {
            get {
                return ResourceManager.GetString("SetDay_value_desc", resourceCulture);
            }
        }
        
        public static string SetGreenValue_DescriptionKey {
            get {
                return ResourceManager.GetString("SetGreenValue_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetGreenValue_object_desc {
            get {
                return ResourceManager.GetString("SetGreenValue_object_desc", resourceCulture);
            }
        }
        
        public static string SetGreenValue_value_desc {
            get {
                return ResourceManager.GetString("SetGreenValue_value_desc", resourceCulture);
            }
        }
        
        public static string SetHeight_DescriptionKey {
            get {
                return ResourceManager.GetString("SetHeight_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetHeight_object_desc {
            get {
                return ResourceManager.GetString("SetHeight_object_desc", resourceCulture);
            }
        }
        
        public static string SetHeight_value_desc {
            get {
                return ResourceManager.GetString("SetHeight_value_desc", resourceCulture);
            }
        }
        
        public static string SetHour_DescriptionKey {
            get {
                return ResourceManager.GetString("SetHour_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetHour_object_desc {
            get {
                return ResourceManager.GetString("SetHour_object_desc", resourceCulture);
            }
        }
        
        public static string SetHour_value_desc {
            get {
                return ResourceManager.GetString("SetHour_value_desc", resourceCulture);
            }
        }
        
        public static string SetHue_DescriptionKey {
            get {
                return ResourceManager.GetString("SetHue_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetHue_object_desc {
            get {
                return ResourceManager.GetString("SetHue_object_desc", resourceCulture);
            }
        }
        
        public static string SetHue_value_desc {
            get {
                return ResourceManager.GetString("SetHue_value_desc", resourceCulture);
            }
        }
        
        public static string SetMinute_DescriptionKey {
            get {
                return ResourceManager.GetString("SetMinute_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetMinute_object_desc {
            get {
                return ResourceManager.GetString("SetMinute_object_desc", resourceCulture);
            }
        }
        
        public static string SetMinute_value_desc {
            get {
                return ResourceManager.GetString("SetMinute_value_desc", resourceCulture);
            }
        }
        
        public static string SetMonth_DescriptionKey {
            get {
                return ResourceManager.GetString("SetMonth_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetMonth_object_desc {
            get {
                return ResourceManager.GetString("SetMonth_object_desc", resourceCulture);
            }
        }
        
        public static string SetMonth_value_desc {
            get {
                return ResourceManager.GetString("SetMonth_value_desc", resourceCulture);
            }
        }
        
        public static string SetOpacity_DescriptionKey {
            get {
                return ResourceManager.GetString("SetOpacity_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetOpacity_object_desc {
            get {
                return ResourceManager.GetString("SetOpacity_object_desc", resourceCulture);
            }
        }
        
        public static string SetOpacity_value_desc {
            get {
                return ResourceManager.GetString("SetOpacity_value_desc", resourceCulture);
            }
        }
        
        public static string SetPosition2_DescriptionKey {
            get {
                return ResourceManager.GetString("SetPosition2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetPosition2_object_desc {
            get {
                return ResourceManager.GetString("SetPosition2_object_desc", resourceCulture);
            }
        }
        
        public static string SetPosition2_value_desc {
            get {
                return ResourceManager.GetString("SetPosition2_value_desc", resourceCulture);
            }
        }
        
        public static string SetPosition3_DescriptionKey {
            get {
                return ResourceManager.GetString("SetPosition3_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetPosition3_object_desc {
            get {
                return ResourceManager.GetString("SetPosition3_object_desc", resourceCulture);
            }
        }
        
        public static string SetPosition3_x_desc {
            get {
                return ResourceManager.GetString("SetPosition3_x_desc", resourceCulture);
            }
        }
        
        public static string SetPosition3_y_desc {
            get {
                return ResourceManager.GetString("SetPosition3_y_desc", resourceCulture);
            }
        }
        
        public static string SetRectangle2_DescriptionKey {
            get {
                return ResourceManager.GetString("SetRectangle2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetRectangle2_object_desc {
            get {
                return ResourceManager.GetString("SetRectangle2_object_desc", resourceCulture);
            }
        }
        
        public static string SetRectangle2_value_desc {
            get {
                return ResourceManager.GetString("SetRectangle2_value_desc", resourceCulture);
            }
        }
        
        public static string SetRectangle5_DescriptionKey {
            get {
                return ResourceManager.GetString("SetRectangle5_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetRectangle5_height_desc {
            get {
                return ResourceManager.GetString("SetRectangle5_height_desc", resourceCulture);
            }
        }
        
        public static string SetRectangle5_object_desc {
            get {
                return ResourceManager.GetString("SetRectangle5_object_desc", resourceCulture);
            }
        }
        
        public static string SetRectangle5_width_desc {
            get {
                return ResourceManager.GetString("SetRectangle5_width_desc", resourceCulture);
            }
        }
        
        public static string SetRectangle5_x_desc {
            get {
                return ResourceManager.GetString("SetRectangle5_x_desc", resourceCulture);
            }
        }
        
        public static string SetRectangle5_y_desc {
            get {
                return ResourceManager.GetString("SetRectangle5_y_desc", resourceCulture);
            }
        }
        
        public static string SetRedValue_DescriptionKey {
            get {
                return ResourceManager.GetString("SetRedValue_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetRedValue_object_desc {
            get {
                return ResourceManager.GetString("SetRedValue_object_desc", resourceCulture);
            }
        }
        
        public static string SetRedValue_value_desc {
            get {
                return ResourceManager.GetString("SetRedValue_value_desc", resourceCulture);
            }
        }
        
        public static string SetSaturation_DescriptionKey {
            get {
                return ResourceManager.GetString("SetSaturation_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetSaturation_object_desc {
            get {
                return ResourceManager.GetString("SetSaturation_object_desc", resourceCulture);
            }
        }
        
        public static string SetSaturation_value_desc {
            get {
                return ResourceManager.GetString("SetSaturation_value_desc", resourceCulture);
            }
        }
        
        public static string SetSecond_DescriptionKey {
            get {
                return ResourceManager.GetString("SetSecond_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetSecond_object_desc {
            get {
                return ResourceManager.GetString("SetSecond_object_desc", resourceCulture);
            }
        }
        
        public static string SetSecond_value_desc {
            get {
                return ResourceManager.GetString("SetSecond_value_desc", resourceCulture);
            }
        }
        
        public static string SetSize2_DescriptionKey {
            get {
                return ResourceManager.GetString("SetSize2_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetSize2_object_desc {
            get {
                return ResourceManager.GetString("SetSize2_object_desc", resourceCulture);
            }
        }
        
        public static string SetSize2_value_desc {
            get {
                return ResourceManager.GetString("SetSize2_value_desc", resourceCulture);
            }
        }
        
        public static string SetSize3_DescriptionKey {
            get {
                return ResourceManager.GetString("SetSize3_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetSize3_height_desc {
            get {
                return ResourceManager.GetString("SetSize3_height_desc", resourceCulture);
            }
        }
        
        public static string SetSize3_object_desc {
            get {
                return ResourceManager.GetString("SetSize3_object_desc", resourceCulture);
            }
        }
        
        public static string SetSize3_width_desc {
            get {
                return ResourceManager.GetString("SetSize3_width_desc", resourceCulture);
            }
        }
        
        public static string SetWidth_DescriptionKey {
            get {
                return ResourceManager.GetString("SetWidth_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetWidth_object_desc {
            get {
                return ResourceManager.GetString("SetWidth_object_desc", resourceCulture);
            }
        }
        
        public static string SetWidth_value_desc {
            get {
                return ResourceManager.GetString("SetWidth_value_desc", resourceCulture);
            }
        }
        
        public static string SetXpos_DescriptionKey {
            get {
                return ResourceManager.GetString("SetXpos_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetXpos_object_desc {
            get {
                return ResourceManager.GetString("SetXpos_object_desc", resourceCulture);
            }
        }
        
        public static string SetXpos_value_desc {
            get {
                return ResourceManager.GetString("SetXpos_value_desc", resourceCulture);
            }
        }
        
        public static string SetYear_DescriptionKey {
            get {
                return ResourceManager.GetString("SetYear_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetYear_object_desc {
            get {
                return ResourceManager.GetString("SetYear_object_desc", resourceCulture);
            }
        }
        
        public static string SetYear_value_desc {
            get {
                return ResourceManager.GetString("SetYear_value_desc", resourceCulture);
            }
        }
        
        public static string SetYpos_DescriptionKey {
            get {
                return ResourceManager.GetString("SetYpos_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SetYpos_object_desc {
            get {
                return ResourceManager.GetString("SetYpos_object_desc", resourceCulture);
            }
        }
        
        public static string SetYpos_value_desc {
            get {
                return ResourceManager.GetString("SetYpos_value_desc", resourceCulture);
            }
        }
        
        public static string ShortDateString_DescriptionKey {
            get {
                return ResourceManager.GetString("ShortDateString_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ShortDateString_object_desc {
            get {
                return ResourceManager.GetString("ShortDateString_object_desc", resourceCulture);
            }
        }
        
        public static string ShortTimeString_DescriptionKey {
            get {
                return ResourceManager.GetString("ShortTimeString_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ShortTimeString_object_desc {
            get {
                return ResourceManager.GetString("ShortTimeString_object_desc", resourceCulture);
            }
        }
        
        public static string ShuffleListItems_DescriptionKey {
            get {
                return ResourceManager.GetString("ShuffleListItems_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ShuffleListItems_list_desc {
            get {
                return ResourceManager.GetString("ShuffleListItems_list_desc", resourceCulture);
            }
        }
        
        public static string ShuffleTableRows_DescriptionKey {
            get {
                return ResourceManager.GetString("ShuffleTableRows_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ShuffleTableRows_table_desc {
            get {
                return ResourceManager.GetString("ShuffleTableRows_table_desc", resourceCulture);
            }
        }
        
        public static string Sign_DescriptionKey {
            get {
                return ResourceManager.GetString("Sign_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Sign_value_desc {
            get {
                return ResourceManager.GetString("Sign_value_desc", resourceCulture);
            }
        }
        
        public static string Sin_DescriptionKey {
            get {
                return ResourceManager.GetString("Sin_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Sin_value_desc {
            get {
                return ResourceManager.GetString("Sin_value_desc", resourceCulture);
            }
        }
        
        public static string Sinh_DescriptionKey {
            get {
                return ResourceManager.GetString("Sinh_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Sinh_value_desc {
            get {
                return ResourceManager.GetString("Sinh_value_desc", resourceCulture);
            }
        }
        
        public static string SizeClass_this_DescriptionKey {
            get {
                return ResourceManager.GetString("SizeClass_this_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SizePositionClass_this_DescriptionKey {
            get {
                return ResourceManager.GetString("SizePositionClass_this_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SplitString_delimiter_desc {
            get {
                return ResourceManager.GetString("SplitString_delimiter_desc", resourceCulture);
            }
        }
        
        public static string SplitString_DescriptionKey {
            get {
                return ResourceManager.GetString("SplitString_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SplitString_value_desc {
            get {
                return ResourceManager.GetString("SplitString_value_desc", resourceCulture);
            }
        }
        
        public static string StringLength_DescriptionKey {
            get {
                return ResourceManager.GetString("StringLength_DescriptionKey", resourceCulture);
            }
        }
        
        public static string StringLength_value_desc {
            get {
                return ResourceManager.GetString("StringLength_value_desc", resourceCulture);
            }
        }
        
        public static string SwapListItems_DescriptionKey {
            get {
                return ResourceManager.GetString("SwapListItems_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SwapListItems_item1_desc {
            get {
                return ResourceManager.GetString("SwapListItems_item1_desc", resourceCulture);
            }
        }
        
        public static string SwapListItems_item2_desc {
            get {
                return ResourceManager.GetString("SwapListItems_item2_desc", resourceCulture);
            }
        }
        
        public static string SwapListItems_list_desc {
            get {
                return ResourceManager.GetString("SwapListItems_list_desc", resourceCulture);
            }
        }
        
        public static string SwapTableRows_DescriptionKey {
            get {
                return ResourceManager.GetString("SwapTableRows_DescriptionKey", resourceCulture);
            }
        }
        
        public static string SwapTableRows_row1_desc {
            get {
                return ResourceManager.GetString("SwapTableRows_row1_desc", resourceCulture);
            }
        }
        
        public static string SwapTableRows_row2_desc {
            get {
                return ResourceManager.GetString("SwapTableRows_row2_desc", resourceCulture);
            }
        }
        
        public static string SwapTableRows_table_desc {
            get {
                return ResourceManager.GetString("SwapTableRows_table_desc", resourceCulture);
            }
        }
        
        public static string SystemTic_DescriptionKey {
            get {
                return ResourceManager.GetString("SystemTic_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Tan_DescriptionKey {
            get {
                return ResourceManager.GetString("Tan_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Tan_value_desc {
            get {
                return ResourceManager.GetString("Tan_value_desc", resourceCulture);
            }
        }
        
        public static string Tanh_DescriptionKey {
            get {
                return ResourceManager.GetString("Tanh_DescriptionKey", resourceCulture);
            }
        }
        
        public static string Tanh_value_desc {
            get {
                return ResourceManager.GetString("Tanh_value_desc", resourceCulture);
            }
        }
        
        public static string ToLower_DescriptionKey {
            get {
                return ResourceManager.GetString("ToLower_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ToLower_value_desc {
            get {
                return ResourceManager.GetString("ToLower_value_desc", resourceCulture);
            }
        }
        
        public static string ToNumber_DescriptionKey {
            get {
                return ResourceManager.GetString("ToNumber_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ToNumber_value_desc {
            get {
                return ResourceManager.GetString("ToNumber_value_desc", resourceCulture);
            }
        }
        
        public static string ToString_DescriptionKey {
            get {
                return ResourceManager.GetString("ToString_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ToString_object_desc {
            get {
                return ResourceManager.GetString("ToString_object_desc", resourceCulture);
            }
        }
        
        public static string ToUpper_DescriptionKey {
            get {
                return ResourceManager.GetString("ToUpper_DescriptionKey", resourceCulture);
            }
        }
        
        public static string ToUpper_value_desc {
            get {
                return ResourceManager.GetString("ToUpper_value_desc", resourceCulture);
            }
        }
    }
}
