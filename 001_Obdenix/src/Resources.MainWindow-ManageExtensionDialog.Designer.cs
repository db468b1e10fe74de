namespace Obdenix;

using System;

public partial class Resources {

        /// <summary>
        ///   Looks up a localized string similar to This resource can&apos;t be moved around. It&apos;s still attached to at least one screen. Remove its screen bindings in order to be able to move it..
        /// </summary>
    public static string MainWindow_ResourceCannotBeMoved_SinceIt_sStillBoundedToAtLeastOneScree => ResourceManager.GetString("MainWindow_ResourceCannotBeMoved_SinceIt_sStillBoundedToAtLeastOneScree", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The resource folder can&apos;t be deleted. At least one image is still bounded to a screen. Remove its screen bindings in order to be able to delete it..
        /// </summary>
    public static string MainWindow_ResourceFolderCannotBeDeleted_SinceAtLeastOneImageIsStillBou => ResourceManager.GetString("MainWindow_ResourceFolderCannotBeDeleted_SinceAtLeastOneImageIsStillBou", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Retrieving Hubflow status....
        /// </summary>
    public static string MainWindow_RetrievingHubflowStatus => ResourceManager.GetString("MainWindow_RetrievingHubflowStatus", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Reveal in Explorer.
        /// </summary>
    public static string MainWindow_RevealFileInExplorer => ResourceManager.GetString("MainWindow_RevealFileInExplorer", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Rich Text.
        /// </summary>
    public static string MainWindow_RichText => ResourceManager.GetString("MainWindow_RichText", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Run a preview of the visualization with real data.
        /// </summary>
    public static string MainWindow_RunAPreviewOfTheVisualizationWithRealData => ResourceManager.GetString("MainWindow_RunAPreviewOfTheVisualizationWithRealData", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Run a web preview of the visualization.
        /// </summary>
    public static string MainWindow_RunAWebPreviewOfTheVisualization => ResourceManager.GetString("MainWindow_RunAWebPreviewOfTheVisualization", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Save as....
        /// </summary>
    public static string MainWindow_SaveAs => ResourceManager.GetString("MainWindow_SaveAs", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Save as new Instance.
        /// </summary>
    public static string MainWindow_SaveAsNewInstance => ResourceManager.GetString("MainWindow_SaveAsNewInstance", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Save file.
        /// </summary>
    public static string MainWindow_SaveFile => ResourceManager.GetString("MainWindow_SaveFile", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Save to &apos;Desktop&apos;.
        /// </summary>
    public static string MainWindow_SaveToDesktop => ResourceManager.GetString("MainWindow_SaveToDesktop", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Save to hub.
        /// </summary>
    public static string MainWindow_SaveToHub => ResourceManager.GetString("MainWindow_SaveToHub", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Screen Clicked.
        /// </summary>
    public static string MainWindow_ScreenClicked => ResourceManager.GetString("MainWindow_ScreenClicked", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Screen not found.
        /// </summary>
    public static string MainWindow_ScreenNotFound => ResourceManager.GetString("MainWindow_ScreenNotFound", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The screen &apos;{0}&apos; already exists in this package. This may cause problems with the procedures in your project and should be avoided..
        /// </summary>
    public static string MainWindow_ScreenWithTitle_0_AlreadyExistsInCurrentPackage_ThisMayCause => ResourceManager.GetString("MainWindow_ScreenWithTitle_0_AlreadyExistsInCurrentPackage_ThisMayCause", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Script Error.
        /// </summary>
    public static string MainWindow_ScriptError => ResourceManager.GetString("MainWindow_ScriptError", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Script Templates.
        /// </summary>
    public static string MainWindow_ScriptTemplates => ResourceManager.GetString("MainWindow_ScriptTemplates", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Select a hubflow from the left or add a new one.
        /// </summary>
    public static string MainWindow_SelectAHubflowFromTheLeftOrAddANewOne => ResourceManager.GetString("MainWindow_SelectAHubflowFromTheLeftOrAddANewOne", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Settings....
        /// </summary>
    public static string MainWindow_Settings => ResourceManager.GetString("MainWindow_Settings", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Show all.
        /// </summary>
    public static string MainWindow_ShowAll => ResourceManager.GetString("MainWindow_ShowAll", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Show Helper lines.
        /// </summary>
    public static string MainWindow_ShowHelperLines => ResourceManager.GetString("MainWindow_ShowHelperLines", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Show Helper Lines (and Align to other Controls).
        /// </summary>
    public static string MainWindow_ShowHelperLinesAndAlignToOtherControls_ => ResourceManager.GetString("MainWindow_ShowHelperLinesAndAlignToOtherControls_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Show screen controls.
        /// </summary>
    public static string MainWindow_ShowScreenControls => ResourceManager.GetString("MainWindow_ShowScreenControls", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Show selected Controls (Expand Selection).
        /// </summary>
    public static string MainWindow_ShowSelectedControls => ResourceManager.GetString("MainWindow_ShowSelectedControls", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Snapping Options.
        /// </summary>
    public static string MainWindow_SnappingOptions => ResourceManager.GetString("MainWindow_SnappingOptions", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Snap to Grid.
        /// </summary>
    public static string MainWindow_SnapToGrid => ResourceManager.GetString("MainWindow_SnapToGrid", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Start From Scratch.
        /// </summary>
    public static string MainWindow_StartFromScratch => ResourceManager.GetString("MainWindow_StartFromScratch", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Start From Template.
        /// </summary>
    public static string MainWindow_StartFromTemplate => ResourceManager.GetString("MainWindow_StartFromTemplate", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Starting preview....
        /// </summary>
    public static string MainWindow_StartingPreview => ResourceManager.GetString("MainWindow_StartingPreview", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Step Viewer.
        /// </summary>
    public static string MainWindow_StepViewer => ResourceManager.GetString("MainWindow_StepViewer", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Surface Layout.
        /// </summary>
    public static string MainWindow_SurfaceLayout => ResourceManager.GetString("MainWindow_SurfaceLayout", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Swiped Down.
        /// </summary>
    public static string MainWindow_SwipedDown => ResourceManager.GetString("MainWindow_SwipedDown", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Swiped Left.
        /// </summary>
    public static string MainWindow_SwipedLeft => ResourceManager.GetString("MainWindow_SwipedLeft", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Swiped Right.
        /// </summary>
    public static string MainWindow_SwipedRight => ResourceManager.GetString("MainWindow_SwipedRight", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Swiped Up.
        /// </summary>
    public static string MainWindow_SwipedUp => ResourceManager.GetString("MainWindow_SwipedUp", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Synchronization failed: Connection to Obdenix hub could not be established..
        /// </summary>
    public static string MainWindow_SynchronizationFailedConnectionToObdenixHubCouldNotBeEstablished => ResourceManager.GetString("MainWindow_SynchronizationFailedConnectionToObdenixHubCouldNotBeEstablished", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Tab&apos;{0}&apos; has unsaved changes. Save them?.
        /// </summary>
    public static string MainWindow_TabHasUnsavedChanges_0_ => ResourceManager.GetString("MainWindow_TabHasUnsavedChanges_0_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Table Grid.
        /// </summary>
    public static string MainWindow_TableGrid => ResourceManager.GetString("MainWindow_TableGrid", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Item %{0}.
        /// </summary>
    public static string MainWindow_TemplateItem => ResourceManager.GetString("MainWindow_TemplateItem", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The browser framework couldn&apos;t be initialized correctly. The function is disabled..
        /// </summary>
    public static string MainWindow_TheBrowserFrameworkCouldNotBeInitializedCorrectly_TheFunctio => ResourceManager.GetString("MainWindow_TheBrowserFrameworkCouldNotBeInitializedCorrectly_TheFunctio", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The elements inside the folder &quot;{0}&quot; will be moved to its parent folder..
        /// </summary>
    public static string MainWindow_TheElementsInsideTheFolderWillBeMovedToItsParentFolder_0_ => ResourceManager.GetString("MainWindow_TheElementsInsideTheFolderWillBeMovedToItsParentFolder_0_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The filename &apos;{0}&apos; is too long! The maximum path length is exceeded. You need to move this visualization to a place in your file system that has a much shorter path. Since this file name is used for image control, this also affects the path length of the image in the resources..
        /// </summary>
    public static string MainWindow_TheFilename_0_IsTooLong_ => ResourceManager.GetString("MainWindow_TheFilename_0_IsTooLong_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The flow is used in the script:
        ///{0}.
        /// </summary>
    public static string MainWindow_TheFlowIsUsedInTheScript_ => ResourceManager.GetString("MainWindow_TheFlowIsUsedInTheScript_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The folder cannot be deleted because there is still a screen in it! Please delete or move the screen first..
        /// </summary>
    public static string MainWindow_TheFolderCannotBeDeletedBecauseThereIsStillAScreenInIt_ => ResourceManager.GetString("MainWindow_TheFolderCannotBeDeletedBecauseThereIsStillAScreenInIt_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The following extensions failed to load (see event log for details): {0} Do you want to update them to the latest stable version?.
        /// </summary>
    public static string MainWindow_TheFollowingExtensionsFailedToLoad_seeEventLogForDetails_DoY => ResourceManager.GetString("MainWindow_TheFollowingExtensionsFailedToLoad_seeEventLogForDetails_DoY", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The following extensions failed to be upgraded: {0} Please ensure an internet connection is available and contact Obdenix customer support..
        /// </summary>
    public static string MainWindow_TheFollowingExtensionsFailedToUpgraded => ResourceManager.GetString("MainWindow_TheFollowingExtensionsFailedToUpgraded", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The following extensions were upgraded to the latest stable version: {0} Please save and reload the package..
        /// </summary>
    public static string MainWindow_TheFollowingExtensionsUpgraded => ResourceManager.GetString("MainWindow_TheFollowingExtensionsUpgraded", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The function is used in the flows: {0} Do you really want to delete it?.
        /// </summary>
    public static string MainWindow_TheFunctionIsUsedInTheFlows => ResourceManager.GetString("MainWindow_TheFunctionIsUsedInTheFlows", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Also the script uses this function..
        /// </summary>
    public static string MainWindow_TheFunctionIsUsedInTheFlowsAlso => ResourceManager.GetString("MainWindow_TheFunctionIsUsedInTheFlowsAlso", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The function is used in the script:
        ///{0}.
        /// </summary>
    public static string MainWindow_TheFunctionIsUsedInTheScript_ => ResourceManager.GetString("MainWindow_TheFunctionIsUsedInTheScript_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to This element has no settings..
        /// </summary>
    public static string MainWindow_ThereAreNoSettingsForThisElement_ => ResourceManager.GetString("MainWindow_ThereAreNoSettingsForThisElement_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The reload flow is used in the script..
        /// </summary>
    public static string MainWindow_TheReloadFlowIsUsedInTheScript => ResourceManager.GetString("MainWindow_TheReloadFlowIsUsedInTheScript", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The screen is used in the script:
        ///{0}.
        /// </summary>
    public static string MainWindow_TheScreenIsUsedInTheScript_ => ResourceManager.GetString("MainWindow_TheScreenIsUsedInTheScript_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The selected element does not use shared connections..
        /// </summary>
    public static string MainWindow_TheSelectedElementDoesNotUseSharedConnections => ResourceManager.GetString("MainWindow_TheSelectedElementDoesNotUseSharedConnections", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The selected visualization wasn&apos;t found!.
        /// </summary>
    public static string MainWindow_TheSelectedVisualizationWasn_tFound_ => ResourceManager.GetString("MainWindow_TheSelectedVisualizationWasn_tFound_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The selected visualization wasn&apos;t found. {0}Do you want to remove the it from the list of recently used visualizations?.
        /// </summary>
    public static string MainWindow_TheSelectedVisualizationWasn_tFound_0_DoYouWantToRemoveTheIt => ResourceManager.GetString("MainWindow_TheSelectedVisualizationWasn_tFound_0_DoYouWantToRemoveTheIt", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The type of the pasted connection does not fit.
        /// </summary>
    public static string MainWindow_TheTypeOfThePastedConnectionDoesNotFit => ResourceManager.GetString("MainWindow_TheTypeOfThePastedConnectionDoesNotFit", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The variable is used in the script:
        ///{0}.
        /// </summary>
    public static string MainWindow_TheVariableIsUsedInTheScript_ => ResourceManager.GetString("MainWindow_TheVariableIsUsedInTheScript_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The variables in this folder are used in the script:
        ///{0}.
        /// </summary>
    public static string MainWindow_TheVariablesInThisFolderAreUsedInTheScript_ => ResourceManager.GetString("MainWindow_TheVariablesInThisFolderAreUsedInTheScript_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to This file is already opened!.
        /// </summary>
    public static string MainWindow_ThisFileIsAlreadyOpened => ResourceManager.GetString("MainWindow_ThisFileIsAlreadyOpened", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to This name is already used by another control group..
        /// </summary>
    public static string MainWindow_ThisNameIsAlreadyUsedByAnotherControlGroup => ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherControlGroup", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to This name is already used by another data source!.
        /// </summary>
    public static string MainWindow_ThisNameIsAlreadyUsedByAnotherDataSource_ => ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherDataSource_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to This name is already used by another element!.
        /// </summary>
    public static string MainWindow_ThisNameIsAlreadyUsedByAnotherElement_ => ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherElement_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to This name is already used by another function..
        /// </summary>
    public static string MainWindow_ThisNameIsAlreadyUsedByAnotherFunction => ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherFunction", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to This name is already used by another hubflow!.
        /// </summary>
    public static string MainWindow_ThisNameIsAlreadyUsedByAnotherHubflow_ => ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherHubflow_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to This name is already used by another script!.
        /// </summary>
    public static string MainWindow_ThisNameIsAlreadyUsedByAnotherScript_ => ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherScript_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to This name is already used by another timer!.
        /// </summary>
    public static string MainWindow_ThisNameIsAlreadyUsedByAnotherTimer_ => ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherTimer_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to This title is already used by another screen..
        /// </summary>
    public static string MainWindow_ThisTitleIsAlreadyUsedByAnotherScreen_ => ResourceManager.GetString("MainWindow_ThisTitleIsAlreadyUsedByAnotherScreen_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Tile View.
        /// </summary>
    public static string MainWindow_TileView => ResourceManager.GetString("MainWindow_TileView", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Timeline Grid.
        /// </summary>
    public static string MainWindow_TimelineGrid => ResourceManager.GetString("MainWindow_TimelineGrid", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Children.
        /// </summary>
    public static string MainWindow_TreeViewItemSourceMarkers_Children => ResourceManager.GetString("MainWindow_TreeViewItemSourceMarkers_Children", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Self.
        /// </summary>
    public static string MainWindow_TreeViewItemSourceMarkers_Self => ResourceManager.GetString("MainWindow_TreeViewItemSourceMarkers_Self", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Self and children.
        /// </summary>
    public static string MainWindow_TreeViewItemSourceMarkers_SelfAndChildren => ResourceManager.GetString("MainWindow_TreeViewItemSourceMarkers_SelfAndChildren", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to add Query Element &apos;{0}&apos; from Clipboard.
        /// </summary>
    public static string MainWindow_UnableToAddQueryElement_0_FromClipboard => ResourceManager.GetString("MainWindow_UnableToAddQueryElement_0_FromClipboard", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to delete resource file from visualization!.
        /// </summary>
    public static string MainWindow_UnableToDeleteResourceFileFromVisualization_ => ResourceManager.GetString("MainWindow_UnableToDeleteResourceFileFromVisualization_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to find preview configuration!.
        /// </summary>
    public static string MainWindow_UnableToFindPreviewConfiguration_ => ResourceManager.GetString("MainWindow_UnableToFindPreviewConfiguration_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to rUnable to open script file &apos;{0}&apos;..
        /// </summary>
    public static string MainWindow_UnableToOpenScriptFile_0_ => ResourceManager.GetString("MainWindow_UnableToOpenScriptFile_0_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to paste from clipboard, because no resource element is available in the clipboard..
        /// </summary>
    public static string MainWindow_UnableToPasteFromClipboard_BecauseNoResourceElementIsAvailab => ResourceManager.GetString("MainWindow_UnableToPasteFromClipboard_BecauseNoResourceElementIsAvailab", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to read dataflow from clilpboard!.
        /// </summary>
    public static string MainWindow_UnableToReadDataflowFromClipboard_ => ResourceManager.GetString("MainWindow_UnableToReadDataflowFromClipboard_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to read resource from Clipboard!.
        /// </summary>
    public static string MainWindow_UnableToReadResourceFromClipboard_ => ResourceManager.GetString("MainWindow_UnableToReadResourceFromClipboard_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to read screen from Clipboard!.
        /// </summary>
    public static string MainWindow_UnableToReadScreenFromClipboard_ => ResourceManager.GetString("MainWindow_UnableToReadScreenFromClipboard_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to read variable element from clipboard!.
        /// </summary>
    public static string MainWindow_UnableToReadVariableElementFromClipboard_ => ResourceManager.GetString("MainWindow_UnableToReadVariableElementFromClipboard_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Undo.
        /// </summary>
    public static string MainWindow_Undo => ResourceManager.GetString("MainWindow_Undo", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Ungroup selected groups.
        /// </summary>
    public static string MainWindow_UngroupSelectedGroups => ResourceManager.GetString("MainWindow_UngroupSelectedGroups", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Ungroup selection.
        /// </summary>
    public static string MainWindow_UngroupSelection => ResourceManager.GetString("MainWindow_UngroupSelection", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unknown type.
        /// </summary>
    public static string MainWindow_UnknownType => ResourceManager.GetString("MainWindow_UnknownType", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unlock all.
        /// </summary>
    public static string MainWindow_UnlockAll => ResourceManager.GetString("MainWindow_UnlockAll", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unlock all control.
        /// </summary>
    public static string MainWindow_UnlockAllControls => ResourceManager.GetString("MainWindow_UnlockAllControls", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to &lt;Unsaved Package&gt;.
        /// </summary>
    public static string MainWindow_UnsavedPackage => ResourceManager.GetString("MainWindow_UnsavedPackage", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Update of data source failed. {0}.
        /// </summary>
    public static string MainWindow_UpdateOfDataSourceFailed => ResourceManager.GetString("MainWindow_UpdateOfDataSourceFailed", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to New Obdenix Designer update available.
        /// </summary>
    public static string MainWindow_UpdateTheObdenixDesigner => ResourceManager.GetString("MainWindow_UpdateTheObdenixDesigner", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Update to latest release.
        /// </summary>
    public static string MainWindow_UpdateToLatestRelease => ResourceManager.GetString("MainWindow_UpdateToLatestRelease", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Checking for old extensions....
        /// </summary>
    public static string MainWindow_UpdatingOldExtensions => ResourceManager.GetString("MainWindow_UpdatingOldExtensions", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Upgrading extension: {0}....
        /// </summary>
    public static string MainWindow_UpgradingExtension_0_ => ResourceManager.GetString("MainWindow_UpgradingExtension_0_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Validating hubflow package....
        /// </summary>
    public static string MainWindow_ValidatingHubflowPackage => ResourceManager.GetString("MainWindow_ValidatingHubflowPackage", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Video.
        /// </summary>
    public static string MainWindow_Video => ResourceManager.GetString("MainWindow_Video", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to View.
        /// </summary>
    public static string MainWindow_View => ResourceManager.GetString("MainWindow_View", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Web Page.
        /// </summary>
    public static string MainWindow_WebPage => ResourceManager.GetString("MainWindow_WebPage", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Webpage Table.
        /// </summary>
    public static string MainWindow_WebpageTable => ResourceManager.GetString("MainWindow_WebpageTable", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Web resource &apos;{0}&apos; already exists. Do you want to override it?.
        /// </summary>
    public static string MainWindow_WebResourceAlreadyExists_0_ => ResourceManager.GetString("MainWindow_WebResourceAlreadyExists_0_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Web Widget.
        /// </summary>
    public static string MainWindow_WebWidget => ResourceManager.GetString("MainWindow_WebWidget", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Welcome....
        /// </summary>
    public static string MainWindow_Welcome_ => ResourceManager.GetString("MainWindow_Welcome_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Welcome to Obdenix.
        /// </summary>
    public static string MainWindow_WelcomeToObdenix => ResourceManager.GetString("MainWindow_WelcomeToObdenix", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to You&apos;re trying to use an invalid name. Only a-z, A-Z, _ and 0-9 are allowed..
        /// </summary>
    public static string MainWindow_You_reTryingToUseAnInvalidName_OnlyA_z_A_Z_0_9AreAllowedForT => ResourceManager.GetString("MainWindow_You_reTryingToUseAnInvalidName_OnlyA_z_A_Z_0_9AreAllowedForT", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Your license does not allow to use data projects! Please contact your account manager..
        /// </summary>
    public static string MainWindow_YourLicenseDoesNotAllowToUseDataProjects => ResourceManager.GetString("MainWindow_YourLicenseDoesNotAllowToUseDataProjects", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Couldn&apos;t open the package!.
        /// </summary>
    public static string MainWindowViewModel_Couldn_tOpenThePackage_ => ResourceManager.GetString("MainWindowViewModel_Couldn_tOpenThePackage_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Decrypting and validating....
        /// </summary>
    public static string MainWindowViewModel_DecryptingAndValidating => ResourceManager.GetString("MainWindowViewModel_DecryptingAndValidating", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Definition file is not defined in visualization: {0}/{1}..
        /// </summary>
    public static string MainWindowViewModel_DefinitionFileIsNotDefinedInVisualization_0_1_ => ResourceManager.GetString("MainWindowViewModel_DefinitionFileIsNotDefinedInVisualization_0_1_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Extracting file....
        /// </summary>
    public static string MainWindowViewModel_ExtractingFile => ResourceManager.GetString("MainWindowViewModel_ExtractingFile", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Items that are no longer supported have been deleted. The following items have been deleted:
        ///{0}.
        /// </summary>
    public static string MainWindowViewModel_ItemsThatAreNoLongerSupportedHaveBeenDeleted_TheFollowingIte => ResourceManager.GetString("MainWindowViewModel_ItemsThatAreNoLongerSupportedHaveBeenDeleted_TheFollowingIte", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Loading resources....
        /// </summary>
    public static string MainWindowViewModel_LoadingResources => ResourceManager.GetString("MainWindowViewModel_LoadingResources", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Manifest file is not defined in visualization: {0}/{1}..
        /// </summary>
    public static string MainWindowViewModel_ManifestFileIsNotDefinedInVisualization_0_1_ => ResourceManager.GetString("MainWindowViewModel_ManifestFileIsNotDefinedInVisualization_0_1_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Please migrate to the new Office365 connection.
        /// </summary>
    public static string MainWindowViewModel_PleaseMigrateToTheNewOffice365Connection => ResourceManager.GetString("MainWindowViewModel_PleaseMigrateToTheNewOffice365Connection", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Reading connections....
        /// </summary>
    public static string MainWindowViewModel_ReadingConnections => ResourceManager.GetString("MainWindowViewModel_ReadingConnections", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Reading manifest....
        /// </summary>
    public static string MainWindowViewModel_ReadingManifest => ResourceManager.GetString("MainWindowViewModel_ReadingManifest", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Resources file not found in visualization!.
        /// </summary>
    public static string MainWindowViewModel_ResourcesFileNotFoundInVisualization_ => ResourceManager.GetString("MainWindowViewModel_ResourcesFileNotFoundInVisualization_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The file was created with a newer version of the Obdenix Designer! {1} Already existing elements will still work. It&apos;s not recommended to modify the visualization. Update to ValriMex version {0} to restore full read and write access to this file..
        /// </summary>
    public static string MainWindowViewModel_TheFileWasCreatedWithANewerVersionOfTheObdenixDesigner_1_A => ResourceManager.GetString("MainWindowViewModel_TheFileWasCreatedWithANewerVersionOfTheObdenixDesigner_1_A", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The project is using these obsolete connections:.
        /// </summary>
    public static string MainWindowViewModel_TheProjectIsUsingTheseObsoleteConnections => ResourceManager.GetString("MainWindowViewModel_TheProjectIsUsingTheseObsoleteConnections", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The visualization was created in a newer Designer version! Please update to version {0} or greater.
        /// </summary>
    public static string MainWindowViewModel_TheVisualizationWasCreatedInANewerDesignerVersionPleaseUpdateToVersion_0_OrGreater => ResourceManager.GetString("MainWindowViewModel_TheVisualizationWasCreatedInANewerDesignerVersionPleaseUpdateToVersion_0_OrGreater", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to extract selected Obdenix package file!.
        /// </summary>
    public static string MainWindowViewModel_UnableToExtractSelectedObdenixPackageFile => ResourceManager.GetString("MainWindowViewModel_UnableToExtractSelectedObdenixPackageFile", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to move all resource to a new position!.
        /// </summary>
    public static string MainWindowViewModel_UnableToMoveAllResourcesToNewPosition_ => ResourceManager.GetString("MainWindowViewModel_UnableToMoveAllResourcesToNewPosition_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to move element to new position!.
        /// </summary>
    public static string MainWindowViewModel_UnableToMoveResourceToNewPosition_ => ResourceManager.GetString("MainWindowViewModel_UnableToMoveResourceToNewPosition_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to read and process manifestfile in visualization: {0}!.
        /// </summary>
    public static string MainWindowViewModel_UnableToReadAndProcessManifestFileInVisualization_0_ => ResourceManager.GetString("MainWindowViewModel_UnableToReadAndProcessManifestFileInVisualization_0_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to read and process packagemodel file in visualization: {0}!.
        /// </summary>
    public static string MainWindowViewModel_UnableToReadAndProcessPackageModelFileInVisualization_0_ => ResourceManager.GetString("MainWindowViewModel_UnableToReadAndProcessPackageModelFileInVisualization_0_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Unable to read resource(s) in selected obdenix package!.
        /// </summary>
    public static string MainWindowViewModel_UnableToReadResourcesInObdenixPackage => ResourceManager.GetString("MainWindowViewModel_UnableToReadResourcesInObdenixPackage", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Updating Script Functions....
        /// </summary>
    public static string MainWindowViewModel_UpdateScriptFunctions => ResourceManager.GetString("MainWindowViewModel_UpdateScriptFunctions", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Extension {0} requires custom list {1} which is not available; please select the required lists..
        /// </summary>
    public static string MainWindowViewModel_VerifyPackageExtensions_CustomList_0_InExtension_1_NotAvailable => ResourceManager.GetString("MainWindowViewModel_VerifyPackageExtensions_CustomList_0_InExtension_1_NotAvailable", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Extension {0} required by this visualization is not available..
        /// </summary>
    public static string MainWindowViewModel_VerifyPackageExtensions_Extension_0_NotAvailable => ResourceManager.GetString("MainWindowViewModel_VerifyPackageExtensions_Extension_0_NotAvailable", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Required extension &apos;{0}&apos; failed to install..
        /// </summary>
    public static string MainWindowViewModel_VerifyPackageExtensions_ExtensionFailedToInstall_0_ => ResourceManager.GetString("MainWindowViewModel_VerifyPackageExtensions_ExtensionFailedToInstall_0_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Do you want to install the required extensions from the extension store now?
        ///
        ///{0}.
        /// </summary>
    public static string MainWindowViewModel_VerifyPackageExtensions_InstallMissingExtensions_Prompt_0_ => ResourceManager.GetString("MainWindowViewModel_VerifyPackageExtensions_InstallMissingExtensions_Prompt_0_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Not all required extensions are available! The visualization was not opened, because required extensions are missing..
        /// </summary>
    public static string MainWindowViewModel_VerifyPackageExtensions_NotAllExtensionsAvailable_0_ => ResourceManager.GetString("MainWindowViewModel_VerifyPackageExtensions_NotAllExtensionsAvailable_0_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Visualization has not been created with the Obdenix Designer: {0}/{1}.
        /// </summary>
    public static string MainWindowViewModel_VisualizationHasNotBeenCreatedWithTheObdenixDesigner_0_1_ => ResourceManager.GetString("MainWindowViewModel_VisualizationHasNotBeenCreatedWithTheObdenixDesigner_0_1_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Manage your existing Obdenix boxes and upload the visualization now or start the download directly..
        /// </summary>
    public static string ManageDialog_AddNewObdenixBoxes_ManageYourExistingObdenixBoxesAndUplo => ResourceManager.GetString("ManageDialog_AddNewObdenixBoxes_ManageYourExistingObdenixBoxesAndUplo", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Add Pb Box.
        /// </summary>
    public static string ManageDialog_AddObdenixBox => ResourceManager.GetString("ManageDialog_AddObdenixBox", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Box.
        /// </summary>
    public static string ManageDialog_Box => ResourceManager.GetString("ManageDialog_Box", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Double click a box to view details.
        /// </summary>
    public static string ManageDialog_DoubleClickABoxToViewDetails => ResourceManager.GetString("ManageDialog_DoubleClickABoxToViewDetails", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Manage Pb Boxes.
        /// </summary>
    public static string ManageDialog_ManageObdenixBoxes => ResourceManager.GetString("ManageDialog_ManageObdenixBoxes", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to MESSAGE GOES HERE.
        /// </summary>
    public static string ManageDialog_MESSAGEGOESHERE => ResourceManager.GetString("ManageDialog_MESSAGEGOESHERE", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Obdenix {0} is not allowed to use {1} of type {2}.
        ///If you want to upgrade to Obdenix pro to allow an unlimited number of apps please contact us.
        /// </summary>
    public static string ManageDialog_Obdenix_0_IsNotAllowedToUse_1_OfType_2_nIfYouWantToUpgrade => ResourceManager.GetString("ManageDialog_Obdenix_0_IsNotAllowedToUse_1_OfType_2_nIfYouWantToUpgrade", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Proxy Settings.
        /// </summary>
    public static string ManageDialog_ProxySettings => ResourceManager.GetString("ManageDialog_ProxySettings", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to The Obdenix has been successfully deployed but not started{0}Do you want to start it manually via the appropriate keyboard shortcut or via start new visualization now?.
        /// </summary>
    public static string ManageDialog_TheObdenixHasBeenSuccessfullyDeployed_ButNotStarted_r_nDoY => ResourceManager.GetString("ManageDialog_TheObdenixHasBeenSuccessfullyDeployed_ButNotStarted_r_nDoY", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Add Edge.
        /// </summary>
    public static string ManageEdgeDialog_AddObdenixEdge => ResourceManager.GetString("ManageEdgeDialog_AddObdenixEdge", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Checking edge....
        /// </summary>
    public static string ManageEdgeDialog_CheckingEdge_ => ResourceManager.GetString("ManageEdgeDialog_CheckingEdge_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Edge.
        /// </summary>
    public static string ManageEdgeDialog_Edge => ResourceManager.GetString("ManageEdgeDialog_Edge", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Initializing edge update....
        /// </summary>
    public static string ManageEdgeDialog_InitializingEdgeUpdate_ => ResourceManager.GetString("ManageEdgeDialog_InitializingEdgeUpdate_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Learn more about....
        /// </summary>
    public static string ManageEdgeDialog_LearnMoreAbout => ResourceManager.GetString("ManageEdgeDialog_LearnMoreAbout", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Manage all Obdenix edges, add new ones or test the connection to Obdenix edges..
        /// </summary>
    public static string ManageEdgeDialog_ManageAllObdenixEdge_AddNewOnesOrTestTheConnectionToPeakbo => ResourceManager.GetString("ManageEdgeDialog_ManageAllObdenixEdge_AddNewOnesOrTestTheConnectionToPeakbo", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Manage Edge.
        /// </summary>
    public static string ManageEdgeDialog_ManageEdge => ResourceManager.GetString("ManageEdgeDialog_ManageEdge", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Multi Edge Actions.
        /// </summary>
    public static string ManageEdgeDialog_Multi_EdgeActions => ResourceManager.GetString("ManageEdgeDialog_Multi_EdgeActions", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Select update file.
        /// </summary>
    public static string ManageEdgeDialog_SelectUpdateFile => ResourceManager.GetString("ManageEdgeDialog_SelectUpdateFile", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Single Edge Actions.
        /// </summary>
    public static string ManageEdgeDialog_Single_EdgeActions => ResourceManager.GetString("ManageEdgeDialog_Single_EdgeActions", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Test Connection.
        /// </summary>
    public static string ManageEdgeDialog_TestConnection => ResourceManager.GetString("ManageEdgeDialog_TestConnection", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Yay! No records found. Maybe it&apos;s time to create some new ones? Come on! We&apos;re Celebrating<space/>even more Obdenix!.
        /// </summary>
    public static string ManageEdgeDialog_Wohoo_We_reCelebratingevenMoreObdenix_ => ResourceManager.GetString("ManageEdgeDialog_Wohoo_We_reCelebratingevenMoreObdenix_", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Add custom extension.
        /// </summary>
    public static string ManageExtensionDialog_AddCustomExtension => ResourceManager.GetString("ManageExtensionDialog_AddCustomExtension", resourceCulture)!;

        /// <summary>
        ///   Looks up a localized string similar to Add your first extension.
        /// </summary>
    public static string ManageExtensionDialog_AddFirstExtension => ResourceManager.GetString("ManageExtensionDialog_AddFirstExtension", resourceCulture)!;
}
