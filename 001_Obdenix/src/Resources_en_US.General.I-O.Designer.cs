namespace Obdenix {
    public partial class Resources_en_US {
        
        public static string _General_InputType {
            get {
                return ResourceManager.GetString("_General_InputType", resourceCulture);
            }
        }
        
        public static string _General_InScreen {
            get {
                return ResourceManager.GetString("_General_InScreen", resourceCulture);
            }
        }
        
        public static string _General_InsertItemAtIndex {
            get {
                return ResourceManager.GetString("_General_InsertItemAtIndex", resourceCulture);
            }
        }
        
        public static string _General_InsertItemToSelectedList_ {
            get {
                return ResourceManager.GetString("_General_InsertItemToSelectedList_", resourceCulture);
            }
        }
        
        public static string _General_InStringColumn {
            get {
                return ResourceManager.GetString("_General_InStringColumn", resourceCulture);
            }
        }
        
        public static string _General_Int {
            get {
                return ResourceManager.GetString("_General_Int", resourceCulture);
            }
        }
        
        public static string _General_InternalError_AFunctionWithTheName_0_CouldNotBeFound_ {
            get {
                return ResourceManager.GetString("_General_InternalError_AFunctionWithTheName_0_CouldNotBeFound_", resourceCulture);
            }
        }
        
        public static string _General_InternalError_CommunicationItemCollectionIsNull_ {
            get {
                return ResourceManager.GetString("_General_InternalError_CommunicationItemCollectionIsNull_", resourceCulture);
            }
        }
        
        public static string _General_InternalError_CouldNotFindSpecifiedNameInTheFunctionScriptsC {
            get {
                return ResourceManager.GetString("_General_InternalError_CouldNotFindSpecifiedNameInTheFunctionScriptsC", resourceCulture);
            }
        }
        
        public static string _General_InternalError_CouldNotSaveTheDataFormat_ {
            get {
                return ResourceManager.GetString("_General_InternalError_CouldNotSaveTheDataFormat_", resourceCulture);
            }
        }
        
        public static string _General_InternalError_TheFunctionNameIsEmpt_ {
            get {
                return ResourceManager.GetString("_General_InternalError_TheFunctionNameIsEmpt_", resourceCulture);
            }
        }
        
        public static string _General_Interval {
            get {
                return ResourceManager.GetString("_General_Interval", resourceCulture);
            }
        }
        
        public static string _General_Interval_ms_ {
            get {
                return ResourceManager.GetString("_General_Interval_ms_", resourceCulture);
            }
        }
        
        public static string _General_InText {
            get {
                return ResourceManager.GetString("_General_InText", resourceCulture);
            }
        }
        
        public static string _General_InvalidColor {
            get {
                return ResourceManager.GetString("_General_InvalidColor", resourceCulture);
            }
        }
        
        public static string _General_InvalidConnectionString_ {
            get {
                return ResourceManager.GetString("_General_InvalidConnectionString_", resourceCulture);
            }
        }
        
        public static string _General_InvalidDataElementType_ {
            get {
                return ResourceManager.GetString("_General_InvalidDataElementType_", resourceCulture);
            }
        }
        
        public static string _General_InvalidFormatForTheTimeIn_From_PleaseUseAFormatLike_Yyyy_MM_ {
            get {
                return ResourceManager.GetString("_General_InvalidFormatForTheTimeIn_From_PleaseUseAFormatLike_Yyyy_MM_", resourceCulture);
            }
        }
        
        public static string _General_InvalidID_ {
            get {
                return ResourceManager.GetString("_General_InvalidID_", resourceCulture);
            }
        }
        
        public static string _General_InvalidMax_Rows_ {
            get {
                return ResourceManager.GetString("_General_InvalidMax_Rows_", resourceCulture);
            }
        }
        
        public static string _General_InvalidMaximumValueForTheGaugeDiagram {
            get {
                return ResourceManager.GetString("_General_InvalidMaximumValueForTheGaugeDiagram", resourceCulture);
            }
        }
        
        public static string _General_InvalidMinimumValueForTheGaugeDiagram {
            get {
                return ResourceManager.GetString("_General_InvalidMinimumValueForTheGaugeDiagram", resourceCulture);
            }
        }
        
        public static string _General_InvalidName_ {
            get {
                return ResourceManager.GetString("_General_InvalidName_", resourceCulture);
            }
        }
        
        public static string _General_InvalidPort_ {
            get {
                return ResourceManager.GetString("_General_InvalidPort_", resourceCulture);
            }
        }
        
        public static string _General_InvalidQueueSize_ {
            get {
                return ResourceManager.GetString("_General_InvalidQueueSize_", resourceCulture);
            }
        }
        
        public static string _General_InvalidRefreshTime {
            get {
                return ResourceManager.GetString("_General_InvalidRefreshTime", resourceCulture);
            }
        }
        
        public static string _General_InvalidReloadInterval_ {
            get {
                return ResourceManager.GetString("_General_InvalidReloadInterval_", resourceCulture);
            }
        }
        
        public static string _General_InvalidServer_ {
            get {
                return ResourceManager.GetString("_General_InvalidServer_", resourceCulture);
            }
        }
        
        public static string _General_InvalidValueForTheGaugeDiagram {
            get {
                return ResourceManager.GetString("_General_InvalidValueForTheGaugeDiagram", resourceCulture);
            }
        }
        
        public static string _General_IPAddress {
            get {
                return ResourceManager.GetString("_General_IPAddress", resourceCulture);
            }
        }
        
        public static string _General_Is {
            get {
                return ResourceManager.GetString("_General_Is", resourceCulture);
            }
        }
        
        public static string _General_IsAuthorized {
            get {
                return ResourceManager.GetString("_General_IsAuthorized", resourceCulture);
            }
        }
        
        public static string _General_IsChecked {
            get {
                return ResourceManager.GetString("_General_IsChecked", resourceCulture);
            }
        }
        
        public static string _General_IsEmpty {
            get {
                return ResourceManager.GetString("_General_IsEmpty", resourceCulture);
            }
        }
        
        public static string _General_IsEnabled {
            get {
                return ResourceManager.GetString("_General_IsEnabled", resourceCulture);
            }
        }
        
        public static string _General_IsLoaded {
            get {
                return ResourceManager.GetString("_General_IsLoaded", resourceCulture);
            }
        }
        
        public static string _General_IsOn {
            get {
                return ResourceManager.GetString("_General_IsOn", resourceCulture);
            }
        }
        
        public static string _General_IstTimerAktiv {
            get {
                return ResourceManager.GetString("_General_IstTimerAktiv", resourceCulture);
            }
        }
        
        public static string _General_IsVisible {
            get {
                return ResourceManager.GetString("_General_IsVisible", resourceCulture);
            }
        }
        
        public static string _General_JavaScriptInjection {
            get {
                return ResourceManager.GetString("_General_JavaScriptInjection", resourceCulture);
            }
        }
        
        public static string _General_Join {
            get {
                return ResourceManager.GetString("_General_Join", resourceCulture);
            }
        }
        
        public static string _General_KeepForAll {
            get {
                return ResourceManager.GetString("_General_KeepForAll", resourceCulture);
            }
        }
        
        public static string _General_KHz {
            get {
                return ResourceManager.GetString("_General_KHz", resourceCulture);
            }
        }
        
        public static string _General_Label {
            get {
                return ResourceManager.GetString("_General_Label", resourceCulture);
            }
        }
        
        public static string _General_LabelFont {
            get {
                return ResourceManager.GetString("_General_LabelFont", resourceCulture);
            }
        }
        
        public static string _General_LabelPosition {
            get {
                return ResourceManager.GetString("_General_LabelPosition", resourceCulture);
            }
        }
        
        public static string _General_LabelRotationAngle {
            get {
                return ResourceManager.GetString("_General_LabelRotationAngle", resourceCulture);
            }
        }
        
        public static string _General_Landscape {
            get {
                return ResourceManager.GetString("_General_Landscape", resourceCulture);
            }
        }
        
        public static string _General_Landscape_flipped_ {
            get {
                return ResourceManager.GetString("_General_Landscape_flipped_", resourceCulture);
            }
        }
        
        public static string _General_Language {
            get {
                return ResourceManager.GetString("_General_Language", resourceCulture);
            }
        }
        
        public static string _General_LastIndexOf {
            get {
                return ResourceManager.GetString("_General_LastIndexOf", resourceCulture);
            }
        }
        
        public static string _General_LastIndexOf_ToolTip {
            get {
                return ResourceManager.GetString("_General_LastIndexOf_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_LastMessage_Simple_ {
            get {
                return ResourceManager.GetString("_General_LastMessage_Simple_", resourceCulture);
            }
        }
        
        public static string _General_LastRow {
            get {
                return ResourceManager.GetString("_General_LastRow", resourceCulture);
            }
        }
        
        public static string _General_Layout {
            get {
                return ResourceManager.GetString("_General_Layout", resourceCulture);
            }
        }
        
        public static string _General_LearnMoreAboutObdenixEdge_ {
            get {
                return ResourceManager.GetString("_General_LearnMoreAboutObdenixEdge_", resourceCulture);
            }
        }
        
        public static string _General_Left {
            get {
                return ResourceManager.GetString("_General_Left", resourceCulture);
            }
        }
        
        public static string _General_Legend {
            get {
                return ResourceManager.GetString("_General_Legend", resourceCulture);
            }
        }
        
        public static string _General_LegendFont {
            get {
                return ResourceManager.GetString("_General_LegendFont", resourceCulture);
            }
        }
        
        public static string _General_LegendIcon {
            get {
                return ResourceManager.GetString("_General_LegendIcon", resourceCulture);
            }
        }
        
        public static string _General_Length {
            get {
                return ResourceManager.GetString("_General_Length", resourceCulture);
            }
        }
        
        public static string _General_LengthOf {
            get {
                return ResourceManager.GetString("_General_LengthOf", resourceCulture);
            }
        }
        
        public static string _General_License {
            get {
                return ResourceManager.GetString("_General_License", resourceCulture);
            }
        }
        
        public static string _General_Line {
            get {
                return ResourceManager.GetString("_General_Line", resourceCulture);
            }
        }
        
        public static string _General_LinearGauge {
            get {
                return ResourceManager.GetString("_General_LinearGauge", resourceCulture);
            }
        }
        
        public static string _General_LineChart {
            get {
                return ResourceManager.GetString("_General_LineChart", resourceCulture);
            }
        }
        
        public static string _General_LineColor {
            get {
                return ResourceManager.GetString("_General_LineColor", resourceCulture);
            }
        }
        
        public static string _General_LineSize {
            get {
                return ResourceManager.GetString("_General_LineSize", resourceCulture);
            }
        }
        
        public static string _General_List {
            get {
                return ResourceManager.GetString("_General_List", resourceCulture);
            }
        }
        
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
        
        public static string _General_OutputFormat {
            get {
                return ResourceManager.GetString("_General_OutputFormat", resourceCulture);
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
        
        public static string _General_Paste {
            get {
                return ResourceManager.GetString("_General_Paste", resourceCulture);
            }
        }
        
        public static string _General_Path {
            get {
                return ResourceManager.GetString("_General_Path", resourceCulture);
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
    }
}
