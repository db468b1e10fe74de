#pragma warning disable 1591

namespace Obdenix {

    /// <summary>
    ///   Strongly-typed string resources.
    /// </summary>
    public partial class Resources_en_US {
        
        /// <summary>
        ///   Could not save unit ID. Please contact the support team!.
        /// </summary>
        public static string EditModbusDataDialog_InternalError_CouldNotSaveUnitID_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveUnitID_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Loading Modbus data...
        /// </summary>
        public static string EditModbusDataDialog_LoadingModbusData_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_LoadingModbusData_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Number of datapoints
        /// </summary>
        public static string EditModbusDataDialog_NumberOfDatapoints {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_NumberOfDatapoints", resourceCulture);
            }
        }
        
        /// <summary>
        ///   PLACEHOLDER
        /// </summary>
        public static string EditModbusDataDialog_PLACEHOLDER {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_PLACEHOLDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Server / Slave
        /// </summary>
        public static string EditModbusDataDialog_Server_Slave_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_Server_Slave_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Should the read values be interpreted with a sign?.
        /// </summary>
        public static string EditModbusDataDialog_ShouldTheReadValuesBeInterpretedWithASign_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_ShouldTheReadValuesBeInterpretedWithASign_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Signed
        /// </summary>
        public static string EditModbusDataDialog_Signed {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_Signed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Specifies the function which should be executed..
        /// </summary>
        public static string EditModbusDataDialog_SpecifiesTheFunctionWhichShouldBeExecuted_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_SpecifiesTheFunctionWhichShouldBeExecuted_", resourceCulture);
            }
        }
        
