namespace Obdenix {
    public partial class Resources_zh_CN {
        
        public static string _General_ColumnDefaultValueIsNotValidForStep_0_OfDataflowElement_1_ {
            get {
                return ResourceManager.GetString("_General_ColumnDefaultValueIsNotValidForStep_0_OfDataflowElement_1_", resourceCulture);
            }
        }
        
        public static string _General_ColumnDefinitionsAreNotValid_ {
            get {
                return ResourceManager.GetString("_General_ColumnDefinitionsAreNotValid_", resourceCulture);
            }
        }
        
        public static string _General_ColumnName {
            get {
                return ResourceManager.GetString("_General_ColumnName", resourceCulture);
            }
        }
        
        public static string _General_ColumnNameAlreadyExistsInCurrentList_ {
            get {
                return ResourceManager.GetString("_General_ColumnNameAlreadyExistsInCurrentList_", resourceCulture);
            }
        }
        
        public static string _General_ColumnNameIsMissing_ {
            get {
                return ResourceManager.GetString("_General_ColumnNameIsMissing_", resourceCulture);
            }
        }
        
        public static string _General_ColumnNameIsNotValid_ {
            get {
                return ResourceManager.GetString("_General_ColumnNameIsNotValid_", resourceCulture);
            }
        }
        
        public static string _General_ColumnNamesInFirstRow {
            get {
                return ResourceManager.GetString("_General_ColumnNamesInFirstRow", resourceCulture);
            }
        }
        
        public static string _General_ColumnRangeChart {
            get {
                return ResourceManager.GetString("_General_ColumnRangeChart", resourceCulture);
            }
        }
        
        public static string _General_Columns {
            get {
                return ResourceManager.GetString("_General_Columns", resourceCulture);
            }
        }
        
        public static string _General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_ {
            get {
                return ResourceManager.GetString("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_", resourceCulture);
            }
        }
        
        public static string _General_ColumnThreshold {
            get {
                return ResourceManager.GetString("_General_ColumnThreshold", resourceCulture);
            }
        }
        
        public static string _General_Common {
            get {
                return ResourceManager.GetString("_General_Common", resourceCulture);
            }
        }
        
        public static string _General_CompletedWithErrors_ {
            get {
                return ResourceManager.GetString("_General_CompletedWithErrors_", resourceCulture);
            }
        }
        
        public static string _General_ConditionalFormatting {
            get {
                return ResourceManager.GetString("_General_ConditionalFormatting", resourceCulture);
            }
        }
        
        public static string _General_ConfirmPassword {
            get {
                return ResourceManager.GetString("_General_ConfirmPassword", resourceCulture);
            }
        }
        
        public static string _General_Connect {
            get {
                return ResourceManager.GetString("_General_Connect", resourceCulture);
            }
        }
        
        public static string _General_Connect_1_2_3 {
            get {
                return ResourceManager.GetString("_General_Connect_1_2_3", resourceCulture);
            }
        }
        
        public static string _General_Connected {
            get {
                return ResourceManager.GetString("_General_Connected", resourceCulture);
            }
        }
        
        public static string _General_Connecting_ {
            get {
                return ResourceManager.GetString("_General_Connecting_", resourceCulture);
            }
        }
        
        public static string _General_Connection {
            get {
                return ResourceManager.GetString("_General_Connection", resourceCulture);
            }
        }
        
        public static string _General_Connections {
            get {
                return ResourceManager.GetString("_General_Connections", resourceCulture);
            }
        }
        
        public static string _General_ConnectionString {
            get {
                return ResourceManager.GetString("_General_ConnectionString", resourceCulture);
            }
        }
        
        public static string _General_ConnectionTest {
            get {
                return ResourceManager.GetString("_General_ConnectionTest", resourceCulture);
            }
        }
        
        public static string _General_ConnectToADataSource {
            get {
                return ResourceManager.GetString("_General_ConnectToADataSource", resourceCulture);
            }
        }
        
        public static string _General_ConstrainANumberToBeBetweenTheSpecifiedLimits_inclusive_ {
            get {
                return ResourceManager.GetString("_General_ConstrainANumberToBeBetweenTheSpecifiedLimits_inclusive_", resourceCulture);
            }
        }
        
