namespace Obdenix	{
	public partial class Resources_en_US	{

		public static string ReloadIndicator_DefinesTheCriterionAccordingToWhichTheDataSourceIsLoaded_ {
			get {
				return ResourceManager.GetString("ReloadIndicator_DefinesTheCriterionAccordingToWhichTheDataSourceIsLoaded_", resourceCulture);
			}
		}

		public static string ReloadIndicator_Enabled {
			get {
				return ResourceManager.GetString("ReloadIndicator_Enabled", resourceCulture);
			}
		}

		public static string ReloadIndicator_ReloadInterval_inSec_ {
			get {
				return ResourceManager.GetString("ReloadIndicator_ReloadInterval_inSec_", resourceCulture);
			}
		}

		public static string ReloadIndicator_ReloadState {
			get {
				return ResourceManager.GetString("ReloadIndicator_ReloadState", resourceCulture);
			}
		}

		public static string ReloadIndicator_RemoveThisDatasourceFromAllReloadFlows_ {
			get {
				return ResourceManager.GetString("ReloadIndicator_RemoveThisDatasourceFromAllReloadFlows_", resourceCulture);
			}
		}

		public static string ReloadIndicator_ResettedReloadState_SinceTheDatasourceIsNotLoadedFromAnyRelo {
			get {
				return ResourceManager.GetString("ReloadIndicator_ResettedReloadState_SinceTheDatasourceIsNotLoadedFromAnyRelo", resourceCulture);
			}
		}

		public static string ReloadIndicator_SourcesAreOnlyAvailableForDataflows_ {
			get {
				return ResourceManager.GetString("ReloadIndicator_SourcesAreOnlyAvailableForDataflows_", resourceCulture);
			}
		}

		public static string ReloadIndicator_YouNeedToDefineAValidValueAsReloadIntervalForTheListDataType {
			get {
				return ResourceManager.GetString("ReloadIndicator_YouNeedToDefineAValidValueAsReloadIntervalForTheListDataType", resourceCulture);
			}
		}

		public static string ReloadState_OnDataflowSource {
			get {
				return ResourceManager.GetString("ReloadState_OnDataflowSource", resourceCulture);
			}
		}

		public static string ReloadState_OnReloadFlow {
			get {
				return ResourceManager.GetString("ReloadState_OnReloadFlow", resourceCulture);
			}
		}

		public static string ReloadState_OnStartup {
			get {
				return ResourceManager.GetString("ReloadState_OnStartup", resourceCulture);
			}
		}

		public static string ReloadState_Periodic {
			get {
				return ResourceManager.GetString("ReloadState_Periodic", resourceCulture);
			}
		}

		public static string ReloadState_Unknown {
			get {
				return ResourceManager.GetString("ReloadState_Unknown", resourceCulture);
			}
		}

		public static string RenameVariableDialog_NewName {
			get {
				return ResourceManager.GetString("RenameVariableDialog_NewName", resourceCulture);
			}
		}

		public static string RenameVariableDialog_RenameVariable {
			get {
				return ResourceManager.GetString("RenameVariableDialog_RenameVariable", resourceCulture);
			}
		}

		public static string RenameVariableDialog_VariableNameIsMissing_ {
			get {
				return ResourceManager.GetString("RenameVariableDialog_VariableNameIsMissing_", resourceCulture);
			}
		}

		public static string ResourceBasedReloadableListElementInfo_ResourceIsInvalid_ {
			get {
				return ResourceManager.GetString("ResourceBasedReloadableListElementInfo_ResourceIsInvalid_", resourceCulture);
			}
		}

		public static string ResourceInfoCollectionExtensions_Add_ManageDifferentFiles {
			get {
				return ResourceManager.GetString("ResourceInfoCollectionExtensions_Add_ManageDifferentFiles", resourceCulture);
			}
		}

		public static string ResourceInfoCollectionExtensions_Resources {
			get {
				return ResourceManager.GetString("ResourceInfoCollectionExtensions_Resources", resourceCulture);
			}
		}

		public static string ResourcePropertyEditor_SelectResource {
			get {
				return ResourceManager.GetString("ResourcePropertyEditor_SelectResource", resourceCulture);
			}
		}

		public static string ResourceSelector_BaseUrl {
			get {
				return ResourceManager.GetString("ResourceSelector_BaseUrl", resourceCulture);
			}
		}

