namespace Obdenix {
    public partial class Resources {
        
        public static string _General_ListElement {
            get {
                return ResourceManager.GetString("_General_ListElement", resourceCulture);
            }
        }
        
        public static string _General_ListManipulation {
            get {
                return ResourceManager.GetString("_General_ListManipulation", resourceCulture);
            }
        }
        
        public static string _General_LoadBalancing {
            get {
                return ResourceManager.GetString("_General_LoadBalancing", resourceCulture);
            }
        }
        
        public static string _General_LoadCertificate {
            get {
                return ResourceManager.GetString("_General_LoadCertificate", resourceCulture);
            }
        }
        
        public static string _General_LoadClientCertificate {
            get {
                return ResourceManager.GetString("_General_LoadClientCertificate", resourceCulture);
            }
        }
        
        public static string _General_LoadData {
            get {
                return ResourceManager.GetString("_General_LoadData", resourceCulture);
            }
        }
        
        public static string _General_Loaded {
            get {
                return ResourceManager.GetString("_General_Loaded", resourceCulture);
            }
        }
        
        public static string _General_Loading_ {
            get {
                return ResourceManager.GetString("_General_Loading_", resourceCulture);
            }
        }
        
        public static string _General_LoadingData_ {
            get {
                return ResourceManager.GetString("_General_LoadingData_", resourceCulture);
            }
        }
        
        public static string _General_LoadingExcelSheets_ {
            get {
                return ResourceManager.GetString("_General_LoadingExcelSheets_", resourceCulture);
            }
        }
        
        public static string _General_LoadingFileStructure_ {
            get {
                return ResourceManager.GetString("_General_LoadingFileStructure_", resourceCulture);
            }
        }
        
        public static string _General_LoadingJSONData_ {
            get {
                return ResourceManager.GetString("_General_LoadingJSONData_", resourceCulture);
            }
        }
        
        public static string _General_LoadingXMLData_ {
            get {
                return ResourceManager.GetString("_General_LoadingXMLData_", resourceCulture);
            }
        }
        
        public static string _General_LocalResource {
            get {
                return ResourceManager.GetString("_General_LocalResource", resourceCulture);
            }
        }
        
        public static string _General_Lock {
            get {
                return ResourceManager.GetString("_General_Lock", resourceCulture);
            }
        }
        
        public static string _General_Lock_Unlock {
            get {
                return ResourceManager.GetString("_General_Lock_Unlock", resourceCulture);
            }
        }
        
        public static string _General_LogFiles {
            get {
                return ResourceManager.GetString("_General_LogFiles", resourceCulture);
            }
        }
        
        public static string _General_Logic {
            get {
                return ResourceManager.GetString("_General_Logic", resourceCulture);
            }
        }
        
        public static string _General_Logs {
            get {
                return ResourceManager.GetString("_General_Logs", resourceCulture);
            }
        }
        
        public static string _General_LogToConsole {
            get {
                return ResourceManager.GetString("_General_LogToConsole", resourceCulture);
            }
        }
        
        public static string _General_LogToConsoleView_ {
            get {
                return ResourceManager.GetString("_General_LogToConsoleView_", resourceCulture);
            }
        }
        
        public static string _General_LookIn {
            get {
                return ResourceManager.GetString("_General_LookIn", resourceCulture);
            }
        }
        
        public static string _General_Loop {
            get {
                return ResourceManager.GetString("_General_Loop", resourceCulture);
            }
        }
        
        public static string _General_LoopOverObdenixEdges {
            get {
                return ResourceManager.GetString("_General_LoopOverObdenixEdges", resourceCulture);
            }
        }
        
        public static string _General_LoopOverRows {
            get {
                return ResourceManager.GetString("_General_LoopOverRows", resourceCulture);
            }
        }
        
        public static string _General_LoopsOverADatasetAndReadsTheCurrentRow_ {
            get {
                return ResourceManager.GetString("_General_LoopsOverADatasetAndReadsTheCurrentRow_", resourceCulture);
            }
        }
        
