namespace Obdenix {
    
    
    public partial class Resources_zh_CN {

        public static string ConnectionManagerDialog_PersonalConnections {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_PersonalConnections", resourceCulture);
            }
        }

        public static string ConnectionManagerDialog_RefreshHubConnections {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_RefreshHubConnections", resourceCulture);
            }
        }

        public static string ConnectionManagerDialog_ResetDesignerPassword_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ResetDesignerPassword_", resourceCulture);
            }
        }

        public static string ConnectionManagerDialog_SaveToPersonalConnections {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_SaveToPersonalConnections", resourceCulture);
            }
        }

        public static string ConnectionManagerDialog_TheImportedFileDoesNotContainAnyObdenixConnectionInformati {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_TheImportedFileDoesNotContainAnyObdenixConnectionInformati", resourceCulture);
            }
        }

        public static string ConnectionManagerDialog_TheStoredConnectionInformationCouldNotBeRead_BecauseTheCorre {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_TheStoredConnectionInformationCouldNotBeRead_BecauseTheCorre", resourceCulture);
            }
        }

        public static string ConnectionManagerDialog_ToUsePersonalAndHubConnectionsAPasswordMustBeDefined_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ToUsePersonalAndHubConnectionsAPasswordMustBeDefined_", resourceCulture);
            }
        }

        public static string ConnectionManagerDialog_TryingToGetConnections_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_TryingToGetConnections_", resourceCulture);
            }
        }

        public static string ConnectionManagerDialog_UsedInCurrentVisualization {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_UsedInCurrentVisualization", resourceCulture);
            }
        }

        public static string ConnectionManagerDialog_WrongPassword_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_WrongPassword_", resourceCulture);
            }
        }

        public static string ConnectionManagerDialog_YouAreSavingAConnectionThatIsAlreadySavedInYourPersonalConne {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_YouAreSavingAConnectionThatIsAlreadySavedInYourPersonalConne", resourceCulture);
            }
        }

        public static string ConnectionsTabView_NetworkConnections {
            get {
                return ResourceManager.GetString("ConnectionsTabView_NetworkConnections", resourceCulture);
            }
        }

        public static string ConnectionsTabView_WIFISelection {
            get {
                return ResourceManager.GetString("ConnectionsTabView_WIFISelection", resourceCulture);
            }
        }

        public static string ControlGroupInfo_IDNotValid {
            get {
                return ResourceManager.GetString("ControlGroupInfo_IDNotValid", resourceCulture);
            }
        }

        public static string ControlGroupInfo_NameNotDefined {
            get {
                return ResourceManager.GetString("ControlGroupInfo_NameNotDefined", resourceCulture);
            }
        }

        public static string ControlInfoCollectionExtensions_DefaultGroupName {
            get {
                return ResourceManager.GetString("ControlInfoCollectionExtensions_DefaultGroupName", resourceCulture);
            }
        }

        public static string ControlInfoExtensions_AssociatedDescriptionObjectForControlModelOfType_0_IsNotCorr {
            get {
                return ResourceManager.GetString("ControlInfoExtensions_AssociatedDescriptionObjectForControlModelOfType_0_IsNotCorr", resourceCulture);
            }
        }

        public static string ControlInfoExtensions_AssociatedDescriptionObjectForControlModelOfType_0_MustDefin {
            get {
                return ResourceManager.GetString("ControlInfoExtensions_AssociatedDescriptionObjectForControlModelOfType_0_MustDefin", resourceCulture);
            }
        }

        public static string ControlInfoExtensions_BaseClassOfVisualElementIsNotOfType_0_ {
            get {
                return ResourceManager.GetString("ControlInfoExtensions_BaseClassOfVisualElementIsNotOfType_0_", resourceCulture);
            }
        }

        public static string ControlInfoExtensions_NoDescriptionObjectAssociatedWithControlModelOfType_0_ForScr {
            get {
                return ResourceManager.GetString("ControlInfoExtensions_NoDescriptionObjectAssociatedWithControlModelOfType_0_ForScr", resourceCulture);
            }
        }

        public static string ControlInfoExtensions_VisualElementTypeIsNotDefinedCorrectly_ {
            get {
                return ResourceManager.GetString("ControlInfoExtensions_VisualElementTypeIsNotDefinedCorrectly_", resourceCulture);
            }
        }

        public static string Controllnfo_AnimationForControl_0_IsNotValid_ {
            get {
                return ResourceManager.GetString("Controllnfo_AnimationForControl_0_IsNotValid_", resourceCulture);
            }
        }

        public static string Controllnfo_AnimationLoopCount {
            get {
                return ResourceManager.GetString("Controllnfo_AnimationLoopCount", resourceCulture);
            }
        }

        public static string Controllnfo_CellTappedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_CellTappedEvent", resourceCulture);
            }
        }

        public static string Controllnfo_CheckedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_CheckedEvent", resourceCulture);
            }
        }

        public static string Controllnfo_ControlName {
            get {
                return ResourceManager.GetString("Controllnfo_ControlName", resourceCulture);
            }
        }

        public static string Controllnfo_DataRowLoadedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_DataRowLoadedEvent", resourceCulture);
            }
        }

        public static string Controllnfo_DateChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_DateChangedEvent", resourceCulture);
            }
        }

        public static string Controllnfo_DefineValidAnimationForTheControl_0_ {
            get {
                return ResourceManager.GetString("Controllnfo_DefineValidAnimationForTheControl_0_", resourceCulture);
            }
        }

        public static string Controllnfo_InvalidNameForTheControl_0_ {
            get {
                return ResourceManager.GetString("Controllnfo_InvalidNameForTheControl_0_", resourceCulture);
            }
        }

        public static string Controllnfo_IsUsedInScript {
            get {
                return ResourceManager.GetString("Controllnfo_IsUsedInScript", resourceCulture);
            }
        }

        public static string Controllnfo_Locked {
            get {
                return ResourceManager.GetString("Controllnfo_Locked", resourceCulture);
            }
        }

        public static string Controllnfo_Padding {
            get {
                return ResourceManager.GetString("Controllnfo_Padding", resourceCulture);
            }
        }

        public static string Controllnfo_RightTappedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_RightTappedEvent", resourceCulture);
            }
        }

        public static string Controllnfo_SelectionChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_SelectionChangedEvent", resourceCulture);
            }
        }

        public static string Controllnfo_ShadowDepth {
            get {
                return ResourceManager.GetString("Controllnfo_ShadowDepth", resourceCulture);
            }
        }

        public static string Controllnfo_Subtitle {
            get {
                return ResourceManager.GetString("Controllnfo_Subtitle", resourceCulture);
            }
        }

        public static string Controllnfo_TappedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_TappedEvent", resourceCulture);
            }
        }

        public static string Controllnfo_TextChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_TextChangedEvent", resourceCulture);
            }
        }

        public static string Controllnfo_TheElementName_0_IsNotAllowedBecauseItIsAReservedName_ {
            get {
                return ResourceManager.GetString("Controllnfo_TheElementName_0_IsNotAllowedBecauseItIsAReservedName_", resourceCulture);
            }
        }

        public static string Controllnfo_TileChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_TileChangedEvent", resourceCulture);
            }
        }

        public static string Controllnfo_TimeChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_TimeChangedEvent", resourceCulture);
            }
        }

        public static string Controllnfo_ToggledEvent {
            get {
                return ResourceManager.GetString("Controllnfo_ToggledEvent", resourceCulture);
            }
        }

        public static string Controllnfo_UncheckedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_UncheckedEvent", resourceCulture);
            }
        }

        public static string Controllnfo_ValueChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_ValueChangedEvent", resourceCulture);
            }
        }

        public static string ControlPropertiesDialog_ConnectControlWithDataSource {
            get {
                return ResourceManager.GetString("ControlPropertiesDialog_ConnectControlWithDataSource", resourceCulture);
            }
        }

        public static string ControlPropertiesDialog_EditorTypeIsNotDefinedCorrectly_ {
            get {
                return ResourceManager.GetString("ControlPropertiesDialog_EditorTypeIsNotDefinedCorrectly_", resourceCulture);
            }
        }

        public static string Controls_AddCodeBlock {
            get {
                return ResourceManager.GetString("Controls_AddCodeBlock", resourceCulture);
            }
        }

        public static string Controls_All {
            get {
                return ResourceManager.GetString("Controls_All", resourceCulture);
            }
        }

        public static string Controls_Basics {
            get {
                return ResourceManager.GetString("Controls_Basics", resourceCulture);
            }
        }

        public static string Controls_Charts {
            get {
                return ResourceManager.GetString("Controls_Charts", resourceCulture);
            }
        }

        public static string Controls_ClearFilterValue {
            get {
                return ResourceManager.GetString("Controls_ClearFilterValue", resourceCulture);
            }
        }

        public static string Controls_DoubleclickOnAnItemToAddItsCodeblockToTheEditor {
            get {
                return ResourceManager.GetString("Controls_DoubleclickOnAnItemToAddItsCodeblockToTheEditor", resourceCulture);
            }
        }

        public static string Controls_DoubleclickOnItemToAddIt {
            get {
                return ResourceManager.GetString("Controls_DoubleclickOnItemToAddIt", resourceCulture);
            }
        }

        public static string Controls_DoubleClickToAddChart {
            get {
                return ResourceManager.GetString("Controls_DoubleClickToAddChart", resourceCulture);
            }
        }

        public static string Controls_DoubleClickToAddSource {
            get {
                return ResourceManager.GetString("Controls_DoubleClickToAddSource", resourceCulture);
            }
        }

        public static string Controls_DoubleClickToAddTemplate {
            get {
                return ResourceManager.GetString("Controls_DoubleClickToAddTemplate", resourceCulture);
            }
        }

        public static string Controls_DoubleclickToAddTile {
            get {
                return ResourceManager.GetString("Controls_DoubleclickToAddTile", resourceCulture);
            }
        }

        public static string Controls_Finish {
            get {
                return ResourceManager.GetString("Controls_Finish", resourceCulture);
            }
        }

        public static string Controls_Interactive {
            get {
                return ResourceManager.GetString("Controls_Interactive", resourceCulture);
            }
        }

        public static string Controls_ListsAndTiles {
            get {
                return ResourceManager.GetString("Controls_ListsAndTiles", resourceCulture);
            }
        }

        public static string Controls_MediaAndDocuments {
            get {
                return ResourceManager.GetString("Controls_MediaAndDocuments", resourceCulture);
            }
        }

        public static string Controls_Next {
            get {
                return ResourceManager.GetString("Controls_Next", resourceCulture);
            }
        }

        public static string Controls_NoLiveTilesCreated {
            get {
                return ResourceManager.GetString("Controls_NoLiveTilesCreated", resourceCulture);
            }
        }

        public static string Controls_Others {
            get {
                return ResourceManager.GetString("Controls_Others", resourceCulture);
            }
        }

        public static string Controls_Owner {
            get {
                return ResourceManager.GetString("Controls_Owner", resourceCulture);
            }
        }

        public static string Controls_Previous {
            get {
                return ResourceManager.GetString("Controls_Previous", resourceCulture);
            }
        }

        public static string Controls_RemoveBlock {
            get {
                return ResourceManager.GetString("Controls_RemoveBlock", resourceCulture);
            }
        }

        public static string Controls_RemoveOrRenameVariable {
            get {
                return ResourceManager.GetString("Controls_RemoveOrRenameVariable", resourceCulture);
            }
        }

        public static string Controls_SearchForBlock_ctrl_B_ {
            get {
                return ResourceManager.GetString("Controls_SearchForBlock_ctrl_B_", resourceCulture);
            }
        }

        public static string Controls_SelectTheImagesForThePhotoFrame {
            get {
                return ResourceManager.GetString("Controls_SelectTheImagesForThePhotoFrame", resourceCulture);
            }
        }

        public static string Controls_TheColoredIndicatorsDisplayTheDatatypeOfAnItem_ {
            get {
                return ResourceManager.GetString("Controls_TheColoredIndicatorsDisplayTheDatatypeOfAnItem_", resourceCulture);
            }
        }

        public static string ControlsForBlock_ToolTip_0 {
            get {
                return ResourceManager.GetString("ControlsForBlock_ToolTip_0", resourceCulture);
            }
        }

        public static string ControlSingleValuePropertyEditor_ComputersTallyNumericalValuesStartingFromZero_0SelectsTheFir {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_ComputersTallyNumericalValuesStartingFromZero_0SelectsTheFir", resourceCulture);
            }
        }

        public static string ControlSingleValuePropertyEditor_EnterValue {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_EnterValue", resourceCulture);
            }
        }

        public static string ControlSingleValuePropertyEditor_NoAvaliableDataSourcesFound_ {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_NoAvaliableDataSourcesFound_", resourceCulture);
            }
        }

        public static string ControlSingleValuePropertyEditor_NoAvaliableDataSourcesOderDataOfType_0_Found_ {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_NoAvaliableDataSourcesOderDataOfType_0_Found_", resourceCulture);
            }
        }

        public static string ControlSingleValuePropertyEditor_OrSelectADataSource {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_OrSelectADataSource", resourceCulture);
            }
        }

        public static string ControlSingleValuePropertyEditor_SourceColumn {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_SourceColumn", resourceCulture);
            }
        }

        public static string ControlsWhileUntilBlock_Until {
            get {
                return ResourceManager.GetString("ControlsWhileUntilBlock_Until", resourceCulture);
            }
        }

        public static string ControlsWhileUntilBlock_While {
            get {
                return ResourceManager.GetString("ControlsWhileUntilBlock_While", resourceCulture);
            }
        }

        public static string CopyConditionalFormattingDialog_YouNeedToSelectAtLeastOneOtherControl_ {
            get {
                return ResourceManager.GetString("CopyConditionalFormattingDialog_YouNeedToSelectAtLeastOneOtherControl_", resourceCulture);
            }
        }

        public static string CopyTileTemplateDialog_Tiles {
            get {
                return ResourceManager.GetString("CopyTileTemplateDialog_Tiles", resourceCulture);
            }
        }

        public static string CopyTileTemplateDialog_YouNeedToSelectAtLeastOneOtherTile_ {
            get {
                return ResourceManager.GetString("CopyTileTemplateDialog_YouNeedToSelectAtLeastOneOtherTile_", resourceCulture);
            }
        }

        public static string CreateDateBlock_CreateSpecificDateAndTime {
            get {
                return ResourceManager.GetString("CreateDateBlock_CreateSpecificDateAndTime", resourceCulture);
            }
        }

        public static string CreateDeviceGroupDialog_CreateNewGroup {
            get {
                return ResourceManager.GetString("CreateDeviceGroupDialog_CreateNewGroup", resourceCulture);
            }
        }

        public static string CreateDeviceGroupDialog_GroupName {
            get {
                return ResourceManager.GetString("CreateDeviceGroupDialog_GroupName", resourceCulture);
            }
        }

        public static string CreateDeviceGroupDialog_RenameGroup {
            get {
                return ResourceManager.GetString("CreateDeviceGroupDialog_RenameGroup", resourceCulture);
            }
        }

        public static string CryptoHelper__0_MustBeGreaterThanOrEqualToZero_ {
            get {
                return ResourceManager.GetString("CryptoHelper__0_MustBeGreaterThanOrEqualToZero_", resourceCulture);
            }
        }

        public static string CryptoHelper_GivenStreamIsNotReadable_ {
            get {
                return ResourceManager.GetString("CryptoHelper_GivenStreamIsNotReadable_", resourceCulture);
            }
        }

        public static string CsvDataHelper_UnableToReadAndProcessCSVMetadata_ {
            get {
                return ResourceManager.GetString("CsvDataHelper_UnableToReadAndProcessCSVMetadata_", resourceCulture);
            }
        }

        public static string CustomAnimationTypes_FadeOut {
            get {
                return ResourceManager.GetString("CustomAnimationTypes_FadeOut", resourceCulture);
            }
        }

        public static string CustomAnimationTypes_Nod {
            get {
                return ResourceManager.GetString("CustomAnimationTypes_Nod", resourceCulture);
            }
        }

        public static string CustomListElementInfo_TheExtensionIDForTheCustomListMustBeDefined_ {
            get {
                return ResourceManager.GetString("CustomListElementInfo_TheExtensionIDForTheCustomListMustBeDefined_", resourceCulture);
            }
        }

        public static string CustomListElementInfo_TheListIDForTheCustomListMustBeDefined_ {
            get {
                return ResourceManager.GetString("CustomListElementInfo_TheListIDForTheCustomListMustBeDefined_", resourceCulture);
            }
        }

        public static string DataElementInfoExtensions_CustomList {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_CustomList", resourceCulture);
            }
        }

        public static string DataElementInfoExtensions_DataElementMustNotBeNull {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_DataElementMustNotBeNull", resourceCulture);
            }
        }

        public static string DataElementInfoExtensions_List {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_List", resourceCulture);
            }
        }

        public static string DataElementInfoExtensions_LuaScriptList {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_LuaScriptList", resourceCulture);
            }
        }

        public static string DataElementInfoExtensions_Object {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_Object", resourceCulture);
            }
        }

        public static string DataElementPropertyEditor_ClearDataBinding {
            get {
                return ResourceManager.GetString("DataElementPropertyEditor_ClearDataBinding", resourceCulture);
            }
        }

        public static string DataElementPropertyEditor_UpdateDatasource {
            get {
                return ResourceManager.GetString("DataElementPropertyEditor_UpdateDatasource", resourceCulture);
            }
        }

        public static string DataFormat_Decimal {
            get {
                return ResourceManager.GetString("DataFormat_Decimal", resourceCulture);
            }
        }

        public static string DataFormat_FloatingPointNumber {
            get {
                return ResourceManager.GetString("DataFormat_FloatingPointNumber", resourceCulture);
            }
        }

        public static string DataInfoExtensions_Add_manageDataSources {
            get {
                return ResourceManager.GetString("DataInfoExtensions_Add_manageDataSources", resourceCulture);
            }
        }

        public static string DataInfoExtensions_AddVariables_variableListsToStoreData {
            get {
                return ResourceManager.GetString("DataInfoExtensions_AddVariables_variableListsToStoreData", resourceCulture);
            }
        }

        public static string DataInfoExtensions_ManipulateDataWithPredefinedFunctions {
            get {
                return ResourceManager.GetString("DataInfoExtensions_ManipulateDataWithPredefinedFunctions", resourceCulture);
            }
        }

        public static string DataRowColumnMock_CellControl {
            get {
                return ResourceManager.GetString("DataRowColumnMock_CellControl", resourceCulture);
            }
        }

        public static string DataRowColumnMock_ImageControl {
            get {
                return ResourceManager.GetString("DataRowColumnMock_ImageControl", resourceCulture);
            }
        }

        public static string DataRowColumnMock_TextControl {
            get {
                return ResourceManager.GetString("DataRowColumnMock_TextControl", resourceCulture);
            }
        }

        public static string DataRowLoadedRoutedEventArgsMock_DataRow {
            get {
                return ResourceManager.GetString("DataRowLoadedRoutedEventArgsMock_DataRow", resourceCulture);
            }
        }

        public static string DatasourceConnectionsButton_CannotFindDatasourceDialog_ {
            get {
                return ResourceManager.GetString("DatasourceConnectionsButton_CannotFindDatasourceDialog_", resourceCulture);
            }
        }

        public static string DatasourceConnectionsButton_ConnectionShared {
            get {
                return ResourceManager.GetString("DatasourceConnectionsButton_ConnectionShared", resourceCulture);
            }
        }

        public static string DatasourceConnectionsButton_RemoveSharedConnection {
            get {
                return ResourceManager.GetString("DatasourceConnectionsButton_RemoveSharedConnection", resourceCulture);
            }
        }

        public static string DateModule_0_IsNotAValidTime {
            get {
                return ResourceManager.GetString("DateModule_0_IsNotAValidTime", resourceCulture);
            }
        }

        public static string DateModule_AllIntervalsNeedAMatchingEndTime {
            get {
                return ResourceManager.GetString("DateModule_AllIntervalsNeedAMatchingEndTime", resourceCulture);
            }
        }

        public static string DateModule_AtLeastStartAndEndTimeMustBeSet {
            get {
                return ResourceManager.GetString("DateModule_AtLeastStartAndEndTimeMustBeSet", resourceCulture);
            }
        }

        public static string DateModule_DurationCannotBeLessThanZero {
            get {
                return ResourceManager.GetString("DateModule_DurationCannotBeLessThanZero", resourceCulture);
            }
        }

        public static string DateModule_UnableToParseDate {
            get {
                return ResourceManager.GetString("DateModule_UnableToParseDate", resourceCulture);
            }
        }

        public static string DateModule_WrongNumberOfArgumentsTo_parse_ {
            get {
                return ResourceManager.GetString("DateModule_WrongNumberOfArgumentsTo_parse_", resourceCulture);
            }
        }

        public static string DecryptPackageDialog_TheManifestNecessaryForDecryptionCouldNotBeFound_ {
            get {
                return ResourceManager.GetString("DecryptPackageDialog_TheManifestNecessaryForDecryptionCouldNotBeFound_", resourceCulture);
            }
        }

        public static string DecryptPackageDialog_ThePackageCouldNotBeDecrypted_ {
            get {
                return ResourceManager.GetString("DecryptPackageDialog_ThePackageCouldNotBeDecrypted_", resourceCulture);
            }
        }

        public static string DecryptPackageDialog_TheProvidedPasswordWasWrong_ThePackageCouldNotBeDecrypted_ {
            get {
                return ResourceManager.GetString("DecryptPackageDialog_TheProvidedPasswordWasWrong_ThePackageCouldNotBeDecrypted_", resourceCulture);
            }
        }

        public static string DesignerControl_DependencyPropertyMustBeOfTypeStringOrBooleanToBeUsedWithMet {
            get {
                return ResourceManager.GetString("DesignerControl_DependencyPropertyMustBeOfTypeStringOrBooleanToBeUsedWithMet", resourceCulture);
            }
        }

        public static string DesignerControl_Group_Ungroup {
            get {
                return ResourceManager.GetString("DesignerControl_Group_Ungroup", resourceCulture);
            }
        }

        public static string DesignerControl_Lock {
            get {
                return ResourceManager.GetString("DesignerControl_Lock", resourceCulture);
            }
        }

        public static string DesignerControl_OpenConditionalFormattingDialog {
            get {
                return ResourceManager.GetString("DesignerControl_OpenConditionalFormattingDialog", resourceCulture);
            }
        }

        public static string DesignerControl_PasteConditionalFormatting {
            get {
                return ResourceManager.GetString("DesignerControl_PasteConditionalFormatting", resourceCulture);
            }
        }

        public static string DesignerControl_PasteTemplate {
            get {
                return ResourceManager.GetString("DesignerControl_PasteTemplate", resourceCulture);
            }
        }

        public static string DesignerControl_Unlock {
            get {
                return ResourceManager.GetString("DesignerControl_Unlock", resourceCulture);
            }
        }

        public static string DesignerHelper_NoUpdateAvailable_ {
            get {
                return ResourceManager.GetString("DesignerHelper_NoUpdateAvailable_", resourceCulture);
            }
        }

        public static string DesignerHelper_TheUpdateWillShutdownYourObdenixDesignerAndPreview_DoYouWa {
            get {
                return ResourceManager.GetString("DesignerHelper_TheUpdateWillShutdownYourObdenixDesignerAndPreview_DoYouWa", resourceCulture);
            }
        }

        public static string DesignerHelper_UpdateAborted_ConnectionToUpdateServerTimedOut_ {
            get {
                return ResourceManager.GetString("DesignerHelper_UpdateAborted_ConnectionToUpdateServerTimedOut_", resourceCulture);
            }
        }

        public static string DesignerHelper_UpdateHasBeenCanceled_ {
            get {
                return ResourceManager.GetString("DesignerHelper_UpdateHasBeenCanceled_", resourceCulture);
            }
        }

        public static string DesignerHelper_UpdatingObdenixDesigner_ {
            get {
                return ResourceManager.GetString("DesignerHelper_UpdatingObdenixDesigner_", resourceCulture);
            }
        }

        public static string DeviceGroupDialog_ExistingGroup {
            get {
                return ResourceManager.GetString("DeviceGroupDialog_ExistingGroup", resourceCulture);
            }
        }

        public static string DeviceGroupDialog_NewGroup {
            get {
                return ResourceManager.GetString("DeviceGroupDialog_NewGroup", resourceCulture);
            }
        }

        public static string DeviceGroupDialog_SetGroup {
            get {
                return ResourceManager.GetString("DeviceGroupDialog_SetGroup", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_BadCertificate {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_BadCertificate", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_BoxCheck_ {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_BoxCheck_", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_Can_tCheck_ {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Can_tCheck_", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_Connected {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Connected", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_ConnectionEstablished {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ConnectionEstablished", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_ConnectionFailed {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ConnectionFailed", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_InternetConnection {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_InternetConnection", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_LANConnection {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_LANConnection", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_ManagementService {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ManagementService", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_Network {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Network", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_NotAvailable {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotAvailable", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_NotConnected {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotConnected", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_NotRunning {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotRunning", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_NotSet {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotSet", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_ProblemOccured {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ProblemOccured", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_Running {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Running", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_SoftwareVersion {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_SoftwareVersion", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_System {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_System", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_UpAndRunning {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_UpAndRunning", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_VersionDesigner {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_VersionDesigner", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_VersionRuntime_Box {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_VersionRuntime_Box", resourceCulture);
            }
        }

        public static string DeviceHealthyCheckTabView_WebServer {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_WebServer", resourceCulture);
            }
        }

        public static string DeviceHelper_AtLeastOneBoxIsUpToDateOrNotAvailable_0_ {
            get {
                return ResourceManager.GetString("DeviceHelper_AtLeastOneBoxIsUpToDateOrNotAvailable_0_", resourceCulture);
            }
        }

        public static string DeviceHelper_AtleastOneDataSourceMustBeQueried_ {
            get {
                return ResourceManager.GetString("DeviceHelper_AtleastOneDataSourceMustBeQueried_", resourceCulture);
            }
        }

        public static string DeviceHelper_Device_0_WasNotUpdatedDueToAnError_ {
            get {
                return ResourceManager.GetString("DeviceHelper_Device_0_WasNotUpdatedDueToAnError_", resourceCulture);
            }
        }

        public static string DeviceHelper_NoKeyboardLayoutFound {
            get {
                return ResourceManager.GetString("DeviceHelper_NoKeyboardLayoutFound", resourceCulture);
            }
        }
    }
}
