namespace Obdenix {
    public partial class Resources_en_US {
        
        public static string _General_ValidationSuccessful_ {
            get {
                return ResourceManager.GetString("_General_ValidationSuccessful_", resourceCulture);
            }
        }
        
        public static string _General_Value {
            get {
                return ResourceManager.GetString("_General_Value", resourceCulture);
            }
        }
        
        public static string _General_ValueColumn {
            get {
                return ResourceManager.GetString("_General_ValueColumn", resourceCulture);
            }
        }
        
        public static string _General_ValueFont {
            get {
                return ResourceManager.GetString("_General_ValueFont", resourceCulture);
            }
        }
        
        public static string _General_ValueFontIsNotValid_ {
            get {
                return ResourceManager.GetString("_General_ValueFontIsNotValid_", resourceCulture);
            }
        }
        
        public static string _General_ValueOrVoltageOfAPort {
            get {
                return ResourceManager.GetString("_General_ValueOrVoltageOfAPort", resourceCulture);
            }
        }
        
        public static string _General_VariableName {
            get {
                return ResourceManager.GetString("_General_VariableName", resourceCulture);
            }
        }
        
        public static string _General_Variables {
            get {
                return ResourceManager.GetString("_General_Variables", resourceCulture);
            }
        }
        
        public static string _General_VariablesOfThePackageExplorer {
            get {
                return ResourceManager.GetString("_General_VariablesOfThePackageExplorer", resourceCulture);
            }
        }
        
        public static string _General_Version {
            get {
                return ResourceManager.GetString("_General_Version", resourceCulture);
            }
        }
        
        public static string _General_VersionFileCouldNotBeRead_ {
            get {
                return ResourceManager.GetString("_General_VersionFileCouldNotBeRead_", resourceCulture);
            }
        }
        
        public static string _General_VerticalScroll {
            get {
                return ResourceManager.GetString("_General_VerticalScroll", resourceCulture);
            }
        }
        
        public static string _General_VerticalShake {
            get {
                return ResourceManager.GetString("_General_VerticalShake", resourceCulture);
            }
        }
        
        public static string _General_VideoTutorials {
            get {
                return ResourceManager.GetString("_General_VideoTutorials", resourceCulture);
            }
        }
        
        public static string _General_VisualFormat {
            get {
                return ResourceManager.GetString("_General_VisualFormat", resourceCulture);
            }
        }
        
        public static string _General_Visualization {
            get {
                return ResourceManager.GetString("_General_Visualization", resourceCulture);
            }
        }
        
        public static string _General_WatchNow {
            get {
                return ResourceManager.GetString("_General_WatchNow", resourceCulture);
            }
        }
        
        public static string _General_WebAccess {
            get {
                return ResourceManager.GetString("_General_WebAccess", resourceCulture);
            }
        }
        
        public static string _General_WhereColumn {
            get {
                return ResourceManager.GetString("_General_WhereColumn", resourceCulture);
            }
        }
        
        public static string _General_WhereDoYouWantToSaveTheFile_ {
            get {
                return ResourceManager.GetString("_General_WhereDoYouWantToSaveTheFile_", resourceCulture);
            }
        }
        
        public static string _General_Width {
            get {
                return ResourceManager.GetString("_General_Width", resourceCulture);
            }
        }
        
        public static string _General_WiFiConnection {
            get {
                return ResourceManager.GetString("_General_WiFiConnection", resourceCulture);
            }
        }
        
        public static string _General_With {
            get {
                return ResourceManager.GetString("_General_With", resourceCulture);
            }
        }
        
        public static string _General_WithEffect {
            get {
                return ResourceManager.GetString("_General_WithEffect", resourceCulture);
            }
        }
        
        public static string _General_WithParameters {
            get {
                return ResourceManager.GetString("_General_WithParameters", resourceCulture);
            }
        }
        
        public static string _General_WithSubject {
            get {
                return ResourceManager.GetString("_General_WithSubject", resourceCulture);
            }
        }
        
        public static string _General_WithTopic {
            get {
                return ResourceManager.GetString("_General_WithTopic", resourceCulture);
            }
        }
        
        public static string _General_Worksheet {
            get {
                return ResourceManager.GetString("_General_Worksheet", resourceCulture);
            }
        }
        
