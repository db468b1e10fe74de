namespace Obdenix {
    public partial class Resources {
        
        public static string SnippetsCollection_ClearBrowserCookiesTip {
            get {
                return ResourceManager.GetString("SnippetsCollection_ClearBrowserCookiesTip", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ClearInput {
            get {
                return ResourceManager.GetString("SnippetsCollection_ClearInput", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ClearInputDesc {
            get {
                return ResourceManager.GetString("SnippetsCollection_ClearInputDesc", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ClosesAODBCConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ClosesAODBCConnection_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ClosesAOracleConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ClosesAOracleConnection_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ClosesASAPConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ClosesASAPConnection_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ClosesASQLConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ClosesASQLConnection_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Color_Visibility {
            get {
                return ResourceManager.GetString("SnippetsCollection_Color_Visibility", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ColorsARowWithTheDefiniedBackgroundColor_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColorsARowWithTheDefiniedBackgroundColor_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ColorsARowWithTheDefiniedBackgroundColor_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColorsARowWithTheDefiniedBackgroundColor_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ColorsARowWithTheDefiniedTextColor_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColorsARowWithTheDefiniedTextColor_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ColorsARowWithTheDefiniedTextColor_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColorsARowWithTheDefiniedTextColor_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ColumnNumberOfTheCellTapped_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColumnNumberOfTheCellTapped_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ColumnNumberOfTheCellTapped_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColumnNumberOfTheCellTapped_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ConditionRefresh {
            get {
                return ResourceManager.GetString("SnippetsCollection_ConditionRefresh", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Connected {
            get {
                return ResourceManager.GetString("SnippetsCollection_Connected", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Constrain {
            get {
                return ResourceManager.GetString("SnippetsCollection_Constrain", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ContainsPartOfText {
            get {
                return ResourceManager.GetString("SnippetsCollection_ContainsPartOfText", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ContainsPatternInText {
            get {
                return ResourceManager.GetString("SnippetsCollection_ContainsPatternInText", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ControlGroups {
            get {
                return ResourceManager.GetString("SnippetsCollection_ControlGroups", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ControlsLoopFlow {
            get {
                return ResourceManager.GetString("SnippetsCollection_ControlsLoopFlow", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ConvertScreenshotOf {
            get {
                return ResourceManager.GetString("SnippetsCollection_ConvertScreenshotOf", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ConvertScreenshotOfGroup {
            get {
                return ResourceManager.GetString("SnippetsCollection_ConvertScreenshotOfGroup", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ConvertsTheVariableValueToNumber_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ConvertsTheVariableValueToNumber_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ConvertsTheVariableValueToString_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ConvertsTheVariableValueToString_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CopyList {
            get {
                return ResourceManager.GetString("SnippetsCollection_CopyList", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CopyListDesc {
            get {
                return ResourceManager.GetString("SnippetsCollection_CopyListDesc", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CountOfTheNumberTheTimerRunned_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CountOfTheNumberTheTimerRunned_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CountOfTheNumberTheTimerRunned_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_CountOfTheNumberTheTimerRunned_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CountTextParts {
            get {
                return ResourceManager.GetString("SnippetsCollection_CountTextParts", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Create_A_Microsoft_To_Do_Task {
            get {
                return ResourceManager.GetString("SnippetsCollection_Create_A_Microsoft_To_Do_Task", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Create_Task {
            get {
                return ResourceManager.GetString("SnippetsCollection_Create_Task", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Create_Task_With_Title {
            get {
                return ResourceManager.GetString("SnippetsCollection_Create_Task_With_Title", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Create_TaskWihReturnValue {
            get {
                return ResourceManager.GetString("SnippetsCollection_Create_TaskWihReturnValue", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CreateConnection_custom_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CreateConnection_custom_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CreatesANewLuaDate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CreatesANewLuaDate_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CurrentLiveTileBoxAndItsControls_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentLiveTileBoxAndItsControls_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CurrentScreen {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentScreen", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CurrentTileAndItsControls_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentTileAndItsControls_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CurrentTime {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentTime", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CurrentTime_UTC_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentTime_UTC_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CurrentValueOfAInOrOut {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentValueOfAInOrOut", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CustomFunctions {
            get {
                return ResourceManager.GetString("SnippetsCollection_CustomFunctions", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_CustomFunctions_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_CustomFunctions_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Data_Dataflows {
            get {
                return ResourceManager.GetString("SnippetsCollection_Data_Dataflows", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_DataflowsThePackageExplorer {
            get {
                return ResourceManager.GetString("SnippetsCollection_DataflowsThePackageExplorer", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_DataOfTheCurrentTimer_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DataOfTheCurrentTimer_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Date {
            get {
                return ResourceManager.GetString("SnippetsCollection_Date", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_DeaktivateTheScriptAndStopExecutingIt_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DeaktivateTheScriptAndStopExecutingIt_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_DeclineCall {
            get {
                return ResourceManager.GetString("SnippetsCollection_DeclineCall", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_DeclineCallDesc {
            get {
                return ResourceManager.GetString("SnippetsCollection_DeclineCallDesc", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_DefinesAConnectionToAnODBCDatasource_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DefinesAConnectionToAnODBCDatasource_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_DefinesAConnectionToASQLServer_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DefinesAConnectionToASQLServer_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_DefinesASAPConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DefinesASAPConnection_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Delete_A_Microsoft_To_Do_Task {
            get {
                return ResourceManager.GetString("SnippetsCollection_Delete_A_Microsoft_To_Do_Task", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Delete_Task {
            get {
                return ResourceManager.GetString("SnippetsCollection_Delete_Task", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_DeleteLeadingZeros {
            get {
                return ResourceManager.GetString("SnippetsCollection_DeleteLeadingZeros", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Difference {
            get {
                return ResourceManager.GetString("SnippetsCollection_Difference", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_DifferenceBetweenTwoDatesInSeconds_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DifferenceBetweenTwoDatesInSeconds_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EdgeBoxes {
            get {
                return ResourceManager.GetString("SnippetsCollection_EdgeBoxes", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ElementsOfThisStyledList {
            get {
                return ResourceManager.GetString("SnippetsCollection_ElementsOfThisStyledList", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ElementsOfThisStyledTileCollection {
            get {
                return ResourceManager.GetString("SnippetsCollection_ElementsOfThisStyledTileCollection", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EmailViaObdenixServer {
            get {
                return ResourceManager.GetString("SnippetsCollection_EmailViaObdenixServer", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EmptySpaceStartTimeTip {
            get {
                return ResourceManager.GetString("SnippetsCollection_EmptySpaceStartTimeTip", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EnableDisablePort {
            get {
                return ResourceManager.GetString("SnippetsCollection_EnableDisablePort", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ErrorMessage {
            get {
                return ResourceManager.GetString("SnippetsCollection_ErrorMessage", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventArgs {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventArgs", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventFieldsOfTheLastMessageIfEventNotification_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventFieldsOfTheLastMessageIfEventNotification_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventID_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventID_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventLocalTime_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventLocalTime_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventMessage_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventMethod {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventMethod", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventReceiveTime_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventReceiveTime_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventSeverity_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventSeverity_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventSourceName_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventSourceName_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventSourceNode_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventSourceNode_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventSpecificArgumentsUsableInThisScript_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventSpecificArgumentsUsableInThisScript_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventTypeName_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventTypeName_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_EventTypeOfTypeNodeId_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventTypeOfTypeNodeId_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ExecutesAOracleNon_selectQuery_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExecutesAOracleNon_selectQuery_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ExecutesAOracleSelectQuery_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExecutesAOracleSelectQuery_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ExecutesASAPQuery_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExecutesASAPQuery_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ExportTheValuesOfVariableListsAsCSV {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExportTheValuesOfVariableListsAsCSV", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ExportToCsv {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExportToCsv", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ExtensionFunctions {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExtensionFunctions", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ExternalObdenixBoxes {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExternalObdenixBoxes", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FileNamePrefix {
            get {
                return ResourceManager.GetString("SnippetsCollection_FileNamePrefix", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FillString {
            get {
                return ResourceManager.GetString("SnippetsCollection_FillString", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FillStringEnd {
            get {
                return ResourceManager.GetString("SnippetsCollection_FillStringEnd", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FillStringStart {
            get {
                return ResourceManager.GetString("SnippetsCollection_FillStringStart", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Flow {
            get {
                return ResourceManager.GetString("SnippetsCollection_Flow", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FlowsOfThePackageExplorer {
            get {
                return ResourceManager.GetString("SnippetsCollection_FlowsOfThePackageExplorer", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FormatDate {
            get {
                return ResourceManager.GetString("SnippetsCollection_FormatDate", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FormatsADate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_FormatsADate_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FormatsADateToStringByAGivenFormat_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_FormatsADateToStringByAGivenFormat_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FormatsADateToStringByAGivenFormatAndCulture {
            get {
                return ResourceManager.GetString("SnippetsCollection_FormatsADateToStringByAGivenFormatAndCulture", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FromAddressOfTheLastMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_FromAddressOfTheLastMessage_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FunctionsOfTheExtension {
            get {
                return ResourceManager.GetString("SnippetsCollection_FunctionsOfTheExtension", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FunctionToEnableTheOrDisableAPort {
            get {
                return ResourceManager.GetString("SnippetsCollection_FunctionToEnableTheOrDisableAPort", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FunctionToPlayASoundOnTheEdge_ThereAreANumberPossibilities_S {
            get {
                return ResourceManager.GetString("SnippetsCollection_FunctionToPlayASoundOnTheEdge_ThereAreANumberPossibilities_S", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_FunctionToSetTheValueOfAnOutputPin_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_FunctionToSetTheValueOfAnOutputPin_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Get_0_Name {
            get {
                return ResourceManager.GetString("SnippetsCollection_Get_0_Name", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetAllTimezonesWhichAreAvailableOnTheSystem {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetAllTimezonesWhichAreAvailableOnTheSystem", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetBasicAuth {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetBasicAuth", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetBody {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetBody", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetBoxID {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetBoxID", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetByPortNumber {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetByPortNumber", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetCalendarWeek {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetCalendarWeek", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetCloudConnectioinId {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetCloudConnectioinId", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetCloudConnectioinIdTip {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetCloudConnectioinIdTip", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetCloudConnectionState {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetCloudConnectionState", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetCloudConnectionStateTip {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetCloudConnectionStateTip", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetColor_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetColor_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetColorFromPicker {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetColorFromPicker", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetColorFromRGB {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetColorFromRGB", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetColorRandomly {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetColorRandomly", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetConnection {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetConnection", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetConnectionObject_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetConnectionObject_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetConnectionObjects_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetConnectionObjects_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetCurrentScreenIndex {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetCurrentScreenIndex", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetCurrentScreenName {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetCurrentScreenName", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetDatasourceName {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetDatasourceName", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetDate {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetDate", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetDuration {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetDuration", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetErrorMessage {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetErrorMessage", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetEventID {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetEventID", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetEventType {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetEventType", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetEventTypeName {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetEventTypeName", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetFrom {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetFrom", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetHubUrl {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetHubUrl", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetHubUrlTip {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetHubUrlTip", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetHubUser {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetHubUser", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetHubUserTip {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetHubUserTip", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetIdOfCurrentlySelectedTimezone {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetIdOfCurrentlySelectedTimezone", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetIN0 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetIN0", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetIN1_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetIN1_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetIN2_1_2 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetIN2_1_2", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetIN3_1_2_3 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetIN3_1_2_3", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetInformationAboutTheConnectionState {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetInformationAboutTheConnectionState", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetInformationAboutThecurrentTimeserverAndTimezoneAsJson {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetInformationAboutThecurrentTimeserverAndTimezoneAsJson", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetInformationAboutThePort {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetInformationAboutThePort", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetItem {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetItem", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetItemID {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetItemID", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetItemValue {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetItemValue", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetLocalTime {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetLocalTime", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetLuaDate {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetLuaDate", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetMessage {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetMessage", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetMessageTopic {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetMessageTopic", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetNextItem {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetNextItem", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetNextItem_Description {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetNextItem_Description", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetOUT0 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetOUT0", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetOUT1_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetOUT1_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetOUT3_1_2 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetOUT3_1_2", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetOUT4_1_2_3 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetOUT4_1_2_3", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetPayloadAsJSON {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPayloadAsJSON", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetPayloadDataAsJSON {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPayloadDataAsJSON", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetPort1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPort1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetPort2 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPort2", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetPort3 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPort3", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetPort4 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPort4", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetPortByNumber {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPortByNumber", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetPreviousItem {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPreviousItem", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetPreviousItem_Description {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPreviousItem_Description", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetPropertyValue_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPropertyValue_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetProxyAddress {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetProxyAddress", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetProxyAddressTip {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetProxyAddressTip", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetProxyByPassList {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetProxyByPassList", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetProxyByPassListTip {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetProxyByPassListTip", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetProxyBypassLocal {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetProxyBypassLocal", resourceCulture);
            }
        }
    }
}