        public static string _General_Low {
            get {
                return ResourceManager.GetString("_General_Low", resourceCulture);
            }
        }
        
        public static string _General_LowBindingColumn {
            get {
                return ResourceManager.GetString("_General_LowBindingColumn", resourceCulture);
            }
        }
        
        public static string _General_LowBindingColumnPropertyOfThe_0_Series_1_IsNotValid_ {
            get {
                return ResourceManager.GetString("_General_LowBindingColumnPropertyOfThe_0_Series_1_IsNotValid_", resourceCulture);
            }
        }
        
        public static string _General_ManageCertificates {
            get {
                return ResourceManager.GetString("_General_ManageCertificates", resourceCulture);
            }
        }
        
        public static string _General_ManageLogs {
            get {
                return ResourceManager.GetString("_General_ManageLogs", resourceCulture);
            }
        }
        
        public static string _General_ManageObdenix_IOConnections {
            get {
                return ResourceManager.GetString("_General_ManageObdenix_IOConnections", resourceCulture);
            }
        }
        
        public static string _General_ManageUsers {
            get {
                return ResourceManager.GetString("_General_ManageUsers", resourceCulture);
            }
        }
        
        public static string _General_ManageVisualizations {
            get {
                return ResourceManager.GetString("_General_ManageVisualizations", resourceCulture);
            }
        }
        
        public static string _General_ManipulateDataWithADataflow {
            get {
                return ResourceManager.GetString("_General_ManipulateDataWithADataflow", resourceCulture);
            }
        }
        
        public static string _General_MatchCase {
            get {
                return ResourceManager.GetString("_General_MatchCase", resourceCulture);
            }
        }
        
        public static string _General_MatchWholeWord {
            get {
                return ResourceManager.GetString("_General_MatchWholeWord", resourceCulture);
            }
        }
        
        public static string _General_Math {
            get {
                return ResourceManager.GetString("_General_Math", resourceCulture);
            }
        }
        
        public static string _General_Max {
            get {
                return ResourceManager.GetString("_General_Max", resourceCulture);
            }
        }
        
        public static string _General_Max_Rows {
            get {
                return ResourceManager.GetString("_General_Max_Rows", resourceCulture);
            }
        }
        
        public static string _General_Max_RowsMustBeDefinedOrIsNotValidFor_0_ {
            get {
                return ResourceManager.GetString("_General_Max_RowsMustBeDefinedOrIsNotValidFor_0_", resourceCulture);
            }
        }
        
        public static string _General_Maximum {
            get {
                return ResourceManager.GetString("_General_Maximum", resourceCulture);
            }
        }
        
        public static string _General_MaximumDate {
            get {
                return ResourceManager.GetString("_General_MaximumDate", resourceCulture);
            }
        }
        
        public static string _General_Media {
            get {
                return ResourceManager.GetString("_General_Media", resourceCulture);
            }
        }
        
        public static string _General_Message {
            get {
                return ResourceManager.GetString("_General_Message", resourceCulture);
            }
        }
        
        public static string _General_MessageType {
            get {
                return ResourceManager.GetString("_General_MessageType", resourceCulture);
            }
        }
        
        public static string _General_Metadata_Network {
            get {
                return ResourceManager.GetString("_General_Metadata_Network", resourceCulture);
            }
        }
        
        public static string _General_Min {
            get {
                return ResourceManager.GetString("_General_Min", resourceCulture);
            }
        }
        
        public static string _General_Min_Max_Sum_CountDistinct {
            get {
                return ResourceManager.GetString("_General_Min_Max_Sum_CountDistinct", resourceCulture);
            }
        }
        
        public static string _General_Minimum {
            get {
                return ResourceManager.GetString("_General_Minimum", resourceCulture);
            }
        }
        
        public static string _General_MinimumDate {
            get {
                return ResourceManager.GetString("_General_MinimumDate", resourceCulture);
            }
        }
        
        public static string _General_Minute {
            get {
                return ResourceManager.GetString("_General_Minute", resourceCulture);
            }
        }
        
