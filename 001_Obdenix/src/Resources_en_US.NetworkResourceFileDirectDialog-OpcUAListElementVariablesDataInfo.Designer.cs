namespace Obdenix {
    public partial class Resources_en_US {
        
        public static string NetworkResourceFileDirectDialog_PleaseEnterAValidDomain {
            get {
                return ResourceManager.GetString("NetworkResourceFileDirectDialog_PleaseEnterAValidDomain", resourceCulture);
            }
        }
        
        public static string NetworkResourceFileDirectDialog_PleaseEnterAValidPassword {
            get {
                return ResourceManager.GetString("NetworkResourceFileDirectDialog_PleaseEnterAValidPassword", resourceCulture);
            }
        }
        
        public static string NetworkResourceFileDirectDialog_PleaseEnterAValidUserName {
            get {
                return ResourceManager.GetString("NetworkResourceFileDirectDialog_PleaseEnterAValidUserName", resourceCulture);
            }
        }
        
        public static string NetworkResourceFileDirectDialog_UNCFilePathOfTheFileInTheNetworkDrive_Example_Server_Folder_ {
            get {
                return ResourceManager.GetString("NetworkResourceFileDirectDialog_UNCFilePathOfTheFileInTheNetworkDrive_Example_Server_Folder_", resourceCulture);
            }
        }
        
        public static string NetworkShareFileDirectResourceInfo_File_0_DoesNotExists {
            get {
                return ResourceManager.GetString("NetworkShareFileDirectResourceInfo_File_0_DoesNotExists", resourceCulture);
            }
        }
        
        public static string NetworkShareFileDirectResourceInfo_PleaseProvideAUserNameAndADomain_domain_username_ {
            get {
                return ResourceManager.GetString("NetworkShareFileDirectResourceInfo_PleaseProvideAUserNameAndADomain_domain_username_", resourceCulture);
            }
        }
        
        public static string NewChartSeriesDialog_DisplayColumn {
            get {
                return ResourceManager.GetString("NewChartSeriesDialog_DisplayColumn", resourceCulture);
            }
        }
        
        public static string NewChartSeriesDialog_Lists {
            get {
                return ResourceManager.GetString("NewChartSeriesDialog_Lists", resourceCulture);
            }
        }
        
        public static string NewChartSeriesDialog_NewChartSeries {
            get {
                return ResourceManager.GetString("NewChartSeriesDialog_NewChartSeries", resourceCulture);
            }
        }
        
        public static string NewChartSeriesDialog_PleaseSelectTheDisplayColumnForTheNewChartSeries_ {
            get {
                return ResourceManager.GetString("NewChartSeriesDialog_PleaseSelectTheDisplayColumnForTheNewChartSeries_", resourceCulture);
            }
        }
        
        public static string NewChartSeriesDialog_PleaseSelectTheListForTheNewChartSeries_ {
            get {
                return ResourceManager.GetString("NewChartSeriesDialog_PleaseSelectTheListForTheNewChartSeries_", resourceCulture);
            }
        }
        
        public static string NewChartSeriesDialog_PleaseSelectTheTitleForTheNewChartSeries_ {
            get {
                return ResourceManager.GetString("NewChartSeriesDialog_PleaseSelectTheTitleForTheNewChartSeries_", resourceCulture);
            }
        }
        
        public static string NewChartSeriesDialog_PleaseSelectTheValueColumnForTheNewChartSeries_ {
            get {
                return ResourceManager.GetString("NewChartSeriesDialog_PleaseSelectTheValueColumnForTheNewChartSeries_", resourceCulture);
            }
        }
        
        public static string NewChartSeriesDialog_TheValueAndDisplayColumnCannotBeTheSameForTheNewChartSeries_ {
            get {
                return ResourceManager.GetString("NewChartSeriesDialog_TheValueAndDisplayColumnCannotBeTheSameForTheNewChartSeries_", resourceCulture);
            }
        }
        
        public static string NewColumnNameDialog_Element {
            get {
                return ResourceManager.GetString("NewColumnNameDialog_Element", resourceCulture);
            }
        }
        
        public static string NewColumnNameDialog_NewColumn {
            get {
                return ResourceManager.GetString("NewColumnNameDialog_NewColumn", resourceCulture);
            }
        }
        
        public static string NewColumnNameDialogViewModel_ColumnNameIsAlreadyDefined_ {
            get {
                return ResourceManager.GetString("NewColumnNameDialogViewModel_ColumnNameIsAlreadyDefined_", resourceCulture);
            }
        }
        
        public static string NewDomainNameOrIPAddressDialog_NameIsAlreadyDefinedInList_ {
            get {
                return ResourceManager.GetString("NewDomainNameOrIPAddressDialog_NameIsAlreadyDefinedInList_", resourceCulture);
            }
        }
        
        public static string NewDomainNameOrIPAddressDialog_NameMustBeAValidHostName_ {
            get {
                return ResourceManager.GetString("NewDomainNameOrIPAddressDialog_NameMustBeAValidHostName_", resourceCulture);
            }
        }
        
        public static string NewDomainNameOrIPAddressDialog_NameMustBeAValidIPAddress_ {
            get {
                return ResourceManager.GetString("NewDomainNameOrIPAddressDialog_NameMustBeAValidIPAddress_", resourceCulture);
            }
        }
        
        public static string NewDomainNameOrIPAddressDialog_NameMustBeDefined_CannotBeEmpty_ {
            get {
                return ResourceManager.GetString("NewDomainNameOrIPAddressDialog_NameMustBeDefined_CannotBeEmpty_", resourceCulture);
            }
        }
        
        public static string NewDomainNameOrIPAddressDialog_NewDomainName {
            get {
                return ResourceManager.GetString("NewDomainNameOrIPAddressDialog_NewDomainName", resourceCulture);
            }
        }
        
        public static string NewDomainNameOrIPAddressDialog_NewIPAddress {
            get {
                return ResourceManager.GetString("NewDomainNameOrIPAddressDialog_NewIPAddress", resourceCulture);
            }
        }
        
        public static string NewDomainNameOrIPAddressDialog_NewName {
            get {
                return ResourceManager.GetString("NewDomainNameOrIPAddressDialog_NewName", resourceCulture);
            }
        }
        
        public static string NewFolderNameDialog_FolderName {
            get {
                return ResourceManager.GetString("NewFolderNameDialog_FolderName", resourceCulture);
            }
        }
        
        public static string NewFolderNameDialog_NewFolderName {
            get {
                return ResourceManager.GetString("NewFolderNameDialog_NewFolderName", resourceCulture);
            }
        }
        
        public static string NewFolderNameDialogViewModel_FolderNameAlreadyExistsAtTheCurrentLevel_ {
            get {
                return ResourceManager.GetString("NewFolderNameDialogViewModel_FolderNameAlreadyExistsAtTheCurrentLevel_", resourceCulture);
            }
        }
        
        public static string NewFolderNameDialogViewModel_FolderNameMustBeDefined_ {
            get {
                return ResourceManager.GetString("NewFolderNameDialogViewModel_FolderNameMustBeDefined_", resourceCulture);
            }
        }
        
        public static string NewFolderNameDialogViewModel_FolderNameMustBeValidFolderName_ {
            get {
                return ResourceManager.GetString("NewFolderNameDialogViewModel_FolderNameMustBeValidFolderName_", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_ApplicationURI {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_ApplicationURI", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_ApplicationURIMustBeDefined_CannotBeAnEmptyString_ {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_ApplicationURIMustBeDefined_CannotBeAnEmptyString_", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_AtLeastOneDomainNameOrIPAddressMustBeDefined_ {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_AtLeastOneDomainNameOrIPAddressMustBeDefined_", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_CertificateValidity {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_CertificateValidity", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_CommonName {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_CommonName", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_CommonNameMustBeDefined_CannotBeAnEmptyString_ {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_CommonNameMustBeDefined_CannotBeAnEmptyString_", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_Country {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_Country", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_CreatingNewCertificate_ {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_CreatingNewCertificate_", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_DomainNames {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_DomainNames", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_IPAddresses {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_IPAddresses", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_Locality {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_Locality", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_NewOPCUAClientCertificate {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_NewOPCUAClientCertificate", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_Organization {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_Organization", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_OrganizationMustBeDefined_CannotBeAnEmptyString_ {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_OrganizationMustBeDefined_CannotBeAnEmptyString_", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_OrganizationUnit {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_OrganizationUnit", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_RSAKeyStrength {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_RSAKeyStrength", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_SignatureAlgorithm {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_SignatureAlgorithm", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_State {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_State", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_TwoLetterCode_E_g_DE_US_ {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_TwoLetterCode_E_g_DE_US_", resourceCulture);
            }
        }
        
        public static string NewOpcUAClientCertificateDialog_UnableToCreateClientCertificate_ {
            get {
                return ResourceManager.GetString("NewOpcUAClientCertificateDialog_UnableToCreateClientCertificate_", resourceCulture);
            }
        }
        
        public static string NewQuerySourceDialog_NewQuerySource {
            get {
                return ResourceManager.GetString("NewQuerySourceDialog_NewQuerySource", resourceCulture);
            }
        }
        
        public static string NewQuerySourceDialog_TheSourceNameIsAlreadyDefined_ {
            get {
                return ResourceManager.GetString("NewQuerySourceDialog_TheSourceNameIsAlreadyDefined_", resourceCulture);
            }
        }
        
        public static string NewQuerySourceDialog_TheSourceNameIsNotAValidName_ {
            get {
                return ResourceManager.GetString("NewQuerySourceDialog_TheSourceNameIsNotAValidName_", resourceCulture);
            }
        }
        
        public static string NewQuerySourceDialog_TheSourceNameMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("NewQuerySourceDialog_TheSourceNameMustNotBeEmpty_", resourceCulture);
            }
        }
        
        public static string OAutAuthorisationDialog_Authorization {
            get {
                return ResourceManager.GetString("OAutAuthorisationDialog_Authorization", resourceCulture);
            }
        }
        
        public static string OAutAuthorisationDialog_InternalError_UnknownDialogType {
            get {
                return ResourceManager.GetString("OAutAuthorisationDialog_InternalError_UnknownDialogType", resourceCulture);
            }
        }
        
        public static string OAuthGenericAuthorisationDialog_OAuthLogin {
            get {
                return ResourceManager.GetString("OAuthGenericAuthorisationDialog_OAuthLogin", resourceCulture);
            }
        }
        
        public static string OAuthHelper_NoResponseWasReceivedFromTheServerWhenTheRequestTokenWasRequ {
            get {
                return ResourceManager.GetString("OAuthHelper_NoResponseWasReceivedFromTheServerWhenTheRequestTokenWasRequ", resourceCulture);
            }
        }
        
        public static string OAuthHelper_TheAuthorisationTokenIsMissing_ {
            get {
                return ResourceManager.GetString("OAuthHelper_TheAuthorisationTokenIsMissing_", resourceCulture);
            }
        }
        
        public static string OAuthHelper_TheRefreshTokenIsMissing_ {
            get {
                return ResourceManager.GetString("OAuthHelper_TheRefreshTokenIsMissing_", resourceCulture);
            }
        }
        
        public static string OAuthServerInformation_AnMailaddressMustBeSpecified_ {
            get {
                return ResourceManager.GetString("OAuthServerInformation_AnMailaddressMustBeSpecified_", resourceCulture);
            }
        }
        
        public static string OAuthServerInformation_AnPasswordMustBeSpecified_ {
            get {
                return ResourceManager.GetString("OAuthServerInformation_AnPasswordMustBeSpecified_", resourceCulture);
            }
        }
        
        public static string OAuthServerInformation_ForTheInitialRequestAnURLHasToBeSpecified_ {
            get {
                return ResourceManager.GetString("OAuthServerInformation_ForTheInitialRequestAnURLHasToBeSpecified_", resourceCulture);
            }
        }
        
        public static string OAuthServerInformation_OAuth1 {
            get {
                return ResourceManager.GetString("OAuthServerInformation_OAuth1", resourceCulture);
            }
        }
        
        public static string OAuthServerInformation_OAuth2_AuthorizationCodeFlow {
            get {
                return ResourceManager.GetString("OAuthServerInformation_OAuth2_AuthorizationCodeFlow", resourceCulture);
            }
        }
        
        public static string OAuthServerInformation_OAuth2_ClientCredentialsGrant {
            get {
                return ResourceManager.GetString("OAuthServerInformation_OAuth2_ClientCredentialsGrant", resourceCulture);
            }
        }
        
        public static string OAuthServerInformation_OAuth2_ImplicitGrant {
            get {
                return ResourceManager.GetString("OAuthServerInformation_OAuth2_ImplicitGrant", resourceCulture);
            }
        }
        
        public static string OAuthServerInformation_OAuth2_PasswordGrant {
            get {
                return ResourceManager.GetString("OAuthServerInformation_OAuth2_PasswordGrant", resourceCulture);
            }
        }
        
        public static string OAuthServerInformation_TheAccessTokenURLIsMissing_ {
            get {
                return ResourceManager.GetString("OAuthServerInformation_TheAccessTokenURLIsMissing_", resourceCulture);
            }
        }
        
        public static string OAuthServerInformation_TheAuthorisationURLIsMissing_ {
            get {
                return ResourceManager.GetString("OAuthServerInformation_TheAuthorisationURLIsMissing_", resourceCulture);
            }
        }
        
        public static string OAuthServerInformation_TheClientIDIsMissing_ {
            get {
                return ResourceManager.GetString("OAuthServerInformation_TheClientIDIsMissing_", resourceCulture);
            }
        }
        
        public static string ObjectElementInfo_AtLeastOneObjectPropertyIsDefinedMoreThanOnceForObjectElemen {
            get {
                return ResourceManager.GetString("ObjectElementInfo_AtLeastOneObjectPropertyIsDefinedMoreThanOnceForObjectElemen", resourceCulture);
            }
        }
        
        public static string ObjectElementInfo_AtLeastOneObjectPropertyMustBeDefinedForObjectElement_ {
            get {
                return ResourceManager.GetString("ObjectElementInfo_AtLeastOneObjectPropertyMustBeDefinedForObjectElement_", resourceCulture);
            }
        }
        
        public static string ODataHelper_ODataURIIsNotValid_ {
            get {
                return ResourceManager.GetString("ODataHelper_ODataURIIsNotValid_", resourceCulture);
            }
        }
        
        public static string ODataHelper_UnableToReadAndProcessODataMetadata_ {
            get {
                return ResourceManager.GetString("ODataHelper_UnableToReadAndProcessODataMetadata_", resourceCulture);
            }
        }
        
        public static string ODataHelper_UnknownDataType_0_ {
            get {
                return ResourceManager.GetString("ODataHelper_UnknownDataType_0_", resourceCulture);
            }
        }
        
        public static string ODataHelper_YouMustBeCorrectlyAuthenticated_PleaseEnterTheCredentialsFor {
            get {
                return ResourceManager.GetString("ODataHelper_YouMustBeCorrectlyAuthenticated_PleaseEnterTheCredentialsFor", resourceCulture);
            }
        }
        
        public static string ODataListElementInfo_EntitySetMustBeDefinedForODataList_ {
            get {
                return ResourceManager.GetString("ODataListElementInfo_EntitySetMustBeDefinedForODataList_", resourceCulture);
            }
        }
        
        public static string ODataListElementInfo_EntityTypeMustBeDefinedForODataList_ {
            get {
                return ResourceManager.GetString("ODataListElementInfo_EntityTypeMustBeDefinedForODataList_", resourceCulture);
            }
        }
        
        public static string ODataPreviewDialog_ODataPreview {
            get {
                return ResourceManager.GetString("ODataPreviewDialog_ODataPreview", resourceCulture);
            }
        }
        
        public static string ODataPreviewDialog_QueryingODataService_ {
            get {
                return ResourceManager.GetString("ODataPreviewDialog_QueryingODataService_", resourceCulture);
            }
        }
        
        public static string ODataPreviewDialog_TheDefinedColumnsAreNotMatchingWithTheODataDefinition_ {
            get {
                return ResourceManager.GetString("ODataPreviewDialog_TheDefinedColumnsAreNotMatchingWithTheODataDefinition_", resourceCulture);
            }
        }
        
        public static string ODataPreviewDialog_UnableToReadAndProcessODataStream_ {
            get {
                return ResourceManager.GetString("ODataPreviewDialog_UnableToReadAndProcessODataStream_", resourceCulture);
            }
        }
        
        public static string OdbcConnectionInfo_NoConnectionStringSpecified {
            get {
                return ResourceManager.GetString("OdbcConnectionInfo_NoConnectionStringSpecified", resourceCulture);
            }
        }
        
        public static string OdbcListElementInfo_NoStatementSpecified {
            get {
                return ResourceManager.GetString("OdbcListElementInfo_NoStatementSpecified", resourceCulture);
            }
        }
        
        public static string OpcUaAuthenticationType_Anonymous {
            get {
                return ResourceManager.GetString("OpcUaAuthenticationType_Anonymous", resourceCulture);
            }
        }
        
        public static string OpcUaCommunicationType_Methods {
            get {
                return ResourceManager.GetString("OpcUaCommunicationType_Methods", resourceCulture);
            }
        }
        
        public static string OpcUaConnectionInfo_SessionTimeoutShouldBeAtLeast1000ForOPCUAList_0_ {
            get {
                return ResourceManager.GetString("OpcUaConnectionInfo_SessionTimeoutShouldBeAtLeast1000ForOPCUAList_0_", resourceCulture);
            }
        }
        
        public static string OpcUaConnectionInfo_TheClientCertificateUsedDoesNotHaveAPrivateKey_PleaseUseACer {
            get {
                return ResourceManager.GetString("OpcUaConnectionInfo_TheClientCertificateUsedDoesNotHaveAPrivateKey_PleaseUseACer", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_ASubscriptionCouldNotBeRemoved_TheServerMayBeUnreachable_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_ASubscriptionCouldNotBeRemoved_TheServerMayBeUnreachable_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_CannotSubscribeToNode_0_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_CannotSubscribeToNode_0_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_ConnectionToServerCouldNotBeEstablished_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_ConnectionToServerCouldNotBeEstablished_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_CouldNotConnectToOPCUAServer_0_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_CouldNotConnectToOPCUAServer_0_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_CouldNotFetchOPCUANode_rError_0_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_CouldNotFetchOPCUANode_rError_0_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_CouldNotSubscribeToEventNs_0_Name_1_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_CouldNotSubscribeToEventNs_0_Name_1_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_CouldNotSubscribeToNode_0_ServerReturned_1_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_CouldNotSubscribeToNode_0_ServerReturned_1_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_InternalError_CouldNotFindFunctionsToUpdateShownTable_TryRec {
            get {
                return ResourceManager.GetString("OpcUaDataClient_InternalError_CouldNotFindFunctionsToUpdateShownTable_TryRec", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_InternalError_ProvidedListElementDoesNotFeatureOPCUACommunic {
            get {
                return ResourceManager.GetString("OpcUaDataClient_InternalError_ProvidedListElementDoesNotFeatureOPCUACommunic", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_NoConnectedSessionFoundForOPCUAList_0_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_NoConnectedSessionFoundForOPCUAList_0_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_NodeIdFor_0_NotFound_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_NodeIdFor_0_NotFound_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_NoVariablesFoundToFetch_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_NoVariablesFoundToFetch_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_OPCUAReadCanceled_r_r_0_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_OPCUAReadCanceled_r_r_0_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_ServerCertificateInvalid {
            get {
                return ResourceManager.GetString("OpcUaDataClient_ServerCertificateInvalid", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_SubscriptionForCommunicationType_0_IsNotSupported_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_SubscriptionForCommunicationType_0_IsNotSupported_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_TheClientCertificateCannotBeValidated_CheckIfItIsStillValid_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_TheClientCertificateCannotBeValidated_CheckIfItIsStillValid_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_TheClientCertificateCouldNotBeValidated_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_TheClientCertificateCouldNotBeValidated_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_TheServerDidNotTrustTheClientCertificate_AddTheClientCertifi {
            get {
                return ResourceManager.GetString("OpcUaDataClient_TheServerDidNotTrustTheClientCertificate_AddTheClientCertifi", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_UnableToReadValueFor_0_OfOPCUADataSource_1_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_UnableToReadValueFor_0_OfOPCUADataSource_1_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_UnableToReadValueFor_0_OfOPCUADataSource_1_Error_2_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_UnableToReadValueFor_0_OfOPCUADataSource_1_Error_2_", resourceCulture);
            }
        }
        
        public static string OpcUaDataClient_UnableToUpdateVariablesForOPCUADataSource_0_ {
            get {
                return ResourceManager.GetString("OpcUaDataClient_UnableToUpdateVariablesForOPCUADataSource_0_", resourceCulture);
            }
        }
        
        public static string OpcUAHelper_CannotLocateCertificateFolder_TemporaryPackageFolderPathNotF {
            get {
                return ResourceManager.GetString("OpcUAHelper_CannotLocateCertificateFolder_TemporaryPackageFolderPathNotF", resourceCulture);
            }
        }
        
        public static string OpcUAHelper_Connecting {
            get {
                return ResourceManager.GetString("OpcUAHelper_Connecting", resourceCulture);
            }
        }
        
        public static string OpcUAHelper_ConnectionSuccessfull {
            get {
                return ResourceManager.GetString("OpcUAHelper_ConnectionSuccessfull", resourceCulture);
            }
        }
        
        public static string OpcUAHelper_CouldNotConnect_TheServerCertificateIsNotTrusted_ {
            get {
                return ResourceManager.GetString("OpcUAHelper_CouldNotConnect_TheServerCertificateIsNotTrusted_", resourceCulture);
            }
        }
        
        public static string OpcUAHelper_CouldNotFetchOPCUAEndpointsFor_0_Error_1_ {
            get {
                return ResourceManager.GetString("OpcUAHelper_CouldNotFetchOPCUAEndpointsFor_0_Error_1_", resourceCulture);
            }
        }
        
        public static string OpcUAHelper_OPCUAEndpointDiscoveryHasBeenCanceled_ {
            get {
                return ResourceManager.GetString("OpcUAHelper_OPCUAEndpointDiscoveryHasBeenCanceled_", resourceCulture);
            }
        }
        
        public static string OpcUAHelper_TheSelectedMethodContainsAtLeastOneMulti_dimensionalArrayAsI {
            get {
                return ResourceManager.GetString("OpcUAHelper_TheSelectedMethodContainsAtLeastOneMulti_dimensionalArrayAsI", resourceCulture);
            }
        }
        
        public static string OpcUAHelper_TheSelectedMethodContainsAtLeastOneMulti_dimensionalArrayAsO {
            get {
                return ResourceManager.GetString("OpcUAHelper_TheSelectedMethodContainsAtLeastOneMulti_dimensionalArrayAsO", resourceCulture);
            }
        }
        
        public static string OpcUAHelper_ToUseTheObjectModelYouFirstNeedToConnectToTheServer_0_DoYouW {
            get {
                return ResourceManager.GetString("OpcUAHelper_ToUseTheObjectModelYouFirstNeedToConnectToTheServer_0_DoYouW", resourceCulture);
            }
        }
        
        public static string OpcUaListElementApplicationInstanceInfo_ApplicationInstanceURIMustBeDefinedForOPCUAList_ {
            get {
                return ResourceManager.GetString("OpcUaListElementApplicationInstanceInfo_ApplicationInstanceURIMustBeDefinedForOPCUAList_", resourceCulture);
            }
        }
        
        public static string OpcUaListElementCommunicationItemInfo_OPCUANamespaceIsInvalid_NamespacesMustBeDefinedAsURIOrNumber {
            get {
                return ResourceManager.GetString("OpcUaListElementCommunicationItemInfo_OPCUANamespaceIsInvalid_NamespacesMustBeDefinedAsURIOrNumber", resourceCulture);
            }
        }
        
        public static string OpcUaListElementCommunicationItemInfo_TheTitleForTheSubscriptionItemMustBeDefined_ {
            get {
                return ResourceManager.GetString("OpcUaListElementCommunicationItemInfo_TheTitleForTheSubscriptionItemMustBeDefined_", resourceCulture);
            }
        }
        
        public static string OpcUaListElementCommunicationItemInfo_TitleMustNotContainSpecialCharacters_ {
            get {
                return ResourceManager.GetString("OpcUaListElementCommunicationItemInfo_TitleMustNotContainSpecialCharacters_", resourceCulture);
            }
        }
        
        public static string OpcUaListElementCommunicationItemInfoCollection_TheNodeIdOfTheSubscription_0_CouldNotBeFound_ {
            get {
                return ResourceManager.GetString("OpcUaListElementCommunicationItemInfoCollection_TheNodeIdOfTheSubscription_0_CouldNotBeFound_", resourceCulture);
            }
        }
        
        public static string OpcUAListElementInfo_QueueSizeMustNotBeNegativeForOPCUAList_0_ {
            get {
                return ResourceManager.GetString("OpcUAListElementInfo_QueueSizeMustNotBeNegativeForOPCUAList_0_", resourceCulture);
            }
        }
        
        public static string OpcUAListElementMethodInfo_MethodNameIsNotDefinedForOPCUAList_ {
            get {
                return ResourceManager.GetString("OpcUAListElementMethodInfo_MethodNameIsNotDefinedForOPCUAList_", resourceCulture);
            }
        }
        
        public static string OpcUAListElementMethodParameterInfo_MethodParameterNameIsNotDefinedForOPCUAList_ {
            get {
                return ResourceManager.GetString("OpcUAListElementMethodParameterInfo_MethodParameterNameIsNotDefinedForOPCUAList_", resourceCulture);
            }
        }
        
        public static string OpcUAListElementMethodParameterInfo_MethodParameterTypeIsNotDefinedForOPCUAList_ {
            get {
                return ResourceManager.GetString("OpcUAListElementMethodParameterInfo_MethodParameterTypeIsNotDefinedForOPCUAList_", resourceCulture);
            }
        }
        
        public static string OpcUaListElementSubscriptionInfo_SubscriptionSettingValueForPriorityShouldBeAValueBetween0And {
            get {
                return ResourceManager.GetString("OpcUaListElementSubscriptionInfo_SubscriptionSettingValueForPriorityShouldBeAValueBetween0And", resourceCulture);
            }
        }
        
        public static string OpcUaListElementSubscriptionInfo_SubscriptionSettingValueForPublishingIntervalShouldBeAtLeast {
            get {
                return ResourceManager.GetString("OpcUaListElementSubscriptionInfo_SubscriptionSettingValueForPublishingIntervalShouldBeAtLeast", resourceCulture);
            }
        }
        
        public static string OpcUAListElementVariableInfo_NameIsNotValid_MustBeUsableInScriptCode_ {
            get {
                return ResourceManager.GetString("OpcUAListElementVariableInfo_NameIsNotValid_MustBeUsableInScriptCode_", resourceCulture);
            }
        }
        
        public static string OpcUAListElementVariablesDataInfo_ReloadIntervalIsNotValid_ {
            get {
                return ResourceManager.GetString("OpcUAListElementVariablesDataInfo_ReloadIntervalIsNotValid_", resourceCulture);
            }
        }
    }
}
