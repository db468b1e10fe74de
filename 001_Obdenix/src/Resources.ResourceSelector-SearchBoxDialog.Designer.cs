namespace Obdenix {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    public partial class Resources {
        
        public static string ResourceSelector_EnterUncPathLike {
            get {
                return ResourceManager.GetString("ResourceSelector_EnterUncPathLike", resourceCulture);
            }
        }
        
        public static string ResourceSelector_HandledAutomatically {
            get {
                return ResourceManager.GetString("ResourceSelector_HandledAutomatically", resourceCulture);
            }
        }
        
        public static string ResourceSelector_HereYouCanDefineWhereTheFileIsLocated_PleaseNoteThatTheType_ {
            get {
                return ResourceManager.GetString("ResourceSelector_HereYouCanDefineWhereTheFileIsLocated_PleaseNoteThatTheType_", resourceCulture);
            }
        }
        
        public static string ResourceSelector_HttpMethod {
            get {
                return ResourceManager.GetString("ResourceSelector_HttpMethod", resourceCulture);
            }
        }
        
        public static string ResourceSelector_KeyvalueCannotBeEmpty_ {
            get {
                return ResourceManager.GetString("ResourceSelector_KeyvalueCannotBeEmpty_", resourceCulture);
            }
        }
        
        public static string ResourceSelector_PleaseEnterAValidFilepath_ {
            get {
                return ResourceManager.GetString("ResourceSelector_PleaseEnterAValidFilepath_", resourceCulture);
            }
        }
        
        public static string ResourceSelector_PleaseEnterAValidURL_ {
            get {
                return ResourceManager.GetString("ResourceSelector_PleaseEnterAValidURL_", resourceCulture);
            }
        }
        
        public static string ResourceSelector_ThePathOfTheUrl_Example_en_use_cases_subject_matter_experts_ {
            get {
                return ResourceManager.GetString("ResourceSelector_ThePathOfTheUrl_Example_en_use_cases_subject_matter_experts_", resourceCulture);
            }
        }
        
        public static string ResourceSelector_TheSchemeAndTheHostOfTheUrl_Example_Http_www_obdenix_com_ {
            get {
                return ResourceManager.GetString("ResourceSelector_TheSchemeAndTheHostOfTheUrl_Example_Http_www_obdenix_com_", resourceCulture);
            }
        }
        
        public static string ResourceSelector_TheUsernameIsEmpty_OnTheBoxTheLoadingOfDataWillNotBePossible {
            get {
                return ResourceManager.GetString("ResourceSelector_TheUsernameIsEmpty_OnTheBoxTheLoadingOfDataWillNotBePossible", resourceCulture);
            }
        }
        
        public static string ResourceSelector_ThisHeaderNameIsAlreadySpecified_ {
            get {
                return ResourceManager.GetString("ResourceSelector_ThisHeaderNameIsAlreadySpecified_", resourceCulture);
            }
        }
        
        public static string ResourceSelector_UrlPath {
            get {
                return ResourceManager.GetString("ResourceSelector_UrlPath", resourceCulture);
            }
        }
        
        public static string ResourceSelector_UsernameIsRequiredToConnectToANetworkShareFile_ {
            get {
                return ResourceManager.GetString("ResourceSelector_UsernameIsRequiredToConnectToANetworkShareFile_", resourceCulture);
            }
        }
        
        public static string RestClient_ConnectionError_ {
            get {
                return ResourceManager.GetString("RestClient_ConnectionError_", resourceCulture);
            }
        }
        
        public static string RestClient_TransmittingPackage_ {
            get {
                return ResourceManager.GetString("RestClient_TransmittingPackage_", resourceCulture);
            }
        }
        
        public static string RestClient_UnknownErrorOccurredDuringUploadingThePackageBundle_HTTPStat {
            get {
                return ResourceManager.GetString("RestClient_UnknownErrorOccurredDuringUploadingThePackageBundle_HTTPStat", resourceCulture);
            }
        }
        
        public static string ResultExtensions_AdditionalWarnings_ {
            get {
                return ResourceManager.GetString("ResultExtensions_AdditionalWarnings_", resourceCulture);
            }
        }
        
        public static string ResultExtensions_DoYouStillWantToContinue_ {
            get {
                return ResourceManager.GetString("ResultExtensions_DoYouStillWantToContinue_", resourceCulture);
            }
        }
        
        public static string ResultExtensions_FailedWithErrors_ {
            get {
                return ResourceManager.GetString("ResultExtensions_FailedWithErrors_", resourceCulture);
            }
        }
        
        public static string ResultExtensions_PleaseCheckTheFollowingIssuesReportedByTheCustomList_ {
            get {
                return ResourceManager.GetString("ResultExtensions_PleaseCheckTheFollowingIssuesReportedByTheCustomList_", resourceCulture);
            }
        }
        
        public static string ResultExtensions_SucceededWithWarnings_ {
            get {
                return ResourceManager.GetString("ResultExtensions_SucceededWithWarnings_", resourceCulture);
            }
        }
        
        public static string ResultExtensions_TheCommunicationWithTheCustomList {
            get {
                return ResourceManager.GetString("ResultExtensions_TheCommunicationWithTheCustomList", resourceCulture);
            }
        }
        
        public static string RetroFlipperBlockInfo_CharacterCount {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_CharacterCount", resourceCulture);
            }
        }
        
        public static string RetroFlipperBlockInfo_FlipRandomly {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_FlipRandomly", resourceCulture);
            }
        }
        
        public static string RetroFlipperBlockInfo_FlipSpeed {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_FlipSpeed", resourceCulture);
            }
        }
        
        public static string RetroFlipperBlockInfo_RetroFlipperBlockLengthIsVeryHigh_ {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_RetroFlipperBlockLengthIsVeryHigh_", resourceCulture);
            }
        }
        
        public static string RetroFlipperBlockInfo_RetroFlipperBlockLengthMustNotBeANegativeValue_ {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_RetroFlipperBlockLengthMustNotBeANegativeValue_", resourceCulture);
            }
        }
        
        public static string RetroFlipperBlockInfo_StartValueMustBeBetween0_1And0_9_ {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_StartValueMustBeBetween0_1And0_9_", resourceCulture);
            }
        }
        
        public static string ReturnTypeClrToToolTipConverter_BooleanIsReturned_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_BooleanIsReturned_", resourceCulture);
            }
        }
        
        public static string ReturnTypeClrToToolTipConverter_ColorIsReturned_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_ColorIsReturned_", resourceCulture);
            }
        }
        
        public static string ReturnTypeClrToToolTipConverter_LuaDateIsReturned_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_LuaDateIsReturned_", resourceCulture);
            }
        }
        
        public static string ReturnTypeClrToToolTipConverter_NoReturnHere_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_NoReturnHere_", resourceCulture);
            }
        }
        
        public static string ReturnTypeClrToToolTipConverter_NumberIsReturned_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_NumberIsReturned_", resourceCulture);
            }
        }
        
        public static string ReturnTypeClrToToolTipConverter_StringIsReturned_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_StringIsReturned_", resourceCulture);
            }
        }
        
        public static string RichTextInfo_ResourcePropertyMustBeDefinedForTheRichTextViewer_ {
            get {
                return ResourceManager.GetString("RichTextInfo_ResourcePropertyMustBeDefinedForTheRichTextViewer_", resourceCulture);
            }
        }
        
        public static string RootInfo_AtLeastOneControlName_0_IsNotAValidName_ {
            get {
                return ResourceManager.GetString("RootInfo_AtLeastOneControlName_0_IsNotAValidName_", resourceCulture);
            }
        }
        
        public static string RootInfo_AtLeastOneName_0_IsDefinedMoreThanOnceForDataElementsAndCont {
            get {
                return ResourceManager.GetString("RootInfo_AtLeastOneName_0_IsDefinedMoreThanOnceForDataElementsAndCont", resourceCulture);
            }
        }
        
        public static string RootInfo_BackgroundImage {
            get {
                return ResourceManager.GetString("RootInfo_BackgroundImage", resourceCulture);
            }
        }
        
        public static string RootInfo_BackgroundImageOpacity {
            get {
                return ResourceManager.GetString("RootInfo_BackgroundImageOpacity", resourceCulture);
            }
        }
        
        public static string RootInfo_BackgroundImageStretch {
            get {
                return ResourceManager.GetString("RootInfo_BackgroundImageStretch", resourceCulture);
            }
        }
        
        public static string RunFunctionFlowStepInfo_FunctionNotAvailable_0_ {
            get {
                return ResourceManager.GetString("RunFunctionFlowStepInfo_FunctionNotAvailable_0_", resourceCulture);
            }
        }
        
        public static string RunFunctionFlowStepInfo_NameMustBeDefined_0_ {
            get {
                return ResourceManager.GetString("RunFunctionFlowStepInfo_NameMustBeDefined_0_", resourceCulture);
            }
        }
        
        public static string RunFunctionFlowStepUserControl_Title {
            get {
                return ResourceManager.GetString("RunFunctionFlowStepUserControl_Title", resourceCulture);
            }
        }
        
        public static string S7ConnectionInfo_IPEmpty {
            get {
                return ResourceManager.GetString("S7ConnectionInfo_IPEmpty", resourceCulture);
            }
        }
        
        public static string S7ListElementInfo_PleaseSpecifyAtLeastOneVariable_ {
            get {
                return ResourceManager.GetString("S7ListElementInfo_PleaseSpecifyAtLeastOneVariable_", resourceCulture);
            }
        }
        
        public static string S7ListElementPrimitiveVariableInfo_AnUnexpectedErrorOccured_0_ {
            get {
                return ResourceManager.GetString("S7ListElementPrimitiveVariableInfo_AnUnexpectedErrorOccured_0_", resourceCulture);
            }
        }
        
        public static string S7ListElementPrimitiveVariableInfo_PleaseSpecifyAnOffset_ {
            get {
                return ResourceManager.GetString("S7ListElementPrimitiveVariableInfo_PleaseSpecifyAnOffset_", resourceCulture);
            }
        }
        
        public static string S7ListElementPrimitiveVariableInfo_YouHaveToSpecifyANameForTheVariable_ {
            get {
                return ResourceManager.GetString("S7ListElementPrimitiveVariableInfo_YouHaveToSpecifyANameForTheVariable_", resourceCulture);
            }
        }
        
        public static string SapListElementInfoHelper_UnknownAccessType {
            get {
                return ResourceManager.GetString("SapListElementInfoHelper_UnknownAccessType", resourceCulture);
            }
        }
        
        public static string ScheduleBox_AddTimeButton_ToolTip {
            get {
                return ResourceManager.GetString("ScheduleBox_AddTimeButton_ToolTip", resourceCulture);
            }
        }
        
        public static string ScheduleBox_Days {
            get {
                return ResourceManager.GetString("ScheduleBox_Days", resourceCulture);
            }
        }
        
        public static string ScheduleBox_FormatInfo_Default {
            get {
                return ResourceManager.GetString("ScheduleBox_FormatInfo_Default", resourceCulture);
            }
        }
        
        public static string ScheduleBox_Fr {
            get {
                return ResourceManager.GetString("ScheduleBox_Fr", resourceCulture);
            }
        }
        
        public static string ScheduleBox_Hour {
            get {
                return ResourceManager.GetString("ScheduleBox_Hour", resourceCulture);
            }
        }
        
        public static string ScheduleBox_Minute {
            get {
                return ResourceManager.GetString("ScheduleBox_Minute", resourceCulture);
            }
        }
        
        public static string ScheduleBox_Mo {
            get {
                return ResourceManager.GetString("ScheduleBox_Mo", resourceCulture);
            }
        }
        
        public static string ScheduleBox_Sa {
            get {
                return ResourceManager.GetString("ScheduleBox_Sa", resourceCulture);
            }
        }
        
        public static string ScheduleBox_Su {
            get {
                return ResourceManager.GetString("ScheduleBox_Su", resourceCulture);
            }
        }
        
        public static string ScheduleBox_Th {
            get {
                return ResourceManager.GetString("ScheduleBox_Th", resourceCulture);
            }
        }
        
        public static string ScheduleBox_TimeElement {
            get {
                return ResourceManager.GetString("ScheduleBox_TimeElement", resourceCulture);
            }
        }
        
        public static string ScheduleBox_Times {
            get {
                return ResourceManager.GetString("ScheduleBox_Times", resourceCulture);
            }
        }
        
        public static string ScheduleBox_Tu {
            get {
                return ResourceManager.GetString("ScheduleBox_Tu", resourceCulture);
            }
        }
        
        public static string ScheduleBox_We {
            get {
                return ResourceManager.GetString("ScheduleBox_We", resourceCulture);
            }
        }
        
        public static string ScheduleFlowTriggerInfo_NoDaysSelectedForFlow_0_ {
            get {
                return ResourceManager.GetString("ScheduleFlowTriggerInfo_NoDaysSelectedForFlow_0_", resourceCulture);
            }
        }
        
        public static string ScheduleFlowTriggerInfo_NoTimeElementSelectedForFlow_0_ {
            get {
                return ResourceManager.GetString("ScheduleFlowTriggerInfo_NoTimeElementSelectedForFlow_0_", resourceCulture);
            }
        }
        
        public static string ScheduleFlowTriggerInfo_NoTimesSelectedForFlow_0_ {
            get {
                return ResourceManager.GetString("ScheduleFlowTriggerInfo_NoTimesSelectedForFlow_0_", resourceCulture);
            }
        }
        
        public static string ScheduleFlowTriggerInfo_Time_0_ExistsMoreThanOnceForFlow_0_ {
            get {
                return ResourceManager.GetString("ScheduleFlowTriggerInfo_Time_0_ExistsMoreThanOnceForFlow_0_", resourceCulture);
            }
        }
        
        public static string ScheduleFlowTriggerUserControl_Title {
            get {
                return ResourceManager.GetString("ScheduleFlowTriggerUserControl_Title", resourceCulture);
            }
        }
        
        public static string SchedulerFirstDayOfWeek_CurrentDay {
            get {
                return ResourceManager.GetString("SchedulerFirstDayOfWeek_CurrentDay", resourceCulture);
            }
        }
        
        public static string SchedulerFirstDayOfWeek_Monday {
            get {
                return ResourceManager.GetString("SchedulerFirstDayOfWeek_Monday", resourceCulture);
            }
        }
        
        public static string SchedulerFirstDayOfWeek_Sunday {
            get {
                return ResourceManager.GetString("SchedulerFirstDayOfWeek_Sunday", resourceCulture);
            }
        }
        
        public static string SchedulerHeaderDateFormat_DayMonthDot {
            get {
                return ResourceManager.GetString("SchedulerHeaderDateFormat_DayMonthDot", resourceCulture);
            }
        }
        
        public static string SchedulerHeaderDateFormat_LongDayDayMonthDot {
            get {
                return ResourceManager.GetString("SchedulerHeaderDateFormat_LongDayDayMonthDot", resourceCulture);
            }
        }
        
        public static string SchedulerHeaderDateFormat_LongDayEnglish {
            get {
                return ResourceManager.GetString("SchedulerHeaderDateFormat_LongDayEnglish", resourceCulture);
            }
        }
        
        public static string SchedulerHeaderDateFormat_LongDayGerman {
            get {
                return ResourceManager.GetString("SchedulerHeaderDateFormat_LongDayGerman", resourceCulture);
            }
        }
        
        public static string SchedulerHeaderDateFormat_LongDayMonthDaySlash {
            get {
                return ResourceManager.GetString("SchedulerHeaderDateFormat_LongDayMonthDaySlash", resourceCulture);
            }
        }
        
        public static string SchedulerHeaderDateFormat_MonthDaySlash {
            get {
                return ResourceManager.GetString("SchedulerHeaderDateFormat_MonthDaySlash", resourceCulture);
            }
        }
        
        public static string SchedulerHeaderDateFormat_ShortDayDayMonthDot {
            get {
                return ResourceManager.GetString("SchedulerHeaderDateFormat_ShortDayDayMonthDot", resourceCulture);
            }
        }
        
        public static string SchedulerHeaderDateFormat_ShortDayMonthDaySlash {
            get {
                return ResourceManager.GetString("SchedulerHeaderDateFormat_ShortDayMonthDaySlash", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_AllowOverlapping {
            get {
                return ResourceManager.GetString("SchedulerInfo_AllowOverlapping", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_AppointmentBackground {
            get {
                return ResourceManager.GetString("SchedulerInfo_AppointmentBackground", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_AppointmentFont {
            get {
                return ResourceManager.GetString("SchedulerInfo_AppointmentFont", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_AppointmentTappedEvent {
            get {
                return ResourceManager.GetString("SchedulerInfo_AppointmentTappedEvent", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_CellBackground {
            get {
                return ResourceManager.GetString("SchedulerInfo_CellBackground", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_Colors {
            get {
                return ResourceManager.GetString("SchedulerInfo_Colors", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_DayFont {
            get {
                return ResourceManager.GetString("SchedulerInfo_DayFont", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_DayHeaderFont {
            get {
                return ResourceManager.GetString("SchedulerInfo_DayHeaderFont", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_EmptySpaceTappedEvent {
            get {
                return ResourceManager.GetString("SchedulerInfo_EmptySpaceTappedEvent", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_EndHour {
            get {
                return ResourceManager.GetString("SchedulerInfo_EndHour", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_EndTime {
            get {
                return ResourceManager.GetString("SchedulerInfo_EndTime", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_EndTimeColumn {
            get {
                return ResourceManager.GetString("SchedulerInfo_EndTimeColumn", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_EndTimeColumnIsMissing_ {
            get {
                return ResourceManager.GetString("SchedulerInfo_EndTimeColumnIsMissing_", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_FirstDayOfWeek {
            get {
                return ResourceManager.GetString("SchedulerInfo_FirstDayOfWeek", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_Fonts {
            get {
                return ResourceManager.GetString("SchedulerInfo_Fonts", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_HeaderBackground {
            get {
                return ResourceManager.GetString("SchedulerInfo_HeaderBackground", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_HeaderDateFormat {
            get {
                return ResourceManager.GetString("SchedulerInfo_HeaderDateFormat", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_HeaderFont {
            get {
                return ResourceManager.GetString("SchedulerInfo_HeaderFont", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_LimitDisplayedTime {
            get {
                return ResourceManager.GetString("SchedulerInfo_LimitDisplayedTime", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_LineColor {
            get {
                return ResourceManager.GetString("SchedulerInfo_LineColor", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_Scheduler {
            get {
                return ResourceManager.GetString("SchedulerInfo_Scheduler", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_StartHour {
            get {
                return ResourceManager.GetString("SchedulerInfo_StartHour", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_StartTime {
            get {
                return ResourceManager.GetString("SchedulerInfo_StartTime", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_StartTimeColumn {
            get {
                return ResourceManager.GetString("SchedulerInfo_StartTimeColumn", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_StartTimeColumnIsMissing_ {
            get {
                return ResourceManager.GetString("SchedulerInfo_StartTimeColumnIsMissing_", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_Subject {
            get {
                return ResourceManager.GetString("SchedulerInfo_Subject", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_SubjectColumn {
            get {
                return ResourceManager.GetString("SchedulerInfo_SubjectColumn", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_SubjectColumnIsMissing_ {
            get {
                return ResourceManager.GetString("SchedulerInfo_SubjectColumnIsMissing_", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_TimeColumnBackground {
            get {
                return ResourceManager.GetString("SchedulerInfo_TimeColumnBackground", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_TimeFont {
            get {
                return ResourceManager.GetString("SchedulerInfo_TimeFont", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_TimeRange {
            get {
                return ResourceManager.GetString("SchedulerInfo_TimeRange", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_TodayHighlightColor {
            get {
                return ResourceManager.GetString("SchedulerInfo_TodayHighlightColor", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_View {
            get {
                return ResourceManager.GetString("SchedulerInfo_View", resourceCulture);
            }
        }
        
        public static string SchedulerInfo_ViewType {
            get {
                return ResourceManager.GetString("SchedulerInfo_ViewType", resourceCulture);
            }
        }
        
        public static string SchedulerMock_NavigateToDate {
            get {
                return ResourceManager.GetString("SchedulerMock_NavigateToDate", resourceCulture);
            }
        }
        
        public static string SchedulerMock_NavigateToDateDescription {
            get {
                return ResourceManager.GetString("SchedulerMock_NavigateToDateDescription", resourceCulture);
            }
        }
        
        public static string SchedulerMock_Refresh {
            get {
                return ResourceManager.GetString("SchedulerMock_Refresh", resourceCulture);
            }
        }
        
        public static string SchedulerMock_RefreshDescription {
            get {
                return ResourceManager.GetString("SchedulerMock_RefreshDescription", resourceCulture);
            }
        }
        
        public static string SchedulerViewType_Day {
            get {
                return ResourceManager.GetString("SchedulerViewType_Day", resourceCulture);
            }
        }
        
        public static string SchedulerViewType_Month {
            get {
                return ResourceManager.GetString("SchedulerViewType_Month", resourceCulture);
            }
        }
        
        public static string SchedulerViewType_Week {
            get {
                return ResourceManager.GetString("SchedulerViewType_Week", resourceCulture);
            }
        }
        
        public static string SchedulerViewType_WorkingWeek {
            get {
                return ResourceManager.GetString("SchedulerViewType_WorkingWeek", resourceCulture);
            }
        }
        
        public static string ScreenInfo_ActivationScript {
            get {
                return ResourceManager.GetString("ScreenInfo_ActivationScript", resourceCulture);
            }
        }
        
        public static string ScreenInfo_PleaseAddATitleToAllScreens_ {
            get {
                return ResourceManager.GetString("ScreenInfo_PleaseAddATitleToAllScreens_", resourceCulture);
            }
        }
        
        public static string ScreenInfo_Screen {
            get {
                return ResourceManager.GetString("ScreenInfo_Screen", resourceCulture);
            }
        }
        
        public static string ScreenInfo_ScreenBackgroundImageOpacityMustBeBetween0And1_ {
            get {
                return ResourceManager.GetString("ScreenInfo_ScreenBackgroundImageOpacityMustBeBetween0And1_", resourceCulture);
            }
        }
        
        public static string ScreenInfo_ScreenChange {
            get {
                return ResourceManager.GetString("ScreenInfo_ScreenChange", resourceCulture);
            }
        }
        
        public static string ScreenInfo_ScreenDuration_inSeconds_ {
            get {
                return ResourceManager.GetString("ScreenInfo_ScreenDuration_inSeconds_", resourceCulture);
            }
        }
        
        public static string ScreenInfo_ScreenDurationMustBeAtLeast3SecondsLong_ {
            get {
                return ResourceManager.GetString("ScreenInfo_ScreenDurationMustBeAtLeast3SecondsLong_", resourceCulture);
            }
        }
        
        public static string ScreenInfo_ScreenDurationMustNotBeANegativeValue_ {
            get {
                return ResourceManager.GetString("ScreenInfo_ScreenDurationMustNotBeANegativeValue_", resourceCulture);
            }
        }
        
        public static string ScreenInfo_ScreenName {
            get {
                return ResourceManager.GetString("ScreenInfo_ScreenName", resourceCulture);
            }
        }
        
        public static string ScreenInfo_Settings {
            get {
                return ResourceManager.GetString("ScreenInfo_Settings", resourceCulture);
            }
        }
        
        public static string ScreenInfo_Skip {
            get {
                return ResourceManager.GetString("ScreenInfo_Skip", resourceCulture);
            }
        }
        
        public static string ScreenInfo_Transition {
            get {
                return ResourceManager.GetString("ScreenInfo_Transition", resourceCulture);
            }
        }
        
        public static string ScreenInfoCollection_AtLeastOneScreenHasToBeEnabled_ {
            get {
                return ResourceManager.GetString("ScreenInfoCollection_AtLeastOneScreenHasToBeEnabled_", resourceCulture);
            }
        }
        
        public static string ScreenInfoCollection_TheFirstScreenMustNotDefineAMoveOverEffect_ItWillBeReplacedB {
            get {
                return ResourceManager.GetString("ScreenInfoCollection_TheFirstScreenMustNotDefineAMoveOverEffect_ItWillBeReplacedB", resourceCulture);
            }
        }
        
        public static string ScreenInfoCollection_TheStitle_0_IsAssignedMultipleTimes_ {
            get {
                return ResourceManager.GetString("ScreenInfoCollection_TheStitle_0_IsAssignedMultipleTimes_", resourceCulture);
            }
        }
        
        public static string ScreenInfoCollectionExtensions_ManageDifferentScreensAndUsedControls {
            get {
                return ResourceManager.GetString("ScreenInfoCollectionExtensions_ManageDifferentScreensAndUsedControls", resourceCulture);
            }
        }
        
        public static string ScreenListUserData_DirectIndexingOfScreensIsNotPossible_ {
            get {
                return ResourceManager.GetString("ScreenListUserData_DirectIndexingOfScreensIsNotPossible_", resourceCulture);
            }
        }
        
        public static string ScreenListUserData_IndexValueIsNotValid_ {
            get {
                return ResourceManager.GetString("ScreenListUserData_IndexValueIsNotValid_", resourceCulture);
            }
        }
        
        public static string ScreenListUserData_IndexValueIsOutOfRange_ {
            get {
                return ResourceManager.GetString("ScreenListUserData_IndexValueIsOutOfRange_", resourceCulture);
            }
        }
        
        public static string ScreenListUserData_NewScreensCannotBeDefined_ {
            get {
                return ResourceManager.GetString("ScreenListUserData_NewScreensCannotBeDefined_", resourceCulture);
            }
        }
        
        public static string ScreenListUserData_ScreenTitleIsNotValid_ {
            get {
                return ResourceManager.GetString("ScreenListUserData_ScreenTitleIsNotValid_", resourceCulture);
            }
        }
        
        public static string ScreenReloadState_Manual {
            get {
                return ResourceManager.GetString("ScreenReloadState_Manual", resourceCulture);
            }
        }
        
        public static string ScreenReloadState_OnSchedule {
            get {
                return ResourceManager.GetString("ScreenReloadState_OnSchedule", resourceCulture);
            }
        }
        
        public static string ScreenReloadState_Periodic {
            get {
                return ResourceManager.GetString("ScreenReloadState_Periodic", resourceCulture);
            }
        }
        
        public static string ScreenshotDialog_AnErrorOccurredWhileSavingTheScreenshot_ {
            get {
                return ResourceManager.GetString("ScreenshotDialog_AnErrorOccurredWhileSavingTheScreenshot_", resourceCulture);
            }
        }
        
        public static string ScreenshotDialog_AnErrorOccurredWhileSavingTheScreenshot_ThisCanHappenIfTheDe {
            get {
                return ResourceManager.GetString("ScreenshotDialog_AnErrorOccurredWhileSavingTheScreenshot_ThisCanHappenIfTheDe", resourceCulture);
            }
        }
        
        public static string ScreenshotDialog_Screenshot {
            get {
                return ResourceManager.GetString("ScreenshotDialog_Screenshot", resourceCulture);
            }
        }
        
        public static string ScreenshotDialog_WhereDoYouWantToSaveTheScreenshot_ {
            get {
                return ResourceManager.GetString("ScreenshotDialog_WhereDoYouWantToSaveTheScreenshot_", resourceCulture);
            }
        }
        
        public static string ScreenSizeInfo_ScreenSizeHeightMustBeAtLeast_0_ {
            get {
                return ResourceManager.GetString("ScreenSizeInfo_ScreenSizeHeightMustBeAtLeast_0_", resourceCulture);
            }
        }
        
        public static string ScreenSizeInfo_ScreenSizeWidthMustBeAtLeast_0_ {
            get {
                return ResourceManager.GetString("ScreenSizeInfo_ScreenSizeWidthMustBeAtLeast_0_", resourceCulture);
            }
        }
        
        public static string ScriptEditor_EmptyStateText {
            get {
                return ResourceManager.GetString("ScriptEditor_EmptyStateText", resourceCulture);
            }
        }
        
        public static string ScriptEvaluator_TheRequestedFunction_0_DoesNotExist_ {
            get {
                return ResourceManager.GetString("ScriptEvaluator_TheRequestedFunction_0_DoesNotExist_", resourceCulture);
            }
        }
        
        public static string ScriptPropertyEditor_AreYouSureYouWantToRemoveScriptForThisEvent_ {
            get {
                return ResourceManager.GetString("ScriptPropertyEditor_AreYouSureYouWantToRemoveScriptForThisEvent_", resourceCulture);
            }
        }
        
        public static string ScriptPropertyEditor_DefineWhatHappensWhenControlGetsThisEventType {
            get {
                return ResourceManager.GetString("ScriptPropertyEditor_DefineWhatHappensWhenControlGetsThisEventType", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_0_variable {
            get {
                return ResourceManager.GetString("SearchBoxDialog_0_variable", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_AboutObdenix {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AboutObdenix", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_Add_0 {
            get {
                return ResourceManager.GetString("SearchBoxDialog_Add_0", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_AddControlsDataSourcesVariablesScripts {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AddControlsDataSourcesVariablesScripts", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_AddDataflow {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AddDataflow", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_AddDropboxResource {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AddDropboxResource", resourceCulture);
            }
        }
    }
}
