namespace Obdenix {
    public partial class Resources_zh_CN {
        
        public static string MainWindowViewModel_UnableToReadAndProcessManifestFileInVisualization_0_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_UnableToReadAndProcessManifestFileInVisualization_0_", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_UnableToReadAndProcessPackageModelFileInVisualization_0_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_UnableToReadAndProcessPackageModelFileInVisualization_0_", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_VisualizationHasNotBeenCreatedWithTheObdenixDesigner_0_1_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_VisualizationHasNotBeenCreatedWithTheObdenixDesigner_0_1_", resourceCulture);
            }
        }
        
        public static string ManageDialog_AddNewObdenixBoxes_ManageYourExistingObdenixBoxesAndUplo {
            get {
                return ResourceManager.GetString("ManageDialog_AddNewObdenixBoxes_ManageYourExistingObdenixBoxesAndUplo", resourceCulture);
            }
        }
        
        public static string ManageDialog_AddObdenixBox {
            get {
                return ResourceManager.GetString("ManageDialog_AddObdenixBox", resourceCulture);
            }
        }
        
        public static string ManageDialog_Box {
            get {
                return ResourceManager.GetString("ManageDialog_Box", resourceCulture);
            }
        }
        
        public static string ManageDialog_DoubleClickABoxToViewDetails {
            get {
                return ResourceManager.GetString("ManageDialog_DoubleClickABoxToViewDetails", resourceCulture);
            }
        }
        
        public static string ManageDialog_ManageObdenixBoxes {
            get {
                return ResourceManager.GetString("ManageDialog_ManageObdenixBoxes", resourceCulture);
            }
        }
        
        public static string ManageDialog_MESSAGEGOESHERE {
            get {
                return ResourceManager.GetString("ManageDialog_MESSAGEGOESHERE", resourceCulture);
            }
        }
        
        public static string ManageDialog_Obdenix_0_IsNotAllowedToUse_1_OfType_2_nIfYouWantToUpgrade {
            get {
                return ResourceManager.GetString("ManageDialog_Obdenix_0_IsNotAllowedToUse_1_OfType_2_nIfYouWantToUpgrade", resourceCulture);
            }
        }
        
        public static string ManageDialog_ProxySettings {
            get {
                return ResourceManager.GetString("ManageDialog_ProxySettings", resourceCulture);
            }
        }
        
        public static string ManageDialog_TheObdenixHasBeenSuccessfullyDeployed_ButNotStarted_r_nDoY {
            get {
                return ResourceManager.GetString("ManageDialog_TheObdenixHasBeenSuccessfullyDeployed_ButNotStarted_r_nDoY", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_AddObdenixEdge {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_AddObdenixEdge", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_CheckingEdge_ {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_CheckingEdge_", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_Edge {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_Edge", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_InitializingEdgeUpdate_ {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_InitializingEdgeUpdate_", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_LearnMoreAbout {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_LearnMoreAbout", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_ManageAllObdenixEdge_AddNewOnesOrTestTheConnectionToPeakbo {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_ManageAllObdenixEdge_AddNewOnesOrTestTheConnectionToPeakbo", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_ManageEdge {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_ManageEdge", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_Multi_EdgeActions {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_Multi_EdgeActions", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_SelectUpdateFile {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_SelectUpdateFile", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_Single_EdgeActions {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_Single_EdgeActions", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_TestConnection {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_TestConnection", resourceCulture);
            }
        }
        
        public static string ManageEdgeDialog_Wohoo_We_reCelebratingevenMoreObdenix_ {
            get {
                return ResourceManager.GetString("ManageEdgeDialog_Wohoo_We_reCelebratingevenMoreObdenix_", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_AddCustomExtension {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_AddCustomExtension", resourceCulture);
            }
        }
        
        public static string ManageExtensionDialog_AddFirstExtension {
            get {
                return ResourceManager.GetString("ManageExtensionDialog_AddFirstExtension", resourceCulture);
            }
        }
        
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
        
        public static string ManageReloadFlowsDialog_CurrentElement {
            get {
                return ResourceManager.GetString("ManageReloadFlowsDialog_CurrentElement", resourceCulture);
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
        
        public static string MqttClientConnection_MQTTClientCouldNotConnect_ {
            get {
                return ResourceManager.GetString("MqttClientConnection_MQTTClientCouldNotConnect_", resourceCulture);
            }
        }
        
        public static string MqttClientConnection_MQTTClientCouldNotConnect_ThisMayBeDueToAnAlreadyExistingCli {
            get {
                return ResourceManager.GetString("MqttClientConnection_MQTTClientCouldNotConnect_ThisMayBeDueToAnAlreadyExistingCli", resourceCulture);
            }
        }
        
        public static string MqttClientConnection_SharedSubscriptionsNotSupported {
            get {
                return ResourceManager.GetString("MqttClientConnection_SharedSubscriptionsNotSupported", resourceCulture);
            }
        }
        
        public static string MqttClientConnection_SubscriptionFailed {
            get {
                return ResourceManager.GetString("MqttClientConnection_SubscriptionFailed", resourceCulture);
            }
        }
        
        public static string MqttClientConnection_SubscriptionIdentifiersNotSupported {
            get {
                return ResourceManager.GetString("MqttClientConnection_SubscriptionIdentifiersNotSupported", resourceCulture);
            }
        }
        
        public static string MqttClientConnection_TopicFilterInvalid_ {
            get {
                return ResourceManager.GetString("MqttClientConnection_TopicFilterInvalid_", resourceCulture);
            }
        }
        
        public static string MqttClientConnection_WildcardSubscriptionsNotSupported {
            get {
                return ResourceManager.GetString("MqttClientConnection_WildcardSubscriptionsNotSupported", resourceCulture);
            }
        }
        
        public static string MqttConnectionInfo_ServerMustBeDefinedForMQTTList_ {
            get {
                return ResourceManager.GetString("MqttConnectionInfo_ServerMustBeDefinedForMQTTList_", resourceCulture);
            }
        }
        
        public static string MqttConnectionInfo_UsernameAndPasswordMustBeDefinedForMQTTList_ {
            get {
                return ResourceManager.GetString("MqttConnectionInfo_UsernameAndPasswordMustBeDefinedForMQTTList_", resourceCulture);
            }
        }
        
        public static string MqttListElementInfo_AtLeastOneSubscriptionMustBeDefinedForMQTTList_ {
            get {
                return ResourceManager.GetString("MqttListElementInfo_AtLeastOneSubscriptionMustBeDefinedForMQTTList_", resourceCulture);
            }
        }
        
        public static string MqttListElementInfo_QueueSizeMustNotBeNegativeForMQTTList_ {
            get {
                return ResourceManager.GetString("MqttListElementInfo_QueueSizeMustNotBeNegativeForMQTTList_", resourceCulture);
            }
        }
        
        public static string MqttListElementInfo_SubscriptionTitlesMustNotBeEmptyForMessageType_Simple_ {
            get {
                return ResourceManager.GetString("MqttListElementInfo_SubscriptionTitlesMustNotBeEmptyForMessageType_Simple_", resourceCulture);
            }
        }
        
        public static string MqttListElementInfo_TitlesMustBeUnique_DuplicatesAre_ {
            get {
                return ResourceManager.GetString("MqttListElementInfo_TitlesMustBeUnique_DuplicatesAre_", resourceCulture);
            }
        }
        
        public static string MqttListElementSubscriptionTopicInfoCollection_NoTopicFilterForRow_0_Defined_ {
            get {
                return ResourceManager.GetString("MqttListElementSubscriptionTopicInfoCollection_NoTopicFilterForRow_0_Defined_", resourceCulture);
            }
        }
        
        public static string MqttListElementSubscriptionTopicInfoCollection_SubscriptionsAreNotDefinedCorrectly_ {
            get {
                return ResourceManager.GetString("MqttListElementSubscriptionTopicInfoCollection_SubscriptionsAreNotDefinedCorrectly_", resourceCulture);
            }
        }
        
        public static string MultipleSelectionInfo_ClassName {
            get {
                return ResourceManager.GetString("MultipleSelectionInfo_ClassName", resourceCulture);
            }
        }
        
        public static string NetworkResourceFileDirectDialog_ConnectionOK_ {
            get {
                return ResourceManager.GetString("NetworkResourceFileDirectDialog_ConnectionOK_", resourceCulture);
            }
        }
        
        public static string NetworkResourceFileDirectDialog_DomainAndUserNameWithAccessRightsToTheFile_Example_Domain_Us {
            get {
                return ResourceManager.GetString("NetworkResourceFileDirectDialog_DomainAndUserNameWithAccessRightsToTheFile_Example_Domain_Us", resourceCulture);
            }
        }
        
        public static string NetworkResourceFileDirectDialog_NetworkShareResource {
            get {
                return ResourceManager.GetString("NetworkResourceFileDirectDialog_NetworkShareResource", resourceCulture);
            }
        }
        
        public static string NetworkResourceFileDirectDialog_PasswordOfDomainUser {
            get {
                return ResourceManager.GetString("NetworkResourceFileDirectDialog_PasswordOfDomainUser", resourceCulture);
            }
        }
    }
}
