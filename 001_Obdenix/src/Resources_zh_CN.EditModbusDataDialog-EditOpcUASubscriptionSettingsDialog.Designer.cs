namespace Obdenix
{
    public partial class Resources_zh_CN
    {
        public static string EditModbusDataDialog_InternalError_CouldNotSaveUnitID_
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveUnitID_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_LoadingModbusData_
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_LoadingModbusData_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_NumberOfDatapoints
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_NumberOfDatapoints", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_PLACEHOLDER
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_PLACEHOLDER", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_Server_Slave_
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_Server_Slave_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_ShouldTheReadValuesBeInterpretedWithASign_
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_ShouldTheReadValuesBeInterpretedWithASign_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_Signed
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_Signed", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_SpecifiesTheFunctionWhichShouldBeExecuted_
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_SpecifiesTheFunctionWhichShouldBeExecuted_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_StartAddress
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_StartAddress", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_The_UnitID_SpecifiedInTheModbusProtocol_
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_The_UnitID_SpecifiedInTheModbusProtocol_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_TheMemoryAddressAtWhichTheOperationIsToBeStarted_
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_TheMemoryAddressAtWhichTheOperationIsToBeStarted_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_TheNumberOfDataPointsToBeProcessed_
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_TheNumberOfDataPointsToBeProcessed_", resourceCulture);
            }
        }

        public static string EditModbusDataDialog_ThePortWhichIsUsedToAccessModbusOnTheServer_
        {
            get
            {
                return ResourceManager.GetString("EditModbusDataDialog_ThePortWhichIsUsedToAccessModbusOnTheServer_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_AddMQTTData
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_AddMQTTData", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_AddSubscription_
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_AddSubscription_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_CleanSession
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_CleanSession", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_ComboboxItemDoesNotMatchType_0_
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_ComboboxItemDoesNotMatchType_0_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_CouldNotConnectToBrokerOn_0_1_
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_CouldNotConnectToBrokerOn_0_1_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_Datapath
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_Datapath", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_DefinesTheMQTTKeepAliveInSeconds_
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_DefinesTheMQTTKeepAliveInSeconds_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_EditMQTTData
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_EditMQTTData", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_EnableThisToSpecifyADatapathForEachSubscription_AnEmptyDatap
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_EnableThisToSpecifyADatapathForEachSubscription_AnEmptyDatap", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_Https_help_obdenix_com_data_sources_18_en_mqtt_broker_html
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_Https_help_obdenix_com_data_sources_18_en_mqtt_broker_html", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_IfEnabled_TheConnectionIsEncryptedWithTLS_TheBrokerHasToSupp
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_IfEnabled_TheConnectionIsEncryptedWithTLS_TheBrokerHasToSupp", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_InternalError_CouldNotFindAVisibleColumnToOpenEditmode_Colum
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_InternalError_CouldNotFindAVisibleColumnToOpenEditmode_Colum", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_MQTTBroker
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_MQTTBroker", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_MQTTBrokerPort
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_MQTTBrokerPort", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_QualityOfService
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_QualityOfService", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_SelectInWhichWayTheMessagesAreShowed_OneRowWhichShowsTheLate
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_SelectInWhichWayTheMessagesAreShowed_OneRowWhichShowsTheLate", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_SelectYourRequiredAuthenticationType_
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_SelectYourRequiredAuthenticationType_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_SpecifyADatapath_XPathOrJSONPath_ForTheIncomingMQTTDataToSel
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_SpecifyADatapath_XPathOrJSONPath_ForTheIncomingMQTTDataToSel", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_StartWithACleanSessionIfTheCurrentSessionGetsInterrupted_Not
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_StartWithACleanSessionIfTheCurrentSessionGetsInterrupted_Not", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_SubscriptionTitleMustBeUnique_
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_SubscriptionTitleMustBeUnique_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TheClientIdForTheMqttConnection_TakeCareToNotUseTheSameClien
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_TheClientIdForTheMqttConnection_TakeCareToNotUseTheSameClien", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TheHostnameOfTheServer_IfYouDoNotKnowThis_PleaseContactYourN
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_TheHostnameOfTheServer_IfYouDoNotKnowThis_PleaseContactYourN", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TheInsertedValueForKeepAliveIsNotValid_HasToBeANumberGreater
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_TheInsertedValueForKeepAliveIsNotValid_HasToBeANumberGreater", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TheMaximumAmountOfRowsWhichAreSavedInTheDatasource_
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_TheMaximumAmountOfRowsWhichAreSavedInTheDatasource_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_ThePortWhichIsUsedToConnectToTheServer_IfYouDoNotKnowThis_Pl
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_ThePortWhichIsUsedToConnectToTheServer_IfYouDoNotKnowThis_Pl", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TheTitlesOfAllSubscribedTopicFilters_
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_TheTitlesOfAllSubscribedTopicFilters_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_ThisColumnContainsAllSubscribedMQTTTopicFilters_
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_ThisColumnContainsAllSubscribedMQTTTopicFilters_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_ThisColumnContainsTheQualityOfServiceForEachSubscription_
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_ThisColumnContainsTheQualityOfServiceForEachSubscription_", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_TopicFilter
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_TopicFilter", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_UpdateCertificate
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_UpdateCertificate", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_UseDatapaths
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_UseDatapaths", resourceCulture);
            }
        }

        public static string EditMqttDataDialog_UseTLS
        {
            get
            {
                return ResourceManager.GetString("EditMqttDataDialog_UseTLS", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_AccessTokenURL
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_AccessTokenURL", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_AccessType_ifRequired_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_AccessType_ifRequired_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_AdditionalParameterRequiredForExampleByTheGoogleCloudPlatfor
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_AdditionalParameterRequiredForExampleByTheGoogleCloudPlatfor", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_AuthorisationURL
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_AuthorisationURL", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_CallbackURL
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_CallbackURL", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_ClientSecret
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_ClientSecret", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_CollectionOfPredefinedURLsForSpecificSources_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_CollectionOfPredefinedURLsForSpecificSources_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_EmailMustNotBeEmpty_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_EmailMustNotBeEmpty_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_GrantType
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_GrantType", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_PasswordMustNotBeEmpty_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_PasswordMustNotBeEmpty_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_Presets
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_Presets", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_RequestingAnAuthorizationTokenWasNotPossible_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_RequestingAnAuthorizationTokenWasNotPossible_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_RequestToken
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_RequestToken", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_RequestURL
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_RequestURL", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_RequiredForTheOAuthProtocolFlow_ItMustMatchTheCallbackURL_Re
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_RequiredForTheOAuthProtocolFlow_ItMustMatchTheCallbackURL_Re", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_Scope
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_Scope", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_TheAccessTokenURLMustNotBeEmpty_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_TheAccessTokenURLMustNotBeEmpty_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_TheClientIDMustNotBeEmpty_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_TheClientIDMustNotBeEmpty_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_TheEmailOfTheRegisteredUser_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_TheEmailOfTheRegisteredUser_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToExchangeTheAuthor
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToExchangeTheAuthor", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToGetTheAuthorizati
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToGetTheAuthorizati", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_TheGrantTypeSpecifiesWhichOAuthProcedureIsUsed_InMostCasesTh
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_TheGrantTypeSpecifiesWhichOAuthProcedureIsUsed_InMostCasesTh", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_ThePasswordOfTheRegisteredUser_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_ThePasswordOfTheRegisteredUser_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_TheScopeOfTheRequest_ItMayHaveMultipleSpace_delimitedValues_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_TheScopeOfTheRequest_ItMayHaveMultipleSpace_delimitedValues_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_TheURLForTheInitialRequestIsMissing_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_TheURLForTheInitialRequestIsMissing_", resourceCulture);
            }
        }

        public static string EditOAuthServerDialog_URLUsedForTheInitialRequest_
        {
            get
            {
                return ResourceManager.GetString("EditOAuthServerDialog_URLUsedForTheInitialRequest_", resourceCulture);
            }
        }

        public static string EditOdataDataDialog_AddODataData
        {
            get
            {
                return ResourceManager.GetString("EditOdataDataDialog_AddODataData", resourceCulture);
            }
        }

        public static string EditOdataDataDialog_CouldNotLoadMetadata_
        {
            get
            {
                return ResourceManager.GetString("EditOdataDataDialog_CouldNotLoadMetadata_", resourceCulture);
            }
        }

        public static string EditOdataDataDialog_EditODataData
        {
            get
            {
                return ResourceManager.GetString("EditOdataDataDialog_EditODataData", resourceCulture);
            }
        }

        public static string EditOdataDataDialog_EntityProperties
        {
            get
            {
                return ResourceManager.GetString("EditOdataDataDialog_EntityProperties", resourceCulture);
            }
        }

        public static string EditOdataDataDialog_EntitySets
        {
            get
            {
                return ResourceManager.GetString("EditOdataDataDialog_EntitySets", resourceCulture);
            }
        }

        public static string EditOdataDataDialog_FilterString
        {
            get
            {
                return ResourceManager.GetString("EditOdataDataDialog_FilterString", resourceCulture);
            }
        }

        public static string EditOdataDataDialog_Https_help_obdenix_com_data_sources_07_en_odata_html
        {
            get
            {
                return ResourceManager.GetString("EditOdataDataDialog_Https_help_obdenix_com_data_sources_07_en_odata_html", resourceCulture);
            }
        }

        public static string EditOdataDataDialog_Load
        {
            get
            {
                return ResourceManager.GetString("EditOdataDataDialog_Load", resourceCulture);
            }
        }

        public static string EditOdataDataDialog_LoadingMetadata_
        {
            get
            {
                return ResourceManager.GetString("EditOdataDataDialog_LoadingMetadata_", resourceCulture);
            }
        }

        public static string EditOdataDataDialog_SelectEntityProperty_
        {
            get
            {
                return ResourceManager.GetString("EditOdataDataDialog_SelectEntityProperty_", resourceCulture);
            }
        }

        public static string EditOdataDataDialog_SelectEntitySet_
        {
            get
            {
                return ResourceManager.GetString("EditOdataDataDialog_SelectEntitySet_", resourceCulture);
            }
        }

        public static string EditOdbcConnectionInfo_NoODBCConnectionCouldBeFound_
        {
            get
            {
                return ResourceManager.GetString("EditOdbcConnectionInfo_NoODBCConnectionCouldBeFound_", resourceCulture);
            }
        }

        public static string EditOdbcDataDialog_AddODBCData
        {
            get
            {
                return ResourceManager.GetString("EditOdbcDataDialog_AddODBCData", resourceCulture);
            }
        }

        public static string EditOdbcDataDialog_EditODBCData
        {
            get
            {
                return ResourceManager.GetString("EditOdbcDataDialog_EditODBCData", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_AddManually
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_AddManually", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_AddOPCUAData
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_AddOPCUAData", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_AllServerCertificatesAreClassifiedAsTrusted_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_AllServerCertificatesAreClassifiedAsTrusted_", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_Browse
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_Browse", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_CommunicationType
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_CommunicationType", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_ConnectingToOPCUAServerToGetEndpoints_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_ConnectingToOPCUAServerToGetEndpoints_", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_CouldNotConnectToOPCUAServer_0_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_CouldNotConnectToOPCUAServer_0_", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_CouldNotLoadOPCUAEndpoints
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_CouldNotLoadOPCUAEndpoints", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_EditOPCUAData
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_EditOPCUAData", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_EditSettings
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_EditSettings", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_Endpoint
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_Endpoint", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_InternalError_OPCUANamespaceTableNotFound_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_InternalError_OPCUANamespaceTableNotFound_", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_InternalError_TheApplicationInstanceOfTheInnerConnectionMust
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_InternalError_TheApplicationInstanceOfTheInnerConnectionMust", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_ManageServerCertificates
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_ManageServerCertificates", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_ManageSubscriptions
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_ManageSubscriptions", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_NoEndpointsLoaded
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_NoEndpointsLoaded", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_QueueSizeMustBeGreaterThan0_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_QueueSizeMustBeGreaterThan0_", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_ServerURL
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_ServerURL", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_ShowCertificate
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_ShowCertificate", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_ShowClientCertificate
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_ShowClientCertificate", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_TheDisplayNameOfTheNode_GivenByTheServer_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_TheDisplayNameOfTheNode_GivenByTheServer_", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_TheLastKnownOPCUANodeID_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_TheLastKnownOPCUANodeID_", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_TheServerUrlIsNotInAValidFormat_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_TheServerUrlIsNotInAValidFormat_", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_TheSizeOfTheQueueMustBeAnInteger_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_TheSizeOfTheQueueMustBeAnInteger_", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_TheTitleOfTheColumnWhichRepresentsThisNodeInSimpleMode_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_TheTitleOfTheColumnWhichRepresentsThisNodeInSimpleMode_", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_TitleMustBeUnique_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_TitleMustBeUnique_", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_TrustAll
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_TrustAll", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_WhenChangingTheCommunicationType_AllSubscriptionsOfObjectNod
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_WhenChangingTheCommunicationType_AllSubscriptionsOfObjectNod", resourceCulture);
            }
        }

        public static string EditOpcUADataDialog_WithTheCommunicationTypeVariables_OnlyVariableNodesCanBeSubs
        {
            get
            {
                return ResourceManager.GetString("EditOpcUADataDialog_WithTheCommunicationTypeVariables_OnlyVariableNodesCanBeSubs", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_CouldNotConnectToServer_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_CouldNotConnectToServer_", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_EditOPCUASubscription
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_EditOPCUASubscription", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_EventFilter
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_EventFilter", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_EventsCanOnlyBeDefinedForObjectNodes_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_EventsCanOnlyBeDefinedForObjectNodes_", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_FetchNodeInfo
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_FetchNodeInfo", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_IdentifierMustNotBeEmpty_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_IdentifierMustNotBeEmpty_", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_InternalError_OPCUAConnectionIsNull_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_InternalError_OPCUAConnectionIsNull_", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_Namespace
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_Namespace", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_NewOPCUASubscriptionItem
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_NewOPCUASubscriptionItem", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_NodeClass
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_NodeClass", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_NodeCouldNotBeFetched_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_NodeCouldNotBeFetched_", resourceCulture);
            }
        }

        public static string EditOpcUaSubscriptionDataItemDialog_Scalar
        {
            get
            {
                return ResourceManager.GetString("EditOpcUaSubscriptionDataItemDialog_Scalar", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_TheFollowingWarningsAreDetected_
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheFollowingWarningsAreDetected_", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_TheIdentifierOfTheSelectedOPCUANode_Scriptable_ButTheScriptI
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheIdentifierOfTheSelectedOPCUANode_Scriptable_ButTheScriptI", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_TheNamespaceOfTheSelectedOPCUANode_Scriptable_ButTheScriptIs
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheNamespaceOfTheSelectedOPCUANode_Scriptable_ButTheScriptIs", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionDataItemDialog_TheTitleOfThisMonitoredItem_CorrespondsToTheMatchingColumnNa
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheTitleOfThisMonitoredItem_CorrespondsToTheMatchingColumnNa", resourceCulture);
            }
        }

        public static string EditOpcUaSubscriptionDataItemDialog_ValueRank
        {
            get
            {
                return ResourceManager.GetString("EditOpcUaSubscriptionDataItemDialog_ValueRank", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionSettingsDialog_EditSubscriptionSettings
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_EditSubscriptionSettings", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionSettingsDialog_KeepAliveCount
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_KeepAliveCount", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionSettingsDialog_LifetimeCount
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_LifetimeCount", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionSettingsDialog_Max_NotificationsPerPublish
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_Max_NotificationsPerPublish", resourceCulture);
            }
        }

        public static string EditOpcUASubscriptionSettingsDialog_Priority
        {
            get
            {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_Priority", resourceCulture);
            }
        }
    }
}