        public static string _General_Workspace {
            get {
                return ResourceManager.GetString("_General_Workspace", resourceCulture);
            }
        }
        
        public static string _General_WriteData {
            get {
                return ResourceManager.GetString("_General_WriteData", resourceCulture);
            }
        }
        
        public static string _General_WriteSingleCoil {
            get {
                return ResourceManager.GetString("_General_WriteSingleCoil", resourceCulture);
            }
        }
        
        public static string _General_WriteSingleRegister {
            get {
                return ResourceManager.GetString("_General_WriteSingleRegister", resourceCulture);
            }
        }
        
        public static string _General_WriteTag {
            get {
                return ResourceManager.GetString("_General_WriteTag", resourceCulture);
            }
        }
        
        public static string _General_WriteToLog {
            get {
                return ResourceManager.GetString("_General_WriteToLog", resourceCulture);
            }
        }
        
        public static string _General_WriteValueForNodeIDForOPCUAConnection_ {
            get {
                return ResourceManager.GetString("_General_WriteValueForNodeIDForOPCUAConnection_", resourceCulture);
            }
        }
        
        public static string _General_WriteValueWithNodeID {
            get {
                return ResourceManager.GetString("_General_WriteValueWithNodeID", resourceCulture);
            }
        }
        
        public static string _General_WrongNumberOfArgumentsTo_createConnection_ {
            get {
                return ResourceManager.GetString("_General_WrongNumberOfArgumentsTo_createConnection_", resourceCulture);
            }
        }
        
        public static string _General_WrongNumberOfArgumentsTo_execute_ {
            get {
                return ResourceManager.GetString("_General_WrongNumberOfArgumentsTo_execute_", resourceCulture);
            }
        }
        
        public static string _General_WrongNumberOfArgumentsTo_executeNonQuery_ {
            get {
                return ResourceManager.GetString("_General_WrongNumberOfArgumentsTo_executeNonQuery_", resourceCulture);
            }
        }
        
        public static string _General_WrongNumberOfArgumentsTo_post_ {
            get {
                return ResourceManager.GetString("_General_WrongNumberOfArgumentsTo_post_", resourceCulture);
            }
        }
        
        public static string _General_WrongNumberOfArgumentsTo_tostring_ {
            get {
                return ResourceManager.GetString("_General_WrongNumberOfArgumentsTo_tostring_", resourceCulture);
            }
        }
        
        public static string _General_XAxis {
            get {
                return ResourceManager.GetString("_General_XAxis", resourceCulture);
            }
        }
        
        public static string _General_YAxis {
            get {
                return ResourceManager.GetString("_General_YAxis", resourceCulture);
            }
        }
        
        public static string _General_Yes {
            get {
                return ResourceManager.GetString("_General_Yes", resourceCulture);
            }
        }
        
        public static string _General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_ {
            get {
                return ResourceManager.GetString("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_", resourceCulture);
            }
        }
        
        public static string _General_YouAreImportingAConnectionThatIsAlreadySavedInYourPersonalCo {
            get {
                return ResourceManager.GetString("_General_YouAreImportingAConnectionThatIsAlreadySavedInYourPersonalCo", resourceCulture);
            }
        }
        
        public static string _General_YouCanEnterDifferentDateFormats_SuchAsMM_dd_yyyy_Dd_MM_yyyy_ {
            get {
                return ResourceManager.GetString("_General_YouCanEnterDifferentDateFormats_SuchAsMM_dd_yyyy_Dd_MM_yyyy_", resourceCulture);
            }
        }
        
        public static string _General_YouCanEnterDifferentTimeFormats_SuchAsHHmm_Hhmm_HHmmss_Hhmms {
            get {
                return ResourceManager.GetString("_General_YouCanEnterDifferentTimeFormats_SuchAsHHmm_Hhmm_HHmmss_Hhmms", resourceCulture);
            }
        }
        
        public static string _General_YouNeedToAddAtLeastOneTimeDataSource_ {
            get {
                return ResourceManager.GetString("_General_YouNeedToAddAtLeastOneTimeDataSource_", resourceCulture);
            }
        }
        
