namespace Obdenix {
    public partial class Resources {
        
        public static string EditSfChartThresholdValuesDialog_AddThresholdValue {
            get {
                return ResourceManager.GetString("EditSfChartThresholdValuesDialog_AddThresholdValue", resourceCulture);
            }
        }
        
        public static string EditSfChartThresholdValuesDialog_EditThresholdValues {
            get {
                return ResourceManager.GetString("EditSfChartThresholdValuesDialog_EditThresholdValues", resourceCulture);
            }
        }
        
        public static string EditSfChartThresholdValuesDialog_EmptyState_Text {
            get {
                return ResourceManager.GetString("EditSfChartThresholdValuesDialog_EmptyState_Text", resourceCulture);
            }
        }
        
        public static string EditSfChartThresholdValuesDialog_MaximumValue {
            get {
                return ResourceManager.GetString("EditSfChartThresholdValuesDialog_MaximumValue", resourceCulture);
            }
        }
        
        public static string EditSfChartThresholdValuesDialog_ThresholdValue {
            get {
                return ResourceManager.GetString("EditSfChartThresholdValuesDialog_ThresholdValue", resourceCulture);
            }
        }
        
        public static string EditSfChartThresholdValuesDialog_ThresholdValues {
            get {
                return ResourceManager.GetString("EditSfChartThresholdValuesDialog_ThresholdValues", resourceCulture);
            }
        }
        
        public static string EditSfChartThresholdValuesDialog_Value {
            get {
                return ResourceManager.GetString("EditSfChartThresholdValuesDialog_Value", resourceCulture);
            }
        }
        
        public static string EditSfChartTrendLinesDialog_AddTrendline {
            get {
                return ResourceManager.GetString("EditSfChartTrendLinesDialog_AddTrendline", resourceCulture);
            }
        }
        
