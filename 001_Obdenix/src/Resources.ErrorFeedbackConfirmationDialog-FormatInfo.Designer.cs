namespace Obdenix {
    public partial class Resources {
        
        public static string ErrorFeedbackConfirmationDialog_ImproveObdenixDesigner_ {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_ImproveObdenixDesigner_", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_ImprovingOurSoftwareAndProvidingABetterVersionToYou_ {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_ImprovingOurSoftwareAndProvidingABetterVersionToYou_", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_InOrderTo {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_InOrderTo", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_ItWouldBeVeryHelpfulIfYouWouldProvideUsWithAutomaticFeedback {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_ItWouldBeVeryHelpfulIfYouWouldProvideUsWithAutomaticFeedback", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_TheCurrentVersionOfYourObdenixDesigner {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_TheCurrentVersionOfYourObdenixDesigner", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_TheFeedbackIsCompletelyAnonymousAndConsistsOfTheFollowing_ {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_TheFeedbackIsCompletelyAnonymousAndConsistsOfTheFollowing_", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_TheMessageProvidedByTheErrorItself {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_TheMessageProvidedByTheErrorItself", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_TheMessageWhichIsShownInTheObdenixDesigner {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_TheMessageWhichIsShownInTheObdenixDesigner", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_TheStackTraceOfTheError {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_TheStackTraceOfTheError", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_TheTypeOfErrorWhichOccured {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_TheTypeOfErrorWhichOccured", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_ThisWillHelpWith {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_ThisWillHelpWith", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_YES_ILoveToHelp_ {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_YES_ILoveToHelp_", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_YesWeArePrettyGood_ {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_YesWeArePrettyGood_", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackHelper_CouldNotReadErrorFeedbackFlag_0_ {
            get {
                return ResourceManager.GetString("ErrorFeedbackHelper_CouldNotReadErrorFeedbackFlag_0_", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackHelper_FeedbackCouldNotBeSent_0_ {
            get {
                return ResourceManager.GetString("ErrorFeedbackHelper_FeedbackCouldNotBeSent_0_", resourceCulture);
            }
        }
        
        public static string EthernetIpConnectionInfo_ReadingTagsIsNotPossible_PLCConnectionNotInitialized_ {
            get {
                return ResourceManager.GetString("EthernetIpConnectionInfo_ReadingTagsIsNotPossible_PLCConnectionNotInitialized_", resourceCulture);
            }
        }
        
        public static string EthernetIpDataClient_ATagWithTheName_0_CouldNotBeFoundForTheProgram_0_ {
            get {
                return ResourceManager.GetString("EthernetIpDataClient_ATagWithTheName_0_CouldNotBeFoundForTheProgram_0_", resourceCulture);
            }
        }
        
        public static string EthernetIpDataClient_BooleanTagsCanHaveAMaximumOfOneDimension {
            get {
                return ResourceManager.GetString("EthernetIpDataClient_BooleanTagsCanHaveAMaximumOfOneDimension", resourceCulture);
            }
        }
        
        public static string EthernetIpDataClient_CouldNotRead_0_ {
            get {
                return ResourceManager.GetString("EthernetIpDataClient_CouldNotRead_0_", resourceCulture);
            }
        }
        
        public static string EthernetIpDataClient_CouldNotRead_0_1_ {
            get {
                return ResourceManager.GetString("EthernetIpDataClient_CouldNotRead_0_1_", resourceCulture);
            }
        }
        
        public static string EthernetIpDataClient_CouldNotRead_0_DatatypeInvalid {
            get {
                return ResourceManager.GetString("EthernetIpDataClient_CouldNotRead_0_DatatypeInvalid", resourceCulture);
            }
        }
        
        public static string EthernetIpDataClient_CouldNotWrite_0_ {
            get {
                return ResourceManager.GetString("EthernetIpDataClient_CouldNotWrite_0_", resourceCulture);
            }
        }
        
        public static string EthernetIpDataClient_CouldNotWrite_0_1_ {
            get {
                return ResourceManager.GetString("EthernetIpDataClient_CouldNotWrite_0_1_", resourceCulture);
            }
        }
        
        public static string EthernetIpDataClient_ObtainedValuesDoNotMatchTheSpecifiedPlcType {
            get {
                return ResourceManager.GetString("EthernetIpDataClient_ObtainedValuesDoNotMatchTheSpecifiedPlcType", resourceCulture);
            }
        }
        
        public static string EthernetIpDataClient_PlcCouldNotBeReached {
            get {
                return ResourceManager.GetString("EthernetIpDataClient_PlcCouldNotBeReached", resourceCulture);
            }
        }
        
        public static string EthernetIpDataClient_TagNotFound {
            get {
                return ResourceManager.GetString("EthernetIpDataClient_TagNotFound", resourceCulture);
            }
        }
        
        public static string EthernetIpDataClient_TheSpecifiedDimensionsDoesNotMatchTheTag {
            get {
                return ResourceManager.GetString("EthernetIpDataClient_TheSpecifiedDimensionsDoesNotMatchTheTag", resourceCulture);
            }
        }
        
        public static string EthernetIpDataType_Bool {
            get {
                return ResourceManager.GetString("EthernetIpDataType_Bool", resourceCulture);
            }
        }
        
        public static string EthernetIpDataType_Dint {
            get {
                return ResourceManager.GetString("EthernetIpDataType_Dint", resourceCulture);
            }
        }
        
        public static string EthernetIpDataType_Lint {
            get {
                return ResourceManager.GetString("EthernetIpDataType_Lint", resourceCulture);
            }
        }
        
        public static string EthernetIpDataType_Lreal {
            get {
                return ResourceManager.GetString("EthernetIpDataType_Lreal", resourceCulture);
            }
        }
        
        public static string EthernetIpDataType_Sint {
            get {
                return ResourceManager.GetString("EthernetIpDataType_Sint", resourceCulture);
            }
        }
        
        public static string EthernetIpTagInfo_TheNameOfATagIsNotDefined_ {
            get {
                return ResourceManager.GetString("EthernetIpTagInfo_TheNameOfATagIsNotDefined_", resourceCulture);
            }
        }
        
        public static string ExcelListElementInfoHelper_InvalidDataFromSource {
            get {
                return ResourceManager.GetString("ExcelListElementInfoHelper_InvalidDataFromSource", resourceCulture);
            }
        }
        
        public static string ExcelListElementInfoHelper_NoValuesInCurrentRangeTryToChangeTheRangeOrTheWorksheetName {
            get {
                return ResourceManager.GetString("ExcelListElementInfoHelper_NoValuesInCurrentRangeTryToChangeTheRangeOrTheWorksheetName", resourceCulture);
            }
        }
        
        public static string ExcelListElementInfoHelper_UnableToFindColumn_0_InDestinationTable_LooksLikeAMetadataMi {
            get {
                return ResourceManager.GetString("ExcelListElementInfoHelper_UnableToFindColumn_0_InDestinationTable_LooksLikeAMetadataMi", resourceCulture);
            }
        }
        
        public static string ExcelViewerDialog_ChooseAValidResource {
            get {
                return ResourceManager.GetString("ExcelViewerDialog_ChooseAValidResource", resourceCulture);
            }
        }
        
        public static string ExcelViewerDialog_NoChartWasFoundInTheExcelFile {
            get {
                return ResourceManager.GetString("ExcelViewerDialog_NoChartWasFoundInTheExcelFile", resourceCulture);
            }
        }
        
        public static string ExcelViewerInfo_ExcelWorksheet {
            get {
                return ResourceManager.GetString("ExcelViewerInfo_ExcelWorksheet", resourceCulture);
            }
        }
        
        public static string ExcelViewerInfo_OverrideDefaults {
            get {
                return ResourceManager.GetString("ExcelViewerInfo_OverrideDefaults", resourceCulture);
            }
        }
        
        public static string ExcelViewerInfo_PrimaryAxisFont {
            get {
                return ResourceManager.GetString("ExcelViewerInfo_PrimaryAxisFont", resourceCulture);
            }
        }
        
        public static string ExcelViewerInfo_SecondaryAxisFont {
            get {
                return ResourceManager.GetString("ExcelViewerInfo_SecondaryAxisFont", resourceCulture);
            }
        }
        
        public static string ExportConnectionsToFileDialog_AreYouSureToExportYourConnectionsUnencrypted_ThisPosesASecur {
            get {
                return ResourceManager.GetString("ExportConnectionsToFileDialog_AreYouSureToExportYourConnectionsUnencrypted_ThisPosesASecur", resourceCulture);
            }
        }
        
        public static string ExportConnectionsToFileDialog_CouldNotExportConnectionsToFile_ {
            get {
                return ResourceManager.GetString("ExportConnectionsToFileDialog_CouldNotExportConnectionsToFile_", resourceCulture);
            }
        }
        
        public static string ExportConnectionsToFileDialog_DatasourceType {
            get {
                return ResourceManager.GetString("ExportConnectionsToFileDialog_DatasourceType", resourceCulture);
            }
        }
        
        public static string ExportConnectionsToFileDialog_Destination {
            get {
                return ResourceManager.GetString("ExportConnectionsToFileDialog_Destination", resourceCulture);
            }
        }
        
        public static string ExportConnectionsToFileDialog_EnterAPasswordToSecureYourExportedConnections_IfThePasswordI {
            get {
                return ResourceManager.GetString("ExportConnectionsToFileDialog_EnterAPasswordToSecureYourExportedConnections_IfThePasswordI", resourceCulture);
            }
        }
        
        public static string ExportConnectionsToFileDialog_ExportConnections {
            get {
                return ResourceManager.GetString("ExportConnectionsToFileDialog_ExportConnections", resourceCulture);
            }
        }
        
        public static string ExportConnectionsToFileDialog_NoConnectionsAvailable_ {
            get {
                return ResourceManager.GetString("ExportConnectionsToFileDialog_NoConnectionsAvailable_", resourceCulture);
            }
        }
        
        public static string ExportConnectionsToFileDialog_SelectConnections {
            get {
                return ResourceManager.GetString("ExportConnectionsToFileDialog_SelectConnections", resourceCulture);
            }
        }
        
        public static string ExportConnectionsToFileDialog_SelectFileToExport_ {
            get {
                return ResourceManager.GetString("ExportConnectionsToFileDialog_SelectFileToExport_", resourceCulture);
            }
        }
        
        public static string ExportConnectionsToFileDialog_YouDoNotHaveSelectedAnyConnections_AreYouSureYouWantToExport {
            get {
                return ResourceManager.GetString("ExportConnectionsToFileDialog_YouDoNotHaveSelectedAnyConnections_AreYouSureYouWantToExport", resourceCulture);
            }
        }
        
        public static string ExtendedGrid_GridLengthIsNotValid_ {
            get {
                return ResourceManager.GetString("ExtendedGrid_GridLengthIsNotValid_", resourceCulture);
            }
        }
        
        public static string ExtendedGrid_UnableToParseLengthDefinitions_ {
            get {
                return ResourceManager.GetString("ExtendedGrid_UnableToParseLengthDefinitions_", resourceCulture);
            }
        }
        
        public static string FeedDataHelper_FeedURIIsNotValid_ {
            get {
                return ResourceManager.GetString("FeedDataHelper_FeedURIIsNotValid_", resourceCulture);
            }
        }
        
        public static string FeedDataHelper_UnableToReadAndProcessFeedData_ {
            get {
                return ResourceManager.GetString("FeedDataHelper_UnableToReadAndProcessFeedData_", resourceCulture);
            }
        }
        
        public static string FeedDataHelper_YouMustBeCorrectlyAuthenticated_EnterTheCredentialsForTheFee {
            get {
                return ResourceManager.GetString("FeedDataHelper_YouMustBeCorrectlyAuthenticated_EnterTheCredentialsForTheFee", resourceCulture);
            }
        }
        
        public static string FileSourceType_Dropbox {
            get {
                return ResourceManager.GetString("FileSourceType_Dropbox", resourceCulture);
            }
        }
        
        public static string FileSourceType_GoogleDrive {
            get {
                return ResourceManager.GetString("FileSourceType_GoogleDrive", resourceCulture);
            }
        }
        
        public static string FileSourceType_GoogleSpreadsheet {
            get {
                return ResourceManager.GetString("FileSourceType_GoogleSpreadsheet", resourceCulture);
            }
        }
        
        public static string FileSourceType_LocalNetwork {
            get {
                return ResourceManager.GetString("FileSourceType_LocalNetwork", resourceCulture);
            }
        }
        
        public static string FileSourceType_OneDrive {
            get {
                return ResourceManager.GetString("FileSourceType_OneDrive", resourceCulture);
            }
        }
        
        public static string FileSourceType_ObdenixBridge {
            get {
                return ResourceManager.GetString("FileSourceType_ObdenixBridge", resourceCulture);
            }
        }
        
        public static string FileSourceType_ObdenixIO {
            get {
                return ResourceManager.GetString("FileSourceType_ObdenixIO", resourceCulture);
            }
        }
        
        public static string FileSourceType_SharePoint {
            get {
                return ResourceManager.GetString("FileSourceType_SharePoint", resourceCulture);
            }
        }
        
        public static string FilterStepConditionalControl_Filters {
            get {
                return ResourceManager.GetString("FilterStepConditionalControl_Filters", resourceCulture);
            }
        }
        
        public static string FilterStepControl_AddFirstFilter {
            get {
                return ResourceManager.GetString("FilterStepControl_AddFirstFilter", resourceCulture);
            }
        }
        
        public static string FilterStepControl_DefineFormattingRulesThatApplyFilterToColumnValues {
            get {
                return ResourceManager.GetString("FilterStepControl_DefineFormattingRulesThatApplyFilterToColumnValues", resourceCulture);
            }
        }
        
        public static string FlowInfo_AtLeastOneStepMustBeDefined {
            get {
                return ResourceManager.GetString("FlowInfo_AtLeastOneStepMustBeDefined", resourceCulture);
            }
        }
        
        public static string FlowInfo_AtLeastOneStepMustBeDefined_0_ {
            get {
                return ResourceManager.GetString("FlowInfo_AtLeastOneStepMustBeDefined_0_", resourceCulture);
            }
        }
        
        public static string FlowInfo_DuplicatedListTriggersAreNotAllowedForList_0_ {
            get {
                return ResourceManager.GetString("FlowInfo_DuplicatedListTriggersAreNotAllowedForList_0_", resourceCulture);
            }
        }
        
        public static string FlowInfo_DuplicatedListTriggersAreNotAllowedForList_0_1_ {
            get {
                return ResourceManager.GetString("FlowInfo_DuplicatedListTriggersAreNotAllowedForList_0_1_", resourceCulture);
            }
        }
        
        public static string FlowInfo_DuplicatedLoadListStepsAreNotAllowed_0_ {
            get {
                return ResourceManager.GetString("FlowInfo_DuplicatedLoadListStepsAreNotAllowed_0_", resourceCulture);
            }
        }
        
        public static string FlowInfo_DuplicatedLoadListStepsAreNotAllowed_0_1_ {
            get {
                return ResourceManager.GetString("FlowInfo_DuplicatedLoadListStepsAreNotAllowed_0_1_", resourceCulture);
            }
        }
        
        public static string FlowInfo_DuplicatedOutputToListStepsAreDetected_0_1_ {
            get {
                return ResourceManager.GetString("FlowInfo_DuplicatedOutputToListStepsAreDetected_0_1_", resourceCulture);
            }
        }
        
        public static string FlowInfo_DuplicatedScheduleTriggersAreNotAllowed {
            get {
                return ResourceManager.GetString("FlowInfo_DuplicatedScheduleTriggersAreNotAllowed", resourceCulture);
            }
        }
        
        public static string FlowInfo_DuplicatedScheduleTriggersAreNotAllowed_0_ {
            get {
                return ResourceManager.GetString("FlowInfo_DuplicatedScheduleTriggersAreNotAllowed_0_", resourceCulture);
            }
        }
        
        public static string FlowInfo_Function_0_ThatTriggersAreNotAllowedToRunInStep {
            get {
                return ResourceManager.GetString("FlowInfo_Function_0_ThatTriggersAreNotAllowedToRunInStep", resourceCulture);
            }
        }
        
        public static string FlowInfo_Function_0_ThatTriggersAreNotAllowedToRunInStep_1_ {
            get {
                return ResourceManager.GetString("FlowInfo_Function_0_ThatTriggersAreNotAllowedToRunInStep_1_", resourceCulture);
            }
        }
        
        public static string FlowInfo_List_0_ThatTriggersAreNotAllowedToReloadInStep {
            get {
                return ResourceManager.GetString("FlowInfo_List_0_ThatTriggersAreNotAllowedToReloadInStep", resourceCulture);
            }
        }
        
        public static string FlowInfo_List_0_ThatTriggersAreNotAllowedToReloadInStep_1_ {
            get {
                return ResourceManager.GetString("FlowInfo_List_0_ThatTriggersAreNotAllowedToReloadInStep_1_", resourceCulture);
            }
        }
        
        public static string FlowInfo_NameMustBeDefined {
            get {
                return ResourceManager.GetString("FlowInfo_NameMustBeDefined", resourceCulture);
            }
        }
        
        public static string FlowInfo_NameMustBeDefined_0_ {
            get {
                return ResourceManager.GetString("FlowInfo_NameMustBeDefined_0_", resourceCulture);
            }
        }
        
        public static string FlowInfo_OnlyOnePeriodicTriggerAllowed {
            get {
                return ResourceManager.GetString("FlowInfo_OnlyOnePeriodicTriggerAllowed", resourceCulture);
            }
        }
        
        public static string FlowInfo_OnlyOnePeriodicTriggerAllowed_0_ {
            get {
                return ResourceManager.GetString("FlowInfo_OnlyOnePeriodicTriggerAllowed_0_", resourceCulture);
            }
        }
        
        public static string FlowInfoCollection_AllFlowsAreDisabled {
            get {
                return ResourceManager.GetString("FlowInfoCollection_AllFlowsAreDisabled", resourceCulture);
            }
        }
        
        public static string FlowInfoCollection_CircularReference_0_ {
            get {
                return ResourceManager.GetString("FlowInfoCollection_CircularReference_0_", resourceCulture);
            }
        }
        
        public static string FlowInfoCollection_NoFlowsDefined {
            get {
                return ResourceManager.GetString("FlowInfoCollection_NoFlowsDefined", resourceCulture);
            }
        }
        
        public static string FlowInfoCollection_NoStepsInFlowsDefined {
            get {
                return ResourceManager.GetString("FlowInfoCollection_NoStepsInFlowsDefined", resourceCulture);
            }
        }
        
        public static string FlowInfoCollectionExtensions_ManageFlows {
            get {
                return ResourceManager.GetString("FlowInfoCollectionExtensions_ManageFlows", resourceCulture);
            }
        }
        
        public static string FlowStepEmptyStateUserControl_NoStepSet {
            get {
                return ResourceManager.GetString("FlowStepEmptyStateUserControl_NoStepSet", resourceCulture);
            }
        }
        
        public static string FlowStepEmptyStateUserControl_NoTriggerSet {
            get {
                return ResourceManager.GetString("FlowStepEmptyStateUserControl_NoTriggerSet", resourceCulture);
            }
        }
        
        public static string FlowStepType_Always {
            get {
                return ResourceManager.GetString("FlowStepType_Always", resourceCulture);
            }
        }
        
        public static string FlowStepType_False {
            get {
                return ResourceManager.GetString("FlowStepType_False", resourceCulture);
            }
        }
        
        public static string FlowStepType_OnDataChange {
            get {
                return ResourceManager.GetString("FlowStepType_OnDataChange", resourceCulture);
            }
        }
        
        public static string FlowStepType_True {
            get {
                return ResourceManager.GetString("FlowStepType_True", resourceCulture);
            }
        }
        
        public static string FlowTriggerType_Always {
            get {
                return ResourceManager.GetString("FlowTriggerType_Always", resourceCulture);
            }
        }
        
        public static string FlowTriggerType_OnDataChange {
            get {
                return ResourceManager.GetString("FlowTriggerType_OnDataChange", resourceCulture);
            }
        }
        
        public static string FlowUsageInfoBox_ElementNotUsedInFlows {
            get {
                return ResourceManager.GetString("FlowUsageInfoBox_ElementNotUsedInFlows", resourceCulture);
            }
        }
        
        public static string FlowUsageInfoBox_ReloadingFlows {
            get {
                return ResourceManager.GetString("FlowUsageInfoBox_ReloadingFlows", resourceCulture);
            }
        }
        
        public static string FlowUsageInfoBox_TriggeringFlows {
            get {
                return ResourceManager.GetString("FlowUsageInfoBox_TriggeringFlows", resourceCulture);
            }
        }
        
        public static string FlowUserControl_FailureFunctionNamesComboBox_None {
            get {
                return ResourceManager.GetString("FlowUserControl_FailureFunctionNamesComboBox_None", resourceCulture);
            }
        }
        
        public static string FlowUserControl_FlowNameMustBeUnique {
            get {
                return ResourceManager.GetString("FlowUserControl_FlowNameMustBeUnique", resourceCulture);
            }
        }
        
        public static string FlowUserControl_FlowReferencesShow {
            get {
                return ResourceManager.GetString("FlowUserControl_FlowReferencesShow", resourceCulture);
            }
        }
        
        public static string FlowUserControl_FlowReferencesText {
            get {
                return ResourceManager.GetString("FlowUserControl_FlowReferencesText", resourceCulture);
            }
        }
        
        public static string FlowUserControl_NameMustBeDefined {
            get {
                return ResourceManager.GetString("FlowUserControl_NameMustBeDefined", resourceCulture);
            }
        }
        
        public static string FontManageDialog_CreateFont {
            get {
                return ResourceManager.GetString("FontManageDialog_CreateFont", resourceCulture);
            }
        }
        
        public static string FontManageDialog_DoYouReallyWantToDeleteTheFont_0_ {
            get {
                return ResourceManager.GetString("FontManageDialog_DoYouReallyWantToDeleteTheFont_0_", resourceCulture);
            }
        }
        
        public static string FontManageDialog_DuplicateFont {
            get {
                return ResourceManager.GetString("FontManageDialog_DuplicateFont", resourceCulture);
            }
        }
        
        public static string FontManageDialog_FontCannotBeDeleted_SinceItIsPartOfTheDefaultFonts_ {
            get {
                return ResourceManager.GetString("FontManageDialog_FontCannotBeDeleted_SinceItIsPartOfTheDefaultFonts_", resourceCulture);
            }
        }
        
        public static string FontManageDialog_FontCannotBeDeleted_SinceItIsStillUsed_ {
            get {
                return ResourceManager.GetString("FontManageDialog_FontCannotBeDeleted_SinceItIsStillUsed_", resourceCulture);
            }
        }
        
        public static string FontManageDialog_FontManager {
            get {
                return ResourceManager.GetString("FontManageDialog_FontManager", resourceCulture);
            }
        }
        
        public static string FontManageDialog_FontsCannotBeImported_OneOfTheCustomFontFilesIsNotPresentInR {
            get {
                return ResourceManager.GetString("FontManageDialog_FontsCannotBeImported_OneOfTheCustomFontFilesIsNotPresentInR", resourceCulture);
            }
        }
        
        public static string FontManageDialog_FontsImported_ {
            get {
                return ResourceManager.GetString("FontManageDialog_FontsImported_", resourceCulture);
            }
        }
        
        public static string FontManageDialog_FontsSaved_ {
            get {
                return ResourceManager.GetString("FontManageDialog_FontsSaved_", resourceCulture);
            }
        }
        
        public static string FontManageDialog_HelloWorld {
            get {
                return ResourceManager.GetString("FontManageDialog_HelloWorld", resourceCulture);
            }
        }
        
        public static string FontPropertyEditor_EditSelectedFontStyle {
            get {
                return ResourceManager.GetString("FontPropertyEditor_EditSelectedFontStyle", resourceCulture);
            }
        }
        
        public static string FontSelectionPopup_CreateNewFont {
            get {
                return ResourceManager.GetString("FontSelectionPopup_CreateNewFont", resourceCulture);
            }
        }
        
        public static string FontSelectionPopup_FontName {
            get {
                return ResourceManager.GetString("FontSelectionPopup_FontName", resourceCulture);
            }
        }
        
        public static string FontSelectionPopup_OpenFontManager {
            get {
                return ResourceManager.GetString("FontSelectionPopup_OpenFontManager", resourceCulture);
            }
        }
        
        public static string FontSelectionPopup_UpdateCurrentFont {
            get {
                return ResourceManager.GetString("FontSelectionPopup_UpdateCurrentFont", resourceCulture);
            }
        }
        
        public static string FontSelectionPopup_UpdatingThisFontStyleWillUpdateAllOtherInstancesOfThisStyle_ {
            get {
                return ResourceManager.GetString("FontSelectionPopup_UpdatingThisFontStyleWillUpdateAllOtherInstancesOfThisStyle_", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_CALWEEK {
            get {
                return ResourceManager.GetString("FormatConverter_DN_CALWEEK", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_CURRDE2 {
            get {
                return ResourceManager.GetString("FormatConverter_DN_CURRDE2", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_DATEDE {
            get {
                return ResourceManager.GetString("FormatConverter_DN_DATEDE", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_DATEEN {
            get {
                return ResourceManager.GetString("FormatConverter_DN_DATEEN", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_DATETIMEDE {
            get {
                return ResourceManager.GetString("FormatConverter_DN_DATETIMEDE", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_DATETIMEEN {
            get {
                return ResourceManager.GetString("FormatConverter_DN_DATETIMEEN", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_NUMBDE0 {
            get {
                return ResourceManager.GetString("FormatConverter_DN_NUMBDE0", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_NUMBDE2 {
            get {
                return ResourceManager.GetString("FormatConverter_DN_NUMBDE2", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_PERCDE0 {
            get {
                return ResourceManager.GetString("FormatConverter_DN_PERCDE0", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_PERCDE2 {
            get {
                return ResourceManager.GetString("FormatConverter_DN_PERCDE2", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_TIMEC3 {
            get {
                return ResourceManager.GetString("FormatConverter_DN_TIMEC3", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_TIMESPAND {
            get {
                return ResourceManager.GetString("FormatConverter_DN_TIMESPAND", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_TIMESPANH {
            get {
                return ResourceManager.GetString("FormatConverter_DN_TIMESPANH", resourceCulture);
            }
        }
        
        public static string FormatConverter_DN_TIMESPANM {
            get {
                return ResourceManager.GetString("FormatConverter_DN_TIMESPANM", resourceCulture);
            }
        }
        
        public static string FormatInfo_AMPM {
            get {
                return ResourceManager.GetString("FormatInfo_AMPM", resourceCulture);
            }
        }
        
        public static string FormatInfo_AsTheirInput {
            get {
                return ResourceManager.GetString("FormatInfo_AsTheirInput", resourceCulture);
            }
        }
        
        public static string FormatInfo_Day {
            get {
                return ResourceManager.GetString("FormatInfo_Day", resourceCulture);
            }
        }
        
        public static string FormatInfo_DayLong {
            get {
                return ResourceManager.GetString("FormatInfo_DayLong", resourceCulture);
            }
        }
        
        public static string FormatInfo_DayShort {
            get {
                return ResourceManager.GetString("FormatInfo_DayShort", resourceCulture);
            }
        }
        
        public static string FormatInfo_DefineTheOutput_ {
            get {
                return ResourceManager.GetString("FormatInfo_DefineTheOutput_", resourceCulture);
            }
        }
        
        public static string FormatInfo_Hour12 {
            get {
                return ResourceManager.GetString("FormatInfo_Hour12", resourceCulture);
            }
        }
        
        public static string FormatInfo_Hour24 {
            get {
                return ResourceManager.GetString("FormatInfo_Hour24", resourceCulture);
            }
        }
        
        public static string FormatInfo_Hours {
            get {
                return ResourceManager.GetString("FormatInfo_Hours", resourceCulture);
            }
        }
        
        public static string FormatInfo_InTheTextfield_ {
            get {
                return ResourceManager.GetString("FormatInfo_InTheTextfield_", resourceCulture);
            }
        }
        
        public static string FormatInfo_Minutes {
            get {
                return ResourceManager.GetString("FormatInfo_Minutes", resourceCulture);
            }
        }
        
        public static string FormatInfo_Month {
            get {
                return ResourceManager.GetString("FormatInfo_Month", resourceCulture);
            }
        }
        
        public static string FormatInfo_MonthLong {
            get {
                return ResourceManager.GetString("FormatInfo_MonthLong", resourceCulture);
            }
        }
        
        public static string FormatInfo_MonthShort {
            get {
                return ResourceManager.GetString("FormatInfo_MonthShort", resourceCulture);
            }
        }
        
        public static string FormatInfo_Seconds {
            get {
                return ResourceManager.GetString("FormatInfo_Seconds", resourceCulture);
            }
        }
        
        public static string FormatInfo_Separators {
            get {
                return ResourceManager.GetString("FormatInfo_Separators", resourceCulture);
            }
        }
        
        public static string FormatInfo_Text {
            get {
                return ResourceManager.GetString("FormatInfo_Text", resourceCulture);
            }
        }
        
        public static string FormatInfo_TheExamplesBelow_ {
            get {
                return ResourceManager.GetString("FormatInfo_TheExamplesBelow_", resourceCulture);
            }
        }
        
        public static string FormatInfo_WeekNumber {
            get {
                return ResourceManager.GetString("FormatInfo_WeekNumber", resourceCulture);
            }
        }
        
        public static string FormatInfo_Year {
            get {
                return ResourceManager.GetString("FormatInfo_Year", resourceCulture);
            }
        }
        
        public static string FormatInfo_YearShort {
            get {
                return ResourceManager.GetString("FormatInfo_YearShort", resourceCulture);
            }
        }
    }
}