        /// <summary>
        /// Start address
        /// </summary>
        public static string EditModbusDataDialog_StartAddress {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_StartAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///  The UnitID specified in the Modbus protocol (only needed for e.g. bridges)..
        /// </summary>
        public static string EditModbusDataDialog_The_UnitID_SpecifiedInTheModbusProtocol_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_The_UnitID_SpecifiedInTheModbusProtocol_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The memory address at which the operation is to be started. Depending on the device documentation, this may start at 1 or 0. Attention: Note the data sheet of your device!.
        /// </summary>
        public static string EditModbusDataDialog_TheMemoryAddressAtWhichTheOperationIsToBeStarted_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_TheMemoryAddressAtWhichTheOperationIsToBeStarted_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The number of data points to be processed..
        /// </summary>
        public static string EditModbusDataDialog_TheNumberOfDataPointsToBeProcessed_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_TheNumberOfDataPointsToBeProcessed_", resourceCulture);
            }
        }
        
        /// <summary>
        ///  The port which is used to access Modbus on the server..
        /// </summary>
        public static string EditModbusDataDialog_ThePortWhichIsUsedToAccessModbusOnTheServer_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_ThePortWhichIsUsedToAccessModbusOnTheServer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add MQTT data.
        /// </summary>
        public static string EditMqttDataDialog_AddMQTTData {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_AddMQTTData", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Add subscription....
        /// </summary>
        public static string EditMqttDataDialog_AddSubscription_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_AddSubscription_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Clean session.
        /// </summary>
        public static string EditMqttDataDialog_CleanSession {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_CleanSession", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ComboBox item does not match type {0}..
        /// </summary>
        public static string EditMqttDataDialog_ComboboxItemDoesNotMatchType_0_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_ComboboxItemDoesNotMatchType_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Could not connect to broker on {0}:{1}..
        /// </summary>
        public static string EditMqttDataDialog_CouldNotConnectToBrokerOn_0_1_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_CouldNotConnectToBrokerOn_0_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Datapath.
        /// </summary>
        public static string EditMqttDataDialog_Datapath {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_Datapath", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Defines the MQTT keep alive in seconds..
        /// </summary>
        public static string EditMqttDataDialog_DefinesTheMQTTKeepAliveInSeconds_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_DefinesTheMQTTKeepAliveInSeconds_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit MQTT data.
        /// </summary>
        public static string EditMqttDataDialog_EditMQTTData {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_EditMQTTData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Enable this to specify a datapath for each subscription. An empty datapath means that the complete row is used.
        /// </summary>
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
        
        /// <summary>
        ///   If enabled, the connection is encrypted with TLS. The broker has to support TLS for this parameter..
        /// </summary>
        public static string EditMqttDataDialog_IfEnabled_TheConnectionIsEncryptedWithTLS_TheBrokerHasToSupp {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_IfEnabled_TheConnectionIsEncryptedWithTLS_TheBrokerHasToSupp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Internal error. Could not find a visible column to open editmode. Columnlist: {0}. Dataitem is null: {1}..
        /// </summary>
        public static string EditMqttDataDialog_InternalError_CouldNotFindAVisibleColumnToOpenEditmode_Colum {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_InternalError_CouldNotFindAVisibleColumnToOpenEditmode_Colum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   MQTT Broker.
        /// </summary>
        public static string EditMqttDataDialog_MQTTBroker {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_MQTTBroker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   MQTT broker port.
        /// </summary>
        public static string EditMqttDataDialog_MQTTBrokerPort {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_MQTTBrokerPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Quality of service.
        /// </summary>
        public static string EditMqttDataDialog_QualityOfService {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_QualityOfService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Select, in which way the messages are showed. One row which shows the latest message in this row or as a rolling log that is shown line by line..
        /// </summary>
        public static string EditMqttDataDialog_SelectInWhichWayTheMessagesAreShowed_OneRowWhichShowsTheLate {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_SelectInWhichWayTheMessagesAreShowed_OneRowWhichShowsTheLate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Select your required authentication type..
        /// </summary>
        public static string EditMqttDataDialog_SelectYourRequiredAuthenticationType_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_SelectYourRequiredAuthenticationType_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Specify a datapath (XPath or JSONPath) for the incoming MQTT data to select values which are used for table rows..
        /// </summary>
        public static string EditMqttDataDialog_SpecifyADatapath_XPathOrJSONPath_ForTheIncomingMQTTDataToSel {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_SpecifyADatapath_XPathOrJSONPath_ForTheIncomingMQTTDataToSel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Start with a clean session. If the current session gets interrupted, not message will get lost when the session has a higher quality of service..
        /// </summary>
        public static string EditMqttDataDialog_StartWithACleanSessionIfTheCurrentSessionGetsInterrupted_Not {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_StartWithACleanSessionIfTheCurrentSessionGetsInterrupted_Not", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Subscription title must be unique..
        /// </summary>
        public static string EditMqttDataDialog_SubscriptionTitleMustBeUnique_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_SubscriptionTitleMustBeUnique_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The client ID for the MQTT connection. Take care to not  use the same client id in different data sources..
        /// </summary>
        public static string EditMqttDataDialog_TheClientIdForTheMqttConnection_TakeCareToNotUseTheSameClien {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TheClientIdForTheMqttConnection_TakeCareToNotUseTheSameClien", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The hostname of the server. If you do not know this, please contact your network administrator..
        /// </summary>
        public static string EditMqttDataDialog_TheHostnameOfTheServer_IfYouDoNotKnowThis_PleaseContactYourN {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TheHostnameOfTheServer_IfYouDoNotKnowThis_PleaseContactYourN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The inserted value for keep alive is not valid. Has to be a number greater than zero..
        /// </summary>
        public static string EditMqttDataDialog_TheInsertedValueForKeepAliveIsNotValid_HasToBeANumberGreater {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TheInsertedValueForKeepAliveIsNotValid_HasToBeANumberGreater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The maximum amount of rows, which are saved in the datasource..
        /// </summary>
        public static string EditMqttDataDialog_TheMaximumAmountOfRowsWhichAreSavedInTheDatasource_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TheMaximumAmountOfRowsWhichAreSavedInTheDatasource_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The port which is used to connect to the server. If you do not know this, please contact the operator of the MQTT server.
        /// </summary>
        public static string EditMqttDataDialog_ThePortWhichIsUsedToConnectToTheServer_IfYouDoNotKnowThis_Pl {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_ThePortWhichIsUsedToConnectToTheServer_IfYouDoNotKnowThis_Pl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The titles of all subscribed topic filters..
        /// </summary>
        public static string EditMqttDataDialog_TheTitlesOfAllSubscribedTopicFilters_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TheTitlesOfAllSubscribedTopicFilters_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   This column contains all subscribed mqtt topic filters..
        /// </summary>
        public static string EditMqttDataDialog_ThisColumnContainsAllSubscribedMQTTTopicFilters_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_ThisColumnContainsAllSubscribedMQTTTopicFilters_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   This column contains the quality of service for each subscription..
        /// </summary>
        public static string EditMqttDataDialog_ThisColumnContainsTheQualityOfServiceForEachSubscription_ {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_ThisColumnContainsTheQualityOfServiceForEachSubscription_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Topic filter.
        /// </summary>
        public static string EditMqttDataDialog_TopicFilter {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_TopicFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Update certificate.
        /// </summary>
        public static string EditMqttDataDialog_UpdateCertificate {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_UpdateCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Use datapaths.
        /// </summary>
        public static string EditMqttDataDialog_UseDatapaths {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_UseDatapaths", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Use TLS.
        /// </summary>
        public static string EditMqttDataDialog_UseTLS {
            get {
                return ResourceManager.GetString("EditMqttDataDialog_UseTLS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Access token URL.
        /// </summary>
        public static string EditOAuthServerDialog_AccessTokenURL {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_AccessTokenURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Access type (if required).
        /// </summary>
        public static string EditOAuthServerDialog_AccessType_ifRequired_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_AccessType_ifRequired_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Additional parameter required for example by the Google Cloud Platform..
        /// </summary>
        public static string EditOAuthServerDialog_AdditionalParameterRequiredForExampleByTheGoogleCloudPlatfor {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_AdditionalParameterRequiredForExampleByTheGoogleCloudPlatfor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Authorisation URL.
        /// </summary>
        public static string EditOAuthServerDialog_AuthorisationURL {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_AuthorisationURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Callback URL.
        /// </summary>
        public static string EditOAuthServerDialog_CallbackURL {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_CallbackURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Client secret.
        /// </summary>
        public static string EditOAuthServerDialog_ClientSecret {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_ClientSecret", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Collection of predefined URLs for specific sources..
        /// </summary>
        public static string EditOAuthServerDialog_CollectionOfPredefinedURLsForSpecificSources_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_CollectionOfPredefinedURLsForSpecificSources_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Email must not be empty..
        /// </summary>
        public static string EditOAuthServerDialog_EmailMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_EmailMustNotBeEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Grant type.
        /// </summary>
        public static string EditOAuthServerDialog_GrantType {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_GrantType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Password must not be empty..
        /// </summary>
        public static string EditOAuthServerDialog_PasswordMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_PasswordMustNotBeEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Presets.
        /// </summary>
        public static string EditOAuthServerDialog_Presets {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_Presets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Requesting an authorization token was not Possible..
        /// </summary>
        public static string EditOAuthServerDialog_RequestingAnAuthorizationTokenWasNotPossible_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_RequestingAnAuthorizationTokenWasNotPossible_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Request token.
        /// </summary>
        public static string EditOAuthServerDialog_RequestToken {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_RequestToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Request URL.
        /// </summary>
        public static string EditOAuthServerDialog_RequestURL {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_RequestURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Required for the OAuth protocol flow. It must match the callback URL.
        /// </summary>
        public static string EditOAuthServerDialog_RequiredForTheOAuthProtocolFlow_ItMustMatchTheCallbackURL_Re {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_RequiredForTheOAuthProtocolFlow_ItMustMatchTheCallbackURL_Re", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Scope.
        /// </summary>
        public static string EditOAuthServerDialog_Scope {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_Scope", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The access token URL must not be empty..
        /// </summary>
        public static string EditOAuthServerDialog_TheAccessTokenURLMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheAccessTokenURLMustNotBeEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The client ID must not be empty..
        /// </summary>
        public static string EditOAuthServerDialog_TheClientIDMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheClientIDMustNotBeEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The email of the registered user..
        /// </summary>
        public static string EditOAuthServerDialog_TheEmailOfTheRegisteredUser_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheEmailOfTheRegisteredUser_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The endpoint for the authorization server, used to exchange the authorization code with an access token..
        /// </summary>
        public static string EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToExchangeTheAuthor {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToExchangeTheAuthor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The endpoint for the authorization server, used to get the authorization code..
        /// </summary>
        public static string EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToGetTheAuthorizati {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheEndpointForTheAuthorizationServer_UsedToGetTheAuthorizati", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The grant type specifies which OAuth procedure is used. In most cases this is just authorization code..
        /// </summary>
        public static string EditOAuthServerDialog_TheGrantTypeSpecifiesWhichOAuthProcedureIsUsed_InMostCasesTh {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheGrantTypeSpecifiesWhichOAuthProcedureIsUsed_InMostCasesTh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The password of the registered user..
        /// </summary>
        public static string EditOAuthServerDialog_ThePasswordOfTheRegisteredUser_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_ThePasswordOfTheRegisteredUser_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The scope of the request. It may have multiple space-delimited values..
        /// </summary>
        public static string EditOAuthServerDialog_TheScopeOfTheRequest_ItMayHaveMultipleSpace_delimitedValues_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheScopeOfTheRequest_ItMayHaveMultipleSpace_delimitedValues_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The URL for the initial request is missing..
        /// </summary>
        public static string EditOAuthServerDialog_TheURLForTheInitialRequestIsMissing_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_TheURLForTheInitialRequestIsMissing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   URL used for the initial request..
        /// </summary>
        public static string EditOAuthServerDialog_URLUsedForTheInitialRequest_ {
            get {
                return ResourceManager.GetString("EditOAuthServerDialog_URLUsedForTheInitialRequest_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add OData data.
        /// </summary>
        public static string EditOdataDataDialog_AddODataData {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_AddODataData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Could not load metadata..
        /// </summary>
        public static string EditOdataDataDialog_CouldNotLoadMetadata_ {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_CouldNotLoadMetadata_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit OData data.
        /// </summary>
        public static string EditOdataDataDialog_EditODataData {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_EditODataData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Entity properties.
        /// </summary>
        public static string EditOdataDataDialog_EntityProperties {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_EntityProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Entity sets.
        /// </summary>
        public static string EditOdataDataDialog_EntitySets {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_EntitySets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Filter string.
        /// </summary>
        public static string EditOdataDataDialog_FilterString {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_FilterString", resourceCulture);
            }
        }
        
        public static string EditOdataDataDialog_Https_help_obdenix_com_data_sources_07_en_odata_html {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_Https_help_obdenix_com_data_sources_07_en_odata_html", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Load.
        /// </summary>
        public static string EditOdataDataDialog_Load {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_Load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Loading metadata....
        /// </summary>
        public static string EditOdataDataDialog_LoadingMetadata_ {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_LoadingMetadata_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Select entity property..
        /// </summary>
        public static string EditOdataDataDialog_SelectEntityProperty_ {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_SelectEntityProperty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Select entity set..
        /// </summary>
        public static string EditOdataDataDialog_SelectEntitySet_ {
            get {
                return ResourceManager.GetString("EditOdataDataDialog_SelectEntitySet_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   No ODBC connection could be found. Please install an ODBC connection..
        /// </summary>
        public static string EditOdbcConnectionInfo_NoODBCConnectionCouldBeFound_ {
            get {
                return ResourceManager.GetString("EditOdbcConnectionInfo_NoODBCConnectionCouldBeFound_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add ODBC data.
        /// </summary>
        public static string EditOdbcDataDialog_AddODBCData {
            get {
                return ResourceManager.GetString("EditOdbcDataDialog_AddODBCData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit ODBC data.
        /// </summary>
        public static string EditOdbcDataDialog_EditODBCData {
            get {
                return ResourceManager.GetString("EditOdbcDataDialog_EditODBCData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add manually.
        /// </summary>
        public static string EditOpcUADataDialog_AddManually {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_AddManually", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add OPCUA data.
        /// </summary>
        public static string EditOpcUADataDialog_AddOPCUAData {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_AddOPCUAData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   All server certificates are classified as trusted..
        /// </summary>
        public static string EditOpcUADataDialog_AllServerCertificatesAreClassifiedAsTrusted_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_AllServerCertificatesAreClassifiedAsTrusted_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Browse.
        /// </summary>
        public static string EditOpcUADataDialog_Browse {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_Browse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Communication type.
        /// </summary>
        public static string EditOpcUADataDialog_CommunicationType {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_CommunicationType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Connecting to OPCUA server to get endpoints....
        /// </summary>
        public static string EditOpcUADataDialog_ConnectingToOPCUAServerToGetEndpoints_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ConnectingToOPCUAServerToGetEndpoints_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Could not connect to OPCUA server. {0}.
        /// </summary>
        public static string EditOpcUADataDialog_CouldNotConnectToOPCUAServer_0_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_CouldNotConnectToOPCUAServer_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Could not load OPCUA endpoints.
        /// </summary>
        public static string EditOpcUADataDialog_CouldNotLoadOPCUAEndpoints {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_CouldNotLoadOPCUAEndpoints", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit OPCUA data.
        /// </summary>
        public static string EditOpcUADataDialog_EditOPCUAData {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_EditOPCUAData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit settings.
        /// </summary>
        public static string EditOpcUADataDialog_EditSettings {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_EditSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Endpoint.
        /// </summary>
        public static string EditOpcUADataDialog_Endpoint {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_Endpoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Internal error. The OPCUA namespace table could not be found..
        /// </summary>
        public static string EditOpcUADataDialog_InternalError_OPCUANamespaceTableNotFound_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_InternalError_OPCUANamespaceTableNotFound_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Internal error. The application instance of the inner connection must be null..
        /// </summary>
        public static string EditOpcUADataDialog_InternalError_TheApplicationInstanceOfTheInnerConnectionMust {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_InternalError_TheApplicationInstanceOfTheInnerConnectionMust", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Manage server certificates.
        /// </summary>
        public static string EditOpcUADataDialog_ManageServerCertificates {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ManageServerCertificates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Manage subscriptions.
        /// </summary>
        public static string EditOpcUADataDialog_ManageSubscriptions {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ManageSubscriptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   No endpoints loaded.
        /// </summary>
        public static string EditOpcUADataDialog_NoEndpointsLoaded {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_NoEndpointsLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Queue size must be greater than 0..
        /// </summary>
        public static string EditOpcUADataDialog_QueueSizeMustBeGreaterThan0_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_QueueSizeMustBeGreaterThan0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Server url.
        /// </summary>
        public static string EditOpcUADataDialog_ServerURL {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ServerURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Show certificate.
        /// </summary>
        public static string EditOpcUADataDialog_ShowCertificate {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ShowCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Show client certificate.
        /// </summary>
        public static string EditOpcUADataDialog_ShowClientCertificate {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_ShowClientCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The display name of the node (given by the server).
        /// </summary>
        public static string EditOpcUADataDialog_TheDisplayNameOfTheNode_GivenByTheServer_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TheDisplayNameOfTheNode_GivenByTheServer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The last known OPCUA node ID..
        /// </summary>
        public static string EditOpcUADataDialog_TheLastKnownOPCUANodeID_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TheLastKnownOPCUANodeID_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The server url is not in a valid format..
        /// </summary>
        public static string EditOpcUADataDialog_TheServerUrlIsNotInAValidFormat_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TheServerUrlIsNotInAValidFormat_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The size of the queue must be an integer..
        /// </summary>
        public static string EditOpcUADataDialog_TheSizeOfTheQueueMustBeAnInteger_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TheSizeOfTheQueueMustBeAnInteger_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The title of the column which represents this node in simple mode..
        /// </summary>
        public static string EditOpcUADataDialog_TheTitleOfTheColumnWhichRepresentsThisNodeInSimpleMode_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TheTitleOfTheColumnWhichRepresentsThisNodeInSimpleMode_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Title must be unique..
        /// </summary>
        public static string EditOpcUADataDialog_TitleMustBeUnique_ {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TitleMustBeUnique_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Trust all.
        /// </summary>
        public static string EditOpcUADataDialog_TrustAll {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_TrustAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   When changing the communication type, all subscriptions of object nodes will be removed..
        /// </summary>
        public static string EditOpcUADataDialog_WhenChangingTheCommunicationType_AllSubscriptionsOfObjectNod {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_WhenChangingTheCommunicationType_AllSubscriptionsOfObjectNod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   With the communication type variables, only variable nodes can be subscribed..
        /// </summary>
        public static string EditOpcUADataDialog_WithTheCommunicationTypeVariables_OnlyVariableNodesCanBeSubs {
            get {
                return ResourceManager.GetString("EditOpcUADataDialog_WithTheCommunicationTypeVariables_OnlyVariableNodesCanBeSubs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Could not connect to server..
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_CouldNotConnectToServer_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_CouldNotConnectToServer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit OPCUA subscription.
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_EditOPCUASubscription {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_EditOPCUASubscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Event filter.
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_EventFilter {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_EventFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Events can only be defined for object nodes..
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_EventsCanOnlyBeDefinedForObjectNodes_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_EventsCanOnlyBeDefinedForObjectNodes_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fetch node info.
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_FetchNodeInfo {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_FetchNodeInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Identifier must not be empty..
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_IdentifierMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_IdentifierMustNotBeEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Internal error. OPCUAConnection is null..
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_InternalError_OPCUAConnectionIsNull_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_InternalError_OPCUAConnectionIsNull_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Namespace.
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_Namespace {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_Namespace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   New OPCUA subscription item.
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_NewOPCUASubscriptionItem {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_NewOPCUASubscriptionItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Node class.
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_NodeClass {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_NodeClass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Node could not be fetched..
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_NodeCouldNotBeFetched_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_NodeCouldNotBeFetched_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Scalar.
        /// </summary>
        public static string EditOpcUaSubscriptionDataItemDialog_Scalar {
            get {
                return ResourceManager.GetString("EditOpcUaSubscriptionDataItemDialog_Scalar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The following warnings are detected:.
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_TheFollowingWarningsAreDetected_ {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheFollowingWarningsAreDetected_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The identifier of the selected OPCUA node: ({0}) is not scriptable, but the scripting flag is on. The datasource will not be scriptable..
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_TheIdentifierOfTheSelectedOPCUANode_Scriptable_ButTheScriptI {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheIdentifierOfTheSelectedOPCUANode_Scriptable_ButTheScriptI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The namespace of the selected OPCUA node: ({0}) is not scriptable, but the scripting flag is on. The datasource will not be scriptable..
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_TheNamespaceOfTheSelectedOPCUANode_Scriptable_ButTheScriptIs {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheNamespaceOfTheSelectedOPCUANode_Scriptable_ButTheScriptIs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The title of this monitored item. Corresponds to the matching column name of the datasource without the prefix in case of simple data parsing..
        /// </summary>
        public static string EditOpcUASubscriptionDataItemDialog_TheTitleOfThisMonitoredItem_CorrespondsToTheMatchingColumnNa {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionDataItemDialog_TheTitleOfThisMonitoredItem_CorrespondsToTheMatchingColumnNa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Value rank.
        /// </summary>
        public static string EditOpcUaSubscriptionDataItemDialog_ValueRank {
            get {
                return ResourceManager.GetString("EditOpcUaSubscriptionDataItemDialog_ValueRank", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit subscription settings.
        /// </summary>
        public static string EditOpcUASubscriptionSettingsDialog_EditSubscriptionSettings {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_EditSubscriptionSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Keep alive count.
        /// </summary>
        public static string EditOpcUASubscriptionSettingsDialog_KeepAliveCount {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_KeepAliveCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Lifetime count.
        /// </summary>
        public static string EditOpcUASubscriptionSettingsDialog_LifetimeCount {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_LifetimeCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Max notifications per publish.
        /// </summary>
        public static string EditOpcUASubscriptionSettingsDialog_Max_NotificationsPerPublish {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_Max_NotificationsPerPublish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Priority.
        /// </summary>
        public static string EditOpcUASubscriptionSettingsDialog_Priority {
            get {
                return ResourceManager.GetString("EditOpcUASubscriptionSettingsDialog_Priority", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