        public static string _General_YouNeedToDefineASingleValueOfType_0_ToBindToSelectedProperty {
            get {
                return ResourceManager.GetString("_General_YouNeedToDefineASingleValueOfType_0_ToBindToSelectedProperty", resourceCulture);
            }
        }
        
        public static string _General_YouNeedToDefineAtLeastOneColumnForTheListDataType_ {
            get {
                return ResourceManager.GetString("_General_YouNeedToDefineAtLeastOneColumnForTheListDataType_", resourceCulture);
            }
        }
        
        public static string _General_YouNeedToDefineAValidFormat_notEmpty_ToContinue_ {
            get {
                return ResourceManager.GetString("_General_YouNeedToDefineAValidFormat_notEmpty_ToContinue_", resourceCulture);
            }
        }
        
        public static string _General_YouNeedToDefineAValidFormatAsCustomFormatToContinue_ {
            get {
                return ResourceManager.GetString("_General_YouNeedToDefineAValidFormatAsCustomFormatToContinue_", resourceCulture);
            }
        }
        
        public static string _General_YouNeedToDefineAValidFormatToContinue_ {
            get {
                return ResourceManager.GetString("_General_YouNeedToDefineAValidFormatToContinue_", resourceCulture);
            }
        }
        
        public static string _General_YouNeedToDefineAValidValueAsMax_RowsToRetrieveForTheListData {
            get {
                return ResourceManager.GetString("_General_YouNeedToDefineAValidValueAsMax_RowsToRetrieveForTheListData", resourceCulture);
            }
        }
        
        public static string _General_YourLicenseHasExpired_PleaseContact_0_ {
            get {
                return ResourceManager.GetString("_General_YourLicenseHasExpired_PleaseContact_0_", resourceCulture);
            }
        }
        
        public static string _General_ZigZagBounce {
            get {
                return ResourceManager.GetString("_General_ZigZagBounce", resourceCulture);
            }
        }
        
        public static string _General_Zoom {
            get {
                return ResourceManager.GetString("_General_Zoom", resourceCulture);
            }
        }
        
        public static string AboutDialog__History_ {
            get {
                return ResourceManager.GetString("AboutDialog__History_", resourceCulture);
            }
        }
        
        public static string AboutDialog_AboutObdenix {
            get {
                return ResourceManager.GetString("AboutDialog_AboutObdenix", resourceCulture);
            }
        }
        
        public static string AboutDialog_DebugMode {
            get {
                return ResourceManager.GetString("AboutDialog_DebugMode", resourceCulture);
            }
        }
        
        public static string AboutDialog_Germany {
            get {
                return ResourceManager.GetString("AboutDialog_Germany", resourceCulture);
            }
        }
        
        public static string AboutDialog_Https_help_obdenix_com_misc_06_en_version_history_html {
            get {
                return ResourceManager.GetString("AboutDialog_Https_help_obdenix_com_misc_06_en_version_history_html", resourceCulture);
            }
        }
        
        public static string AboutDialog_Phone {
            get {
                return ResourceManager.GetString("AboutDialog_Phone", resourceCulture);
            }
        }
        
        public static string AboutDialog_SendErrorFeedback {
            get {
                return ResourceManager.GetString("AboutDialog_SendErrorFeedback", resourceCulture);
            }
        }
        
        public static string AboutDialog_ShowDebugFunctions {
            get {
                return ResourceManager.GetString("AboutDialog_ShowDebugFunctions", resourceCulture);
            }
        }
        
        public static string AddNewVariableDialog_DefineVariableName_ {
            get {
                return ResourceManager.GetString("AddNewVariableDialog_DefineVariableName_", resourceCulture);
            }
        }
        
        public static string AddNewVariableDialog_VariableName {
            get {
                return ResourceManager.GetString("AddNewVariableDialog_VariableName", resourceCulture);
            }
        }
        
        public static string AddNewVariableDialog_VariableType {
            get {
                return ResourceManager.GetString("AddNewVariableDialog_VariableType", resourceCulture);
            }
        }
        
        public static string AddUserDialog_AddUser {
            get {
                return ResourceManager.GetString("AddUserDialog_AddUser", resourceCulture);
            }
        }
        
