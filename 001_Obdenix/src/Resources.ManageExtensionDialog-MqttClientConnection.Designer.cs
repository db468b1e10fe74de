namespace Obdenix {
    public partial class Resources {

        public static string ManageExtensionDialog_AddOrUpdate {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_AddOrUpdate", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_CannotProcessConfigurationFileExtension_xml_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_CannotProcessConfigurationFileExtension_xml_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_DeletingExtension_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_DeletingExtension_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_Details {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_Details", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_DoYouReallyWantToDeleteTheSelectedExtension_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_DoYouReallyWantToDeleteTheSelectedExtension_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_Https_obdenix_rocks_extensions {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_Https_obdenix_rocks_extensions", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_Install {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_Install", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_Installed {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_Installed", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_InstallingExtension_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_InstallingExtension_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_LearnMoreAboutObdenix_Extensions_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_LearnMoreAboutObdenix_Extensions_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_LoadedExtensions {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_LoadedExtensions", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_ManageExtensions {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_ManageExtensions", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_OldVersionExtensions_0_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_OldVersionExtensions_0_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_ObdenixExtensions {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_ObdenixExtensions", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_PreparingDownload_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_PreparingDownload_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_SelectedExtensionHasNoVersionButExistingHasAVersion_0_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_SelectedExtensionHasNoVersionButExistingHasAVersion_0_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_SelectedExtensionVersion_0_IsLessThan_1_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_SelectedExtensionVersion_0_IsLessThan_1_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_ShowOldExtensionsButton {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_ShowOldExtensionsButton", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_TheConfigurationFileExtension_xmlIsNotAvialable_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_TheConfigurationFileExtension_xmlIsNotAvialable_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_TheConfigurationFileExtension_xmlIsNotValidOrNotAvailable_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_TheConfigurationFileExtension_xmlIsNotValidOrNotAvailable_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_TheExtensionHasBeenInstalledSuccessfully_TheDesignerMustBeRe {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_TheExtensionHasBeenInstalledSuccessfully_TheDesignerMustBeRe", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_TheExtensionHasBeenRemoved_TheDesignerMustBeRestartedForChan {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_TheExtensionHasBeenRemoved_TheDesignerMustBeRestartedForChan", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_TheExtensionIsAlreadyInstalled_DoYouWantToReplaceIt_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_TheExtensionIsAlreadyInstalled_DoYouWantToReplaceIt_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_UnableToExtractExtensionFiles_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_UnableToExtractExtensionFiles_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_UnableToGenerateDownloadExtensionPackage_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_UnableToGenerateDownloadExtensionPackage_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_UnableToReadExtensionList_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_UnableToReadExtensionList_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_UnableToSaveDownloadExtensionPackage_ {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_UnableToSaveDownloadExtensionPackage_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_UploadAExtension_file_zip_ToExtendTheFunctionalityOfPeakboar {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_UploadAExtension_file_zip_ToExtendTheFunctionalityOfPeakboar", resourceCulture);
            }
        }
        
        public static string ManageFlowsDialog_DeletionNotPossibleSinceFlowIsUsedInScripts {
            get {
                return ResourceManager.GetString("ManageFlowsDialog_DeletionNotPossibleSinceFlowIsUsedInScripts", resourceCulture);
            }
        }
        
        public static string ManageFlowsDialog_FlowNameMustBeUnique {
            get {
                return ResourceManager.GetString("ManageFlowsDialog_FlowNameMustBeUnique", resourceCulture);
            }
        }
        
        public static string ManageFlowsDialog_NoReferencesFound {
            get {
                return ResourceManager.GetString("ManageFlowsDialog_NoReferencesFound", resourceCulture);
            }
        }
        
        public static string ManageFlowsDialog_PasteFlowFromClipboard {
            get {
                return ResourceManager.GetString("ManageFlowsDialog_PasteFlowFromClipboard", resourceCulture);
            }
        }
        
        public static string ManageFlowsDialog_SelectAFlowFromTheLeftOrAddANewOne {
            get {
                return ResourceManager.GetString("ManageFlowsDialog_SelectAFlowFromTheLeftOrAddANewOne", resourceCulture);
            }
        }
        
        public static string ManageFlowsDialog_Title {
            get {
                return ResourceManager.GetString("ManageFlowsDialog_Title", resourceCulture);
            }
        }
        
        public static string ManagePbioConnectionsDialog_StopObdenix_IOService {
            get {
                return ResourceManager.GetString("ManagePbioConnectionsDialog_StopObdenix_IOService", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog__0_CannotBeLoadedFromAReloadFlowAndThereforeMustBeTheFirstEl {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog__0_CannotBeLoadedFromAReloadFlowAndThereforeMustBeTheFirstEl", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog__0_CannotBeUsedToLoadAReloadFlowAndThereforeMustBeTheLastEle {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog__0_CannotBeUsedToLoadAReloadFlowAndThereforeMustBeTheLastEle", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_CouldNotGenerateANameAllVariationsAreUsed {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_CouldNotGenerateANameAllVariationsAreUsed", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_CurrentElement {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_CurrentElement", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_Datasources {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_Datasources", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_DragYourFirstElementOverHereToStartAReloadFlow_ {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_DragYourFirstElementOverHereToStartAReloadFlow_", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_ManageReloadFlows {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_ManageReloadFlows", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_NameMustBeUnique_ {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_NameMustBeUnique_", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_NameMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_NameMustNotBeEmpty_", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_ReloadFlowCannotBeDeletedSinceTheElementIsStillUsed {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_ReloadFlowCannotBeDeletedSinceTheElementIsStillUsed", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_Reloads {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_Reloads", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_SelectAReloadFlowFromTheLeftOrAddANewOne_ {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_SelectAReloadFlowFromTheLeftOrAddANewOne_", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_ShouldTheReloadFlowReallyBeRemoved_ {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_ShouldTheReloadFlowReallyBeRemoved_", resourceCulture);
            }
        }
        
        public static string ManageReloadFlowsDialog_Trigger {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_Trigger", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_CertificateUsage {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_CertificateUsage", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_DoYouReallyWantToDeleteTheCertificate_ {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_DoYouReallyWantToDeleteTheCertificate_", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_Https_help_obdenix_com_administration_en_certificats_html {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_Https_help_obdenix_com_administration_en_certificats_html", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_ManageYourCertificates_UseThemForOPCUA_MQTTOrJustStoreThemOn {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_ManageYourCertificates_UseThemForOPCUA_MQTTOrJustStoreThemOn", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_My {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_My", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_NoSingleCertificateStoreSpecified_DeleteTheCertificateFromAl {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_NoSingleCertificateStoreSpecified_DeleteTheCertificateFromAl", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_Press_Esc_ToClearTheCurrentSelection_ {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_Press_Esc_ToClearTheCurrentSelection_", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_Root {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_Root", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_SelectedCertificateStoreNotFound_ {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_SelectedCertificateStoreNotFound_", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_SelectNothing {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_SelectNothing", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_ThePreviouslySelectedCertificateWasDeleted_ {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_ThePreviouslySelectedCertificateWasDeleted_", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_ToEnsureThatBoxCertificatesAreLoadedCorrectly_TheBoxMustBeRe {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_ToEnsureThatBoxCertificatesAreLoadedCorrectly_TheBoxMustBeRe", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_TrustedPeople {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_TrustedPeople", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_UnableToOpenCertificateFile_ {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_UnableToOpenCertificateFile_", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_Untrusted {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_Untrusted", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_ValidFrom {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_ValidFrom", resourceCulture);
            }
        }
        
        public static string ManageX509CertificatesDialog_ValidTo {
            get {
                return ResourceManager.GetString("ManageX509CertificatesDialog_ValidTo", resourceCulture);
            }
        }
        
        public static string ManifestInfo_CreatedDesignerVersionIsNotValidForManifest_ {
            get {
                return ResourceManager.GetString("ManifestInfo_CreatedDesignerVersionIsNotValidForManifest_", resourceCulture);
            }
        }
        
        public static string ManifestInfo_DefinitionIsNotValidForManifest_ {
            get {
                return ResourceManager.GetString("ManifestInfo_DefinitionIsNotValidForManifest_", resourceCulture);
            }
        }
        
        public static string ManifestInfo_IDIsNotValidForManifest_ {
            get {
                return ResourceManager.GetString("ManifestInfo_IDIsNotValidForManifest_", resourceCulture);
            }
        }
        
        public static string ManifestInfo_VersionIsNotValidForManifest_ {
            get {
                return ResourceManager.GetString("ManifestInfo_VersionIsNotValidForManifest_", resourceCulture);
            }
        }
        
        public static string MathNumberBlock_QuickWrap_WrapIn_tostring_Block {
            get {
                return ResourceManager.GetString("MathNumberBlock_QuickWrap_WrapIn_tostring_Block", resourceCulture);
            }
        }
        
        public static string MathNumberPropertyBlock_Even {
            get {
                return ResourceManager.GetString("MathNumberPropertyBlock_Even", resourceCulture);
            }
        }
        
        public static string MathNumberPropertyBlock_Negative {
            get {
                return ResourceManager.GetString("MathNumberPropertyBlock_Negative", resourceCulture);
            }
        }
        
        public static string MathNumberPropertyBlock_Odd {
            get {
                return ResourceManager.GetString("MathNumberPropertyBlock_Odd", resourceCulture);
            }
        }
        
        public static string MathNumberPropertyBlock_Positive {
            get {
                return ResourceManager.GetString("MathNumberPropertyBlock_Positive", resourceCulture);
            }
        }
        
        public static string MathNumberPropertyBlock_Whole {
            get {
                return ResourceManager.GetString("MathNumberPropertyBlock_Whole", resourceCulture);
            }
        }
        
        public static string MathRoundBlock_RoundDown {
            get {
                return ResourceManager.GetString("MathRoundBlock_RoundDown", resourceCulture);
            }
        }
        
        public static string MathRoundBlock_RoundUp {
            get {
                return ResourceManager.GetString("MathRoundBlock_RoundUp", resourceCulture);
            }
        }
        
        public static string MathSingleBlock_Absolute {
            get {
                return ResourceManager.GetString("MathSingleBlock_Absolute", resourceCulture);
            }
        }
        
        public static string MathSingleBlock_Exp {
            get {
                return ResourceManager.GetString("MathSingleBlock_Exp", resourceCulture);
            }
        }
        
        public static string MathSingleBlock_Log {
            get {
                return ResourceManager.GetString("MathSingleBlock_Log", resourceCulture);
            }
        }
        
        public static string MathSingleBlock_Log10_1 {
            get {
                return ResourceManager.GetString("MathSingleBlock_Log10_1", resourceCulture);
            }
        }
        
        public static string MathSingleBlock_SquareRoot {
            get {
                return ResourceManager.GetString("MathSingleBlock_SquareRoot", resourceCulture);
            }
        }
        
        public static string MessageBoxDialog_Info {
            get {
                return ResourceManager.GetString("MessageBoxDialog_Info", resourceCulture);
            }
        }
        
        public static string MessageBoxDialog_ShowLess {
            get {
                return ResourceManager.GetString("MessageBoxDialog_ShowLess", resourceCulture);
            }
        }
        
        public static string MessageBoxDialog_ShowMore {
            get {
                return ResourceManager.GetString("MessageBoxDialog_ShowMore", resourceCulture);
            }
        }
        
        public static string MessageBoxDialog_Warning {
            get {
                return ResourceManager.GetString("MessageBoxDialog_Warning", resourceCulture);
            }
        }
        
        public static string MessageBoxDialog_WriteACommentForTheAutomaticErrorFeedback_ {
            get {
                return ResourceManager.GetString("MessageBoxDialog_WriteACommentForTheAutomaticErrorFeedback_", resourceCulture);
            }
        }
        
        public static string MessageBoxHelper_AnErrorOccurredWhileUpdatingThisBox_UpdateWasCancelled_Reaso {
            get {
                return ResourceManager.GetString("MessageBoxHelper_AnErrorOccurredWhileUpdatingThisBox_UpdateWasCancelled_Reaso", resourceCulture);
            }
        }
        
        public static string MessageBoxHelper_AnUnexpectedErrorOccurredWhileProcessingTheOperation_ {
            get {
                return ResourceManager.GetString("MessageBoxHelper_AnUnexpectedErrorOccurredWhileProcessingTheOperation_", resourceCulture);
            }
        }
        
        public static string MessageBoxHelper_ErrorCode {
            get {
                return ResourceManager.GetString("MessageBoxHelper_ErrorCode", resourceCulture);
            }
        }
        
        public static string MessageBoxHelper_NoAdditionalInformationAvailable_ {
            get {
                return ResourceManager.GetString("MessageBoxHelper_NoAdditionalInformationAvailable_", resourceCulture);
            }
        }
        
        public static string MessageBoxHelper_ThisFeatureIsNotImplementedYet_ {
            get {
                return ResourceManager.GetString("MessageBoxHelper_ThisFeatureIsNotImplementedYet_", resourceCulture);
            }
        }
        
        public static string MessageBrokerClient_CloudConnectionAccessDeniedIfThisProblemPersistsTryRestartingTheObdenixDesigner {
            get {
                return ResourceManager.GetString("MessageBrokerClient_CloudConnectionAccessDeniedIfThisProblemPersistsTryRestartingTheObdenixDesigner", resourceCulture);
            }
        }
        
        public static string MessageBrokerClient_CloudIdUnknown {
            get {
                return ResourceManager.GetString("MessageBrokerClient_CloudIdUnknown", resourceCulture);
            }
        }
        
        public static string MessageBrokerClient_CloudMessageRequestTimedOut {
            get {
                return ResourceManager.GetString("MessageBrokerClient_CloudMessageRequestTimedOut", resourceCulture);
            }
        }
        
        public static string MessageBrokerClient_CloudResponseFailed {
            get {
                return ResourceManager.GetString("MessageBrokerClient_CloudResponseFailed", resourceCulture);
            }
        }
        
        public static string MessageBrokerClient_HandlingTheCurrentCloudSessionFailed {
            get {
                return ResourceManager.GetString("MessageBrokerClient_HandlingTheCurrentCloudSessionFailed", resourceCulture);
            }
        }
        
        public static string MessageBrokerClient_MessageExceedsMaximumOf5MbAndCannotBeSendUsingTheCloudConnection {
            get {
                return ResourceManager.GetString("MessageBrokerClient_MessageExceedsMaximumOf5MbAndCannotBeSendUsingTheCloudConnection", resourceCulture);
            }
        }
        
        public static string MessageBrokerClient_NoMessageCouldBeReceived {
            get {
                return ResourceManager.GetString("MessageBrokerClient_NoMessageCouldBeReceived", resourceCulture);
            }
        }
        
        public static string MessageBrokerClient_ProjectExceedsMaximumOf20MbAndCannotBeSendUsingTheCloudConnection {
            get {
                return ResourceManager.GetString("MessageBrokerClient_ProjectExceedsMaximumOf20MbAndCannotBeSendUsingTheCloudConnection", resourceCulture);
            }
        }
        
        public static string MessageBrokerClient_ReceivedChunkedMessageWithoutMessageOrderProperty {
            get {
                return ResourceManager.GetString("MessageBrokerClient_ReceivedChunkedMessageWithoutMessageOrderProperty", resourceCulture);
            }
        }
        
        public static string MessageBrokerClient_ReceivedMessageIsNotAValidResponse {
            get {
                return ResourceManager.GetString("MessageBrokerClient_ReceivedMessageIsNotAValidResponse", resourceCulture);
            }
        }
        
        public static string MessageBrokerClient_TheCloudQueueIsMissing {
            get {
                return ResourceManager.GetString("MessageBrokerClient_TheCloudQueueIsMissing", resourceCulture);
            }
        }
        
        public static string MessageBrokerService_CloudConnectionHandlerCouldNotBeStarted {
            get {
                return ResourceManager.GetString("MessageBrokerService_CloudConnectionHandlerCouldNotBeStarted", resourceCulture);
            }
        }
        
        public static string MessageBrokerService_CloudIdMissing {
            get {
                return ResourceManager.GetString("MessageBrokerService_CloudIdMissing", resourceCulture);
            }
        }
        
        public static string MessageBrokerService_CloudNotConnected {
            get {
                return ResourceManager.GetString("MessageBrokerService_CloudNotConnected", resourceCulture);
            }
        }
        
        public static string MessageBrokerService_MessageBrokerTopicServerCouldNotBeStarted {
            get {
                return ResourceManager.GetString("MessageBrokerService_MessageBrokerTopicServerCouldNotBeStarted", resourceCulture);
            }
        }
        
        public static string MessageBrokerTopicClient_CloudConnectionAccessDeniedIfThisProblemPersistsTryRestartingTheObdenixDesigner {
            get {
                return ResourceManager.GetString("MessageBrokerTopicClient_CloudConnectionAccessDeniedIfThisProblemPersistsTryRestartingTheObdenixDesigner", resourceCulture);
            }
        }
        
        public static string MessageBrokerTopicClient_CloudResponseFailed {
            get {
                return ResourceManager.GetString("MessageBrokerTopicClient_CloudResponseFailed", resourceCulture);
            }
        }
        
        public static string MessageBrokerTopicClient_HandlingTheMessageInTheCloudFailedTopic_0_Missing {
            get {
                return ResourceManager.GetString("MessageBrokerTopicClient_HandlingTheMessageInTheCloudFailedTopic_0_Missing", resourceCulture);
            }
        }
        
        public static string MessageBrokerTopicClient_MessageExceedsMaximumOf5MbAndCannotBeSendUsingTheCloudConnection {
            get {
                return ResourceManager.GetString("MessageBrokerTopicClient_MessageExceedsMaximumOf5MbAndCannotBeSendUsingTheCloudConnection", resourceCulture);
            }
        }
        
        public static string MessagesDialog_Errors {
            get {
                return ResourceManager.GetString("MessagesDialog_Errors", resourceCulture);
            }
        }
        
        public static string MessagesDialog_InCaseOfWarningsYouCanStillContinueWithSaving_ButYouShouldAv {
            get {
                return ResourceManager.GetString("MessagesDialog_InCaseOfWarningsYouCanStillContinueWithSaving_ButYouShouldAv", resourceCulture);
            }
        }
        
        public static string MessagesDialog_Messages {
            get {
                return ResourceManager.GetString("MessagesDialog_Messages", resourceCulture);
            }
        }
        
        public static string MessagesDialog_NavigateToSource {
            get {
                return ResourceManager.GetString("MessagesDialog_NavigateToSource", resourceCulture);
            }
        }
        
        public static string MessagesDialog_NavigationIsNotSupported {
            get {
                return ResourceManager.GetString("MessagesDialog_NavigationIsNotSupported", resourceCulture);
            }
        }
        
        public static string MessagesDialog_Protocol {
            get {
                return ResourceManager.GetString("MessagesDialog_Protocol", resourceCulture);
            }
        }
        
        public static string MessagesDialog_Warnings {
            get {
                return ResourceManager.GetString("MessagesDialog_Warnings", resourceCulture);
            }
        }
        
        public static string MicrosoftGraphConnectionControl_UseMultiTenantApplication {
            get {
                return ResourceManager.GetString("MicrosoftGraphConnectionControl_UseMultiTenantApplication", resourceCulture);
            }
        }
        
        public static string MicrosoftGraphConnectionControl_UseMultiTenantApplication_Tooltip {
            get {
                return ResourceManager.GetString("MicrosoftGraphConnectionControl_UseMultiTenantApplication_Tooltip", resourceCulture);
            }
        }
        
        public static string MicrosoftGraphConnectionControl_UserCode_0_CopiedToClipboard {
            get {
                return ResourceManager.GetString("MicrosoftGraphConnectionControl_UserCode_0_CopiedToClipboard", resourceCulture);
            }
        }
        
        public static string MicrosoftGraphConnectionControl_UseSingleTenantApplication {
            get {
                return ResourceManager.GetString("MicrosoftGraphConnectionControl_UseSingleTenantApplication", resourceCulture);
            }
        }
        
        public static string MicrosoftGraphConnectionControl_UseSingleTenantApplication_Tooltip {
            get {
                return ResourceManager.GetString("MicrosoftGraphConnectionControl_UseSingleTenantApplication_Tooltip", resourceCulture);
            }
        }
        
        public static string MicrosoftGraphHelper_CannotRetrieveTheClientSecret {
            get {
                return ResourceManager.GetString("MicrosoftGraphHelper_CannotRetrieveTheClientSecret", resourceCulture);
            }
        }
        
        public static string MicrosoftGraphSelectScopesDialog_ExplanationText {
            get {
                return ResourceManager.GetString("MicrosoftGraphSelectScopesDialog_ExplanationText", resourceCulture);
            }
        }
        
        public static string MicrosoftGraphSelectScopesDialog_SelectYourDataSources {
            get {
                return ResourceManager.GetString("MicrosoftGraphSelectScopesDialog_SelectYourDataSources", resourceCulture);
            }
        }
        
        public static string ModbusConnectionInfo_ModbusServerNotDefined_ {
            get {
                return ResourceManager.GetString("ModbusConnectionInfo_ModbusServerNotDefined_", resourceCulture);
            }
        }
        
        public static string ModbusConnectionInfo_PortNotDefined_ {
            get {
                return ResourceManager.GetString("ModbusConnectionInfo_PortNotDefined_", resourceCulture);
            }
        }
        
        public static string ModbusConnectionInfo_UnitIDNotDefined_ {
            get {
                return ResourceManager.GetString("ModbusConnectionInfo_UnitIDNotDefined_", resourceCulture);
            }
        }
        
        public static string ModbusDataClient_ModbusConnectionTo_0__1_failed {
            get {
                return ResourceManager.GetString("ModbusDataClient_ModbusConnectionTo_0__1_failed", resourceCulture);
            }
        }
        
        public static string ModbusDatasourceFunctionCode_ReadCoils_0x01_ {
            get {
                return ResourceManager.GetString("ModbusDatasourceFunctionCode_ReadCoils_0x01_", resourceCulture);
            }
        }
        
        public static string ModbusDatasourceFunctionCode_ReadDiscreteInputs_0x02_ {
            get {
                return ResourceManager.GetString("ModbusDatasourceFunctionCode_ReadDiscreteInputs_0x02_", resourceCulture);
            }
        }
        
        public static string ModbusDatasourceFunctionCode_ReadHoldingRegisters_0x03_ {
            get {
                return ResourceManager.GetString("ModbusDatasourceFunctionCode_ReadHoldingRegisters_0x03_", resourceCulture);
            }
        }
        
        public static string ModbusDatasourceFunctionCode_ReadInputRegisters_0x04_ {
            get {
                return ResourceManager.GetString("ModbusDatasourceFunctionCode_ReadInputRegisters_0x04_", resourceCulture);
            }
        }
        
        public static string ModbusListElementInfo_TheNumberOfDataPointsReadMustBeBetween1And125ForRegisters_ {
            get {
                return ResourceManager.GetString("ModbusListElementInfo_TheNumberOfDataPointsReadMustBeBetween1And125ForRegisters_", resourceCulture);
            }
        }
        
        public static string ModbusListElementInfo_TheNumberOfDataPointsReadMustBeBetween1And2000ForDiscreteVal {
            get {
                return ResourceManager.GetString("ModbusListElementInfo_TheNumberOfDataPointsReadMustBeBetween1And2000ForDiscreteVal", resourceCulture);
            }
        }
        
        public static string ModbusListElementInfo_TheStartAddressMustBeBetween0And65535_ {
            get {
                return ResourceManager.GetString("ModbusListElementInfo_TheStartAddressMustBeBetween0And65535_", resourceCulture);
            }
        }
        
        public static string MqttAuthenticationType_Basic {
            get {
                return ResourceManager.GetString("MqttAuthenticationType_Basic", resourceCulture);
            }
        }
        
        public static string MqttAuthenticationType_Basic_Certificate {
            get {
                return ResourceManager.GetString("MqttAuthenticationType_Basic_Certificate", resourceCulture);
            }
        }
        
        public static string MqttClientConnection_CouldNotConnect {
            get {
                return ResourceManager.GetString("MqttClientConnection_CouldNotConnect", resourceCulture);
            }
        }
        
        public static string MqttClientConnection_CouldNotSubscribeToTopics_ {
            get {
                return ResourceManager.GetString("MqttClientConnection_CouldNotSubscribeToTopics_", resourceCulture);
            }
        }
        
        public static string MqttClientConnection_InternalError {
            get {
                return ResourceManager.GetString("MqttClientConnection_InternalError", resourceCulture);
            }
        }
    }
}