        public static string _General_MobileTitleSuffix {
            get {
                return ResourceManager.GetString("_General_MobileTitleSuffix", resourceCulture);
            }
        }
        
        public static string _General_Mode {
            get {
                return ResourceManager.GetString("_General_Mode", resourceCulture);
            }
        }
        
        public static string _General_ModifyList {
            get {
                return ResourceManager.GetString("_General_ModifyList", resourceCulture);
            }
        }
        
        public static string _General_More {
            get {
                return ResourceManager.GetString("_General_More", resourceCulture);
            }
        }
        
        public static string _General_MoreInformation {
            get {
                return ResourceManager.GetString("_General_MoreInformation", resourceCulture);
            }
        }
        
        public static string _General_MoreInformationAboutPossibleFormats {
            get {
                return ResourceManager.GetString("_General_MoreInformationAboutPossibleFormats", resourceCulture);
            }
        }
        
        public static string _General_MoveDown {
            get {
                return ResourceManager.GetString("_General_MoveDown", resourceCulture);
            }
        }
        
        public static string _General_MoveUp {
            get {
                return ResourceManager.GetString("_General_MoveUp", resourceCulture);
            }
        }
        
        public static string _General_MQTT {
            get {
                return ResourceManager.GetString("_General_MQTT", resourceCulture);
            }
        }
        
        public static string _General_MQTTServer {
            get {
                return ResourceManager.GetString("_General_MQTTServer", resourceCulture);
            }
        }
        
        public static string _General_MQTTServerPort {
            get {
                return ResourceManager.GetString("_General_MQTTServerPort", resourceCulture);
            }
        }
        
        public static string _General_Mute {
            get {
                return ResourceManager.GetString("_General_Mute", resourceCulture);
            }
        }
        
        public static string _General_N_a {
            get {
                return ResourceManager.GetString("_General_N_a", resourceCulture);
            }
        }
        
        public static string _General_Name {
            get {
                return ResourceManager.GetString("_General_Name", resourceCulture);
            }
        }
        
        public static string _General_NameIsMissing_ {
            get {
                return ResourceManager.GetString("_General_NameIsMissing_", resourceCulture);
            }
        }
        
        public static string _General_NameIsNotDefined {
            get {
                return ResourceManager.GetString("_General_NameIsNotDefined", resourceCulture);
            }
        }
        
        public static string _General_NamesMustBeUnique_ {
            get {
                return ResourceManager.GetString("_General_NamesMustBeUnique_", resourceCulture);
            }
        }
        
        public static string _General_NeedleColor {
            get {
                return ResourceManager.GetString("_General_NeedleColor", resourceCulture);
            }
        }
        
        public static string _General_New {
            get {
                return ResourceManager.GetString("_General_New", resourceCulture);
            }
        }
        
        public static string _General_NewPassword {
            get {
                return ResourceManager.GetString("_General_NewPassword", resourceCulture);
            }
        }
        
        public static string _General_NewProperty {
            get {
                return ResourceManager.GetString("_General_NewProperty", resourceCulture);
            }
        }
        
        public static string _General_NewTimeserver {
            get {
                return ResourceManager.GetString("_General_NewTimeserver", resourceCulture);
            }
        }
        
        public static string _General_NextRowExists {
            get {
                return ResourceManager.GetString("_General_NextRowExists", resourceCulture);
            }
        }
        
        public static string _General_No {
            get {
                return ResourceManager.GetString("_General_No", resourceCulture);
            }
        }
        
        public static string _General_NoAuthentication {
            get {
                return ResourceManager.GetString("_General_NoAuthentication", resourceCulture);
            }
        }
        
        public static string _General_NoConnectionCouldBeEstablished {
            get {
                return ResourceManager.GetString("_General_NoConnectionCouldBeEstablished", resourceCulture);
            }
        }
        
        public static string _General_NoConnectionCouldBeEstablished__1 {
            get {
                return ResourceManager.GetString("_General_NoConnectionCouldBeEstablished__1", resourceCulture);
            }
        }
        
