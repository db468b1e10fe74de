namespace Obdenix {
    public partial class Resources_en_US {
        
        public static string SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_NameOfTheTimer_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_NameOfTheTimer_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_NameOfTheTimer_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_NameOfTheTimer_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Not {
            get {
                return ResourceManager.GetString("SnippetsCollection_Not", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Notification {
            get {
                return ResourceManager.GetString("SnippetsCollection_Notification", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OPCUA {
            get {
                return ResourceManager.GetString("SnippetsCollection_OPCUA", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OpensAODBCConnectio_n {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensAODBCConnectio_n", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OpensAOracleConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensAOracleConnection_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OpensASAPConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensASAPConnection_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OpensAScreenByTheTitleOfIt_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensAScreenByTheTitleOfIt_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OpensASQLConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensASQLConnection_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OpensTheNextScreen_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensTheNextScreen_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OpensThePreviousScreen_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_OpensThePreviousScreen_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OUT0 {
            get {
                return ResourceManager.GetString("SnippetsCollection_OUT0", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OUT1_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_OUT1_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OUT2_1_2 {
            get {
                return ResourceManager.GetString("SnippetsCollection_OUT2_1_2", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_OUT3_1_2_3 {
            get {
                return ResourceManager.GetString("SnippetsCollection_OUT3_1_2_3", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ParameterDataOfTheAzureEventHubDatasource_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParameterDataOfTheAzureEventHubDatasource_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ParameterDataOfTheDataflow_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParameterDataOfTheDataflow_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ParameterDataOfTheMailDatasource_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParameterDataOfTheMailDatasource_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ParameterDataOfTheOPCUADatasource_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParameterDataOfTheOPCUADatasource_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ParameterOfType_0_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParameterOfType_0_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ParseDate {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParseDate", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ParsesADateFromATextWithTheGivenPattern_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ParsesADateFromATextWithTheGivenPattern_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ObdenixEdgeName {
            get {
                return ResourceManager.GetString("SnippetsCollection_ObdenixEdgeName", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ObdenixPackageSpecificPropertyValue_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ObdenixPackageSpecificPropertyValue_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Play_0_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_Play_0_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Play_0__1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_Play_0__1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_PlayAudio {
            get {
                return ResourceManager.GetString("SnippetsCollection_PlayAudio", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_PlayAudioFileFromResources_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_PlayAudioFileFromResources_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Popup {
            get {
                return ResourceManager.GetString("SnippetsCollection_Popup", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_PopupWithCustomAnswers {
            get {
                return ResourceManager.GetString("SnippetsCollection_PopupWithCustomAnswers", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_PortData {
            get {
                return ResourceManager.GetString("SnippetsCollection_PortData", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Post {
            get {
                return ResourceManager.GetString("SnippetsCollection_Post", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Printing {
            get {
                return ResourceManager.GetString("SnippetsCollection_Printing", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_PublishAMessageOnATopicToTheBroker_AssociatedWithThisConnect {
            get {
                return ResourceManager.GetString("SnippetsCollection_PublishAMessageOnATopicToTheBroker_AssociatedWithThisConnect", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_PublishARetainingMessageOnATopicToTheBroker_AssociatedWithTh {
            get {
                return ResourceManager.GetString("SnippetsCollection_PublishARetainingMessageOnATopicToTheBroker_AssociatedWithTh", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_PublishRetain {
            get {
                return ResourceManager.GetString("SnippetsCollection_PublishRetain", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_PublishToExternalSystem {
            get {
                return ResourceManager.GetString("SnippetsCollection_PublishToExternalSystem", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_PublishToExternalSystems {
            get {
                return ResourceManager.GetString("SnippetsCollection_PublishToExternalSystems", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RandomDecimalNumber {
            get {
                return ResourceManager.GetString("SnippetsCollection_RandomDecimalNumber", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ReadATagValueFromAPlc_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReadATagValueFromAPlc_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ReadTag {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReadTag", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ReadTheValueForANodeFromTheOPCUAServer_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReadTheValueForANodeFromTheOPCUAServer_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RefreshesAllConditionInstancesOfTheSubscriptionAssociatedWit {
            get {
                return ResourceManager.GetString("SnippetsCollection_RefreshesAllConditionInstancesOfTheSubscriptionAssociatedWit", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RefreshsTheData_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_RefreshsTheData_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ReloadFlow {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReloadFlow", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ReloadFlowsOfThePackageExplorer {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReloadFlowsOfThePackageExplorer", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ReloadReloadFlow {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReloadReloadFlow", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ReloadTheListData_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReloadTheListData_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RemoveEntry {
            get {
                return ResourceManager.GetString("SnippetsCollection_RemoveEntry", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RemovesAllRowsOfTheList_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_RemovesAllRowsOfTheList_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RemovesARowOnTheDefinedIndex_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_RemovesARowOnTheDefinedIndex_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RemoveTheSubscriptionWithAGivenTitle_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_RemoveTheSubscriptionWithAGivenTitle_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RepeatNTimes {
            get {
                return ResourceManager.GetString("SnippetsCollection_RepeatNTimes", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ReplacesTextpartsWithOthers_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReplacesTextpartsWithOthers_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RESOURCES {
            get {
                return ResourceManager.GetString("SnippetsCollection_RESOURCES", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RestartsTheObdenixBoxWithAnOptionalDelay_Obdenix2Only_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_RestartsTheObdenixBoxWithAnOptionalDelay_Obdenix2Only_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ReturnsTrueWhenTheFirstTextStartsWithTheSecondOne_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ReturnsTrueWhenTheFirstTextStartsWithTheSecondOne_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Reverse {
            get {
                return ResourceManager.GetString("SnippetsCollection_Reverse", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Rockwell {
            get {
                return ResourceManager.GetString("SnippetsCollection_Rockwell", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RoundDown {
            get {
                return ResourceManager.GetString("SnippetsCollection_RoundDown", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RoundsANumberDownToALowerNumber_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_RoundsANumberDownToALowerNumber_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RoundsANumberToANumberWithNDecimals_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_RoundsANumberToANumberWithNDecimals_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RoundsANumberToTheNextFullNumber_2_37_2_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_RoundsANumberToTheNextFullNumber_2_37_2_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RoundWithDecimals {
            get {
                return ResourceManager.GetString("SnippetsCollection_RoundWithDecimals", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RowNumberOfTheCellTapped_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_RowNumberOfTheCellTapped_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RowNumberOfTheCellTapped_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_RowNumberOfTheCellTapped_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RunFunction {
            get {
                return ResourceManager.GetString("SnippetsCollection_RunFunction", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RunFunctionWithReturnValue {
            get {
                return ResourceManager.GetString("SnippetsCollection_RunFunctionWithReturnValue", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_RunSQLInsert {
            get {
                return ResourceManager.GetString("SnippetsCollection_RunSQLInsert", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SAPSelect {
            get {
                return ResourceManager.GetString("SnippetsCollection_SAPSelect", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SAVEDBLOCKS {
            get {
                return ResourceManager.GetString("SnippetsCollection_SAVEDBLOCKS", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Screen_0_AndItsControls {
            get {
                return ResourceManager.GetString("SnippetsCollection_Screen_0_AndItsControls", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SendAzureEventHubEvent {
            get {
                return ResourceManager.GetString("SnippetsCollection_SendAzureEventHubEvent", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SendAzureIoTHubEvent {
            get {
                return ResourceManager.GetString("SnippetsCollection_SendAzureIoTHubEvent", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SendProblem {
            get {
                return ResourceManager.GetString("SnippetsCollection_SendProblem", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SendsAnAlaramOfTypeInfoToTheObdenixHub {
            get {
                return ResourceManager.GetString("SnippetsCollection_SendsAnAlaramOfTypeInfoToTheObdenixHub", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SendsAnAlaramOfTypeProblemToTheObdenixHub {
            get {
                return ResourceManager.GetString("SnippetsCollection_SendsAnAlaramOfTypeProblemToTheObdenixHub", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SendsAnAlaramOfTypeWarningToTheObdenixHub {
            get {
                return ResourceManager.GetString("SnippetsCollection_SendsAnAlaramOfTypeWarningToTheObdenixHub", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SendWarning {
            get {
                return ResourceManager.GetString("SnippetsCollection_SendWarning", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetCellTextsToUpperLetters_1stRow_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetCellTextsToUpperLetters_1stRow_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetDatablock_Memory_Input_Output {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetDatablock_Memory_Input_Output", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetDataBlockVariable {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetDataBlockVariable", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetEntry {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetEntry", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetInputVariable {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetInputVariable", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetMemoryVariable {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetMemoryVariable", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetOutputPin {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetOutputPin", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetOutputPort {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetOutputPort", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetOutputVariable {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetOutputVariable", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetsALowercaseTextToAUppercaseText_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetsALowercaseTextToAUppercaseText_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetsAUppercaseTextToALowercaseText_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetsAUppercaseTextToALowercaseText_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetsTheTextOfAColumnForTheDefiniedIndex {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetsTheTextOfAColumnForTheDefiniedIndex", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetsTheTextOfAColumnOnADefiniedIndexToAValue_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetsTheTextOfAColumnOnADefiniedIndexToAValue_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetTimeserver {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetTimeserver", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SetTimeserverUrlAndTimezoneById {
            get {
                return ResourceManager.GetString("SnippetsCollection_SetTimeserverUrlAndTimezoneById", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SharedVariableLists {
            get {
                return ResourceManager.GetString("SnippetsCollection_SharedVariableLists", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SharedVariables {
            get {
                return ResourceManager.GetString("SnippetsCollection_SharedVariables", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowInfo {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowInfo", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowLoadingScreen {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowLoadingScreen", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowNextScreen {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowNextScreen", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowNotification_Error {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowNotification_Error", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowPopup {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowPopup", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowPopupWithCustomAnswers {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowPopupWithCustomAnswers", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowPreviousScreen {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowPreviousScreen", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowsADialogWithHeader_TextAndCustomAnswers_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowsADialogWithHeader_TextAndCustomAnswers_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowsAPopupErrorMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowsAPopupErrorMessage_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowsAPopupNotification_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowsAPopupNotification_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowsASimpleDialogWithHeaderAndText_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowsASimpleDialogWithHeaderAndText_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShowScreenByTitle {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShowScreenByTitle", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_ShutsDownTheObdenixBoxWithAnOptionalDelay_Obdenix2Only_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ShutsDownTheObdenixBoxWithAnOptionalDelay_Obdenix2Only_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SiemensS7 {
            get {
                return ResourceManager.GetString("SnippetsCollection_SiemensS7", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SortsTheTableAscendingByAColumn_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_SortsTheTableAscendingByAColumn_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SortsTheTableDescendingByAColumn_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_SortsTheTableDescendingByAColumn_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SQL {
            get {
                return ResourceManager.GetString("SnippetsCollection_SQL", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_StartLoadingScreen {
            get {
                return ResourceManager.GetString("SnippetsCollection_StartLoadingScreen", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Starts_EndsWith {
            get {
                return ResourceManager.GetString("SnippetsCollection_Starts_EndsWith", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_StartShowingALoadingScreen {
            get {
                return ResourceManager.GetString("SnippetsCollection_StartShowingALoadingScreen", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_StartsWith {
            get {
                return ResourceManager.GetString("SnippetsCollection_StartsWith", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_StopShowingALoadingScreen {
            get {
                return ResourceManager.GetString("SnippetsCollection_StopShowingALoadingScreen", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_StoredProcedure {
            get {
                return ResourceManager.GetString("SnippetsCollection_StoredProcedure", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SubjectOfTheLastMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_SubjectOfTheLastMessage_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SubscribesToAnOPCUANode_UsingTheSettingsOfThisDatasource_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_SubscribesToAnOPCUANode_UsingTheSettingsOfThisDatasource_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SubscribeToAMQTTBrokerWithAGivenTopicFilter_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_SubscribeToAMQTTBrokerWithAGivenTopicFilter_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SubscribeToNode {
            get {
                return ResourceManager.GetString("SnippetsCollection_SubscribeToNode", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SubscribeToTopic {
            get {
                return ResourceManager.GetString("SnippetsCollection_SubscribeToTopic", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_Subtract {
            get {
                return ResourceManager.GetString("SnippetsCollection_Subtract", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_SubtractsTheValueFromTheDataSourceValue_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_SubtractsTheValueFromTheDataSourceValue_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TerminateLoop {
            get {
                return ResourceManager.GetString("SnippetsCollection_TerminateLoop", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TextInputOfTheEdge {
            get {
                return ResourceManager.GetString("SnippetsCollection_TextInputOfTheEdge", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TextMultiline {
            get {
                return ResourceManager.GetString("SnippetsCollection_TextMultiline", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TextTypedUntilTheENTERKeyGotPressed_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TextTypedUntilTheENTERKeyGotPressed_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TextTypedUntilTheENTERKeyGotPressed_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_TextTypedUntilTheENTERKeyGotPressed_1", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheActiveIPAddress_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheActiveIPAddress_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheCountHowOftenThisScreenWasShown_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheCountHowOftenThisScreenWasShown_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheCountOfActivatedScreen_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheCountOfActivatedScreen_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheCountOfAllEdges_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheCountOfAllEdges_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheCurrentPayloadAsJson {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheCurrentPayloadAsJson", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheCurrentTime_DateTime_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheCurrentTime_DateTime_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheCurrentTimeUTC_DateTime_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheCurrentTimeUTC_DateTime_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheDurationOfTheCurrentShownScreen_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheDurationOfTheCurrentShownScreen_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheHostNameOfTheObdenixBox_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheHostNameOfTheObdenixBox_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheIndexOfTheCurrentRow_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheIndexOfTheCurrentRow_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheIndexOfTheCurrentShownScreen_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheIndexOfTheCurrentShownScreen_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheIPAddressOfTheEthernetConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheIPAddressOfTheEthernetConnection_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheIPAddressOfTheWiFiConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheIPAddressOfTheWiFiConnection_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheLastOccurredError_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheLastOccurredError_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheLocationToWhichTheListShouldBeExported {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheLocationToWhichTheListShouldBeExported", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheNameOfTheCurrentShownScreen_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNameOfTheCurrentShownScreen_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheNameOfTheObdenixEdgeBoxTriggering {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNameOfTheObdenixEdgeBoxTriggering", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheNewDatavaluesAssociatedWithThisRefreshedEvent_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewDatavaluesAssociatedWithThisRefreshedEvent_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheNewValueOfIN0_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfIN0_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheNewValueOfIN1_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfIN1_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheNewValueOfIN2_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfIN2_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        public static string SnippetsCollection_TheNewValueOfIN3_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfIN3_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
    }
}
