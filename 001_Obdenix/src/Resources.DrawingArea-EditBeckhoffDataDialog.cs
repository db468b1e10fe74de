/*
 * Returns localized display texts as static read-only string properties. Each property looks up
 * one entry by a fixed key through the class's ResourceManager, passing resourceCulture as the
 * culture. No value is stored in this code, so every read is a fresh lookup, and the culture held
 * at the moment of the call decides which language comes back. The properties share only those two
 * members and depend on no call order among themselves. Keys are grouped by the prefix before
 * their first underscore, such as DrawingArea, Edge, EdgeHelper or EditAzureIoTHubDataDialog,
 * which helps a reader find them but does not change how the lookup works.
 */
namespace Obdenix {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von einem Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option noch einmal aus, oder Sie erstellen Ihr VS-Projekt neu.
    public partial class Resources {

        /// <summary>
        /// Every getter below has the same shape. It passes a string literal equal to its own
        /// property name to ResourceManager.GetString, together with resourceCulture, and returns
        /// the result unchanged. The lookup uses the literal, not the property name. Renaming only
        /// the property keeps the lookup working, while editing only the literal breaks the match
        /// with the stored entry.
        /// </summary>
        public static string DrawingArea_ShowActiviate {
            get {
                // With the standard ResourceManager, a key found in no culture along the fallback
                // chain gives null rather than an exception. A missing entry therefore shows up as
                // a null string at the place that displays it. Matching the key is case-sensitive
                // unless IgnoreCase is set on the manager.
                return ResourceManager.GetString("DrawingArea_ShowActiviate", resourceCulture);
            }
        }

        /// <summary>
        /// resourceCulture is read when the getter runs, not when the class loads. After that field
        /// changes, the next read of this property returns the text for the new culture, and there
        /// is no cache in this code to clear first.
        /// </summary>
        public static string DrawingArea_ShowClear {
            get {
                // When resourceCulture is null, the standard ResourceManager uses the calling
                // thread's CurrentUICulture. With de-AT, for example, it tries de-AT, then de,
                // then the neutral resources, and returns the first entry it finds for this key. A
                // text translated only into German still appears for a de-AT user.
                return ResourceManager.GetString("DrawingArea_ShowClear", resourceCulture);
            }
        }

        /// <summary>
        /// ShowColors, ShowThickness and the two Thickness entries below are separate keys even
        /// where their wording may overlap. Each needs its own translation in every culture.
        /// Fallback works key by key, so a culture that lacks one of them shows that single text
        /// from the neutral resources, and one toolbar can end up mixing languages.
        /// </summary>
        public static string DrawingArea_ShowColors {
            get {
                return ResourceManager.GetString("DrawingArea_ShowColors", resourceCulture);
            }
        }

        public static string DrawingArea_ShowThickness {
            get {
                return ResourceManager.GetString("DrawingArea_ShowThickness", resourceCulture);
            }
        }

        public static string DrawingArea_Thickness {
            get {
                return ResourceManager.GetString("DrawingArea_Thickness", resourceCulture);
            }
        }

        public static string DrawingArea_Thicknessselection {
            get {
                return ResourceManager.GetString("DrawingArea_Thicknessselection", resourceCulture);
            }
        }

        /// <summary>
        /// The toolbar caption is fetched separately from the button texts above. A view that shows
        /// all of them makes one lookup per property it reads.
        /// </summary>
        public static string DrawingArea_Toolbar {
            get {
                return ResourceManager.GetString("DrawingArea_Toolbar", resourceCulture);
            }
        }

        /// <summary>
        /// The six DrawingAreaMultiselectParts color entries, from Black to White, are independent
        /// lookups. Nothing in this class ties them into a set. A caller that builds a color list
        /// must read each property itself and decide the order, because the class offers no
        /// collection or enumeration of them.
        /// </summary>
        public static string DrawingAreaMultiselectParts_Black {
            get {
                return ResourceManager.GetString("DrawingAreaMultiselectParts_Black", resourceCulture);
            }
        }

        public static string DrawingAreaMultiselectParts_Blue {
            get {
                return ResourceManager.GetString("DrawingAreaMultiselectParts_Blue", resourceCulture);
            }
        }

        public static string DrawingAreaMultiselectParts_Green {
            get {
                return ResourceManager.GetString("DrawingAreaMultiselectParts_Green", resourceCulture);
            }
        }

        public static string DrawingAreaMultiselectParts_Orange {
            get {
                return ResourceManager.GetString("DrawingAreaMultiselectParts_Orange", resourceCulture);
            }
        }

        public static string DrawingAreaMultiselectParts_Red {
            get {
                return ResourceManager.GetString("DrawingAreaMultiselectParts_Red", resourceCulture);
            }
        }

