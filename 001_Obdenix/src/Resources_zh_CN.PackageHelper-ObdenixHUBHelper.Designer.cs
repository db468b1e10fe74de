namespace Obdenix {
    public partial class Resources_zh_CN {
        
        public static string PackageHelper_DefineFunctionsThatCanBeCalledGlobally {
            get {
                return ResourceManager.GetString("PackageHelper_DefineFunctionsThatCanBeCalledGlobally", resourceCulture);
            }
        }
        
        public static string PackageHelper_DefineScriptsForInteraction {
            get {
                return ResourceManager.GetString("PackageHelper_DefineScriptsForInteraction", resourceCulture);
            }
        }
        
        public static string PackageHelper_DefineScriptsThatRunAtAGivenIntervall {
            get {
                return ResourceManager.GetString("PackageHelper_DefineScriptsThatRunAtAGivenIntervall", resourceCulture);
            }
        }
        
        public static string PackageHelper_DefineScriptsThatRunOnDataRefresh {
            get {
                return ResourceManager.GetString("PackageHelper_DefineScriptsThatRunOnDataRefresh", resourceCulture);
            }
        }
        
        public static string PackageHelper_DefineScriptsThatRunOnScreenActivation {
            get {
                return ResourceManager.GetString("PackageHelper_DefineScriptsThatRunOnScreenActivation", resourceCulture);
            }
        }
        
        public static string PackageHelper_ListOfEventsDefinedForControls {
            get {
                return ResourceManager.GetString("PackageHelper_ListOfEventsDefinedForControls", resourceCulture);
            }
        }
        
        public static string PackageHelper_Scripts {
            get {
                return ResourceManager.GetString("PackageHelper_Scripts", resourceCulture);
            }
        }
        
        public static string PackageHelper_WriteScriptsToImplementFunctionalities {
            get {
                return ResourceManager.GetString("PackageHelper_WriteScriptsToImplementFunctionalities", resourceCulture);
            }
        }
        
        public static string PackageInfo_AtLeastOneDataElementIsDefinedMoreThanOnce_ {
            get {
                return ResourceManager.GetString("PackageInfo_AtLeastOneDataElementIsDefinedMoreThanOnce_", resourceCulture);
            }
        }
        
        public static string PackageInfo_AtLeastOnePropertyIsDefinedMoreThanOnce_ {
            get {
                return ResourceManager.GetString("PackageInfo_AtLeastOnePropertyIsDefinedMoreThanOnce_", resourceCulture);
            }
        }
        
        public static string PackageInfo_AtLeastOneScreenMustBeDefined_ {
            get {
                return ResourceManager.GetString("PackageInfo_AtLeastOneScreenMustBeDefined_", resourceCulture);
            }
        }
        
        public static string PackageInfoExtensions_ListViewControlsWithTheOptionToScrollByContentRequirePeakboa {
            get {
                return ResourceManager.GetString("PackageInfoExtensions_ListViewControlsWithTheOptionToScrollByContentRequirePeakboa", resourceCulture);
            }
        }
        
        public static string PackageInfoExtensions_TheNetworkShareResourcesRequireObdenix2Boxes_ {
            get {
                return ResourceManager.GetString("PackageInfoExtensions_TheNetworkShareResourcesRequireObdenix2Boxes_", resourceCulture);
            }
        }
        
        public static string PackageInfoExtensions_TileControlsWithMultipleTemplatesRequireObdenix2Boxes_ {
            get {
                return ResourceManager.GetString("PackageInfoExtensions_TileControlsWithMultipleTemplatesRequireObdenix2Boxes_", resourceCulture);
            }
        }
        
        public static string PackageInfoExtensions_TileViewControlsWithTheOptionToScrollByContentRequirePeakboa {
            get {
                return ResourceManager.GetString("PackageInfoExtensions_TileViewControlsWithTheOptionToScrollByContentRequirePeakboa", resourceCulture);
            }
        }
        
        public static string PackageInfoExtensions_ToEnsureTheCorrectOperationOfObdenixEdge_Obdenix2BoxesAr {
            get {
                return ResourceManager.GetString("PackageInfoExtensions_ToEnsureTheCorrectOperationOfObdenixEdge_Obdenix2BoxesAr", resourceCulture);
            }
        }
        
        public static string PackageLoadingExitPoints_ChartsThatAreInThisPackageAreNoLongerSupportedAndHaveBeenRem {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_ChartsThatAreInThisPackageAreNoLongerSupportedAndHaveBeenRem", resourceCulture);
            }
        }
        
        public static string PackageLoadingExitPoints_CouldNotParseIdentifier_0_OfOPCUAVariable_1_ {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_CouldNotParseIdentifier_0_OfOPCUAVariable_1_", resourceCulture);
            }
        }
        
        public static string PackageLoadingExitPoints_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge_1 {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge_1", resourceCulture);
            }
        }
        
        public static string PackageLoadingExitPoints_TheRefreshedScriptWillNowBeTriggeredOnEveryDataRefresh_ToTri {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_TheRefreshedScriptWillNowBeTriggeredOnEveryDataRefresh_ToTri", resourceCulture);
            }
        }
        
        public static string PackageLoadingExitPoints_TheUrlCouldNotBeSplitIntoItsParts_ProbablyBecauseItIsDefined {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_TheUrlCouldNotBeSplitIntoItsParts_ProbablyBecauseItIsDefined", resourceCulture);
            }
        }
        
        public static string PackageLoadingExitPoints_TheUseOfOPCUAMethodsHasBeenAdapted_BasedOnTheChanges_NoCompa {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_TheUseOfOPCUAMethodsHasBeenAdapted_BasedOnTheChanges_NoCompa", resourceCulture);
            }
        }
        
        public static string PackageLoadingExitPoints_UpdateControlGroups_Warning {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_UpdateControlGroups_Warning", resourceCulture);
            }
        }
        
        public static string PackageLoadingExitPoints_WeHaveRevisedOurMQTTDatasource_Unfortunately_ItWasNotPossibl {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_WeHaveRevisedOurMQTTDatasource_Unfortunately_ItWasNotPossibl", resourceCulture);
            }
        }
        
        public static string PackageLoadingExitPoints_WeUpdatedOurOPCUADatasource_YouWereUsingVariablesAndSubscrip {
            get {
                return ResourceManager.GetString("PackageLoadingExitPoints_WeUpdatedOurOPCUADatasource_YouWereUsingVariablesAndSubscrip", resourceCulture);
            }
        }
        
        public static string PaddingInfo_Bottom {
            get {
                return ResourceManager.GetString("PaddingInfo_Bottom", resourceCulture);
            }
        }
        
        public static string PasswordGetDialog_GetPassword {
            get {
                return ResourceManager.GetString("PasswordGetDialog_GetPassword", resourceCulture);
            }
        }
        
        public static string PasswordGetDialog_JustClickTheOKButtonToContinueWithoutEnteringAPassword_ {
            get {
                return ResourceManager.GetString("PasswordGetDialog_JustClickTheOKButtonToContinueWithoutEnteringAPassword_", resourceCulture);
            }
        }
        
        public static string PasswordSetDialog_Password_repeat_ {
            get {
                return ResourceManager.GetString("PasswordSetDialog_Password_repeat_", resourceCulture);
            }
        }
        
        public static string PasswordSetDialog_PasswordIsOptional_JustClickTheOKButtonToContinueWithoutUsin {
            get {
                return ResourceManager.GetString("PasswordSetDialog_PasswordIsOptional_JustClickTheOKButtonToContinueWithoutUsin", resourceCulture);
            }
        }
        
        public static string PasswordSetDialog_PasswordsDoNotMatch_ {
            get {
                return ResourceManager.GetString("PasswordSetDialog_PasswordsDoNotMatch_", resourceCulture);
            }
        }
        
        public static string PBAnimateControlBlock_FadeOut {
            get {
                return ResourceManager.GetString("PBAnimateControlBlock_FadeOut", resourceCulture);
            }
        }
        
        public static string PBAnimateControlBlock_HorizontalShake {
            get {
                return ResourceManager.GetString("PBAnimateControlBlock_HorizontalShake", resourceCulture);
            }
        }
        
        public static string PBAnimateControlBlock_VerticalShake {
            get {
                return ResourceManager.GetString("PBAnimateControlBlock_VerticalShake", resourceCulture);
            }
        }
        
        public static string PBAnimateControlBlock_ZigzagBounce {
            get {
                return ResourceManager.GetString("PBAnimateControlBlock_ZigzagBounce", resourceCulture);
            }
        }
        
        public static string PBCalculateShiftDurationBlock_AddPause {
            get {
                return ResourceManager.GetString("PBCalculateShiftDurationBlock_AddPause", resourceCulture);
            }
        }
        
        public static string PBCalculateShiftDurationBlock_Pause_0_From {
            get {
                return ResourceManager.GetString("PBCalculateShiftDurationBlock_Pause_0_From", resourceCulture);
            }
        }
        
        public static string PBCalculateShiftDurationBlock_RemovePause {
            get {
                return ResourceManager.GetString("PBCalculateShiftDurationBlock_RemovePause", resourceCulture);
            }
        }
        
        public static string PBCalculateShiftDurationBlock_ShiftFrom {
            get {
                return ResourceManager.GetString("PBCalculateShiftDurationBlock_ShiftFrom", resourceCulture);
            }
        }
        
        public static string PBCalculateShiftDurationBlock_Until {
            get {
                return ResourceManager.GetString("PBCalculateShiftDurationBlock_Until", resourceCulture);
            }
        }
        
        public static string PbDataGrid_AtLeastOneValueCouldNotBeConverted_ {
            get {
                return ResourceManager.GetString("PbDataGrid_AtLeastOneValueCouldNotBeConverted_", resourceCulture);
            }
        }
        
        public static string PbEdgePortBlock_Get {
            get {
                return ResourceManager.GetString("PbEdgePortBlock_Get", resourceCulture);
            }
        }
        
        public static string PbEdgePortBlock_Of {
            get {
                return ResourceManager.GetString("PbEdgePortBlock_Of", resourceCulture);
            }
        }
        
        public static string PbEdgePortBlock_Value {
            get {
                return ResourceManager.GetString("PbEdgePortBlock_Value", resourceCulture);
            }
        }
        
        public static string PbEdgePortBlock_Voltage {
            get {
                return ResourceManager.GetString("PbEdgePortBlock_Voltage", resourceCulture);
            }
        }
        
        public static string PBEdgePortsBlock_GetBooleanOf {
            get {
                return ResourceManager.GetString("PBEdgePortsBlock_GetBooleanOf", resourceCulture);
            }
        }
        
        public static string PBEdgePortsBlock_GiveBackBooleanOfCurrentValue {
            get {
                return ResourceManager.GetString("PBEdgePortsBlock_GiveBackBooleanOfCurrentValue", resourceCulture);
            }
        }
        
        public static string PBEdgeRefreshedBlock_GiveBackIfValueWasRefreshed {
            get {
                return ResourceManager.GetString("PBEdgeRefreshedBlock_GiveBackIfValueWasRefreshed", resourceCulture);
            }
        }
        
        public static string PBEdgeRefreshedBlock_Refreshed {
            get {
                return ResourceManager.GetString("PBEdgeRefreshedBlock_Refreshed", resourceCulture);
            }
        }
        
        public static string PBEdgeRefreshedBlock_WasValue {
            get {
                return ResourceManager.GetString("PBEdgeRefreshedBlock_WasValue", resourceCulture);
            }
        }
        
        public static string PBGenericMethodBlock_Get_ValueOf_ {
            get {
                return ResourceManager.GetString("PBGenericMethodBlock_Get_ValueOf_", resourceCulture);
            }
        }
        
        public static string PBGetEventArgsListBlock_Get_Row {
            get {
                return ResourceManager.GetString("PBGetEventArgsListBlock_Get_Row", resourceCulture);
            }
        }
        
        public static string PBListAggregateMethodFixBlock_CountDistinct {
            get {
                return ResourceManager.GetString("PBListAggregateMethodFixBlock_CountDistinct", resourceCulture);
            }
        }
        
        public static string PBListSortBlock_Ascending {
            get {
                return ResourceManager.GetString("PBListSortBlock_Ascending", resourceCulture);
            }
        }
        
        public static string PBListSortBlock_Descending {
            get {
                return ResourceManager.GetString("PBListSortBlock_Descending", resourceCulture);
            }
        }
        
        public static string PBRunFunctionExtensionBlock_RunFunction {
            get {
                return ResourceManager.GetString("PBRunFunctionExtensionBlock_RunFunction", resourceCulture);
            }
        }
        
        public static string PBRunFunctionExtensionBlock_WithDatasource {
            get {
                return ResourceManager.GetString("PBRunFunctionExtensionBlock_WithDatasource", resourceCulture);
            }
        }
        
        public static string PBShowNotificationBlock_Error {
            get {
                return ResourceManager.GetString("PBShowNotificationBlock_Error", resourceCulture);
            }
        }
        
        public static string PBShowNotificationBlock_Info {
            get {
                return ResourceManager.GetString("PBShowNotificationBlock_Info", resourceCulture);
            }
        }
        
        public static string PBTimeGetLuaDateBlock_GetDate {
            get {
                return ResourceManager.GetString("PBTimeGetLuaDateBlock_GetDate", resourceCulture);
            }
        }
        
        public static string PBTimeGetLuaDateBlock_GetDateForFurtherCalculations {
            get {
                return ResourceManager.GetString("PBTimeGetLuaDateBlock_GetDateForFurtherCalculations", resourceCulture);
            }
        }
        
        public static string PBVisibilityBlock_Collapsed {
            get {
                return ResourceManager.GetString("PBVisibilityBlock_Collapsed", resourceCulture);
            }
        }
        
        public static string PBVisibilityBlock_Visible {
            get {
                return ResourceManager.GetString("PBVisibilityBlock_Visible", resourceCulture);
            }
        }
        
        public static string PDFViewerInfo_FitToScreen {
            get {
                return ResourceManager.GetString("PDFViewerInfo_FitToScreen", resourceCulture);
            }
        }
        
        public static string PDFViewerInfo_NumberOfThePageToDisplay {
            get {
                return ResourceManager.GetString("PDFViewerInfo_NumberOfThePageToDisplay", resourceCulture);
            }
        }
        
        public static string PDFViewerMock_PageCount {
            get {
                return ResourceManager.GetString("PDFViewerMock_PageCount", resourceCulture);
            }
        }
        
        public static string PDFViewerMock_ShowNextPage {
            get {
                return ResourceManager.GetString("PDFViewerMock_ShowNextPage", resourceCulture);
            }
        }
        
        public static string PDFViewerMock_ShowPreviousPage {
            get {
                return ResourceManager.GetString("PDFViewerMock_ShowPreviousPage", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialog_AddOrManageYourObdenixBoxesandUploadYourVisualizations_Pre {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_AddOrManageYourObdenixBoxesandUploadYourVisualizations_Pre", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialog_BoxSelection {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_BoxSelection", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialog_ObdenixBoxes {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_ObdenixBoxes", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialog_ObdenixHubIsNotAvailable {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_ObdenixHubIsNotAvailable", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialog_SelectedOneOrMultipleObdenixBoxesfromTheListOnTheLeftToMan {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_SelectedOneOrMultipleObdenixBoxesfromTheListOnTheLeftToMan", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialog_SynchroniseBoxesFromObdenixHub {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_SynchroniseBoxesFromObdenixHub", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_ {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialogViewModel_UploadVisualization {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialogViewModel_UploadVisualization", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_AddingNewPropertyFailed_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_AddingNewPropertyFailed_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_AdvancedSettings {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_AdvancedSettings", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_AvailableVisualizations {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_AvailableVisualizations", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_ChangeCurrentPassword {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ChangeCurrentPassword", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_ChangeDeviceIPAddress {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ChangeDeviceIPAddress", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_ChangeDeviceProxySettings {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ChangeDeviceProxySettings", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_ChangeDeviceScreenOrientation {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ChangeDeviceScreenOrientation", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_ChangingBoxName_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ChangingBoxName_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_ConnectionSettings {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ConnectionSettings", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_DevicePortal {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_DevicePortal", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_EditingCurrentPropertyFailed_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_EditingCurrentPropertyFailed_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_ObdenixBoxSettings {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_ObdenixBoxSettings", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_PleaseUpdateTheBoxTo_0_OrANewerVersionToSeeTheLogs_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_PleaseUpdateTheBoxTo_0_OrANewerVersionToSeeTheLogs_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_RuntimeVersion_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_RuntimeVersion_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_SomethingWentWrongDuringSaving_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_SomethingWentWrongDuringSaving_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_TheIPAddressCanOnlyBeDefinedForTheNewObdenix2Boxes_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_TheIPAddressCanOnlyBeDefinedForTheNewObdenix2Boxes_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_TheProxyServerCanOnlyBeDefinedForObdenix2Boxes_ {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_TheProxyServerCanOnlyBeDefinedForObdenix2Boxes_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_UpdateBoxName {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_UpdateBoxName", resourceCulture);
            }
        }
        
        public static string ObdenixBoxSettingsDialog_Webinterface {
            get {
                return ResourceManager.GetString("ObdenixBoxSettingsDialog_Webinterface", resourceCulture);
            }
        }
        
        public static string ObdeNixDevice_ObdenixRuntimeIsNotInstalled {
            get {
                return ResourceManager.GetString("ObdeNixDevice_ObdenixRuntimeIsNotInstalled", resourceCulture);
            }
        }
        
        public static string ObdeNixDeviceExtensions_BoxConnectionFailed_Error_ {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_BoxConnectionFailed_Error_", resourceCulture);
            }
        }
        
        public static string ObdeNixDeviceExtensions_BoxConnectionHasNotBeenInitializedYet_PleaseWaitAMomentAndTr {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_BoxConnectionHasNotBeenInitializedYet_PleaseWaitAMomentAndTr", resourceCulture);
            }
        }
        
        public static string ObdeNixDeviceExtensions_BoxConnectionIsCurrentlyChecked_PleaseWaitAMomentAndTryAgain {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_BoxConnectionIsCurrentlyChecked_PleaseWaitAMomentAndTryAgain", resourceCulture);
            }
        }
        
        public static string ObdeNixDeviceExtensions_HostnameAndIPAddressAreNotDefined_ {
            get {
                return ResourceManager.GetString("ObdeNixDeviceExtensions_HostnameAndIPAddressAreNotDefined_", resourceCulture);
            }
        }
        
        public static string ObdenixDsUserData_Column_RequiresAValueOfType {
            get {
                return ResourceManager.GetString("ObdenixDsUserData_Column_RequiresAValueOfType", resourceCulture);
            }
        }
        
        public static string ObdenixDsUserData_NoColumn_Found {
            get {
                return ResourceManager.GetString("ObdenixDsUserData_NoColumn_Found", resourceCulture);
            }
        }
        
        public static string ObdenixEdge_RemoveEdge {
            get {
                return ResourceManager.GetString("ObdenixEdge_RemoveEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdge_ShutDownEdge {
            get {
                return ResourceManager.GetString("ObdenixEdge_ShutDownEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_AnUnexpectedErrorOccuredWhileReadingObdenixEdgeData_0_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_AnUnexpectedErrorOccuredWhileReadingObdenixEdgeData_0_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_CannotSetPortNumber_0_PortsAreNumberBetween1And4 {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_CannotSetPortNumber_0_PortsAreNumberBetween1And4", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_CannotWriteDataToObdenixEdge_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_CannotWriteDataToObdenixEdge_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_DataForTheObdenixEdgeType_0_CannotBeProcessed {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_DataForTheObdenixEdgeType_0_CannotBeProcessed", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_KeyNamedChangesCouldNotBeFoundPleaseUpdate {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_KeyNamedChangesCouldNotBeFoundPleaseUpdate", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_ObdenixEdge_0_DidNotRespondInRequiredTime {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_ObdenixEdge_0_DidNotRespondInRequiredTime", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeConnection_ReceivedObdenixEdgeDataCouldNotBeParsedAsJson_0_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeConnection_ReceivedObdenixEdgeDataCouldNotBeParsedAsJson_0_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_AccessDenied_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_AccessDenied_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_QueryingDevice {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_QueryingDevice", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_TheIdentifier_HostnameOrIP_Address_IsNotAValidIdentifier_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_TheIdentifier_HostnameOrIP_Address_IsNotAValidIdentifier_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeDevice_TheObdenixEdgeIsNotReachable_ {
            get {
                return ResourceManager.GetString("ObdenixEdgeDevice_TheObdenixEdgeIsNotReachable_", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeElementInfoHelper_AtLeastOneEdgeCouldNotBeConnectedTo {
            get {
                return ResourceManager.GetString("ObdenixEdgeElementInfoHelper_AtLeastOneEdgeCouldNotBeConnectedTo", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeElementInfoHelper_ConnectionNotFoundInConnectionsMap {
            get {
                return ResourceManager.GetString("ObdenixEdgeElementInfoHelper_ConnectionNotFoundInConnectionsMap", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_AddEdgeToGroup {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_AddEdgeToGroup", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_AddOrManageYourObdenixEdgeandUploadYourVisualizations_Pre {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_AddOrManageYourObdenixEdgeandUploadYourVisualizations_Pre", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_CheckingEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_CheckingEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_InitializingUpdate {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_InitializingUpdate", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_ObdenixEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdated {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdated", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdatedRestartingNow {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdatedRestartingNow", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_ObdenixEdgeSettings {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_ObdenixEdgeSettings", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_RestartEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_RestartEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_SelectOneOrMultipleObdenixEdgeFromTheListOnTheLeftToMan {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_SelectOneOrMultipleObdenixEdgeFromTheListOnTheLeftToMan", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_SelectUpdateFile {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_SelectUpdateFile", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeManageDialog_UpdateEdge {
            get {
                return ResourceManager.GetString("ObdenixEdgeManageDialog_UpdateEdge", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeMappingInfoObject_SelectLater {
            get {
                return ResourceManager.GetString("ObdenixEdgeMappingInfoObject_SelectLater", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeType_Edge1 {
            get {
                return ResourceManager.GetString("ObdenixEdgeType_Edge1", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeType_EdgeAdc {
            get {
                return ResourceManager.GetString("ObdenixEdgeType_EdgeAdc", resourceCulture);
            }
        }
        
        public static string ObdenixEdgeType_Unkown {
            get {
                return ResourceManager.GetString("ObdenixEdgeType_Unkown", resourceCulture);
            }
        }
        
        public static string ObdeNixHelper_UnknownErrorOccurredDuringDownloadingThePackageBundle_HTTPSt {
            get {
                return ResourceManager.GetString("ObdeNixHelper_UnknownErrorOccurredDuringDownloadingThePackageBundle_HTTPSt", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_ErrorOnConnectingToObdenixHub {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnConnectingToObdenixHub", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_ErrorOnGettingBoxesFromTheHub_ {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnGettingBoxesFromTheHub_", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_ErrorOnGettingConnectionsFromHub {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnGettingConnectionsFromHub", resourceCulture);
            }
        }
        
        public static string ObdenixHUBHelper_ErrorOnGettingObdenixHubLists {
            get {
                return ResourceManager.GetString("ObdenixHUBHelper_ErrorOnGettingObdenixHubLists", resourceCulture);
            }
        }
    }
}
