namespace Obdenix {
    public partial class Resources {
        
        public static string ColorPicker_ColorToColor {
            get {
                return ResourceManager.GetString("ColorPicker_ColorToColor", resourceCulture);
            }
        }
        
        public static string ColorPicker_Fade {
            get {
                return ResourceManager.GetString("ColorPicker_Fade", resourceCulture);
            }
        }
        
        public static string ColorPicker_Gradients {
            get {
                return ResourceManager.GetString("ColorPicker_Gradients", resourceCulture);
            }
        }
        
        public static string ColorPicker_LinearGradient {
            get {
                return ResourceManager.GetString("ColorPicker_LinearGradient", resourceCulture);
            }
        }
        
        public static string ColumnValueConstraintsControl_NoConstraintsDefined {
            get {
                return ResourceManager.GetString("ColumnValueConstraintsControl_NoConstraintsDefined", resourceCulture);
            }
        }
        
        public static string ComboBoxInfo_DataSourceForThe_Dropdown_ControlIsMissing_ {
            get {
                return ResourceManager.GetString("ComboBoxInfo_DataSourceForThe_Dropdown_ControlIsMissing_", resourceCulture);
            }
        }
        
        public static string ComboBoxInfoEditor_DisplayValueColumn {
            get {
                return ResourceManager.GetString("ComboBoxInfoEditor_DisplayValueColumn", resourceCulture);
            }
        }
        
        public static string ComboBoxInfoEditor_GetDisplayValueFromDifferentColumn {
            get {
                return ResourceManager.GetString("ComboBoxInfoEditor_GetDisplayValueFromDifferentColumn", resourceCulture);
            }
        }
        
        public static string ComboBoxMock_SelectedValue {
            get {
                return ResourceManager.GetString("ComboBoxMock_SelectedValue", resourceCulture);
            }
        }
        
        public static string CommunicationSettingsDialog_PreferCloudConnection {
            get {
                return ResourceManager.GetString("CommunicationSettingsDialog_PreferCloudConnection", resourceCulture);
            }
        }
        
        public static string ComponentInstances_Message_0_1_ {
            get {
                return ResourceManager.GetString("ComponentInstances_Message_0_1_", resourceCulture);
            }
        }
        
