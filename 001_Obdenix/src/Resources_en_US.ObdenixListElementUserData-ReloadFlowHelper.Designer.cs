namespace Obdenix {
    public partial class Resources_en_US {
        
        public static string ObdenixListElementUserData_CannotWriteToResourcesOfType_0_ {
            get {
                return ResourceManager.GetString("ObdenixListElementUserData_CannotWriteToResourcesOfType_0_", resourceCulture);
            }
        }
        
        public static string ObdenixListElementUserData_CouldNotFindResourceWithGivenID {
            get {
                return ResourceManager.GetString("ObdenixListElementUserData_CouldNotFindResourceWithGivenID", resourceCulture);
            }
        }
        
        public static string PhotoFramelnfo_NumberOfSecondsBetweenTwoImages {
            get {
                return ResourceManager.GetString("PhotoFramelnfo_NumberOfSecondsBetweenTwoImages", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_Application_client_ID {
            get {
                return ResourceManager.GetString("PowerBiDialog_Application_client_ID", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_Dashboard {
            get {
                return ResourceManager.GetString("PowerBiDialog_Dashboard", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_Directory_tenant_ID {
            get {
                return ResourceManager.GetString("PowerBiDialog_Directory_tenant_ID", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_LogIn {
            get {
                return ResourceManager.GetString("PowerBiDialog_LogIn", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_NoDashboardsWereFound_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_NoDashboardsWereFound_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_NoGroupsWereFound_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_NoGroupsWereFound_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_NoReportsWereFound_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_NoReportsWereFound_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_NoTilesWereFound_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_NoTilesWereFound_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_OneOrMoreInputsAreMissing_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_OneOrMoreInputsAreMissing_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_PleaseSelectATileOrAReport_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_PleaseSelectATileOrAReport_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_PowerBI {
            get {
                return ResourceManager.GetString("PowerBiDialog_PowerBI", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_Report {
            get {
                return ResourceManager.GetString("PowerBiDialog_Report", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_SharedWorkspace {
            get {
                return ResourceManager.GetString("PowerBiDialog_SharedWorkspace", resourceCulture);
            }
        }
        
        public static string PowerBiTileInfo_PowerBIElement {
            get {
                return ResourceManager.GetString("PowerBiTileInfo_PowerBIElement", resourceCulture);
            }
        }
        
        public static string PreviewDialog_UnknownError_ResultsetEmpty_MakeYouHaveTheRightsToAccessData {
            get {
                return ResourceManager.GetString("PreviewDialog_UnknownError_ResultsetEmpty_MakeYouHaveTheRightsToAccessData", resourceCulture);
            }
        }
        
        public static string ProjectColorsDialog_ChangingColor_ {
            get {
                return ResourceManager.GetString("ProjectColorsDialog_ChangingColor_", resourceCulture);
            }
        }
        
        public static string ProjectColorsDialog_Title {
            get {
                return ResourceManager.GetString("ProjectColorsDialog_Title", resourceCulture);
            }
        }
        
        public static string PropertyGrid_EditChart {
            get {
                return ResourceManager.GetString("PropertyGrid_EditChart", resourceCulture);
            }
        }
        
        public static string PropertyGrid_EmptyStateText {
            get {
                return ResourceManager.GetString("PropertyGrid_EmptyStateText", resourceCulture);
            }
        }
        
        public static string PropertyGrid_MultipleSelection {
            get {
                return ResourceManager.GetString("PropertyGrid_MultipleSelection", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Padding {
            get {
                return ResourceManager.GetString("PropertyGrid_Padding", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Background {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Background", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Bar {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Bar", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Body {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Body", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Border {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Border", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Header {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Header", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Knob {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Knob", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Needle {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Needle", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Signal {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Signal", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Text {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Text", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Tick {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Tick", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Value {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Value", resourceCulture);
            }
        }
        
        public static string PropertyGrid_TitleAndSubtitle {
            get {
                return ResourceManager.GetString("PropertyGrid_TitleAndSubtitle", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Tooltip_Fixed {
            get {
                return ResourceManager.GetString("PropertyGrid_Tooltip_Fixed", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Tooltip_Visibility {
            get {
                return ResourceManager.GetString("PropertyGrid_Tooltip_Visibility", resourceCulture);
            }
        }
        
        public static string PropertyGrid_TransitionEffect {
            get {
                return ResourceManager.GetString("PropertyGrid_TransitionEffect", resourceCulture);
            }
        }
        
        public static string PropertyGridEditorNullableColorPicker_Global {
            get {
                return ResourceManager.GetString("PropertyGridEditorNullableColorPicker_Global", resourceCulture);
            }
        }
        
        public static string PropertyGridEditorNullableColorPicker_Recent {
            get {
                return ResourceManager.GetString("PropertyGridEditorNullableColorPicker_Recent", resourceCulture);
            }
        }
        
        public static string PropertyInfo_NameIsNotValidAsPropertyName_ {
            get {
                return ResourceManager.GetString("PropertyInfo_NameIsNotValidAsPropertyName_", resourceCulture);
            }
        }
        
        public static string QRCodeInfoEditor_QRCODE {
            get {
                return ResourceManager.GetString("QRCodeInfoEditor_QRCODE", resourceCulture);
            }
        }
        
        public static string QueryListAccumulateStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListAccumulateStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListAccumulateStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListAccumulateStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListAddColumnStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListAddColumnStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListAddColumnStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListAddColumnStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListAddLookupColumnStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListAddLookupColumnStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListAddLookupColumnStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListAddLookupColumnStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListAggregateStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListAggregateStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListAggregateStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListAggregateStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListChangeTypeColumnStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListChangeTypeColumnStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListChangeTypeColumnStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListChangeTypeColumnStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepAddColumnInfo_ColumnCreationCodeIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddColumnInfo_ColumnCreationCodeIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepAddLookupColumnInfo_LookupDataSourceNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddLookupColumnInfo_LookupDataSourceNameIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepAddLookupColumnInfo_LookupResultColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddLookupColumnInfo_LookupResultColumnNameIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepAddLookupColumnInfo_LookupSourceColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddLookupColumnInfo_LookupSourceColumnNameIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepAddLookupColumnInfo_LookupTargetColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddLookupColumnInfo_LookupTargetColumnNameIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepAddSourceInfo_SourceIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepAddSourceInfo_SourceIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepColumnBasedInfo_ColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepColumnBasedInfo_ColumnNameIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepFilterByDateTimeColumnsInfo_FilterListIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepFilterByDateTimeColumnsInfo_FilterListIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepFilterInfo_RowFilterScriptIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepFilterInfo_RowFilterScriptIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepFormatDateTimeInfo_SetDate_TimeFormat_asString_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepFormatDateTimeInfo_SetDate_TimeFormat_asString_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepFormatNumberInfo_SetFormatForNumber_asString_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepFormatNumberInfo_SetFormatForNumber_asString_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepJoinInfo_LeftKeyColumnNamesAreNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepJoinInfo_LeftKeyColumnNamesAreNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepJoinInfo_RightKeyColumnNamesAreNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepJoinInfo_RightKeyColumnNamesAreNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepJoinInfo_RightSourceIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepJoinInfo_RightSourceIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepLowercaseInfo_LowercaseColumnText {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepLowercaseInfo_LowercaseColumnText", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepParseTableFromJsonInfo_ParseTableFromJsonText {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepParseTableFromJsonInfo_ParseTableFromJsonText", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepParseTableFromXmlInfo_ParseTableFromXmlText {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepParseTableFromXmlInfo_ParseTableFromXmlText", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepRemoveDuplicatesInfo_RemoveDuplicates {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRemoveDuplicatesInfo_RemoveDuplicates", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepRenameColumnInfo_NewColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRenameColumnInfo_NewColumnNameIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsDefinedMoreThanOnceForStep_0_OfData {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsDefinedMoreThanOnceForStep_0_OfData", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsEmptyForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsEmptyForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepRenameColumnsInfo_NoColumnsDefinedForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepRenameColumnsInfo_NoColumnsDefinedForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepReorderColumnsInfo_ColumnListIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepReorderColumnsInfo_ColumnListIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepSwitchRowsColumnsInfo_SwitchRows_Columns {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepSwitchRowsColumnsInfo_SwitchRows_Columns", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepTakeLastInfo_LastValueIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepTakeLastInfo_LastValueIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepTakeRangeInfo_CountValueIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepTakeRangeInfo_CountValueIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepTakeTopInfo_TopValueIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepTakeTopInfo_TopValueIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepUnionInfo_UnionSourceIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepUnionInfo_UnionSourceIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepUpdateColumnInfo_ColumnUpdateScriptIsNotValidForStep_0_OfDataflow_1_ {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepUpdateColumnInfo_ColumnUpdateScriptIsNotValidForStep_0_OfDataflow_1_", resourceCulture);
            }
        }
        
        public static string QueryListElementAppliedStepUppercaseInfo_UppercaseColumnText {
            get {
                return ResourceManager.GetString("QueryListElementAppliedStepUppercaseInfo_UppercaseColumnText", resourceCulture);
            }
        }
        
        public static string QueryListElementExtraSourceInfo_SourceIsNotValidAsExtraSource_ {
            get {
                return ResourceManager.GetString("QueryListElementExtraSourceInfo_SourceIsNotValidAsExtraSource_", resourceCulture);
            }
        }
        
        public static string QueryListElementInfo_NoUniqueColumnNameCanBeFoundOrGenerated_TheTableContainsTooM {
            get {
                return ResourceManager.GetString("QueryListElementInfo_NoUniqueColumnNameCanBeFoundOrGenerated_TheTableContainsTooM", resourceCulture);
            }
        }
        
        public static string QueryListElementInfo_TheTableToSwitchRowsAndColumnsIsEmpty_ {
            get {
                return ResourceManager.GetString("QueryListElementInfo_TheTableToSwitchRowsAndColumnsIsEmpty_", resourceCulture);
            }
        }
        
        public static string QueryListElementVariableInfo_NameIsNotValidAsVariableName_ {
            get {
                return ResourceManager.GetString("QueryListElementVariableInfo_NameIsNotValidAsVariableName_", resourceCulture);
            }
        }
        
        public static string QueryListFilterByDateTimeColumnsStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListFilterByDateTimeColumnsStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListFilterByDateTimeColumnsStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListFilterByDateTimeColumnsStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListFilterStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListFilterStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListFilterStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListFilterStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListFormatDateTimeStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListFormatDateTimeStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListFormatDateTimeStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListFormatDateTimeStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListFormatNumberStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListFormatNumberStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListFormatNumberStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListFormatNumberStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListJoinStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListJoinStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListJoinStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListJoinStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListLowercaseStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListLowercaseStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListLowercaseStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListLowercaseStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListParseTableFromJsonStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListParseTableFromJsonStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListParseTableFromJsonStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListParseTableFromJsonStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListParseTableFromXmlStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListParseTableFromXmlStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListParseTableFromXmlStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListParseTableFromXmlStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListRemoveColumnsStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListRemoveColumnsStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListRemoveColumnsStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListRemoveColumnsStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListRemoveDuplicatesStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListRemoveDuplicatesStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListRemoveDuplicatesStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListRemoveDuplicatesStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListRenameColumnsStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListRenameColumnsStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListRenameColumnsStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListRenameColumnsStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListReorderColumnStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListReorderColumnStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListReorderColumnStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListReorderColumnStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListReplaceTextStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListReplaceTextStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListReplaceTextStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListReplaceTextStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListSortColumnsStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListSortColumnsStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListSortColumnsStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListSortColumnsStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListStepCategory_Calculations {
            get {
                return ResourceManager.GetString("QueryListStepCategory_Calculations", resourceCulture);
            }
        }
        
        public static string QueryListStepCategory_EditColumnsAndTables {
            get {
                return ResourceManager.GetString("QueryListStepCategory_EditColumnsAndTables", resourceCulture);
            }
        }
        
        public static string QueryListStepCategory_EmptyStateText {
            get {
                return ResourceManager.GetString("QueryListStepCategory_EmptyStateText", resourceCulture);
            }
        }
        
        public static string QueryListStepCategory_FilterAndSort {
            get {
                return ResourceManager.GetString("QueryListStepCategory_FilterAndSort", resourceCulture);
            }
        }
        
        public static string QueryListStepCategory_LimitRows {
            get {
                return ResourceManager.GetString("QueryListStepCategory_LimitRows", resourceCulture);
            }
        }
        
        public static string QueryListStepCategory_ManipulateColumnData {
            get {
                return ResourceManager.GetString("QueryListStepCategory_ManipulateColumnData", resourceCulture);
            }
        }
        
        public static string QueryListStepCategory_ParseTable {
            get {
                return ResourceManager.GetString("QueryListStepCategory_ParseTable", resourceCulture);
            }
        }
        
        public static string QueryListStepCategory_UniteTables {
            get {
                return ResourceManager.GetString("QueryListStepCategory_UniteTables", resourceCulture);
            }
        }
        
        public static string QueryListSwitchRowsColumnsStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListSwitchRowsColumnsStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListSwitchRowsColumnsStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListSwitchRowsColumnsStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListTakeBottomStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListTakeBottomStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListTakeBottomStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListTakeBottomStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListTakeRangeStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListTakeRangeStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListTakeRangeStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListTakeRangeStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListTakeTopStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListTakeTopStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListTakeTopStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListTakeTopStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListUnionStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListUnionStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListUnionStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListUnionStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListUpdateColumnStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListUpdateColumnStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListUpdateColumnStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListUpdateColumnStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string QueryListUppercaseStep_PreviewDescription {
            get {
                return ResourceManager.GetString("QueryListUppercaseStep_PreviewDescription", resourceCulture);
            }
        }
        
        public static string QueryListUppercaseStep_PreviewInfo {
            get {
                return ResourceManager.GetString("QueryListUppercaseStep_PreviewInfo", resourceCulture);
            }
        }
        
        public static string RadioButtonInfo_GroupNameMustBeDefinedForRadioButton_ {
            get {
                return ResourceManager.GetString("RadioButtonInfo_GroupNameMustBeDefinedForRadioButton_", resourceCulture);
            }
        }
        
        public static string RectangleInfo_BorderRadius {
            get {
                return ResourceManager.GetString("RectangleInfo_BorderRadius", resourceCulture);
            }
        }
        
        public static string ReloadFlowHelper__0_CannotBeUsedToLoadAReloadFlowAndThereforeMustBeTheLastEle {
            get {
                return ResourceManager.GetString("ReloadFlowHelper__0_CannotBeUsedToLoadAReloadFlowAndThereforeMustBeTheLastEle", resourceCulture);
            }
        }
        
        public static string ReloadFlowHelper__0_CannotStartAReloadFlowBecauseItCannotLoadReloadFlowElemen {
            get {
                return ResourceManager.GetString("ReloadFlowHelper__0_CannotStartAReloadFlowBecauseItCannotLoadReloadFlowElemen", resourceCulture);
            }
        }
        
        public static string ReloadFlowHelper__0_MustBeTheLastElementInAReloadFlow_BecauseItCannotLoadRelo {
            get {
                return ResourceManager.GetString("ReloadFlowHelper__0_MustBeTheLastElementInAReloadFlow_BecauseItCannotLoadRelo", resourceCulture);
            }
        }
        
        public static string ReloadFlowHelper_TheOldAndTheNewElementMustBeOfTheSameTypeToExchangeThem_ {
            get {
                return ResourceManager.GetString("ReloadFlowHelper_TheOldAndTheNewElementMustBeOfTheSameTypeToExchangeThem_", resourceCulture);
            }
        }
    }
}
