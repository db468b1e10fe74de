namespace Obdenix {
    using System;
    
    
    public partial class Resources_en_US {

        /// <summary>
        ///   The password could not be set. Try again..
        /// </summary>
        public static string DeviceHelper_PasswordCouldNotBeSet_ {
            get {
                return ResourceManager.GetString("DeviceHelper_PasswordCouldNotBeSet_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Received an invalid response from the server!
        ///(%0)
        ///Communication error..
        /// </summary>
        public static string DeviceHelper_ReceivedInvalidResponseFromTheServer_ {
            get {
                return ResourceManager.GetString("DeviceHelper_ReceivedInvalidResponseFromTheServer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The XML file containing the update information is not valid. The root element has to be named: &apos;update&apos;.
        ///File: %0.
        /// </summary>
        public static string DeviceHelper_TheXMLFileContainingTheUpdateInformationIsNotValid_TheRootEl {
            get {
                return ResourceManager.GetString("DeviceHelper_TheXMLFileContainingTheUpdateInformationIsNotValid_TheRootEl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Updating Obdenix Box ....
        /// </summary>
        public static string DeviceHelper_UpdatingObdenixBox_ {
            get {
                return ResourceManager.GetString("DeviceHelper_UpdatingObdenixBox_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Visualization (%0) does not exist on the selected Obdenix Box! Nothing is copied or restored.
        /// </summary>
        public static string DeviceHelper_VisualizationDoesNotExistOnTheSelectedObdenixBox_ {
            get {
                return ResourceManager.GetString("DeviceHelper_VisualizationDoesNotExistOnTheSelectedObdenixBox_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Port Settings.
        /// </summary>
        public static string Edge_DataTabView_PortSettings {
            get {
                return ResourceManager.GetString("Edge_DataTabView_PortSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Data Server.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_DataServer {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_DataServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge check.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_EdgeCheck {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_EdgeCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge Service.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_EdgeService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_EdgeService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Management Server.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_ManagementServer {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_ManagementServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Management Data Service.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_ManagementService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_ManagementService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Operating System.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_OperatingSystem {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_OperatingSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Update Server.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_UpdateServer {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_UpdateServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Designer.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_VersionDesigner {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionDesigner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_VersionEdge {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Management Data Service.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_VersionEdgeManagementService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionEdgeManagementService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge Service.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_VersionEdgeService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionEdgeService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge Update.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_VersionEdgeUpdate {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionEdgeUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Web Service.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_VersionEdgeWebService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_VersionEdgeWebService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Web Service.
        /// </summary>
        public static string Edge_DeviceHealthyCheckTabView_WebService {
            get {
                return ResourceManager.GetString("Edge_DeviceHealthyCheckTabView_WebService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Test IO-Ports.
        /// </summary>
        public static string Edge_Edge1PortSettingsTabView_TestIoPorts {
            get {
                return ResourceManager.GetString("Edge_Edge1PortSettingsTabView_TestIoPorts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   USB-Ports.
        /// </summary>
        public static string Edge_Edge1PortSettingsTabView_UsbPorts {
            get {
                return ResourceManager.GetString("Edge_Edge1PortSettingsTabView_UsbPorts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Volume.
        /// </summary>
        public static string Edge_Edge1PortSettingsTabView_Volume {
            get {
                return ResourceManager.GetString("Edge_Edge1PortSettingsTabView_Volume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Do you really want to restart the Edge?.
        /// </summary>
        public static string Edge_GeneralTabView_DoYouReallyWantToRestartTheEdge {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_DoYouReallyWantToRestartTheEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge ID.
        /// </summary>
        public static string Edge_GeneralTabView_EdgeId {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_EdgeId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge IP.
        /// </summary>
        public static string Edge_GeneralTabView_EdgeIp {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_EdgeIp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge name.
        /// </summary>
        public static string Edge_GeneralTabView_EdgeName {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_EdgeName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge version.
        /// </summary>
        public static string Edge_GeneralTabView_EdgeVersion {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_EdgeVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   It is not possible to start the Edge from the designer again. Do you really want to restart the Edge?.
        /// </summary>
        public static string Edge_GeneralTabView_ItIsNotPossibleToStartTheEdgeFromTheDesignerAgain_DoYouReally {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_ItIsNotPossibleToStartTheEdgeFromTheDesignerAgain_DoYouReally", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The edge name is not a valid host name..
        /// </summary>
        public static string Edge_GeneralTabView_TheEdgeNameIsNotAValidHostname {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_TheEdgeNameIsNotAValidHostname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The edge name must not be empty..
        /// </summary>
        public static string Edge_GeneralTabView_TheEdgeNameMustNotBeEmpty {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_TheEdgeNameMustNotBeEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Clear All.
        /// </summary>
        public static string Edge_LogsTabView_ClearAll {
            get {
                return ResourceManager.GetString("Edge_LogsTabView_ClearAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Export All.
        /// </summary>
        public static string Edge_LogsTabView_ExportAll {
            get {
                return ResourceManager.GetString("Edge_LogsTabView_ExportAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Could not paste variables from clipboard.
        ///Error: Unknown Error.
        /// </summary>
        public static string Edge_PortSettingsTabView_CouldNotPasteVariablesFromClipboard_ErrorUnknown {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_CouldNotPasteVariablesFromClipboard_ErrorUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Current Value.
        /// </summary>
        public static string Edge_PortSettingsTabView_CurrentValue {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_CurrentValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Value = corresponds to the voltage of the current input signal (0 - approx. 24V).
        /// </summary>
        public static string Edge_PortSettingsTabView_CurrentValueToolTip {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_CurrentValueToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Current voltage.
        /// </summary>
        public static string Edge_PortSettingsTabView_CurrentVoltage {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_CurrentVoltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   1 = High, 0 = Low. High if the current Voltage exceeds the value "Detection Threshold".
        /// </summary>
        public static string Edge_PortSettingsTabView_CurrentVoltageToolTip {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_CurrentVoltageToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Detection threshold.
        /// </summary>
        public static string Edge_PortSettingsTabView_DetectionThreshold {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_DetectionThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Threshold value on the voltage axis. If the current Voltage is above this value, the current voltage is 1, at a value below Low.
        /// </summary>
        public static string Edge_PortSettingsTabView_DetectionThresholdToolTip {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_DetectionThresholdToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   We&apos;ve encountered %0 issues, because:
        ///.
        /// </summary>
        public static string Edge_PortSettingsTabView_EncounteredIssues_ {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_EncounteredIssues_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Port enabled.
        /// </summary>
        public static string Edge_PortSettingsTabView_PortEnabled {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_PortEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Skipped row %0: could not parse value.
        /// </summary>
        public static string Edge_PortSettingsTabView_SkippedRow_0_CouldNotParseValue {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_SkippedRow_0_CouldNotParseValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Skipped row %0: could not parse voltage.
        /// </summary>
        public static string Edge_PortSettingsTabView_SkippedRow_0_CouldNotParseVoltage {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_SkippedRow_0_CouldNotParseVoltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Skipped row %0: only two values per row supported.
        /// </summary>
        public static string Edge_PortSettingsTabView_SkippedRow_0_TwoValuesPerRow {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_SkippedRow_0_TwoValuesPerRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Value.
        /// </summary>
        public static string Edge_PortSettingsTabView_Value {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   No. of decimals (value).
        /// </summary>
        public static string Edge_PortSettingsTabView_ValueDecimals {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_ValueDecimals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The 0-based x. value will be rounded down to this number of decimal digits.
        /// </summary>
        public static string Edge_PortSettingsTabView_ValueDecimalsToolTip {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_ValueDecimalsToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Voltage.
        /// </summary>
        public static string Edge_PortSettingsTabView_Voltage {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_Voltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   No. of decimals (voltage).
        /// </summary>
        public static string Edge_PortSettingsTabView_VoltageDecimals {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_VoltageDecimals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The voltage will be rounded down to this number of decimal digits.
        /// </summary>
        public static string Edge_PortSettingsTabView_VoltageDecimalsToolTip {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_VoltageDecimalsToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Voltage mapping.
        /// </summary>
        public static string Edge_PortSettingsTabView_VoltageMapping {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_VoltageMapping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge Check.
        /// </summary>
        public static string Edge_TabsView_EdgeCheck {
            get {
                return ResourceManager.GetString("Edge_TabsView_EdgeCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Test Ports.
        /// </summary>
        public static string Edge_TabsView_TestPorts {
            get {
                return ResourceManager.GetString("Edge_TabsView_TestPorts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The selected Obdenix Edge runs on an old version that is no longer supported!.
        /// </summary>
        public static string Edge_TabsView_TheSelectedObdenixEdgeRunsOnAnOldversionThatIsNoLongerSuppo {
            get {
                return ResourceManager.GetString("Edge_TabsView_TheSelectedObdenixEdgeRunsOnAnOldversionThatIsNoLongerSuppo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Connection Status.
        /// </summary>
        public static string EdgeCheckConnectionDialog_ConnectionStatus {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_ConnectionStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Could not play sound: %0.
        /// </summary>
        public static string EdgeCheckConnectionDialog_CouldNotPlaySound_ {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_CouldNotPlaySound_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge ID.
        /// </summary>
        public static string EdgeCheckConnectionDialog_EdgeID {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_EdgeID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Obdenix Edge Connection Test.
        /// </summary>
        public static string EdgeCheckConnectionDialog_ObdenixEdgeConnectionTest {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_ObdenixEdgeConnectionTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Play a sound on the Edge to hear that sound, an USB speaker has to be connected to the Obdenix box..
        /// </summary>
        public static string EdgeCheckConnectionDialog_PlayASoundOnTheEdge_ToHearThatSoundAnUSB_speakerHasToBeConne {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_PlayASoundOnTheEdge_ToHearThatSoundAnUSB_speakerHasToBeConne", resourceCulture);
            }
        }
        
        /// <summary>
        ///   This is a string value.
        /// </summary>
        public static string EdgeCheckConnectionDialog_ReceivedStringValue {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_ReceivedStringValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sound Output.
        /// </summary>
        public static string EdgeCheckConnectionDialog_SoundOutput {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_SoundOutput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Test input and output values.
        /// </summary>
        public static string EdgeCheckConnectionDialog_TestInputAndOutputValues {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TestInputAndOutputValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The Connection Status of the current selected Edge..
        /// </summary>
        public static string EdgeCheckConnectionDialog_TheConnectionStatusOfTheCurrentSelectedEdge_ {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TheConnectionStatusOfTheCurrentSelectedEdge_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The ID, Hostname or IP Address of the currently selected Edge..
        /// </summary>
        public static string EdgeCheckConnectionDialog_TheID_HostnameOrIP_Address_OfTheCurrentlySelectedEdge_ {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TheID_HostnameOrIP_Address_OfTheCurrentlySelectedEdge_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The IP Address of the connected Obdenix Edge..
        /// </summary>
        public static string EdgeCheckConnectionDialog_TheIPAddressOfTheConnectedObdenixEdge_ {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TheIPAddressOfTheConnectedObdenixEdge_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The last string value received from the Edge (a barcode scanner, keyboa...).
        /// </summary>
        public static string EdgeCheckConnectionDialog_TheLastStringValueReceivedFromTheEdge_ABarcodeScanner_Keyboa {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TheLastStringValueReceivedFromTheEdge_ABarcodeScanner_Keyboa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The sound cannot be played, because  a connection to the Obdenix Edge could not be established..
        /// </summary>
        public static string EdgeCheckConnectionDialog_TheSoundCannotBePlayed_BecauseAConnectionToTheObdenixEdgeC {
            get {
                return ResourceManager.GetString("EdgeCheckConnectionDialog_TheSoundCannotBePlayed_BecauseAConnectionToTheObdenixEdgeC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   %0 is not a valid index for a sound! Index must be between 0 and %1..
        /// </summary>
        public static string EdgeElementUserData_0_IsNotAValidIndexForASoundIndexMustBeBetween0And_1_ {
            get {
                return ResourceManager.GetString("EdgeElementUserData_0_IsNotAValidIndexForASoundIndexMustBeBetween0And_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Function &apos;SetOutputPin&apos; is only valid for Edge1..
        /// </summary>
        public static string EdgeElementUserData_FunctionSetOutputPinOnlyValidForEdge1 {
            get {
                return ResourceManager.GetString("EdgeElementUserData_FunctionSetOutputPinOnlyValidForEdge1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sound %0 not found..
        /// </summary>
        public static string EdgeElementUserData_Sound_0_NotFound {
            get {
                return ResourceManager.GetString("EdgeElementUserData_Sound_0_NotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The volume must be between 0 and 100..
        /// </summary>
        public static string EdgeElementUserData_TheVolumeMustBeBetween0and100 {
            get {
                return ResourceManager.GetString("EdgeElementUserData_TheVolumeMustBeBetween0and100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   All devices must be from same type to be updated at once..
        /// </summary>
        public static string EdgeHelper_AllDevicesMustBeFromSameTypeToBeUpdatedAtOnce {
            get {
                return ResourceManager.GetString("EdgeHelper_AllDevicesMustBeFromSameTypeToBeUpdatedAtOnce", resourceCulture);
            }
        }
        
        /// <summary>
        ///   At least one Obdenix Edge is up to date or not available: %0.
        /// </summary>
        public static string EdgeHelper_AtLeastOneObdenixEdgeIsUpToDateOrNotAvailable_0_ {
            get {
                return ResourceManager.GetString("EdgeHelper_AtLeastOneObdenixEdgeIsUpToDateOrNotAvailable_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Updating Obdenix %0 ....
        /// </summary>
        public static string EdgeHelper_UpdatingObdenixEdge_ {
            get {
                return ResourceManager.GetString("EdgeHelper_UpdatingObdenixEdge_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Validating update file ....
        /// </summary>
        public static string EdgeHelper_ValidatingUpdateFile_ {
            get {
                return ResourceManager.GetString("EdgeHelper_ValidatingUpdateFile_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   All Obdenix Edges must be of the datasource Obdenix Edge type %0. %1 is of type %2..
        /// </summary>
        public static string EdgeListElementInfo_AllObdenixEdgeMustBeOfTheDatasourceObdenixEdgeType_0_1_IsOfType_2_ {
            get {
                return ResourceManager.GetString("EdgeListElementInfo_AllObdenixEdgeMustBeOfTheDatasourceObdenixEdgeType_0_1_IsOfType_2_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   At least one Obdenix Edge must be added..
        /// </summary>
        public static string EdgeListElementInfo_AtLeastOneObdenixEdgeMustBeAdded {
            get {
                return ResourceManager.GetString("EdgeListElementInfo_AtLeastOneObdenixEdgeMustBeAdded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Please select an Edge Type..
        /// </summary>
        public static string EdgeListElementInfo_PleaseSelectAnEdgeType {
            get {
                return ResourceManager.GetString("EdgeListElementInfo_PleaseSelectAnEdgeType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   New Obdenix Edge cannot be defined..
        /// </summary>
        public static string EdgeListElementUserData_NewObdenixEdgeCannotBeDefined_ {
            get {
                return ResourceManager.GetString("EdgeListElementUserData_NewObdenixEdgeCannotBeDefined_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add Event Hub Data.
        /// </summary>
        public static string EditAzureEventHubDataDialog_AddEventHubData {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_AddEventHubData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit Event Hub Data.
        /// </summary>
        public static string EditAzureEventHubDataDialog_EditEventHubData {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_EditEventHubData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Entity Path.
        /// </summary>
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
        
        /// <summary>
        ///   Invalid entity path!.
        /// </summary>
        public static string EditAzureEventHubDataDialog_InvalidEntityPath_ {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_InvalidEntityPath_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Invalid Storage Connection String!.
        /// </summary>
        public static string EditAzureEventHubDataDialog_InvalidStorageConnectionString_ {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_InvalidStorageConnectionString_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Invalid Storage Container Name!.
        /// </summary>
        public static string EditAzureEventHubDataDialog_InvalidStorageContainerName_ {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_InvalidStorageContainerName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Storage Connection String.
        /// </summary>
        public static string EditAzureEventHubDataDialog_StorageConnectionString {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_StorageConnectionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Storage Container Name.
        /// </summary>
        public static string EditAzureEventHubDataDialog_StorageContainerName {
            get {
                return ResourceManager.GetString("EditAzureEventHubDataDialog_StorageContainerName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add Azure IoT Hub Data.
        /// </summary>
        public static string EditAzureIoTHubDataDialog_AddAzureIoTHubData {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDataDialog_AddAzureIoTHubData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Azure IoT Hub Tester.
        /// </summary>
        public static string EditAzureIoTHubDataDialog_AzureIoTHubTester {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDataDialog_AzureIoTHubTester", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Azure IoT Hub Tester is not available and cannot be started!.
        /// </summary>
        public static string EditAzureIoTHubDataDialog_AzureIoTHubTesterIsNotAvailableAndCannotBeStarted_ {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDataDialog_AzureIoTHubTesterIsNotAvailableAndCannotBeStarted_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Direct Methods.
        /// </summary>
        public static string EditAzureIoTHubDataDialog_DirectMethods {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDataDialog_DirectMethods", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit Azure IoT Hub Data.
        /// </summary>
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
        
        /// <summary>
        ///   Add Azure IoT Hub Direct Method.
        /// </summary>
        public static string EditAzureIoTHubDirectMethodDataDialog_AddAzureIoTHubDirectMethod {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDirectMethodDataDialog_AddAzureIoTHubDirectMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit Azure IoT Hub Direct Method.
        /// </summary>
        public static string EditAzureIoTHubDirectMethodDataDialog_EditAzureIoTHubDirectMethod {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDirectMethodDataDialog_EditAzureIoTHubDirectMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Method Name.
        /// </summary>
        public static string EditAzureIoTHubDirectMethodDataDialog_MethodName {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDirectMethodDataDialog_MethodName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Method Script.
        /// </summary>
        public static string EditAzureIoTHubDirectMethodDataDialog_MethodScript {
            get {
                return ResourceManager.GetString("EditAzureIoTHubDirectMethodDataDialog_MethodScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Authorizing ....
        /// </summary>
        public static string EditCloudResourceDialog_Authorizing_ {
            get {
                return ResourceManager.GetString("EditCloudResourceDialog_Authorizing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit cloud resource.
        /// </summary>
        public static string EditCloudResourceDialog_EditCloudResource {
            get {
                return ResourceManager.GetString("EditCloudResourceDialog_EditCloudResource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit Column Dialog.
        /// </summary>
        public static string EditColumnDialog_EditColumnDialog {
            get {
                return ResourceManager.GetString("EditColumnDialog_EditColumnDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit Credentials.
        /// </summary>
        public static string EditCredentialsDialog_EditCredentials {
            get {
                return ResourceManager.GetString("EditCredentialsDialog_EditCredentials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   User Name and Password ?.
        /// </summary>
        public static string EditCredentialsDialogViewModel_UserNameAndPassword_ {
            get {
                return ResourceManager.GetString("EditCredentialsDialogViewModel_UserNameAndPassword_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add CSV Data.
        /// </summary>
        public static string EditCsvDataDialog_AddCSVData {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_AddCSVData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Delimiter.
        /// </summary>
        public static string EditCsvDataDialog_Delimiter {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_Delimiter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit CSV Data.
        /// </summary>
        public static string EditCsvDataDialog_EditCSVData {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_EditCSVData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   First row contains column titles.
        /// </summary>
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
        
        /// <summary>
        ///   Loading CSV Data ....
        /// </summary>
        public static string EditCsvDataDialog_LoadingCSVData_ {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_LoadingCSVData_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Skip Rows.
        /// </summary>
        public static string EditCsvDataDialog_SkipRows {
            get {
                return ResourceManager.GetString("EditCsvDataDialog_SkipRows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   You need to define a valid value as &apos;SkipRows&apos; for the CSV - list data type.
        ///(it could be also just &apos;0&apos;).
        /// </summary>
        public static string EditCSVDataDialog_YouNeedToDefineAValidValueAsSkipRowsForTheCSVListDataT {
            get {
                return ResourceManager.GetString("EditCSVDataDialog_YouNeedToDefineAValidValueAsSkipRowsForTheCSVListDataT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   %0 Data Dialog.
        /// </summary>
        public static string EditCustomListDataDialog_CustomList_0_DataDialog {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_CustomList_0_DataDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit %0 Data Dialog.
        /// </summary>
        public static string EditCustomListDataDialog_CustomListDataDialog {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_CustomListDataDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Custom list with ID %0 is not available! Please check the windows event log. %1.
        /// </summary>
        public static string EditCustomListDataDialog_CustomListWithID_0_IsNotAvailable_PleaseCheckTheWindowsEvent {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_CustomListWithID_0_IsNotAvailable_PleaseCheckTheWindowsEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Delete is not allowed!.
        /// </summary>
        public static string EditCustomListDataDialog_DeleteIsNotAllowed_ {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_DeleteIsNotAllowed_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Extension data are not vaild!.
        /// </summary>
        public static string EditCustomListDataDialog_ExtensionDataAreNotVaild_ {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_ExtensionDataAreNotVaild_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Extension with ID %0 is not available!.
        /// </summary>
        public static string EditCustomListDataDialog_ExtensionWithID_0_IsNotAvailable_ {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_ExtensionWithID_0_IsNotAvailable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Loading Data ....
        /// </summary>
        public static string EditCustomListDataDialog_LoadingData {
            get {
                return ResourceManager.GetString("EditCustomListDataDialog_LoadingData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   name is already defined!.
        /// </summary>
        public static string EditDataNameDialogViewModel_NameIsAlreadyDefined_ {
            get {
                return ResourceManager.GetString("EditDataNameDialogViewModel_NameIsAlreadyDefined_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   name is not valid!.
        /// </summary>
        public static string EditDataNameDialogViewModel_NameIsNotValid_ {
            get {
                return ResourceManager.GetString("EditDataNameDialogViewModel_NameIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add Edge.
        /// </summary>
        public static string EditEdgeDataDialog_AddEdge {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_AddEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add new Edge ....
        /// </summary>
        public static string EditEdgeDataDialog_AddNewEdge_ {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_AddNewEdge_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A great way to create some interaction in your communication ....
        /// </summary>
        public static string EditEdgeDataDialog_AGreatWayToCreateSomeInteractionInYourCommunication_ {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_AGreatWayToCreateSomeInteractionInYourCommunication_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edges.
        /// </summary>
        public static string EditEdgeDataDialog_Edges {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_Edges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Manage Obdenix Edge sources ....
        /// </summary>
        public static string EditEdgeDataDialog_ManageObdenixEdgeSources_ {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_ManageObdenixEdgeSources_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Open Edge tester dialog for the selected row, an Edge device must be selected..
        /// </summary>
        public static string EditEdgeDataDialog_OpenEdgeTesterDialogForTheSelectedRow_AnEdgeDeviceMustBeSele {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_OpenEdgeTesterDialogForTheSelectedRow_AnEdgeDeviceMustBeSele", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Press ` DEL ` Key to delete a row ....
        /// </summary>
        public static string EditEdgeDataDialog_PressDEL_KeyToDeleteARow_ {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_PressDEL_KeyToDeleteARow_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   There went something wrong with the edit ....
        /// </summary>
        public static string EditEdgeDataDialog_ThereWentSomethingWrongWithTheEdit_ {
            get {
                return ResourceManager.GetString("EditEdgeDataDialog_ThereWentSomethingWrongWithTheEdit_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit Events.
        /// </summary>
        public static string EditEventsDialog_EditEvents {
            get {
                return ResourceManager.GetString("EditEventsDialog_EditEvents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Events.
        /// </summary>
        public static string EditEventsDialog_Events {
            get {
                return ResourceManager.GetString("EditEventsDialog_Events", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Parameter Type.
        /// </summary>
        public static string EditEventsDialog_ParameterType {
            get {
                return ResourceManager.GetString("EditEventsDialog_ParameterType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   No Excel connection could be found.
        /// </summary>
        public static string EditExcelConnectionInfo_NoExcelConnectionCouldBeFound_ {
            get {
                return ResourceManager.GetString("EditExcelConnectionInfo_NoExcelConnectionCouldBeFound_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add Excel Data.
        /// </summary>
        public static string EditExcelDataDialog_AddExcelData {
            get {
                return ResourceManager.GetString("EditExcelDataDialog_AddExcelData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Could not load Worksheet..
        /// </summary>
        public static string EditExcelDataDialog_CouldNotLoadWorksheet {
            get {
                return ResourceManager.GetString("EditExcelDataDialog_CouldNotLoadWorksheet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit Excel Data.
        /// </summary>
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
        
        /// <summary>
        ///   Loading Excel Data ....
        /// </summary>
        public static string EditExcelDataDialog_LoadingExcelData_ {
            get {
                return ResourceManager.GetString("EditExcelDataDialog_LoadingExcelData_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add Feed Data.
        /// </summary>
        public static string EditFeedDataDialog_AddFeedData {
            get {
                return ResourceManager.GetString("EditFeedDataDialog_AddFeedData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edit Feed Data.
        /// </summary>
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
        
        /// <summary>
        ///   Loading Feed Data ....
        /// </summary>
        public static string EditFeedDataDialog_LoadingFeedData_ {
            get {
                return ResourceManager.GetString("EditFeedDataDialog_LoadingFeedData_", resourceCulture);
            }
        }
    }
}
