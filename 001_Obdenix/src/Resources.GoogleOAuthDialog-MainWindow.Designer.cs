namespace Obdenix {
    public partial class Resources {
        
        public static string GoogleOAuthDialog_GoogleAuthentication {
            get {
                return ResourceManager.GetString("GoogleOAuthDialog_GoogleAuthentication", resourceCulture);
            }
        }
        
        public static string GoogleOAuthDialog_PleaseFollowTheInstructionsInTheBrowserForGoogleAuthenticati {
            get {
                return ResourceManager.GetString("GoogleOAuthDialog_PleaseFollowTheInstructionsInTheBrowserForGoogleAuthenticati", resourceCulture);
            }
        }
        
        public static string Grid_ClickHereToAddANewRow {
            get {
                return ResourceManager.GetString("Grid_ClickHereToAddANewRow", resourceCulture);
            }
        }
        
        public static string Grid_DraggingRowsCount_ {
            get {
                return ResourceManager.GetString("Grid_DraggingRowsCount_", resourceCulture);
            }
        }
        
        public static string Grid_DropStatus_ {
            get {
                return ResourceManager.GetString("Grid_DropStatus_", resourceCulture);
            }
        }
        
        public static string GuideListControl_CheckForTheLatestVersionToHaveTheNewestFeatures {
            get {
                return ResourceManager.GetString("GuideListControl_CheckForTheLatestVersionToHaveTheNewestFeatures", resourceCulture);
            }
        }
        
        public static string GuideListControl_ConnectYourObdenixBoxWithTheObdenixDesigner {
            get {
                return ResourceManager.GetString("GuideListControl_ConnectYourObdenixBoxWithTheObdenixDesigner", resourceCulture);
            }
        }
        
        public static string GuideListControl_GetInspiredAboutTheObdenixPossibilitiesInOurTemplatePortal {
            get {
                return ResourceManager.GetString("GuideListControl_GetInspiredAboutTheObdenixPossibilitiesInOurTemplatePortal", resourceCulture);
            }
        }
        
        public static string GuideListControl_GettingStarted {
            get {
                return ResourceManager.GetString("GuideListControl_GettingStarted", resourceCulture);
            }
        }
        
        public static string GuideListControl_Guide {
            get {
                return ResourceManager.GetString("GuideListControl_Guide", resourceCulture);
            }
        }
        
        public static string GuideListControl_Https_obdenix_rocks_designer_get_started {
            get {
                return ResourceManager.GetString("GuideListControl_Https_obdenix_rocks_designer_get_started", resourceCulture);
            }
        }
        
        public static string GuideListControl_LearnHowToUseObdenixFromScratch {
            get {
                return ResourceManager.GetString("GuideListControl_LearnHowToUseObdenixFromScratch", resourceCulture);
            }
        }
        
        public static string GuideListControl_SeeTheCompleteDocumentation {
            get {
                return ResourceManager.GetString("GuideListControl_SeeTheCompleteDocumentation", resourceCulture);
            }
        }
        
        public static string GuideListControl_Update {
            get {
                return ResourceManager.GetString("GuideListControl_Update", resourceCulture);
            }
        }
        
        public static string GuideListControl_ViewSomeInterestingVideosWithinOurYouTubeChannel {
            get {
                return ResourceManager.GetString("GuideListControl_ViewSomeInterestingVideosWithinOurYouTubeChannel", resourceCulture);
            }
        }
        
        public static string GuideListControl_YouNeedAdditionalHelp_GetInTouchWithUs {
            get {
                return ResourceManager.GetString("GuideListControl_YouNeedAdditionalHelp_GetInTouchWithUs", resourceCulture);
            }
        }
        
        public static string HandleSaveBlockDialog_DefineBlockName_ {
            get {
                return ResourceManager.GetString("HandleSaveBlockDialog_DefineBlockName_", resourceCulture);
            }
        }
        
        public static string HandleSaveBlockDialog_SaveBlock {
            get {
                return ResourceManager.GetString("HandleSaveBlockDialog_SaveBlock", resourceCulture);
            }
        }
        
        public static string HSVValueDialog_ChangeHSVValues {
            get {
                return ResourceManager.GetString("HSVValueDialog_ChangeHSVValues", resourceCulture);
            }
        }
        
        public static string HSVValueDialog_NewHSVSaturation {
            get {
                return ResourceManager.GetString("HSVValueDialog_NewHSVSaturation", resourceCulture);
            }
        }
        
        public static string HSVValueDialog_NewHSVValue {
            get {
                return ResourceManager.GetString("HSVValueDialog_NewHSVValue", resourceCulture);
            }
        }
        
        public static string HSVValueDialog_SetHSVSaturationValueBetween0And1_ {
            get {
                return ResourceManager.GetString("HSVValueDialog_SetHSVSaturationValueBetween0And1_", resourceCulture);
            }
        }
        
        public static string HSVValueDialog_SetHSVValueBetween0And1_ {
            get {
                return ResourceManager.GetString("HSVValueDialog_SetHSVValueBetween0And1_", resourceCulture);
            }
        }
        
        public static string HSVValueDialog_TestHUEValue {
            get {
                return ResourceManager.GetString("HSVValueDialog_TestHUEValue", resourceCulture);
            }
        }
        
        public static string HttpModule_BadParameter {
            get {
                return ResourceManager.GetString("HttpModule_BadParameter", resourceCulture);
            }
        }
        
        public static string HttpModule_ConnectionDoesNotExist {
            get {
                return ResourceManager.GetString("HttpModule_ConnectionDoesNotExist", resourceCulture);
            }
        }
        
        public static string HttpModule_WrongNumberOfArgumentsTo_0_ {
            get {
                return ResourceManager.GetString("HttpModule_WrongNumberOfArgumentsTo_0_", resourceCulture);
            }
        }
        
        public static string HueValueDialog_ChangeHUEValue {
            get {
                return ResourceManager.GetString("HueValueDialog_ChangeHUEValue", resourceCulture);
            }
        }
        
        public static string HueValueDialog_NewHUEValue {
            get {
                return ResourceManager.GetString("HueValueDialog_NewHUEValue", resourceCulture);
            }
        }
        
        public static string HueValueDialog_SetHUEValueBetween0And360_ {
            get {
                return ResourceManager.GetString("HueValueDialog_SetHUEValueBetween0And360_", resourceCulture);
            }
        }
        
        public static string IconViewInfo_DefaultOrMainIcon {
            get {
                return ResourceManager.GetString("IconViewInfo_DefaultOrMainIcon", resourceCulture);
            }
        }
        
        public static string IconViewInfo_IconMustBeDefined {
            get {
                return ResourceManager.GetString("IconViewInfo_IconMustBeDefined", resourceCulture);
            }
        }
        
        public static string Imagelnfo_RefreshTime {
            get {
                return ResourceManager.GetString("Imagelnfo_RefreshTime", resourceCulture);
            }
        }
        
        public static string Imagelnfo_SourcePropertyMustBeDefinedForImage_ {
            get {
                return ResourceManager.GetString("Imagelnfo_SourcePropertyMustBeDefinedForImage_", resourceCulture);
            }
        }
        
        public static string ImageViewerDialog_ImageViewer {
            get {
                return ResourceManager.GetString("ImageViewerDialog_ImageViewer", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_APurposeMustBeSelected_ {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_APurposeMustBeSelected_", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_AStorageLocationMustBeSelected_ {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_AStorageLocationMustBeSelected_", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_CertificateStore {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_CertificateStore", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_FilePath {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_FilePath", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_ForWhichDataSourceOrDestinationShouldTheCertificateBeUsed_ {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_ForWhichDataSourceOrDestinationShouldTheCertificateBeUsed_", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_ImportCertificate {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_ImportCertificate", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_IntendedUse {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_IntendedUse", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_NoCertificateCouldBeFoundUnderTheSpecifiedPath_ {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_NoCertificateCouldBeFoundUnderTheSpecifiedPath_", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_NoCertificateCouldBeImported_PleaseCheckThePathAndPassword_ {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_NoCertificateCouldBeImported_PleaseCheckThePathAndPassword_", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_OpenClientCertificateFile {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_OpenClientCertificateFile", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_PasswordNotValid_DoYouWantToEnterThePasswordAgain_ {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_PasswordNotValid_DoYouWantToEnterThePasswordAgain_", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_TheMemoryIntoWhichTheCertificateWillBeImported_MustMatchTheC {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_TheMemoryIntoWhichTheCertificateWillBeImported_MustMatchTheC", resourceCulture);
            }
        }
        
        public static string ImportX509CertificateDialog_ThePathUnderWhichTheCertificateToBeImportedIsStored_ {
            get {
                return ResourceManager.GetString("ImportX509CertificateDialog_ThePathUnderWhichTheCertificateToBeImportedIsStored_", resourceCulture);
            }
        }
        
        public static string InfoObject_InternalError_CloneMethodNotImplementedForInfoDataType_0_Ple {
            get {
                return ResourceManager.GetString("InfoObject_InternalError_CloneMethodNotImplementedForInfoDataType_0_Ple", resourceCulture);
            }
        }
        
        public static string InfoObjectJsonConverter_0_IsNotAValidDataElementTryRemoving {
            get {
                return ResourceManager.GetString("InfoObjectJsonConverter_0_IsNotAValidDataElementTryRemoving", resourceCulture);
            }
        }
        
        public static string InfoObjectJsonConverter_TheValueOf_0_IsUnknown {
            get {
                return ResourceManager.GetString("InfoObjectJsonConverter_TheValueOf_0_IsUnknown", resourceCulture);
            }
        }
        
        public static string JoinObdenixHub_OldVersionError {
            get {
                return ResourceManager.GetString("JoinObdenixHub_OldVersionError", resourceCulture);
            }
        }
        
        public static string JsonHelper_UnableToProcessDeviceAPIResult_ {
            get {
                return ResourceManager.GetString("JsonHelper_UnableToProcessDeviceAPIResult_", resourceCulture);
            }
        }
        
        public static string JsonListElementInfoHelper_UnableToCast_0_ToDataType_1_ {
            get {
                return ResourceManager.GetString("JsonListElementInfoHelper_UnableToCast_0_ToDataType_1_", resourceCulture);
            }
        }
        
        public static string Label_Padding {
            get {
                return ResourceManager.GetString("Label_Padding", resourceCulture);
            }
        }
        
        public static string Label_Position {
            get {
                return ResourceManager.GetString("Label_Position", resourceCulture);
            }
        }
        
        public static string LinkDialog_CopyLink {
            get {
                return ResourceManager.GetString("LinkDialog_CopyLink", resourceCulture);
            }
        }
        
        public static string ListElementInfo_AtLeastOneColumnMustBeDefinedForList_ {
            get {
                return ResourceManager.GetString("ListElementInfo_AtLeastOneColumnMustBeDefinedForList_", resourceCulture);
            }
        }
        
        public static string ListFlowTriggerInfo_ListNotAvailable_0_ {
            get {
                return ResourceManager.GetString("ListFlowTriggerInfo_ListNotAvailable_0_", resourceCulture);
            }
        }
        
        public static string ListFlowTriggerInfo_NameMustBeDefined_0_ {
            get {
                return ResourceManager.GetString("ListFlowTriggerInfo_NameMustBeDefined_0_", resourceCulture);
            }
        }
        
        public static string ListFlowTriggerUserControl_Title {
            get {
                return ResourceManager.GetString("ListFlowTriggerUserControl_Title", resourceCulture);
            }
        }
        
        public static string ListFlowTriggerUserControl_TriggerPrefixText {
            get {
                return ResourceManager.GetString("ListFlowTriggerUserControl_TriggerPrefixText", resourceCulture);
            }
        }
        
        public static string ListView2Info_CellGap {
            get {
                return ResourceManager.GetString("ListView2Info_CellGap", resourceCulture);
            }
        }
        
        public static string LiveTileBoxInfo_AtLeastOneTileMustBeDefinedInALiveTileBox_ {
            get {
                return ResourceManager.GetString("LiveTileBoxInfo_AtLeastOneTileMustBeDefinedInALiveTileBox_", resourceCulture);
            }
        }
        
        public static string LiveTileBoxInfo_Data_Tiles {
            get {
                return ResourceManager.GetString("LiveTileBoxInfo_Data_Tiles", resourceCulture);
            }
        }
        
        public static string LiveTileBoxInfo_LiveTileBoxDurationIsVeryHigh_ {
            get {
                return ResourceManager.GetString("LiveTileBoxInfo_LiveTileBoxDurationIsVeryHigh_", resourceCulture);
            }
        }
        
        public static string LiveTileBoxInfo_LiveTileBoxDurationMustBeAtLeast1000Milliseconds_ {
            get {
                return ResourceManager.GetString("LiveTileBoxInfo_LiveTileBoxDurationMustBeAtLeast1000Milliseconds_", resourceCulture);
            }
        }
        
        public static string LiveTileBoxInfo_LiveTileBoxDurationMustNotBeANegativeValue_ {
            get {
                return ResourceManager.GetString("LiveTileBoxInfo_LiveTileBoxDurationMustNotBeANegativeValue_", resourceCulture);
            }
        }
        
        public static string LiveTileBoxMock_CurrentTile {
            get {
                return ResourceManager.GetString("LiveTileBoxMock_CurrentTile", resourceCulture);
            }
        }
        
        public static string LiveTileBoxMock_Duration {
            get {
                return ResourceManager.GetString("LiveTileBoxMock_Duration", resourceCulture);
            }
        }
        
        public static string LiveTileBoxMock_ShowTile_index_ {
            get {
                return ResourceManager.GetString("LiveTileBoxMock_ShowTile_index_", resourceCulture);
            }
        }
        
        public static string LiveTileBoxMock_ShowTile_title_ {
            get {
                return ResourceManager.GetString("LiveTileBoxMock_ShowTile_title_", resourceCulture);
            }
        }
        
        public static string LiveTileInfo_LiveTilesNotSupportedAnymore {
            get {
                return ResourceManager.GetString("LiveTileInfo_LiveTilesNotSupportedAnymore", resourceCulture);
            }
        }
        
        public static string LiveTileInfo_TileBackgroundImageOpacityMustBeBetween0And1_ {
            get {
                return ResourceManager.GetString("LiveTileInfo_TileBackgroundImageOpacityMustBeBetween0And1_", resourceCulture);
            }
        }
        
        public static string LM_Height {
            get {
                return ResourceManager.GetString("LM_Height", resourceCulture);
            }
        }
        
        public static string LM_IsVisible {
            get {
                return ResourceManager.GetString("LM_IsVisible", resourceCulture);
            }
        }
        
        public static string LM_Left {
            get {
                return ResourceManager.GetString("LM_Left", resourceCulture);
            }
        }
        
        public static string LM_Top {
            get {
                return ResourceManager.GetString("LM_Top", resourceCulture);
            }
        }
        
        public static string LM_Width {
            get {
                return ResourceManager.GetString("LM_Width", resourceCulture);
            }
        }
        
        public static string LoadingSummaryDialog_ProblemsWhileLoadingProject {
            get {
                return ResourceManager.GetString("LoadingSummaryDialog_ProblemsWhileLoadingProject", resourceCulture);
            }
        }
        
        public static string LoadListFlowStepInfo_ListNotAvailable_0_ {
            get {
                return ResourceManager.GetString("LoadListFlowStepInfo_ListNotAvailable_0_", resourceCulture);
            }
        }
        
        public static string LoadListFlowStepInfo_NameMustBeDefined_0_ {
            get {
                return ResourceManager.GetString("LoadListFlowStepInfo_NameMustBeDefined_0_", resourceCulture);
            }
        }
        
        public static string LoadListFlowStepUserControl_Title {
            get {
                return ResourceManager.GetString("LoadListFlowStepUserControl_Title", resourceCulture);
            }
        }
        
        public static string LogDialog_Log {
            get {
                return ResourceManager.GetString("LogDialog_Log", resourceCulture);
            }
        }
        
        public static string LogicBooleanBlock_FALSE {
            get {
                return ResourceManager.GetString("LogicBooleanBlock_FALSE", resourceCulture);
            }
        }
        
        public static string LogicBooleanBlock_TRUE {
            get {
                return ResourceManager.GetString("LogicBooleanBlock_TRUE", resourceCulture);
            }
        }
        
        public static string LogicOperationBlock_And {
            get {
                return ResourceManager.GetString("LogicOperationBlock_And", resourceCulture);
            }
        }
        
        public static string LogicOperationBlock_Or {
            get {
                return ResourceManager.GetString("LogicOperationBlock_Or", resourceCulture);
            }
        }
        
        public static string LogsTabView_Can_tClearLogsFromThe_0_ {
            get {
                return ResourceManager.GetString("LogsTabView_Can_tClearLogsFromThe_0_", resourceCulture);
            }
        }
        
        public static string LogsTabView_CanNotLoadLogsFrom_0_ {
            get {
                return ResourceManager.GetString("LogsTabView_CanNotLoadLogsFrom_0_", resourceCulture);
            }
        }
        
        public static string LogsTabView_ClearingLogData_ {
            get {
                return ResourceManager.GetString("LogsTabView_ClearingLogData_", resourceCulture);
            }
        }
        
        public static string LogsTabView_TimeStamp {
            get {
                return ResourceManager.GetString("LogsTabView_TimeStamp", resourceCulture);
            }
        }
        
        public static string LuaScriptBox_CollapseAllButton_Tooltip {
            get {
                return ResourceManager.GetString("LuaScriptBox_CollapseAllButton_Tooltip", resourceCulture);
            }
        }
        
        public static string LuaScriptBox_ExpandAllButton_Tooltip {
            get {
                return ResourceManager.GetString("LuaScriptBox_ExpandAllButton_Tooltip", resourceCulture);
            }
        }
        
        public static string LuaScriptListElementInfo_ScriptMustBeDefinedForLuaScriptList_ {
            get {
                return ResourceManager.GetString("LuaScriptListElementInfo_ScriptMustBeDefinedForLuaScriptList_", resourceCulture);
            }
        }
        
        public static string MailConnectionInfo_ServerMustBeDefinedForMailList_ {
            get {
                return ResourceManager.GetString("MailConnectionInfo_ServerMustBeDefinedForMailList_", resourceCulture);
            }
        }
        
        public static string MailConnectionInfo_UsernameAndPasswordMustBeDefinedForMailList_ {
            get {
                return ResourceManager.GetString("MailConnectionInfo_UsernameAndPasswordMustBeDefinedForMailList_", resourceCulture);
            }
        }
        
        public static string MailListElementInfo_FolderMustBeDefinedForMailList_ {
            get {
                return ResourceManager.GetString("MailListElementInfo_FolderMustBeDefinedForMailList_", resourceCulture);
            }
        }
        
        public static string MailListElementInfoHelper_AccessDeniedPleaseCheckCredentialsAndSharingRights {
            get {
                return ResourceManager.GetString("MailListElementInfoHelper_AccessDeniedPleaseCheckCredentialsAndSharingRights", resourceCulture);
            }
        }
        
        public static string MailListElementInfoHelper_BodyIsDeactivated_ {
            get {
                return ResourceManager.GetString("MailListElementInfoHelper_BodyIsDeactivated_", resourceCulture);
            }
        }
        
        public static string MailListElementInfoHelper_ImapServerNotReachablePleaseCheckIfTheAddressIsValid {
            get {
                return ResourceManager.GetString("MailListElementInfoHelper_ImapServerNotReachablePleaseCheckIfTheAddressIsValid", resourceCulture);
            }
        }
        
        public static string MailListElementInfoHelper_ImapServerNotReachablePleaseCheckIfThePortIsValid {
            get {
                return ResourceManager.GetString("MailListElementInfoHelper_ImapServerNotReachablePleaseCheckIfThePortIsValid", resourceCulture);
            }
        }
        
        public static string MailListElementInfoHelper_TheBodyIsOnlyLoadedInTheRuntime_ {
            get {
                return ResourceManager.GetString("MailListElementInfoHelper_TheBodyIsOnlyLoadedInTheRuntime_", resourceCulture);
            }
        }
        
        public static string MailListElementInfoHelper_UnableToReadAndProcessMailData_ {
            get {
                return ResourceManager.GetString("MailListElementInfoHelper_UnableToReadAndProcessMailData_", resourceCulture);
            }
        }
        
        public static string MainWindow_About {
            get {
                return ResourceManager.GetString("MainWindow_About", resourceCulture);
            }
        }
        
        public static string MainWindow_AddAScriptViaTheScriptsFolderAndManageThemInTheScriptEditorA {
            get {
                return ResourceManager.GetString("MainWindow_AddAScriptViaTheScriptsFolderAndManageThemInTheScriptEditorA", resourceCulture);
            }
        }
        
        public static string MainWindow_AddCloudResource {
            get {
                return ResourceManager.GetString("MainWindow_AddCloudResource", resourceCulture);
            }
        }
        
        public static string MainWindow_AddDataSource {
            get {
                return ResourceManager.GetString("MainWindow_AddDataSource", resourceCulture);
            }
        }
        
        public static string MainWindow_AddFolder {
            get {
                return ResourceManager.GetString("MainWindow_AddFolder", resourceCulture);
            }
        }
        
        public static string MainWindow_AddHubResource {
            get {
                return ResourceManager.GetString("MainWindow_AddHubResource", resourceCulture);
            }
        }
        
        public static string MainWindow_AddScript {
            get {
                return ResourceManager.GetString("MainWindow_AddScript", resourceCulture);
            }
        }
        
        public static string MainWindow_AdjustingScreensAndControlsToFitNewScreenResolution_ {
            get {
                return ResourceManager.GetString("MainWindow_AdjustingScreensAndControlsToFitNewScreenResolution_", resourceCulture);
            }
        }
        
        public static string MainWindow_AFileWithTheName_0_AlreadyExists_ {
            get {
                return ResourceManager.GetString("MainWindow_AFileWithTheName_0_AlreadyExists_", resourceCulture);
            }
        }
        
        public static string MainWindow_AlignBottom {
            get {
                return ResourceManager.GetString("MainWindow_AlignBottom", resourceCulture);
            }
        }
        
        public static string MainWindow_AlignCenter {
            get {
                return ResourceManager.GetString("MainWindow_AlignCenter", resourceCulture);
            }
        }
        
        public static string MainWindow_AlignLeft {
            get {
                return ResourceManager.GetString("MainWindow_AlignLeft", resourceCulture);
            }
        }
        
        public static string MainWindow_AlignMiddle {
            get {
                return ResourceManager.GetString("MainWindow_AlignMiddle", resourceCulture);
            }
        }
        
        public static string MainWindow_AlignRight {
            get {
                return ResourceManager.GetString("MainWindow_AlignRight", resourceCulture);
            }
        }
        
        public static string MainWindow_AlignTop {
            get {
                return ResourceManager.GetString("MainWindow_AlignTop", resourceCulture);
            }
        }
        
        public static string MainWindow_ALocalResource_0_WithTheSameFilename_1_AlreadyExistsDoYouWantToReplace {
            get {
                return ResourceManager.GetString("MainWindow_ALocalResource_0_WithTheSameFilename_1_AlreadyExistsDoYouWantToReplace", resourceCulture);
            }
        }
        
        public static string MainWindow_ALocalResourceWithTheSameFilenameCannotBeAddedPleaseChangeTheFilenameIfYouWantToAddThisAsANewResource {
            get {
                return ResourceManager.GetString("MainWindow_ALocalResourceWithTheSameFilenameCannotBeAddedPleaseChangeTheFilenameIfYouWantToAddThisAsANewResource", resourceCulture);
            }
        }
        
        public static string MainWindow_AResourceWithThisNameIsAlreadyExisting {
            get {
                return ResourceManager.GetString("MainWindow_AResourceWithThisNameIsAlreadyExisting", resourceCulture);
            }
        }
        
        public static string MainWindow_AScreenTitleMustBeDefined_ {
            get {
                return ResourceManager.GetString("MainWindow_AScreenTitleMustBeDefined_", resourceCulture);
            }
        }
        
        public static string MainWindow_AtLeastOneHubflowMustBeAvailable {
            get {
                return ResourceManager.GetString("MainWindow_AtLeastOneHubflowMustBeAvailable", resourceCulture);
            }
        }
        
        public static string MainWindow_AtLeastOneScreenMustBeAvailable_ {
            get {
                return ResourceManager.GetString("MainWindow_AtLeastOneScreenMustBeAvailable_", resourceCulture);
            }
        }
        
        public static string MainWindow_Available {
            get {
                return ResourceManager.GetString("MainWindow_Available", resourceCulture);
            }
        }
        
        public static string MainWindow_AzureEventHub {
            get {
                return ResourceManager.GetString("MainWindow_AzureEventHub", resourceCulture);
            }
        }
        
        public static string MainWindow_AzureIoTHub {
            get {
                return ResourceManager.GetString("MainWindow_AzureIoTHub", resourceCulture);
            }
        }
        
        public static string MainWindow_Backstage_Description_ChooseFromTemplate {
            get {
                return ResourceManager.GetString("MainWindow_Backstage_Description_ChooseFromTemplate", resourceCulture);
            }
        }
        
        public static string MainWindow_Backstage_Description_NewDataProject {
            get {
                return ResourceManager.GetString("MainWindow_Backstage_Description_NewDataProject", resourceCulture);
            }
        }
        
        public static string MainWindow_Backstage_Description_NewDesignProject {
            get {
                return ResourceManager.GetString("MainWindow_Backstage_Description_NewDesignProject", resourceCulture);
            }
        }
        
        public static string MainWindow_CallEnded {
            get {
                return ResourceManager.GetString("MainWindow_CallEnded", resourceCulture);
            }
        }
        
        public static string MainWindow_CallIncoming {
            get {
                return ResourceManager.GetString("MainWindow_CallIncoming", resourceCulture);
            }
        }
        
        public static string MainWindow_CallStarted {
            get {
                return ResourceManager.GetString("MainWindow_CallStarted", resourceCulture);
            }
        }
        
        public static string MainWindow_CenterControl {
            get {
                return ResourceManager.GetString("MainWindow_CenterControl", resourceCulture);
            }
        }
        
        public static string MainWindow_Certificates {
            get {
                return ResourceManager.GetString("MainWindow_Certificates", resourceCulture);
            }
        }
        
        public static string MainWindow_ChangeObdenixHubConnection {
            get {
                return ResourceManager.GetString("MainWindow_ChangeObdenixHubConnection", resourceCulture);
            }
        }
        
        public static string MainWindow_CheckingInternetConnection {
            get {
                return ResourceManager.GetString("MainWindow_CheckingInternetConnection", resourceCulture);
            }
        }
        
        public static string MainWindow_CheckingTheOldExtensions {
            get {
                return ResourceManager.GetString("MainWindow_CheckingTheOldExtensions", resourceCulture);
            }
        }
        
        public static string MainWindow_ChooseFromTemplates {
            get {
                return ResourceManager.GetString("MainWindow_ChooseFromTemplates", resourceCulture);
            }
        }
        
        public static string MainWindow_CleanFolderWPFRT {
            get {
                return ResourceManager.GetString("MainWindow_CleanFolderWPFRT", resourceCulture);
            }
        }
        
        public static string MainWindow_ClipboardEmpty {
            get {
                return ResourceManager.GetString("MainWindow_ClipboardEmpty", resourceCulture);
            }
        }
        
        public static string MainWindow_ConfigFileCorrupted {
            get {
                return ResourceManager.GetString("MainWindow_ConfigFileCorrupted", resourceCulture);
            }
        }
        
        public static string MainWindow_ConnectionSecurity {
            get {
                return ResourceManager.GetString("MainWindow_ConnectionSecurity", resourceCulture);
            }
        }
        
        public static string MainWindow_ConnectionSettings {
            get {
                return ResourceManager.GetString("MainWindow_ConnectionSettings", resourceCulture);
            }
        }
        
        public static string MainWindow_ControlGrouping {
            get {
                return ResourceManager.GetString("MainWindow_ControlGrouping", resourceCulture);
            }
        }
        
        public static string MainWindow_ControlLayout {
            get {
                return ResourceManager.GetString("MainWindow_ControlLayout", resourceCulture);
            }
        }
        
        public static string MainWindow_ControlLocking {
            get {
                return ResourceManager.GetString("MainWindow_ControlLocking", resourceCulture);
            }
        }
        
        public static string MainWindow_CopyConnection {
            get {
                return ResourceManager.GetString("MainWindow_CopyConnection", resourceCulture);
            }
        }
        
        public static string MainWindow_CouldNotOpenTheFolder {
            get {
                return ResourceManager.GetString("MainWindow_CouldNotOpenTheFolder", resourceCulture);
            }
        }
        
        public static string MainWindow_CreateNewAUIFileFromScratch {
            get {
                return ResourceManager.GetString("MainWindow_CreateNewAUIFileFromScratch", resourceCulture);
            }
        }
        
        public static string MainWindow_CreateNewDataFileFromScratch {
            get {
                return ResourceManager.GetString("MainWindow_CreateNewDataFileFromScratch", resourceCulture);
            }
        }
        
        public static string MainWindow_CreateNewFileFromScratch {
            get {
                return ResourceManager.GetString("MainWindow_CreateNewFileFromScratch", resourceCulture);
            }
        }
        
        public static string MainWindow_CreateWithAI {
            get {
                return ResourceManager.GetString("MainWindow_CreateWithAI", resourceCulture);
            }
        }
        
        public static string MainWindow_CreatingAndUploadingVisualization_ {
            get {
                return ResourceManager.GetString("MainWindow_CreatingAndUploadingVisualization_", resourceCulture);
            }
        }
        
        public static string MainWindow_CreatingHubflowPackage {
            get {
                return ResourceManager.GetString("MainWindow_CreatingHubflowPackage", resourceCulture);
            }
        }
        
        public static string MainWindow_D_UploadWPFRT {
            get {
                return ResourceManager.GetString("MainWindow_D_UploadWPFRT", resourceCulture);
            }
        }
        
        public static string MainWindow_DataFlowCannotBeDeleted_SinceDataflows_AreStillBounded {
            get {
                return ResourceManager.GetString("MainWindow_DataFlowCannotBeDeleted_SinceDataflows_AreStillBounded", resourceCulture);
            }
        }
        
        public static string MainWindow_DataflowElementCannotBeDeleted_SinceTheElementIsStillBounded {
            get {
                return ResourceManager.GetString("MainWindow_DataflowElementCannotBeDeleted_SinceTheElementIsStillBounded", resourceCulture);
            }
        }
        
        public static string MainWindow_DataflowElementCannotBeDeleted_SinceTheElementIsStillBounded_ {
            get {
                return ResourceManager.GetString("MainWindow_DataflowElementCannotBeDeleted_SinceTheElementIsStillBounded_", resourceCulture);
            }
        }
        
        public static string MainWindow_DataflowElementCannotBeDeleted_SinceTheElementIsStillBounded_1 {
            get {
                return ResourceManager.GetString("MainWindow_DataflowElementCannotBeDeleted_SinceTheElementIsStillBounded_1", resourceCulture);
            }
        }
    }
}