        public static string Components_Root {
            get {
                return ResourceManager.GetString("Components_Root", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_AddFirstRule {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_AddFirstRule", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_AddNewRule {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_AddNewRule", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_DefineFormattingRulesThatChangeTheAppearanceOfAnElementWhenP {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_DefineFormattingRulesThatChangeTheAppearanceOfAnElementWhenP", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_DefineWhichTypeOfFormattingRulesShouldOccurUnderTheGivenCond {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_DefineWhichTypeOfFormattingRulesShouldOccurUnderTheGivenCond", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_ExistingRule {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_ExistingRule", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_IF {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_IF", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_NoRulesDefinedYet {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_NoRulesDefinedYet", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_Property {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_Property", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_RuleName {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_RuleName", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialog_THEN {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialog_THEN", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialogViewModel_PasteIncompatibleFormattings_0_ {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialogViewModel_PasteIncompatibleFormattings_0_", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialogViewModel_PasteRule {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialogViewModel_PasteRule", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingDialogViewModel_TheRuleNameIsNotAValidName_ {
            get {
                return ResourceManager.GetString("ConditionalFormattingDialogViewModel_TheRuleNameIsNotAValidName_", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingPropertyEditor__0_RulesApplied {
            get {
                return ResourceManager.GetString("ConditionalFormattingPropertyEditor__0_RulesApplied", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingPropertyEditor_DefineRuleSet {
            get {
                return ResourceManager.GetString("ConditionalFormattingPropertyEditor_DefineRuleSet", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingPropertyEditor_NotDefined {
            get {
                return ResourceManager.GetString("ConditionalFormattingPropertyEditor_NotDefined", resourceCulture);
            }
        }
        
        public static string ConditionalFormattingPropertyEditor_OneRuleApplied {
            get {
                return ResourceManager.GetString("ConditionalFormattingPropertyEditor_OneRuleApplied", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_AnErrorOccurredWhenReferencingTheCorrespondingDataSources_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_AnErrorOccurredWhenReferencingTheCorrespondingDataSources_", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_AreYouSureYouWantToResetYourPersonalAndHubConnections_AllPer {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_AreYouSureYouWantToResetYourPersonalAndHubConnections_AllPer", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ChangeDesignerPassword_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ChangeDesignerPassword_", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ConnectionManager {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ConnectionManager", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ConnectionOptions {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ConnectionOptions", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_DatasourcesUsingThisConnection {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_DatasourcesUsingThisConnection", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ExistingConnections {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ExistingConnections", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ExportConnections_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ExportConnections_", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ExportToFile_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ExportToFile_", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_Https_help_obdenix_com_misc_en_shared_connection_html {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_Https_help_obdenix_com_misc_en_shared_connection_html", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ImportConnectionFile {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ImportConnectionFile", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ImportConnections_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ImportConnections_", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_LearnMoreAboutTheConnectionManager {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_LearnMoreAboutTheConnectionManager", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ManageYourDataConnections_StoreThemOnYourComputer_ShareThemb {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ManageYourDataConnections_StoreThemOnYourComputer_ShareThemb", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_NoDataForTheUsedDialogAvailable_DialogType_dialogType_Creden {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_NoDataForTheUsedDialogAvailable_DialogType_dialogType_Creden", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ObdenixHubConnections {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ObdenixHubConnections", resourceCulture);
            }
        }
        
        public static string ConnectionManagerDialog_ObdenixHubCredentialsAreNotProvided {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ObdenixHubCredentialsAreNotProvided", resourceCulture);
            }
        }
        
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
        
        public static string ConnectionManagerDialog_ResourcesUsingThisConnection {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ResourcesUsingThisConnection", resourceCulture);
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
        
        public static string ConnectionSelectorPopup_NoAvaliableConnectionsFound_ {
            get {
                return ResourceManager.GetString("ConnectionSelectorPopup_NoAvaliableConnectionsFound_", resourceCulture);
            }
        }
        
        public static string ConnectionSetInfoCollectionJsonConverter_CouldNotLoadConnectionBecauseTheType_0_IsNotSupportedByThisDesignerVersion {
            get {
                return ResourceManager.GetString("ConnectionSetInfoCollectionJsonConverter_CouldNotLoadConnectionBecauseTheType_0_IsNotSupportedByThisDesignerVersion", resourceCulture);
            }
        }
        
        public static string ConnectionSetInfoCollectionJsonConverter_CouldNotReadConnectionWithId_0_ {
            get {
                return ResourceManager.GetString("ConnectionSetInfoCollectionJsonConverter_CouldNotReadConnectionWithId_0_", resourceCulture);
            }
        }
        
        public static string ConnectionSetInfoCollectionJsonConverter_TheConnectionCollectionJsonConverterDoesNotSupportObjectsOfType_0_ {
            get {
                return ResourceManager.GetString("ConnectionSetInfoCollectionJsonConverter_TheConnectionCollectionJsonConverterDoesNotSupportObjectsOfType_0_", resourceCulture);
            }
        }
        
        public static string ConnectionsTabView_AreYouSureYouWantToDisconnectTheCurrentWifi {
            get {
                return ResourceManager.GetString("ConnectionsTabView_AreYouSureYouWantToDisconnectTheCurrentWifi", resourceCulture);
            }
        }
        
        public static string ConnectionsTabView_CertificateAlternativeNames {
            get {
                return ResourceManager.GetString("ConnectionsTabView_CertificateAlternativeNames", resourceCulture);
            }
        }
        
        public static string ConnectionsTabView_CertificateAlternativeNamesTip {
            get {
                return ResourceManager.GetString("ConnectionsTabView_CertificateAlternativeNamesTip", resourceCulture);
            }
        }
        
        public static string ConnectionsTabView_NetworkConnections {
            get {
                return ResourceManager.GetString("ConnectionsTabView_NetworkConnections", resourceCulture);
            }
        }
        
        public static string ConnectionsTabView_NetworkInformationCouldNotBeLoaded {
            get {
                return ResourceManager.GetString("ConnectionsTabView_NetworkInformationCouldNotBeLoaded", resourceCulture);
            }
        }
        
        public static string ConnectionsTabView_ReadingInterfaces {
            get {
                return ResourceManager.GetString("ConnectionsTabView_ReadingInterfaces", resourceCulture);
            }
        }
        
        public static string ConnectionsTabView_WaitingForReinitialization {
            get {
                return ResourceManager.GetString("ConnectionsTabView_WaitingForReinitialization", resourceCulture);
            }
        }
        
        public static string ConnectionsTabView_WifiConnectionFailed {
            get {
                return ResourceManager.GetString("ConnectionsTabView_WifiConnectionFailed", resourceCulture);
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
        
        public static string Controllnfo_ElementDroppedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_ElementDroppedEvent", resourceCulture);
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
        
        public static string Controls_Components {
            get {
                return ResourceManager.GetString("Controls_Components", resourceCulture);
            }
        }
        
        public static string Controls_DoubleclickOnAnItemToAddItsCodeblockToTheEditor {
            get {
                return ResourceManager.GetString("Controls_DoubleclickOnAnItemToAddItsCodeblockToTheEditor", resourceCulture);
            }
        }
        
        public static string Controls_DoubleclickOnCodeblock {
            get {
                return ResourceManager.GetString("Controls_DoubleclickOnCodeblock", resourceCulture);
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
        
        public static string ControlsErrorRaiseBlock_RaiseError {
            get {
                return ResourceManager.GetString("ControlsErrorRaiseBlock_RaiseError", resourceCulture);
            }
        }
        
        public static string ControlsErrorRaiseBlock_ToolTip {
            get {
                return ResourceManager.GetString("ControlsErrorRaiseBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string ControlsFlowStatementsBlock_BREAK {
            get {
                return ResourceManager.GetString("ControlsFlowStatementsBlock_BREAK", resourceCulture);
            }
        }
        
        public static string ControlsFlowStatementsBlock_CONTINUE {
            get {
                return ResourceManager.GetString("ControlsFlowStatementsBlock_CONTINUE", resourceCulture);
            }
        }
        
        public static string ControlsFlowStatementsBlock_OfLoop {
            get {
                return ResourceManager.GetString("ControlsFlowStatementsBlock_OfLoop", resourceCulture);
            }
        }
        
        public static string ControlsFlowStatementsBlock_ToolTip_BREAK {
            get {
                return ResourceManager.GetString("ControlsFlowStatementsBlock_ToolTip_BREAK", resourceCulture);
            }
        }
        
        public static string ControlsFlowStatementsBlock_ToolTip_CONTINUE {
            get {
                return ResourceManager.GetString("ControlsFlowStatementsBlock_ToolTip_CONTINUE", resourceCulture);
            }
        }
        
        public static string ControlsFlowStatementsBlock_ToolTip_UNKNOWN {
            get {
                return ResourceManager.GetString("ControlsFlowStatementsBlock_ToolTip_UNKNOWN", resourceCulture);
            }
        }
        
        public static string ControlsFlowStatementsBlock_Warning {
            get {
                return ResourceManager.GetString("ControlsFlowStatementsBlock_Warning", resourceCulture);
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
        
        public static string ControlsTryCatchFnBlock_And {
            get {
                return ResourceManager.GetString("ControlsTryCatchFnBlock_And", resourceCulture);
            }
        }
        
        public static string ControlsTryCatchFnBlock_OnFailureSet {
            get {
                return ResourceManager.GetString("ControlsTryCatchFnBlock_OnFailureSet", resourceCulture);
            }
        }
        
        public static string ControlsTryCatchFnBlock_ToCode {
            get {
                return ResourceManager.GetString("ControlsTryCatchFnBlock_ToCode", resourceCulture);
            }
        }
        
        public static string ControlsTryCatchFnBlock_ToErrorMessage {
            get {
                return ResourceManager.GetString("ControlsTryCatchFnBlock_ToErrorMessage", resourceCulture);
            }
        }
        
        public static string ControlsTryCatchFnBlock_ToolTip {
            get {
                return ResourceManager.GetString("ControlsTryCatchFnBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string ControlsTryCatchFnBlock_ToType {
            get {
                return ResourceManager.GetString("ControlsTryCatchFnBlock_ToType", resourceCulture);
            }
        }
        
        public static string ControlsTryCatchFnBlock_TryRun {
            get {
                return ResourceManager.GetString("ControlsTryCatchFnBlock_TryRun", resourceCulture);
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
    }
}
