namespace Obdenix {
    public partial class Resources {

        public static string EditManifestDialog_ViewerModeMultiDescription {
            get {
                return ResourceManager.GetString("EditManifestDialog_ViewerModeMultiDescription", resourceCulture);
            }
        }

        public static string EditManifestDialog_ViewerModeSingleReject {
            get {
                return ResourceManager.GetString("EditManifestDialog_ViewerModeSingleReject", resourceCulture);
            }
        }

        public static string EditManifestDialog_ViewerModeSingleRejectDescription {
            get {
                return ResourceManager.GetString("EditManifestDialog_ViewerModeSingleRejectDescription", resourceCulture);
            }
        }

        public static string EditManifestDialog_ViewerModeSingleTakeover {
            get {
                return ResourceManager.GetString("EditManifestDialog_ViewerModeSingleTakeover", resourceCulture);
            }
        }

        public static string EditManifestDialog_ViewerModeSingleTakeoverDescription {
            get {
                return ResourceManager.GetString("EditManifestDialog_ViewerModeSingleTakeoverDescription", resourceCulture);
            }
        }

        public static string EditManifestDialogViewModel_DefineTitle_ {
            get {
                return ResourceManager.GetString("EditManifestDialogViewModel_DefineTitle_", resourceCulture);
            }
        }

        public static string EditManifestDialogViewModel_DefineVersion_ {
            get {
                return ResourceManager.GetString("EditManifestDialogViewModel_DefineVersion_", resourceCulture);
            }
        }