        /// <summary>
        /// White is the last of the color keys. Like the others, it returns whatever text the
        /// current culture's resources hold, and it says nothing about an actual color value.
        /// </summary>
        public static string DrawingAreaMultiselectParts_White {
            get {
                return ResourceManager.GetString("DrawingAreaMultiselectParts_White", resourceCulture);
            }
        }

        /// <summary>
        /// The Edge_ keys from here on carry a second segment naming a tab view, such as
        /// DataTabView or GeneralTabView. That segment only groups the key string. The lookup
        /// treats the whole literal as one opaque name.
        /// </summary>
        public static string Edge_DataTabView_PortSettings {
            get {
                return ResourceManager.GetString("Edge_DataTabView_PortSettings", resourceCulture);
            }
        }

        /// <summary>
        /// The DeviceHealthyCheckTabView entries come in two kinds: service or server names, and
        /// Version entries. Each is fetched on its own at every read, so a view that binds many of
        /// them makes one lookup per binding. The standard ResourceManager caches the resource sets
        /// it has loaded for each culture, which keeps repeated reads cheap.
        /// </summary>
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

        /// <summary>
        /// The port-settings tab texts, for test IO ports, USB ports and volume, are looked up the
        /// same way. They carry no port numbers or settings, only the labels the caller places
        /// beside its own controls.
        /// </summary>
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

        /// <summary>
        /// Texts phrased as questions, like this restart confirmation and the one two properties
        /// below, come back as plain strings. Any buttons or yes/no handling belong to the caller,
        /// because these getters return only text.
        /// </summary>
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

        /// <summary>
        /// The key literal here is long. It must match the entry name in the resource file
        /// character for character, so a change to this literal needs the same rename of the entry.
        /// </summary>
        public static string Edge_GeneralTabView_ItIsNotPossibleToStartTheEdgeFromTheDesignerAgain_DoYouReally {
            get {
                return ResourceManager.GetString("Edge_GeneralTabView_ItIsNotPossibleToStartTheEdgeFromTheDesignerAgain_DoYouReally", resourceCulture);
            }
        }

        /// <summary>
        /// These hostname and empty-name entries are only message texts. The check that decides
        /// when to show them does not happen here, and reading either property has no effect beyond
        /// the lookup.
        /// </summary>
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

        /// <summary>
        /// The log tab's clear and export labels are returned as captions only. Whatever clearing
        /// or exporting the caller does is outside these getters.
        /// </summary>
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

        /// <summary>
        /// The paste error text is returned without any exception details. A caller that wants to
        /// show the underlying cause must append it to the returned string itself.
        /// </summary>
        public static string Edge_PortSettingsTabView_CouldNotPasteVariablesFromClipboard_ErrorUnknown {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_CouldNotPasteVariablesFromClipboard_ErrorUnknown", resourceCulture);
            }
        }

        /// <summary>
        /// Most port-setting labels from here to VoltageDecimals come in pairs: a caption and a
        /// matching ToolTip key. The pairing exists only in the names. A culture that translates
        /// the caption but not its tooltip shows the two in different languages through fallback.
        /// </summary>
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

        /// <summary>
        /// This getter returns the stored text as it is. If the entry holds composite format items,
        /// filling them in is the caller's job, for example with string.Format. A format item whose
        /// index has no matching argument then throws FormatException at that call, not here. The
        /// same applies to the two SkippedRow entries that follow.
        /// </summary>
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

        /// <summary>
        /// The decimals captions and their tooltips carry no number of decimals. Any precision the
        /// view applies comes from the caller's own values, not from these texts.
        /// </summary>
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

        /// <summary>
        /// VoltageMapping closes the port-settings group. It is an independent key like the rest
        /// and can be read in any order relative to them.
        /// </summary>
        public static string Edge_PortSettingsTabView_VoltageMapping {
            get {
                return ResourceManager.GetString("Edge_PortSettingsTabView_VoltageMapping", resourceCulture);
            }
        }

        /// <summary>
        /// The TabsView entries label tabs and show a notice for the whole tabs view. The notice
        /// key below is long but follows the same rule as every other key: the literal must equal
        /// the entry name exactly.
        /// </summary>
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

        /// <summary>
        /// The EdgeCheckConnectionDialog group pairs short captions, such as connection status, ID
        /// and sound output, with longer explanatory texts further down. Each pair is two separate
        /// lookups with no link between them beyond naming.
        /// </summary>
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

        /// <summary>
        /// A long key text for the sound option is returned whole. Any line wrapping or trimming
        /// for display is up to the control that shows it.
        /// </summary>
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

