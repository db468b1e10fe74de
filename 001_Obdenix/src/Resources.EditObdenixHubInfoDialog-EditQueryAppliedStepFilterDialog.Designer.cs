namespace Obdenix {
    public partial class Resources {
        
        public static string EditObdenixHubInfoDialog_NoHubOnlineAccessYetPleaseContactOutSalesTeam {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_NoHubOnlineAccessYetPleaseContactOutSalesTeam", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_NotSynced {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_NotSynced", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_Open_Obdenix_Hub {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_Open_Obdenix_Hub", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_Organization {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_Organization", resourceCulture);
            }
        }

        public static string EditObdenixHubInfoDialog_PasswordIsRequired {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_PasswordIsRequired", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_ObdenixBoxAndSharedConnectionInformationMayBeOverwrittenByObdenixHubContinue {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_ObdenixBoxAndSharedConnectionInformationMayBeOverwrittenByObdenixHubContinue", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_ObdenixHubIsNotConnected_DoYouWantToRemoveTheConnection_ {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_ObdenixHubIsNotConnected_DoYouWantToRemoveTheConnection_", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_ObdenixHubIsNotOnlyCentralCommunicationPlatform {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_ObdenixHubIsNotOnlyCentralCommunicationPlatform", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_ShouldTheconnectionAlsoBeRemovedFromTheVisualization {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_ShouldTheconnectionAlsoBeRemovedFromTheVisualization", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_SyncBoxesAndConnectionsFromTheHub {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_SyncBoxesAndConnectionsFromTheHub", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_Synced {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_Synced", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_SyncFailed {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_SyncFailed", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_Synchronization {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_Synchronization", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_SynchronizeAutomatically {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_SynchronizeAutomatically", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_SynchronizeAutomaticallyToolTip {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_SynchronizeAutomaticallyToolTip", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_SynchronizesYourObdenixDesignerWithHub {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_SynchronizesYourObdenixDesignerWithHub", resourceCulture);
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
        
        public static string EditObdenixHubInfoDialog_TheHubConnectionChangedConfirm {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TheHubConnectionChangedConfirm", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferDataToNewHub {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferDataToNewHub", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferHubListsNoneFound {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferHubListsNoneFound", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_ColumnName {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_ColumnName", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_ConflictStructure {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_ConflictStructure", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_ConflictType {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_ConflictType", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_Created {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_Created", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_CreateWithName {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_CreateWithName", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_CreationFailed {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_CreationFailed", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_DataWillBeTransferred {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_DataWillBeTransferred", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_Found {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_Found", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_PreviewDataTransfer {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_PreviewDataTransfer", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_SummaryCreated {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_SummaryCreated", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_SummaryDataTransferred {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_SummaryDataTransferred", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_SummaryFailed {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_SummaryFailed", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_SummaryTitle {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_SummaryTitle", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_SummaryWithData {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_SummaryWithData", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_Title {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_Title", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_Transfer {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_Transfer", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_Transferred {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_Transferred", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_TransferToHub_WillBeCreated {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_TransferToHub_WillBeCreated", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_UseDebugHub {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_UseDebugHub", resourceCulture);
            }
        }

        public static string EditObdenixHubInfoDialog_UserNameIsRequired {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_UserNameIsRequired", resourceCulture);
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
        
        public static string EditProxySettingsDialog_FullyBlockUnsecurePort {
            get {
                return ResourceManager.GetString("EditProxySettingsDialog_FullyBlockUnsecurePort", resourceCulture);
            }
        }
        
        public static string EditProxySettingsDialog_UseHostnames {
            get {
                return ResourceManager.GetString("EditProxySettingsDialog_UseHostnames", resourceCulture);
            }
        }
        
        public static string EditProxySettingsDialog_UseProxyAuthorization {
            get {
                return ResourceManager.GetString("EditProxySettingsDialog_UseProxyAuthorization", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAccumulateDialog_ReferenceColumnDescription {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAccumulateDialog_ReferenceColumnDescription", resourceCulture);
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
        
        public static string EditQueryAppliedStepAggregateDialog_AtLeastOneColumnIsNotValid {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_AtLeastOneColumnIsNotValid", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_Column_AliasName {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_Column_AliasName", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_Column_Name {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_Column_Name", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_Column_Type {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_Column_Type", resourceCulture);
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
        
        public static string EditQueryAppliedStepAggregateDialog_IntervalSeconds {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_IntervalSeconds", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_SelectColumnWithTimestampAndDefineTimeInterval {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_SelectColumnWithTimestampAndDefineTimeInterval", resourceCulture);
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
        
        public static string EditQueryAppliedStepAggregateDialog_SpecifyInputFormat {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_SpecifyInputFormat", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_SpecifyIntervalValue {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_SpecifyIntervalValue", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_SpecifyOutputFormat {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_SpecifyOutputFormat", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_SpecifyStartTime {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_SpecifyStartTime", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_SpecifyTimeBasedColumn {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_SpecifyTimeBasedColumn", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_TimeBasedAggregation {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_TimeBasedAggregation", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepAggregateDialog_UpdateAliasNameBasedOnAggregateFunctionAndColumnName_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepAggregateDialog_UpdateAliasNameBasedOnAggregateFunctionAndColumnName_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepCaseChangeDialog_Https_help_obdenix_com_dataflows_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepCaseChangeDialog_Https_help_obdenix_com_dataflows_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepCaseChangeDialog_SetUpperLowerCase {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepCaseChangeDialog_SetUpperLowerCase", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepCaseChangeDialog_Title {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepCaseChangeDialog_Title", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepCaseChangeDialog_WorksOnlyForColumnType {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepCaseChangeDialog_WorksOnlyForColumnType", resourceCulture);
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
        
        public static string EditQueryAppliedStepDurationDialog_EndTimeSourceDescription {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepDurationDialog_EndTimeSourceDescription", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepDurationDialog_ReferenceColumnDescription {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepDurationDialog_ReferenceColumnDescription", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepDurationDialog_TimestampsNotAscending {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepDurationDialog_TimestampsNotAscending", resourceCulture);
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
        
        public static string EditQueryAppliedStepFilterDialog_AreYouSureYouWantToSwitchToFilter_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterDialog_AreYouSureYouWantToSwitchToFilter_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterDialog_AreYouSureYouWantToSwitchToScript_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterDialog_AreYouSureYouWantToSwitchToScript_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterDialog_FilterConditionsAreEmpty_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterDialog_FilterConditionsAreEmpty_", resourceCulture);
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
    }
}