        public static string AppliedStepDialog_ErrorUnknown_ {
            get {
                return ResourceManager.GetString("AppliedStepDialog_ErrorUnknown_", resourceCulture);
            }
        }
        
        public static string AppliedStepDialog_SelectAColumnFromTheColumnList_ {
            get {
                return ResourceManager.GetString("AppliedStepDialog_SelectAColumnFromTheColumnList_", resourceCulture);
            }
        }
        
        public static string AppliedStepDialog_TheScriptIsNotValid_Message_0_ {
            get {
                return ResourceManager.GetString("AppliedStepDialog_TheScriptIsNotValid_Message_0_", resourceCulture);
            }
        }
        
        public static string Authenticator_NoValidAccessTokenCouldBeObtained_ {
            get {
                return ResourceManager.GetString("Authenticator_NoValidAccessTokenCouldBeObtained_", resourceCulture);
            }
        }
        
        public static string AzureEventHubListElementInfo_EventHubConnectionStringForAzureEventHubListIsMissing_ {
            get {
                return ResourceManager.GetString("AzureEventHubListElementInfo_EventHubConnectionStringForAzureEventHubListIsMissing_", resourceCulture);
            }
        }
        
        public static string AzureEventHubListElementInfo_EventHubEntityPathForAzureEventHubListIsMissing_ {
            get {
                return ResourceManager.GetString("AzureEventHubListElementInfo_EventHubEntityPathForAzureEventHubListIsMissing_", resourceCulture);
            }
        }
        
        public static string AzureEventHubListElementInfo_StorageConnectionStringForAzureEventHubListIsMissing_ {
            get {
                return ResourceManager.GetString("AzureEventHubListElementInfo_StorageConnectionStringForAzureEventHubListIsMissing_", resourceCulture);
            }
        }
        
        public static string AzureEventHubListElementInfo_StorageContainerNameForAzureEventHubListIsMissing_ {
            get {
                return ResourceManager.GetString("AzureEventHubListElementInfo_StorageContainerNameForAzureEventHubListIsMissing_", resourceCulture);
            }
        }
        
        public static string AzureIoTHubListElementDirectMethodInfo_NameIsNotValidForAzureIoTHubList_ {
            get {
                return ResourceManager.GetString("AzureIoTHubListElementDirectMethodInfo_NameIsNotValidForAzureIoTHubList_", resourceCulture);
            }
        }
        
        public static string AzureIoTHubListElementDirectMethodInfo_ScriptForAzureIoTHubListIsMissing_ {
            get {
                return ResourceManager.GetString("AzureIoTHubListElementDirectMethodInfo_ScriptForAzureIoTHubListIsMissing_", resourceCulture);
            }
        }
        
        public static string AzureIoTHubListElementInfo_ConnectionStringForAzureIoTHubListIsMissing_ {
            get {
                return ResourceManager.GetString("AzureIoTHubListElementInfo_ConnectionStringForAzureIoTHubListIsMissing_", resourceCulture);
            }
        }
        
        public static string Block_CollapseBlock {
            get {
                return ResourceManager.GetString("Block_CollapseBlock", resourceCulture);
            }
        }
        
        public static string Block_CopyType {
            get {
                return ResourceManager.GetString("Block_CopyType", resourceCulture);
            }
        }
        
        public static string Block_CopyType_0__1 {
            get {
                return ResourceManager.GetString("Block_CopyType_0__1", resourceCulture);
            }
        }
        
        public static string Block_Delete_0_Block_1_ {
            get {
                return ResourceManager.GetString("Block_Delete_0_Block_1_", resourceCulture);
            }
        }
        
        public static string Block_ExpandBlock {
            get {
                return ResourceManager.GetString("Block_ExpandBlock", resourceCulture);
            }
        }
        
        public static string Block_ExternalInputs {
            get {
                return ResourceManager.GetString("Block_ExternalInputs", resourceCulture);
            }
        }
        
        public static string Block_InlineInputs {
            get {
                return ResourceManager.GetString("Block_InlineInputs", resourceCulture);
            }
        }
        
        public static string Block_QuickAdd_AddSimple_0_Block {
            get {
                return ResourceManager.GetString("Block_QuickAdd_AddSimple_0_Block", resourceCulture);
            }
        }
        