        /// <summary>
        /// The progress text for checking data-signing certificates is only a caption. Any progress
        /// reporting that displays it happens outside this getter.
        /// </summary>
        public static string EdgeEdgeDataDialogViewModel_CheckingDataSigningCertificates {
            get {
                return ResourceManager.GetString("EdgeEdgeDataDialogViewModel_CheckingDataSigningCertificates", resourceCulture);
            }
        }

        /// <summary>
        /// If this entry holds two format items, the caller must pass two arguments. With only one,
        /// for example string.Format(text, 5), formatting throws when it reaches index 1. The range
        /// named in the key is not enforced here.
        /// </summary>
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

        /// <summary>
        /// The 0 to 100 range appears only in the key and, presumably, in the stored text. This
        /// getter enforces no range and returns the same text whatever value the caller has
        /// checked.
        /// </summary>
        public static string EdgeElementUserData_TheVolumeMustBeBetween0and100 {
            get {
                return ResourceManager.GetString("EdgeElementUserData_TheVolumeMustBeBetween0and100", resourceCulture);
            }
        }

        /// <summary>
        /// The EdgeHelper entries are status and error messages, several of them named with a
        /// trailing format index. All of them are returned unformatted, and the caller must match
        /// its arguments to the format items in each culture's text.
        /// </summary>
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

        public static string EdgeHelper_CloudResponseMalformedEdgeInfoCouldNotBeFetched {
            get {
                return ResourceManager.GetString("EdgeHelper_CloudResponseMalformedEdgeInfoCouldNotBeFetched", resourceCulture);
            }
        }

        public static string EdgeHelper_ConnectingToEnterpriseWifiNetworksIsNotSupported {
            get {
                return ResourceManager.GetString("EdgeHelper_ConnectingToEnterpriseWifiNetworksIsNotSupported", resourceCulture);
            }
        }

        public static string EdgeHelper_CouldNotUpdateObdenixEdge_0_ {
            get {
                return ResourceManager.GetString("EdgeHelper_CouldNotUpdateObdenixEdge_0_", resourceCulture);
            }
        }

        public static string EdgeHelper_ErrorUnknown {
            get {
                return ResourceManager.GetString("EdgeHelper_ErrorUnknown", resourceCulture);
            }
        }

        public static string EdgeHelper_Function_0_IsOnlyNecessaryForEdgeVersion1 {
            get {
                return ResourceManager.GetString("EdgeHelper_Function_0_IsOnlyNecessaryForEdgeVersion1", resourceCulture);
            }
        }

        public static string EdgeHelper_NeedsAnUpdateForVersion_0_ {
            get {
                return ResourceManager.GetString("EdgeHelper_NeedsAnUpdateForVersion_0_", resourceCulture);
            }
        }

        public static string EdgeHelper_ObdenixEdgeNotConnected_0_ {
            get {
                return ResourceManager.GetString("EdgeHelper_ObdenixEdgeNotConnected_0_", resourceCulture);
            }
        }

        public static string EdgeHelper_ObdenixEdgeVersion1DoesNotSupportCloudRequests {
            get {
                return ResourceManager.GetString("EdgeHelper_ObdenixEdgeVersion1DoesNotSupportCloudRequests", resourceCulture);
            }
        }

        public static string EdgeHelper_ObdenixEdgeVersion1DoesNotSupportShutdown {
            get {
                return ResourceManager.GetString("EdgeHelper_ObdenixEdgeVersion1DoesNotSupportShutdown", resourceCulture);
            }
        }

        /// <summary>
        /// The port range of 1 to 4 named in this key is not checked by any code here. Reading the
        /// property only fetches the message.
        /// </summary>
        public static string EdgeHelper_PortNumberMustBeBetween1And4 {
            get {
                return ResourceManager.GetString("EdgeHelper_PortNumberMustBeBetween1And4", resourceCulture);
            }
        }

        public static string EdgeHelper_Unauthorized {
            get {
                return ResourceManager.GetString("EdgeHelper_Unauthorized", resourceCulture);
            }
        }

        public static string EdgeHelper_UpdateFailedForTheFollowingEdge {
            get {
                return ResourceManager.GetString("EdgeHelper_UpdateFailedForTheFollowingEdge", resourceCulture);
            }
        }