		public static string ResourceSelector_ContentHeadersWillOnlyBeSent_IfContentIsAllowed_ThisIsNotTru {
			get {
				return ResourceManager.GetString("ResourceSelector_ContentHeadersWillOnlyBeSent_IfContentIsAllowed_ThisIsNotTru", resourceCulture);
			}
		}

		public static string ResourceSelector_CouldNotAddHeaders_ {
			get {
				return ResourceManager.GetString("ResourceSelector_CouldNotAddHeaders_", resourceCulture);
			}
		}

		public static string ResourceSelector_DefineRequestHeadersOrBody {
			get {
				return ResourceManager.GetString("ResourceSelector_DefineRequestHeadersOrBody", resourceCulture);
			}
		}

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

		public static string SelectAdvancedChartSeries_SelectChartType {
			get {
				return ResourceManager.GetString("SelectAdvancedChartSeries_SelectChartType", resourceCulture);
			}
		}

		public static string SelectChartSeriesDialog_LabelColumn {
			get {
				return ResourceManager.GetString("SelectChartSeriesDialog_LabelColumn", resourceCulture);
			}
		}

		public static string SelectChartSeriesDialog_SelectChartSeries {
			get {
				return ResourceManager.GetString("SelectChartSeriesDialog_SelectChartSeries", resourceCulture);
			}
		}

		public static string SelectDataColumnDialog_SelectDataColumnDialog {
			get {
				return ResourceManager.GetString("SelectDataColumnDialog_SelectDataColumnDialog", resourceCulture);
			}
		}

		public static string SelectDataDialog_PleaseFirstSelectAnObject_ {
			get {
				return ResourceManager.GetString("SelectDataDialog_PleaseFirstSelectAnObject_", resourceCulture);
			}
		}

		public static string SelectDataDialog_SelectData {
			get {
				return ResourceManager.GetString("SelectDataDialog_SelectData", resourceCulture);
			}
		}

		public static string SelectDataDialog_YouNeedToDefineAList_tabular_ValueToBindToSelectedProperty_ {
			get {
				return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineAList_tabular_ValueToBindToSelectedProperty_", resourceCulture);
			}
		}

		public static string SelectDataDialog_YouNeedToDefineAnObjectValueToBindToSelectedProperty_ {
			get {
				return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineAnObjectValueToBindToSelectedProperty_", resourceCulture);
			}
		}

		public static string SelectDataDialog_YouNeedToDefineAScalarValueOfType_0_OrStringToBeBoundToTheSe {
			get {
				return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineAScalarValueOfType_0_OrStringToBeBoundToTheSe", resourceCulture);
			}
		}

		public static string SelectDataDialog_YouNeedToDefineASingleValueToBindToSelectedProperty_ {
			get {
				return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineASingleValueToBindToSelectedProperty_", resourceCulture);
			}
		}

		public static string SelectDeviceDialog__0_OnTheSelectedBox_1_DoYouStillWantToAddTheBox_ {
			get {
				return ResourceManager.GetString("SelectDeviceDialog__0_OnTheSelectedBox_1_DoYouStillWantToAddTheBox_", resourceCulture);
			}
		}

		public static string SelectDeviceDialog_Credentials {
			get {
				return ResourceManager.GetString("SelectDeviceDialog_Credentials", resourceCulture);
			}
		}

		public static string SelectDeviceDialog_DiscoveredBoxes {
			get {
				return ResourceManager.GetString("SelectDeviceDialog_DiscoveredBoxes", resourceCulture);
			}
		}

		public static string SelectDeviceDialog_DiscoveredEdge {
			get {
				return ResourceManager.GetString("SelectDeviceDialog_DiscoveredEdge", resourceCulture);
			}
		}

		public static string SelectDeviceDialog_NameOrIPAddress {
			get {
				return ResourceManager.GetString("SelectDeviceDialog_NameOrIPAddress", resourceCulture);
			}
		}

		public static string SelectDeviceDialog_ObdenixBoxesBelowVersion2_0_0_0AreNoLongerSupported_ {
			get {
				return ResourceManager.GetString("SelectDeviceDialog_ObdenixBoxesBelowVersion2_0_0_0AreNoLongerSupported_", resourceCulture);
			}
		}

		public static string SelectDeviceDialog_SelectBox {
			get {
				return ResourceManager.GetString("SelectDeviceDialog_SelectBox", resourceCulture);
			}
		}

		public static string SelectDeviceDialog_SelectEdge {
			get {
				return ResourceManager.GetString("SelectDeviceDialog_SelectEdge", resourceCulture);
			}
		}