        public static string _General_NoConnectionToTheUpdateServerPossible_PleaseCheckYourInterne {
            get {
                return ResourceManager.GetString("_General_NoConnectionToTheUpdateServerPossible_PleaseCheckYourInterne", resourceCulture);
            }
        }
        
        public static string _General_NoData_Don_tWorry_WeOnlyUseAMaximumOf_0_RowsForBuildingAData {
            get {
                return ResourceManager.GetString("_General_NoData_Don_tWorry_WeOnlyUseAMaximumOf_0_RowsForBuildingAData", resourceCulture);
            }
        }
        
        public static string _General_NoDataSourceAvailableInClipboard_ {
            get {
                return ResourceManager.GetString("_General_NoDataSourceAvailableInClipboard_", resourceCulture);
            }
        }
        
        public static string _General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_ {
            get {
                return ResourceManager.GetString("_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_", resourceCulture);
            }
        }
        
        public static string _General_NodePerRow_Dynamic_ {
            get {
                return ResourceManager.GetString("_General_NodePerRow_Dynamic_", resourceCulture);
            }
        }
        
        public static string _General_NoEdgeWasSelected_ {
            get {
                return ResourceManager.GetString("_General_NoEdgeWasSelected_", resourceCulture);
            }
        }
        
        public static string _General_NoEntriesFound {
            get {
                return ResourceManager.GetString("_General_NoEntriesFound", resourceCulture);
            }
        }
        
        public static string _General_NoFittingGrantTypeWasSpecified_ {
            get {
                return ResourceManager.GetString("_General_NoFittingGrantTypeWasSpecified_", resourceCulture);
            }
        }
        
        public static string _General_NoHubConnectionSet {
            get {
                return ResourceManager.GetString("_General_NoHubConnectionSet", resourceCulture);
            }
        }
        
        public static string _General_NoInternetConnection {
            get {
                return ResourceManager.GetString("_General_NoInternetConnection", resourceCulture);
            }
        }
        
        public static string _General_NoLicenseFound_ {
            get {
                return ResourceManager.GetString("_General_NoLicenseFound_", resourceCulture);
            }
        }
        
        public static string _General_None {
            get {
                return ResourceManager.GetString("_General_None", resourceCulture);
            }
        }
        
        public static string _General_NoneFormat {
            get {
                return ResourceManager.GetString("_General_NoneFormat", resourceCulture);
            }
        }
        
        public static string _General_NoObdenixEdgeConnectedToTheSelectedRowCouldBeFound_ {
            get {
                return ResourceManager.GetString("_General_NoObdenixEdgeConnectedToTheSelectedRowCouldBeFound_", resourceCulture);
            }
        }
        
        public static string _General_NoPermission {
            get {
                return ResourceManager.GetString("_General_NoPermission", resourceCulture);
            }
        }
        
        public static string _General_NoResponseWasReceivedFromTheServerWhenTheAccessTokenWasReque {
            get {
                return ResourceManager.GetString("_General_NoResponseWasReceivedFromTheServerWhenTheAccessTokenWasReque", resourceCulture);
            }
        }
        
        public static string _General_Not {
            get {
                return ResourceManager.GetString("_General_Not", resourceCulture);
            }
        }
        
        public static string _General_NotAuthorized {
            get {
                return ResourceManager.GetString("_General_NotAuthorized", resourceCulture);
            }
        }
        
        public static string _General_NotAvailableInPreview {
            get {
                return ResourceManager.GetString("_General_NotAvailableInPreview", resourceCulture);
            }
        }
        
        public static string _General_NotConnected {
            get {
                return ResourceManager.GetString("_General_NotConnected", resourceCulture);
            }
        }
        
        public static string _General_NothingReturnedOrReturnTypeIsNotValid_ {
            get {
                return ResourceManager.GetString("_General_NothingReturnedOrReturnTypeIsNotValid_", resourceCulture);
            }
        }
        
        public static string _General_NothingToDo {
            get {
                return ResourceManager.GetString("_General_NothingToDo", resourceCulture);
            }
        }
        