        public static string EditSfChartTrendLinesDialog_EditChartTrendlines {
            get {
                return ResourceManager.GetString("EditSfChartTrendLinesDialog_EditChartTrendlines", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_AddSharepointListData {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_AddSharepointListData", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_Couldn_tEstablishConnectionToSharepoint_PleaseCheckYourEnter {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_Couldn_tEstablishConnectionToSharepoint_PleaseCheckYourEnter", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_E_Mail {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_E_Mail", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_EditSharepointList {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_EditSharepointList", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_Https_help_obdenix_com_data_sources_en_sharepointlist_html {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_Https_help_obdenix_com_data_sources_en_sharepointlist_html", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_LoadingSharepointListData_ {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_LoadingSharepointListData_", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_PleaseEnterALinkToYourSharepointSite_ {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_PleaseEnterALinkToYourSharepointSite_", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_PleaseEnterTheEmailAddressOfYourSharepointAccount_ {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_PleaseEnterTheEmailAddressOfYourSharepointAccount_", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_PleaseEnterTheNameOfYourSharepointList_ {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_PleaseEnterTheNameOfYourSharepointList_", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_PleaseEnterThePasswordOfYourSharepointAccount_ {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_PleaseEnterThePasswordOfYourSharepointAccount_", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_SharepointInstallation {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_SharepointInstallation", resourceCulture);
            }
        }
        
        public static string EditSharepointListDataDialog_SharepointSite_Collection_ {
            get {
                return ResourceManager.GetString("EditSharepointListDataDialog_SharepointSite_Collection_", resourceCulture);
            }
        }
        
        public static string EditSimulatedEdgeDialog_EditSimulatedEdge {
            get {
                return ResourceManager.GetString("EditSimulatedEdgeDialog_EditSimulatedEdge", resourceCulture);
            }
        }
        
        public static string EditSimulatedEdgeDialog_IpAddress {
            get {
                return ResourceManager.GetString("EditSimulatedEdgeDialog_IpAddress", resourceCulture);
            }
        }
        
        public static string EditSimulatedEdgeDialog_IpAddressMustBeSet {
            get {
                return ResourceManager.GetString("EditSimulatedEdgeDialog_IpAddressMustBeSet", resourceCulture);
            }
        }
        
        public static string EditSimulatedEdgeDialog_Port {
            get {
                return ResourceManager.GetString("EditSimulatedEdgeDialog_Port", resourceCulture);
            }
        }
        
        public static string EditSimulatedEdgeDialog_PortMustBeANumberBetween0And65535 {
            get {
                return ResourceManager.GetString("EditSimulatedEdgeDialog_PortMustBeANumberBetween0And65535", resourceCulture);
            }
        }
        
        public static string EditSimulatedEdgeDialog_PortMustBeSet {
            get {
                return ResourceManager.GetString("EditSimulatedEdgeDialog_PortMustBeSet", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_ConnectedObdenixHubVariable {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_ConnectedObdenixHubVariable", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_Https_help_obdenix_com_scripting_en_variables_html {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_Https_help_obdenix_com_scripting_en_variables_html", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_HubMQTTTopic {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_HubMQTTTopic", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_LoadingHubVariables {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_LoadingHubVariables", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_LocalMQTTTopic {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_LocalMQTTTopic", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_NotAccessible {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_NotAccessible", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_OnlyObdenixHubVariablesWithSameDatatyleCanBeSelected {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_OnlyObdenixHubVariablesWithSameDatatyleCanBeSelected", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_ObdenixHubNotSpecified {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_ObdenixHubNotSpecified", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_Properties {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_Properties", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_ReadOnly {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_ReadOnly", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_ReadWrite {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_ReadWrite", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_SaveChanges {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_SaveChanges", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_SetValueOnUpload {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_SetValueOnUpload", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_ShareVariableViaObdenixHub {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_ShareVariableViaObdenixHub", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_ShareWithObdenixHub {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_ShareWithObdenixHub", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_ShareWithObdenixLocalMqtt {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_ShareWithObdenixLocalMqtt", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_TheDefaultValueDoesMeetTheConstraint {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_TheDefaultValueDoesMeetTheConstraint", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_TheObdenixAPIProvidesThePossibilityToReadAndWriteTheVariab {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_TheObdenixAPIProvidesThePossibilityToReadAndWriteTheVariab", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_TheRegexIsRequired {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_TheRegexIsRequired", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_TheValueForTheScalarObjectIsNotOfTypeDouble_ {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_TheValueForTheScalarObjectIsNotOfTypeDouble_", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_UnknownDataTypeFound_0_ {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_UnknownDataTypeFound_0_", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_UseTheObdenixHubToExchangeTheVariableValueBetweenSystemsAn {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_UseTheObdenixHubToExchangeTheVariableValueBetweenSystemsAn", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_UseTheObdenixLocalMqttToExchangeTheVariableValueBetweenSystems {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_UseTheObdenixLocalMqttToExchangeTheVariableValueBetweenSystems", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_ValueDoesNotMeetConstraintWarning {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_ValueDoesNotMeetConstraintWarning", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_Variable {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_Variable", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_YouNeedToDefineAValueForTheHubMqttTopic {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_YouNeedToDefineAValueForTheHubMqttTopic", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_YouNeedToDefineAValueForTheLocalMqttTopic {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_YouNeedToDefineAValueForTheLocalMqttTopic", resourceCulture);
            }
        }
        
        public static string EditSingleVariableDialog_YouNeedToDefineAValueForTheScalarDataType_ {
            get {
                return ResourceManager.GetString("EditSingleVariableDialog_YouNeedToDefineAValueForTheScalarDataType_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_InvalidReloadIntervalValueForTheSlackListDataType_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_InvalidReloadIntervalValueForTheSlackListDataType_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_InvalidTokenForTheSlackDataSource_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_InvalidTokenForTheSlackDataSource_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_InvalidValueForMax_RetrievableRowsInTheSlackListDataType_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_InvalidValueForMax_RetrievableRowsInTheSlackListDataType_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_NoChannelsCouldBeFound_TheTokenMayBeInvalid_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_NoChannelsCouldBeFound_TheTokenMayBeInvalid_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_NoDataReceived_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_NoDataReceived_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_ProvideAWebHookUrlOrDisableTheWebHookCommunication_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_ProvideAWebHookUrlOrDisableTheWebHookCommunication_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_TheExistingColumnsWillBeOverwritten_AreYouSure_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_TheExistingColumnsWillBeOverwritten_AreYouSure_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_TheObjectNameIsAlreadyDefined_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_TheObjectNameIsAlreadyDefined_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_TheProvidedTokenIsInvalid_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_TheProvidedTokenIsInvalid_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_ThereIsNoChannelSelected_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_ThereIsNoChannelSelected_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_TokenForWorkspaceAccessIsMissing_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_TokenForWorkspaceAccessIsMissing_", resourceCulture);
            }
        }
        
        public static string EditSlackDataDialog_TokenToAccessTheSlackInterfaceIsMissing_ {
            get {
                return ResourceManager.GetString("EditSlackDataDialog_TokenToAccessTheSlackInterfaceIsMissing_", resourceCulture);
            }
        }
        
        public static string EditSqlServerConnectionInfo_NoSQLServerConnectionCouldBeFound_ {
            get {
                return ResourceManager.GetString("EditSqlServerConnectionInfo_NoSQLServerConnectionCouldBeFound_", resourceCulture);
            }
        }
        
        public static string EditSqlServerNativeDataDialog_AddSQLServerData {
            get {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_AddSQLServerData", resourceCulture);
            }
        }
        
        public static string EditSqlServerNativeDataDialog_CheckingConnection_ {
            get {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_CheckingConnection_", resourceCulture);
            }
        }
        
        public static string EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_ {
            get {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_", resourceCulture);
            }
        }
        
        public static string EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_HostNotReachable_ {
            get {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_HostNotReachable_", resourceCulture);
            }
        }
        
        public static string EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_TheCredentialsAreInvalid_ {
            get {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_TheCredentialsAreInvalid_", resourceCulture);
            }
        }
        
        public static string EditSqlServerNativeDataDialog_ConnectionOK {
            get {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_ConnectionOK", resourceCulture);
            }
        }
        
        public static string EditSqlServerNativeDataDialog_EditSQLServerData {
            get {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_EditSQLServerData", resourceCulture);
            }
        }
        
        public static string EditSqlServerNativeDataDialog_Host {
            get {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_Host", resourceCulture);
            }
        }
        
        public static string EditSqlServerNativeDataDialog_Https_help_obdenix_com_data_sources_12_5_en_ms_sql_server_ {
            get {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_Https_help_obdenix_com_data_sources_12_5_en_ms_sql_server_", resourceCulture);
            }
        }
        
        public static string EditSqlServerNativeDataDialog_LocalhostWillNotBeAvailableOnceYouRunYourObdenixPackageInR {
            get {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_LocalhostWillNotBeAvailableOnceYouRunYourObdenixPackageInR", resourceCulture);
            }
        }
        
        public static string EditSqlServerNativeDataDialog_PleaseProvideAnInitialCatalogName_ {
            get {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_PleaseProvideAnInitialCatalogName_", resourceCulture);
            }
        }
        
        public static string EditTemplateDialog_DoYouWantToOverrideTheCurrentlyDefinedTemplateWithTheNewTemp {
            get {
                return ResourceManager.GetString("EditTemplateDialog_DoYouWantToOverrideTheCurrentlyDefinedTemplateWithTheNewTemp", resourceCulture);
            }
        }
        
        public static string EditTemplateDialog_EditTemplate {
            get {
                return ResourceManager.GetString("EditTemplateDialog_EditTemplate", resourceCulture);
            }
        }
        
        public static string EditTemplateDialog_Temprature {
            get {
                return ResourceManager.GetString("EditTemplateDialog_Temprature", resourceCulture);
            }
        }
        
        public static string EditTemplateDialog_TheTemplateSizeIsTooSmallToCreateThePredefinedTemplate {
            get {
                return ResourceManager.GetString("EditTemplateDialog_TheTemplateSizeIsTooSmallToCreateThePredefinedTemplate", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_AddOrSubtractTime {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_AddOrSubtractTime", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_AddTimeData {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_AddTimeData", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_Days {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_Days", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_EditTimeData {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_EditTimeData", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_FormatIsNotValid_ {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_FormatIsNotValid_", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_Hours {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_Hours", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_Https_help_obdenix_com_data_sources_02_en_date_and_time_ht {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_Https_help_obdenix_com_data_sources_02_en_date_and_time_ht", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_Minutes {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_Minutes", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_Months {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_Months", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_Seconds {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_Seconds", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_SpecifyFormat {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_SpecifyFormat", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_UseNegativeValuesToSubstractTime_ {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_UseNegativeValuesToSubstractTime_", resourceCulture);
            }
        }
        
        public static string EditTimeDataDialog_Years {
            get {
                return ResourceManager.GetString("EditTimeDataDialog_Years", resourceCulture);
            }
        }
        
        public static string EditTimerScriptScheduleSettingsDialog_PleaseAddAtLeastOneReloadTime_ {
            get {
                return ResourceManager.GetString("EditTimerScriptScheduleSettingsDialog_PleaseAddAtLeastOneReloadTime_", resourceCulture);
            }
        }
        
        public static string EditTimerScriptScheduleSettingsDialog_PleaseSelectAtLeastOneWeekday_ {
            get {
                return ResourceManager.GetString("EditTimerScriptScheduleSettingsDialog_PleaseSelectAtLeastOneWeekday_", resourceCulture);
            }
        }
        
        public static string EditTimersDialog_EditTimers {
            get {
                return ResourceManager.GetString("EditTimersDialog_EditTimers", resourceCulture);
            }
        }
        
        public static string EditTimersDialog_Timers {
            get {
                return ResourceManager.GetString("EditTimersDialog_Timers", resourceCulture);
            }
        }
        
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
        
        public static string EditTwitterDataDialog_ByUserName_e_g_Qualalin_ {
            get {
                return ResourceManager.GetString("EditTwitterDataDialog_ByUserName_e_g_Qualalin_", resourceCulture);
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
        
        public static string EditWithAI_CancelEdit {
            get {
                return ResourceManager.GetString("EditWithAI_CancelEdit", resourceCulture);
            }
        }
        
        public static string EditWithAI_Compiling {
            get {
                return ResourceManager.GetString("EditWithAI_Compiling", resourceCulture);
            }
        }
        
        public static string EditWithAI_ConfirmEdit {
            get {
                return ResourceManager.GetString("EditWithAI_ConfirmEdit", resourceCulture);
            }
        }
        
        public static string EditWithAI_CouldNotReadProject {
            get {
                return ResourceManager.GetString("EditWithAI_CouldNotReadProject", resourceCulture);
            }
        }
        
        public static string EditWithAI_Done {
            get {
                return ResourceManager.GetString("EditWithAI_Done", resourceCulture);
            }
        }
        
        public static string EditWithAI_FixingCompilerErrors {
            get {
                return ResourceManager.GetString("EditWithAI_FixingCompilerErrors", resourceCulture);
            }
        }
        
        public static string EditWithAI_FixLoopExhaustedFooter {
            get {
                return ResourceManager.GetString("EditWithAI_FixLoopExhaustedFooter", resourceCulture);
            }
        }
        
        public static string EditWithAI_FixLoopExhaustedHeader {
            get {
                return ResourceManager.GetString("EditWithAI_FixLoopExhaustedHeader", resourceCulture);
            }
        }
        
        public static string EditWithAI_FixLoopExhaustedTruncated {
            get {
                return ResourceManager.GetString("EditWithAI_FixLoopExhaustedTruncated", resourceCulture);
            }
        }
        
        public static string EditWithAI_InitConfirm {
            get {
                return ResourceManager.GetString("EditWithAI_InitConfirm", resourceCulture);
            }
        }
        
        public static string EditWithAI_InitDone {
            get {
                return ResourceManager.GetString("EditWithAI_InitDone", resourceCulture);
            }
        }
        
        public static string EditWithAI_Initializing {
            get {
                return ResourceManager.GetString("EditWithAI_Initializing", resourceCulture);
            }
        }
        
        public static string EditWithAI_InitQuestion {
            get {
                return ResourceManager.GetString("EditWithAI_InitQuestion", resourceCulture);
            }
        }
        
        public static string EditWithAI_InitSkip {
            get {
                return ResourceManager.GetString("EditWithAI_InitSkip", resourceCulture);
            }
        }
        
        public static string EditWithAI_NoProject {
            get {
                return ResourceManager.GetString("EditWithAI_NoProject", resourceCulture);
            }
        }
        
        public static string EditWithAI_Thinking {
            get {
                return ResourceManager.GetString("EditWithAI_Thinking", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Apply {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Apply", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Applying {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Applying", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Example1 {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Example1", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Example2 {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Example2", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Example3 {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Example3", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Example4 {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Example4", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Example5 {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Example5", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Example6 {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Example6", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Example7 {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Example7", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Example8 {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Example8", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Heading {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Heading", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_PromptLabel {
            get {
                return ResourceManager.GetString("EditWithAIDialog_PromptLabel", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_PromptWatermark {
            get {
                return ResourceManager.GetString("EditWithAIDialog_PromptWatermark", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_ShowNextExample {
            get {
                return ResourceManager.GetString("EditWithAIDialog_ShowNextExample", resourceCulture);
            }
        }
        
        public static string EditWithAIDialog_Title {
            get {
                return ResourceManager.GetString("EditWithAIDialog_Title", resourceCulture);
            }
        }
        
        public static string EditXmlDataDialog_AddXMLData {
            get {
                return ResourceManager.GetString("EditXmlDataDialog_AddXMLData", resourceCulture);
            }
        }
    }
}
