namespace Obdenix {
    public partial class Resources_en_US {
        
        public static string EditOpcUASubscriptionSettingsDialog_PublishingInterval_ms_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_PublishingInterval_ms_", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionSettingsDialog_TheKeepAliveValueMustBeAPositiveInteger_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_TheKeepAliveValueMustBeAPositiveInteger_", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionSettingsDialog_TheLifetimeCountMustBeAPositiveInteger_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_TheLifetimeCountMustBeAPositiveInteger_", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionSettingsDialog_TheMaxNotificationsCountMustBeAPositiveInteger_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_TheMaxNotificationsCountMustBeAPositiveInteger_", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionSettingsDialog_ThePriorityBeAPositiveInteger_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_ThePriorityBeAPositiveInteger_", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionSettingsDialog_ThePublishingIntervalMustBeAPositiveInteger_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_ThePublishingIntervalMustBeAPositiveInteger_", resourceCulture);
            }
        }
        
        public static string EditOracleConnectionInfo_Hostname_IP {
            get {
                return ResourceManager.GetString("EditOracleConnectionInfo_Hostname_IP", resourceCulture);
            }
        }
        
        public static string EditOracleConnectionInfo_NoOracleConnectionCouldBeFound_ {
            get {
                return ResourceManager.GetString("EditOracleConnectionInfo_NoOracleConnectionCouldBeFound_", resourceCulture);
            }
        }
        
        public static string EditOracleDataDialog_AddOracleData {
            get {
                return ResourceManager.GetString("EditOracleDataDialog_AddOracleData", resourceCulture);
            }
        }
        
        public static string EditOracleDataDialog_CustomConnectionString {
            get {
                return ResourceManager.GetString("EditOracleDataDialog_CustomConnectionString", resourceCulture);
            }
        }
        
        public static string EditOracleDataDialog_EditOracleData {
            get {
                return ResourceManager.GetString("EditOracleDataDialog_EditOracleData", resourceCulture);
            }
        }
        
        public static string EditorLogicSection_ControlName_0_IsAlreadyInUse {
            get {
                return ResourceManager.GetString("EditorLogicSection_ControlName_0_IsAlreadyInUse", resourceCulture);
            }
        }
        
        public static string EditorLogicSection_ControlName_0_IsNotAValidName {
            get {
                return ResourceManager.GetString("EditorLogicSection_ControlName_0_IsNotAValidName", resourceCulture);
            }
        }
        
        public static string EditorLogicSection_ControlName_0_IsStillInUse {
            get {
                return ResourceManager.GetString("EditorLogicSection_ControlName_0_IsStillInUse", resourceCulture);
            }
        }
        
        public static string EditorLogicSection_ControlName_Confirmation {
            get {
                return ResourceManager.GetString("EditorLogicSection_ControlName_Confirmation", resourceCulture);
            }
        }
        
        public static string EditObdenixDataDialog_DataSources {
            get {
                return ResourceManager.GetString("EditObdenixDataDialog_DataSources", resourceCulture);
            }
        }
        
        public static string EditObdenixDataDialog_PleaseSelectADataSource_IfNoneAreAvailableMakeSure_TheDataSo {
            get {
                return ResourceManager.GetString("EditObdenixDataDialog_PleaseSelectADataSource_IfNoneAreAvailableMakeSure_TheDataSo", resourceCulture);
            }
        }
        
        public static string EditObdenixDataDialog_PleaseSelectAObdenixBox_IfNoneAreShown_MakeSureYouAddedThe {
            get {
                return ResourceManager.GetString("EditObdenixDataDialog_PleaseSelectAObdenixBox_IfNoneAreShown_MakeSureYouAddedThe", resourceCulture);
            }
        }
        
        public static string EditObdenixDataDialog_TheSelectedObdenixCouldNotBeReached_ {
            get {
                return ResourceManager.GetString("EditObdenixDataDialog_TheSelectedObdenixCouldNotBeReached_", resourceCulture);
            }
        }
        
        public static string EditObdenixHUBDataDialog_AddObdenixHubList {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_AddObdenixHubList", resourceCulture);
            }
        }
        
        public static string EditObdenixHUBDataDialog_IsAscendingOrder {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_IsAscendingOrder", resourceCulture);
            }
        }
        
        public static string EditObdenixHUBDataDialog_LoadLists {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_LoadLists", resourceCulture);
            }
        }
        
        public static string EditObdenixHUBDataDialog_PleaseSelectAList_ {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_PleaseSelectAList_", resourceCulture);
            }
        }
        
        public static string EditObdenixHUBDataDialog_SQLStatement {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_SQLStatement", resourceCulture);
            }
        }
        
        public static string EditObdenixHUBDataDialog_VariableLists {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_VariableLists", resourceCulture);
            }
        }
        
        public static string EditObdenixHUBDataDialog_YouCan_tDeselectThese_0_Columns_AsTheyAreUsedInTheFiltersSec {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_YouCan_tDeselectThese_0_Columns_AsTheyAreUsedInTheFiltersSec", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoConfirmOverwriteDialog_OverwriteHubConnection {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoConfirmOverwriteDialog_OverwriteHubConnection", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoConfirmOverwriteDialog_YouAreAboutToOverwriteTheObdenixHubCredentialsOfThisVisual {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoConfirmOverwriteDialog_YouAreAboutToOverwriteTheObdenixHubCredentialsOfThisVisual", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_ConnectingToObdenixHub_ {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_ConnectingToObdenixHub_", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_Https_obdenix_com_en_product_obdenix_hub_ {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_Https_obdenix_com_en_product_obdenix_hub_", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_HubUrl {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_HubUrl", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_LearnMoreAboutObdenixHub {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_LearnMoreAboutObdenixHub", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_LoadingConnectionsFromTheHub_ {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_LoadingConnectionsFromTheHub_", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_MQTTServerConnected {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_MQTTServerConnected", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_MQTTServerDisabled {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_MQTTServerDisabled", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_ObdenixHubIsNotConnected_DoYouWantToRemoveTheConnection_ {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_ObdenixHubIsNotConnected_DoYouWantToRemoveTheConnection_", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_SyncBoxesAndConnectionsFromTheHub {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_SyncBoxesAndConnectionsFromTheHub", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TheConnectionsPasswordIsNotSet_PleaseOpenThe_ConnectionsMana {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TheConnectionsPasswordIsNotSet_PleaseOpenThe_ConnectionsMana", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TheCredentialsOfThisVisualizationDoNotMatchTheCredentialsOfY {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TheCredentialsOfThisVisualizationDoNotMatchTheCredentialsOfY", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_VisualizationHubUrl {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_VisualizationHubUrl", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_VisualizationMQTTServerConnected {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_VisualizationMQTTServerConnected", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_VisualizationMQTTServerDisabled {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_VisualizationMQTTServerDisabled", resourceCulture);
            }
        }
        
        public static string EditObdenixSignalsDialog_EditSignals {
            get {
                return ResourceManager.GetString("EditObdenixSignalsDialog_EditSignals", resourceCulture);
            }
        }
        
        public static string EditObdenixSignalsDialog_NoSignalDefined_ {
            get {
                return ResourceManager.GetString("EditObdenixSignalsDialog_NoSignalDefined_", resourceCulture);
            }
        }
        
        public static string EditObdenixSignalsDialog_NotForEverySignalARuleIsDefined_ {
            get {
                return ResourceManager.GetString("EditObdenixSignalsDialog_NotForEverySignalARuleIsDefined_", resourceCulture);
            }
        }
        
        public static string EditObdenixSignalsDialog_Signals {
            get {
                return ResourceManager.GetString("EditObdenixSignalsDialog_Signals", resourceCulture);
            }
        }
        
        public static string EditObdenixSignalsRulesDialog_EditSignalRules {
            get {
                return ResourceManager.GetString("EditObdenixSignalsRulesDialog_EditSignalRules", resourceCulture);
            }
        }
        
        public static string EditObdenixSignalsRulesDialog_ForTheStringAndBooleanDataTypesOnlyTheOperators_Or_AreAllowe {
            get {
                return ResourceManager.GetString("EditObdenixSignalsRulesDialog_ForTheStringAndBooleanDataTypesOnlyTheOperators_Or_AreAllowe", resourceCulture);
            }
        }
        
        public static string EditObdenixSignalsRulesDialog_NotForEveryRuleAValueIsDefined_ {
            get {
                return ResourceManager.GetString("EditObdenixSignalsRulesDialog_NotForEveryRuleAValueIsDefined_", resourceCulture);
            }
        }
        
        public static string EditObdenixSignalsRulesDialog_RuleForTheSignalIsMissing_ {
            get {
                return ResourceManager.GetString("EditObdenixSignalsRulesDialog_RuleForTheSignalIsMissing_", resourceCulture);
            }
        }
        
        public static string EditPropertiesDialog_EditPreviewProperties {
            get {
                return ResourceManager.GetString("EditPropertiesDialog_EditPreviewProperties", resourceCulture);
            }
        }
        
        public static string EditPropertiesDialog_EditProperties {
            get {
                return ResourceManager.GetString("EditPropertiesDialog_EditProperties", resourceCulture);
            }
        }
        
        public static string EditPropertiesDialog_UsePropertiesToSetName_valuePairsAtObdenixBoxLevel_YouCanA {
            get {
                return ResourceManager.GetString("EditPropertiesDialog_UsePropertiesToSetName_valuePairsAtObdenixBoxLevel_YouCanA", resourceCulture);
            }
        }
        
        public static string EditPropertiesDialog_UsePropertiesToSetName_valuePairsForThePreview_ {
            get {
                return ResourceManager.GetString("EditPropertiesDialog_UsePropertiesToSetName_valuePairsForThePreview_", resourceCulture);
            }
        }
        
        public static string EditProxySettingsDialog_IMPORTANT_TheProxyCredentialsAreStoredGloballyAndAreUsedForE {
            get {
                return ResourceManager.GetString("EditProxySettingsDialog_IMPORTANT_TheProxyCredentialsAreStoredGloballyAndAreUsedForE", resourceCulture);
            }
        }
        
        public static string EditProxySettingsDialog_UseProxyAuthorization {
            get {
                return ResourceManager.GetString("EditProxySettingsDialog_UseProxyAuthorization", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddColumnDialog_TheColumnCreationCodeIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddColumnDialog_TheColumnCreationCodeIsMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddColumnDialog_TheScriptMustReturnAValueThatMatchesTheTypeOfTheSelectedColu {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddColumnDialog_TheScriptMustReturnAValueThatMatchesTheTypeOfTheSelectedColu", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_LookupDataSource {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_LookupDataSource", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_LookupDataSourceIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_LookupDataSourceIsMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_LookupReturningColumn {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_LookupReturningColumn", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_LookupReturningColumnIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_LookupReturningColumnIsMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_LookupTargetColumn {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_LookupTargetColumn", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_LookupTargetColumnIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_LookupTargetColumnIsMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_NoListAvailableThatMightBeUsedToAddALookupColumn_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_NoListAvailableThatMightBeUsedToAddALookupColumn_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_SourceColumn {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_SourceColumn", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_SourceColumnIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_SourceColumnIsMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_TheDataTypesOfTheNewColumnAndTheLookupResultColumnAreNotMatc {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_TheDataTypesOfTheNewColumnAndTheLookupResultColumnAreNotMatc", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddLookupColumnDialog_TheDataTypesOfTheSourceAndLookupTargetColumnAreNotMatching_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddLookupColumnDialog_TheDataTypesOfTheSourceAndLookupTargetColumnAreNotMatching_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddSourceDialog_AddBaseDataSource {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddSourceDialog_AddBaseDataSource", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddSourceDialog_BaseDataSource {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddSourceDialog_BaseDataSource", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddSourceDialog_PleaseFirstSelectADataSourceFromTheListAsBaseListForTheDataf {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddSourceDialog_PleaseFirstSelectADataSourceFromTheListAsBaseListForTheDataf", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAddSourceDialog_TheBaseDataSourceOfThisDataflowWillBeChanged_ThisMayCauseErr {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAddSourceDialog_TheBaseDataSourceOfThisDataflowWillBeChanged_ThisMayCauseErr", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_AggregateFunctions {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_AggregateFunctions", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_ColumnNameNeedsToBeUnique_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_ColumnNameNeedsToBeUnique_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_ForAllColumnsANameMustBeDefined_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_ForAllColumnsANameMustBeDefined_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_ForEveryAggregateFunctionAColumnMustBeDefined_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_ForEveryAggregateFunctionAColumnMustBeDefined_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_GroupAggregation_optional_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_GroupAggregation_optional_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_Https_help_obdenix_com_dataflows_50_en_accumulate_data_html {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_Https_help_obdenix_com_dataflows_50_en_accumulate_data_html", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_Https_help_obdenix_com_dataflows_50_en_aggregate_data_html {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_Https_help_obdenix_com_dataflows_50_en_aggregate_data_html", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_SelectOneOrMultipleColumnsToGroupYourAggregationByIdenticalV {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_SelectOneOrMultipleColumnsToGroupYourAggregationByIdenticalV", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_SpecifyColumnAndAggregateFunction_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_SpecifyColumnAndAggregateFunction_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_UpdateAliasNameBasedOnAggregateFunctionAndColumnName_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_UpdateAliasNameBasedOnAggregateFunctionAndColumnName_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepChangeTypeDialog_DefaultValueIsAnInvalidBoolean_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepChangeTypeDialog_DefaultValueIsAnInvalidBoolean_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepChangeTypeDialog_DefaultValueIsAnInvalidNumberValue_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepChangeTypeDialog_DefaultValueIsAnInvalidNumberValue_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepChangeTypeDialog_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepChangeTypeDialog_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepChangeTypeDialog_NewDataType {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepChangeTypeDialog_NewDataType", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepChangeTypeDialog_NewDefaultValue {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepChangeTypeDialog_NewDefaultValue", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepChangeTypeDialog_SelectANewDataTypeThatIsDifferentFromTheCurrentDataType_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepChangeTypeDialog_SelectANewDataTypeThatIsDifferentFromTheCurrentDataType_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterByDateTimeColumnsDialog_FilterList {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterByDateTimeColumnsDialog_FilterList", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterByDateTimeColumnsDialog_IgnoreTime {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterByDateTimeColumnsDialog_IgnoreTime", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterByDateTimeColumnsDialog_IMPORTANT_OnlyStringColumnsAreUsedAndInOrderToBeHandledCorre {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterByDateTimeColumnsDialog_IMPORTANT_OnlyStringColumnsAreUsedAndInOrderToBeHandledCorre", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterByDateTimeColumnsDialog_NoColumnsDefinedSoFar_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterByDateTimeColumnsDialog_NoColumnsDefinedSoFar_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterByDateTimeColumnsDialog_NoFilterRulesDefined_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterByDateTimeColumnsDialog_NoFilterRulesDefined_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterDialog_FilterScriptIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterDialog_FilterScriptIsMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterDialog_Https_help_obdenix_com_dataflows_30_en_filter_data_html {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterDialog_Https_help_obdenix_com_dataflows_30_en_filter_data_html", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterDialog_TheScriptMustReturnAValueOfTypeBoolean_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterDialog_TheScriptMustReturnAValueOfTypeBoolean_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFormatDateTimeDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFormatDateTimeDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFormatDateTimeDialog_InvalidDate_timeFormat_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFormatDateTimeDialog_InvalidDate_timeFormat_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFormatNumberDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFormatNumberDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFormatNumberDialog_InvalidNumberFormat_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFormatNumberDialog_InvalidNumberFormat_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_AtLeastForOneJoinColumnTheKeyDataTypesAreNotMatching_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_AtLeastForOneJoinColumnTheKeyDataTypesAreNotMatching_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_Https_help_obdenix_com_dataflows_40_en_joining_data_html {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_Https_help_obdenix_com_dataflows_40_en_joining_data_html", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_JoinColumns {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_JoinColumns", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_JoinDataSource {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_JoinDataSource", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_JoinType {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_JoinType", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_NoListAvailableThatMightBeUsedForTheJoinStep_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_NoListAvailableThatMightBeUsedForTheJoinStep_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_SelectedJoinListIsNotValid_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_SelectedJoinListIsNotValid_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_SpecifyAMaximumOf5JoinColumns_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_SpecifyAMaximumOf5JoinColumns_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_SpecifyJoinColumn_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_SpecifyJoinColumn_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_SpecifyJoinList_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_SpecifyJoinList_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepLowercaseDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepLowercaseDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepLowercaseDialog_Lowercase {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepLowercaseDialog_Lowercase", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromJsonDialog_NoColumnAvailableThatCanContainJsonValues {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromJsonDialog_NoColumnAvailableThatCanContainJsonValues", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromJsonDialog_NoColumnSelected {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromJsonDialog_NoColumnSelected", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromJsonDialog_PleaseDefineAValidRowIndex {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromJsonDialog_PleaseDefineAValidRowIndex", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromJsonDialog_SelectedCellDoesNotContainValidJson {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromJsonDialog_SelectedCellDoesNotContainValidJson", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromXmlDialog_NoColumnAvailableThatCanContainJsonValues {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromXmlDialog_NoColumnAvailableThatCanContainJsonValues", resourceCulture);
            }
        }
    }
}
