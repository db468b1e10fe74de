namespace Obdenix {
    using System;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen das VS-Projekt neu.
    public partial class Resources {
        
        /// <summary>
        ///   HasOtherProxy.
        /// </summary>
        public static string SnippetsCollection_GetProxyBypassLocalTip {
            get {
                // The key passed to GetString has to match the resource name exactly, since lookup
                // is by that string and not by the property name. Renaming the property alone
                // keeps the lookup working, while renaming only the key makes this getter return
                // null. A null culture makes ResourceManager fall back to the current UI culture
                // of the calling thread.
                return ResourceManager.GetString("SnippetsCollection_GetProxyBypassLocalTip", resourceCulture);
            }
        }
        
        /// <summary>
        /// Label for the proxy-state snippet. Its tooltip text is read through
        /// SnippetsCollection_GetProxyStateTip.
        /// </summary>
        public static string SnippetsCollection_GetProxyState {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetProxyState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ON or OFF.
        /// </summary>
        public static string SnippetsCollection_GetProxyStateTip {
            // Tooltip paired with SnippetsCollection_GetProxyState. The pairing comes only from
            // the shared prefix and the "Tip" suffix.
            get {
                return ResourceManager.GetString("SnippetsCollection_GetProxyStateTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Receive time.
        /// </summary>
        public static string SnippetsCollection_GetReceiveTime {
            // Each access goes through the ResourceManager with the current culture, so a changed
            // UI culture shows up on the next read without caching here.
            get {
                return ResourceManager.GetString("SnippetsCollection_GetReceiveTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets runtime values.
        /// </summary>
        public static string SnippetsCollection_GetRuntimeValues_ {
            // The trailing underscore is part of the key. Dropping it from the key string alone
            // would make this getter return null.
            get {
                return ResourceManager.GetString("SnippetsCollection_GetRuntimeValues_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets a date/time as LuaDate object..
        /// </summary>
        public static string SnippetsCollection_GetsDate_timeAsLuaDateObject_ {
            // The key keeps the underscores of the property name, so the two are renamed together
            // or not at all.
            get {
                return ResourceManager.GetString("SnippetsCollection_GetsDate_timeAsLuaDateObject_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Severity.
        /// </summary>
        public static string SnippetsCollection_GetSeverity {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSeverity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Shown times.
        /// </summary>
        public static string SnippetsCollection_GetShownTimes {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetShownTimes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Source name.
        /// </summary>
        public static string SnippetsCollection_GetSourceName {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSourceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Source node.
        /// </summary>
        public static string SnippetsCollection_GetSourceNode {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSourceNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the text of a column for the definied index..
        /// </summary>
        public static string SnippetsCollection_GetsTheTextOfAColumnForTheDefiniedIndex {
            get {
                // The key string carries the same spelling as the property, so the property and
                // the resource entry must change together.
                return ResourceManager.GetString("SnippetsCollection_GetsTheTextOfAColumnForTheDefiniedIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value of the data source value..
        /// </summary>
        public static string SnippetsCollection_GetsTheValueOfTheDataSourceValue_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetsTheValueOfTheDataSourceValue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Subject.
        /// </summary>
        public static string SnippetsCollection_GetSubject {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the content of cell..
        /// </summary>
        public static string SnippetsCollection_GetTheContentOfCell {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTheContentOfCell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the content of dropped element..
        /// </summary>
        public static string SnippetsCollection_GetTheContentOfDroppedElement {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTheContentOfDroppedElement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the current date and time in &apos;yyyyMMddhhmmss&apos; format.
        /// </summary>
        public static string SnippetsCollection_GetTheCurrentDateAndTimeInyyyyMMddhhmmssFormat {
            get {
                // The text names the pattern 'yyyyMMddhhmmss' as plain wording. Nothing here
                // formats a date; the catalog entry only shows this text. In .NET format strings,
                // "hh" is the 12-hour clock, so under that reading 14:05:09 appears as 02 for the
                // hour.
                return ResourceManager.GetString("SnippetsCollection_GetTheCurrentDateAndTimeInyyyyMMddhhmmssFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the current payload..
        /// </summary>
        public static string SnippetsCollection_GetTheCurrentPayload_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTheCurrentPayload_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the information of this connection..
        /// </summary>
        public static string SnippetsCollection_GetTheInformationOfThisConnection_ {
            get {
                // Returns null when no culture in the fallback chain holds this key.
                return ResourceManager.GetString("SnippetsCollection_GetTheInformationOfThisConnection_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Timeserver.
        /// </summary>
        public static string SnippetsCollection_GetTimeserver {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTimeserver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   GetUrlOfCurrentlySelectedTimeserver.
        /// </summary>
        public static string SnippetsCollection_GetTimeserverUrl {
            get {
                // The text looks like an identifier. Translations may keep it as is, because a
                // caller could rely on that form.
                return ResourceManager.GetString("SnippetsCollection_GetTimeserverUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Timezone.
        /// </summary>
        public static string SnippetsCollection_GetTimezone {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTimezone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Timezones.
        /// </summary>
        public static string SnippetsCollection_GetTimezones {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTimezones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Topic.
        /// </summary>
        public static string SnippetsCollection_GetTopic {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetTopic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Type.
        /// </summary>
        public static string SnippetsCollection_GetType {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets Url of currently selected timeserver.
        /// </summary>
        public static string SnippetsCollection_GetUrlOfCurrentlySelectedTimeserver {
            get {
                // This carries a readable sentence for the same topic as
                // SnippetsCollection_GetTimeserverUrl. The two keys are looked up independently.
                return ResourceManager.GetString("SnippetsCollection_GetUrlOfCurrentlySelectedTimeserver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Value.
        /// </summary>
        public static string SnippetsCollection_GetValue {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets value from path.
        /// </summary>
        public static string SnippetsCollection_GetValueFromPath {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetValueFromPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value of variable.
        /// </summary>
        public static string SnippetsCollection_GetValueOfVariable {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetValueOfVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Voltage.
        /// </summary>
        public static string SnippetsCollection_GetVoltage {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetVoltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Week number.
        /// </summary>
        public static string SnippetsCollection_GetWeekNumber {
            get {
                return ResourceManager.GetString("SnippetsCollection_GetWeekNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gives a random number from the first to the second number..
        /// </summary>
        public static string SnippetsCollection_GivesARandomNumberFromTheFirstToTheSecondNumber_ {
            get {
                // The getter only returns text. Any range rule about the two numbers belongs to
                // the snippet the text describes.
                return ResourceManager.GetString("SnippetsCollection_GivesARandomNumberFromTheFirstToTheSecondNumber_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gives back the count of the characters of the string..
        /// </summary>
        public static string SnippetsCollection_GivesBackTheCountOfTheCharactersOfTheString_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheCountOfTheCharactersOfTheString_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gives back the index of the first character in the text..
        /// </summary>
        public static string SnippetsCollection_GivesBackTheIndexOfTheFirstCharacterInTheText_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheIndexOfTheFirstCharacterInTheText_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gives back the text from the first postion to the second one..
        /// </summary>
        public static string SnippetsCollection_GivesBackTheTextFromTheFirstPostionToTheSecondOne_ {
            get {
                // The key keeps the wording of the property name letter for letter. Correcting the
                // spelling in one place but not the other breaks the lookup.
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheTextFromTheFirstPostionToTheSecondOne_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gives back the text of a column on the definied index..
        /// </summary>
        public static string SnippetsCollection_GivesBackTheTextOfAColumnOnTheDefiniedIndex_ {
            get {
                // This is a separate key from
                // SnippetsCollection_GetsTheTextOfAColumnForTheDefiniedIndex. Both are looked up
                // independently, even though the texts are close.
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheTextOfAColumnOnTheDefiniedIndex_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gives back the week number of the given lua date..
        /// </summary>
        public static string SnippetsCollection_GivesBackTheWeekNumberOfTheGivenLuaDate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_GivesBackTheWeekNumberOfTheGivenLuaDate_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Height, Width, Top, Left.
        /// </summary>
        public static string SnippetsCollection_Height_Width_Top_Left {
            get {
                // A single string lists four names separated by commas. Any split into parts
                // happens outside this getter.
                return ResourceManager.GetString("SnippetsCollection_Height_Width_Top_Left", resourceCulture);
            }
        }
        
        /// <summary>
        ///   HideNotification.
        /// </summary>
        public static string SnippetsCollection_HideNotification {
            get {
                return ResourceManager.GetString("SnippetsCollection_HideNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Horizontal shake.
        /// </summary>
        public static string SnippetsCollection_HorizontalShake {
            get {
                return ResourceManager.GetString("SnippetsCollection_HorizontalShake", resourceCulture);
            }
        }
        
        /// <summary>
        ///   HTTP.
        /// </summary>
        public static string SnippetsCollection_HTTP {
            get {
                return ResourceManager.GetString("SnippetsCollection_HTTP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   HttpRequest.
        /// </summary>
        public static string SnippetsCollection_HttpRequest {
            get {
                return ResourceManager.GetString("SnippetsCollection_HttpRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ID of the last message..
        /// </summary>
        public static string SnippetsCollection_IDOfTheLastMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_IDOfTheLastMessage_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IfElseif.
        /// </summary>
        public static string SnippetsCollection_IfElseif {
            get {
                return ResourceManager.GetString("SnippetsCollection_IfElseif", resourceCulture);
            }
        }
        
        /// <summary>
        ///   In 0.
        /// </summary>
        public static string SnippetsCollection_IN0 {
            get {
                // The IN and OUT keys come in groups of 0, 1, 2 and 3 entries. The digit after IN
                // or OUT is the port count, and the digits after it list the port numbers. For
                // example, IN3_1_2_3 carries "In 1, In 2, In 3".
                return ResourceManager.GetString("SnippetsCollection_IN0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   In 1.
        /// </summary>
        public static string SnippetsCollection_IN1_1 {
            get {
                // Like the keys below it, this key ends with a suffix that differs from the bare
                // count, so code that builds keys from the count must append the port list. For
                // example, count 1 gives IN1_1.
                return ResourceManager.GetString("SnippetsCollection_IN1_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   In 1, In 2.
        /// </summary>
        public static string SnippetsCollection_IN2_1_2 {
            get {
                // Key for two input ports, following the count-then-list pattern. IN2_1_2 carries
                // "In 1, In 2".
                return ResourceManager.GetString("SnippetsCollection_IN2_1_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   In 1, In 2, In 3.
        /// </summary>
        public static string SnippetsCollection_IN3_1_2_3 {
            get {
                // Key for three input ports. IN3_1_2_3 carries "In 1, In 2, In 3".
                return ResourceManager.GetString("SnippetsCollection_IN3_1_2_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   In and out ports.
        /// </summary>
        public static string SnippetsCollection_InAndOutPorts {
            get {
                return ResourceManager.GetString("SnippetsCollection_InAndOutPorts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   In First/Last Row.
        /// </summary>
        public static string SnippetsCollection_InFirst_LastRow {
            get {
                return ResourceManager.GetString("SnippetsCollection_InFirst_LastRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   InsertRow.
        /// </summary>
        public static string SnippetsCollection_InsertRow {
            get {
                return ResourceManager.GetString("SnippetsCollection_InsertRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Inserts a new row with data at the specified index..
        /// </summary>
        public static string SnippetsCollection_InsertsANewRowWithDataAtTheSpecifiedIndex_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_InsertsANewRowWithDataAtTheSpecifiedIndex_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Inserts the provided data set to the table at index..
        /// </summary>
        public static string SnippetsCollection_InsertsTheProvidedDataSetToTheTableAtIndex_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_InsertsTheProvidedDataSetToTheTableAtIndex_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Invoke a method of the OPC-Server for a specified object with given arguments.
        /// </summary>
        public static string SnippetsCollection_InvokeAMethodOfTheOPCServerForASpecifiedObjectWithGivenArgum {
            get {
                // The property name ends in a cut-off word, while the key repeats the same cut-off
                // form. Both must stay identical for the lookup to succeed.
                return ResourceManager.GetString("SnippetsCollection_InvokeAMethodOfTheOPCServerForASpecifiedObjectWithGivenArgum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IsEmpty.
        /// </summary>
        public static string SnippetsCollection_IsEmpty {
            get {
                return ResourceManager.GetString("SnippetsCollection_IsEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IsEven, IsOdd, IsNegative?.
        /// </summary>
        public static string SnippetsCollection_IsEven_Odd_Negative_ {
            get {
                // The getter yields one combined label string. It does not compute anything about
                // numbers.
                return ResourceManager.GetString("SnippetsCollection_IsEven_Odd_Negative_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IsList, LIST, enabled.
        /// </summary>
        public static string SnippetsCollection_IsList_LIST_enabled {
            get {
                // The comma-separated names are shown as one label, not parsed here.
                return ResourceManager.GetString("SnippetsCollection_IsList_LIST_enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IsTimerEnabled.
        /// </summary>
        public static string SnippetsCollection_IsTimerEnabled {
            get {
                return ResourceManager.GetString("SnippetsCollection_IsTimerEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ItemExists.
        /// </summary>
        public static string SnippetsCollection_ItemExists {
            get {
                return ResourceManager.GetString("SnippetsCollection_ItemExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Join Obdenix Hub.
        /// </summary>
        public static string SnippetsCollection_JoinObdenixHub {
            get {
                // The Online variant reads from a different key, so each of the two labels can be
                // translated on its own.
                return ResourceManager.GetString("SnippetsCollection_JoinObdenixHub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Join Obdenix Hub (Online).
        /// </summary>
        public static string SnippetsCollection_JoinObdenixHubOnline {
            get {
                return ResourceManager.GetString("SnippetsCollection_JoinObdenixHubOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Debugging mode is active. Obdenix cloud is used to sync data with target..
        /// </summary>
        public static string SnippetsCollection_JoinObdenixHubOnlineTip {
            get {
                // Tooltip for SnippetsCollection_JoinObdenixHubOnline, paired by the "Tip"
                // suffix.
                return ResourceManager.GetString("SnippetsCollection_JoinObdenixHubOnlineTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Debugging mode is active..
        /// </summary>
        public static string SnippetsCollection_JoinObdenixHubTip {
            get {
                // Tooltip for SnippetsCollection_JoinObdenixHub.
                return ResourceManager.GetString("SnippetsCollection_JoinObdenixHubTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   JSON.
        /// </summary>
        public static string SnippetsCollection_JSON {
            get {
                return ResourceManager.GetString("SnippetsCollection_JSON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Key.
        /// </summary>
        public static string SnippetsCollection_Key {
            get {
                return ResourceManager.GetString("SnippetsCollection_Key", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Last error message.
        /// </summary>
        public static string SnippetsCollection_LastErrorMessage {
            get {
                return ResourceManager.GetString("SnippetsCollection_LastErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   LetTheControlBlink.
        /// </summary>
        public static string SnippetsCollection_LetTheControlBlink {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlBlink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   LetTheControlBounce.
        /// </summary>
        public static string SnippetsCollection_LetTheControlBounce {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlBounce", resourceCulture);
            }
        }
        
        /// <summary>
        ///   LetTheControlFadeOut.
        /// </summary>
        public static string SnippetsCollection_LetTheControlFadeOut {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlFadeOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   LetTheControlRotate.
        /// </summary>
        public static string SnippetsCollection_LetTheControlRotate {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlRotate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   LetTheControlShakeHorizontal.
        /// </summary>
        public static string SnippetsCollection_LetTheControlShakeHorizontal {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlShakeHorizontal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   LetTheControlShakeVertical.
        /// </summary>
        public static string SnippetsCollection_LetTheControlShakeVertical {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlShakeVertical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   LetTheControlZoom.
        /// </summary>
        public static string SnippetsCollection_LetTheControlZoom {
            get {
                return ResourceManager.GetString("SnippetsCollection_LetTheControlZoom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   List aggregation.
        /// </summary>
        public static string SnippetsCollection_ListAggregation {
            get {
                return ResourceManager.GetString("SnippetsCollection_ListAggregation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   LoadFlow.
        /// </summary>
        public static string SnippetsCollection_LoadFlow {
            get {
                return ResourceManager.GetString("SnippetsCollection_LoadFlow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   LoadReloadFlow.
        /// </summary>
        public static string SnippetsCollection_LoadReloadFlow {
            get {
                return ResourceManager.GetString("SnippetsCollection_LoadReloadFlow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Loads the flow..
        /// </summary>
        public static string SnippetsCollection_LoadTheFlow_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_LoadTheFlow_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Loads the reload flow..
        /// </summary>
        public static string SnippetsCollection_LoadTheReloadFlow_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_LoadTheReloadFlow_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Local variables.
        /// </summary>
        public static string SnippetsCollection_LocalVariables {
            get {
                return ResourceManager.GetString("SnippetsCollection_LocalVariables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Logic.
        /// </summary>
        public static string SnippetsCollection_Logic {
            get {
                return ResourceManager.GetString("SnippetsCollection_Logic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Logic / Loops.
        /// </summary>
        public static string SnippetsCollection_Logic_Loops {
            get {
                return ResourceManager.GetString("SnippetsCollection_Logic_Loops", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Loops.
        /// </summary>
        public static string SnippetsCollection_Loops {
            get {
                return ResourceManager.GetString("SnippetsCollection_Loops", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Merge.
        /// </summary>
        public static string SnippetsCollection_Merge {
            get {
                return ResourceManager.GetString("SnippetsCollection_Merge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Message of the last erromessage of a failed datasource update..
        /// </summary>
        public static string SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_ {
            get {
                // A second key with the suffix "_1" follows. Each is its own resource entry, so
                // editing one text leaves the other unchanged.
                return ResourceManager.GetString("SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Message of the last errormessage of a failed datasource update..
        /// </summary>
        public static string SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_1 {
            get {
                // This key is distinct from the one without "_1". Callers pick one by name, and
                // the texts may differ between the two.
                return ResourceManager.GetString("SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Methods to set variables on the defined PLC..
        /// </summary>
        public static string SnippetsCollection_MethodsToSetVariablesOnTheDefinedPLC_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_MethodsToSetVariablesOnTheDefinedPLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Minimize.
        /// </summary>
        public static string SnippetsCollection_Minimize {
            get {
                return ResourceManager.GetString("SnippetsCollection_Minimize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Minimize.
        /// </summary>
        public static string SnippetsCollection_MinimizeDesc {
            get {
                // Description text, kept under its own key apart from SnippetsCollection_Minimize
                // even though the text can match.
                return ResourceManager.GetString("SnippetsCollection_MinimizeDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Missing naming.
        /// </summary>
        public static string SnippetsCollection_MissingNaming {
            get {
                return ResourceManager.GetString("SnippetsCollection_MissingNaming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Modbus.
        /// </summary>
        public static string SnippetsCollection_Modbus {
            get {
                return ResourceManager.GetString("SnippetsCollection_Modbus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Modifier.
        /// </summary>
        public static string SnippetsCollection_Modifier {
            get {
                return ResourceManager.GetString("SnippetsCollection_Modifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Modulo.
        /// </summary>
        public static string SnippetsCollection_Modulo {
            get {
                return ResourceManager.GetString("SnippetsCollection_Modulo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Move_Mail.
        /// </summary>
        public static string SnippetsCollection_Move_Mail {
            get {
                return ResourceManager.GetString("SnippetsCollection_Move_Mail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Move_Mail_To_Folder.
        /// </summary>
        public static string SnippetsCollection_Move_Mail_To_Folder {
            get {
                return ResourceManager.GetString("SnippetsCollection_Move_Mail_To_Folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Move_Mail_Using_Your_Microsoft_Outlook_Account.
        /// </summary>
        public static string SnippetsCollection_Move_Mail_Using_Your_Microsoft_Outlook_Account {
            get {
                return ResourceManager.GetString("SnippetsCollection_Move_Mail_Using_Your_Microsoft_Outlook_Account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Name of the datasource where a update failed..
        /// </summary>
        public static string SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_ {
            get {
                // This entry is paired with the "_1" key below. Both keys must exist in every
                // culture's resources, or the base culture is used as the fallback.
                return ResourceManager.GetString("SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Name of the datasource where a update failed..
        /// </summary>
        public static string SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Name of the timer..
        /// </summary>
        public static string SnippetsCollection_NameOfTheTimer_ {
            get {
                // The same text sits under a second "_1" key below. The getters are independent.
                return ResourceManager.GetString("SnippetsCollection_NameOfTheTimer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Name of the timer..
        /// </summary>
        public static string SnippetsCollection_NameOfTheTimer_1 {
            get {
                // This is the "_1" twin of SnippetsCollection_NameOfTheTimer_.
                return ResourceManager.GetString("SnippetsCollection_NameOfTheTimer_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   NetworkShare.
        /// </summary>
        public static string SnippetsCollection_NetworkShare {
            get {
                return ResourceManager.GetString("SnippetsCollection_NetworkShare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   NextItemExists.
        /// </summary>
        public static string SnippetsCollection_NextItemExists {
            get {
                return ResourceManager.GetString("SnippetsCollection_NextItemExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   SharePoint columns usually have an &apos;Item&apos; column. The next index specifies the index of the item after this..
        /// </summary>
        public static string SnippetsCollection_NextItemExists_Description {
            get {
                // In the resource text the quotes are plain apostrophes. The &apos; form appears
                // only in the XML documentation.
                return ResourceManager.GetString("SnippetsCollection_NextItemExists_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Not.
        /// </summary>
        public static string SnippetsCollection_Not {
            get {
                return ResourceManager.GetString("SnippetsCollection_Not", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Notification.
        /// </summary>
        public static string SnippetsCollection_Notification {
            get {
                return ResourceManager.GetString("SnippetsCollection_Notification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   NumberJoin.
        /// </summary>
        public static string SnippetsCollection_NumberJoin {
            get {
                return ResourceManager.GetString("SnippetsCollection_NumberJoin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OPCUA.
        /// </summary>
        public static string SnippetsCollection_OPCUA {
            get {
                return ResourceManager.GetString("SnippetsCollection_OPCUA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Opens a ODBC connectio.n.
        /// </summary>
        public static string SnippetsCollection_OpensAODBCConnectio_n {
            get {
                // The key copies the property name, including its unusual letter split, so both
                // must be renamed together.
                return ResourceManager.GetString("SnippetsCollection_OpensAODBCConnectio_n", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Opens a Oracle connection..
        /// </summary>
        public static string SnippetsCollection_OpensAOracleConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensAOracleConnection_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Opens a SAP connection..
        /// </summary>
        public static string SnippetsCollection_OpensASAPConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensASAPConnection_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Opens a screen by the title of it..
        /// </summary>
        public static string SnippetsCollection_OpensAScreenByTheTitleOfIt_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensAScreenByTheTitleOfIt_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Opens a SQL connection..
        /// </summary>
        public static string SnippetsCollection_OpensASQLConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensASQLConnection_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Opens the next screen..
        /// </summary>
        public static string SnippetsCollection_OpensTheNextScreen_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensTheNextScreen_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Opens the previous screen..
        /// </summary>
        public static string SnippetsCollection_OpensThePreviousScreen_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensThePreviousScreen_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Out 0.
        /// </summary>
        public static string SnippetsCollection_OUT0 {
            get {
                return ResourceManager.GetString("SnippetsCollection_OUT0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Out 1.
        /// </summary>
        public static string SnippetsCollection_OUT1_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_OUT1_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Out 1, Out 2.
        /// </summary>
        public static string SnippetsCollection_OUT2_1_2 {
            get {
                return ResourceManager.GetString("SnippetsCollection_OUT2_1_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Out 1, Out 2, Out 3.
        /// </summary>
        public static string SnippetsCollection_OUT3_1_2_3 {
            get {
                return ResourceManager.GetString("SnippetsCollection_OUT3_1_2_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Parameter data of the AzureEventHub datasource..
        /// </summary>
        public static string SnippetsCollection_ParameterDataOfTheAzureEventHubDatasource_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParameterDataOfTheAzureEventHubDatasource_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Parameter data of the dataflow..
        /// </summary>
        public static string SnippetsCollection_ParameterDataOfTheDataflow_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParameterDataOfTheDataflow_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Parameter data of the mail datasource..
        /// </summary>
        public static string SnippetsCollection_ParameterDataOfTheMailDatasource_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParameterDataOfTheMailDatasource_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Parameter data of the OPC UA datasource..
        /// </summary>
        public static string SnippetsCollection_ParameterDataOfTheOPCUADatasource_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParameterDataOfTheOPCUADatasource_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Parameter of Type {0}.
        /// </summary>
        public static string SnippetsCollection_ParameterOfType_0_ {
            get {
                // The text holds a {0} placeholder, so callers fill it with string.Format. For
                // example, string.Format(text, "Int32") gives "Parameter of Type Int32". A
                // translation that drops {0} loses the argument. One that adds {1} makes
                // string.Format throw a FormatException when only one argument is passed.
                return ResourceManager.GetString("SnippetsCollection_ParameterOfType_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ParseDate.
        /// </summary>
        public static string SnippetsCollection_ParseDate {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParseDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Parses a date from a text with the given pattern..
        /// </summary>
        public static string SnippetsCollection_ParsesADateFromATextWithTheGivenPattern_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParsesADateFromATextWithTheGivenPattern_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Obdenix Edge Name.
        /// </summary>
        public static string SnippetsCollection_ObdenixEdgeName {
            get {
                return ResourceManager.GetString("SnippetsCollection_ObdenixEdgeName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Obdenix Hub (Online).
        /// </summary>
        public static string SnippetsCollection_ObdenixHubOnline {
            get {
                return ResourceManager.GetString("SnippetsCollection_ObdenixHubOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ObdenixPackageSpecificPropertyValue.
        /// </summary>
        public static string SnippetsCollection_ObdenixPackageSpecificPropertyValue_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ObdenixPackageSpecificPropertyValue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Play {0}.
        /// </summary>
        public static string SnippetsCollection_Play_0_ {
            get {
                // The text contains {0} and is meant for string.Format. With "alarm.wav", it gives
                // "Play alarm.wav".
                return ResourceManager.GetString("SnippetsCollection_Play_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Play ({0}).
        /// </summary>
        public static string SnippetsCollection_Play_0__1 {
            get {
                // This variant wraps the placeholder in parentheses. For example, {0} = "beep"
                // gives "Play (beep)". It has its own key apart from SnippetsCollection_Play_0_.
                return ResourceManager.GetString("SnippetsCollection_Play_0__1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   PlayAudio.
        /// </summary>
        public static string SnippetsCollection_PlayAudio {
            get {
                return ResourceManager.GetString("SnippetsCollection_PlayAudio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Plays a Audio file from resources..
        /// </summary>
        public static string SnippetsCollection_PlayAudioFileFromResources_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_PlayAudioFileFromResources_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Popup.
        /// </summary>
        public static string SnippetsCollection_Popup {
            get {
                return ResourceManager.GetString("SnippetsCollection_Popup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Popup with custom answers.
        /// </summary>
        public static string SnippetsCollection_PopupWithCustomAnswers {
            get {
                return ResourceManager.GetString("SnippetsCollection_PopupWithCustomAnswers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Popus notifications .
        /// </summary>
        public static string SnippetsCollection_PopusNotifications {
            get {
                return ResourceManager.GetString("SnippetsCollection_PopusNotifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Port data.
        /// </summary>
        public static string SnippetsCollection_PortData {
            get {
                return ResourceManager.GetString("SnippetsCollection_PortData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Post.
        /// </summary>
        public static string SnippetsCollection_Post {
            get {
                return ResourceManager.GetString("SnippetsCollection_Post", resourceCulture);
            }
        }
        
        /// <summary>
        ///   PreviousItemExists.
        /// </summary>
        public static string SnippetsCollection_PreviousItemExists {
            get {
                return ResourceManager.GetString("SnippetsCollection_PreviousItemExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   SharePoint columns usually have an &apos;Item&apos; column. The previous index specifies the index of the item before this..
        /// </summary>
        public static string SnippetsCollection_PreviousItemExists_Description {
            get {
                return ResourceManager.GetString("SnippetsCollection_PreviousItemExists_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Printing.
        /// </summary>
        public static string SnippetsCollection_Printing {
            get {
                return ResourceManager.GetString("SnippetsCollection_Printing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Print screenshot.
        /// </summary>
        public static string SnippetsCollection_PrintScreenshot {
            get {
                return ResourceManager.GetString("SnippetsCollection_PrintScreenshot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   PrintScreenshotDesc.
        /// </summary>
        public static string SnippetsCollection_PrintScreenshotDesc {
            get {
                // The resource text equals the key's own name, so the displayed text is that
                // identifier until a translation replaces it.
                return ResourceManager.GetString("SnippetsCollection_PrintScreenshotDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Publishes a message on a topic to the broker associated with this connection..
        /// </summary>
        public static string SnippetsCollection_PublishAMessageOnATopicToTheBroker_AssociatedWithThisConnect {
            get {
                return ResourceManager.GetString("SnippetsCollection_PublishAMessageOnATopicToTheBroker_AssociatedWithThisConnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Publishes a retaining message on a topic to the broker associated with this connection..
        /// </summary>
        public static string SnippetsCollection_PublishARetainingMessageOnATopicToTheBroker_AssociatedWithTh {
            get {
                return ResourceManager.GetString("SnippetsCollection_PublishARetainingMessageOnATopicToTheBroker_AssociatedWithTh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   PublishRetain.
        /// </summary>
        public static string SnippetsCollection_PublishRetain {
            get {
                return ResourceManager.GetString("SnippetsCollection_PublishRetain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Publish to external systems.
        /// </summary>
        public static string SnippetsCollection_PublishToExternalSystem {
            get {
                // The singular and plural keys both read "Publish to external systems". They are
                // separate entries, so a change to one does not reach the other.
                return ResourceManager.GetString("SnippetsCollection_PublishToExternalSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Publish to external systems.
        /// </summary>
        public static string SnippetsCollection_PublishToExternalSystems {
            get {
                // This is the plural-named twin of SnippetsCollection_PublishToExternalSystem.
                return ResourceManager.GetString("SnippetsCollection_PublishToExternalSystems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Query list parameters.
        /// </summary>
        public static string SnippetsCollection_QueryListParameters {
            get {
                return ResourceManager.GetString("SnippetsCollection_QueryListParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   RaiseError.
        /// </summary>
        public static string SnippetsCollection_RaiseError {
            get {
                return ResourceManager.GetString("SnippetsCollection_RaiseError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   RandomDecimalNumber.
        /// </summary>
        public static string SnippetsCollection_RandomDecimalNumber {
            get {
                return ResourceManager.GetString("SnippetsCollection_RandomDecimalNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Read a tag value from a plc..
        /// </summary>
        public static string SnippetsCollection_ReadATagValueFromAPlc_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReadATagValueFromAPlc_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Read base64.
        /// </summary>
        public static string SnippetsCollection_ReadBase64 {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReadBase64", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Reads the content of the resource as a base64 string..
        /// </summary>
        public static string SnippetsCollection_ReadsTheContentOfTheResourceAsABase64String_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReadsTheContentOfTheResourceAsABase64String_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ReadTag.
        /// </summary>
        public static string SnippetsCollection_ReadTag {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReadTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Read the value for a node from the OPC-UA-Server..
        /// </summary>
        public static string SnippetsCollection_ReadTheValueForANodeFromTheOPCUAServer_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReadTheValueForANodeFromTheOPCUAServer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ReadVariable.
        /// </summary>
        public static string SnippetsCollection_ReadVariable {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReadVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Read variable value from the plc.
        /// </summary>
        public static string SnippetsCollection_ReadVariableValueFromThePlc {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReadVariableValueFromThePlc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recreate cloud connectioin id.
        /// </summary>
        public static string SnippetsCollection_RecreateCloudConnectioinId {
            get {
                return ResourceManager.GetString("SnippetsCollection_RecreateCloudConnectioinId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   When you create a Bridge to connect to the cloud, this connection gets an ID assigned. Enable this switch to generate a new ID. Use this e.g. for backups..
        /// </summary>
        public static string SnippetsCollection_RecreateCloudConnectioinIdTip {
            get {
                // The tooltip pairs with SnippetsCollection_RecreateCloudConnectioinId through the
                // "Tip" suffix, and the key copies the property's spelling.
                return ResourceManager.GetString("SnippetsCollection_RecreateCloudConnectioinIdTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Refreshes all condition instances of the subscription associated with this monitored object劉he InstanceList property..
        /// </summary>
        public static string SnippetsCollection_RefreshesAllConditionInstancesOfTheSubscriptionAssociatedWit {
            get {
                // The key ends in a cut-off word that matches the property name, so both must stay
                // identical for the lookup.
                return ResourceManager.GetString("SnippetsCollection_RefreshesAllConditionInstancesOfTheSubscriptionAssociatedWit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Refreshs the data..
        /// </summary>
        public static string SnippetsCollection_RefreshsTheData_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_RefreshsTheData_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Refreshes the data and awaits until it is loaded..
        /// </summary>
        public static string SnippetsCollection_RefreshsTheDataAndAwait_ {
            get {
                // Despite "Refreshs" in the key, this text reads "Refreshes". Only the key has to
                // match the resource name, so the text can be worded freely.
                return ResourceManager.GetString("SnippetsCollection_RefreshsTheDataAndAwait_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Reload.
        /// </summary>
        public static string SnippetsCollection_ReloadDesc {
            get {
                // The key ends in "Desc", yet its text is the single word "Reload". This is its
                // own entry apart from the ReloadFlow labels.
                return ResourceManager.GetString("SnippetsCollection_ReloadDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ReloadFlow.
        /// </summary>
        public static string SnippetsCollection_ReloadFlow {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReloadFlow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Reloads flows of the package explorer.
        /// </summary>
        public static string SnippetsCollection_ReloadFlowsOfThePackageExplorer {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReloadFlowsOfThePackageExplorer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ReloadReloadFlow.
        /// </summary>
        public static string SnippetsCollection_ReloadReloadFlow {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReloadReloadFlow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Reloads the list data..
        /// </summary>
        public static string SnippetsCollection_ReloadTheListData_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReloadTheListData_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Reloads the list data and awaits until it is loaded..
        /// </summary>
        public static string SnippetsCollection_ReloadTheListDataAndAwait_ {
            get {
                // This is the awaiting counterpart of SnippetsCollection_ReloadTheListData_. The
                // two are kept as separate keys so each tooltip can be worded on its own.
                return ResourceManager.GetString("SnippetsCollection_ReloadTheListDataAndAwait_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Remote endpoint.
        /// </summary>
        public static string SnippetsCollection_RemoteEndpoint {
            get {
                return ResourceManager.GetString("SnippetsCollection_RemoteEndpoint", resourceCulture);
            }
        }
    }
}