        public static string EditManifestDialogViewModel_InvalidVersion_ {
            get {
                return ResourceManager.GetString("EditManifestDialogViewModel_InvalidVersion_", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_AddCalendarData {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_AddCalendarData", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_CalendarGroup {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_CalendarGroup", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_ContentAsHTML {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_ContentAsHTML", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_DateFormat {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_DateFormat", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_DefaultCalendar {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_DefaultCalendar", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_EditCalendarData {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_EditCalendarData", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_From {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_From", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_Https_help_obdenix_com_data_sources_24_en_microsoft_calend {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_Https_help_obdenix_com_data_sources_24_en_microsoft_calend", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_InvalidDateOutputFormat_ {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_InvalidDateOutputFormat_", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_NoConnectionDefined {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_NoConnectionDefined", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_Please_Select_A_Calendar {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_Please_Select_A_Calendar", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_Please_Select_A_Calendar_Group {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_Please_Select_A_Calendar_Group", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_RetrieveSharedCalendars {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_RetrieveSharedCalendars", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_SpecificCalendar {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_SpecificCalendar", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_TheTimeIn_To_HasToBeAfterTheTimeIn_From_ {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_TheTimeIn_To_HasToBeAfterTheTimeIn_From_", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_To {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_To", resourceCulture);
            }
        }

        public static string EditMicrosoftGraphResourceDialog_EditOffice365Resource {
            get {
                return ResourceManager.GetString("EditMicrosoftGraphResourceDialog_EditOffice365Resource", resourceCulture);
            }
        }

        public static string EditMicrosoftOutlookDataDialog_AddOutlookData {
            get {
                return ResourceManager.GetString("EditMicrosoftOutlookDataDialog_AddOutlookData", resourceCulture);
            }
        }

        public static string EditMicrosoftOutlookDataDialog_EditOutlookData {
            get {
                return ResourceManager.GetString("EditMicrosoftOutlookDataDialog_EditOutlookData", resourceCulture);
            }
        }

        public static string EditMicrosoftOutlookDataDialog_Folder {
            get {
                return ResourceManager.GetString("EditMicrosoftOutlookDataDialog_Folder", resourceCulture);
            }
        }

        public static string EditMicrosoftOutlookDataDialog_Please_Select_A_Folder {
            get {
                return ResourceManager.GetString("EditMicrosoftOutlookDataDialog_Please_Select_A_Folder", resourceCulture);
            }
        }

        public static string EditMicrosoftOutlookDataDialog_RetrieveOutlookFolders {
            get {
                return ResourceManager.GetString("EditMicrosoftOutlookDataDialog_RetrieveOutlookFolders", resourceCulture);
            }
        }

        public static string EditMicrosoftOutlookDataDialog_SelectTimeframe {
            get {
                return ResourceManager.GetString("EditMicrosoftOutlookDataDialog_SelectTimeframe", resourceCulture);
            }
        }

        public static string EditMicrosoftSharepointDataDialog_AddSharepointData {
            get {
                return ResourceManager.GetString("EditMicrosoftSharepointDataDialog_AddSharepointData", resourceCulture);
            }
        }

        public static string EditMicrosoftSharepointDataDialog_EditSharepointData {
            get {
                return ResourceManager.GetString("EditMicrosoftSharepointDataDialog_EditSharepointData", resourceCulture);
            }
        }

        public static string EditMicrosoftSharepointDataDialog_Please_Select_A_Sharepoint_List {
            get {
                return ResourceManager.GetString("EditMicrosoftSharepointDataDialog_Please_Select_A_Sharepoint_List", resourceCulture);
            }
        }

        public static string EditMicrosoftSharepointDataDialog_Please_Select_A_Sharepoint_Site {
            get {
                return ResourceManager.GetString("EditMicrosoftSharepointDataDialog_Please_Select_A_Sharepoint_Site", resourceCulture);
            }
        }

        public static string EditMicrosoftSharepointDataDialog_RetrieveDataFrom {
            get {
                return ResourceManager.GetString("EditMicrosoftSharepointDataDialog_RetrieveDataFrom", resourceCulture);
            }
        }

        public static string EditMicrosoftSharepointDataDialog_RetrieveSharepointSites {
            get {
                return ResourceManager.GetString("EditMicrosoftSharepointDataDialog_RetrieveSharepointSites", resourceCulture);
            }
        }

        public static string EditMicrosoftSharepointDataDialog_ShowUserDisplayName {
            get {
                return ResourceManager.GetString("EditMicrosoftSharepointDataDialog_ShowUserDisplayName", resourceCulture);
            }
        }

        public static string EditMicrosoftSharepointDataDialog_TranslateLookup {
            get {
                return ResourceManager.GetString("EditMicrosoftSharepointDataDialog_TranslateLookup", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_AddTeamsData {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_AddTeamsData", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_All {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_All", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_Channel {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_Channel", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_ChannelMessages {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_ChannelMessages", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_EditTeamsData {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_EditTeamsData", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_MessageID {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_MessageID", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_Please_Select_A_Channel {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_Please_Select_A_Channel", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_Please_Select_A_Team {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_Please_Select_A_Team", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_Replies {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_Replies", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_RetrieveMessagesFrom {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_RetrieveMessagesFrom", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_RetrieveReplies {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_RetrieveReplies", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_RetrieveTeamsData {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_RetrieveTeamsData", resourceCulture);
            }
        }

        public static string EditMicrosoftTeamsDataDialog_Team {
            get {
                return ResourceManager.GetString("EditMicrosoftTeamsDataDialog_Team", resourceCulture);
            }
        }

        public static string EditMicrosoftToDoDataDialog_AddToDoData {
            get {
                return ResourceManager.GetString("EditMicrosoftToDoDataDialog_AddToDoData", resourceCulture);
            }
        }

        public static string EditMicrosoftToDoDataDialog_EditToDoData {
            get {
                return ResourceManager.GetString("EditMicrosoftToDoDataDialog_EditToDoData", resourceCulture);
            }
        }

        public static string EditMicrosoftToDoDataDialog_Please_Select_A_To_Do_Task_List {
            get {
                return ResourceManager.GetString("EditMicrosoftToDoDataDialog_Please_Select_A_To_Do_Task_List", resourceCulture);
            }
        }

        public static string EditMicrosoftToDoDataDialog_RetrieveToDoTasks {
            get {
                return ResourceManager.GetString("EditMicrosoftToDoDataDialog_RetrieveToDoTasks", resourceCulture);
            }
        }

        public static string EditMicrosoftToDoDataDialog_Task {
            get {
                return ResourceManager.GetString("EditMicrosoftToDoDataDialog_Task", resourceCulture);
            }
        }

        public static string EditMicrosoftToDoDataDialog_Task_List {
            get {
                return ResourceManager.GetString("EditMicrosoftToDoDataDialog_Task_List", resourceCulture);
            }
        }

        public static string EditMitsubishiDataDialog_AddAtLeastOneVariable {
            get {
                return ResourceManager.GetString("EditMitsubishiDataDialog_AddAtLeastOneVariable", resourceCulture);
            }
        }

        public static string EditMitsubishiDataDialog_AVariableWithThisAddressDoesAlreadyExist {
            get {
                return ResourceManager.GetString("EditMitsubishiDataDialog_AVariableWithThisAddressDoesAlreadyExist", resourceCulture);
            }
        }

        public static string EditMitsubishiDataDialog_AVariableWithThisNameExistsAlready {
            get {
                return ResourceManager.GetString("EditMitsubishiDataDialog_AVariableWithThisNameExistsAlready", resourceCulture);
            }
        }

        public static string EditMitsubishiDataDialog_IpAddressInvalid {
            get {
                return ResourceManager.GetString("EditMitsubishiDataDialog_IpAddressInvalid", resourceCulture);
            }
        }

        public static string EditMitsubishiDataDialog_PleaseSpecifyAnIPAddress {
            get {
                return ResourceManager.GetString("EditMitsubishiDataDialog_PleaseSpecifyAnIPAddress", resourceCulture);
            }
        }

        public static string EditMitsubishiDataDialog_PleaseSpecifyAnValidPort {
            get {
                return ResourceManager.GetString("EditMitsubishiDataDialog_PleaseSpecifyAnValidPort", resourceCulture);
            }
        }

        public static string EditMitsubishiDataDialog_VariableAddressMustBeAPositiveInteger {
            get {
                return ResourceManager.GetString("EditMitsubishiDataDialog_VariableAddressMustBeAPositiveInteger", resourceCulture);
            }
        }

        public static string EditMitsubishiDataDialog_VariableNameMustBeginWithALetter {
            get {
                return ResourceManager.GetString("EditMitsubishiDataDialog_VariableNameMustBeginWithALetter", resourceCulture);
            }
        }

        public static string EditMitsubishiDataDialog_VariableNameMustNotBeEmpty {
            get {
                return ResourceManager.GetString("EditMitsubishiDataDialog_VariableNameMustNotBeEmpty", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_ByteOrder {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_ByteOrder", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_DataFormat {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_DataFormat", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_DescribesInWhichOrderTheReadDataPointsAreInterpreted_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_DescribesInWhichOrderTheReadDataPointsAreInterpreted_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_DescribesTheDataFormatInWhichTheValuesAreToBeRead_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_DescribesTheDataFormatInWhichTheValuesAreToBeRead_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_EditModbusData {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_EditModbusData", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_FunctionCode {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_FunctionCode", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_HostnameOrIPAddressOfTheModbusServer_master_WhichHoldsTheDat {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_HostnameOrIPAddressOfTheModbusServer_master_WhichHoldsTheDat", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_InternalError_CouldNotSaveByteOrder_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveByteOrder_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_InternalError_CouldNotSavePort_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSavePort_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_InternalError_CouldNotSaveStartAddress_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveStartAddress_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_InternalError_CouldNotSaveTheNumberOfDatapoints_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveTheNumberOfDatapoints_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_InternalError_CouldNotSaveUnitID_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveUnitID_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_LoadingModbusData_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_LoadingModbusData_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_NumberOfDatapoints {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_NumberOfDatapoints", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_PLACEHOLDER {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_PLACEHOLDER", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_Server_Slave_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_Server_Slave_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_ShouldTheReadValuesBeInterpretedWithASign_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_ShouldTheReadValuesBeInterpretedWithASign_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_Signed {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_Signed", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_SpecifiesTheFunctionWhichShouldBeExecuted_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_SpecifiesTheFunctionWhichShouldBeExecuted_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_StartAddress {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_StartAddress", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_The_UnitID_SpecifiedInTheModbusProtocol_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_The_UnitID_SpecifiedInTheModbusProtocol_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_TheMemoryAddressAtWhichTheOperationIsToBeStarted_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_TheMemoryAddressAtWhichTheOperationIsToBeStarted_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_TheNumberOfDataPointsToBeProcessed_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_TheNumberOfDataPointsToBeProcessed_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_ThePortWhichIsUsedToAccessModbusOnTheServer_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_ThePortWhichIsUsedToAccessModbusOnTheServer_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_AddMQTTData {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_AddMQTTData", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_AddSubscription_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_AddSubscription_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_CleanSession {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_CleanSession", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_ComboboxItemDoesNotMatchType_0_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_ComboboxItemDoesNotMatchType_0_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_CouldNotConnectToBrokerOn_0_1_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_CouldNotConnectToBrokerOn_0_1_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_Datapath {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_Datapath", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_DefinesTheMQTTKeepAliveInSeconds_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_DefinesTheMQTTKeepAliveInSeconds_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_EditMQTTData {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_EditMQTTData", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_EnableThisToSpecifyADatapathForEachSubscription_AnEmptyDatap {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_EnableThisToSpecifyADatapathForEachSubscription_AnEmptyDatap", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_Https_help_obdenix_com_data_sources_18_en_mqtt_broker_html {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_Https_help_obdenix_com_data_sources_18_en_mqtt_broker_html", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_IfEnabled_TheConnectionIsEncryptedWithTLS_TheBrokerHasToSupp {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_IfEnabled_TheConnectionIsEncryptedWithTLS_TheBrokerHasToSupp", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_InternalError_CouldNotFindAVisibleColumnToOpenEditmode_Colum {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_InternalError_CouldNotFindAVisibleColumnToOpenEditmode_Colum", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_MQTTBroker {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_MQTTBroker", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_MQTTBrokerPort {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_MQTTBrokerPort", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_QualityOfService {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_QualityOfService", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_SelectInWhichWayTheMessagesAreShowed_OneRowWhichShowsTheLate {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_SelectInWhichWayTheMessagesAreShowed_OneRowWhichShowsTheLate", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_SelectYourRequiredAuthenticationType_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_SelectYourRequiredAuthenticationType_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_SpecifyADatapath_XPathOrJSONPath_ForTheIncomingMQTTDataToSel {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_SpecifyADatapath_XPathOrJSONPath_ForTheIncomingMQTTDataToSel", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_StartWithACleanSessionIfTheCurrentSessionGetsInterrupted_Not {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_StartWithACleanSessionIfTheCurrentSessionGetsInterrupted_Not", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_SubscriptionTitleMustBeUnique_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_SubscriptionTitleMustBeUnique_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TheClientIdForTheMqttConnection_TakeCareToNotUseTheSameClien {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TheClientIdForTheMqttConnection_TakeCareToNotUseTheSameClien", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TheHostnameOfTheServer_IfYouDoNotKnowThis_PleaseContactYourN {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TheHostnameOfTheServer_IfYouDoNotKnowThis_PleaseContactYourN", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TheInsertedValueForKeepAliveIsNotValid_HasToBeANumberGreater {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TheInsertedValueForKeepAliveIsNotValid_HasToBeANumberGreater", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TheMaximumAmountOfRowsWhichAreSavedInTheDatasource_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TheMaximumAmountOfRowsWhichAreSavedInTheDatasource_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_ThePortWhichIsUsedToConnectToTheServer_IfYouDoNotKnowThis_Pl {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_ThePortWhichIsUsedToConnectToTheServer_IfYouDoNotKnowThis_Pl", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TheTitlesOfAllSubscribedTopicFilters_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TheTitlesOfAllSubscribedTopicFilters_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_ThisColumnContainsAllSubscribedMQTTTopicFilters_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_ThisColumnContainsAllSubscribedMQTTTopicFilters_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_ThisColumnContainsTheQualityOfServiceForEachSubscription_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_ThisColumnContainsTheQualityOfServiceForEachSubscription_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TopicFilter {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TopicFilter", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_UpdateCertificate {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_UpdateCertificate", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_UseDatapaths {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_UseDatapaths", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_UseTLS {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_UseTLS", resourceCulture);
            }
        }

        public static string EditNetworkFilesDataDialog_DomainAndUsernameWithAccessRightsToTheFolder {
            get {
                return ResourceManager.GetString("EditNetworkFilesDataDialog_DomainAndUsernameWithAccessRightsToTheFolder", resourceCulture);
            }
        }

        public static string EditNetworkFilesDataDialog_EditNetworkShareFiles {
            get {
                return ResourceManager.GetString("EditNetworkFilesDataDialog_EditNetworkShareFiles", resourceCulture);
            }
        }

        public static string EditNetworkFilesDataDialog_FolderPath {
            get {
                return ResourceManager.GetString("EditNetworkFilesDataDialog_FolderPath", resourceCulture);
            }
        }

        public static string EditNetworkFilesDataDialog_FolderPathTip {
            get {
                return ResourceManager.GetString("EditNetworkFilesDataDialog_FolderPathTip", resourceCulture);
            }
        }

        public static string EditNetworkFilesDataDialog_IncludeFolders {
            get {
                return ResourceManager.GetString("EditNetworkFilesDataDialog_IncludeFolders", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_AccessTokenURL {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_AccessTokenURL", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_AccessType_ifRequired_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_AccessType_ifRequired_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_AdditionalParameterRequiredForExampleByTheGoogleCloudPlatfor {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_AdditionalParameterRequiredForExampleByTheGoogleCloudPlatfor", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_AuthorisationURL {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_AuthorisationURL", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_CallbackURL {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_CallbackURL", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_ClientSecret {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_ClientSecret", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_CollectionOfPredefinedURLsForSpecificSources_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_CollectionOfPredefinedURLsForSpecificSources_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_EmailMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_EmailMustNotBeEmpty_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_GrantType {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_GrantType", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_PasswordMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_PasswordMustNotBeEmpty_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_Presets {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_Presets", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_RequestingAnAuthorizationTokenWasNotPossible_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_RequestingAnAuthorizationTokenWasNotPossible_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_RequestToken {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_RequestToken", resourceCulture);
            }
        }
    }
}