        public static string Block_QuickWrap_WrapIn_0_Block {
            get {
                return ResourceManager.GetString("Block_QuickWrap_WrapIn_0_Block", resourceCulture);
            }
        }
        
        public static string Block_QuickWrap_WrapInOtherBlock {
            get {
                return ResourceManager.GetString("Block_QuickWrap_WrapInOtherBlock", resourceCulture);
            }
        }
        
        public static string Block_Save_0_Block_1_ {
            get {
                return ResourceManager.GetString("Block_Save_0_Block_1_", resourceCulture);
            }
        }
        
        public static string Block_SwitchColour_0__1 {
            get {
                return ResourceManager.GetString("Block_SwitchColour_0__1", resourceCulture);
            }
        }
        
        public static string Block_Wrap_in_0 {
            get {
                return ResourceManager.GetString("Block_Wrap_in_0", resourceCulture);
            }
        }
        
        public static string BooleanStringToDisabledStringMultiConverter_Disabled {
            get {
                return ResourceManager.GetString("BooleanStringToDisabledStringMultiConverter_Disabled", resourceCulture);
            }
        }
        
        public static string BoolToConnectionStatusStringConverter_NotConnected {
            get {
                return ResourceManager.GetString("BoolToConnectionStatusStringConverter_NotConnected", resourceCulture);
            }
        }
        
        public static string BoxIdMissingDialog_BoxLicense {
            get {
                return ResourceManager.GetString("BoxIdMissingDialog_BoxLicense", resourceCulture);
            }
        }
        
        public static string BoxIdMissingDialog_IfYouDoNotHaveALicense_PleaseContactSupport_obdenix_com {
            get {
                return ResourceManager.GetString("BoxIdMissingDialog_IfYouDoNotHaveALicense_PleaseContactSupport_obdenix_com", resourceCulture);
            }
        }
        
        public static string BoxIdMissingDialog_InitializeBox {
            get {
                return ResourceManager.GetString("BoxIdMissingDialog_InitializeBox", resourceCulture);
            }
        }
        
        public static string BoxIdMissingDialog_TheBoxIDIsInvalid {
            get {
                return ResourceManager.GetString("BoxIdMissingDialog_TheBoxIDIsInvalid", resourceCulture);
            }
        }
        
        public static string BoxIdMissingDialog_TheLicenseIsInvalid {
            get {
                return ResourceManager.GetString("BoxIdMissingDialog_TheLicenseIsInvalid", resourceCulture);
            }
        }
        
        public static string BoxIdMissingDialog_ThereIsNoLicenseInformationOnTheBox_PleaseEnterThem_ {
            get {
                return ResourceManager.GetString("BoxIdMissingDialog_ThereIsNoLicenseInformationOnTheBox_PleaseEnterThem_", resourceCulture);
            }
        }
        
        public static string BoxIdMissingDialog_YouWillFindTheBoxIDOnTheBackOfTheObdenixBox {
            get {
                return ResourceManager.GetString("BoxIdMissingDialog_YouWillFindTheBoxIDOnTheBackOfTheObdenixBox", resourceCulture);
            }
        }
        
        public static string BrowseTagsDialog_BrowseTags {
            get {
                return ResourceManager.GetString("BrowseTagsDialog_BrowseTags", resourceCulture);
            }
        }
        
        public static string BrowseTagsDialog_ClearFilter {
            get {
                return ResourceManager.GetString("BrowseTagsDialog_ClearFilter", resourceCulture);
            }
        }
        
        public static string BrowseTagsDialog_ControllerTags {
            get {
                return ResourceManager.GetString("BrowseTagsDialog_ControllerTags", resourceCulture);
            }
        }
        
        public static string BrowseTagsDialog_Filter_ {
            get {
                return ResourceManager.GetString("BrowseTagsDialog_Filter_", resourceCulture);
            }
        }
        
        public static string BrowseTagsDialog_Progam {
            get {
                return ResourceManager.GetString("BrowseTagsDialog_Progam", resourceCulture);
            }
        }
        
        public static string BrowseTagsDialog_TagName {
            get {
                return ResourceManager.GetString("BrowseTagsDialog_TagName", resourceCulture);
            }
        }
        
