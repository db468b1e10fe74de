namespace Obdenix {
    public partial class Resources_en_US {
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionManagerDialog_PersonalConnections {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_PersonalConnections", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionManagerDialog_RefreshHubConnections {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_RefreshHubConnections", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionManagerDialog_ResetDesignerPassword_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ResetDesignerPassword_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionManagerDialog_SaveToPersonalConnections {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_SaveToPersonalConnections", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionManagerDialog_TheImportedFileDoesNotContainAnyObdenixConnectionInformati {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_TheImportedFileDoesNotContainAnyObdenixConnectionInformati", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionManagerDialog_TheStoredConnectionInformationCouldNotBeRead_BecauseTheCorre {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_TheStoredConnectionInformationCouldNotBeRead_BecauseTheCorre", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionManagerDialog_ToUsePersonalAndHubConnectionsAPasswordMustBeDefined_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_ToUsePersonalAndHubConnectionsAPasswordMustBeDefined_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionManagerDialog_TryingToGetConnections_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_TryingToGetConnections_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionManagerDialog_UsedInCurrentVisualization {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_UsedInCurrentVisualization", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionManagerDialog_WrongPassword_ {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_WrongPassword_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionManagerDialog_YouAreSavingAConnectionThatIsAlreadySavedInYourPersonalConne {
            get {
                return ResourceManager.GetString("ConnectionManagerDialog_YouAreSavingAConnectionThatIsAlreadySavedInYourPersonalConne", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionsTabView_NetworkConnections {
            get {
                return ResourceManager.GetString("ConnectionsTabView_NetworkConnections", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ConnectionsTabView_WIFISelection {
            get {
                return ResourceManager.GetString("ConnectionsTabView_WIFISelection", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlGroupInfo_IDNotValid {
            get {
                return ResourceManager.GetString("ControlGroupInfo_IDNotValid", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlGroupInfo_NameNotDefined {
            get {
                return ResourceManager.GetString("ControlGroupInfo_NameNotDefined", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlInfoCollectionExtensions_DefaultGroupName {
            get {
                return ResourceManager.GetString("ControlInfoCollectionExtensions_DefaultGroupName", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlInfoExtensions_AssociatedDescriptionObjectForControlModelOfType_0_IsNotCorr {
            get {
                return ResourceManager.GetString("ControlInfoExtensions_AssociatedDescriptionObjectForControlModelOfType_0_IsNotCorr", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlInfoExtensions_AssociatedDescriptionObjectForControlModelOfType_0_MustDefin {
            get {
                return ResourceManager.GetString("ControlInfoExtensions_AssociatedDescriptionObjectForControlModelOfType_0_MustDefin", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlInfoExtensions_BaseClassOfVisualElementIsNotOfType_0_ {
            get {
                return ResourceManager.GetString("ControlInfoExtensions_BaseClassOfVisualElementIsNotOfType_0_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlInfoExtensions_NoDescriptionObjectAssociatedWithControlModelOfType_0_ForScr {
            get {
                return ResourceManager.GetString("ControlInfoExtensions_NoDescriptionObjectAssociatedWithControlModelOfType_0_ForScr", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlInfoExtensions_VisualElementTypeIsNotDefinedCorrectly_ {
            get {
                return ResourceManager.GetString("ControlInfoExtensions_VisualElementTypeIsNotDefinedCorrectly_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_AnimationForControl_0_IsNotValid_ {
            get {
                return ResourceManager.GetString("Controllnfo_AnimationForControl_0_IsNotValid_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_AnimationLoopCount {
            get {
                return ResourceManager.GetString("Controllnfo_AnimationLoopCount", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_CellTappedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_CellTappedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_CheckedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_CheckedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_ControlName {
            get {
                return ResourceManager.GetString("Controllnfo_ControlName", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_DataRowLoadedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_DataRowLoadedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_DateChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_DateChangedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_DefineValidAnimationForTheControl_0_ {
            get {
                return ResourceManager.GetString("Controllnfo_DefineValidAnimationForTheControl_0_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_InvalidNameForTheControl_0_ {
            get {
                return ResourceManager.GetString("Controllnfo_InvalidNameForTheControl_0_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_IsUsedInScript {
            get {
                return ResourceManager.GetString("Controllnfo_IsUsedInScript", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_Locked {
            get {
                return ResourceManager.GetString("Controllnfo_Locked", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_Padding {
            get {
                return ResourceManager.GetString("Controllnfo_Padding", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_RightTappedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_RightTappedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_SelectionChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_SelectionChangedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_ShadowDepth {
            get {
                return ResourceManager.GetString("Controllnfo_ShadowDepth", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_Subtitle {
            get {
                return ResourceManager.GetString("Controllnfo_Subtitle", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_TappedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_TappedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_TextChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_TextChangedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_TheElementName_0_IsNotAllowedBecauseItIsAReservedName_ {
            get {
                return ResourceManager.GetString("Controllnfo_TheElementName_0_IsNotAllowedBecauseItIsAReservedName_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_TileChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_TileChangedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_TimeChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_TimeChangedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_ToggledEvent {
            get {
                return ResourceManager.GetString("Controllnfo_ToggledEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_UncheckedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_UncheckedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controllnfo_ValueChangedEvent {
            get {
                return ResourceManager.GetString("Controllnfo_ValueChangedEvent", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlPropertiesDialog_ConnectControlWithDataSource {
            get {
                return ResourceManager.GetString("ControlPropertiesDialog_ConnectControlWithDataSource", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlPropertiesDialog_EditorTypeIsNotDefinedCorrectly_ {
            get {
                return ResourceManager.GetString("ControlPropertiesDialog_EditorTypeIsNotDefinedCorrectly_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_AddCodeBlock {
            get {
                return ResourceManager.GetString("Controls_AddCodeBlock", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_All {
            get {
                return ResourceManager.GetString("Controls_All", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_Basics {
            get {
                return ResourceManager.GetString("Controls_Basics", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_Charts {
            get {
                return ResourceManager.GetString("Controls_Charts", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_ClearFilterValue {
            get {
                return ResourceManager.GetString("Controls_ClearFilterValue", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_DoubleclickOnAnItemToAddItsCodeblockToTheEditor {
            get {
                return ResourceManager.GetString("Controls_DoubleclickOnAnItemToAddItsCodeblockToTheEditor", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_DoubleclickOnItemToAddIt {
            get {
                return ResourceManager.GetString("Controls_DoubleclickOnItemToAddIt", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_DoubleClickToAddChart {
            get {
                return ResourceManager.GetString("Controls_DoubleClickToAddChart", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_DoubleClickToAddSource {
            get {
                return ResourceManager.GetString("Controls_DoubleClickToAddSource", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_DoubleClickToAddTemplate {
            get {
                return ResourceManager.GetString("Controls_DoubleClickToAddTemplate", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_DoubleclickToAddTile {
            get {
                return ResourceManager.GetString("Controls_DoubleclickToAddTile", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_Finish {
            get {
                return ResourceManager.GetString("Controls_Finish", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_Interactive {
            get {
                return ResourceManager.GetString("Controls_Interactive", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_ListsAndTiles {
            get {
                return ResourceManager.GetString("Controls_ListsAndTiles", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_MediaAndDocuments {
            get {
                return ResourceManager.GetString("Controls_MediaAndDocuments", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_Next {
            get {
                return ResourceManager.GetString("Controls_Next", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_NoLiveTilesCreated {
            get {
                return ResourceManager.GetString("Controls_NoLiveTilesCreated", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_Others {
            get {
                return ResourceManager.GetString("Controls_Others", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_Owner {
            get {
                return ResourceManager.GetString("Controls_Owner", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_Previous {
            get {
                return ResourceManager.GetString("Controls_Previous", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_RemoveBlock {
            get {
                return ResourceManager.GetString("Controls_RemoveBlock", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_RemoveOrRenameVariable {
            get {
                return ResourceManager.GetString("Controls_RemoveOrRenameVariable", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_SearchForBlock_ctrl_B_ {
            get {
                return ResourceManager.GetString("Controls_SearchForBlock_ctrl_B_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_SelectTheImagesForThePhotoFrame {
            get {
                return ResourceManager.GetString("Controls_SelectTheImagesForThePhotoFrame", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string Controls_TheColoredIndicatorsDisplayTheDatatypeOfAnItem_ {
            get {
                return ResourceManager.GetString("Controls_TheColoredIndicatorsDisplayTheDatatypeOfAnItem_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlsForBlock_ToolTip_0 {
            get {
                return ResourceManager.GetString("ControlsForBlock_ToolTip_0", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlSingleValuePropertyEditor_ComputersTallyNumericalValuesStartingFromZero_0SelectsTheFir {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_ComputersTallyNumericalValuesStartingFromZero_0SelectsTheFir", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlSingleValuePropertyEditor_EnterValue {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_EnterValue", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlSingleValuePropertyEditor_NoAvaliableDataSourcesFound_ {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_NoAvaliableDataSourcesFound_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlSingleValuePropertyEditor_NoAvaliableDataSourcesOderDataOfType_0_Found_ {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_NoAvaliableDataSourcesOderDataOfType_0_Found_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlSingleValuePropertyEditor_OrSelectADataSource {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_OrSelectADataSource", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlSingleValuePropertyEditor_SourceColumn {
            get {
                return ResourceManager.GetString("ControlSingleValuePropertyEditor_SourceColumn", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlsWhileUntilBlock_Until {
            get {
                return ResourceManager.GetString("ControlsWhileUntilBlock_Until", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string ControlsWhileUntilBlock_While {
            get {
                return ResourceManager.GetString("ControlsWhileUntilBlock_While", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CopyConditionalFormattingDialog_YouNeedToSelectAtLeastOneOtherControl_ {
            get {
                return ResourceManager.GetString("CopyConditionalFormattingDialog_YouNeedToSelectAtLeastOneOtherControl_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CopyTileTemplateDialog_Tiles {
            get {
                return ResourceManager.GetString("CopyTileTemplateDialog_Tiles", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CopyTileTemplateDialog_YouNeedToSelectAtLeastOneOtherTile_ {
            get {
                return ResourceManager.GetString("CopyTileTemplateDialog_YouNeedToSelectAtLeastOneOtherTile_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CreateDateBlock_CreateSpecificDateAndTime {
            get {
                return ResourceManager.GetString("CreateDateBlock_CreateSpecificDateAndTime", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CreateDeviceGroupDialog_CreateNewGroup {
            get {
                return ResourceManager.GetString("CreateDeviceGroupDialog_CreateNewGroup", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CreateDeviceGroupDialog_GroupName {
            get {
                return ResourceManager.GetString("CreateDeviceGroupDialog_GroupName", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CreateDeviceGroupDialog_RenameGroup {
            get {
                return ResourceManager.GetString("CreateDeviceGroupDialog_RenameGroup", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CryptoHelper__0_MustBeGreaterThanOrEqualToZero_ {
            get {
                return ResourceManager.GetString("CryptoHelper__0_MustBeGreaterThanOrEqualToZero_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CryptoHelper_GivenStreamIsNotReadable_ {
            get {
                return ResourceManager.GetString("CryptoHelper_GivenStreamIsNotReadable_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CsvDataHelper_UnableToReadAndProcessCSVMetadata_ {
            get {
                return ResourceManager.GetString("CsvDataHelper_UnableToReadAndProcessCSVMetadata_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CustomAnimationTypes_FadeOut {
            get {
                return ResourceManager.GetString("CustomAnimationTypes_FadeOut", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CustomAnimationTypes_Nod {
            get {
                return ResourceManager.GetString("CustomAnimationTypes_Nod", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CustomListElementInfo_TheExtensionIDForTheCustomListMustBeDefined_ {
            get {
                return ResourceManager.GetString("CustomListElementInfo_TheExtensionIDForTheCustomListMustBeDefined_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string CustomListElementInfo_TheListIDForTheCustomListMustBeDefined_ {
            get {
                return ResourceManager.GetString("CustomListElementInfo_TheListIDForTheCustomListMustBeDefined_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataElementInfoExtensions_CustomList {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_CustomList", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataElementInfoExtensions_DataElementMustNotBeNull {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_DataElementMustNotBeNull", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataElementInfoExtensions_List {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_List", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataElementInfoExtensions_LuaScriptList {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_LuaScriptList", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataElementInfoExtensions_Object {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_Object", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataElementPropertyEditor_ClearDataBinding {
            get {
                return ResourceManager.GetString("DataElementPropertyEditor_ClearDataBinding", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataElementPropertyEditor_UpdateDatasource {
            get {
                return ResourceManager.GetString("DataElementPropertyEditor_UpdateDatasource", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataFormat_Decimal {
            get {
                return ResourceManager.GetString("DataFormat_Decimal", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataFormat_FloatingPointNumber {
            get {
                return ResourceManager.GetString("DataFormat_FloatingPointNumber", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataInfoExtensions_Add_manageDataSources {
            get {
                return ResourceManager.GetString("DataInfoExtensions_Add_manageDataSources", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataInfoExtensions_AddVariables_variableListsToStoreData {
            get {
                return ResourceManager.GetString("DataInfoExtensions_AddVariables_variableListsToStoreData", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataInfoExtensions_ManipulateDataWithPredefinedFunctions {
            get {
                return ResourceManager.GetString("DataInfoExtensions_ManipulateDataWithPredefinedFunctions", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataRowColumnMock_CellControl {
            get {
                return ResourceManager.GetString("DataRowColumnMock_CellControl", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataRowColumnMock_ImageControl {
            get {
                return ResourceManager.GetString("DataRowColumnMock_ImageControl", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataRowColumnMock_TextControl {
            get {
                return ResourceManager.GetString("DataRowColumnMock_TextControl", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DataRowLoadedRoutedEventArgsMock_DataRow {
            get {
                return ResourceManager.GetString("DataRowLoadedRoutedEventArgsMock_DataRow", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DatasourceConnectionsButton_CannotFindDatasourceDialog_ {
            get {
                return ResourceManager.GetString("DatasourceConnectionsButton_CannotFindDatasourceDialog_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DatasourceConnectionsButton_ConnectionShared {
            get {
                return ResourceManager.GetString("DatasourceConnectionsButton_ConnectionShared", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DatasourceConnectionsButton_RemoveSharedConnection {
            get {
                return ResourceManager.GetString("DatasourceConnectionsButton_RemoveSharedConnection", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DateModule_0_IsNotAValidTime {
            get {
                return ResourceManager.GetString("DateModule_0_IsNotAValidTime", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DateModule_AllIntervalsNeedAMatchingEndTime {
            get {
                return ResourceManager.GetString("DateModule_AllIntervalsNeedAMatchingEndTime", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DateModule_AtLeastStartAndEndTimeMustBeSet {
            get {
                return ResourceManager.GetString("DateModule_AtLeastStartAndEndTimeMustBeSet", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DateModule_DurationCannotBeLessThanZero {
            get {
                return ResourceManager.GetString("DateModule_DurationCannotBeLessThanZero", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DateModule_UnableToParseDate {
            get {
                return ResourceManager.GetString("DateModule_UnableToParseDate", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DateModule_WrongNumberOfArgumentsTo_parse_ {
            get {
                return ResourceManager.GetString("DateModule_WrongNumberOfArgumentsTo_parse_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DecryptPackageDialog_TheManifestNecessaryForDecryptionCouldNotBeFound_ {
            get {
                return ResourceManager.GetString("DecryptPackageDialog_TheManifestNecessaryForDecryptionCouldNotBeFound_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DecryptPackageDialog_ThePackageCouldNotBeDecrypted_ {
            get {
                return ResourceManager.GetString("DecryptPackageDialog_ThePackageCouldNotBeDecrypted_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DecryptPackageDialog_TheProvidedPasswordWasWrong_ThePackageCouldNotBeDecrypted_ {
            get {
                return ResourceManager.GetString("DecryptPackageDialog_TheProvidedPasswordWasWrong_ThePackageCouldNotBeDecrypted_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerControl_DependencyPropertyMustBeOfTypeStringOrBooleanToBeUsedWithMet {
            get {
                return ResourceManager.GetString("DesignerControl_DependencyPropertyMustBeOfTypeStringOrBooleanToBeUsedWithMet", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerControl_Group_Ungroup {
            get {
                return ResourceManager.GetString("DesignerControl_Group_Ungroup", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerControl_Lock {
            get {
                return ResourceManager.GetString("DesignerControl_Lock", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerControl_OpenConditionalFormattingDialog {
            get {
                return ResourceManager.GetString("DesignerControl_OpenConditionalFormattingDialog", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerControl_PasteConditionalFormatting {
            get {
                return ResourceManager.GetString("DesignerControl_PasteConditionalFormatting", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerControl_PasteTemplate {
            get {
                return ResourceManager.GetString("DesignerControl_PasteTemplate", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerControl_Unlock {
            get {
                return ResourceManager.GetString("DesignerControl_Unlock", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerHelper_NoUpdateAvailable_ {
            get {
                return ResourceManager.GetString("DesignerHelper_NoUpdateAvailable_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerHelper_TheUpdateWillShutdownYourObdenixDesignerAndPreview_DoYouWa {
            get {
                return ResourceManager.GetString("DesignerHelper_TheUpdateWillShutdownYourObdenixDesignerAndPreview_DoYouWa", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerHelper_UpdateAborted_ConnectionToUpdateServerTimedOut_ {
            get {
                return ResourceManager.GetString("DesignerHelper_UpdateAborted_ConnectionToUpdateServerTimedOut_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerHelper_UpdateHasBeenCanceled_ {
            get {
                return ResourceManager.GetString("DesignerHelper_UpdateHasBeenCanceled_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DesignerHelper_UpdatingObdenixDesigner_ {
            get {
                return ResourceManager.GetString("DesignerHelper_UpdatingObdenixDesigner_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceGroupDialog_ExistingGroup {
            get {
                return ResourceManager.GetString("DeviceGroupDialog_ExistingGroup", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceGroupDialog_NewGroup {
            get {
                return ResourceManager.GetString("DeviceGroupDialog_NewGroup", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceGroupDialog_SetGroup {
            get {
                return ResourceManager.GetString("DeviceGroupDialog_SetGroup", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_BadCertificate {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_BadCertificate", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_BoxCheck_ {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_BoxCheck_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_Can_tCheck_ {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Can_tCheck_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_Connected {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Connected", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_ConnectionEstablished {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ConnectionEstablished", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_ConnectionFailed {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ConnectionFailed", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_InternetConnection {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_InternetConnection", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_LANConnection {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_LANConnection", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_ManagementService {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ManagementService", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_Network {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Network", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_NotAvailable {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotAvailable", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_NotConnected {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotConnected", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_NotRunning {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotRunning", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_NotSet {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotSet", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_ProblemOccured {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ProblemOccured", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_Running {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Running", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_SoftwareVersion {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_SoftwareVersion", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_System {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_System", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_UpAndRunning {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_UpAndRunning", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_VersionDesigner {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_VersionDesigner", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_VersionRuntime_Box {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_VersionRuntime_Box", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHealthyCheckTabView_WebServer {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_WebServer", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHelper_AtLeastOneBoxIsUpToDateOrNotAvailable_0_ {
            get {
                return ResourceManager.GetString("DeviceHelper_AtLeastOneBoxIsUpToDateOrNotAvailable_0_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHelper_AtleastOneDataSourceMustBeQueried_ {
            get {
                return ResourceManager.GetString("DeviceHelper_AtleastOneDataSourceMustBeQueried_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHelper_Device_0_WasNotUpdatedDueToAnError_ {
            get {
                return ResourceManager.GetString("DeviceHelper_Device_0_WasNotUpdatedDueToAnError_", resourceCulture);
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string DeviceHelper_NoKeyboardLayoutFound {
            get {
                return ResourceManager.GetString("DeviceHelper_NoKeyboardLayoutFound", resourceCulture);
            }
        }
    }
}
