namespace Obdenix {
    public partial class Resources_zh_CN {
        
        public static string MainWindow_EditScreenSize {
            get {
                return ResourceManager.GetString("MainWindow_EditScreenSize", resourceCulture);
            }
        }
        
        public static string MainWindow_EditTitle {
            get {
                return ResourceManager.GetString("MainWindow_EditTitle", resourceCulture);
            }
        }
        
        public static string MainWindow_EditTitle_DescriptionAndVersionOfThePackage {
            get {
                return ResourceManager.GetString("MainWindow_EditTitle_DescriptionAndVersionOfThePackage", resourceCulture);
            }
        }
        
        public static string MainWindow_Enable_DisableDataflow {
            get {
                return ResourceManager.GetString("MainWindow_Enable_DisableDataflow", resourceCulture);
            }
        }
        
        public static string MainWindow_EnableToEditLockedControls {
            get {
                return ResourceManager.GetString("MainWindow_EnableToEditLockedControls", resourceCulture);
            }
        }
        
        public static string MainWindow_Feed {
            get {
                return ResourceManager.GetString("MainWindow_Feed", resourceCulture);
            }
        }
        
        public static string MainWindow_FillBottom_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillBottom_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        public static string MainWindow_FillBottomLeft_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillBottomLeft_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        public static string MainWindow_FillBottomRight_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillBottomRight_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        public static string MainWindow_FillLeft_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillLeft_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        public static string MainWindow_FillRight_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillRight_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        public static string MainWindow_FillScreen_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillScreen_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        public static string MainWindow_FillTop_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillTop_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        public static string MainWindow_FillTopLeft_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillTopLeft_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        public static string MainWindow_FillTopRight_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillTopRight_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        public static string MainWindow_FreePositioning {
            get {
                return ResourceManager.GetString("MainWindow_FreePositioning", resourceCulture);
            }
        }
        
        public static string MainWindow_FreePositioningWithoutAnyLimitation {
            get {
                return ResourceManager.GetString("MainWindow_FreePositioningWithoutAnyLimitation", resourceCulture);
            }
        }
        
        public static string MainWindow_GroupAllSelectedControlsIntoOneUnit {
            get {
                return ResourceManager.GetString("MainWindow_GroupAllSelectedControlsIntoOneUnit", resourceCulture);
            }
        }
        
        public static string MainWindow_GroupFraming_OnlyGroupAllowed {
            get {
                return ResourceManager.GetString("MainWindow_GroupFraming_OnlyGroupAllowed", resourceCulture);
            }
        }
        
        public static string MainWindow_GroupFraming_OnlyOneGroupNoSingleControls {
            get {
                return ResourceManager.GetString("MainWindow_GroupFraming_OnlyOneGroupNoSingleControls", resourceCulture);
            }
        }
        
        public static string MainWindow_GroupSelection {
            get {
                return ResourceManager.GetString("MainWindow_GroupSelection", resourceCulture);
            }
        }
        
        public static string MainWindow_HelpAndSupport {
            get {
                return ResourceManager.GetString("MainWindow_HelpAndSupport", resourceCulture);
            }
        }
        
        public static string MainWindow_Home {
            get {
                return ResourceManager.GetString("MainWindow_Home", resourceCulture);
            }
        }
        
        public static string MainWindow_Http_obdenix_io {
            get {
                return ResourceManager.GetString("MainWindow_Http_obdenix_io", resourceCulture);
            }
        }
        
        public static string MainWindow_InformationAboutObdenix {
            get {
                return ResourceManager.GetString("MainWindow_InformationAboutObdenix", resourceCulture);
            }
        }
        
        public static string MainWindow_InternalError_TheItemOfTheEventArgsHasToBeOfType_0_ {
            get {
                return ResourceManager.GetString("MainWindow_InternalError_TheItemOfTheEventArgsHasToBeOfType_0_", resourceCulture);
            }
        }
        
        public static string MainWindow_KeyInput {
            get {
                return ResourceManager.GetString("MainWindow_KeyInput", resourceCulture);
            }
        }
        
        public static string MainWindow_KeyPressed {
            get {
                return ResourceManager.GetString("MainWindow_KeyPressed", resourceCulture);
            }
        }
        
        public static string MainWindow_ListView {
            get {
                return ResourceManager.GetString("MainWindow_ListView", resourceCulture);
            }
        }
        