        public static string BrowseTagsDialog_TheNameOfTheProgram_WhichIsCurrentlySearchedForTags_ {
            get {
                return ResourceManager.GetString("BrowseTagsDialog_TheNameOfTheProgram_WhichIsCurrentlySearchedForTags_", resourceCulture);
            }
        }
        
        public static string BrowseTagsDialog_ThereAreTagsThatAreNotPresentInTheCurrentlySearchedProgram_T {
            get {
                return ResourceManager.GetString("BrowseTagsDialog_ThereAreTagsThatAreNotPresentInTheCurrentlySearchedProgram_T", resourceCulture);
            }
        }
        
        public static string BrowseTagsDialog_TheRespectiveDataTypeOfTheTagsFound_ {
            get {
                return ResourceManager.GetString("BrowseTagsDialog_TheRespectiveDataTypeOfTheTagsFound_", resourceCulture);
            }
        }
        
        public static string BrowseTagsDialog_TheRespectiveNameOfTheTagsFound_ {
            get {
                return ResourceManager.GetString("BrowseTagsDialog_TheRespectiveNameOfTheTagsFound_", resourceCulture);
            }
        }
        
        public static string BS_Hello_World {
            get {
                return ResourceManager.GetString("BS_Hello_World", resourceCulture);
            }
        }
        
        public static string BS_is_list_LIST_enabled {
            get {
                return ResourceManager.GetString("BS_is_list_LIST_enabled", resourceCulture);
            }
        }
        
        public static string BS_is_timer_enabled {
            get {
                return ResourceManager.GetString("BS_is_timer_enabled", resourceCulture);
            }
        }
        
        public static string BS_IsEnabled {
            get {
                return ResourceManager.GetString("BS_IsEnabled", resourceCulture);
            }
        }
        
        public static string BS_reload_list_LIST {
            get {
                return ResourceManager.GetString("BS_reload_list_LIST", resourceCulture);
            }
        }
        
        public static string ButtonFlatInfo_TextForTheControl_Button_IsMissing_ {
            get {
                return ResourceManager.GetString("ButtonFlatInfo_TextForTheControl_Button_IsMissing_", resourceCulture);
            }
        }
        
        public static string ButtonFlatRepeatInfo_DelayPropertyMustBeGreaterThanOrEqual300msForRepeatButton_ {
            get {
                return ResourceManager.GetString("ButtonFlatRepeatInfo_DelayPropertyMustBeGreaterThanOrEqual300msForRepeatButton_", resourceCulture);
            }
        }
        
        public static string ButtonFlatRepeatInfo_IntervalPropertyMustBeGreaterThanOrEqual100msForRepeatButton {
            get {
                return ResourceManager.GetString("ButtonFlatRepeatInfo_IntervalPropertyMustBeGreaterThanOrEqual100msForRepeatButton", resourceCulture);
            }
        }
        
        public static string ButtonFlatRepeatInfo_RepeatButton {
            get {
                return ResourceManager.GetString("ButtonFlatRepeatInfo_RepeatButton", resourceCulture);
            }
        }
        
        public static string ButtonFlatRepeatInfo_TextPropertyForRepeatButtonIsMissing_ {
            get {
                return ResourceManager.GetString("ButtonFlatRepeatInfo_TextPropertyForRepeatButtonIsMissing_", resourceCulture);
            }
        }
        
        public static string ButtonFlatToogleInfo_TextPropertyForToggleButtonIsMissing_ {
            get {
                return ResourceManager.GetString("ButtonFlatToogleInfo_TextPropertyForToggleButtonIsMissing_", resourceCulture);
            }
        }
        
        public static string ButtonFlatToogleInfo_ToggleButton {
            get {
                return ResourceManager.GetString("ButtonFlatToogleInfo_ToggleButton", resourceCulture);
            }
        }
        
        public static string ButtonInfo_IconPosition {
            get {
                return ResourceManager.GetString("ButtonInfo_IconPosition", resourceCulture);
            }
        }
        
        public static string ButtonMock_IsExecuting {
            get {
                return ResourceManager.GetString("ButtonMock_IsExecuting", resourceCulture);
            }
        }
        
        public static string ByteOrder_BigEndian {
            get {
                return ResourceManager.GetString("ByteOrder_BigEndian", resourceCulture);
            }
        }
        