        public static string _General_NoUnusedFunctionsFound {
            get {
                return ResourceManager.GetString("_General_NoUnusedFunctionsFound", resourceCulture);
            }
        }
        
        public static string _General_NoUnusedResourcesFound {
            get {
                return ResourceManager.GetString("_General_NoUnusedResourcesFound", resourceCulture);
            }
        }
        
        public static string _General_NoUnusedSourcesFound {
            get {
                return ResourceManager.GetString("_General_NoUnusedSourcesFound", resourceCulture);
            }
        }
        
        public static string _General_NoUnusedVariablesFound {
            get {
                return ResourceManager.GetString("_General_NoUnusedVariablesFound", resourceCulture);
            }
        }
        
        public static string _General_Number {
            get {
                return ResourceManager.GetString("_General_Number", resourceCulture);
            }
        }
        
        public static string _General_NumberOfRuns {
            get {
                return ResourceManager.GetString("_General_NumberOfRuns", resourceCulture);
            }
        }
        
        public static string _General_NumberOfSecondsBetweenTwoRefreshes_0_NoRefresh_ {
            get {
                return ResourceManager.GetString("_General_NumberOfSecondsBetweenTwoRefreshes_0_NoRefresh_", resourceCulture);
            }
        }
        
        public static string _General_NumberPositiveInteger {
            get {
                return ResourceManager.GetString("_General_NumberPositiveInteger", resourceCulture);
            }
        }
        
        public static string _General_NumberVariable {
            get {
                return ResourceManager.GetString("_General_NumberVariable", resourceCulture);
            }
        }
        
        public static string _General_OAuthConfiguration {
            get {
                return ResourceManager.GetString("_General_OAuthConfiguration", resourceCulture);
            }
        }
        
        public static string _General_ObjectName_0_IsNotDefinedInDataContext_ {
            get {
                return ResourceManager.GetString("_General_ObjectName_0_IsNotDefinedInDataContext_", resourceCulture);
            }
        }
        
        public static string _General_OccurrenceOfText {
            get {
                return ResourceManager.GetString("_General_OccurrenceOfText", resourceCulture);
            }
        }
        
        public static string _General_Octagon {
            get {
                return ResourceManager.GetString("_General_Octagon", resourceCulture);
            }
        }
        
        public static string _General_Of {
            get {
                return ResourceManager.GetString("_General_Of", resourceCulture);
            }
        }
        
        public static string _General_OfType {
            get {
                return ResourceManager.GetString("_General_OfType", resourceCulture);
            }
        }
        
        public static string _General_OHLC {
            get {
                return ResourceManager.GetString("_General_OHLC", resourceCulture);
            }
        }
        
        public static string _General_OK {
            get {
                return ResourceManager.GetString("_General_OK", resourceCulture);
            }
        }
        
        public static string _General_On {
            get {
                return ResourceManager.GetString("_General_On", resourceCulture);
            }
        }
        
        public static string _General_OnDataRefresh {
            get {
                return ResourceManager.GetString("_General_OnDataRefresh", resourceCulture);
            }
        }
        
        public static string _General_OnEdgeBox {
            get {
                return ResourceManager.GetString("_General_OnEdgeBox", resourceCulture);
            }
        }
        
        public static string _General_OneInputFormatIsInvalid_ {
            get {
                return ResourceManager.GetString("_General_OneInputFormatIsInvalid_", resourceCulture);
            }
        }
        
        public static string _General_OnS7 {
            get {
                return ResourceManager.GetString("_General_OnS7", resourceCulture);
            }
        }
        
        public static string _General_OnScreenActivation {
            get {
                return ResourceManager.GetString("_General_OnScreenActivation", resourceCulture);
            }
        }
        
        public static string _General_Opacity {
            get {
                return ResourceManager.GetString("_General_Opacity", resourceCulture);
            }
        }
        
        public static string _General_Open {
            get {
                return ResourceManager.GetString("_General_Open", resourceCulture);
            }
        }
        
        public static string _General_OpenConnection {
            get {
                return ResourceManager.GetString("_General_OpenConnection", resourceCulture);
            }
        }
        
