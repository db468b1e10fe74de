namespace Obdenix {
    public partial class Resources_zh_CN {
        
        public static string DeviceHelper_PasswordCouldNotBeSet_ {
            get {
                return ResourceManager.GetString("DeviceHelper_PasswordCouldNotBeSet_", resourceCulture);
            }
        }
        
        public static string DeviceHelper_ReceivedInvalidResponseFromTheServer_ {
            get {
                return ResourceManager.GetString("DeviceHelper_ReceivedInvalidResponseFromTheServer_", resourceCulture);
            }
        }
        
        public static string DeviceHelper_TheXMLFileContainingTheUpdateInformationIsNotValid_TheRootEl {
            get {
                return ResourceManager.GetString("DeviceHelper_TheXMLFileContainingTheUpdateInformationIsNotValid_TheRootEl", resourceCulture);
            }
        }
        
        public static string DeviceHelper_UpdatingObdenixBox_ {
            get {
                return ResourceManager.GetString("DeviceHelper_UpdatingObdenixBox_", resourceCulture);
            }
        }
        
        public static string DeviceHelper_VisualizationDoesNotExistOnTheSelectedObdenixBox_ {
            get {
                return ResourceManager.GetString("DeviceHelper_VisualizationDoesNotExistOnTheSelectedObdenixBox_", resourceCulture);
            }
        }
        
        public static string Edge_DataTabView_PortSettings {
            get {
                return ResourceManager.GetString("Edge_DataTabView_PortSettings", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_DataServer {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_DataServer", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_EdgeCheck {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_EdgeCheck", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_EdgeService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_EdgeService", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_ManagementServer {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_ManagementServer", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_ManagementService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_ManagementService", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_OperatingSystem {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_OperatingSystem", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_UpdateServer {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_UpdateServer", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_VersionDesigner {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionDesigner", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_VersionEdge {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionEdge", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_VersionEdgeManagementService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionEdgeManagementService", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_VersionEdgeService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionEdgeService", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_VersionEdgeUpdate {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionEdgeUpdate", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_VersionEdgeWebService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionEdgeWebService", resourceCulture);
            }
        }
        
        public static string Edge_DeviceHealthyCheckTabView_WebService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_WebService", resourceCulture);
            }
        }
        
        public static string Edge_Edge1PortSettingsTabView_TestIoPorts {
            get {
                return ResourceManager.GetString("Edge_Edge1PortSettingsTabView_TestIoPorts", resourceCulture);
            }
        }
        
        public static string Edge_Edge1PortSettingsTabView_UsbPorts {
            get {
                return ResourceManager.GetString("Edge_Edge1PortSettingsTabView_UsbPorts", resourceCulture);
            }
        }
        
        public static string Edge_Edge1PortSettingsTabView_Volume {
            get {
                return ResourceManager.GetString("Edge_Edge1PortSettingsTabView_Volume", resourceCulture);
            }
        }
        
        public static string Edge_GeneralTabView_DoYouReallyWantToRestartTheEdge {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_DoYouReallyWantToRestartTheEdge", resourceCulture);
            }
        }
        
        public static string Edge_GeneralTabView_EdgeId {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_EdgeId", resourceCulture);
            }
        }
        
        public static string Edge_GeneralTabView_EdgeIp {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_EdgeIp", resourceCulture);
            }
        }
        
        public static string Edge_GeneralTabView_EdgeName {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_EdgeName", resourceCulture);
            }
        }
        
        public static string Edge_GeneralTabView_EdgeVersion {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_EdgeVersion", resourceCulture);
            }
        }
        
        public static string Edge_GeneralTabView_ItIsNotPossibleToStartTheEdgeFromTheDesignerAgain_DoYouReally {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_ItIsNotPossibleToStartTheEdgeFromTheDesignerAgain_DoYouReally", resourceCulture);
            }
        }
        
        public static string Edge_GeneralTabView_TheEdgeNameIsNotAValidHostname {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_TheEdgeNameIsNotAValidHostname", resourceCulture);
            }
        }
        
        public static string Edge_GeneralTabView_TheEdgeNameMustNotBeEmpty {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_TheEdgeNameMustNotBeEmpty", resourceCulture);
            }
        }
        
        public static string Edge_LogsTabView_ClearAll {
            get {
                return ResourceManager.GetString("Edge_LogsTabView_ClearAll", resourceCulture);
            }
        }
        
        public static string Edge_LogsTabView_ExportAll {
            get {
                return ResourceManager.GetString("Edge_LogsTabView_ExportAll", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_CouldNotPasteVariablesFromClipboard_ErrorUnknown {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_CouldNotPasteVariablesFromClipboard_ErrorUnknown", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_CurrentValue {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_CurrentValue", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_CurrentValueToolTip {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_CurrentValueToolTip", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_CurrentVoltage {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_CurrentVoltage", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_CurrentVoltageToolTip {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_CurrentVoltageToolTip", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_DetectionThreshold {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_DetectionThreshold", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_DetectionThresholdToolTip {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_DetectionThresholdToolTip", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_EncounteredIssues_ {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_EncounteredIssues_", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_PortEnabled {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_PortEnabled", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_SkippedRow_0_CouldNotParseValue {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_SkippedRow_0_CouldNotParseValue", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_SkippedRow_0_CouldNotParseVoltage {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_SkippedRow_0_CouldNotParseVoltage", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_SkippedRow_0_TwoValuesPerRow {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_SkippedRow_0_TwoValuesPerRow", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_Value {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_Value", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_ValueDecimals {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_ValueDecimals", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_ValueDecimalsToolTip {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_ValueDecimalsToolTip", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_Voltage {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_Voltage", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_VoltageDecimals {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_VoltageDecimals", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_VoltageDecimalsToolTip {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_VoltageDecimalsToolTip", resourceCulture);
            }
        }
        
        public static string Edge_PortSettingsTabView_VoltageMapping {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_VoltageMapping", resourceCulture);
            }
        }
        
        public static string Edge_TabsView_EdgeCheck {
            get {
                return ResourceManager.GetString("Edge_TabsView_EdgeCheck", resourceCulture);
            }
        }
        
        public static string Edge_TabsView_TestPorts {
            get {
                return ResourceManager.GetString("Edge_TabsView_TestPorts", resourceCulture);
            }
        }
        
        public static string Edge_TabsView_TheSelectedObdenixEdgeRunsOnAnOldversionThatIsNoLongerSuppo {
            get {
                return ResourceManager.GetString("Edge_TabsView_TheSelectedObdenixEdgeRunsOnAnOldversionThatIsNoLongerSuppo", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_ConnectionStatus {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_ConnectionStatus", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_CouldNotPlaySound_ {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_CouldNotPlaySound_", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_EdgeID {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_EdgeID", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_ObdenixEdgeConnectionTest {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_ObdenixEdgeConnectionTest", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_PlayASoundOnTheEdge_ToHearThatSoundAnUSB_speakerHasToBeConne {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_PlayASoundOnTheEdge_ToHearThatSoundAnUSB_speakerHasToBeConne", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_ReceivedStringValue {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_ReceivedStringValue", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_SoundOutput {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_SoundOutput", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_TestInputAndOutputValues {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TestInputAndOutputValues", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_TheConnectionStatusOfTheCurrentSelectedEdge_ {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TheConnectionStatusOfTheCurrentSelectedEdge_", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_TheID_HostnameOrIP_Address_OfTheCurrentlySelectedEdge_ {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TheID_HostnameOrIP_Address_OfTheCurrentlySelectedEdge_", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_TheIPAddressOfTheConnectedObdenixEdge_ {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TheIPAddressOfTheConnectedObdenixEdge_", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_TheLastStringValueReceivedFromTheEdge_ABarcodeScanner_Keyboa {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TheLastStringValueReceivedFromTheEdge_ABarcodeScanner_Keyboa", resourceCulture);
            }
        }
        
        public static string EdgeCheckConnectionDialog_TheSoundCannotBePlayed_BecauseAConnectionToTheObdenixEdgeC {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TheSoundCannotBePlayed_BecauseAConnectionToTheObdenixEdgeC", resourceCulture);
            }
        }
        
        public static string EdgeElementUserData_0_IsNotAValidIndexForASoundIndexMustBeBetween0And_1_ {
            get {
                return ResourceManager.GetString("EdgeElementUserData_0_IsNotAValidIndexForASoundIndexMustBeBetween0And_1_", resourceCulture);
            }
        }
        
        public static string EdgeElementUserData_FunctionSetOutputPinOnlyValidForEdge1 {
            get {
                return ResourceManager.GetString("EdgeElementUserData_FunctionSetOutputPinOnlyValidForEdge1", resourceCulture);
            }
        }
        
        public static string EdgeElementUserData_Sound_0_NotFound {
            get {
                return ResourceManager.GetString("EdgeElementUserData_Sound_0_NotFound", resourceCulture);
            }
        }
        
        public static string EdgeElementUserData_TheVolumeMustBeBetween0and100 {
            get {
                return ResourceManager.GetString("EdgeElementUserData_TheVolumeMustBeBetween0and100", resourceCulture);
            }
        }
        
        public static string EdgeHelper_AllDevicesMustBeFromSameTypeToBeUpdatedAtOnce {
            get {
                return ResourceManager.GetString("EdgeHelper_AllDevicesMustBeFromSameTypeToBeUpdatedAtOnce", resourceCulture);
            }
        }
        
        public static string EdgeHelper_AtLeastOneObdenixEdgeIsUpToDateOrNotAvailable_0_ {
            get {
                return ResourceManager.GetString("EdgeHelper_AtLeastOneObdenixEdgeIsUpToDateOrNotAvailable_0_", resourceCulture);
            }
        }
        
        public static string EdgeHelper_UpdatingObdenixEdge_ {
            get {
                return ResourceManager.GetString("EdgeHelper_UpdatingObdenixEdge_", resourceCulture);
            }
        }
        
        public static string EdgeHelper_ValidatingUpdateFile_ {
            get {
                return ResourceManager.GetString("EdgeHelper_ValidatingUpdateFile_", resourceCulture);
            }
        }
        
        public static string EdgeListElementInfo_AllObdenixEdgeMustBeOfTheDatasourceObdenixEdgeType_0_1_IsOfType_2_ {
            get {
                return ResourceManager.GetString("EdgeListElementInfo_AllObdenixEdgeMustBeOfTheDatasourceObdenixEdgeType_0_1_IsOfType_2_", resourceCulture);
            }
        }
        
        public static string EdgeListElementInfo_AtLeastOneObdenixEdgeMustBeAdded {
            get {
                return ResourceManager.GetString("EdgeListElementInfo_AtLeastOneObdenixEdgeMustBeAdded", resourceCulture);
            }
        }
        
        public static string EdgeListElementInfo_PleaseSelectAnEdgeType {
            get {
                return ResourceManager.GetString("EdgeListElementInfo_PleaseSelectAnEdgeType", resourceCulture);
            }
        }
        
        public static string EdgeListElementUserData_NewObdenixEdgeCannotBeDefined_ {
            get {
                return ResourceManager.GetString("EdgeListElementUserData_NewObdenixEdgeCannotBeDefined_", resourceCulture);
            }
        }
        
        public static string EditAzureEventHubDataDialog_AddEventHubData {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_AddEventHubData", resourceCulture);
            }
        }
        
        public static string EditAzureEventHubDataDialog_EditEventHubData {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_EditEventHubData", resourceCulture);
            }
        }
        
        public static string EditAzureEventHubDataDialog_EntityPath {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_EntityPath", resourceCulture);
            }
        }
        
        public static string EditAzureEventHubDataDialog_Https_help_obdenix_com_data_sources_19_en_azure_event_hub_ {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_Https_help_obdenix_com_data_sources_19_en_azure_event_hub_", resourceCulture);
            }
        }
        
        public static string EditAzureEventHubDataDialog_InvalidEntityPath_ {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_InvalidEntityPath_", resourceCulture);
            }
        }
        
        public static string EditAzureEventHubDataDialog_InvalidStorageConnectionString_ {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_InvalidStorageConnectionString_", resourceCulture);
            }
        }
        
        public static string EditAzureEventHubDataDialog_InvalidStorageContainerName_ {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_InvalidStorageContainerName_", resourceCulture);
            }
        }
        
        public static string EditAzureEventHubDataDialog_StorageConnectionString {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_StorageConnectionString", resourceCulture);
            }
        }
        
        public static string EditAzureEventHubDataDialog_StorageContainerName {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_StorageContainerName", resourceCulture);
            }
        }
        
        public static string EditAzureIoTHubDataDialog_AddAzureIoTHubData {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDataDialog_AddAzureIoTHubData", resourceCulture);
            }
        }
        
        public static string EditAzureIoTHubDataDialog_AzureIoTHubTester {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDataDialog_AzureIoTHubTester", resourceCulture);
            }
        }
        
        public static string EditAzureIoTHubDataDialog_AzureIoTHubTesterIsNotAvailableAndCannotBeStarted_ {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDataDialog_AzureIoTHubTesterIsNotAvailableAndCannotBeStarted_", resourceCulture);
            }
        }
        
        public static string EditAzureIoTHubDataDialog_DirectMethods {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDataDialog_DirectMethods", resourceCulture);
            }
        }
        
        public static string EditAzureIoTHubDataDialog_EditAzureIoTHubData {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDataDialog_EditAzureIoTHubData", resourceCulture);
            }
        }
        
        public static string EditAzureIoTHubDataDialog_Https_help_obdenix_com_data_sources_20_en_azure_iot_hub_ht {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDataDialog_Https_help_obdenix_com_data_sources_20_en_azure_iot_hub_ht", resourceCulture);
            }
        }
        
        public static string EditAzureIoTHubDirectMethodDataDialog_AddAzureIoTHubDirectMethod {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDirectMethodDataDialog_AddAzureIoTHubDirectMethod", resourceCulture);
            }
        }
        
        public static string EditAzureIoTHubDirectMethodDataDialog_EditAzureIoTHubDirectMethod {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDirectMethodDataDialog_EditAzureIoTHubDirectMethod", resourceCulture);
            }
        }
        
        public static string EditAzureIoTHubDirectMethodDataDialog_MethodName {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDirectMethodDataDialog_MethodName", resourceCulture);
            }
        }
        
        public static string EditAzureIoTHubDirectMethodDataDialog_MethodScript {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDirectMethodDataDialog_MethodScript", resourceCulture);
            }
        }
        
        public static string EditCloudResourceDialog_Authorizing_ {
            get {
                return ResourceManager.GetString("EditCloudResourceDialog_Authorizing_", resourceCulture);
            }
        }
        
        public static string EditCloudResourceDialog_EditCloudResource {
            get {
                return ResourceManager.GetString("EditCloudResourceDialog_EditCloudResource", resourceCulture);
            }
        }
        
        public static string EditColumnDialog_EditColumnDialog {
            get {
                return ResourceManager.GetString("EditColumnDialog_EditColumnDialog", resourceCulture);
            }
        }
        
        public static string EditCredentialsDialog_EditCredentials {
            get {
                return ResourceManager.GetString("EditCredentialsDialog_EditCredentials", resourceCulture);
            }
        }
        
        public static string EditCredentialsDialogViewModel_UserNameAndPassword_ {
            get {
                return ResourceManager.GetString("EditCredentialsDialogViewModel_UserNameAndPassword_", resourceCulture);
            }
        }
        
        public static string EditCsvDataDialog_AddCSVData {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_AddCSVData", resourceCulture);
            }
        }
        
        public static string EditCsvDataDialog_Delimiter {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_Delimiter", resourceCulture);
            }
        }
        
        public static string EditCsvDataDialog_EditCSVData {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_EditCSVData", resourceCulture);
            }
        }
        
        public static string EditCsvDataDialog_FirstRowContainsColumnTitles {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_FirstRowContainsColumnTitles", resourceCulture);
            }
        }
        
        public static string EditCsvDataDialog_Https_help_obdenix_com_data_sources_05_en_csv_html {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_Https_help_obdenix_com_data_sources_05_en_csv_html", resourceCulture);
            }
        }
        
        public static string EditCsvDataDialog_LoadingCSVData_ {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_LoadingCSVData_", resourceCulture);
            }
        }
        
        public static string EditCsvDataDialog_SkipRows {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_SkipRows", resourceCulture);
            }
        }
        
        public static string EditCSVDataDialog_YouNeedToDefineAValidValueAsSkipRowsForTheCSVListDataT {
            get {
                return ResourceManager.GetString("EditCSVDataDialog_YouNeedToDefineAValidValueAsSkipRowsForTheCSVListDataT", resourceCulture);
            }
        }
        
        public static string EditCustomListDataDialog_CustomList_0_DataDialog {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_CustomList_0_DataDialog", resourceCulture);
            }
        }
        
        public static string EditCustomListDataDialog_CustomListDataDialog {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_CustomListDataDialog", resourceCulture);
            }
        }
        
        public static string EditCustomListDataDialog_CustomListWithID_0_IsNotAvailable_PleaseCheckTheWindowsEvent {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_CustomListWithID_0_IsNotAvailable_PleaseCheckTheWindowsEvent", resourceCulture);
            }
        }
        
        public static string EditCustomListDataDialog_DeleteIsNotAllowed_ {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_DeleteIsNotAllowed_", resourceCulture);
            }
        }
        
        public static string EditCustomListDataDialog_ExtensionDataAreNotVaild_ {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_ExtensionDataAreNotVaild_", resourceCulture);
            }
        }
        
        public static string EditCustomListDataDialog_ExtensionWithID_0_IsNotAvailable_ {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_ExtensionWithID_0_IsNotAvailable_", resourceCulture);
            }
        }
        
        public static string EditCustomListDataDialog_LoadingData {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_LoadingData", resourceCulture);
            }
        }
        
        public static string EditDataNameDialogViewModel_NameIsAlreadyDefined_ {
            get {
                return ResourceManager.GetString("EditDataNameDialogViewModel_NameIsAlreadyDefined_", resourceCulture);
            }
        }
        
        public static string EditDataNameDialogViewModel_NameIsNotValid_ {
            get {
                return ResourceManager.GetString("EditDataNameDialogViewModel_NameIsNotValid_", resourceCulture);
            }
        }
        
        public static string EditEdgeDataDialog_AddEdge {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_AddEdge", resourceCulture);
            }
        }
        
        public static string EditEdgeDataDialog_AddNewEdge_ {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_AddNewEdge_", resourceCulture);
            }
        }
        
        public static string EditEdgeDataDialog_AGreatWayToCreateSomeInteractionInYourCommunication_ {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_AGreatWayToCreateSomeInteractionInYourCommunication_", resourceCulture);
            }
        }
        
        public static string EditEdgeDataDialog_Edges {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_Edges", resourceCulture);
            }
        }
        
        public static string EditEdgeDataDialog_ManageObdenixEdgeSources_ {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_ManageObdenixEdgeSources_", resourceCulture);
            }
        }
        
        public static string EditEdgeDataDialog_OpenEdgeTesterDialogForTheSelectedRow_AnEdgeDeviceMustBeSele {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_OpenEdgeTesterDialogForTheSelectedRow_AnEdgeDeviceMustBeSele", resourceCulture);
            }
        }
        
        public static string EditEdgeDataDialog_PressDEL_KeyToDeleteARow_ {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_PressDEL_KeyToDeleteARow_", resourceCulture);
            }
        }
        
        public static string EditEdgeDataDialog_ThereWentSomethingWrongWithTheEdit_ {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_ThereWentSomethingWrongWithTheEdit_", resourceCulture);
            }
        }
        
        public static string EditEventsDialog_EditEvents {
            get {
                return ResourceManager.GetString("EditEventsDialog_EditEvents", resourceCulture);
            }
        }
        
        public static string EditEventsDialog_Events {
            get {
                return ResourceManager.GetString("EditEventsDialog_Events", resourceCulture);
            }
        }
        
        public static string EditEventsDialog_ParameterType {
            get {
                return ResourceManager.GetString("EditEventsDialog_ParameterType", resourceCulture);
            }
        }
        
        public static string EditExcelConnectionInfo_NoExcelConnectionCouldBeFound_ {
            get {
                return ResourceManager.GetString("EditExcelConnectionInfo_NoExcelConnectionCouldBeFound_", resourceCulture);
            }
        }
        
        public static string EditExcelDataDialog_AddExcelData {
            get {
                return ResourceManager.GetString("EditExcelDataDialog_AddExcelData", resourceCulture);
            }
        }
        
        public static string EditExcelDataDialog_CouldNotLoadWorksheet {
            get {
                return ResourceManager.GetString("EditExcelDataDialog_CouldNotLoadWorksheet", resourceCulture);
            }
        }
        
        public static string EditExcelDataDialog_EditExcelData {
            get {
                return ResourceManager.GetString("EditExcelDataDialog_EditExcelData", resourceCulture);
            }
        }
        
        public static string EditExcelDataDialog_Https_help_obdenix_com_data_sources_13_en_excel_html {
            get {
                return ResourceManager.GetString("EditExcelDataDialog_Https_help_obdenix_com_data_sources_13_en_excel_html", resourceCulture);
            }
        }
        
        public static string EditExcelDataDialog_LoadingExcelData_ {
            get {
                return ResourceManager.GetString("EditExcelDataDialog_LoadingExcelData_", resourceCulture);
            }
        }
        
        public static string EditFeedDataDialog_AddFeedData {
            get {
                return ResourceManager.GetString("EditFeedDataDialog_AddFeedData", resourceCulture);
            }
        }
        
        public static string EditFeedDataDialog_EditFeedData {
            get {
                return ResourceManager.GetString("EditFeedDataDialog_EditFeedData", resourceCulture);
            }
        }
        
        public static string EditFeedDataDialog_Https_help_obdenix_com_data_sources_04_en_feed_html {
            get {
                return ResourceManager.GetString("EditFeedDataDialog_Https_help_obdenix_com_data_sources_04_en_feed_html", resourceCulture);
            }
        }
        
        public static string EditFeedDataDialog_LoadingFeedData_ {
            get {
                return ResourceManager.GetString("EditFeedDataDialog_LoadingFeedData_", resourceCulture);
            }
        }
    }
}
