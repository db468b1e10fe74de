namespace Obdenix {
    public partial class Resources_zh_CN {
        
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
        
        public static string SnippetsCollection_EmailViaObdenixServer {
            get {
                return ResourceManager.GetString("SnippetsCollection_EmailViaObdenixServer", resourceCulture);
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
        
        public static string SnippetsCollection_GetPropertyValue_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPropertyValue_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetReceiveTime {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetReceiveTime", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetRuntimeValues_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetRuntimeValues_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetsDate_timeAsLuaDateObject_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetsDate_timeAsLuaDateObject_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetSeverity {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSeverity", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetShownTimes {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetShownTimes", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetSourceName {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSourceName", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetSourceNode {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSourceNode", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetsTheTextOfAColumnForTheDefiniedIndex {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetsTheTextOfAColumnForTheDefiniedIndex", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetsTheValueOfTheDataSourceValue_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetsTheValueOfTheDataSourceValue_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetSubject {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSubject", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetTheContentOfCell {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTheContentOfCell", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetTheCurrentDateAndTimeInyyyyMMddhhmmssFormat {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTheCurrentDateAndTimeInyyyyMMddhhmmssFormat", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetTheCurrentPayload_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTheCurrentPayload_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetTheInformationOfThisConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTheInformationOfThisConnection_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetTimeserver {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTimeserver", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetTimeserverUrl {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTimeserverUrl", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetTimezone {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTimezone", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetTimezones {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTimezones", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetTopic {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTopic", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetType {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetType", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetUrlOfCurrentlySelectedTimeserver {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetUrlOfCurrentlySelectedTimeserver", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetValue {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetValue", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetVoltage {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetVoltage", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GetWeekNumber {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetWeekNumber", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GivesARandomNumberFromTheFirstToTheSecondNumber_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesARandomNumberFromTheFirstToTheSecondNumber_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GivesBackTheCountOfTheCharactersOfTheString_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheCountOfTheCharactersOfTheString_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GivesBackTheIndexOfTheFirstCharacterInTheText_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheIndexOfTheFirstCharacterInTheText_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GivesBackTheTextFromTheFirstPostionToTheSecondOne_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheTextFromTheFirstPostionToTheSecondOne_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GivesBackTheTextOfAColumnOnTheDefiniedIndex_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheTextOfAColumnOnTheDefiniedIndex_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_GivesBackTheWeekNumberOfTheGivenLuaDate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheWeekNumberOfTheGivenLuaDate_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Height_Width_Top_Left {
            get {
                return ResourceManager.GetString("SnippetsCollection_Height_Width_Top_Left", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_HorizontalShake {
            get {
                return ResourceManager.GetString("SnippetsCollection_HorizontalShake", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_HTTP {
            get {
                return ResourceManager.GetString("SnippetsCollection_HTTP", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_IDOfTheLastMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_IDOfTheLastMessage_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_IfElseif {
            get {
                return ResourceManager.GetString("SnippetsCollection_IfElseif", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_IN0 {
            get {
                return ResourceManager.GetString("SnippetsCollection_IN0", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_IN1_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_IN1_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_IN2_1_2 {
            get {
                return ResourceManager.GetString("SnippetsCollection_IN2_1_2", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_IN3_1_2_3 {
            get {
                return ResourceManager.GetString("SnippetsCollection_IN3_1_2_3", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_InAndOutPorts {
            get {
                return ResourceManager.GetString("SnippetsCollection_InAndOutPorts", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_InFirst_LastRow {
            get {
                return ResourceManager.GetString("SnippetsCollection_InFirst_LastRow", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_InsertRow {
            get {
                return ResourceManager.GetString("SnippetsCollection_InsertRow", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_InsertsANewRowWithDataAtTheSpecifiedIndex_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_InsertsANewRowWithDataAtTheSpecifiedIndex_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_InsertsTheProvidedDataSetToTheTableAtIndex_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_InsertsTheProvidedDataSetToTheTableAtIndex_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_InvokeAMethodOfTheOPCServerForASpecifiedObjectWithGivenArgum {
            get {
                return ResourceManager.GetString("SnippetsCollection_InvokeAMethodOfTheOPCServerForASpecifiedObjectWithGivenArgum", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_IsEmpty {
            get {
                return ResourceManager.GetString("SnippetsCollection_IsEmpty", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_IsEven_Odd_Negative_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_IsEven_Odd_Negative_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_IsList_LIST_enabled {
            get {
                return ResourceManager.GetString("SnippetsCollection_IsList_LIST_enabled", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_IsTimerEnabled {
            get {
                return ResourceManager.GetString("SnippetsCollection_IsTimerEnabled", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_JSON {
            get {
                return ResourceManager.GetString("SnippetsCollection_JSON", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Key {
            get {
                return ResourceManager.GetString("SnippetsCollection_Key", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_LastErrorMessage {
            get {
                return ResourceManager.GetString("SnippetsCollection_LastErrorMessage", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_LetTheControlBlink {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlBlink", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_LetTheControlBounce {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlBounce", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_LetTheControlFadeOut {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlFadeOut", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_LetTheControlRotate {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlRotate", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_LetTheControlShakeHorizontal {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlShakeHorizontal", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_LetTheControlShakeVertical {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlShakeVertical", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_LetTheControlZoom {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlZoom", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ListAggregation {
            get {
                return ResourceManager.GetString("SnippetsCollection_ListAggregation", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_LoadFlow {
            get {
                return ResourceManager.GetString("SnippetsCollection_LoadFlow", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_LoadTheReloadFlow_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_LoadTheReloadFlow_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_LocalVariables {
            get {
                return ResourceManager.GetString("SnippetsCollection_LocalVariables", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Logic {
            get {
                return ResourceManager.GetString("SnippetsCollection_Logic", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Logic_Loops {
            get {
                return ResourceManager.GetString("SnippetsCollection_Logic_Loops", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Loops {
            get {
                return ResourceManager.GetString("SnippetsCollection_Loops", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Merge {
            get {
                return ResourceManager.GetString("SnippetsCollection_Merge", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Modbus {
            get {
                return ResourceManager.GetString("SnippetsCollection_Modbus", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Modulo {
            get {
                return ResourceManager.GetString("SnippetsCollection_Modulo", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_MethodsToSetVariablesOnTheDefinedPLC_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_MethodsToSetVariablesOnTheDefinedPLC_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_1", resourceCulture);
            }
        }
    }
}