		public static string SelectDeviceDialog_TheIndividualPasswordCanBeFoundInThePackagingOfTheObdenixE {
			get {
				return ResourceManager.GetString("SelectDeviceDialog_TheIndividualPasswordCanBeFoundInThePackagingOfTheObdenixE", resourceCulture);
			}
		}

		public static string SelectElementFromListDialog_PleaseFirstSelectAElementForFurtherProcessing {
			get {
				return ResourceManager.GetString("SelectElementFromListDialog_PleaseFirstSelectAElementForFurtherProcessing", resourceCulture);
			}
		}

		public static string SelectElementFromListDialog_SelectElement {
			get {
				return ResourceManager.GetString("SelectElementFromListDialog_SelectElement", resourceCulture);
			}
		}

		public static string SelectFileDialog_FollowedSites {
			get {
				return ResourceManager.GetString("SelectFileDialog_FollowedSites", resourceCulture);
			}
		}

		public static string SelectFileDialog_Groups {
			get {
				return ResourceManager.GetString("SelectFileDialog_Groups", resourceCulture);
			}
		}

		public static string SelectFileDialog_NoSharePointDrivesWereFoundForTheCurrentUser_ {
			get {
				return ResourceManager.GetString("SelectFileDialog_NoSharePointDrivesWereFoundForTheCurrentUser_", resourceCulture);
			}
		}

		public static string SelectFileDialog_PleaseFirstSelectAFileElementForFurtherProcessing_ {
			get {
				return ResourceManager.GetString("SelectFileDialog_PleaseFirstSelectAFileElementForFurtherProcessing_", resourceCulture);
			}
		}

		public static string SelectFileDialog_SelectFile {
			get {
				return ResourceManager.GetString("SelectFileDialog_SelectFile", resourceCulture);
			}
		}

		public static string SelectFileDialog_ServerReturnedStatus_0_1_ {
			get {
				return ResourceManager.GetString("SelectFileDialog_ServerReturnedStatus_0_1_", resourceCulture);
			}
		}

		public static string SelectFileDialog_SharedWithYou {
			get {
				return ResourceManager.GetString("SelectFileDialog_SharedWithYou", resourceCulture);
			}
		}

		public static string SelectFileDialog_SharePoint_Root {
			get {
				return ResourceManager.GetString("SelectFileDialog_SharePoint_Root", resourceCulture);
			}
		}

		public static string SelectIconDialog_Categories {
			get {
				return ResourceManager.GetString("SelectIconDialog_Categories", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_All {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_All", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_Arrows {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_Arrows", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_Business {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_Business", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_ChartsAndDiagrams {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_ChartsAndDiagrams", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_DevicesAndHardware {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_DevicesAndHardware", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_FoodAndNature {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_FoodAndNature", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_Household {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_Household", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_Industry {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_Industry", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_MediaAndCommunication {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_MediaAndCommunication", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_MedicalAndHealth {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_MedicalAndHealth", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_Money {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_Money", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_PeopleAndUsers {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_PeopleAndUsers", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_SCADA {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_SCADA", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_SoftwareAndDesign {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_SoftwareAndDesign", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_SymbolsAndSigns {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_SymbolsAndSigns", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_Time {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_Time", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_Tools {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_Tools", resourceCulture);
			}
		}

		public static string SelectIconDialog_Category_TransportationAndLogistics {
			get {
				return ResourceManager.GetString("SelectIconDialog_Category_TransportationAndLogistics", resourceCulture);
			}
		}

		public static string SelectIconDialog_Collection {
			get {
				return ResourceManager.GetString("SelectIconDialog_Collection", resourceCulture);
			}
		}

		public static string SelectIconDialog_Color1 {
			get {
				return ResourceManager.GetString("SelectIconDialog_Color1", resourceCulture);
			}
		}

		public static string SelectIconDialog_Color2 {
			get {
				return ResourceManager.GetString("SelectIconDialog_Color2", resourceCulture);
			}
		}

		public static string SelectIconDialog_Icons {
			get {
				return ResourceManager.GetString("SelectIconDialog_Icons", resourceCulture);
			}
		}

		public static string SelectIconDialog_LoadingIconCollection_ {
			get {
				return ResourceManager.GetString("SelectIconDialog_LoadingIconCollection_", resourceCulture);
			}
		}

		public static string SelectIconDialog_Logistics {
			get {
				return ResourceManager.GetString("SelectIconDialog_Logistics", resourceCulture);
			}
		}
	}
}
