namespace Obdenix {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources {
        
        public static string ObdenixBoxSettingsDialog_RuntimeVersion_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_RuntimeVersion_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_SomethingWentWrongDuringSaving_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_SomethingWentWrongDuringSaving_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_TheIPAddressCanOnlyBeDefinedForTheNewObdenix2Boxes_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_TheIPAddressCanOnlyBeDefinedForTheNewObdenix2Boxes_" +
                        "", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_TheProxyServerCanOnlyBeDefinedForObdenix2Boxes_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_TheProxyServerCanOnlyBeDefinedForObdenix2Boxes_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_UpdateBoxName {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_UpdateBoxName", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_Webinterface {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_Webinterface", resourceCulture);
            }
        }
        
        public static string ObdenixDevice_AccessDenied {
            get {
                return ResourceManager.GetString("ObdenixDevice_AccessDenied", resourceCulture);
            }
        }
        
        public static string ObdenixDevice_AllConnectionAttemptsFailed {
            get {
                return ResourceManager.GetString("ObdenixDevice_AllConnectionAttemptsFailed", resourceCulture);
            }
        }
        
        public static string ObdenixDevice_HubTrustedAuthorizationErrorMessage {
            get {
                return ResourceManager.GetString("ObdenixDevice_HubTrustedAuthorizationErrorMessage", resourceCulture);
            }
        }
        
        public static string ObdeNixDevice_ObdenixRuntimeIsNotInstalled {
            get {
                return ResourceManager.GetString("ObdeNixDevice_ObdenixRuntimeIsNotInstalled", resourceCulture);
            }
        }
        
        public static string ObdenixDevice_QueryingObdenixBox {
            get {
                return ResourceManager.GetString("ObdenixDevice_QueryingObdenixBox", resourceCulture);
            }
        }
        
        public static string ObdenixDevice_TheObdenixBoxCouldNotBeFoundInTheNetwork {
            get {
                return ResourceManager.GetString("ObdenixDevice_TheObdenixBoxCouldNotBeFoundInTheNetwork", resourceCulture);
            }
        }
        
        public static string ObdeNixDeviceExtensions_BoxConnectionFailed_Error_ {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_BoxConnectionFailed_Error_", resourceCulture);
            }
        }
        
        public static string ObdeNixDeviceExtensions_BoxConnectionHasNotBeenInitializedYet_PleaseWaitAMomentAndTr {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_BoxConnectionHasNotBeenInitializedYet_PleaseWaitAMomentAndTr", resourceCulture);
            }
        }
        
        public static string ObdeNixDeviceExtensions_BoxConnectionIsCurrentlyChecked_PleaseWaitAMomentAndTryAgain {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_BoxConnectionIsCurrentlyChecked_PleaseWaitAMomentAndTryAgain", resourceCulture);
            }
        }
        
        public static string ObdeNixDeviceExtensions_HostnameAndIPAddressAreNotDefined_ {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_HostnameAndIPAddressAreNotDefined_", resourceCulture);
            }
        }
        
        public static string ObdenixDsUserData_Column_RequiresAValueOfType {
            get {
                return ResourceManager.GetString("ObdenixDsUserData_Column_RequiresAValueOfType", resourceCulture);
            }
        }
        
        public static string ObdenixDsUserData_NoColumn_Found {
            get {
                return ResourceManager.GetString("ObdenixDsUserData_NoColumn_Found", resourceCulture);
            }
        }
        
        public static string ObdenixEdge_RemoveEdge {
            get {
                return ResourceManager.GetString("ObdenixEdge_RemoveEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdge_ShutDownEdge {
            get {
                return ResourceManager.GetString("ObdenixEdge_ShutDownEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_AnUnexpectedErrorOccuredWhileReadingObdenixEdgeData_0_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_AnUnexpectedErrorOccuredWhileReadingObdenixEdgeData_0_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_CannotSetPortNumber_0_PortsAreNumberBetween1And4 {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_CannotSetPortNumber_0_PortsAreNumberBetween1And4", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_CannotWriteDataToObdenixEdge_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_CannotWriteDataToObdenixEdge_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_CloudDataSigningCertificateMissing {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_CloudDataSigningCertificateMissing", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_ConnectionToPBEdgeCouldNotBeEstablishedPleaseEnsureMatchingVersions {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_ConnectionToPBEdgeCouldNotBeEstablishedPleaseEnsureMatchingVersions", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_CouldNotVerifyPbEdgeDataSignature {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_CouldNotVerifyPbEdgeDataSignature", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_DataForTheObdenixEdgeType_0_CannotBeProcessed {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_DataForTheObdenixEdgeType_0_CannotBeProcessed", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_KeyNamedChangesCouldNotBeFoundPleaseUpdate {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_KeyNamedChangesCouldNotBeFoundPleaseUpdate", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeconnection_PbEdgeCloudDataSigningCertificateNotValid {
            get {
                return ResourceManager.GetString("ObdenixEdgeconnection_PbEdgeCloudDataSigningCertificateNotValid", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_ObdenixEdge_0_DidNotRespondInRequiredTime {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_ObdenixEdge_0_DidNotRespondInRequiredTime", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_ReceivedObdenixEdgeDataCouldNotBeParsedAsJson_0_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_ReceivedObdenixEdgeDataCouldNotBeParsedAsJson_0_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_AccessDenied_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_AccessDenied_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_AllConnectionAttemptsFailed {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_AllConnectionAttemptsFailed", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_CloudConnectionFailedPleaseCheckTheCloudId {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_CloudConnectionFailedPleaseCheckTheCloudId", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_ConnectionFailed {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_ConnectionFailed", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_ConnectionFailedPleaseCheckTheIPAddressOrHostname {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_ConnectionFailedPleaseCheckTheIPAddressOrHostname", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_CouldNotResolveHostname_0_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_CouldNotResolveHostname_0_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_InvalidCredentials {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_InvalidCredentials", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_PbEdgeCouldNotBeFound {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_PbEdgeCouldNotBeFound", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_ObdenixEdgeDataIsNotValid {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_ObdenixEdgeDataIsNotValid", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_QueryingDevice {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_QueryingDevice", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_QueryingObdenixEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_QueryingObdenixEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_Simulated_0_1_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_Simulated_0_1_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_TheIdentifier_HostnameOrIP_Address_IsNotAValidIdentifier_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_TheIdentifier_HostnameOrIP_Address_IsNotAValidIdentifier_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_TheObdenixEdgeIsNotReachable_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_TheObdenixEdgeIsNotReachable_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeElementInfoHelper_AtLeastOneEdgeCouldNotBeConnectedTo {
            get {
                return ResourceManager.GetString("ObdenixEdgeElementInfoHelper_AtLeastOneEdgeCouldNotBeConnectedTo", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeElementInfoHelper_ConnectionNotFoundInConnectionsMap {
            get {
                return ResourceManager.GetString("ObdenixEdgeElementInfoHelper_ConnectionNotFoundInConnectionsMap", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManagDialog_CertificateForSigningTheCloudDataNotValidAnymore {
            get {
                return ResourceManager.GetString("ObdenixEdgeManagDialog_CertificateForSigningTheCloudDataNotValidAnymore", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_AddEdgeToGroup {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_AddEdgeToGroup", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_AddOrManageYourObdenixEdgeandUploadYourVisualizations_Pre {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_AddOrManageYourObdenixEdgeandUploadYourVisualizations_Pre", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_CertificateForSigningTheCloudDataNotAvailable {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_CertificateForSigningTheCloudDataNotAvailable", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_CheckingEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_CheckingEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_ConnectionToObdenixEdgeFailed {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ConnectionToObdenixEdgeFailed", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_DoYouWantToTrustTheCertificate_0_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_DoYouWantToTrustTheCertificate_0_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_InitializingUpdate {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_InitializingUpdate", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_ObdenixEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdated {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdated", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdatedRestartingNow {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdatedRestartingNow", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_ObdenixEdgeIsNotReachable {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdgeIsNotReachable", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_ObdenixEdgeSettings {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdgeSettings", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_ReceivedANewCertificateForCloudDataVerification {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ReceivedANewCertificateForCloudDataVerification", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_RestartEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_RestartEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_SelectOneOrMultipleObdenixEdgeFromTheListOnTheLeftToMan {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_SelectOneOrMultipleObdenixEdgeFromTheListOnTheLeftToMan" +
                        "", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_SelectUpdateFile {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_SelectUpdateFile", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_SomethingWentWrongWhenInitializingObdenixEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_SomethingWentWrongWhenInitializingObdenixEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_TheNewCloudSigningDataCertificateCouldNotBeVerified {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_TheNewCloudSigningDataCertificateCouldNotBeVerified", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_UpdateEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_UpdateEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeMappingInfoObject_MappingNamesMustNotBeEmpty {
            get {
                return ResourceManager.GetString("ObdenixEdgeMappingInfoObject_MappingNamesMustNotBeEmpty", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeMappingInfoObject_SelectLater {
            get {
                return ResourceManager.GetString("ObdenixEdgeMappingInfoObject_SelectLater", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeMappingInfoObjectCollection_NamesMustBeUnique_0_OccuresAtLeastTwice {
            get {
                return ResourceManager.GetString("ObdenixEdgeMappingInfoObjectCollection_NamesMustBeUnique_0_OccuresAtLeastTwice", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeType_Edge1 {
            get {
                return ResourceManager.GetString("ObdenixEdgeType_Edge1", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeType_EdgeAdc {
            get {
                return ResourceManager.GetString("ObdenixEdgeType_EdgeAdc", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeType_Unkown {
            get {
                return ResourceManager.GetString("ObdenixEdgeType_Unkown", resourceCulture);
            }
        }
        
        public static string ObdeNixHelper_UnknownErrorOccurredDuringDownloadingThePackageBundle_HTTPSt {
            get {
                return ResourceManager.GetString("ObdeNixHelper_UnknownErrorOccurredDuringDownloadingThePackageBundle_HTTPSt", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_ErrorOnConnectingToObdenixHub {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnConnectingToObdenixHub", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_ErrorOnDeploymentFromTheHubInternalServerError {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnDeploymentFromTheHubInternalServerError", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_ErrorOnGettingBoxesFromTheHub_ {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnGettingBoxesFromTheHub_", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_ErrorOnGettingConnectionsFromHub {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnGettingConnectionsFromHub", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_ErrorOnGettingHubflowDeploymentFromTheHub {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnGettingHubflowDeploymentFromTheHub", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_ErrorOnGettingHubflowStatusFromTheHub {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnGettingHubflowStatusFromTheHub", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_ErrorOnGettingObdenixHubLists {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnGettingObdenixHubLists", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_HubTooOld {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_HubTooOld", resourceCulture);
            }
        }
        
        public static string ObdenixHubResourceDialog_AddFiles {
            get {
                return ResourceManager.GetString("ObdenixHubResourceDialog_AddFiles", resourceCulture);
            }
        }
        
        public static string ObdenixHubResourceDialog_EnterValidName {
            get {
                return ResourceManager.GetString("ObdenixHubResourceDialog_EnterValidName", resourceCulture);
            }
        }
        
        public static string ObdenixHubResourceDialog_NoFileAdded {
            get {
                return ResourceManager.GetString("ObdenixHubResourceDialog_NoFileAdded", resourceCulture);
            }
        }
        
        public static string ObdenixListElementUserData_CannotWriteToResourcesOfType_0_ {
            get {
                return ResourceManager.GetString("ObdenixListElementUserData_CannotWriteToResourcesOfType_0_", resourceCulture);
            }
        }
        
        public static string ObdenixListElementUserData_CouldNotFindResourceWithGivenID {
            get {
                return ResourceManager.GetString("ObdenixListElementUserData_CouldNotFindResourceWithGivenID", resourceCulture);
            }
        }
        
        public static string PeakboradEdgeDevice_ConnectionFailedNetworkNotReachable {
            get {
                return ResourceManager.GetString("PeakboradEdgeDevice_ConnectionFailedNetworkNotReachable", resourceCulture);
            }
        }
        
        public static string PeriodicFlowTriggerInfo_DelayMustBeNonNegative_0_ {
            get {
                return ResourceManager.GetString("PeriodicFlowTriggerInfo_DelayMustBeNonNegative_0_", resourceCulture);
            }
        }
        
        public static string PeriodicFlowTriggerInfo_IntervalMustBeGreaterThan50ms_0_ {
            get {
                return ResourceManager.GetString("PeriodicFlowTriggerInfo_IntervalMustBeGreaterThan50ms_0_", resourceCulture);
            }
        }
        
        public static string PeriodicFlowTriggerUserControl_Title {
            get {
                return ResourceManager.GetString("PeriodicFlowTriggerUserControl_Title", resourceCulture);
            }
        }
        
        public static string PhotoFramelnfo_NumberOfSecondsBetweenTwoImages {
            get {
                return ResourceManager.GetString("PhotoFramelnfo_NumberOfSecondsBetweenTwoImages", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_AddExample {
            get {
                return ResourceManager.GetString("PowerBiDialog_AddExample", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_Application_client_ID {
            get {
                return ResourceManager.GetString("PowerBiDialog_Application_client_ID", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_Dashboard {
            get {
                return ResourceManager.GetString("PowerBiDialog_Dashboard", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_Directory_tenant_ID {
            get {
                return ResourceManager.GetString("PowerBiDialog_Directory_tenant_ID", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_DoYouReallyWantToOverwrite {
            get {
                return ResourceManager.GetString("PowerBiDialog_DoYouReallyWantToOverwrite", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_LogIn {
            get {
                return ResourceManager.GetString("PowerBiDialog_LogIn", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_NoDashboardsWereFound_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_NoDashboardsWereFound_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_NoGroupsWereFound_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_NoGroupsWereFound_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_NoReportsWereFound_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_NoReportsWereFound_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_NoTilesWereFound_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_NoTilesWereFound_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_OneOrMoreInputsAreMissing_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_OneOrMoreInputsAreMissing_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_OverwriteFilters {
            get {
                return ResourceManager.GetString("PowerBiDialog_OverwriteFilters", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_PleaseSelectATileOrAReport_ {
            get {
                return ResourceManager.GetString("PowerBiDialog_PleaseSelectATileOrAReport_", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_PowerBI {
            get {
                return ResourceManager.GetString("PowerBiDialog_PowerBI", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_Report {
            get {
                return ResourceManager.GetString("PowerBiDialog_Report", resourceCulture);
            }
        }
        
        public static string PowerBiDialog_SharedWorkspace {
            get {
                return ResourceManager.GetString("PowerBiDialog_SharedWorkspace", resourceCulture);
            }
        }
        
        public static string PowerBiTileInfo_PowerBIElement {
            get {
                return ResourceManager.GetString("PowerBiTileInfo_PowerBIElement", resourceCulture);
            }
        }
        
        public static string PowerBiTileMock_UpdateFilter {
            get {
                return ResourceManager.GetString("PowerBiTileMock_UpdateFilter", resourceCulture);
            }
        }
        
        public static string PowerBiTileMock_UpdateFilterDesc {
            get {
                return ResourceManager.GetString("PowerBiTileMock_UpdateFilterDesc", resourceCulture);
            }
        }
        
        public static string PreviewDialog_UnknownError_ResultsetEmpty_MakeYouHaveTheRightsToAccessData {
            get {
                return ResourceManager.GetString("PreviewDialog_UnknownError_ResultsetEmpty_MakeYouHaveTheRightsToAccessData", resourceCulture);
            }
        }
        
        public static string ProjectColorsDialog_ChangingColor_ {
            get {
                return ResourceManager.GetString("ProjectColorsDialog_ChangingColor_", resourceCulture);
            }
        }
        
        public static string ProjectColorsDialog_ChangingThemeColors {
            get {
                return ResourceManager.GetString("ProjectColorsDialog_ChangingThemeColors", resourceCulture);
            }
        }
        
        public static string ProjectColorsDialog_Title {
            get {
                return ResourceManager.GetString("ProjectColorsDialog_Title", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Drawing {
            get {
                return ResourceManager.GetString("PropertyGrid_Drawing", resourceCulture);
            }
        }
        
        public static string PropertyGrid_EditChart {
            get {
                return ResourceManager.GetString("PropertyGrid_EditChart", resourceCulture);
            }
        }
        
        public static string PropertyGrid_EmptyStateText {
            get {
                return ResourceManager.GetString("PropertyGrid_EmptyStateText", resourceCulture);
            }
        }
        
        public static string PropertyGrid_MultipleSelection {
            get {
                return ResourceManager.GetString("PropertyGrid_MultipleSelection", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Padding {
            get {
                return ResourceManager.GetString("PropertyGrid_Padding", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Settings {
            get {
                return ResourceManager.GetString("PropertyGrid_Settings", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Background {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Background", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Bar {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Bar", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Body {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Body", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Border {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Border", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Header {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Header", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Knob {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Knob", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Label {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Label", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Needle {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Needle", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_ScrollAndZoom {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_ScrollAndZoom", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Signal {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Signal", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Text {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Text", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Tick {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Tick", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Timeline {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Timeline", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Subheader_Value {
            get {
                return ResourceManager.GetString("PropertyGrid_Subheader_Value", resourceCulture);
            }
        }
        
        public static string PropertyGrid_TitleAndSubtitle {
            get {
                return ResourceManager.GetString("PropertyGrid_TitleAndSubtitle", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Tooltip_CornerRadiusExpand {
            get {
                return ResourceManager.GetString("PropertyGrid_Tooltip_CornerRadiusExpand", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Tooltip_Fixed {
            get {
                return ResourceManager.GetString("PropertyGrid_Tooltip_Fixed", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Tooltip_ThicknessExpand {
            get {
                return ResourceManager.GetString("PropertyGrid_Tooltip_ThicknessExpand", resourceCulture);
            }
        }
        
        public static string PropertyGrid_Tooltip_Visibility {
            get {
                return ResourceManager.GetString("PropertyGrid_Tooltip_Visibility", resourceCulture);
            }
        }
        
        public static string PropertyGrid_TransitionEffect {
            get {
                return ResourceManager.GetString("PropertyGrid_TransitionEffect", resourceCulture);
            }
        }
        
        public static string PropertyGridEditorNullableColorPicker_Global {
            get {
                return ResourceManager.GetString("PropertyGridEditorNullableColorPicker_Global", resourceCulture);
            }
        }
        
        public static string PropertyGridEditorNullableColorPicker_Recent {
            get {
                return ResourceManager.GetString("PropertyGridEditorNullableColorPicker_Recent", resourceCulture);
            }
        }
        
        public static string PropertyInfo_NameIsNotValidAsPropertyName_ {
            get {
                return ResourceManager.GetString("PropertyInfo_NameIsNotValidAsPropertyName_", resourceCulture);
            }
        }
        
        public static string QRCodeInfoEditor_QRCODE {
            get {
                return ResourceManager.GetString("QRCodeInfoEditor_QRCODE", resourceCulture);
            }
        }
    }
}
