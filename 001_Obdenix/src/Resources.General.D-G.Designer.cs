namespace Obdenix {
    public partial class Resources {
        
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
        
        public static string _General_DisableBlock {
            get {
                return ResourceManager.GetString("_General_DisableBlock", resourceCulture);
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
        
        public static string _General_DocumentType {
            get {
                return ResourceManager.GetString("_General_DocumentType", resourceCulture);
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
        
        public static string _General_DragAndDrop {
            get {
                return ResourceManager.GetString("_General_DragAndDrop", resourceCulture);
            }
        }
        
        public static string _General_DrawingArea {
            get {
                return ResourceManager.GetString("_General_DrawingArea", resourceCulture);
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
        
        public static string _General_Duration {
            get {
                return ResourceManager.GetString("_General_Duration", resourceCulture);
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
        
        public static string _General_EditAuthorization {
            get {
                return ResourceManager.GetString("_General_EditAuthorization", resourceCulture);
            }
        }
        
        public static string _General_EditComponent {
            get {
                return ResourceManager.GetString("_General_EditComponent", resourceCulture);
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
        
        public static string _General_EditResourceNames {
            get {
                return ResourceManager.GetString("_General_EditResourceNames", resourceCulture);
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
        
        public static string _General_EmailViaOffice365 {
            get {
                return ResourceManager.GetString("_General_EmailViaOffice365", resourceCulture);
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
        
        public static string _General_EnableBlock {
            get {
                return ResourceManager.GetString("_General_EnableBlock", resourceCulture);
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
        
        public static string _General_EndTimeSource {
            get {
                return ResourceManager.GetString("_General_EndTimeSource", resourceCulture);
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
        
        public static string _General_Execute {
            get {
                return ResourceManager.GetString("_General_Execute", resourceCulture);
            }
        }
        
        public static string _General_ExecuteASQLNon_selectQuery_ {
            get {
                return ResourceManager.GetString("_General_ExecuteASQLNon_selectQuery_", resourceCulture);
            }
        }
        
        public static string _General_ExecuteASQLStoredProcedure_ {
            get {
                return ResourceManager.GetString("_General_ExecuteASQLStoredProcedure_", resourceCulture);
            }
        }
        
        public static string _General_ExecuteNon_query {
            get {
                return ResourceManager.GetString("_General_ExecuteNon_query", resourceCulture);
            }
        }
        
        public static string _General_ExecuteNon_query_1 {
            get {
                return ResourceManager.GetString("_General_ExecuteNon_query_1", resourceCulture);
            }
        }
        
        public static string _General_ExecuteQuery {
            get {
                return ResourceManager.GetString("_General_ExecuteQuery", resourceCulture);
            }
        }
        
        public static string _General_ExecutesASQLNon_selectQuery_ {
            get {
                return ResourceManager.GetString("_General_ExecutesASQLNon_selectQuery_", resourceCulture);
            }
        }
        
        public static string _General_ExecutesASQLSelectQuery_ {
            get {
                return ResourceManager.GetString("_General_ExecutesASQLSelectQuery_", resourceCulture);
            }
        }
        
        public static string _General_Explorer {
            get {
                return ResourceManager.GetString("_General_Explorer", resourceCulture);
            }
        }
        
        public static string _General_Export {
            get {
                return ResourceManager.GetString("_General_Export", resourceCulture);
            }
        }
        
        public static string _General_Extended {
            get {
                return ResourceManager.GetString("_General_Extended", resourceCulture);
            }
        }
        
        public static string _General_Extensions {
            get {
                return ResourceManager.GetString("_General_Extensions", resourceCulture);
            }
        }
        
        public static string _General_FadeOut {
            get {
                return ResourceManager.GetString("_General_FadeOut", resourceCulture);
            }
        }
        
        public static string _General_FailureFunction {
            get {
                return ResourceManager.GetString("_General_FailureFunction", resourceCulture);
            }
        }
        
        public static string _General_FatalErrorOccurredDuringProcessing_0_Error_1_2_ {
            get {
                return ResourceManager.GetString("_General_FatalErrorOccurredDuringProcessing_0_Error_1_2_", resourceCulture);
            }
        }
        
        public static string _General_Feedback {
            get {
                return ResourceManager.GetString("_General_Feedback", resourceCulture);
            }
        }
        
        public static string _General_FetchingUsersFromBox_ {
            get {
                return ResourceManager.GetString("_General_FetchingUsersFromBox_", resourceCulture);
            }
        }
        
        public static string _General_File {
            get {
                return ResourceManager.GetString("_General_File", resourceCulture);
            }
        }
        
        public static string _General_File_Name_Prefix {
            get {
                return ResourceManager.GetString("_General_File_Name_Prefix", resourceCulture);
            }
        }
        
        public static string _General_FileName {
            get {
                return ResourceManager.GetString("_General_FileName", resourceCulture);
            }
        }
        
        public static string _General_FilePath {
            get {
                return ResourceManager.GetString("_General_FilePath", resourceCulture);
            }
        }
        
        public static string _General_Files {
            get {
                return ResourceManager.GetString("_General_Files", resourceCulture);
            }
        }
        
        public static string _General_FilledBarColor {
            get {
                return ResourceManager.GetString("_General_FilledBarColor", resourceCulture);
            }
        }
        
        public static string _General_FilledBarColorIsNotValid_ {
            get {
                return ResourceManager.GetString("_General_FilledBarColorIsNotValid_", resourceCulture);
            }
        }
        
        public static string _General_Filter {
            get {
                return ResourceManager.GetString("_General_Filter", resourceCulture);
            }
        }
        
        public static string _General_FilterAddCondition {
            get {
                return ResourceManager.GetString("_General_FilterAddCondition", resourceCulture);
            }
        }
        
        public static string _General_FilterByDate_timeColumns {
            get {
                return ResourceManager.GetString("_General_FilterByDate_timeColumns", resourceCulture);
            }
        }
        
        public static string _General_FilterDeleteCondition {
            get {
                return ResourceManager.GetString("_General_FilterDeleteCondition", resourceCulture);
            }
        }
        
        public static string _General_Find {
            get {
                return ResourceManager.GetString("_General_Find", resourceCulture);
            }
        }
        
        public static string _General_Find_1 {
            get {
                return ResourceManager.GetString("_General_Find_1", resourceCulture);
            }
        }
        
        public static string _General_FindNext {
            get {
                return ResourceManager.GetString("_General_FindNext", resourceCulture);
            }
        }
        
        public static string _General_FindOptions {
            get {
                return ResourceManager.GetString("_General_FindOptions", resourceCulture);
            }
        }
        
        public static string _General_FindUnsedFunctions {
            get {
                return ResourceManager.GetString("_General_FindUnsedFunctions", resourceCulture);
            }
        }
        
        public static string _General_FindValue {
            get {
                return ResourceManager.GetString("_General_FindValue", resourceCulture);
            }
        }
        
        public static string _General_FindWhat {
            get {
                return ResourceManager.GetString("_General_FindWhat", resourceCulture);
            }
        }
        
        public static string _General_FirstRow {
            get {
                return ResourceManager.GetString("_General_FirstRow", resourceCulture);
            }
        }
        
        public static string _General_Flow {
            get {
                return ResourceManager.GetString("_General_Flow", resourceCulture);
            }
        }
        
        public static string _General_Flows {
            get {
                return ResourceManager.GetString("_General_Flows", resourceCulture);
            }
        }
        
        public static string _General_Font {
            get {
                return ResourceManager.GetString("_General_Font", resourceCulture);
            }
        }
        
        public static string _General_FontFamily {
            get {
                return ResourceManager.GetString("_General_FontFamily", resourceCulture);
            }
        }
        
        public static string _General_Fonts {
            get {
                return ResourceManager.GetString("_General_Fonts", resourceCulture);
            }
        }
        
        public static string _General_FontStyle {
            get {
                return ResourceManager.GetString("_General_FontStyle", resourceCulture);
            }
        }
        
        public static string _General_For {
            get {
                return ResourceManager.GetString("_General_For", resourceCulture);
            }
        }
        
        public static string _General_ForConnection {
            get {
                return ResourceManager.GetString("_General_ForConnection", resourceCulture);
            }
        }
        
        public static string _General_ForConnectionOfList {
            get {
                return ResourceManager.GetString("_General_ForConnectionOfList", resourceCulture);
            }
        }
        
        public static string _General_ForControls {
            get {
                return ResourceManager.GetString("_General_ForControls", resourceCulture);
            }
        }
        
        public static string _General_ForegroundColor {
            get {
                return ResourceManager.GetString("_General_ForegroundColor", resourceCulture);
            }
        }
        
        public static string _General_Format {
            get {
                return ResourceManager.GetString("_General_Format", resourceCulture);
            }
        }
        
        public static string _General_FormatIsNotValidForStep_0_OfDataflowElement_1_ {
            get {
                return ResourceManager.GetString("_General_FormatIsNotValidForStep_0_OfDataflowElement_1_", resourceCulture);
            }
        }
        
        public static string _General_Formats {
            get {
                return ResourceManager.GetString("_General_Formats", resourceCulture);
            }
        }
        
        public static string _General_Frame {
            get {
                return ResourceManager.GetString("_General_Frame", resourceCulture);
            }
        }
        
        public static string _General_From {
            get {
                return ResourceManager.GetString("_General_From", resourceCulture);
            }
        }
        
        public static string _General_FromFirst_LastRow {
            get {
                return ResourceManager.GetString("_General_FromFirst_LastRow", resourceCulture);
            }
        }
        
        public static string _General_FromFirst_LastRow_Get {
            get {
                return ResourceManager.GetString("_General_FromFirst_LastRow_Get", resourceCulture);
            }
        }
        
        public static string _General_FromFirst_LastRow_Set {
            get {
                return ResourceManager.GetString("_General_FromFirst_LastRow_Set", resourceCulture);
            }
        }
        
        public static string _General_FromFirstRow {
            get {
                return ResourceManager.GetString("_General_FromFirstRow", resourceCulture);
            }
        }
        
        public static string _General_FromLastRow {
            get {
                return ResourceManager.GetString("_General_FromLastRow", resourceCulture);
            }
        }
        
        public static string _General_FromList {
            get {
                return ResourceManager.GetString("_General_FromList", resourceCulture);
            }
        }
        
        public static string _General_FromNextRow {
            get {
                return ResourceManager.GetString("_General_FromNextRow", resourceCulture);
            }
        }
        
        public static string _General_FromPreviousRow {
            get {
                return ResourceManager.GetString("_General_FromPreviousRow", resourceCulture);
            }
        }
        
        public static string _General_Functions_1_2 {
            get {
                return ResourceManager.GetString("_General_Functions_1_2", resourceCulture);
            }
        }
        
        public static string _General_FUNCTIONS_2 {
            get {
                return ResourceManager.GetString("_General_FUNCTIONS_2", resourceCulture);
            }
        }
        
        public static string _General_FunctionScriptParameters {
            get {
                return ResourceManager.GetString("_General_FunctionScriptParameters", resourceCulture);
            }
        }
        
        public static string _General_Funnel {
            get {
                return ResourceManager.GetString("_General_Funnel", resourceCulture);
            }
        }
        
        public static string _General_FürDenDatablockNummer {
            get {
                return ResourceManager.GetString("_General_FürDenDatablockNummer", resourceCulture);
            }
        }
        
        public static string _General_FürsProgramm {
            get {
                return ResourceManager.GetString("_General_FürsProgramm", resourceCulture);
            }
        }
        
        public static string _General_General {
            get {
                return ResourceManager.GetString("_General_General", resourceCulture);
            }
        }
        
        public static string _General_German {
            get {
                return ResourceManager.GetString("_General_German", resourceCulture);
            }
        }
        
        public static string _General_Get {
            get {
                return ResourceManager.GetString("_General_Get", resourceCulture);
            }
        }
        
        public static string _General_Get_0_Parameter_1_ {
            get {
                return ResourceManager.GetString("_General_Get_0_Parameter_1_", resourceCulture);
            }
        }
        
        public static string _General_Get_0_Variable {
            get {
                return ResourceManager.GetString("_General_Get_0_Variable", resourceCulture);
            }
        }
        
        public static string _General_Get_1 {
            get {
                return ResourceManager.GetString("_General_Get_1", resourceCulture);
            }
        }
        
        public static string _General_Get_2 {
            get {
                return ResourceManager.GetString("_General_Get_2", resourceCulture);
            }
        }
        
        public static string _General_GetActiveIPAddress {
            get {
                return ResourceManager.GetString("_General_GetActiveIPAddress", resourceCulture);
            }
        }

        public static string _General_GetActiveIPAddress_1 {
            get {
                return ResourceManager.GetString("_General_GetActiveIPAddress_1", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanColumnInListItemOnEdgeBox_Connected {
            get {
                return ResourceManager.GetString("_General_GetBooleanColumnInListItemOnEdgeBox_Connected", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanColumnInListItemOnEdgeBox_Connected_ToolTip {
            get {
                return ResourceManager.GetString("_General_GetBooleanColumnInListItemOnEdgeBox_Connected_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanColumnInListItemOnEdgeBox_ToolTip {
            get {
                return ResourceManager.GetString("_General_GetBooleanColumnInListItemOnEdgeBox_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_GetBooleanColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanParameter_0_ {
            get {
                return ResourceManager.GetString("_General_GetBooleanParameter_0_", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanValue {
            get {
                return ResourceManager.GetString("_General_GetBooleanValue", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanVariable_ {
            get {
                return ResourceManager.GetString("_General_GetBooleanVariable_", resourceCulture);
            }
        }
        
        public static string _General_GetCellText {
            get {
                return ResourceManager.GetString("_General_GetCellText", resourceCulture);
            }
        }
        
        public static string _General_GetColorFromHEXCode {
            get {
                return ResourceManager.GetString("_General_GetColorFromHEXCode", resourceCulture);
            }
        }
        
        public static string _General_GetColumn {
            get {
                return ResourceManager.GetString("_General_GetColumn", resourceCulture);
            }
        }
        
        public static string _General_GetColumnFromNextRow {
            get {
                return ResourceManager.GetString("_General_GetColumnFromNextRow", resourceCulture);
            }
        }
        
        public static string _General_GetColumnFromPreviousRow {
            get {
                return ResourceManager.GetString("_General_GetColumnFromPreviousRow", resourceCulture);
            }
        }
        
        public static string _General_GetColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_GetColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        public static string _General_GetControl {
            get {
                return ResourceManager.GetString("_General_GetControl", resourceCulture);
            }
        }
        
        public static string _General_GetCurrentRunCount {
            get {
                return ResourceManager.GetString("_General_GetCurrentRunCount", resourceCulture);
            }
        }
        
        public static string _General_GetCurrentScreenIndex {
            get {
                return ResourceManager.GetString("_General_GetCurrentScreenIndex", resourceCulture);
            }
        }
        
        public static string _General_GetCurrentScreenName {
            get {
                return ResourceManager.GetString("_General_GetCurrentScreenName", resourceCulture);
            }
        }
        
        public static string _General_GetDatetime {
            get {
                return ResourceManager.GetString("_General_GetDatetime", resourceCulture);
            }
        }
        
        public static string _General_GetDatetimeCulture {
            get {
                return ResourceManager.GetString("_General_GetDatetimeCulture", resourceCulture);
            }
        }
        
        public static string _General_GetDatetimeInTheGivenFormat_ {
            get {
                return ResourceManager.GetString("_General_GetDatetimeInTheGivenFormat_", resourceCulture);
            }
        }
        
        public static string _General_GetDatetimeWithFormat {
            get {
                return ResourceManager.GetString("_General_GetDatetimeWithFormat", resourceCulture);
            }
        }
        
        public static string _General_GetDefaultPrinter {
            get {
                return ResourceManager.GetString("_General_GetDefaultPrinter", resourceCulture);
            }
        }
        
        public static string _General_GetDefaultPrinterBlock {
            get {
                return ResourceManager.GetString("_General_GetDefaultPrinterBlock", resourceCulture);
            }
        }
        
        public static string _General_GetHelp {
            get {
                return ResourceManager.GetString("_General_GetHelp", resourceCulture);
            }
        }
        
        public static string _General_GetHostname {
            get {
                return ResourceManager.GetString("_General_GetHostname", resourceCulture);
            }
        }
        
        public static string _General_GetHostname_1 {
            get {
                return ResourceManager.GetString("_General_GetHostname_1", resourceCulture);
            }
        }
        
        public static string _General_GetIndex {
            get {
                return ResourceManager.GetString("_General_GetIndex", resourceCulture);
            }
        }
        
        public static string _General_GetIndexOf {
            get {
                return ResourceManager.GetString("_General_GetIndexOf", resourceCulture);
            }
        }
        
        public static string _General_GetInputValue_ {
            get {
                return ResourceManager.GetString("_General_GetInputValue_", resourceCulture);
            }
        }
        
        public static string _General_GetIPAddressLAN {
            get {
                return ResourceManager.GetString("_General_GetIPAddressLAN", resourceCulture);
            }
        }
        
        public static string _General_GetIPAddressWiFi {
            get {
                return ResourceManager.GetString("_General_GetIPAddressWiFi", resourceCulture);
            }
        }
        
        public static string _General_GetLANIPAddress {
            get {
                return ResourceManager.GetString("_General_GetLANIPAddress", resourceCulture);
            }
        }
        
        public static string _General_GetLastIndexOf {
            get {
                return ResourceManager.GetString("_General_GetLastIndexOf", resourceCulture);
            }
        }
        
        public static string _General_GetMACAddressEthernet {
            get {
                return ResourceManager.GetString("_General_GetMACAddressEthernet", resourceCulture);
            }
        }
        
        public static string _General_GetMACAddressWiFi {
            get {
                return ResourceManager.GetString("_General_GetMACAddressWiFi", resourceCulture);
            }
        }
        
        public static string _General_GetMessageText {
            get {
                return ResourceManager.GetString("_General_GetMessageText", resourceCulture);
            }
        }
        
        public static string _General_GetMessageTimestamp {
            get {
                return ResourceManager.GetString("_General_GetMessageTimestamp", resourceCulture);
            }
        }
        
        public static string _General_GetMetadata_ {
            get {
                return ResourceManager.GetString("_General_GetMetadata_", resourceCulture);
            }
        }
        
        public static string _General_GetName {
            get {
                return ResourceManager.GetString("_General_GetName", resourceCulture);
            }
        }
        
        public static string _General_GetNumberColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_GetNumberColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        public static string _General_GetNumberParameter_0_ {
            get {
                return ResourceManager.GetString("_General_GetNumberParameter_0_", resourceCulture);
            }
        }
        
        public static string _General_GetNumberParameterIndex {
            get {
                return ResourceManager.GetString("_General_GetNumberParameterIndex", resourceCulture);
            }
        }
        
        public static string _General_GetNumberValue {
            get {
                return ResourceManager.GetString("_General_GetNumberValue", resourceCulture);
            }
        }
        
        public static string _General_GetNumberVariable_ {
            get {
                return ResourceManager.GetString("_General_GetNumberVariable_", resourceCulture);
            }
        }
        
        public static string _General_GetPartOfText {
            get {
                return ResourceManager.GetString("_General_GetPartOfText", resourceCulture);
            }
        }
        
        public static string _General_GetPrinters {
            get {
                return ResourceManager.GetString("_General_GetPrinters", resourceCulture);
            }
        }
        
        public static string _General_GetProperty {
            get {
                return ResourceManager.GetString("_General_GetProperty", resourceCulture);
            }
        }
        
        public static string _General_GetRow_ {
            get {
                return ResourceManager.GetString("_General_GetRow_", resourceCulture);
            }
        }
    }
}