        public static string MainWindow_LiveTileBox {
            get {
                return ResourceManager.GetString("MainWindow_LiveTileBox", resourceCulture);
            }
        }
        
        public static string MainWindow_Mail {
            get {
                return ResourceManager.GetString("MainWindow_Mail", resourceCulture);
            }
        }
        
        public static string MainWindow_MakeHorizontalSpacingEqual {
            get {
                return ResourceManager.GetString("MainWindow_MakeHorizontalSpacingEqual", resourceCulture);
            }
        }
        
        public static string MainWindow_MakeSameHeight {
            get {
                return ResourceManager.GetString("MainWindow_MakeSameHeight", resourceCulture);
            }
        }
        
        public static string MainWindow_MakeSameSize {
            get {
                return ResourceManager.GetString("MainWindow_MakeSameSize", resourceCulture);
            }
        }
        
        public static string MainWindow_MakeSameWidth {
            get {
                return ResourceManager.GetString("MainWindow_MakeSameWidth", resourceCulture);
            }
        }
        
        public static string MainWindow_MakeVerticalSpacingEqual {
            get {
                return ResourceManager.GetString("MainWindow_MakeVerticalSpacingEqual", resourceCulture);
            }
        }
        
        public static string MainWindow_Manage_Upload {
            get {
                return ResourceManager.GetString("MainWindow_Manage_Upload", resourceCulture);
            }
        }
        
        public static string MainWindow_ManageObdenixBoxes_ConnectNewBoxesOrUploadVisualizations {
            get {
                return ResourceManager.GetString("MainWindow_ManageObdenixBoxes_ConnectNewBoxesOrUploadVisualizations", resourceCulture);
            }
        }
        
        public static string MainWindow_MicrosoftCalendar {
            get {
                return ResourceManager.GetString("MainWindow_MicrosoftCalendar", resourceCulture);
            }
        }
        
        public static string MainWindow_Models {
            get {
                return ResourceManager.GetString("MainWindow_Models", resourceCulture);
            }
        }
        
        public static string MainWindow_Modified {
            get {
                return ResourceManager.GetString("MainWindow_Modified", resourceCulture);
            }
        }
        
        public static string MainWindow_MoveDown {
            get {
                return ResourceManager.GetString("MainWindow_MoveDown", resourceCulture);
            }
        }
        
        public static string MainWindow_MoveUp {
            get {
                return ResourceManager.GetString("MainWindow_MoveUp", resourceCulture);
            }
        }
        
        public static string MainWindow_NewFile {
            get {
                return ResourceManager.GetString("MainWindow_NewFile", resourceCulture);
            }
        }
        
        public static string MainWindow_NewVersion {
            get {
                return ResourceManager.GetString("MainWindow_NewVersion", resourceCulture);
            }
        }
        
