namespace Obdenix {
    public partial class Resources {
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListAccumulateStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListAccumulateStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListAccumulateStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListAccumulateStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListAddColumnStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListAddColumnStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListAddLookupColumnStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListAddLookupColumnStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListAggregateStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListAggregateStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListAggregateStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListAggregateStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListCaseChangeStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListCaseChangeStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListChangeTypeColumnStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListChangeTypeColumnStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListDurationStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListDurationStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListDurationStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListDurationStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepAddColumnInfo_ColumnCreationCodeIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddColumnInfo_ColumnCreationCodeIsNotValidForStep_0_O" +
                        "fDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepAddLookupColumnInfo_LookupDataSourceNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddLookupColumnInfo_LookupDataSourceNameIsNotValidForS" +
                        "tep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepAddLookupColumnInfo_LookupResultColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddLookupColumnInfo_LookupResultColumnNameIsNotValidFor" +
                        "Step_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepAddLookupColumnInfo_LookupSourceColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddLookupColumnInfo_LookupSourceColumnNameIsNotValidFor" +
                        "Step_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepAddLookupColumnInfo_LookupTargetColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddLookupColumnInfo_LookupTargetColumnNameIsNotValidFor" +
                        "Step_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepAddSourceInfo_AddBaseDataSource {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddSourceInfo_AddBaseDataSource", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepAddSourceInfo_SourceIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddSourceInfo_SourceIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepCaseChangeInfo_ColumnText {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepCaseChangeInfo_ColumnText", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepColumnBasedInfo_ColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepColumnBasedInfo_ColumnNameIsNotValidForStep_0_OfDatafl" +
                        "ow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepFilterByDateTimeColumnsInfo_FilterListIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepFilterByDateTimeColumnsInfo_FilterListIsNotValidForStep" +
                        "_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepFilterInfo_RowFilterScriptIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepFilterInfo_RowFilterScriptIsNotValidForStep_0_OfDataflo" +
                        "w_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepFormatDateTimeInfo_SetDate_TimeFormat_asString_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepFormatDateTimeInfo_SetDate_TimeFormat_asString_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepFormatNumberInfo_SetFormatForNumber_asString_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepFormatNumberInfo_SetFormatForNumber_asString_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepJoinInfo_LeftKeyColumnNamesAreNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepJoinInfo_LeftKeyColumnNamesAreNotValidForStep_0_OfDataf" +
                        "low_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepJoinInfo_RightKeyColumnNamesAreNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepJoinInfo_RightKeyColumnNamesAreNotValidForStep_0_OfDat" +
                        "aflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepJoinInfo_RightSourceIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepJoinInfo_RightSourceIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepParseTableFromJsonInfo_ParseTableFromJsonText {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepParseTableFromJsonInfo_ParseTableFromJsonText", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepParseTableFromXmlInfo_ParseTableFromXmlText {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepParseTableFromXmlInfo_ParseTableFromXmlText", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepRemoveDuplicatesInfo_RemoveDuplicates {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRemoveDuplicatesInfo_RemoveDuplicates", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepRenameColumnInfo_NewColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRenameColumnInfo_NewColumnNameIsNotValidForStep_0_OfDat" +
                        "aflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsDefinedMoreThanOnceForStep_0_OfData {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsDefinedMoreT" +
                        "hanOnceForStep_0_OfData", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsEmptyForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsEmptyForStep" +
                        "_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsNotValidForS" +
                        "tep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepRenameColumnsInfo_NoColumnsDefinedForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRenameColumnsInfo_NoColumnsDefinedForStep_0_OfDataflow_" +
                        "1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepReorderColumnsInfo_ColumnListIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepReorderColumnsInfo_ColumnListIsNotValidForStep_0_OfD" +
                        "ataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepSwitchRowsColumnsInfo_SwitchRows_Columns {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepSwitchRowsColumnsInfo_SwitchRows_Columns", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepTakeLastInfo_LastValueIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepTakeLastInfo_LastValueIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepTakeRangeInfo_CountValueIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepTakeRangeInfo_CountValueIsNotValidForStep_0_OfDataflow_" +
                        "1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepTakeRowRangeInfo_SelectDataRows {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepTakeRowRangeInfo_SelectDataRows", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepTakeTopInfo_TopValueIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepTakeTopInfo_TopValueIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepUnionInfo_UnionSourceIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepUnionInfo_UnionSourceIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementAppliedStepUpdateColumnInfo_ColumnUpdateScriptIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepUpdateColumnInfo_ColumnUpdateScriptIsNotValidForStep_0_" +
                        "OfDataflow_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementExtraSourceInfo_SourceIsNotValidAsExtraSource_ {
            get {
                return ResourceManager.GetString("QueryListElementExtraSourceInfo_SourceIsNotValidAsExtraSource_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementInfo_NoUniqueColumnNameCanBeFoundOrGenerated_TheTableContainsTooM {
            get {
                return ResourceManager.GetString("QueryListElementInfo_NoUniqueColumnNameCanBeFoundOrGenerated_TheTableContainsTooM", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementInfo_TheTableToSwitchRowsAndColumnsIsEmpty_ {
            get {
                return ResourceManager.GetString("QueryListElementInfo_TheTableToSwitchRowsAndColumnsIsEmpty_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementParameterInfo_DefaultValueIsNotValidBoolean_0_ {
            get {
                return ResourceManager.GetString("QueryListElementParameterInfo_DefaultValueIsNotValidBoolean_0_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementParameterInfo_DefaultValueIsNotValidBoolean_0_1_ {
            get {
                return ResourceManager.GetString("QueryListElementParameterInfo_DefaultValueIsNotValidBoolean_0_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementParameterInfo_DefaultValueIsNotValidNumber_0_ {
            get {
                return ResourceManager.GetString("QueryListElementParameterInfo_DefaultValueIsNotValidNumber_0_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementParameterInfo_DefaultValueIsNotValidNumber_0_1_ {
            get {
                return ResourceManager.GetString("QueryListElementParameterInfo_DefaultValueIsNotValidNumber_0_1_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementParameterInfo_NameMustBeDefined {
            get {
                return ResourceManager.GetString("QueryListElementParameterInfo_NameMustBeDefined", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementParameterInfo_NameMustBeDefined_0_ {
            get {
                return ResourceManager.GetString("QueryListElementParameterInfo_NameMustBeDefined_0_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListElementVariableInfo_NameIsNotValidAsVariableName_ {
            get {
                return ResourceManager.GetString("QueryListElementVariableInfo_NameIsNotValidAsVariableName_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListFilterByDateTimeColumnsStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListFilterByDateTimeColumnsStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListFilterByDateTimeColumnsStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListFilterByDateTimeColumnsStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListFilterStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListFilterStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListFormatDateTimeStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListFormatDateTimeStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListFormatDateTimeStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListFormatDateTimeStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListFormatNumberStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListFormatNumberStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListFormatNumberStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListFormatNumberStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListJoinStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListJoinStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListLowercaseStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListLowercaseStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListLowercaseStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListLowercaseStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListParseTableFromJsonStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListParseTableFromJsonStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListParseTableFromJsonStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListParseTableFromJsonStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListParseTableFromXmlStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListParseTableFromXmlStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListParseTableFromXmlStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListParseTableFromXmlStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListRemoveColumnsStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListRemoveColumnsStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListRemoveDuplicatesStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListRemoveDuplicatesStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListRenameColumnsStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListRenameColumnsStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListReorderColumnStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListReorderColumnStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListReplaceTextStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListReplaceTextStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListReplaceTextStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListReplaceTextStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListSortColumnsStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListSortColumnsStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListStepCategory_Calculations {
            get {
                return ResourceManager.GetString("QueryListStepCategory_Calculations", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListStepCategory_EditColumnsAndTables {
            get {
                return ResourceManager.GetString("QueryListStepCategory_EditColumnsAndTables", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListStepCategory_EmptyStateText {
            get {
                return ResourceManager.GetString("QueryListStepCategory_EmptyStateText", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListStepCategory_FilterAndSort {
            get {
                return ResourceManager.GetString("QueryListStepCategory_FilterAndSort", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListStepCategory_LimitRows {
            get {
                return ResourceManager.GetString("QueryListStepCategory_LimitRows", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListStepCategory_ManipulateColumnData {
            get {
                return ResourceManager.GetString("QueryListStepCategory_ManipulateColumnData", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListStepCategory_ParseTable {
            get {
                return ResourceManager.GetString("QueryListStepCategory_ParseTable", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListStepCategory_UniteTables {
            get {
                return ResourceManager.GetString("QueryListStepCategory_UniteTables", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListSwitchRowsColumnsStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListSwitchRowsColumnsStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListTakeRangeStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListTakeRangeStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListTimeDifferenceStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListTimeDifferenceStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListTimeDifferenceStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListTimeDifferenceStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListUnionStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListUnionStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListUnionStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListUnionStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListUpdateColumnStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListUpdateColumnStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListUppercaseStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListUppercaseStep_PreviewDescription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string QueryListUppercaseStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListUppercaseStep_PreviewInfo", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string RadioButtonInfo_GroupNameMustBeDefinedForRadioButton_ {
            get {
                return ResourceManager.GetString("RadioButtonInfo_GroupNameMustBeDefinedForRadioButton_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string RectangleInfo_BorderRadius {
            get {
                return ResourceManager.GetString("RectangleInfo_BorderRadius", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReflectionChecks_CheckExistenceOf_F_0_1_2 {
            get {
                return ResourceManager.GetString("ReflectionChecks_CheckExistenceOf_F_0_1_2", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReflectionChecks_CheckExistenceOf_M_0_1_2 {
            get {
                return ResourceManager.GetString("ReflectionChecks_CheckExistenceOf_M_0_1_2", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReflectionChecks_CheckExistenceOf_P_0_1_2 {
            get {
                return ResourceManager.GetString("ReflectionChecks_CheckExistenceOf_P_0_1_2", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReflectionChecksDialog_Intro {
            get {
                return ResourceManager.GetString("ReflectionChecksDialog_Intro", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReflectionChecksDialog_Messages {
            get {
                return ResourceManager.GetString("ReflectionChecksDialog_Messages", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadFlowHelper__0_CannotBeUsedToLoadAReloadFlowAndThereforeMustBeTheLastEle {
            get {
                return ResourceManager.GetString("ReloadFlowHelper__0_CannotBeUsedToLoadAReloadFlowAndThereforeMustBeTheLastEle" +
                        "", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadFlowHelper__0_CannotStartAReloadFlowBecauseItCannotLoadReloadFlowElemen {
            get {
                return ResourceManager.GetString("ReloadFlowHelper__0_CannotStartAReloadFlowBecauseItCannotLoadReloadFlowElemen" +
                        "", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadFlowHelper__0_MustBeTheLastElementInAReloadFlow_BecauseItCannotLoadRelo {
            get {
                return ResourceManager.GetString("ReloadFlowHelper__0_MustBeTheLastElementInAReloadFlow_BecauseItCannotLoadRelo" +
                        "", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadFlowHelper_TheOldAndTheNewElementMustBeOfTheSameTypeToExchangeThem_ {
            get {
                return ResourceManager.GetString("ReloadFlowHelper_TheOldAndTheNewElementMustBeOfTheSameTypeToExchangeThem_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadIndicator_DefinesTheCriterionAccordingToWhichTheDataSourceIsLoaded_ {
            get {
                return ResourceManager.GetString("ReloadIndicator_DefinesTheCriterionAccordingToWhichTheDataSourceIsLoaded_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadIndicator_Enabled {
            get {
                return ResourceManager.GetString("ReloadIndicator_Enabled", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadIndicator_ReloadFlowsTriggeredByThisDatasource {
            get {
                return ResourceManager.GetString("ReloadIndicator_ReloadFlowsTriggeredByThisDatasource", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadIndicator_ReloadFlowsTriggeredByThisDatasourceToolTip {
            get {
                return ResourceManager.GetString("ReloadIndicator_ReloadFlowsTriggeredByThisDatasourceToolTip", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadIndicator_ReloadInterval_inSec_ {
            get {
                return ResourceManager.GetString("ReloadIndicator_ReloadInterval_inSec_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadIndicator_ReloadState {
            get {
                return ResourceManager.GetString("ReloadIndicator_ReloadState", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadIndicator_RemoveThisDatasourceFromAllReloadFlows_ {
            get {
                return ResourceManager.GetString("ReloadIndicator_RemoveThisDatasourceFromAllReloadFlows_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadIndicator_ResettedReloadState_SinceTheDatasourceIsNotLoadedFromAnyRelo {
            get {
                return ResourceManager.GetString("ReloadIndicator_ResettedReloadState_SinceTheDatasourceIsNotLoadedFromAnyRelo" +
                        "", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadIndicator_SourcesAreOnlyAvailableForDataflows_ {
            get {
                return ResourceManager.GetString("ReloadIndicator_SourcesAreOnlyAvailableForDataflows_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadIndicator_TriggerSources {
            get {
                return ResourceManager.GetString("ReloadIndicator_TriggerSources", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadIndicator_YouNeedToDefineAValidValueAsReloadIntervalForTheListDataType {
            get {
                return ResourceManager.GetString("ReloadIndicator_YouNeedToDefineAValidValueAsReloadIntervalForTheListDataType" +
                        "", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadState_Manual {
            get {
                return ResourceManager.GetString("ReloadState_Manual", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadState_OnDataflowSource {
            get {
                return ResourceManager.GetString("ReloadState_OnDataflowSource", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadState_OnReloadFlow {
            get {
                return ResourceManager.GetString("ReloadState_OnReloadFlow", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadState_OnStartup {
            get {
                return ResourceManager.GetString("ReloadState_OnStartup", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadState_Periodic {
            get {
                return ResourceManager.GetString("ReloadState_Periodic", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadState_PushOnly {
            get {
                return ResourceManager.GetString("ReloadState_PushOnly", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadState_Startup {
            get {
                return ResourceManager.GetString("ReloadState_Startup", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadState_Subscription {
            get {
                return ResourceManager.GetString("ReloadState_Subscription", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadState_TriggeredByFlow {
            get {
                return ResourceManager.GetString("ReloadState_TriggeredByFlow", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadState_TriggeredBySource {
            get {
                return ResourceManager.GetString("ReloadState_TriggeredBySource", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ReloadState_Unknown {
            get {
                return ResourceManager.GetString("ReloadState_Unknown", resourceCulture);
            }
        }

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string RenameStepNameDialog_NewStepName {
            get {
                return ResourceManager.GetString("RenameStepNameDialog_NewStepName", resourceCulture);
            }
        }

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string RenameStepNameDialog_StepNameCannotBeNull {
            get {
                return ResourceManager.GetString("RenameStepNameDialog_StepNameCannotBeNull", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string RenameStepNameDialog_WindowTitle {
            get {
                return ResourceManager.GetString("RenameStepNameDialog_WindowTitle", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string RenameVariableDialog_NewName {
            get {
                return ResourceManager.GetString("RenameVariableDialog_NewName", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string RenameVariableDialog_RenameVariable {
            get {
                return ResourceManager.GetString("RenameVariableDialog_RenameVariable", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string RenameVariableDialog_VariableNameIsMissing_ {
            get {
                return ResourceManager.GetString("RenameVariableDialog_VariableNameIsMissing_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ResizeGrip_ToolTip {
            get {
                return ResourceManager.GetString("ResizeGrip_ToolTip", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ResourceBasedReloadableListElementInfo_ResourceIsInvalid_ {
            get {
                return ResourceManager.GetString("ResourceBasedReloadableListElementInfo_ResourceIsInvalid_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ResourceInfoCollectionExtensions_Add_ManageDifferentFiles {
            get {
                return ResourceManager.GetString("ResourceInfoCollectionExtensions_Add_ManageDifferentFiles", resourceCulture);
            }
        }

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ResourceInfoCollectionExtensions_Resources {
            get {
                return ResourceManager.GetString("ResourceInfoCollectionExtensions_Resources", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ResourcePropertyEditor_SelectResource {
            get {
                return ResourceManager.GetString("ResourcePropertyEditor_SelectResource", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ResourceReloadIndicator_DefinesTheCriterionAccordingToWhichTheDataSourceIsLoaded_ {
            get {
                return ResourceManager.GetString("ResourceReloadIndicator_DefinesTheCriterionAccordingToWhichTheDataSourceIsLoaded" +
                        "_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ResourceSelector_BaseUrl {
            get {
                return ResourceManager.GetString("ResourceSelector_BaseUrl", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ResourceSelector_ContentHeadersWillOnlyBeSent_IfContentIsAllowed_ThisIsNotTru {
            get {
                return ResourceManager.GetString("ResourceSelector_ContentHeadersWillOnlyBeSent_IfContentIsAllowed_ThisIsNotTru" +
                        "", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ResourceSelector_CouldNotAddHeaders_ {
            get {
                return ResourceManager.GetString("ResourceSelector_CouldNotAddHeaders_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ResourceSelector_DefineRequestHeadersOrBody {
            get {
                return ResourceManager.GetString("ResourceSelector_DefineRequestHeadersOrBody", resourceCulture);
            }
        }
    }
}