        public static string EdgeHelper_UpdateFileCouldNotBeValidatedDownloadDamaged {
            get {
                return ResourceManager.GetString("EdgeHelper_UpdateFileCouldNotBeValidatedDownloadDamaged", resourceCulture);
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

        public static string EdgeHelper_WifiCouldNotBeRemoved {
            get {
                return ResourceManager.GetString("EdgeHelper_WifiCouldNotBeRemoved", resourceCulture);
            }
        }

        /// <summary>
        /// This key names three format indices. If the stored text uses all three, string.Format
        /// needs three arguments in index order, and any culture's translation may reorder the
        /// items within the sentence without changing which argument each index takes.
        /// </summary>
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

        public static string EdgeListElementInfo_SimulatedEdge {
            get {
                return ResourceManager.GetString("EdgeListElementInfo_SimulatedEdge", resourceCulture);
            }
        }

        public static string EdgeListElementUserData_NewObdenixEdgeCannotBeDefined_ {
            get {
                return ResourceManager.GetString("EdgeListElementUserData_NewObdenixEdgeCannotBeDefined_", resourceCulture);
            }
        }

        /// <summary>
        /// The Azure Event Hub dialog entries come as add and edit captions, field labels and
        /// Invalid... messages. Every one of them is a plain lookup with no validation of entity
        /// paths, connection strings or container names.
        /// </summary>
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

        /// <summary>
        /// The Azure IoT Hub dialog texts, including the tester captions and the message saying it
        /// is unavailable, are read like every other property here. Starting or probing the tester
        /// happens elsewhere.
        /// </summary>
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

        /// <summary>
        /// The direct-method dialog labels for method name and script are captions only. Any script
        /// content is supplied and handled by the caller.
        /// </summary>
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

        /// <summary>
        /// The BACnet dialog entries cover the add caption, callback port, device id, address and
        /// loading text. The selection message below is returned the same way and carries no state
        /// about what is selected.
        /// </summary>
        public static string EditBacNetDataDialog_AddBacNetData {
            get {
                return ResourceManager.GetString("EditBacNetDataDialog_AddBacNetData", resourceCulture);
            }
        }

        public static string EditBacNetDataDialog_CallBackPort {
            get {
                return ResourceManager.GetString("EditBacNetDataDialog_CallBackPort", resourceCulture);
            }
        }

        public static string EditBacNetDataDialog_DeviceId {
            get {
                return ResourceManager.GetString("EditBacNetDataDialog_DeviceId", resourceCulture);
            }
        }

        public static string EditBacNetDataDialog_IpAddress_Port {
            get {
                return ResourceManager.GetString("EditBacNetDataDialog_IpAddress_Port", resourceCulture);
            }
        }

        public static string EditBacNetDataDialog_LoadingBacNetData_ {
            get {
                return ResourceManager.GetString("EditBacNetDataDialog_LoadingBacNetData_", resourceCulture);
            }
        }

        public static string EditBacNetDataDialog_SelectObjectFirst {
            get {
                return ResourceManager.GetString("EditBacNetDataDialog_SelectObjectFirst", resourceCulture);
            }
        }

        /// <summary>
        /// The port, net ID and local net ID entries each come as a caption, an _Info text and an
        /// IsEmpty message. The three are looked up separately. The dialog stays in one language
        /// only if all three exist in each culture or all fall back together.
        /// </summary>
        public static string EditBeckhoffDataDialog_ADSPort {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_ADSPort", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_ADSPort_Info {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_ADSPort_Info", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_ADSPortIsEmpty {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_ADSPortIsEmpty", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_AMSNetID {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_AMSNetID", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_AMSNetID_Info {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_AMSNetID_Info", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_AMSNetIDIsEmpty {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_AMSNetIDIsEmpty", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_Category {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_Category", resourceCulture);
            }
        }

        /// <summary>
        /// If this entry carries a format item for the source that failed, the caller supplies it.
        /// For example, string.Format(text, "Main") inserts that name wherever index 0 appears in
        /// the current culture's text.
        /// </summary>
        public static string EditBeckhoffDataDialog_CouldNotReadFrom_0_ {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_CouldNotReadFrom_0_", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_Dimensions {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_Dimensions", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_EditBeckhoffDatasource {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_EditBeckhoffDatasource", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_LocalAMSNetID {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_LocalAMSNetID", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_LocalAMSNetID_Info {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_LocalAMSNetID_Info", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_LocalAMSNetIDIsEmpty {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_LocalAMSNetIDIsEmpty", resourceCulture);
            }
        }

        /// <summary>
        /// The selection and password messages are returned whether or not anything is actually
        /// selected or entered. Deciding when to show them is the caller's responsibility.
        /// </summary>
        public static string EditBeckhoffDataDialog_NoProgramSelected {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_NoProgramSelected", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_NoVariableSelected {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_NoVariableSelected", resourceCulture);
            }
        }

        public static string EditBeckhoffDataDialog_PasswordIsEmpty {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_PasswordIsEmpty", resourceCulture);
            }
        }

        /// <summary>
        /// This is the last lookup in the class. An entry added to the resource file gets no
        /// property until a getter of this same shape exists for it, and until then it can be
        /// reached only by calling GetString with its key.
        /// </summary>
        public static string EditBeckhoffDataDialog_Program {
            get {
                return ResourceManager.GetString("EditBeckhoffDataDialog_Program", resourceCulture);
            }
        }
    }
}