        public static string _General_OpenFolder {
            get {
                return ResourceManager.GetString("_General_OpenFolder", resourceCulture);
            }
        }
        
        public static string _General_OpenInASeparateWindow {
            get {
                return ResourceManager.GetString("_General_OpenInASeparateWindow", resourceCulture);
            }
        }
        
        public static string _General_OpeningVisualization_ {
            get {
                return ResourceManager.GetString("_General_OpeningVisualization_", resourceCulture);
            }
        }
        
        public static string _General_Options {
            get {
                return ResourceManager.GetString("_General_Options", resourceCulture);
            }
        }
        
        public static string _General_OR {
            get {
                return ResourceManager.GetString("_General_OR", resourceCulture);
            }
        }
        
        public static string _General_Order {
            get {
                return ResourceManager.GetString("_General_Order", resourceCulture);
            }
        }
        
        public static string _General_Orientation {
            get {
                return ResourceManager.GetString("_General_Orientation", resourceCulture);
            }
        }
        
        public static string _General_OtherColors {
            get {
                return ResourceManager.GetString("_General_OtherColors", resourceCulture);
            }
        }
        
        public static string _General_OtherTabsHaveUnsavedChanges_ {
            get {
                return ResourceManager.GetString("_General_OtherTabsHaveUnsavedChanges_", resourceCulture);
            }
        }
        
        public static string _General_OutputFormat {
            get {
                return ResourceManager.GetString("_General_OutputFormat", resourceCulture);
            }
        }
        
        public static string _General_OutputsEmpty {
            get {
                return ResourceManager.GetString("_General_OutputsEmpty", resourceCulture);
            }
        }
        
        public static string _General_OutputsTheOriginalValue_ {
            get {
                return ResourceManager.GetString("_General_OutputsTheOriginalValue_", resourceCulture);
            }
        }
        
        public static string _General_OutputsTheText_N_A_ {
            get {
                return ResourceManager.GetString("_General_OutputsTheText_N_A_", resourceCulture);
            }
        }
        
        public static string _General_Overwrite {
            get {
                return ResourceManager.GetString("_General_Overwrite", resourceCulture);
            }
        }
        
        public static string _General_Page {
            get {
                return ResourceManager.GetString("_General_Page", resourceCulture);
            }
        }
        
        public static string _General_Pages {
            get {
                return ResourceManager.GetString("_General_Pages", resourceCulture);
            }
        }
        
        public static string _General_Parameter {
            get {
                return ResourceManager.GetString("_General_Parameter", resourceCulture);
            }
        }
        
        public static string _General_ParameterDataOfTheAzureIoTHubDatasource_ {
            get {
                return ResourceManager.GetString("_General_ParameterDataOfTheAzureIoTHubDatasource_", resourceCulture);
            }
        }
        
        public static string _General_Parse {
            get {
                return ResourceManager.GetString("_General_Parse", resourceCulture);
            }
        }
        
        public static string _General_Password {
            get {
                return ResourceManager.GetString("_General_Password", resourceCulture);
            }
        }
        
        public static string _General_PasswordMustBeAtLeast8CharactersLong_ {
            get {
                return ResourceManager.GetString("_General_PasswordMustBeAtLeast8CharactersLong_", resourceCulture);
            }
        }
        
        public static string _General_PasswordPolicy {
            get {
                return ResourceManager.GetString("_General_PasswordPolicy", resourceCulture);
            }
        }
        
        public static string _General_PasswordPolicyDescription {
            get {
                return ResourceManager.GetString("_General_PasswordPolicyDescription", resourceCulture);
            }
        }
        
        public static string _General_Paste {
            get {
                return ResourceManager.GetString("_General_Paste", resourceCulture);
            }
        }
        
        public static string _General_PasteStyle {
            get {
                return ResourceManager.GetString("_General_PasteStyle", resourceCulture);
            }
        }
        
        public static string _General_PasteStyleToSelection {
            get {
                return ResourceManager.GetString("_General_PasteStyleToSelection", resourceCulture);
            }
        }
        