        public static string MainWindow_NoDataflowAvailableInClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_NoDataflowAvailableInClipboard_", resourceCulture);
            }
        }
        
        public static string MainWindow_NoDataSourceAvailable {
            get {
                return ResourceManager.GetString("MainWindow_NoDataSourceAvailable", resourceCulture);
            }
        }
        
        public static string MainWindow_NoObdenixPackageWithNameObdenix_zipOrObdenix_pbmxAvail {
            get {
                return ResourceManager.GetString("MainWindow_NoObdenixPackageWithNameObdenix_zipOrObdenix_pbmxAvail", resourceCulture);
            }
        }
        
        public static string MainWindow_NoResourceElementAvailableInClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_NoResourceElementAvailableInClipboard_", resourceCulture);
            }
        }
        
        public static string MainWindow_NoScreenElementAvailableInClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_NoScreenElementAvailableInClipboard_", resourceCulture);
            }
        }
        
        public static string MainWindow_NoScreensAvailable {
            get {
                return ResourceManager.GetString("MainWindow_NoScreensAvailable", resourceCulture);
            }
        }
        
        public static string MainWindow_NoVariableElementAvailableInClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_NoVariableElementAvailableInClipboard_", resourceCulture);
            }
        }
        
        public static string MainWindow_OnlyEmptyFoldersCanBeDeleted {
            get {
                return ResourceManager.GetString("MainWindow_OnlyEmptyFoldersCanBeDeleted", resourceCulture);
            }
        }
        
        public static string MainWindow_OnlyImagesAndScriptsCanCurrentlyBeDisplayedWithTheViewer_ {
            get {
                return ResourceManager.GetString("MainWindow_OnlyImagesAndScriptsCanCurrentlyBeDisplayedWithTheViewer_", resourceCulture);
            }
        }
        
        public static string MainWindow_OpenAnExistingFile {
            get {
                return ResourceManager.GetString("MainWindow_OpenAnExistingFile", resourceCulture);
            }
        }
        
        public static string MainWindow_OpenFile {
            get {
                return ResourceManager.GetString("MainWindow_OpenFile", resourceCulture);
            }
        }
        
        public static string MainWindow_OpenFolderWPFRT {
            get {
                return ResourceManager.GetString("MainWindow_OpenFolderWPFRT", resourceCulture);
            }
        }
        
        public static string MainWindow_OpenFromDesktop {
            get {
                return ResourceManager.GetString("MainWindow_OpenFromDesktop", resourceCulture);
            }
        }
        
        public static string MainWindow_OpenLog {
            get {
                return ResourceManager.GetString("MainWindow_OpenLog", resourceCulture);
            }
        }
        
        public static string MainWindow_OpenRecentlyUsed {
            get {
                return ResourceManager.GetString("MainWindow_OpenRecentlyUsed", resourceCulture);
            }
        }
        
        public static string MainWindow_OpenTempFolder {
            get {
                return ResourceManager.GetString("MainWindow_OpenTempFolder", resourceCulture);
            }
        }
        
        public static string MainWindow_PackageJSON {
            get {
                return ResourceManager.GetString("MainWindow_PackageJSON", resourceCulture);
            }
        }
        
        public static string MainWindow_PackageRESX {
            get {
                return ResourceManager.GetString("MainWindow_PackageRESX", resourceCulture);
            }
        }
        
        public static string MainWindow_PackageXML {
            get {
                return ResourceManager.GetString("MainWindow_PackageXML", resourceCulture);
            }
        }
        
        public static string MainWindow_PasteConnection {
            get {
                return ResourceManager.GetString("MainWindow_PasteConnection", resourceCulture);
            }
        }
        
        public static string MainWindow_PDFViewer {
            get {
                return ResourceManager.GetString("MainWindow_PDFViewer", resourceCulture);
            }
        }
        
        public static string MainWindow_PhotoFrame {
            get {
                return ResourceManager.GetString("MainWindow_PhotoFrame", resourceCulture);
            }
        }
        
        public static string MainWindow_PleaseSelectAScreen {
            get {
                return ResourceManager.GetString("MainWindow_PleaseSelectAScreen", resourceCulture);
            }
        }
        
        public static string MainWindow_PleaseSelectAScript {
            get {
                return ResourceManager.GetString("MainWindow_PleaseSelectAScript", resourceCulture);
            }
        }
        
        public static string MainWindow_PositionAllTheControlsInAGrid {
            get {
                return ResourceManager.GetString("MainWindow_PositionAllTheControlsInAGrid", resourceCulture);
            }
        }
        
        public static string MainWindow_PreviewProperties {
            get {
                return ResourceManager.GetString("MainWindow_PreviewProperties", resourceCulture);
            }
        }
        
        public static string MainWindow_PreviewPropertiesWPFRT {
            get {
                return ResourceManager.GetString("MainWindow_PreviewPropertiesWPFRT", resourceCulture);
            }
        }
        
        public static string MainWindow_Project {
            get {
                return ResourceManager.GetString("MainWindow_Project", resourceCulture);
            }
        }
        
        public static string MainWindow_ProjectInfo {
            get {
                return ResourceManager.GetString("MainWindow_ProjectInfo", resourceCulture);
            }
        }
        
        public static string MainWindow_ProjectSettings {
            get {
                return ResourceManager.GetString("MainWindow_ProjectSettings", resourceCulture);
            }
        }
        
        public static string MainWindow_ProxyAuthentication {
            get {
                return ResourceManager.GetString("MainWindow_ProxyAuthentication", resourceCulture);
            }
        }
        
        public static string MainWindow_QRCode {
            get {
                return ResourceManager.GetString("MainWindow_QRCode", resourceCulture);
            }
        }
        
        public static string MainWindow_QueryFolderCannotBeDeleted_SinceAtLeastOneElementIsStillBoun {
            get {
                return ResourceManager.GetString("MainWindow_QueryFolderCannotBeDeleted_SinceAtLeastOneElementIsStillBoun", resourceCulture);
            }
        }
        
        public static string MainWindow_RadioButton {
            get {
                return ResourceManager.GetString("MainWindow_RadioButton", resourceCulture);
            }
        }
        
        public static string MainWindow_Redo {
            get {
                return ResourceManager.GetString("MainWindow_Redo", resourceCulture);
            }
        }
        
        public static string MainWindow_RemoveHorizontalSpacing {
            get {
                return ResourceManager.GetString("MainWindow_RemoveHorizontalSpacing", resourceCulture);
            }
        }
        
        public static string MainWindow_RemoveVerticalSpacing {
            get {
                return ResourceManager.GetString("MainWindow_RemoveVerticalSpacing", resourceCulture);
            }
        }
        
        public static string MainWindow_ResourceCannotBeDeleted_SinceIt_sStillBoundedToAtLeastOneScr {
            get {
                return ResourceManager.GetString("MainWindow_ResourceCannotBeDeleted_SinceIt_sStillBoundedToAtLeastOneScr", resourceCulture);
            }
        }
        
        public static string MainWindow_ResourceCannotBeMoved_SinceAtLeastOneResourceIsStillBoundedT {
            get {
                return ResourceManager.GetString("MainWindow_ResourceCannotBeMoved_SinceAtLeastOneResourceIsStillBoundedT", resourceCulture);
            }
        }
        
        public static string MainWindow_ResourceCannotBeMoved_SinceIt_sStillBoundedToAtLeastOneScree {
            get {
                return ResourceManager.GetString("MainWindow_ResourceCannotBeMoved_SinceIt_sStillBoundedToAtLeastOneScree", resourceCulture);
            }
        }
        
        public static string MainWindow_ResourceFolderCannotBeDeleted_SinceAtLeastOneImageIsStillBou {
            get {
                return ResourceManager.GetString("MainWindow_ResourceFolderCannotBeDeleted_SinceAtLeastOneImageIsStillBou", resourceCulture);
            }
        }
        
        public static string MainWindow_RevealFileInExplorer {
            get {
                return ResourceManager.GetString("MainWindow_RevealFileInExplorer", resourceCulture);
            }
        }
        
        public static string MainWindow_RichText {
            get {
                return ResourceManager.GetString("MainWindow_RichText", resourceCulture);
            }
        }
        
        public static string MainWindow_RunAPreviewOfTheVisualizationWithRealData {
            get {
                return ResourceManager.GetString("MainWindow_RunAPreviewOfTheVisualizationWithRealData", resourceCulture);
            }
        }
        
        public static string MainWindow_SaveAs {
            get {
                return ResourceManager.GetString("MainWindow_SaveAs", resourceCulture);
            }
        }
        
        public static string MainWindow_SaveFile {
            get {
                return ResourceManager.GetString("MainWindow_SaveFile", resourceCulture);
            }
        }
        
        public static string MainWindow_SaveToDesktop {
            get {
                return ResourceManager.GetString("MainWindow_SaveToDesktop", resourceCulture);
            }
        }
        
        public static string MainWindow_ScreenNotFound {
            get {
                return ResourceManager.GetString("MainWindow_ScreenNotFound", resourceCulture);
            }
        }
        
        public static string MainWindow_ScreenWithTitle_0_AlreadyExistsInCurrentPackage_ThisMayCause {
            get {
                return ResourceManager.GetString("MainWindow_ScreenWithTitle_0_AlreadyExistsInCurrentPackage_ThisMayCause", resourceCulture);
            }
        }
        
        public static string MainWindow_ScriptError {
            get {
                return ResourceManager.GetString("MainWindow_ScriptError", resourceCulture);
            }
        }
        
        public static string MainWindow_ScriptTemplates {
            get {
                return ResourceManager.GetString("MainWindow_ScriptTemplates", resourceCulture);
            }
        }
        
        public static string MainWindow_Settings {
            get {
                return ResourceManager.GetString("MainWindow_Settings", resourceCulture);
            }
        }
        
        public static string MainWindow_ShowHelperLines {
            get {
                return ResourceManager.GetString("MainWindow_ShowHelperLines", resourceCulture);
            }
        }
        
        public static string MainWindow_ShowHelperLinesAndAlignToOtherControls_ {
            get {
                return ResourceManager.GetString("MainWindow_ShowHelperLinesAndAlignToOtherControls_", resourceCulture);
            }
        }
        
        public static string MainWindow_ShowScreenControls {
            get {
                return ResourceManager.GetString("MainWindow_ShowScreenControls", resourceCulture);
            }
        }
        
        public static string MainWindow_ShowSelectedControls {
            get {
                return ResourceManager.GetString("MainWindow_ShowSelectedControls", resourceCulture);
            }
        }
        
        public static string MainWindow_SnappingOptions {
            get {
                return ResourceManager.GetString("MainWindow_SnappingOptions", resourceCulture);
            }
        }
        
        public static string MainWindow_SnapToGrid {
            get {
                return ResourceManager.GetString("MainWindow_SnapToGrid", resourceCulture);
            }
        }
        
        public static string MainWindow_StartFromScratch {
            get {
                return ResourceManager.GetString("MainWindow_StartFromScratch", resourceCulture);
            }
        }
        
        public static string MainWindow_StartFromTemplate {
            get {
                return ResourceManager.GetString("MainWindow_StartFromTemplate", resourceCulture);
            }
        }
        
        public static string MainWindow_SurfaceLayout {
            get {
                return ResourceManager.GetString("MainWindow_SurfaceLayout", resourceCulture);
            }
        }
        
        public static string MainWindow_SwipedDown {
            get {
                return ResourceManager.GetString("MainWindow_SwipedDown", resourceCulture);
            }
        }
        
        public static string MainWindow_SwipedLeft {
            get {
                return ResourceManager.GetString("MainWindow_SwipedLeft", resourceCulture);
            }
        }
        
        public static string MainWindow_SwipedRight {
            get {
                return ResourceManager.GetString("MainWindow_SwipedRight", resourceCulture);
            }
        }
        
        public static string MainWindow_SwipedUp {
            get {
                return ResourceManager.GetString("MainWindow_SwipedUp", resourceCulture);
            }
        }
        
        public static string MainWindow_TableGrid {
            get {
                return ResourceManager.GetString("MainWindow_TableGrid", resourceCulture);
            }
        }
        
        public static string MainWindow_TemplateItem {
            get {
                return ResourceManager.GetString("MainWindow_TemplateItem", resourceCulture);
            }
        }
        
        public static string MainWindow_TheBrowserFrameworkCouldNotBeInitializedCorrectly_TheFunctio {
            get {
                return ResourceManager.GetString("MainWindow_TheBrowserFrameworkCouldNotBeInitializedCorrectly_TheFunctio", resourceCulture);
            }
        }
        
        public static string MainWindow_TheFilename_0_IsTooLong_ {
            get {
                return ResourceManager.GetString("MainWindow_TheFilename_0_IsTooLong_", resourceCulture);
            }
        }
        
        public static string MainWindow_TheFolderCannotBeDeletedBecauseThereIsStillAScreenInIt_ {
            get {
                return ResourceManager.GetString("MainWindow_TheFolderCannotBeDeletedBecauseThereIsStillAScreenInIt_", resourceCulture);
            }
        }
        
        public static string MainWindow_TheFollowingExtensionsFailedToLoad_seeEventLogForDetails_DoY {
            get {
                return ResourceManager.GetString("MainWindow_TheFollowingExtensionsFailedToLoad_seeEventLogForDetails_DoY", resourceCulture);
            }
        }
        
        public static string MainWindow_ThereAreNoSettingsForThisElement_ {
            get {
                return ResourceManager.GetString("MainWindow_ThereAreNoSettingsForThisElement_", resourceCulture);
            }
        }
        
        public static string MainWindow_TheScreenIsUsedInTheScript_ {
            get {
                return ResourceManager.GetString("MainWindow_TheScreenIsUsedInTheScript_", resourceCulture);
            }
        }
        
        public static string MainWindow_TheSelectedVisualizationWasn_tFound_ {
            get {
                return ResourceManager.GetString("MainWindow_TheSelectedVisualizationWasn_tFound_", resourceCulture);
            }
        }
        
        public static string MainWindow_TheSelectedVisualizationWasn_tFound_0_DoYouWantToRemoveTheIt {
            get {
                return ResourceManager.GetString("MainWindow_TheSelectedVisualizationWasn_tFound_0_DoYouWantToRemoveTheIt", resourceCulture);
            }
        }
        
        public static string MainWindow_TheVariableIsUsedInTheScript_ {
            get {
                return ResourceManager.GetString("MainWindow_TheVariableIsUsedInTheScript_", resourceCulture);
            }
        }
        
        public static string MainWindow_TheVariablesInThisFolderAreUsedInTheScript_ {
            get {
                return ResourceManager.GetString("MainWindow_TheVariablesInThisFolderAreUsedInTheScript_", resourceCulture);
            }
        }
        
        public static string MainWindow_ThisNameIsAlreadyUsedByAnotherControlGroup {
            get {
                return ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherControlGroup", resourceCulture);
            }
        }
        
        public static string MainWindow_ThisNameIsAlreadyUsedByAnotherDataSource_ {
            get {
                return ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherDataSource_", resourceCulture);
            }
        }
        
        public static string MainWindow_ThisNameIsAlreadyUsedByAnotherElement_ {
            get {
                return ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherElement_", resourceCulture);
            }
        }
        
        public static string MainWindow_ThisNameIsAlreadyUsedByAnotherScript_ {
            get {
                return ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherScript_", resourceCulture);
            }
        }
        
        public static string MainWindow_ThisNameIsAlreadyUsedByAnotherTimer_ {
            get {
                return ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherTimer_", resourceCulture);
            }
        }
        
        public static string MainWindow_ThisTitleIsAlreadyUsedByAnotherScreen_ {
            get {
                return ResourceManager.GetString("MainWindow_ThisTitleIsAlreadyUsedByAnotherScreen_", resourceCulture);
            }
        }
        
        public static string MainWindow_TileView {
            get {
                return ResourceManager.GetString("MainWindow_TileView", resourceCulture);
            }
        }
        
        public static string MainWindow_TimelineGrid {
            get {
                return ResourceManager.GetString("MainWindow_TimelineGrid", resourceCulture);
            }
        }
        
        public static string MainWindow_TreeViewItemSourceMarkers_Children {
            get {
                return ResourceManager.GetString("MainWindow_TreeViewItemSourceMarkers_Children", resourceCulture);
            }
        }
        
        public static string MainWindow_TreeViewItemSourceMarkers_Self {
            get {
                return ResourceManager.GetString("MainWindow_TreeViewItemSourceMarkers_Self", resourceCulture);
            }
        }
        
        public static string MainWindow_TreeViewItemSourceMarkers_SelfAndChildren {
            get {
                return ResourceManager.GetString("MainWindow_TreeViewItemSourceMarkers_SelfAndChildren", resourceCulture);
            }
        }
        
        public static string MainWindow_UnableToAddQueryElement_0_FromClipboard {
            get {
                return ResourceManager.GetString("MainWindow_UnableToAddQueryElement_0_FromClipboard", resourceCulture);
            }
        }
        
        public static string MainWindow_UnableToDeleteResourceFileFromVisualization_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToDeleteResourceFileFromVisualization_", resourceCulture);
            }
        }
        
        public static string MainWindow_UnableToFindPreviewConfiguration_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToFindPreviewConfiguration_", resourceCulture);
            }
        }
        
        public static string MainWindow_UnableToOpenScriptFile_0_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToOpenScriptFile_0_", resourceCulture);
            }
        }
        
        public static string MainWindow_UnableToPasteFromClipboard_BecauseNoResourceElementIsAvailab {
            get {
                return ResourceManager.GetString("MainWindow_UnableToPasteFromClipboard_BecauseNoResourceElementIsAvailab", resourceCulture);
            }
        }
        
        public static string MainWindow_UnableToReadDataflowFromClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToReadDataflowFromClipboard_", resourceCulture);
            }
        }
        
        public static string MainWindow_UnableToReadResourceFromClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToReadResourceFromClipboard_", resourceCulture);
            }
        }
        
        public static string MainWindow_UnableToReadScreenFromClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToReadScreenFromClipboard_", resourceCulture);
            }
        }
        
        public static string MainWindow_UnableToReadVariableElementFromClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToReadVariableElementFromClipboard_", resourceCulture);
            }
        }
        
        public static string MainWindow_Undo {
            get {
                return ResourceManager.GetString("MainWindow_Undo", resourceCulture);
            }
        }
        
        public static string MainWindow_UngroupSelectedGroups {
            get {
                return ResourceManager.GetString("MainWindow_UngroupSelectedGroups", resourceCulture);
            }
        }
        
        public static string MainWindow_UngroupSelection {
            get {
                return ResourceManager.GetString("MainWindow_UngroupSelection", resourceCulture);
            }
        }
        
        public static string MainWindow_UnknownType {
            get {
                return ResourceManager.GetString("MainWindow_UnknownType", resourceCulture);
            }
        }
        
        public static string MainWindow_UnlockAll {
            get {
                return ResourceManager.GetString("MainWindow_UnlockAll", resourceCulture);
            }
        }
        
        public static string MainWindow_UnlockAllControls {
            get {
                return ResourceManager.GetString("MainWindow_UnlockAllControls", resourceCulture);
            }
        }
        
        public static string MainWindow_UpdateOfDataSourceFailed {
            get {
                return ResourceManager.GetString("MainWindow_UpdateOfDataSourceFailed", resourceCulture);
            }
        }
        
        public static string MainWindow_UpdateTheObdenixDesigner {
            get {
                return ResourceManager.GetString("MainWindow_UpdateTheObdenixDesigner", resourceCulture);
            }
        }
        
        public static string MainWindow_UpdateToLatestRelease {
            get {
                return ResourceManager.GetString("MainWindow_UpdateToLatestRelease", resourceCulture);
            }
        }
        
        public static string MainWindow_Video {
            get {
                return ResourceManager.GetString("MainWindow_Video", resourceCulture);
            }
        }
        
        public static string MainWindow_View {
            get {
                return ResourceManager.GetString("MainWindow_View", resourceCulture);
            }
        }
        
        public static string MainWindow_WebPage {
            get {
                return ResourceManager.GetString("MainWindow_WebPage", resourceCulture);
            }
        }
        
        public static string MainWindow_WebpageTable {
            get {
                return ResourceManager.GetString("MainWindow_WebpageTable", resourceCulture);
            }
        }
        
        public static string MainWindow_WebResourceAlreadyExists_0_ {
            get {
                return ResourceManager.GetString("MainWindow_WebResourceAlreadyExists_0_", resourceCulture);
            }
        }
        
        public static string MainWindow_WebWidget {
            get {
                return ResourceManager.GetString("MainWindow_WebWidget", resourceCulture);
            }
        }
        
        public static string MainWindow_Welcome_ {
            get {
                return ResourceManager.GetString("MainWindow_Welcome_", resourceCulture);
            }
        }
        
        public static string MainWindow_WelcomeToObdenix {
            get {
                return ResourceManager.GetString("MainWindow_WelcomeToObdenix", resourceCulture);
            }
        }
        
        public static string MainWindow_You_reTryingToUseAnInvalidName_OnlyA_z_A_Z_0_9AreAllowedForT {
            get {
                return ResourceManager.GetString("MainWindow_You_reTryingToUseAnInvalidName_OnlyA_z_A_Z_0_9AreAllowedForT", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_Couldn_tOpenThePackage_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Couldn_tOpenThePackage_", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_DefinitionFileIsNotDefinedInVisualization_0_1_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_DefinitionFileIsNotDefinedInVisualization_0_1_", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_ItemsThatAreNoLongerSupportedHaveBeenDeleted_TheFollowingIte {
            get {
                return ResourceManager.GetString("MainWindowViewModel_ItemsThatAreNoLongerSupportedHaveBeenDeleted_TheFollowingIte", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_ManifestFileIsNotDefinedInVisualization_0_1_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_ManifestFileIsNotDefinedInVisualization_0_1_", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_ResourcesFileNotFoundInVisualization_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_ResourcesFileNotFoundInVisualization_", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_TheFileWasCreatedWithANewerVersionOfTheObdenixDesigner_1_A {
            get {
                return ResourceManager.GetString("MainWindowViewModel_TheFileWasCreatedWithANewerVersionOfTheObdenixDesigner_1_A", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_UnableToMoveAllResourcesToNewPosition_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_UnableToMoveAllResourcesToNewPosition_", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_UnableToMoveResourceToNewPosition_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_UnableToMoveResourceToNewPosition_", resourceCulture);
            }
        }
    }
}
