namespace Obdenix {
    
    
    public partial class Resources_zh_CN {

        public static string EditTwitterDataDialog_AddTwitterData {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_AddTwitterData", resourceCulture);
            }
        }
        
        public static string EditTwitterDataDialog_BeerORWine {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_BeerORWine", resourceCulture);
            }
        }
        
        public static string EditTwitterDataDialog_ByHashtag_e_g_fail_ {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_ByHashtag_e_g_fail_", resourceCulture);
            }
        }
        
        public static string EditTwitterDataDialog_ByQuery_e_g_BeerORWine_ {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_ByQuery_e_g_BeerORWine_", resourceCulture);
            }
        }
        
        public static string EditTwitterDataDialog_ByUserName_e_g_Pkbrd_ {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_ByUserName_e_g_Pkbrd_", resourceCulture);
            }
        }
        
        public static string EditTwitterDataDialog_EditTwitterData {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_EditTwitterData", resourceCulture);
            }
        }
        
        public static string EditTwitterDataDialog_HashtagForTheTwitterListDataTypeIsMissing_ {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_HashtagForTheTwitterListDataTypeIsMissing_", resourceCulture);
            }
        }
        
        public static string EditTwitterDataDialog_Https_help_obdenix_com_data_sources_17_en_twitter_html {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_Https_help_obdenix_com_data_sources_17_en_twitter_html", resourceCulture);
            }
        }
        
        public static string EditTwitterDataDialog_InvalidValueForMax_RetrievableRowsInTheTwitterListDataType_ {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_InvalidValueForMax_RetrievableRowsInTheTwitterListDataType_", resourceCulture);
            }
        }
        
        public static string EditTwitterDataDialog_QueryStringForTheTwitterListDataTypeIsMissing_ {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_QueryStringForTheTwitterListDataTypeIsMissing_", resourceCulture);
            }
        }
        
        public static string EditTwitterDataDialog_Strike {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_Strike", resourceCulture);
            }
        }
        
        public static string EditTwitterDataDialog_UserNameForTheTwitterListDataTypeIsMissing_ {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_UserNameForTheTwitterListDataTypeIsMissing_", resourceCulture);
            }
        }

        public static string EditWebpageDataDialog_AddWebpageData {
            get {
                return ResourceManager.GetString("EditWebpageDataDialog_AddWebpageData", resourceCulture);
            }
        }
        
        public static string EditWebpageDataDialog_EditWebpageData {
            get {
                return ResourceManager.GetString("EditWebpageDataDialog_EditWebpageData", resourceCulture);
            }
        }
        
        public static string EditWebpageDataDialog_Https_help_obdenix_com_data_sources_09_en_webpage_html {
            get {
                return ResourceManager.GetString("EditWebpageDataDialog_Https_help_obdenix_com_data_sources_09_en_webpage_html", resourceCulture);
            }
        }
        
        public static string EditWebpageDataDialog_LoadingWebData_ {
            get {
                return ResourceManager.GetString("EditWebpageDataDialog_LoadingWebData_", resourceCulture);
            }
        }
        
        public static string EditWebpageDataDialog_Sorry_WeWereNotAbleToFindTheTableInThisWebPage_ {
            get {
                return ResourceManager.GetString("EditWebpageDataDialog_Sorry_WeWereNotAbleToFindTheTableInThisWebPage_", resourceCulture);
            }
        }
        
        public static string EditWebpageDataDialog_TakeFirstRowAsHeader {
            get {
                return ResourceManager.GetString("EditWebpageDataDialog_TakeFirstRowAsHeader", resourceCulture);
            }
        }

        public static string EditXmlDataDialog_AddXMLData {
            get {
                return ResourceManager.GetString("EditXmlDataDialog_AddXMLData", resourceCulture);
            }
        }
        
        public static string EditXmlDataDialog_EditXMLData {
            get {
                return ResourceManager.GetString("EditXmlDataDialog_EditXMLData", resourceCulture);
            }
        }
        
        public static string EditXmlDataDialog_Https_help_obdenix_com_data_sources_08_en_xml_html {
            get {
                return ResourceManager.GetString("EditXmlDataDialog_Https_help_obdenix_com_data_sources_08_en_xml_html", resourceCulture);
            }
        }
        
        public static string EditXmlDataDialog_PleaseDefineAPath {
            get {
                return ResourceManager.GetString("EditXmlDataDialog_PleaseDefineAPath", resourceCulture);
            }
        }

        public static string EmbedVideoPlayer_ObdenixVideos {
            get {
                return ResourceManager.GetString("EmbedVideoPlayer_ObdenixVideos", resourceCulture);
            }
        }
        
        public static string EmbedVideoPlayer_WatchOnYoutube_ {
            get {
                return ResourceManager.GetString("EmbedVideoPlayer_WatchOnYoutube_", resourceCulture);
            }
        }

        public static string Empty_State_Dark_png {
            get {
                return ResourceManager.GetString("Empty_State_Dark_png", resourceCulture);
            }
        }
        
        public static string Empty_State_Indigo_png {
            get {
                return ResourceManager.GetString("Empty_State_Indigo_png", resourceCulture);
            }
        }
        
        public static string Empty_State_Light_png {
            get {
                return ResourceManager.GetString("Empty_State_Light_png", resourceCulture);
            }
        }
        
        public static string Empty_State_Petrol_png {
            get {
                return ResourceManager.GetString("Empty_State_Petrol_png", resourceCulture);
            }
        }

        public static string EmptyStatePanel_DoubleClickOnTheElementsInTheListOnTheRightToSelectTheBlocks {
            get {
                return ResourceManager.GetString("EmptyStatePanel_DoubleClickOnTheElementsInTheListOnTheRightToSelectTheBlocks", resourceCulture);
            }
        }
        
        public static string EmptyStatePanel_Https_help_obdenix_com_scripting_en_building_blocks_html {
            get {
                return ResourceManager.GetString("EmptyStatePanel_Https_help_obdenix_com_scripting_en_building_blocks_html", resourceCulture);
            }
        }
        
        public static string EmptyStatePanel_LearnMoreAboutObdenixBuildingBlocks {
            get {
                return ResourceManager.GetString("EmptyStatePanel_LearnMoreAboutObdenixBuildingBlocks", resourceCulture);
            }
        }

        public static string ErrorFeedbackConfirmationDialog_ACommentWhichYouAreAbleToWrite_IfYouWantTo {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_ACommentWhichYouAreAbleToWrite_IfYouWantTo", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_ATimestamp_WhenTheErrorOccured {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_ATimestamp_WhenTheErrorOccured", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_ButWithYourHelp_WeCanDoEvenBetter_ {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_ButWithYourHelp_WeCanDoEvenBetter_", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_Confirm {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_Confirm", resourceCulture);
            }
        }
        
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

        public static string FunctionScriptInfo_Parameters {
            get {
                return ResourceManager.GetString("FunctionScriptInfo_Parameters", resourceCulture);
            }
        }
        
        public static string FunctionScriptParameterInfo__0_IsNotAValidParameterName_ {
            get {
                return ResourceManager.GetString("FunctionScriptParameterInfo__0_IsNotAValidParameterName_", resourceCulture);
            }
        }
        
        public static string FunctionScriptParameterType_Undefined {
            get {
                return ResourceManager.GetString("FunctionScriptParameterType_Undefined", resourceCulture);
            }
        }

        public static string GaugeInfo_NeedleColorIsNotValid_ {
            get {
                return ResourceManager.GetString("GaugeInfo_NeedleColorIsNotValid_", resourceCulture);
            }
        }
        
        public static string GaugeInfo_OuterTickColor {
            get {
                return ResourceManager.GetString("GaugeInfo_OuterTickColor", resourceCulture);
            }
        }
        
        public static string GaugeInfo_OuterTickColorIsNotValid_ {
            get {
                return ResourceManager.GetString("GaugeInfo_OuterTickColorIsNotValid_", resourceCulture);
            }
        }
        
        public static string GaugeInfo_TickColorIsNotValid_ {
            get {
                return ResourceManager.GetString("GaugeInfo_TickColorIsNotValid_", resourceCulture);
            }
        }
        
        public static string GaugeInfo_UnitFont {
            get {
                return ResourceManager.GetString("GaugeInfo_UnitFont", resourceCulture);
            }
        }
        
        public static string GaugeInfo_UnitFontIsNotValid_ {
            get {
                return ResourceManager.GetString("GaugeInfo_UnitFontIsNotValid_", resourceCulture);
            }
        }
        
        public static string GaugeInfo_ValueFormat {
            get {
                return ResourceManager.GetString("GaugeInfo_ValueFormat", resourceCulture);
            }
        }

        public static string GaugeMock_SacleColor {
            get {
                return ResourceManager.GetString("GaugeMock_SacleColor", resourceCulture);
            }
        }
        
        public static string GaugeMock_ScaleTickColor {
            get {
                return ResourceManager.GetString("GaugeMock_ScaleTickColor", resourceCulture);
            }
        }
        
        public static string GaugeMock_ScaleWidth {
            get {
                return ResourceManager.GetString("GaugeMock_ScaleWidth", resourceCulture);
            }
        }
        
        public static string GaugeMock_TailColor {
            get {
                return ResourceManager.GetString("GaugeMock_TailColor", resourceCulture);
            }
        }
        
        public static string GaugeMock_UnitColor {
            get {
                return ResourceManager.GetString("GaugeMock_UnitColor", resourceCulture);
            }
        }
        
        public static string GaugeMock_ValueStringFormat {
            get {
                return ResourceManager.GetString("GaugeMock_ValueStringFormat", resourceCulture);
            }
        }

        public static string General_Change {
            get {
                return ResourceManager.GetString("General_Change", resourceCulture);
            }
        }
        
        public static string General_Csv {
            get {
                return ResourceManager.GetString("General_Csv", resourceCulture);
            }
        }
        
        public static string General_DefaultPasswordShouldBeChanged {
            get {
                return ResourceManager.GetString("General_DefaultPasswordShouldBeChanged", resourceCulture);
            }
        }
        
        public static string General_Enable_DisableScreen {
            get {
                return ResourceManager.GetString("General_Enable_DisableScreen", resourceCulture);
            }
        }
        
        public static string General_Excel {
            get {
                return ResourceManager.GetString("General_Excel", resourceCulture);
            }
        }
        
        public static string General_GoogleSheet {
            get {
                return ResourceManager.GetString("General_GoogleSheet", resourceCulture);
            }
        }
        
        public static string General_Json {
            get {
                return ResourceManager.GetString("General_Json", resourceCulture);
            }
        }
        
        public static string General_Later {
            get {
                return ResourceManager.GetString("General_Later", resourceCulture);
            }
        }
        
        public static string General_Mitsubishi {
            get {
                return ResourceManager.GetString("General_Mitsubishi", resourceCulture);
            }
        }
        
        public static string General_Modbus {
            get {
                return ResourceManager.GetString("General_Modbus", resourceCulture);
            }
        }
        
        public static string General_OData {
            get {
                return ResourceManager.GetString("General_OData", resourceCulture);
            }
        }
        
        public static string General_Odbc {
            get {
                return ResourceManager.GetString("General_Odbc", resourceCulture);
            }
        }
        
        public static string General_OpcUa {
            get {
                return ResourceManager.GetString("General_OpcUa", resourceCulture);
            }
        }
        
        public static string General_OracleServer {
            get {
                return ResourceManager.GetString("General_OracleServer", resourceCulture);
            }
        }
        
        public static string General_ObdenixHubList {
            get {
                return ResourceManager.GetString("General_ObdenixHubList", resourceCulture);
            }
        }
        
        public static string General_RefreshScript {
            get {
                return ResourceManager.GetString("General_RefreshScript", resourceCulture);
            }
        }
        
        public static string General_ReturnsTheLengthOfAShiftWithoutPausesInSeconds {
            get {
                return ResourceManager.GetString("General_ReturnsTheLengthOfAShiftWithoutPausesInSeconds", resourceCulture);
            }
        }
        
        public static string General_Rockwell {
            get {
                return ResourceManager.GetString("General_Rockwell", resourceCulture);
            }
        }
        
        public static string General_Sap {
            get {
                return ResourceManager.GetString("General_Sap", resourceCulture);
            }
        }
        
        public static string General_SharepointList {
            get {
                return ResourceManager.GetString("General_SharepointList", resourceCulture);
            }
        }
        
        public static string General_SiemensS7 {
            get {
                return ResourceManager.GetString("General_SiemensS7", resourceCulture);
            }
        }
        
        public static string General_SourceDoesNotContainAnyData {
            get {
                return ResourceManager.GetString("General_SourceDoesNotContainAnyData", resourceCulture);
            }
        }
        
        public static string General_SqlServer {
            get {
                return ResourceManager.GetString("General_SqlServer", resourceCulture);
            }
        }
        
        public static string General_TheDeviceNeedsToBeRestartedForTheChangesToTakeEffect_Restart {
            get {
                return ResourceManager.GetString("General_TheDeviceNeedsToBeRestartedForTheChangesToTakeEffect_Restart", resourceCulture);
            }
        }
        
        public static string General_ThereIsNoRow_0_FirstRowIsAtIndex0 {
            get {
                return ResourceManager.GetString("General_ThereIsNoRow_0_FirstRowIsAtIndex0", resourceCulture);
            }
        }
        
        public static string General_ThisRuntimeVersionDoesNotSupportUserManagement_PleaseUpdateT {
            get {
                return ResourceManager.GetString("General_ThisRuntimeVersionDoesNotSupportUserManagement_PleaseUpdateT", resourceCulture);
            }
        }
        
        public static string General_Twitter {
            get {
                return ResourceManager.GetString("General_Twitter", resourceCulture);
            }
        }
        
        public static string General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_ {
            get {
                return ResourceManager.GetString("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", resourceCulture);
            }
        }
        
        public static string General_VariableLists {
            get {
                return ResourceManager.GetString("General_VariableLists", resourceCulture);
            }
        }
        
        public static string General_Xml {
            get {
                return ResourceManager.GetString("General_Xml", resourceCulture);
            }
        }
        
        public static string General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu {
            get {
                return ResourceManager.GetString("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu", resourceCulture);
            }
        }

        public static string GeneralEdge1TabView_ReadingLogs {
            get {
                return ResourceManager.GetString("GeneralEdge1TabView_ReadingLogs", resourceCulture);
            }
        }

        public static string GeneralTabView_ItIsNotPossibleToStartTheBoxFromTheDesignerAgain_DoYouReally {
            get {
                return ResourceManager.GetString("GeneralTabView_ItIsNotPossibleToStartTheBoxFromTheDesignerAgain_DoYouReally", resourceCulture);
            }
        }
        
        public static string GeneralTabView_KeyboardLayout {
            get {
                return ResourceManager.GetString("GeneralTabView_KeyboardLayout", resourceCulture);
            }
        }
        
        public static string GeneralTabView_LicenseKey {
            get {
                return ResourceManager.GetString("GeneralTabView_LicenseKey", resourceCulture);
            }
        }
        
        public static string GeneralTabView_RuntimeVersion {
            get {
                return ResourceManager.GetString("GeneralTabView_RuntimeVersion", resourceCulture);
            }
        }
        
        public static string GeneralTabView_VisualizationsOnBox {
            get {
                return ResourceManager.GetString("GeneralTabView_VisualizationsOnBox", resourceCulture);
            }
        }

        public static string GeneralTextOutputDialog_Title {
            get {
                return ResourceManager.GetString("GeneralTextOutputDialog_Title", resourceCulture);
            }
        }

        public static string GlobalConnectionsAskPasswordDialog_DecryptPersonalAndHubConnections {
            get {
                return ResourceManager.GetString("GlobalConnectionsAskPasswordDialog_DecryptPersonalAndHubConnections", resourceCulture);
            }
        }
    }
}