        public static string _General_ConstrainVariableToCertainValues {
            get {
                return ResourceManager.GetString("_General_ConstrainVariableToCertainValues", resourceCulture);
            }
        }
        
        public static string _General_Contain {
            get {
                return ResourceManager.GetString("_General_Contain", resourceCulture);
            }
        }
        
        public static string _General_Contains {
            get {
                return ResourceManager.GetString("_General_Contains", resourceCulture);
            }
        }
        
        public static string _General_Contains_1 {
            get {
                return ResourceManager.GetString("_General_Contains_1", resourceCulture);
            }
        }
        
        public static string _General_Contains_ToolTip {
            get {
                return ResourceManager.GetString("_General_Contains_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_Contrain {
            get {
                return ResourceManager.GetString("_General_Contrain", resourceCulture);
            }
        }
        
        public static string _General_Control0 {
            get {
                return ResourceManager.GetString("_General_Control0", resourceCulture);
            }
        }
        
        public static string _General_CONTROLS {
            get {
                return ResourceManager.GetString("_General_CONTROLS", resourceCulture);
            }
        }
        
        public static string _General_CONTROLS_1 {
            get {
                return ResourceManager.GetString("_General_CONTROLS_1", resourceCulture);
            }
        }
        
        public static string _General_Controls_1_2 {
            get {
                return ResourceManager.GetString("_General_Controls_1_2", resourceCulture);
            }
        }
        
        public static string _General_ControlWhetherVoltageShouldBeAppliedToVoutOfThePort {
            get {
                return ResourceManager.GetString("_General_ControlWhetherVoltageShouldBeAppliedToVoutOfThePort", resourceCulture);
            }
        }
        
        public static string _General_ConvertInputValue_numberOrBoolean_ToString_ {
            get {
                return ResourceManager.GetString("_General_ConvertInputValue_numberOrBoolean_ToString_", resourceCulture);
            }
        }
        
        public static string _General_ConvertInputValue_stringOrBoolean_ToNumber_ {
            get {
                return ResourceManager.GetString("_General_ConvertInputValue_stringOrBoolean_ToNumber_", resourceCulture);
            }
        }
        
        public static string _General_ConvertInputValueToString_ {
            get {
                return ResourceManager.GetString("_General_ConvertInputValueToString_", resourceCulture);
            }
        }
        
        public static string _General_ConvertToNumber {
            get {
                return ResourceManager.GetString("_General_ConvertToNumber", resourceCulture);
            }
        }
        
        public static string _General_ConvertToString {
            get {
                return ResourceManager.GetString("_General_ConvertToString", resourceCulture);
            }
        }
        
        public static string _General_ConvertToText {
            get {
                return ResourceManager.GetString("_General_ConvertToText", resourceCulture);
            }
        }
        
        public static string _General_Copy {
            get {
                return ResourceManager.GetString("_General_Copy", resourceCulture);
            }
        }
        
        public static string _General_CopyConditionalFormatting {
            get {
                return ResourceManager.GetString("_General_CopyConditionalFormatting", resourceCulture);
            }
        }
        
        public static string _General_CopyingUsersAndRolesTo_0_ {
            get {
                return ResourceManager.GetString("_General_CopyingUsersAndRolesTo_0_", resourceCulture);
            }
        }
        
        public static string _General_CopyTemplate {
            get {
                return ResourceManager.GetString("_General_CopyTemplate", resourceCulture);
            }
        }
        
        public static string _General_CopyWithQueries {
            get {
                return ResourceManager.GetString("_General_CopyWithQueries", resourceCulture);
            }
        }
        
        public static string _General_CornerRadius {
            get {
                return ResourceManager.GetString("_General_CornerRadius", resourceCulture);
            }
        }
        
        public static string _General_Couldn_tParseAndProcessJSONDataRetrievedFromLuaScriptDataSou {
            get {
                return ResourceManager.GetString("_General_Couldn_tParseAndProcessJSONDataRetrievedFromLuaScriptDataSou", resourceCulture);
            }
        }
        
        public static string _General_CouldNotConnect_ {
            get {
                return ResourceManager.GetString("_General_CouldNotConnect_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotGenerateUniqueTitle_MaxAmountOfTitles_0_Reached_ {
            get {
                return ResourceManager.GetString("_General_CouldNotGenerateUniqueTitle_MaxAmountOfTitles_0_Reached_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotInsert_ClipboardDidNotContainUsefulData_ {
            get {
                return ResourceManager.GetString("_General_CouldNotInsert_ClipboardDidNotContainUsefulData_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotLoadConnection_ConnectionNotFound_ {
            get {
                return ResourceManager.GetString("_General_CouldNotLoadConnection_ConnectionNotFound_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotLoadPreviewData_PleaseReloadYourDatasource_ {
            get {
                return ResourceManager.GetString("_General_CouldNotLoadPreviewData_PleaseReloadYourDatasource_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotLoadTheConnection_ {
            get {
                return ResourceManager.GetString("_General_CouldNotLoadTheConnection_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotPasteData_ {
            get {
                return ResourceManager.GetString("_General_CouldNotPasteData_", resourceCulture);
            }
        }
        
        public static string _General_Count {
            get {
                return ResourceManager.GetString("_General_Count", resourceCulture);
            }
        }
        
        public static string _General_Count_1 {
            get {
                return ResourceManager.GetString("_General_Count_1", resourceCulture);
            }
        }
        
        public static string _General_CountDistinct {
            get {
                return ResourceManager.GetString("_General_CountDistinct", resourceCulture);
            }
        }
        
        public static string _General_CountHowManyTimesSomeTextOccursWithinSomeOtherText_ {
            get {
                return ResourceManager.GetString("_General_CountHowManyTimesSomeTextOccursWithinSomeOtherText_", resourceCulture);
            }
        }
        
        public static string _General_CountItemsInList {
            get {
                return ResourceManager.GetString("_General_CountItemsInList", resourceCulture);
            }
        }
        
        public static string _General_CountItemsOf {
            get {
                return ResourceManager.GetString("_General_CountItemsOf", resourceCulture);
            }
        }
        
        public static string _General_CountWith {
            get {
                return ResourceManager.GetString("_General_CountWith", resourceCulture);
            }
        }
        
        public static string _General_Create {
            get {
                return ResourceManager.GetString("_General_Create", resourceCulture);
            }
        }
        
        public static string _General_Create_boolean_ {
            get {
                return ResourceManager.GetString("_General_Create_boolean_", resourceCulture);
            }
        }
        
        public static string _General_Create_Get_0_ {
            get {
                return ResourceManager.GetString("_General_Create_Get_0_", resourceCulture);
            }
        }
        
        public static string _General_Create_getVariable_ {
            get {
                return ResourceManager.GetString("_General_Create_getVariable_", resourceCulture);
            }
        }
        
        public static string _General_Create_number_ {
            get {
                return ResourceManager.GetString("_General_Create_number_", resourceCulture);
            }
        }
        
        public static string _General_Create_Set_0_ {
            get {
                return ResourceManager.GetString("_General_Create_Set_0_", resourceCulture);
            }
        }
        
        public static string _General_Create_setVariable_ {
            get {
                return ResourceManager.GetString("_General_Create_setVariable_", resourceCulture);
            }
        }
        
        public static string _General_Create_string_ {
            get {
                return ResourceManager.GetString("_General_Create_string_", resourceCulture);
            }
        }
        
        public static string _General_CreateAColourWithTheSpecifiedAmountOfRed_Green_AndBlue_AllVa {
            get {
                return ResourceManager.GetString("_General_CreateAColourWithTheSpecifiedAmountOfRed_Green_AndBlue_AllVa", resourceCulture);
            }
        }
        
        public static string _General_CreateAPieceOfTextByJoiningTogetherAnyNumberOfItems_ {
            get {
                return ResourceManager.GetString("_General_CreateAPieceOfTextByJoiningTogetherAnyNumberOfItems_", resourceCulture);
            }
        }
        
        public static string _General_CreateBrushFromHexValue_AACCFF_ {
            get {
                return ResourceManager.GetString("_General_CreateBrushFromHexValue_AACCFF_", resourceCulture);
            }
        }
        
        public static string _General_CreateBrushFromSelectedColor_ {
            get {
                return ResourceManager.GetString("_General_CreateBrushFromSelectedColor_", resourceCulture);
            }
        }
        
        public static string _General_CreateConnection {
            get {
                return ResourceManager.GetString("_General_CreateConnection", resourceCulture);
            }
        }
        
        public static string _General_CreateDate {
            get {
                return ResourceManager.GetString("_General_CreateDate", resourceCulture);
            }
        }
        
        public static string _General_CreateNew {
            get {
                return ResourceManager.GetString("_General_CreateNew", resourceCulture);
            }
        }
        
        public static string _General_CreateOppositeBlock {
            get {
                return ResourceManager.GetString("_General_CreateOppositeBlock", resourceCulture);
            }
        }
        
        public static string _General_CreateTextWith {
            get {
                return ResourceManager.GetString("_General_CreateTextWith", resourceCulture);
            }
        }
        
        public static string _General_CreatingVisualization_ {
            get {
                return ResourceManager.GetString("_General_CreatingVisualization_", resourceCulture);
            }
        }
        
        public static string _General_CurrentPassword {
            get {
                return ResourceManager.GetString("_General_CurrentPassword", resourceCulture);
            }
        }
        
        public static string _General_CurrentViewItemAndItsControls_ {
            get {
                return ResourceManager.GetString("_General_CurrentViewItemAndItsControls_", resourceCulture);
            }
        }
        
        public static string _General_Custom {
            get {
                return ResourceManager.GetString("_General_Custom", resourceCulture);
            }
        }
        
        public static string _General_Customize {
            get {
                return ResourceManager.GetString("_General_Customize", resourceCulture);
            }
        }
        
        public static string _General_Data {
            get {
                return ResourceManager.GetString("_General_Data", resourceCulture);
            }
        }
        
        public static string _General_Data_1_2 {
            get {
                return ResourceManager.GetString("_General_Data_1_2", resourceCulture);
            }
        }
        
        public static string _General_DATA_1_2_3 {
            get {
                return ResourceManager.GetString("_General_DATA_1_2_3", resourceCulture);
            }
        }
        
        public static string _General_Data_Resource {
            get {
                return ResourceManager.GetString("_General_Data_Resource", resourceCulture);
            }
        }
        
        public static string _General_Data_Text {
            get {
                return ResourceManager.GetString("_General_Data_Text", resourceCulture);
            }
        }
        
        public static string _General_Data_Value {
            get {
                return ResourceManager.GetString("_General_Data_Value", resourceCulture);
            }
        }
        
        public static string _General_DataAggregation {
            get {
                return ResourceManager.GetString("_General_DataAggregation", resourceCulture);
            }
        }
        
        public static string _General_Database {
            get {
                return ResourceManager.GetString("_General_Database", resourceCulture);
            }
        }
        
        public static string _General_DataBlock {
            get {
                return ResourceManager.GetString("_General_DataBlock", resourceCulture);
            }
        }
        
        public static string _General_Dataflow {
            get {
                return ResourceManager.GetString("_General_Dataflow", resourceCulture);
            }
        }
        
        public static string _General_Dataflows {
            get {
                return ResourceManager.GetString("_General_Dataflows", resourceCulture);
            }
        }
        
        public static string _General_DataFormat {
            get {
                return ResourceManager.GetString("_General_DataFormat", resourceCulture);
            }
        }
        
        public static string _General_DataOfTheCurrentMessage_ {
            get {
                return ResourceManager.GetString("_General_DataOfTheCurrentMessage_", resourceCulture);
            }
        }
        
        public static string _General_DataSource {
            get {
                return ResourceManager.GetString("_General_DataSource", resourceCulture);
            }
        }
        
        public static string _General_DataSourceColumn {
            get {
                return ResourceManager.GetString("_General_DataSourceColumn", resourceCulture);
            }
        }
        
        public static string _General_DataSourceName {
            get {
                return ResourceManager.GetString("_General_DataSourceName", resourceCulture);
            }
        }
        
        public static string _General_DataSourcesOfThePackageExplorer {
            get {
                return ResourceManager.GetString("_General_DataSourcesOfThePackageExplorer", resourceCulture);
            }
        }
        
        public static string _General_DataType_1_2_3 {
            get {
                return ResourceManager.GetString("_General_DataType_1_2_3", resourceCulture);
            }
        }
        
        public static string _General_DataType_1_2_3_4 {
            get {
                return ResourceManager.GetString("_General_DataType_1_2_3_4", resourceCulture);
            }
        }
        
        public static string _General_DataValidation {
            get {
                return ResourceManager.GetString("_General_DataValidation", resourceCulture);
            }
        }
        
        public static string _General_Date {
            get {
                return ResourceManager.GetString("_General_Date", resourceCulture);
            }
        }
        
        public static string _General_DatePicker {
            get {
                return ResourceManager.GetString("_General_DatePicker", resourceCulture);
            }
        }
        
        public static string _General_Deactivate {
            get {
                return ResourceManager.GetString("_General_Deactivate", resourceCulture);
            }
        }
        
        public static string _General_Debug {
            get {
                return ResourceManager.GetString("_General_Debug", resourceCulture);
            }
        }
        
        public static string _General_Decrement {
            get {
                return ResourceManager.GetString("_General_Decrement", resourceCulture);
            }
        }
        
        public static string _General_DecryptVisualization {
            get {
                return ResourceManager.GetString("_General_DecryptVisualization", resourceCulture);
            }
        }
        
        public static string _General_Default {
            get {
                return ResourceManager.GetString("_General_Default", resourceCulture);
            }
        }
        
        public static string _General_Default_1 {
            get {
                return ResourceManager.GetString("_General_Default_1", resourceCulture);
            }
        }
        
        public static string _General_DefaultGateway {
            get {
                return ResourceManager.GetString("_General_DefaultGateway", resourceCulture);
            }
        }
        
        public static string _General_DefineColumnName_ {
            get {
                return ResourceManager.GetString("_General_DefineColumnName_", resourceCulture);
            }
        }
        
        public static string _General_DefineInputValuesForAllFields {
            get {
                return ResourceManager.GetString("_General_DefineInputValuesForAllFields", resourceCulture);
            }
        }
        
        public static string _General_DefinesAConnectionToAnOracleServer_ {
            get {
                return ResourceManager.GetString("_General_DefinesAConnectionToAnOracleServer_", resourceCulture);
            }
        }
        
        public static string _General_Delay_ms_ {
            get {
                return ResourceManager.GetString("_General_Delay_ms_", resourceCulture);
            }
        }
        
        public static string _General_Delete {
            get {
                return ResourceManager.GetString("_General_Delete", resourceCulture);
            }
        }
        
        public static string _General_DeleteBlock {
            get {
                return ResourceManager.GetString("_General_DeleteBlock", resourceCulture);
            }
        }
        
        public static string _General_DeleteBlock_1 {
            get {
                return ResourceManager.GetString("_General_DeleteBlock_1", resourceCulture);
            }
        }
        
        public static string _General_DeleteCondition {
            get {
                return ResourceManager.GetString("_General_DeleteCondition", resourceCulture);
            }
        }
        
        public static string _General_DeletingCurrentPropertyFailed_ {
            get {
                return ResourceManager.GetString("_General_DeletingCurrentPropertyFailed_", resourceCulture);
            }
        }
        
        public static string _General_DeletingVisualization_ {
            get {
                return ResourceManager.GetString("_General_DeletingVisualization_", resourceCulture);
            }
        }
        
        public static string _General_Description {
            get {
                return ResourceManager.GetString("_General_Description", resourceCulture);
            }
        }
        
        public static string _General_DetermineIfTheListContainsAValue_ {
            get {
                return ResourceManager.GetString("_General_DetermineIfTheListContainsAValue_", resourceCulture);
            }
        }
        
        public static string _General_DetermineTheNumberOfElementsInTheList_ {
            get {
                return ResourceManager.GetString("_General_DetermineTheNumberOfElementsInTheList_", resourceCulture);
            }
        }
        
        public static string _General_DetermineWhetherTheTimeElementHasBeenLoaded_ {
            get {
                return ResourceManager.GetString("_General_DetermineWhetherTheTimeElementHasBeenLoaded_", resourceCulture);
            }
        }
        
        public static string _General_DisableListener {
            get {
                return ResourceManager.GetString("_General_DisableListener", resourceCulture);
            }
        }
        
        public static string _General_Disconnect {
            get {
                return ResourceManager.GetString("_General_Disconnect", resourceCulture);
            }
        }
        
        public static string _General_Disconnecting_ {
            get {
                return ResourceManager.GetString("_General_Disconnecting_", resourceCulture);
            }
        }
        
        public static string _General_DisplayDialogDefinedByVariousParameters_ {
            get {
                return ResourceManager.GetString("_General_DisplayDialogDefinedByVariousParameters_", resourceCulture);
            }
        }
        
        public static string _General_DisplayedValue {
            get {
                return ResourceManager.GetString("_General_DisplayedValue", resourceCulture);
            }
        }
        
        public static string _General_DisplayNotificationDialog_ {
            get {
                return ResourceManager.GetString("_General_DisplayNotificationDialog_", resourceCulture);
            }
        }
        
        public static string _General_Do {
            get {
                return ResourceManager.GetString("_General_Do", resourceCulture);
            }
        }
        
        public static string _General_Document {
            get {
                return ResourceManager.GetString("_General_Document", resourceCulture);
            }
        }
        
        public static string _General_DoesList {
            get {
                return ResourceManager.GetString("_General_DoesList", resourceCulture);
            }
        }
        
        public static string _General_Domain {
            get {
                return ResourceManager.GetString("_General_Domain", resourceCulture);
            }
        }
        
        public static string _General_Don_tSave {
            get {
                return ResourceManager.GetString("_General_Don_tSave", resourceCulture);
            }
        }
        
        public static string _General_DoNotUseForLocalAddresses {
            get {
                return ResourceManager.GetString("_General_DoNotUseForLocalAddresses", resourceCulture);
            }
        }
        
        public static string _General_DoSomeStatementsSeveralTimes_ {
            get {
                return ResourceManager.GetString("_General_DoSomeStatementsSeveralTimes_", resourceCulture);
            }
        }
        
        public static string _General_Download {
            get {
                return ResourceManager.GetString("_General_Download", resourceCulture);
            }
        }
        
        public static string _General_DownloadingUpdateFile_ {
            get {
                return ResourceManager.GetString("_General_DownloadingUpdateFile_", resourceCulture);
            }
        }
        
        public static string _General_DownloadUpdateFile {
            get {
                return ResourceManager.GetString("_General_DownloadUpdateFile", resourceCulture);
            }
        }
        
        public static string _General_DoYouReallyWantToCloseTheDialog_AllChangesWillBeLost_ {
            get {
                return ResourceManager.GetString("_General_DoYouReallyWantToCloseTheDialog_AllChangesWillBeLost_", resourceCulture);
            }
        }
        
        public static string _General_DoYouReallyWantToDelete_0_ {
            get {
                return ResourceManager.GetString("_General_DoYouReallyWantToDelete_0_", resourceCulture);
            }
        }
        
        public static string _General_DoYouReallyWantToDeleteTheFolder_0_ {
            get {
                return ResourceManager.GetString("_General_DoYouReallyWantToDeleteTheFolder_0_", resourceCulture);
            }
        }
        
        public static string _General_DoYouReallyWantToDeleteTheVisualization_0_ {
            get {
                return ResourceManager.GetString("_General_DoYouReallyWantToDeleteTheVisualization_0_", resourceCulture);
            }
        }
        
        public static string _General_DoYouReallyWantToResetTheBox_IMPORTANT_ThisWillResetAllRunti {
            get {
                return ResourceManager.GetString("_General_DoYouReallyWantToResetTheBox_IMPORTANT_ThisWillResetAllRunti", resourceCulture);
            }
        }
        
        public static string _General_DoYouReallyWantToRestartTheBox_ {
            get {
                return ResourceManager.GetString("_General_DoYouReallyWantToRestartTheBox_", resourceCulture);
            }
        }
        
        public static string _General_DoYouReallyWantToSwitchToDebugMode_DatasourcesWillUseCachedD {
            get {
                return ResourceManager.GetString("_General_DoYouReallyWantToSwitchToDebugMode_DatasourcesWillUseCachedD", resourceCulture);
            }
        }
        
        public static string _General_DoYouWantToOverride_0_Boxes_ {
            get {
                return ResourceManager.GetString("_General_DoYouWantToOverride_0_Boxes_", resourceCulture);
            }
        }
        
        public static string _General_DoYouWantToSaveYourChanges_ {
            get {
                return ResourceManager.GetString("_General_DoYouWantToSaveYourChanges_", resourceCulture);
            }
        }
        
        public static string _General_DoYouWantToUpdate_0_ {
            get {
                return ResourceManager.GetString("_General_DoYouWantToUpdate_0_", resourceCulture);
            }
        }
        
        public static string _General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_ {
            get {
                return ResourceManager.GetString("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_", resourceCulture);
            }
        }
        
        public static string _General_DropDown {
            get {
                return ResourceManager.GetString("_General_DropDown", resourceCulture);
            }
        }
        
        public static string _General_DropYourImageHereToAddToTheSource {
            get {
                return ResourceManager.GetString("_General_DropYourImageHereToAddToTheSource", resourceCulture);
            }
        }
        
        public static string _General_Duplicate {
            get {
                return ResourceManager.GetString("_General_Duplicate", resourceCulture);
            }
        }
        
        public static string _General_DuplicateScreen {
            get {
                return ResourceManager.GetString("_General_DuplicateScreen", resourceCulture);
            }
        }
        
        public static string _General_DynamicSubscriptionsAreNotPossibleForMessageType_simple_ {
            get {
                return ResourceManager.GetString("_General_DynamicSubscriptionsAreNotPossibleForMessageType_simple_", resourceCulture);
            }
        }
        
        public static string _General_Edit {
            get {
                return ResourceManager.GetString("_General_Edit", resourceCulture);
            }
        }
        
        public static string _General_EditData {
            get {
                return ResourceManager.GetString("_General_EditData", resourceCulture);
            }
        }
        
        public static string _General_EditFormatForNumber {
            get {
                return ResourceManager.GetString("_General_EditFormatForNumber", resourceCulture);
            }
        }
        
        public static string _General_EditName {
            get {
                return ResourceManager.GetString("_General_EditName", resourceCulture);
            }
        }
        
        public static string _General_EditProperty {
            get {
                return ResourceManager.GetString("_General_EditProperty", resourceCulture);
            }
        }
        
        public static string _General_EditRefreshScript {
            get {
                return ResourceManager.GetString("_General_EditRefreshScript", resourceCulture);
            }
        }
        
        public static string _General_EditTableColumns {
            get {
                return ResourceManager.GetString("_General_EditTableColumns", resourceCulture);
            }
        }
        
        public static string _General_EditVariable {
            get {
                return ResourceManager.GetString("_General_EditVariable", resourceCulture);
            }
        }
        
        public static string _General_EinzelnenWertSchreiben_ {
            get {
                return ResourceManager.GetString("_General_EinzelnenWertSchreiben_", resourceCulture);
            }
        }
        
        public static string _General_Element {
            get {
                return ResourceManager.GetString("_General_Element", resourceCulture);
            }
        }
        
        public static string _General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_ {
            get {
                return ResourceManager.GetString("_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_", resourceCulture);
            }
        }
        
        public static string _General_ElementName {
            get {
                return ResourceManager.GetString("_General_ElementName", resourceCulture);
            }
        }
        
        public static string _General_Ellipse {
            get {
                return ResourceManager.GetString("_General_Ellipse", resourceCulture);
            }
        }
        
        public static string _General_Else {
            get {
                return ResourceManager.GetString("_General_Else", resourceCulture);
            }
        }
        
        public static string _General_ElseIf {
            get {
                return ResourceManager.GetString("_General_ElseIf", resourceCulture);
            }
        }
        
        public static string _General_Email {
            get {
                return ResourceManager.GetString("_General_Email", resourceCulture);
            }
        }
        
        public static string _General_EmailViaObdenixServer {
            get {
                return ResourceManager.GetString("_General_EmailViaObdenixServer", resourceCulture);
            }
        }
        
        public static string _General_EmptyBarColor {
            get {
                return ResourceManager.GetString("_General_EmptyBarColor", resourceCulture);
            }
        }
        
        public static string _General_EmptyBarColorIsNotValid_ {
            get {
                return ResourceManager.GetString("_General_EmptyBarColorIsNotValid_", resourceCulture);
            }
        }
        
        public static string _General_Enable_DisableDatasource {
            get {
                return ResourceManager.GetString("_General_Enable_DisableDatasource", resourceCulture);
            }
        }
        
        public static string _General_EnableIoPort {
            get {
                return ResourceManager.GetString("_General_EnableIoPort", resourceCulture);
            }
        }
        
        public static string _General_EnableListener {
            get {
                return ResourceManager.GetString("_General_EnableListener", resourceCulture);
            }
        }
        
        public static string _General_Encryption {
            get {
                return ResourceManager.GetString("_General_Encryption", resourceCulture);
            }
        }
        
        public static string _General_English {
            get {
                return ResourceManager.GetString("_General_English", resourceCulture);
            }
        }
        
        public static string _General_EnterPassword_ {
            get {
                return ResourceManager.GetString("_General_EnterPassword_", resourceCulture);
            }
        }
        
        public static string _General_EnterUsername_ {
            get {
                return ResourceManager.GetString("_General_EnterUsername_", resourceCulture);
            }
        }
        
        public static string _General_EnterYourPassword {
            get {
                return ResourceManager.GetString("_General_EnterYourPassword", resourceCulture);
            }
        }
        
        public static string _General_EqualsValue {
            get {
                return ResourceManager.GetString("_General_EqualsValue", resourceCulture);
            }
        }
        
        public static string _General_Error {
            get {
                return ResourceManager.GetString("_General_Error", resourceCulture);
            }
        }
        
        public static string _General_ErrorDuringLaunchOfPreview_0_ {
            get {
                return ResourceManager.GetString("_General_ErrorDuringLaunchOfPreview_0_", resourceCulture);
            }
        }
        
        public static string _General_ErrorHandling {
            get {
                return ResourceManager.GetString("_General_ErrorHandling", resourceCulture);
            }
        }
        
        public static string _General_ErrorInCircularGauge {
            get {
                return ResourceManager.GetString("_General_ErrorInCircularGauge", resourceCulture);
            }
        }
        
        public static string _General_ErrorInLinearGaugeHappened_ {
            get {
                return ResourceManager.GetString("_General_ErrorInLinearGaugeHappened_", resourceCulture);
            }
        }
        
        public static string _General_ErrorOccurredDuringProcessingTheRequest_Error_0_1 {
            get {
                return ResourceManager.GetString("_General_ErrorOccurredDuringProcessingTheRequest_Error_0_1", resourceCulture);
            }
        }
        
        public static string _General_ErrorOnGettingObdenixHubListData {
            get {
                return ResourceManager.GetString("_General_ErrorOnGettingObdenixHubListData", resourceCulture);
            }
        }
        
        public static string _General_ERRORPb_get_screen_control {
            get {
                return ResourceManager.GetString("_General_ERRORPb_get_screen_control", resourceCulture);
            }
        }
        
        public static string _General_ErrorWhileGettingTheWIFINetworks_ {
            get {
                return ResourceManager.GetString("_General_ErrorWhileGettingTheWIFINetworks_", resourceCulture);
            }
        }
        
        public static string _General_ErrorWhileRefreshingNetworks_ {
            get {
                return ResourceManager.GetString("_General_ErrorWhileRefreshingNetworks_", resourceCulture);
            }
        }
        
        public static string _General_Event {
            get {
                return ResourceManager.GetString("_General_Event", resourceCulture);
            }
        }
        
        public static string _General_EventProperty {
            get {
                return ResourceManager.GetString("_General_EventProperty", resourceCulture);
            }
        }
        
        public static string _General_ExcelChart {
            get {
                return ResourceManager.GetString("_General_ExcelChart", resourceCulture);
            }
        }
    }
}
