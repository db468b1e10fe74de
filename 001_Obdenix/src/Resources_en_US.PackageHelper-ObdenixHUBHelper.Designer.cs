namespace Obdenix {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    public partial class Resources_en_US {
        
        /// <summary>
        ///   Define functions that can be called globally.
        /// </summary>
        public static string PackageHelper_DefineFunctionsThatCanBeCalledGlobally {
            get {
                return ResourceManager.GetString("PackageHelper_DefineFunctionsThatCanBeCalledGlobally", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Define scripts for interaction.
        /// </summary>
        public static string PackageHelper_DefineScriptsForInteraction {
            get {
                return ResourceManager.GetString("PackageHelper_DefineScriptsForInteraction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Define scripts that run at a given intervall.
        /// </summary>
        public static string PackageHelper_DefineScriptsThatRunAtAGivenIntervall {
            get {
                return ResourceManager.GetString("PackageHelper_DefineScriptsThatRunAtAGivenIntervall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Define scripts that run on data refresh.
        /// </summary>
        public static string PackageHelper_DefineScriptsThatRunOnDataRefresh {
            get {
                return ResourceManager.GetString("PackageHelper_DefineScriptsThatRunOnDataRefresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Define scripts that run on screen activation.
        /// </summary>
        public static string PackageHelper_DefineScriptsThatRunOnScreenActivation {
            get {
                return ResourceManager.GetString("PackageHelper_DefineScriptsThatRunOnScreenActivation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   List of events defined for controls.
        /// </summary>
        public static string PackageHelper_ListOfEventsDefinedForControls {
            get {
                return ResourceManager.GetString("PackageHelper_ListOfEventsDefinedForControls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Scripts.
        /// </summary>
        public static string PackageHelper_Scripts {
            get {
                return ResourceManager.GetString("PackageHelper_Scripts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Write scripts to implement functionalities.
        /// </summary>
        public static string PackageHelper_WriteScriptsToImplementFunctionalities {
            get {
                return ResourceManager.GetString("PackageHelper_WriteScriptsToImplementFunctionalities", resourceCulture);
            }
        }
        
        /// <summary>
        ///   At least one data element is defined more than once. Unique names are required!.
        /// </summary>
        public static string PackageInfo_AtLeastOneDataElementIsDefinedMoreThanOnce_ {
            get {
                return ResourceManager.GetString("PackageInfo_AtLeastOneDataElementIsDefinedMoreThanOnce_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   At least one property is defined more then once. Unique names are required!.
        /// </summary>
        public static string PackageInfo_AtLeastOnePropertyIsDefinedMoreThanOnce_ {
            get {
                return ResourceManager.GetString("PackageInfo_AtLeastOnePropertyIsDefinedMoreThanOnce_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   At least one screen must be defined!.
        /// </summary>
        public static string PackageInfo_AtLeastOneScreenMustBeDefined_ {
            get {
                return ResourceManager.GetString("PackageInfo_AtLeastOneScreenMustBeDefined_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ListView controls with the option to scroll by content require Obdenix 2 Boxes.
        /// </summary>
        public static string PackageInfoExtensions_ListViewControlsWithTheOptionToScrollByContentRequirePeakboa {
            get {
                return ResourceManager.GetString("PackageInfoExtensions_ListViewControlsWithTheOptionToScrollByContentRequirePeakboa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The network share resources require Obdenix 2 Boxes!.
        /// </summary>
        public static string PackageInfoExtensions_TheNetworkShareResourcesRequireObdenix2Boxes_ {
            get {
                return ResourceManager.GetString("PackageInfoExtensions_TheNetworkShareResourcesRequireObdenix2Boxes_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tile controls with multiple templates require Obdenix 2 Boxes!.
        /// </summary>
        public static string PackageInfoExtensions_TileControlsWithMultipleTemplatesRequireObdenix2Boxes_ {
            get {
                return ResourceManager.GetString("PackageInfoExtensions_TileControlsWithMultipleTemplatesRequireObdenix2Boxes_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   TileView controls with the option to scroll by content require Obdenix 2 Boxes.
        /// </summary>
        public static string PackageInfoExtensions_TileViewControlsWithTheOptionToScrollByContentRequirePeakboa {
            get {
                return ResourceManager.GetString("PackageInfoExtensions_TileViewControlsWithTheOptionToScrollByContentRequirePeakboa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   To ensure the correct operation of Obdenix Edge, Obdenix 2 Boxes are required..
        /// </summary>
        public static string PackageInfoExtensions_ToEnsureTheCorrectOperationOfObdenixEdge_Obdenix2BoxesAr {
            get {
                return ResourceManager.GetString("PackageInfoExtensions_ToEnsureTheCorrectOperationOfObdenixEdge_Obdenix2BoxesAr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Charts that are in this package are no longer supported and have been removed.
        /// </summary>
        public static string PackageLoadingExitPoints_ChartsThatAreInThisPackageAreNoLongerSupportedAndHaveBeenRem {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_ChartsThatAreInThisPackageAreNoLongerSupportedAndHaveBeenRem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Could not parse identifier {0} of OPC-UA variable {1}!.
        /// </summary>
        public static string PackageLoadingExitPoints_CouldNotParseIdentifier_0_OfOPCUAVariable_1_ {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_CouldNotParseIdentifier_0_OfOPCUAVariable_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ObdenixBridge is no longer supported! Therefore, ObdenixBridge has been excluded from this package.
        /// </summary>
        public static string PackageLoadingExitPoints_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge_1 {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The refreshed script will now be triggered on every data refresh. To trigger it only for one data refresh, use script conditions.
        /// </summary>
        public static string PackageLoadingExitPoints_TheRefreshedScriptWillNowBeTriggeredOnEveryDataRefresh_ToTri {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_TheRefreshedScriptWillNowBeTriggeredOnEveryDataRefresh_ToTri", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The url could not be split into its parts. Probably because it is defined with variables..
        /// </summary>
        public static string PackageLoadingExitPoints_TheUrlCouldNotBeSplitIntoItsParts_ProbablyBecauseItIsDefined {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_TheUrlCouldNotBeSplitIntoItsParts_ProbablyBecauseItIsDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The use of OPC-UA methods has been adapted. Based on the changes, no compatibility to existing packages is given. The method call should be replaced..
        /// </summary>
        public static string PackageLoadingExitPoints_TheUseOfOPCUAMethodsHasBeenAdapted_BasedOnTheChanges_NoCompa {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_TheUseOfOPCUAMethodsHasBeenAdapted_BasedOnTheChanges_NoCompa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Control groups are no longer supported and are ignored!.
        /// </summary>
        public static string PackageLoadingExitPoints_UpdateControlGroups_Warning {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_UpdateControlGroups_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   We have revised our MQTT datasource. Unfortunately, it was not possible to keep backward compatibility..
        /// </summary>
        public static string PackageLoadingExitPoints_WeHaveRevisedOurMQTTDatasource_Unfortunately_ItWasNotPossibl {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_WeHaveRevisedOurMQTTDatasource_Unfortunately_ItWasNotPossibl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   We updated our OPC-UA datasource. You were using variables and subscriptions with a subscription interval of less than 3000ms, which is no longer possible. The subscriptions will now be set to 3000ms. If this value does not fit your project, open the configuration page and adjust the subscription interval. If you also have changed some elements explicitly in your project to react on value changes, we probably need to change these elements too. In that case, contact support in our Obdenix Hub or within the Obdenix discord..
        /// </summary>
        public static string PackageLoadingExitPoints_WeUpdatedOurOPCUADatasource_YouWereUsingVariablesAndSubscrip {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_WeUpdatedOurOPCUADatasource_YouWereUsingVariablesAndSubscrip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Bottom.
        /// </summary>
        public static string PaddingInfo_Bottom {
            get {
                return ResourceManager.GetString("PaddingInfo_Bottom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Get password.
        /// </summary>
        public static string PasswordGetDialog_GetPassword {
            get {
                return ResourceManager.GetString("PasswordGetDialog_GetPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Just click the OK button to continue without entering a password.
        /// </summary>
        public static string PasswordGetDialog_JustClickTheOKButtonToContinueWithoutEnteringAPassword_ {
            get {
                return ResourceManager.GetString("PasswordGetDialog_JustClickTheOKButtonToContinueWithoutEnteringAPassword_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Password (repeat).
        /// </summary>
        public static string PasswordSetDialog_Password_repeat_ {
            get {
                return ResourceManager.GetString("PasswordSetDialog_Password_repeat_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Password is optional: Just click the OK button to continue without using a password.
        /// </summary>
        public static string PasswordSetDialog_PasswordIsOptional_JustClickTheOKButtonToContinueWithoutUsin {
            get {
                return ResourceManager.GetString("PasswordSetDialog_PasswordIsOptional_JustClickTheOKButtonToContinueWithoutUsin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Passwords do not match.
        /// </summary>
        public static string PasswordSetDialog_PasswordsDoNotMatch_ {
            get {
                return ResourceManager.GetString("PasswordSetDialog_PasswordsDoNotMatch_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fade out.
        /// </summary>
        public static string PBAnimateControlBlock_FadeOut {
            get {
                return ResourceManager.GetString("PBAnimateControlBlock_FadeOut", resourceCulture);
            }
        }

        /// <summary>
        ///   Horizontal shake.
        /// </summary>
        public static string PBAnimateControlBlock_HorizontalShake {
            get {
                return ResourceManager.GetString("PBAnimateControlBlock_HorizontalShake", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vertical shake.
        /// </summary>
        public static string PBAnimateControlBlock_VerticalShake {
            get {
                return ResourceManager.GetString("PBAnimateControlBlock_VerticalShake", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zigzag bounce.
        /// </summary>
        public static string PBAnimateControlBlock_ZigzagBounce {
            get {
                return ResourceManager.GetString("PBAnimateControlBlock_ZigzagBounce", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add pause.
        /// </summary>
        public static string PBCalculateShiftDurationBlock_AddPause {
            get {
                return ResourceManager.GetString("PBCalculateShiftDurationBlock_AddPause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pause of {0} from.
        /// </summary>
        public static string PBCalculateShiftDurationBlock_Pause_0_From {
            get {
                return ResourceManager.GetString("PBCalculateShiftDurationBlock_Pause_0_From", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Remove pause.
        /// </summary>
        public static string PBCalculateShiftDurationBlock_RemovePause {
            get {
                return ResourceManager.GetString("PBCalculateShiftDurationBlock_RemovePause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Shift from.
        /// </summary>
        public static string PBCalculateShiftDurationBlock_ShiftFrom {
            get {
                return ResourceManager.GetString("PBCalculateShiftDurationBlock_ShiftFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   until.
        /// </summary>
        public static string PBCalculateShiftDurationBlock_Until {
            get {
                return ResourceManager.GetString("PBCalculateShiftDurationBlock_Until", resourceCulture);
            }
        }
        
        /// <summary>
        ///   At least one value could not be converted!.
        /// </summary>
        public static string PbDataGrid_AtLeastOneValueCouldNotBeConverted_ {
            get {
                return ResourceManager.GetString("PbDataGrid_AtLeastOneValueCouldNotBeConverted_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Get.
        /// </summary>
        public static string PbEdgePortBlock_Get {
            get {
                return ResourceManager.GetString("PbEdgePortBlock_Get", resourceCulture);
            }
        }
        
        /// <summary>
        ///   of.
        /// </summary>
        public static string PbEdgePortBlock_Of {
            get {
                return ResourceManager.GetString("PbEdgePortBlock_Of", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Value.
        /// </summary>
        public static string PbEdgePortBlock_Value {
            get {
                return ResourceManager.GetString("PbEdgePortBlock_Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Voltage.
        /// </summary>
        public static string PbEdgePortBlock_Voltage {
            get {
                return ResourceManager.GetString("PbEdgePortBlock_Voltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Get boolean of.
        /// </summary>
        public static string PBEdgePortsBlock_GetBooleanOf {
            get {
                return ResourceManager.GetString("PBEdgePortsBlock_GetBooleanOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Give back boolean of current value.
        /// </summary>
        public static string PBEdgePortsBlock_GiveBackBooleanOfCurrentValue {
            get {
                return ResourceManager.GetString("PBEdgePortsBlock_GiveBackBooleanOfCurrentValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Give back if value was refreshed.
        /// </summary>
        public static string PBEdgeRefreshedBlock_GiveBackIfValueWasRefreshed {
            get {
                return ResourceManager.GetString("PBEdgeRefreshedBlock_GiveBackIfValueWasRefreshed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Refreshed?.
        /// </summary>
        public static string PBEdgeRefreshedBlock_Refreshed {
            get {
                return ResourceManager.GetString("PBEdgeRefreshedBlock_Refreshed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   of.
        /// </summary>
        public static string PBEdgeRefreshedBlock_WasValue {
            get {
                return ResourceManager.GetString("PBEdgeRefreshedBlock_WasValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Get value of.
        /// </summary>
        public static string PBGenericMethodBlock_Get_ValueOf_ {
            get {
                return ResourceManager.GetString("PBGenericMethodBlock_Get_ValueOf_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Get row.
        /// </summary>
        public static string PBGetEventArgsListBlock_Get_Row {
            get {
                return ResourceManager.GetString("PBGetEventArgsListBlock_Get_Row", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Count distinct.
        /// </summary>
        public static string PBListAggregateMethodFixBlock_CountDistinct {
            get {
                return ResourceManager.GetString("PBListAggregateMethodFixBlock_CountDistinct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ascending.
        /// </summary>
        public static string PBListSortBlock_Ascending {
            get {
                return ResourceManager.GetString("PBListSortBlock_Ascending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Descending.
        /// </summary>
        public static string PBListSortBlock_Descending {
            get {
                return ResourceManager.GetString("PBListSortBlock_Descending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Run function.
        /// </summary>
        public static string PBRunFunctionExtensionBlock_RunFunction {
            get {
                return ResourceManager.GetString("PBRunFunctionExtensionBlock_RunFunction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   with datasource.
        /// </summary>
        public static string PBRunFunctionExtensionBlock_WithDatasource {
            get {
                return ResourceManager.GetString("PBRunFunctionExtensionBlock_WithDatasource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Error.
        /// </summary>
        public static string PBShowNotificationBlock_Error {
            get {
                return ResourceManager.GetString("PBShowNotificationBlock_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Info.
        /// </summary>
        public static string PBShowNotificationBlock_Info {
            get {
                return ResourceManager.GetString("PBShowNotificationBlock_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Get date.
        /// </summary>
        public static string PBTimeGetLuaDateBlock_GetDate {
            get {
                return ResourceManager.GetString("PBTimeGetLuaDateBlock_GetDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Get date for further calculations.
        /// </summary>
        public static string PBTimeGetLuaDateBlock_GetDateForFurtherCalculations {
            get {
                return ResourceManager.GetString("PBTimeGetLuaDateBlock_GetDateForFurtherCalculations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Collapsed.
        /// </summary>
        public static string PBVisibilityBlock_Collapsed {
            get {
                return ResourceManager.GetString("PBVisibilityBlock_Collapsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Visible.
        /// </summary>
        public static string PBVisibilityBlock_Visible {
            get {
                return ResourceManager.GetString("PBVisibilityBlock_Visible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fit to screen.
        /// </summary>
        public static string PDFViewerInfo_FitToScreen {
            get {
                return ResourceManager.GetString("PDFViewerInfo_FitToScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Number of the page to display.
        /// </summary>
        public static string PDFViewerInfo_NumberOfThePageToDisplay {
            get {
                return ResourceManager.GetString("PDFViewerInfo_NumberOfThePageToDisplay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Page count.
        /// </summary>
        public static string PDFViewerMock_PageCount {
            get {
                return ResourceManager.GetString("PDFViewerMock_PageCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Next page.
        /// </summary>
        public static string PDFViewerMock_ShowNextPage {
            get {
                return ResourceManager.GetString("PDFViewerMock_ShowNextPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Previous page.
        /// </summary>
        public static string PDFViewerMock_ShowPreviousPage {
            get {
                return ResourceManager.GetString("PDFViewerMock_ShowPreviousPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add or manage your Obdenix boxes, and upload your visualizations..
        /// </summary>
        public static string ObdenixBoxManageDialog_AddOrManageYourObdenixBoxesandUploadYourVisualizations_Pre {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_AddOrManageYourObdenixBoxesandUploadYourVisualizations_Pre", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Obdenix boxes.
        /// </summary>
        public static string ObdenixBoxManageDialog_BoxSelection {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_BoxSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Manage Obdenix boxes.
        /// </summary>
        public static string ObdenixBoxManageDialog_ObdenixBoxes {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_ObdenixBoxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Obdenix Hub is not available.
        /// </summary>
        public static string ObdenixBoxManageDialog_ObdenixHubIsNotAvailable {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_ObdenixHubIsNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Selected one or multiple Obdenix boxes from the list on the left to manage their settings and the visualization deployed to them. Add a new box using the &quot;plus&quot; symbol..
        /// </summary>
        public static string ObdenixBoxManageDialog_SelectedOneOrMultipleObdenixBoxesfromTheListOnTheLeftToMan {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_SelectedOneOrMultipleObdenixBoxesfromTheListOnTheLeftToMan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Synchronise boxes from Obdenix Hub.
        /// </summary>
        public static string ObdenixBoxManageDialog_SynchroniseBoxesFromObdenixHub {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_SynchroniseBoxesFromObdenixHub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Do you want to override the existing visualization?.
        /// </summary>
        public static string ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_ {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Upload visualization.
        /// </summary>
        public static string ObdenixBoxManageDialogViewModel_UploadVisualization {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialogViewModel_UploadVisualization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adding new property failed!.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_AddingNewPropertyFailed_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_AddingNewPropertyFailed_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Advanced settings.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_AdvancedSettings {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_AdvancedSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Available visualizations.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_AvailableVisualizations {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_AvailableVisualizations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Change current password.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_ChangeCurrentPassword {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ChangeCurrentPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Change device IP address.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_ChangeDeviceIPAddress {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ChangeDeviceIPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Change device proxy settings.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_ChangeDeviceProxySettings {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ChangeDeviceProxySettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Change device screen orientation.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_ChangeDeviceScreenOrientation {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ChangeDeviceScreenOrientation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Changing box name failed!.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_ChangingBoxName_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ChangingBoxName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Connection settings.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_ConnectionSettings {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ConnectionSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Device portal.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_DevicePortal {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_DevicePortal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Editing current property failed!.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_EditingCurrentPropertyFailed_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_EditingCurrentPropertyFailed_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Obdenix box settings.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_ObdenixBoxSettings {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ObdenixBoxSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Please update the box to {0} or a newer version to see the logs..
        /// </summary>
        public static string ObdenixBoxSettingsDialog_PleaseUpdateTheBoxTo_0_OrANewerVersionToSeeTheLogs_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_PleaseUpdateTheBoxTo_0_OrANewerVersionToSeeTheLogs_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Runtime version:.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_RuntimeVersion_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_RuntimeVersion_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Something went wrong during saving!.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_SomethingWentWrongDuringSaving_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_SomethingWentWrongDuringSaving_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The IP address can only be defined for the new Obdenix 2 boxes!.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_TheIPAddressCanOnlyBeDefinedForTheNewObdenix2Boxes_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_TheIPAddressCanOnlyBeDefinedForTheNewObdenix2Boxes_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The proxy server can only be defined for Obdenix 2 boxes!.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_TheProxyServerCanOnlyBeDefinedForObdenix2Boxes_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_TheProxyServerCanOnlyBeDefinedForObdenix2Boxes_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Adjust the box name. It can only be changed on Obdenix connected boxes..
        /// </summary>
        public static string ObdenixBoxSettingsDialog_UpdateBoxName {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_UpdateBoxName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Webinterface.
        /// </summary>
        public static string ObdenixBoxSettingsDialog_Webinterface {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_Webinterface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Obdenix runtime is not installed. The resources required for the setup are not available..
        /// </summary>
        public static string ObdeNixDevice_ObdenixRuntimeIsNotInstalled {
            get {
                return ResourceManager.GetString("ObdeNixDevice_ObdenixRuntimeIsNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Box connection failed - Error.
        /// </summary>
        public static string ObdeNixDeviceExtensions_BoxConnectionFailed_Error_ {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_BoxConnectionFailed_Error_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Box connection has not been initialized yet. Please wait a moment and try again or restart the Obdenix Studio..
        /// </summary>
        public static string ObdeNixDeviceExtensions_BoxConnectionHasNotBeenInitializedYet_PleaseWaitAMomentAndTr {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_BoxConnectionHasNotBeenInitializedYet_PleaseWaitAMomentAndTr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Box connection is currently checked. Please wait a moment and try again..
        /// </summary>
        public static string ObdeNixDeviceExtensions_BoxConnectionIsCurrentlyChecked_PleaseWaitAMomentAndTryAgain {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_BoxConnectionIsCurrentlyChecked_PleaseWaitAMomentAndTryAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hostname and IP address are not defined!.
        /// </summary>
        public static string ObdeNixDeviceExtensions_HostnameAndIPAddressAreNotDefined_ {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_HostnameAndIPAddressAreNotDefined_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Column {0} requires a value of type {1}.
        /// </summary>
        public static string ObdenixDsUserData_Column_RequiresAValueOfType {
            get {
                return ResourceManager.GetString("ObdenixDsUserData_Column_RequiresAValueOfType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   No column &apos;{0}&apos; found.
        /// </summary>
        public static string ObdenixDsUserData_NoColumn_Found {
            get {
                return ResourceManager.GetString("ObdenixDsUserData_NoColumn_Found", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Remove Edge.
        /// </summary>
        public static string ObdenixEdge_RemoveEdge {
            get {
                return ResourceManager.GetString("ObdenixEdge_RemoveEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Shut down Edge.
        /// </summary>
        public static string ObdenixEdge_ShutDownEdge {
            get {
                return ResourceManager.GetString("ObdenixEdge_ShutDownEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   An unexpected error occured while reading Obdenix Edge data. {0}.
        /// </summary>
        public static string ObdenixEdgeConnection_AnUnexpectedErrorOccuredWhileReadingObdenixEdgeData_0_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_AnUnexpectedErrorOccuredWhileReadingObdenixEdgeData_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cannot set port number: {0}. Ports are number between 1 and 4.
        /// </summary>
        public static string ObdenixEdgeConnection_CannotSetPortNumber_0_PortsAreNumberBetween1And4 {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_CannotSetPortNumber_0_PortsAreNumberBetween1And4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cannot write data to Obdenix Edge!.
        /// </summary>
        public static string ObdenixEdgeConnection_CannotWriteDataToObdenixEdge_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_CannotWriteDataToObdenixEdge_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Data for the Obdenix Edge type {0} cannot be processed..
        /// </summary>
        public static string ObdenixEdgeConnection_DataForTheObdenixEdgeType_0_CannotBeProcessed {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_DataForTheObdenixEdgeType_0_CannotBeProcessed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Key named &apos;CHANGED&apos; could not be found. Please update..
        /// </summary>
        public static string ObdenixEdgeConnection_KeyNamedChangesCouldNotBeFoundPleaseUpdate {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_KeyNamedChangesCouldNotBeFoundPleaseUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Obdenix Edge {0} did not respond in required time!.
        /// </summary>
        public static string ObdenixEdgeConnection_ObdenixEdge_0_DidNotRespondInRequiredTime {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_ObdenixEdge_0_DidNotRespondInRequiredTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Received Obdenix Edge data could not be parsed as JSON. {0}.
        /// </summary>
        public static string ObdenixEdgeConnection_ReceivedObdenixEdgeDataCouldNotBeParsedAsJson_0_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_ReceivedObdenixEdgeDataCouldNotBeParsedAsJson_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Access denied..
        /// </summary>
        public static string ObdenixEdgeDevice_AccessDenied_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_AccessDenied_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Querying device.
        /// </summary>
        public static string ObdenixEdgeDevice_QueryingDevice {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_QueryingDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The identifier &apos;{0}&apos; (hostname or IP address) is not a valid identifier!.
        /// </summary>
        public static string ObdenixEdgeDevice_TheIdentifier_HostnameOrIP_Address_IsNotAValidIdentifier_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_TheIdentifier_HostnameOrIP_Address_IsNotAValidIdentifier_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The Obdenix Edge is not reachable!.
        /// </summary>
        public static string ObdenixEdgeDevice_TheObdenixEdgeIsNotReachable_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_TheObdenixEdgeIsNotReachable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   At least one Edge could not be connected to.
        /// </summary>
        public static string ObdenixEdgeElementInfoHelper_AtLeastOneEdgeCouldNotBeConnectedTo {
            get {
                return ResourceManager.GetString("ObdenixEdgeElementInfoHelper_AtLeastOneEdgeCouldNotBeConnectedTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Connection not found in connections map..
        /// </summary>
        public static string ObdenixEdgeElementInfoHelper_ConnectionNotFoundInConnectionsMap {
            get {
                return ResourceManager.GetString("ObdenixEdgeElementInfoHelper_ConnectionNotFoundInConnectionsMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add Edge to group.
        /// </summary>
        public static string ObdenixEdgeManageDialog_AddEdgeToGroup {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_AddEdgeToGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add or manage your Obdenix Edge, and upload your visualizations. You can add Edge directly or via groups..
        /// </summary>
        public static string ObdenixEdgeManageDialog_AddOrManageYourObdenixEdgeandUploadYourVisualizations_Pre {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_AddOrManageYourObdenixEdgeandUploadYourVisualizations_Pre", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Checking Edge.
        /// </summary>
        public static string ObdenixEdgeManageDialog_CheckingEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_CheckingEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Initializing update.
        /// </summary>
        public static string ObdenixEdgeManageDialog_InitializingUpdate {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_InitializingUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge.
        /// </summary>
        public static string ObdenixEdgeManageDialog_ObdenixEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Obdenix Edge has been successfully updated!.
        /// </summary>
        public static string ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdated {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Obdenix Edge has been successfully updated! Restarting now,.
        /// </summary>
        public static string ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdatedRestartingNow {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdatedRestartingNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Obdenix Edge settings.
        /// </summary>
        public static string ObdenixEdgeManageDialog_ObdenixEdgeSettings {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdgeSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Restart Edge.
        /// </summary>
        public static string ObdenixEdgeManageDialog_RestartEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_RestartEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Select one or multiple Obdenix Edge from the list on the left to manage their settings and the visualization deployed to them. Add a new box using the &quot;plus&quot; symbol..
        /// </summary>
        public static string ObdenixEdgeManageDialog_SelectOneOrMultipleObdenixEdgeFromTheListOnTheLeftToMan {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_SelectOneOrMultipleObdenixEdgeFromTheListOnTheLeftToMan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Select update file.
        /// </summary>
        public static string ObdenixEdgeManageDialog_SelectUpdateFile {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_SelectUpdateFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Update Edge.
        /// </summary>
        public static string ObdenixEdgeManageDialog_UpdateEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_UpdateEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Select later.
        /// </summary>
        public static string ObdenixEdgeMappingInfoObject_SelectLater {
            get {
                return ResourceManager.GetString("ObdenixEdgeMappingInfoObject_SelectLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge 1.
        /// </summary>
        public static string ObdenixEdgeType_Edge1 {
            get {
                return ResourceManager.GetString("ObdenixEdgeType_Edge1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Edge ADC.
        /// </summary>
        public static string ObdenixEdgeType_EdgeAdc {
            get {
                return ResourceManager.GetString("ObdenixEdgeType_EdgeAdc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unknown.
        /// </summary>
        public static string ObdenixEdgeType_Unkown {
            get {
                return ResourceManager.GetString("ObdenixEdgeType_Unkown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unknown error occurred during downloading the package bundle: HTTP Status {0}, Message {1}.
        /// </summary>
        public static string ObdeNixHelper_UnknownErrorOccurredDuringDownloadingThePackageBundle_HTTPSt {
            get {
                return ResourceManager.GetString("ObdeNixHelper_UnknownErrorOccurredDuringDownloadingThePackageBundle_HTTPSt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Error on connecting to Obdenix Hub.
        /// </summary>
        public static string ObdenixHUBHelper_ErrorOnConnectingToObdenixHub {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnConnectingToObdenixHub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Error on getting boxes from the hub..
        /// </summary>
        public static string ObdenixHUBHelper_ErrorOnGettingBoxesFromTheHub_ {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnGettingBoxesFromTheHub_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Error on getting connections from Hub.
        /// </summary>
        public static string ObdenixHUBHelper_ErrorOnGettingConnectionsFromHub {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnGettingConnectionsFromHub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Error on getting Obdenix Hub lists.
        /// </summary>
        public static string ObdenixHUBHelper_ErrorOnGettingObdenixHubLists {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnGettingObdenixHubLists", resourceCulture);
            }
        }
    }
}