        public static string _General_Patch {
            get {
                return ResourceManager.GetString("_General_Patch", resourceCulture);
            }
        }
        
        public static string _General_Path {
            get {
                return ResourceManager.GetString("_General_Path", resourceCulture);
            }
        }
        
        public static string _General_PBGetNextItemBlock_ToolTip {
            get {
                return ResourceManager.GetString("_General_PBGetNextItemBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_PBGetPreviousItemBlock_ToolTip {
            get {
                return ResourceManager.GetString("_General_PBGetPreviousItemBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_PBListContainsBlock_ToolTip {
            get {
                return ResourceManager.GetString("_General_PBListContainsBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_PBListIndexOfBlock_ToolTip {
            get {
                return ResourceManager.GetString("_General_PBListIndexOfBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_PBListLastIndexOfBlock_ToolTip {
            get {
                return ResourceManager.GetString("_General_PBListLastIndexOfBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_PBNextItemExistsBlock_ToolTip {
            get {
                return ResourceManager.GetString("_General_PBNextItemExistsBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_PBPreviousItemExistsBlock_ToolTip {
            get {
                return ResourceManager.GetString("_General_PBPreviousItemExistsBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_PBPrintBlock_In {
            get {
                return ResourceManager.GetString("_General_PBPrintBlock_In", resourceCulture);
            }
        }
        
        public static string _General_PBPrintBlock_Orientation {
            get {
                return ResourceManager.GetString("_General_PBPrintBlock_Orientation", resourceCulture);
            }
        }
        
        public static string _General_PBPrintBlock_ToDefaultPrinter {
            get {
                return ResourceManager.GetString("_General_PBPrintBlock_ToDefaultPrinter", resourceCulture);
            }
        }
        
        public static string _General_PBPrintBlock_Tooltip {
            get {
                return ResourceManager.GetString("_General_PBPrintBlock_Tooltip", resourceCulture);
            }
        }
        
        public static string _General_PBTile {
            get {
                return ResourceManager.GetString("_General_PBTile", resourceCulture);
            }
        }
        
        public static string _General_ObdenixBox {
            get {
                return ResourceManager.GetString("_General_ObdenixBox", resourceCulture);
            }
        }
        
        public static string _General_ObdenixBoxDataIsNotValid_ {
            get {
                return ResourceManager.GetString("_General_ObdenixBoxDataIsNotValid_", resourceCulture);
            }
        }
        
        public static string _General_ObdenixBoxesAreLoadedFromTheObdenixHub_ {
            get {
                return ResourceManager.GetString("_General_ObdenixBoxesAreLoadedFromTheObdenixHub_", resourceCulture);
            }
        }
        
        public static string _General_ObdenixBoxHasBeenSuccessfullyUpdated_ {
            get {
                return ResourceManager.GetString("_General_ObdenixBoxHasBeenSuccessfullyUpdated_", resourceCulture);
            }
        }
        
        public static string _General_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge {
            get {
                return ResourceManager.GetString("_General_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge", resourceCulture);
            }
        }
        
        public static string _General_ObdenixConnectionsFile {
            get {
                return ResourceManager.GetString("_General_ObdenixConnectionsFile", resourceCulture);
            }
        }
        
        public static string _General_ObdenixDesigner {
            get {
                return ResourceManager.GetString("_General_ObdenixDesigner", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdge {
            get {
                return ResourceManager.GetString("_General_ObdenixEdge", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeConnectionState {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeConnectionState", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeConnectionState_ToolTip {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeConnectionState_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeID {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeID", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeID_ToolTip {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeID_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeName {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeName", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeName_ToolTip {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeName_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_ObdenixHub {
            get {
                return ResourceManager.GetString("_General_ObdenixHub", resourceCulture);
            }
        }
        
        public static string _General_ObdenixHubIsNotReachable {
            get {
                return ResourceManager.GetString("_General_ObdenixHubIsNotReachable", resourceCulture);
            }
        }
        
        public static string _General_ObdenixHubVariable {
            get {
                return ResourceManager.GetString("_General_ObdenixHubVariable", resourceCulture);
            }
        }
        
        public static string _General_ObdenixHubVariables {
            get {
                return ResourceManager.GetString("_General_ObdenixHubVariables", resourceCulture);
            }
        }
        
        public static string _General_ObdenixHubVersion {
            get {
                return ResourceManager.GetString("_General_ObdenixHubVersion", resourceCulture);
            }
        }
        
        public static string _General_ObdenixLocal {
            get {
                return ResourceManager.GetString("_General_ObdenixLocal", resourceCulture);
            }
        }
        
        public static string _General_Pentagon {
            get {
                return ResourceManager.GetString("_General_Pentagon", resourceCulture);
            }
        }
        
        public static string _General_PieChart {
            get {
                return ResourceManager.GetString("_General_PieChart", resourceCulture);
            }
        }
        
        public static string _General_PlayDefinedSoundOnTheEdgeBox_ {
            get {
                return ResourceManager.GetString("_General_PlayDefinedSoundOnTheEdgeBox_", resourceCulture);
            }
        }
        
        public static string _General_PlaySound {
            get {
                return ResourceManager.GetString("_General_PlaySound", resourceCulture);
            }
        }
        
        public static string _General_PlaySound_1 {
            get {
                return ResourceManager.GetString("_General_PlaySound_1", resourceCulture);
            }
        }
        
        public static string _General_PlaySound_2 {
            get {
                return ResourceManager.GetString("_General_PlaySound_2", resourceCulture);
            }
        }
        
        public static string _General_PLCIPAddress {
            get {
                return ResourceManager.GetString("_General_PLCIPAddress", resourceCulture);
            }
        }
        
        public static string _General_PLCType {
            get {
                return ResourceManager.GetString("_General_PLCType", resourceCulture);
            }
        }
        
        public static string _General_PleaseAuthorizeFirst {
            get {
                return ResourceManager.GetString("_General_PleaseAuthorizeFirst", resourceCulture);
            }
        }
        
        public static string _General_PleaseAvoidReservedWords {
            get {
                return ResourceManager.GetString("_General_PleaseAvoidReservedWords", resourceCulture);
            }
        }
        
        public static string _General_PleaseAvoidSpecialCharacters_0_ {
            get {
                return ResourceManager.GetString("_General_PleaseAvoidSpecialCharacters_0_", resourceCulture);
            }
        }
        
        public static string _General_PleaseCheckYourRange_AValidRangeCouldBeE_g_A1_C3_FormattedAs {
            get {
                return ResourceManager.GetString("_General_PleaseCheckYourRange_AValidRangeCouldBeE_g_A1_C3_FormattedAs", resourceCulture);
            }
        }
        
        public static string _General_PleaseEnterAValidFilePath_UNC_ {
            get {
                return ResourceManager.GetString("_General_PleaseEnterAValidFilePath_UNC_", resourceCulture);
            }
        }
        
        public static string _General_PleaseFirstSelectAValidDataSource_ {
            get {
                return ResourceManager.GetString("_General_PleaseFirstSelectAValidDataSource_", resourceCulture);
            }
        }
        
        public static string _General_PleaseProvideARoleName_ {
            get {
                return ResourceManager.GetString("_General_PleaseProvideARoleName_", resourceCulture);
            }
        }
        
        public static string _General_PleaseProvideUserNameOrHashtagOrQuery {
            get {
                return ResourceManager.GetString("_General_PleaseProvideUserNameOrHashtagOrQuery", resourceCulture);
            }
        }
        
        public static string _General_PleaseRestartTheObdenixDesignerForTheChangesToTakeEffect_ {
            get {
                return ResourceManager.GetString("_General_PleaseRestartTheObdenixDesignerForTheChangesToTakeEffect_", resourceCulture);
            }
        }
        
        public static string _General_PleaseSelectAColumn_ {
            get {
                return ResourceManager.GetString("_General_PleaseSelectAColumn_", resourceCulture);
            }
        }
    }
}
