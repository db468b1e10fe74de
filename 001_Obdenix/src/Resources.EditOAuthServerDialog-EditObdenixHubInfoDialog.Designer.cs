namespace Obdenix {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    public partial class Resources {
        
        public static string EditOAuthServerDialog_RequestURL {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_RequestURL", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_RequiredForTheOAuthProtocolFlow_ItMustMatchTheCallbackURL_Re {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_RequiredForTheOAuthProtocolFlow_ItMustMatchTheCallbackURL_Re", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_Scope {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_Scope", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_TheAccessTokenURLMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheAccessTokenURLMustNotBeEmpty_", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_TheClientIDMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheClientIDMustNotBeEmpty_", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_TheEmailOfTheRegisteredUser_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheEmailOfTheRegisteredUser_", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToExchangeTheAuthor {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToExchangeTheAuthor", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToGetTheAuthorizati {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToGetTheAuthorizati", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_TheGrantTypeSpecifiesWhichOAuthProcedureIsUsed_InMostCasesTh {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheGrantTypeSpecifiesWhichOAuthProcedureIsUsed_InMostCasesTh", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_ThePasswordOfTheRegisteredUser_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_ThePasswordOfTheRegisteredUser_", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_TheScopeOfTheRequest_ItMayHaveMultipleSpace_delimitedValues_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheScopeOfTheRequest_ItMayHaveMultipleSpace_delimitedValues_", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_TheURLForTheInitialRequestIsMissing_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheURLForTheInitialRequestIsMissing_", resourceCulture);
            }
        }
        
        public static string EditOAuthServerDialog_URLUsedForTheInitialRequest_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_URLUsedForTheInitialRequest_", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_AddODataData {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_AddODataData", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_CouldNotLoadMetadata_ {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_CouldNotLoadMetadata_", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_EditODataData {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_EditODataData", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_EntityProperties {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_EntityProperties", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_EntitySets {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_EntitySets", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_FilterString {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_FilterString", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_FilterString_Tip {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_FilterString_Tip", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_Https_help_obdenix_com_data_sources_07_en_odata_html {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_Https_help_obdenix_com_data_sources_07_en_odata_html", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_Load {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_Load", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_LoadingMetadata_ {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_LoadingMetadata_", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_LoadingODataData {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_LoadingODataData", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_SelectEntityProperty_ {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_SelectEntityProperty_", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_SelectEntitySet_ {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_SelectEntitySet_", resourceCulture);
            }
        }
        
        public static string EditOdbcConnectionInfo_NoODBCConnectionCouldBeFound_ {
            get {
                return ResourceManager.GetString("EditOdbcConnectionInfo_NoODBCConnectionCouldBeFound_", resourceCulture);
            }
        }
        
        public static string EditOdbcDataDialog_AddODBCData {
            get {
                return ResourceManager.GetString("EditOdbcDataDialog_AddODBCData", resourceCulture);
            }
        }
        
        public static string EditOdbcDataDialog_EditODBCData {
            get {
                return ResourceManager.GetString("EditOdbcDataDialog_EditODBCData", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_AddManually {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_AddManually", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_AddOPCUAData {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_AddOPCUAData", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_AllServerCertificatesAreClassifiedAsTrusted_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_AllServerCertificatesAreClassifiedAsTrusted_", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_Browse {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_Browse", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_CommunicationType {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_CommunicationType", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_ConnectingToOPCUAServerToGetEndpoints_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ConnectingToOPCUAServerToGetEndpoints_", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_CouldNotConnectToOPCUAServer_0_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_CouldNotConnectToOPCUAServer_0_", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_CouldNotLoadOPCUAEndpoints {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_CouldNotLoadOPCUAEndpoints", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_DataSourceIsUsedInFlowsCannotSwitchCommunicationType {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_DataSourceIsUsedInFlowsCannotSwitchCommunicationType", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_EditOPCUAData {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_EditOPCUAData", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_EditSettings {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_EditSettings", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_Endpoint {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_Endpoint", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_InternalError_OPCUANamespaceTableNotFound_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_InternalError_OPCUANamespaceTableNotFound_", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_InternalError_TheApplicationInstanceOfTheInnerConnectionMust {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_InternalError_TheApplicationInstanceOfTheInnerConnectionMust", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_ManageServerCertificates {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ManageServerCertificates", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_ManageSubscriptions {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ManageSubscriptions", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_NoEndpointsLoaded {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_NoEndpointsLoaded", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_QueueSizeMustBeGreaterThan0_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_QueueSizeMustBeGreaterThan0_", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_ServerURL {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ServerURL", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_ShowCertificate {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ShowCertificate", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_ShowClientCertificate {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ShowClientCertificate", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_TheDisplayNameOfTheNode_GivenByTheServer_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TheDisplayNameOfTheNode_GivenByTheServer_", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_TheLastKnownOPCUANodeID_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TheLastKnownOPCUANodeID_", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_TheServerUrlIsNotInAValidFormat_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TheServerUrlIsNotInAValidFormat_", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_TheSizeOfTheQueueMustBeAnInteger_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TheSizeOfTheQueueMustBeAnInteger_", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_TheTitleOfTheColumnWhichRepresentsThisNodeInSimpleMode_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TheTitleOfTheColumnWhichRepresentsThisNodeInSimpleMode_", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_TitleMustBeUnique_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TitleMustBeUnique_", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_TrustAll {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TrustAll", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_WhenChangingTheCommunicationType_AllSubscriptionsOfObjectNod {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_WhenChangingTheCommunicationType_AllSubscriptionsOfObjectNod", resourceCulture);
            }
        }
        
        public static string EditOpcUADataDialog_WithTheCommunicationTypeVariables_OnlyVariableNodesCanBeSubs {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_WithTheCommunicationTypeVariables_OnlyVariableNodesCanBeSubs", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_CouldNotConnectToServer_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_CouldNotConnectToServer_", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_EditOPCUASubscription {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_EditOPCUASubscription", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_EventFilter {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_EventFilter", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_EventsCanOnlyBeDefinedForObjectNodes_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_EventsCanOnlyBeDefinedForObjectNodes_", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_FetchNodeInfo {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_FetchNodeInfo", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_IdentifierMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_IdentifierMustNotBeEmpty_", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_InternalError_OPCUAConnectionIsNull_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_InternalError_OPCUAConnectionIsNull_", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_Namespace {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_Namespace", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_NewOPCUASubscriptionItem {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_NewOPCUASubscriptionItem", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_NodeClass {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_NodeClass", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_NodeCouldNotBeFetched_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_NodeCouldNotBeFetched_", resourceCulture);
            }
        }
        
        public static string EditOpcUaSubscriptionDataItemDialog_Scalar {
            get {
                return ResourceManager.GetString("EditOpcUaSubscriptionDataItemDialog_Scalar", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_TheFollowingWarningsAreDetected_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheFollowingWarningsAreDetected_", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_TheIdentifierOfTheSelectedOPCUANode_Scriptable_ButTheScriptI {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheIdentifierOfTheSelectedOPCUANode_Scriptable_ButTheScriptI", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_TheNamespaceOfTheSelectedOPCUANode_Scriptable_ButTheScriptIs {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheNamespaceOfTheSelectedOPCUANode_Scriptable_ButTheScriptIs", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionDataItemDialog_TheTitleOfThisMonitoredItem_CorrespondsToTheMatchingColumnNa {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheTitleOfThisMonitoredItem_CorrespondsToTheMatchingColumnNa", resourceCulture);
            }
        }
        
        public static string EditOpcUaSubscriptionDataItemDialog_ValueRank {
            get {
                return ResourceManager.GetString("EditOpcUaSubscriptionDataItemDialog_ValueRank", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionSettingsDialog_EditSubscriptionSettings {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_EditSubscriptionSettings", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionSettingsDialog_KeepAliveCount {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_KeepAliveCount", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionSettingsDialog_LifetimeCount {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_LifetimeCount", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionSettingsDialog_Max_NotificationsPerPublish {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_Max_NotificationsPerPublish", resourceCulture);
            }
        }
        
        public static string EditOpcUASubscriptionSettingsDialog_Priority {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_Priority", resourceCulture);
            }
        }
        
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
        
        public static string EditorLogicSection_ControlName_0_IsStillInUse_DoYouReallyWantToDeleteControlName {
            get {
                return ResourceManager.GetString("EditorLogicSection_ControlName_0_IsStillInUse_DoYouReallyWantToDeleteControlName", resourceCulture);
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
        
        public static string EditObdenixHUBDataDialog_AddObdenixHubFiles {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_AddObdenixHubFiles", resourceCulture);
            }
        }
        
        public static string EditObdenixHUBDataDialog_AddObdenixHubList {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_AddObdenixHubList", resourceCulture);
            }
        }
        
        public static string EditObdenixHUBDataDialog_FilterClearedDueToListChanges {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_FilterClearedDueToListChanges", resourceCulture);
            }
        }
        
        public static string EditObdenixHUBDataDialog_FilterClearedDueToSelectedListChange {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_FilterClearedDueToSelectedListChange", resourceCulture);
            }
        }
        
        public static string EditObdenixHUBDataDialog_FirstConnectToHub {
            get {
                return ResourceManager.GetString("EditObdenixHUBDataDialog_FirstConnectToHub", resourceCulture);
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
        
        public static string EditObdenixHUBFilesDataDialog_CheckSubfolders {
            get {
                return ResourceManager.GetString("EditObdenixHUBFilesDataDialog_CheckSubfolders", resourceCulture);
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
        
        public static string EditObdenixHubInfoDialog_AllTheSynchronizedInformationWillBeRemovedAreYouSureToContinue {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_AllTheSynchronizedInformationWillBeRemovedAreYouSureToContinue", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_AuthenticateByUserGroupKey {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_AuthenticateByUserGroupKey", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_AuthenticateByUserPass {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_AuthenticateByUserPass", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_AuthorizationFailed {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_AuthorizationFailed", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_ConnectingToObdenixHub_ {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_ConnectingToObdenixHub_", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_HelpUrl {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_HelpUrl", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_Https_obdenix_com_en_product_obdenix_hub_ {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_Https_obdenix_com_en_product_obdenix_hub_", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_HubConnectionMismatch {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_HubConnectionMismatch", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_HubConnectionMismatch_OpenSettings {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_HubConnectionMismatch_OpenSettings", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_HubGroupKeyIsRequired {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_HubGroupKeyIsRequired", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_HubListHelpUrl {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_HubListHelpUrl", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_HubUrl {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_HubUrl", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_HubUrlIsRequired {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_HubUrlIsRequired", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_LearnMore {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_LearnMore", resourceCulture);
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
        
        public static string EditObdenixHubInfoDialog_MultipleOrganizationsSelect {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_MultipleOrganizationsSelect", resourceCulture);
            }
        }
        
        public static string EditObdenixHubInfoDialog_NoAccountYet {
            get {
                return ResourceManager.GetString("EditObdenixHubInfoDialog_NoAccountYet", resourceCulture);
            }
        }
    }
}