        public static string ByteOrder_LittleEndian {
            get {
                return ResourceManager.GetString("ByteOrder_LittleEndian", resourceCulture);
            }
        }
        
        public static string CellTappedEventArgsMock_Content {
            get {
                return ResourceManager.GetString("CellTappedEventArgsMock_Content", resourceCulture);
            }
        }
        
        public static string CertificateType_AllCertificates {
            get {
                return ResourceManager.GetString("CertificateType_AllCertificates", resourceCulture);
            }
        }
        
        public static string CertificateType_OPCUA {
            get {
                return ResourceManager.GetString("CertificateType_OPCUA", resourceCulture);
            }
        }
        
        public static string ChromiumHelper_C_PackagesMissing_PleaseInstallTheFileUnderTheFollowingLink_ {
            get {
                return ResourceManager.GetString("ChromiumHelper_C_PackagesMissing_PleaseInstallTheFileUnderTheFollowingLink_", resourceCulture);
            }
        }
        
        public static string ColorCollectionDialog_SliceColors {
            get {
                return ResourceManager.GetString("ColorCollectionDialog_SliceColors", resourceCulture);
            }
        }
        
        public static string ComboBoxInfo_DataSourceForThe_Dropdown_ControlIsMissing_ {
            get {
                return ResourceManager.GetString("ComboBoxInfo_DataSourceForThe_Dropdown_ControlIsMissing_", resourceCulture);
            }
        }
        
        public static string ComboBoxMock_SelectedValue {
            get {
                return ResourceManager.GetString("ComboBoxMock_SelectedValue", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_AddFirstRule {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_AddFirstRule", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_AddNewRule {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_AddNewRule", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_DefineFormattingRulesThatChangeTheAppearanceOfAnElementWhenP {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_DefineFormattingRulesThatChangeTheAppearanceOfAnElementWhenP", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_DefineWhichTypeOfFormattingRulesShouldOccurUnderTheGivenCond {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_DefineWhichTypeOfFormattingRulesShouldOccurUnderTheGivenCond", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_ExistingRule {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_ExistingRule", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_IF {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_IF", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_NoRulesDefinedYet {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_NoRulesDefinedYet", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_Property {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_Property", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_RuleName {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_RuleName", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_THEN {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_THEN", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialogViewModel_TheRuleNameIsNotAValidName_ {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialogViewModel_TheRuleNameIsNotAValidName_", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingPropertyEditor_DefineRuleSet {
            get {
                return ResourceManager.GetString("ConditionalFormattingPropertyEditor_DefineRuleSet", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_AnErrorOccurredWhenReferencingTheCorrespondingDataSources_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_AnErrorOccurredWhenReferencingTheCorrespondingDataSources_", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_AreYouSureYouWantToResetYourPersonalAndHubConnections_AllPer {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_AreYouSureYouWantToResetYourPersonalAndHubConnections_AllPer", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ChangeDesignerPassword_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ChangeDesignerPassword_", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ConnectionManager {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ConnectionManager", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ConnectionOptions {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ConnectionOptions", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_DatasourcesUsingThisConnection {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_DatasourcesUsingThisConnection", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ExistingConnections {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ExistingConnections", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ExportConnections_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ExportConnections_", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ExportToFile_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ExportToFile_", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_Https_help_obdenix_com_misc_en_shared_connection_html {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_Https_help_obdenix_com_misc_en_shared_connection_html", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ImportConnectionFile {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ImportConnectionFile", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ImportConnections_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ImportConnections_", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_LearnMoreAboutTheConnectionManager {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_LearnMoreAboutTheConnectionManager", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ManageYourDataConnections_StoreThemOnYourComputer_ShareThemb {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ManageYourDataConnections_StoreThemOnYourComputer_ShareThemb", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_NoDataForTheUsedDialogAvailable_DialogType_dialogType_Creden {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_NoDataForTheUsedDialogAvailable_DialogType_dialogType_Creden", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ObdenixHubConnections {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ObdenixHubConnections", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ObdenixHubCredentialsAreNotProvided {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ObdenixHubCredentialsAreNotProvided", resourceCulture);
            }
        }
    }
}
