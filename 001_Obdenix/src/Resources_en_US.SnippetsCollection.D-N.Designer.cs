namespace Obdenix {
    public partial class Resources_en_US {

		/// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Dataflows(theProject) ähnelt.
        /// </summary>
        public static string SnippetsCollection_DataflowsThePackageExplorer {
            get {
                return ResourceManager.GetString("SnippetsCollection_DataflowsThePackageExplorer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Data  of the current timer  ähnelt.
        /// </summary>
        public static string SnippetsCollection_DataOfTheCurrentTimer_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DataOfTheCurrentTimer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Date ähnelt.
        /// </summary>
        public static string SnippetsCollection_Date {
            get {
                return ResourceManager.GetString("SnippetsCollection_Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Deaktivate  the script and stop executing it  ähnelt.
        /// </summary>
        public static string SnippetsCollection_DeaktivateTheScriptAndStopExecutingIt_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DeaktivateTheScriptAndStopExecutingIt_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Defines a connection to an ODBC datasource  ähnelt.
        /// </summary>
        public static string SnippetsCollection_DefinesAConnectionToAnODBCDatasource_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DefinesAConnectionToAnODBCDatasource_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Defines a connection to a SQL server  ähnelt.
        /// </summary>
        public static string SnippetsCollection_DefinesAConnectionToASQLServer_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DefinesAConnectionToASQLServer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Defines a SAP connection  ähnelt.
        /// </summary>
        public static string SnippetsCollection_DefinesASAPConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DefinesASAPConnection_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Delete leading zeros  ähnelt.
        /// </summary>
        public static string SnippetsCollection_DeleteLeadingZeros {
            get {
                return ResourceManager.GetString("SnippetsCollection_DeleteLeadingZeros", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Difference ähnelt.
        /// </summary>
        public static string SnippetsCollection_Difference {
            get {
                return ResourceManager.GetString("SnippetsCollection_Difference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Difference between two dates in seconds  ähnelt.
        /// </summary>
        public static string SnippetsCollection_DifferenceBetweenTwoDatesInSeconds_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_DifferenceBetweenTwoDatesInSeconds_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edge boxes  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EdgeBoxes {
            get {
                return ResourceManager.GetString("SnippetsCollection_EdgeBoxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Email via Obdenix server  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EmailViaObdenixServer {
            get {
                return ResourceManager.GetString("SnippetsCollection_EmailViaObdenixServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Enable/ disable port  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EnableDisablePort {
            get {
                return ResourceManager.GetString("SnippetsCollection_EnableDisablePort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Error message  ähnelt.
        /// </summary>
        public static string SnippetsCollection_ErrorMessage {
            get {
                return ResourceManager.GetString("SnippetsCollection_ErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event args  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventArgs {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventArgs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event fields of the last message (if event notification)  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventFieldsOfTheLastMessageIfEventNotification_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventFieldsOfTheLastMessageIfEventNotification_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event ID:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventID_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventID_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event local time:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventLocalTime_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventLocalTime_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event message:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventMessage_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event method  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventMethod {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event receive time:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventReceiveTime_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventReceiveTime_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event severity:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventSeverity_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventSeverity_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event source name:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventSourceName_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventSourceName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event source node:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventSourceNode_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventSourceNode_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Even arguments usable in this script  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventSpecificArgumentsUsableInThisScript_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventSpecificArgumentsUsableInThisScript_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event type name:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventTypeName_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventTypeName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Event type of type node id:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_EventTypeOfTypeNodeId_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_EventTypeOfTypeNodeId_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Executes a non-select query against an Oracle database  ähnelt.
        /// </summary>
        public static string SnippetsCollection_ExecutesAOracleNon_selectQuery_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExecutesAOracleNon_selectQuery_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Executes a select query against an Oracle database  ähnelt.
        /// </summary>
        public static string SnippetsCollection_ExecutesAOracleSelectQuery_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExecutesAOracleSelectQuery_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Executes a query against the current connection, which has to be a SAP connection  ähnelt.
        /// </summary>
        public static string SnippetsCollection_ExecutesASAPQuery_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExecutesASAPQuery_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Export the values of variable lists as CSV  ähnelt.
        /// </summary>
        public static string SnippetsCollection_ExportTheValuesOfVariableListsAsCSV {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExportTheValuesOfVariableListsAsCSV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Export to CSV  ähnelt.
        /// </summary>
        public static string SnippetsCollection_ExportToCsv {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExportToCsv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Extension functions  ähnelt.
        /// </summary>
        public static string SnippetsCollection_ExtensionFunctions {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExtensionFunctions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die External Obdenix boxes  ähnelt.
        /// </summary>
        public static string SnippetsCollection_ExternalObdenixBoxes {
            get {
                return ResourceManager.GetString("SnippetsCollection_ExternalObdenixBoxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill string end  ähnelt.
        /// </summary>
        public static string SnippetsCollection_FillStringEnd {
            get {
                return ResourceManager.GetString("SnippetsCollection_FillStringEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill string start  ähnelt.
        /// </summary>
        public static string SnippetsCollection_FillStringStart {
            get {
                return ResourceManager.GetString("SnippetsCollection_FillStringStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Format date  ähnelt.
        /// </summary>
        public static string SnippetsCollection_FormatDate {
            get {
                return ResourceManager.GetString("SnippetsCollection_FormatDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Formats a date.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_FormatsADate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_FormatsADate_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Formats a date to string by a given format  ähnelt.
        /// </summary>
        public static string SnippetsCollection_FormatsADateToStringByAGivenFormat_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_FormatsADateToStringByAGivenFormat_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die From address of the last message  ähnelt.
        /// </summary>
        public static string SnippetsCollection_FromAddressOfTheLastMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_FromAddressOfTheLastMessage_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Functions of the extension  ähnelt.
        /// </summary>
        public static string SnippetsCollection_FunctionsOfTheExtension {
            get {
                return ResourceManager.GetString("SnippetsCollection_FunctionsOfTheExtension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Function to enable the or disable a port  ähnelt.
        /// </summary>
        public static string SnippetsCollection_FunctionToEnableTheOrDisableAPort {
            get {
                return ResourceManager.GetString("SnippetsCollection_FunctionToEnableTheOrDisableAPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Function to play a sound on the edge. There are a number possibilities, sample sounds are located in sounds folder.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_FunctionToPlayASoundOnTheEdge_ThereAreANumberPossibilities_S {
            get {
                return ResourceManager.GetString("SnippetsCollection_FunctionToPlayASoundOnTheEdge_ThereAreANumberPossibilities_S", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Function to set the value of an output pin.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_FunctionToSetTheValueOfAnOutputPin_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_FunctionToSetTheValueOfAnOutputPin_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get {0} name  ähnelt.
        /// </summary>
        public static string SnippetsCollection_Get_0_Name {
            get {
                return ResourceManager.GetString("SnippetsCollection_Get_0_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get all timezones which are available on the system  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetAllTimezonesWhichAreAvailableOnTheSystem {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetAllTimezonesWhichAreAvailableOnTheSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get basic auth  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetBasicAuth {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetBasicAuth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get body  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetBody {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get by port number:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetByPortNumber {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetByPortNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get calendar week  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetCalendarWeek {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetCalendarWeek", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get color.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetColor_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetColor_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get color from picker  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetColorFromPicker {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetColorFromPicker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get color from RGB  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetColorFromRGB {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetColorFromRGB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get color randomly  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetColorRandomly {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetColorRandomly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get connection:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetConnection {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get connection object.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetConnectionObject_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetConnectionObject_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get connection objects.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetConnectionObjects_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetConnectionObjects_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get current screen index  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetCurrentScreenIndex {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetCurrentScreenIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get current screen name  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetCurrentScreenName {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetCurrentScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get datasource name  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetDatasourceName {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetDatasourceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get date  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetDate {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get duration.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetDuration {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get error message  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetErrorMessage {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get event ID.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetEventID {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetEventID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get event type:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetEventType {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetEventType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get event type name  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetEventTypeName {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetEventTypeName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get from  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetFrom {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get ID of currently selected timezone:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetIdOfCurrentlySelectedTimezone {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetIdOfCurrentlySelectedTimezone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get IN.0  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetIN0 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetIN0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get IN.1, IN.1.> ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetIN1_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetIN1_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get IN.2, IN.1.>, IN.2.> ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetIN2_1_2 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetIN2_1_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get IN.3, IN.1.>, IN.2.>, IN.3.> ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetIN3_1_2_3 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetIN3_1_2_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get information about the connection state  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetInformationAboutTheConnectionState {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetInformationAboutTheConnectionState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get information about thecurrent timeserver and timezone as JSON  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetInformationAboutThecurrentTimeserverAndTimezoneAsJson {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetInformationAboutThecurrentTimeserverAndTimezoneAsJson", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get information about the port  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetInformationAboutThePort {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetInformationAboutThePort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get item  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetItem {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get item ID:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetItemID {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetItemID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get item value  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetItemValue {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetItemValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get local time  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetLocalTime {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetLocalTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get LuaDate with current local time  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetLuaDate {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetLuaDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get message:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetMessage {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gets the topic of the incoming MQTT message if called in DF1 directly after the MQTT/Message box (if MQTT/Message object is used check &quot;Pass topic with message payload&quot;).  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetMessageTopic {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetMessageTopic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get OUT.0  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetOUT0 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetOUT0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get OUT.1,,IN.1.> ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetOUT1_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetOUT1_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get OUT.3,,IN.1.>, IN.2.> ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetOUT3_1_2 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetOUT3_1_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get OUT.4,,IN.1.>, IN.2.>, IN.3.> ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetOUT4_1_2_3 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetOUT4_1_2_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get payload as JSON  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetPayloadAsJSON {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPayloadAsJSON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get payload data as JSON  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetPayloadDataAsJSON {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPayloadDataAsJSON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get port 1  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetPort1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPort1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get port 2  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetPort2 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPort2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get port 3  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetPort3 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPort3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get port 4  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetPort4 {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPort4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get port by number:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetPortByNumber {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPortByNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get property value.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetPropertyValue_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetPropertyValue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get receive time  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetReceiveTime {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetReceiveTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get runtime values.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetRuntimeValues_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetRuntimeValues_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gets date_time as LuaDate object.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetsDate_timeAsLuaDateObject_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetsDate_timeAsLuaDateObject_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get severity:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetSeverity {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSeverity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get shown times.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetShownTimes {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetShownTimes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get source name:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetSourceName {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSourceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get source node:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetSourceNode {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSourceNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gets the text of a column for the definied index  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetsTheTextOfAColumnForTheDefiniedIndex {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetsTheTextOfAColumnForTheDefiniedIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gets the value of the data source value.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetsTheValueOfTheDataSourceValue_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetsTheValueOfTheDataSourceValue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get subject  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetSubject {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gets the content of cell:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetTheContentOfCell {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTheContentOfCell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gets the current date and time in yyyyMMddhhmmss format  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetTheCurrentDateAndTimeInyyyyMMddhhmmssFormat {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTheCurrentDateAndTimeInyyyyMMddhhmmssFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gets the current payload.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetTheCurrentPayload_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTheCurrentPayload_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gets the information of this connection.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetTheInformationOfThisConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTheInformationOfThisConnection_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get timeserver  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetTimeserver {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTimeserver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get timeserver URL  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetTimeserverUrl {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTimeserverUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get timezone  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetTimezone {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTimezone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get timezones  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetTimezones {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTimezones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get topic  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetTopic {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTopic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get type:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetType {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get URL of currently selected timeserver:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetUrlOfCurrentlySelectedTimeserver {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetUrlOfCurrentlySelectedTimeserver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get value  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetValue {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get voltage:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetVoltage {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetVoltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get week number  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GetWeekNumber {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetWeekNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gives a random number from the first to the second number.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GivesARandomNumberFromTheFirstToTheSecondNumber_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesARandomNumberFromTheFirstToTheSecondNumber_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gives back the count of the characters of the string  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GivesBackTheCountOfTheCharactersOfTheString_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheCountOfTheCharactersOfTheString_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gives back the index of the first character in the text  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GivesBackTheIndexOfTheFirstCharacterInTheText_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheIndexOfTheFirstCharacterInTheText_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gives back the text from the first postion to the second one.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GivesBackTheTextFromTheFirstPostionToTheSecondOne_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheTextFromTheFirstPostionToTheSecondOne_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gives back the text of a column on the definied index.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GivesBackTheTextOfAColumnOnTheDefiniedIndex_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheTextOfAColumnOnTheDefiniedIndex_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gives back the week number of the given lua date.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_GivesBackTheWeekNumberOfTheGivenLuaDate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheWeekNumberOfTheGivenLuaDate_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Height/Width/Top/Left  ähnelt.
        /// </summary>
        public static string SnippetsCollection_Height_Width_Top_Left {
            get {
                return ResourceManager.GetString("SnippetsCollection_Height_Width_Top_Left", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Horizontal shake  ähnelt.
        /// </summary>
        public static string SnippetsCollection_HorizontalShake {
            get {
                return ResourceManager.GetString("SnippetsCollection_HorizontalShake", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die HTTP  ähnelt.
        /// </summary>
        public static string SnippetsCollection_HTTP {
            get {
                return ResourceManager.GetString("SnippetsCollection_HTTP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ID of the last message:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_IDOfTheLastMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_IDOfTheLastMessage_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die if ... elseif  ähnelt.
        /// </summary>
        public static string SnippetsCollection_IfElseif {
            get {
                return ResourceManager.GetString("SnippetsCollection_IfElseif", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die IN.0  ähnelt.
        /// </summary>
        public static string SnippetsCollection_IN0 {
            get {
                return ResourceManager.GetString("SnippetsCollection_IN0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die IN.1, IN.1.> ähnelt.
        /// </summary>
        public static string SnippetsCollection_IN1_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_IN1_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die IN.2, IN.1.>, IN.2.> ähnelt.
        /// </summary>
        public static string SnippetsCollection_IN2_1_2 {
            get {
                return ResourceManager.GetString("SnippetsCollection_IN2_1_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die IN.3, IN.1.>, IN.2.>, IN.3.> ähnelt.
        /// </summary>
        public static string SnippetsCollection_IN3_1_2_3 {
            get {
                return ResourceManager.GetString("SnippetsCollection_IN3_1_2_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die In and Out ports  ähnelt.
        /// </summary>
        public static string SnippetsCollection_InAndOutPorts {
            get {
                return ResourceManager.GetString("SnippetsCollection_InAndOutPorts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die in first - last row  ähnelt.
        /// </summary>
        public static string SnippetsCollection_InFirst_LastRow {
            get {
                return ResourceManager.GetString("SnippetsCollection_InFirst_LastRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Insert row  ähnelt.
        /// </summary>
        public static string SnippetsCollection_InsertRow {
            get {
                return ResourceManager.GetString("SnippetsCollection_InsertRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Inserts a new row with data at the specified index.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_InsertsANewRowWithDataAtTheSpecifiedIndex_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_InsertsANewRowWithDataAtTheSpecifiedIndex_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Inserts the provided dataSet to the table at index.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_InsertsTheProvidedDataSetToTheTableAtIndex_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_InsertsTheProvidedDataSetToTheTableAtIndex_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Invoke a method of the OPC server for a specified object with given arguments  ähnelt.
        /// </summary>
        public static string SnippetsCollection_InvokeAMethodOfTheOPCServerForASpecifiedObjectWithGivenArgum {
            get {
                return ResourceManager.GetString("SnippetsCollection_InvokeAMethodOfTheOPCServerForASpecifiedObjectWithGivenArgum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Is empty  ähnelt.
        /// </summary>
        public static string SnippetsCollection_IsEmpty {
            get {
                return ResourceManager.GetString("SnippetsCollection_IsEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Is even/odd/negative?  ähnelt.
        /// </summary>
        public static string SnippetsCollection_IsEven_Odd_Negative_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_IsEven_Odd_Negative_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Is list/LIST enabled  ähnelt.
        /// </summary>
        public static string SnippetsCollection_IsList_LIST_enabled {
            get {
                return ResourceManager.GetString("SnippetsCollection_IsList_LIST_enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Is timer enabled  ähnelt.
        /// </summary>
        public static string SnippetsCollection_IsTimerEnabled {
            get {
                return ResourceManager.GetString("SnippetsCollection_IsTimerEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die JSON  ähnelt.
        /// </summary>
        public static string SnippetsCollection_JSON {
            get {
                return ResourceManager.GetString("SnippetsCollection_JSON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key  ähnelt.
        /// </summary>
        public static string SnippetsCollection_Key {
            get {
                return ResourceManager.GetString("SnippetsCollection_Key", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Last error message:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_LastErrorMessage {
            get {
                return ResourceManager.GetString("SnippetsCollection_LastErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Let the control blink  ähnelt.
        /// </summary>
        public static string SnippetsCollection_LetTheControlBlink {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlBlink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Let the control bounce  ähnelt.
        /// </summary>
        public static string SnippetsCollection_LetTheControlBounce {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlBounce", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Let the control fade out  ähnelt.
        /// </summary>
        public static string SnippetsCollection_LetTheControlFadeOut {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlFadeOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Let the control rotate  ähnelt.
        /// </summary>
        public static string SnippetsCollection_LetTheControlRotate {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlRotate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Let the control shake horizontally  ähnelt.
        /// </summary>
        public static string SnippetsCollection_LetTheControlShakeHorizontal {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlShakeHorizontal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Let the control shake vertically  ähnelt.
        /// </summary>
        public static string SnippetsCollection_LetTheControlShakeVertical {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlShakeVertical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Let the control zoom  ähnelt.
        /// </summary>
        public static string SnippetsCollection_LetTheControlZoom {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlZoom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die List aggregation  ähnelt.
        /// </summary>
        public static string SnippetsCollection_ListAggregation {
            get {
                return ResourceManager.GetString("SnippetsCollection_ListAggregation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Load flow  ähnelt.
        /// </summary>
        public static string SnippetsCollection_LoadFlow {
            get {
                return ResourceManager.GetString("SnippetsCollection_LoadFlow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die  Load/ reload a Flow. By load, the given filename should only be parent directory  ähnelt.
        /// </summary>
        public static string SnippetsCollection_LoadTheReloadFlow_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_LoadTheReloadFlow_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Local variables  ähnelt.
        /// </summary>
        public static string SnippetsCollection_LocalVariables {
            get {
                return ResourceManager.GetString("SnippetsCollection_LocalVariables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Logic  ähnelt.
        /// </summary>
        public static string SnippetsCollection_Logic {
            get {
                return ResourceManager.GetString("SnippetsCollection_Logic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Logic/Loops  ähnelt.
        /// </summary>
        public static string SnippetsCollection_Logic_Loops {
            get {
                return ResourceManager.GetString("SnippetsCollection_Logic_Loops", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Loops  ähnelt.
        /// </summary>
        public static string SnippetsCollection_Loops {
            get {
                return ResourceManager.GetString("SnippetsCollection_Loops", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Merge  ähnelt.
        /// </summary>
        public static string SnippetsCollection_Merge {
            get {
                return ResourceManager.GetString("SnippetsCollection_Merge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Message of the last errormessage of a failed datasource update  ähnelt.
        /// </summary>
        public static string SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sets the value of the data source value.  ähnelt.
        /// </summary>
        public static string SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Methods to set variables on the defined PLC  ähnelt.
        /// </summary>
        public static string SnippetsCollection_MethodsToSetVariablesOnTheDefinedPLC_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_MethodsToSetVariablesOnTheDefinedPLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Modbus  ähnelt.
        /// </summary>
        public static string SnippetsCollection_Modbus {
            get {
                return ResourceManager.GetString("SnippetsCollection_Modbus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Modulo  ähnelt.
        /// </summary>
        public static string SnippetsCollection_Modulo {
            get {
                return ResourceManager.GetString("SnippetsCollection_Modulo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Name of the datasource where a update failed:  ähnelt.
        /// </summary>
        public static string SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_", resourceCulture);
            }
        }
    }
}
