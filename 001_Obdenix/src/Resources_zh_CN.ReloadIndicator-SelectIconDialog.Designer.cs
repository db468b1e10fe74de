namespace Obdenix {
    using System;
    
    
    public partial class Resources_zh_CN {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Defines the criterion according to the data source is loaded. ähnelt.
        /// </summary>
        public static string ReloadIndicator_DefinesTheCriterionAccordingToWhichTheDataSourceIsLoaded_ {
            get {
                return ResourceManager.GetString("ReloadIndicator_DefinesTheCriterionAccordingToWhichTheDataSourceIsLoaded_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Enabled ähnelt.
        /// </summary>
        public static string ReloadIndicator_Enabled {
            get {
                return ResourceManager.GetString("ReloadIndicator_Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reload interval (in sec) ähnelt.
        /// </summary>
        public static string ReloadIndicator_ReloadInterval_inSec_ {
            get {
                return ResourceManager.GetString("ReloadIndicator_ReloadInterval_inSec_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reload state ähnelt.
        /// </summary>
        public static string ReloadIndicator_ReloadState {
            get {
                return ResourceManager.GetString("ReloadIndicator_ReloadState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remove this Datasource from all Reload Flows! ähnelt.
        /// </summary>
        public static string ReloadIndicator_RemoveThisDatasourceFromAllReloadFlows_ {
            get {
                return ResourceManager.GetString("ReloadIndicator_RemoveThisDatasourceFromAllReloadFlows_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resetted reload state (since the datasource is not loaded from any reload flow) ähnelt.
        /// </summary>
        public static string ReloadIndicator_ResettedReloadState_SinceTheDatasourceIsNotLoadedFromAnyRelo {
            get {
                return ResourceManager.GetString("ReloadIndicator_ResettedReloadState_SinceTheDatasourceIsNotLoadedFromAnyRelo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sources are only available for dataflows! ähnelt.
        /// </summary>
        public static string ReloadIndicator_SourcesAreOnlyAvailableForDataflows_ {
            get {
                return ResourceManager.GetString("ReloadIndicator_SourcesAreOnlyAvailableForDataflows_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You need to define a valid value as reload interval for the list datatype! ähnelt.
        /// </summary>
        public static string ReloadIndicator_YouNeedToDefineAValidValueAsReloadIntervalForTheListDataType {
            get {
                return ResourceManager.GetString("ReloadIndicator_YouNeedToDefineAValidValueAsReloadIntervalForTheListDataType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die on dataflow_source ähnelt.
        /// </summary>
        public static string ReloadState_OnDataflowSource {
            get {
                return ResourceManager.GetString("ReloadState_OnDataflowSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die on reload_flow ähnelt.
        /// </summary>
        public static string ReloadState_OnReloadFlow {
            get {
                return ResourceManager.GetString("ReloadState_OnReloadFlow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die on startup ähnelt.
        /// </summary>
        public static string ReloadState_OnStartup {
            get {
                return ResourceManager.GetString("ReloadState_OnStartup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die periodic ähnelt.
        /// </summary>
        public static string ReloadState_Periodic {
            get {
                return ResourceManager.GetString("ReloadState_Periodic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown ähnelt.
        /// </summary>
        public static string ReloadState_Unknown {
            get {
                return ResourceManager.GetString("ReloadState_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die New name ähnelt.
        /// </summary>
        public static string RenameVariableDialog_NewName {
            get {
                return ResourceManager.GetString("RenameVariableDialog_NewName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rename variable ähnelt.
        /// </summary>
        public static string RenameVariableDialog_RenameVariable {
            get {
                return ResourceManager.GetString("RenameVariableDialog_RenameVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Variable name is missing! ähnelt.
        /// </summary>
        public static string RenameVariableDialog_VariableNameIsMissing_ {
            get {
                return ResourceManager.GetString("RenameVariableDialog_VariableNameIsMissing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The resource is invalid! ähnelt.
        /// </summary>
        public static string ResourceBasedReloadableListElementInfo_ResourceIsInvalid_ {
            get {
                return ResourceManager.GetString("ResourceBasedReloadableListElementInfo_ResourceIsInvalid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manage different files ähnelt.
        /// </summary>
        public static string ResourceInfoCollectionExtensions_Add_ManageDifferentFiles {
            get {
                return ResourceManager.GetString("ResourceInfoCollectionExtensions_Add_ManageDifferentFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resources ähnelt.
        /// </summary>
        public static string ResourceInfoCollectionExtensions_Resources {
            get {
                return ResourceManager.GetString("ResourceInfoCollectionExtensions_Resources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select resource ähnelt.
        /// </summary>
        public static string ResourcePropertyEditor_SelectResource {
            get {
                return ResourceManager.GetString("ResourcePropertyEditor_SelectResource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Base URL ähnelt.
        /// </summary>
        public static string ResourceSelector_BaseUrl {
            get {
                return ResourceManager.GetString("ResourceSelector_BaseUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Content headers will only be sent, if content is allowed. This is not true for Http-Get requests. ähnelt.
        /// </summary>
        public static string ResourceSelector_ContentHeadersWillOnlyBeSent_IfContentIsAllowed_ThisIsNotTru {
            get {
                return ResourceManager.GetString("ResourceSelector_ContentHeadersWillOnlyBeSent_IfContentIsAllowed_ThisIsNotTru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Could not add header(s)! ähnelt.
        /// </summary>
        public static string ResourceSelector_CouldNotAddHeaders_ {
            get {
                return ResourceManager.GetString("ResourceSelector_CouldNotAddHeaders_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You can define request headers or body here. ähnelt.
        /// </summary>
        public static string ResourceSelector_DefineRequestHeadersOrBody {
            get {
                return ResourceManager.GetString("ResourceSelector_DefineRequestHeadersOrBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die einem Beispiel für einen UNC-Pfad ähnelt.
        /// </summary>
        public static string ResourceSelector_EnterUncPathLike {
            get {
                return ResourceManager.GetString("ResourceSelector_EnterUncPathLike", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Handled automatically ähnelt.
        /// </summary>
        public static string ResourceSelector_HandledAutomatically {
            get {
                return ResourceManager.GetString("ResourceSelector_HandledAutomatically", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Here you can define where the file is located. Please note that the type of the fileresource going to decide of the filelike behaviour of all related elements (e.g. files on a network share need to be defined as SMBFile Resource). Nevertheless the automatic mimetype detection usually matches the user expectations, you can always override it, to gain even more controll. ähnelt.
        /// </summary>
        public static string ResourceSelector_HereYouCanDefineWhereTheFileIsLocated_PleaseNoteThatTheType_ {
            get {
                return ResourceManager.GetString("ResourceSelector_HereYouCanDefineWhereTheFileIsLocated_PleaseNoteThatTheType_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Http Method ähnelt.
        /// </summary>
        public static string ResourceSelector_HttpMethod {
            get {
                return ResourceManager.GetString("ResourceSelector_HttpMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key/Value cannot be empty! ähnelt.
        /// </summary>
        public static string ResourceSelector_KeyvalueCannotBeEmpty_ {
            get {
                return ResourceManager.GetString("ResourceSelector_KeyvalueCannotBeEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please enter a valid filepath! ähnelt.
        /// </summary>
        public static string ResourceSelector_PleaseEnterAValidFilepath_ {
            get {
                return ResourceManager.GetString("ResourceSelector_PleaseEnterAValidFilepath_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please enter a valid URL! ähnelt.
        /// </summary>
        public static string ResourceSelector_PleaseEnterAValidURL_ {
            get {
                return ResourceManager.GetString("ResourceSelector_PleaseEnterAValidURL_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The path of the URL. «Example: en-us /use-cases/subject-matter-experts/»! ähnelt.
        /// </summary>
        public static string ResourceSelector_ThePathOfTheUrl_Example_en_use_cases_subject_matter_experts_ {
            get {
                return ResourceManager.GetString("ResourceSelector_ThePathOfTheUrl_Example_en_use_cases_subject_matter_experts_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The scheme and the host of the URL. ähnelt.
        /// </summary>
        public static string ResourceSelector_TheSchemeAndTheHostOfTheUrl_Example_Http_www_obdenix_com_ {
            get {
                return ResourceManager.GetString("ResourceSelector_TheSchemeAndTheHostOfTheUrl_Example_Http_www_obdenix_com_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The username is empty. On the Box, the loading of data will not be possible without credentials! ähnelt.
        /// </summary>
        public static string ResourceSelector_TheUsernameIsEmpty_OnTheBoxTheLoadingOfDataWillNotBePossible {
            get {
                return ResourceManager.GetString("ResourceSelector_TheUsernameIsEmpty_OnTheBoxTheLoadingOfDataWillNotBePossible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This header name is already specified! ähnelt.
        /// </summary>
        public static string ResourceSelector_ThisHeaderNameIsAlreadySpecified_ {
            get {
                return ResourceManager.GetString("ResourceSelector_ThisHeaderNameIsAlreadySpecified_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die URL path ähnelt.
        /// </summary>
        public static string ResourceSelector_UrlPath {
            get {
                return ResourceManager.GetString("ResourceSelector_UrlPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Username is required, if you connect to a file on a network share! ähnelt.
        /// </summary>
        public static string ResourceSelector_UsernameIsRequiredToConnectToANetworkShareFile_ {
            get {
                return ResourceManager.GetString("ResourceSelector_UsernameIsRequiredToConnectToANetworkShareFile_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Connection error! ähnelt.
        /// </summary>
        public static string RestClient_ConnectionError_ {
            get {
                return ResourceManager.GetString("RestClient_ConnectionError_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Transmitting package! ähnelt.
        /// </summary>
        public static string RestClient_TransmittingPackage_ {
            get {
                return ResourceManager.GetString("RestClient_TransmittingPackage_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown error occurred during uploading the package bundle! HTTP Status: {0}, Body: {1} ähnelt.
        /// </summary>
        public static string RestClient_UnknownErrorOccurredDuringUploadingThePackageBundle_HTTPStat {
            get {
                return ResourceManager.GetString("RestClient_UnknownErrorOccurredDuringUploadingThePackageBundle_HTTPStat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Additional warning(s) ähnelt.
        /// </summary>
        public static string ResultExtensions_AdditionalWarnings_ {
            get {
                return ResourceManager.GetString("ResultExtensions_AdditionalWarnings_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Do you still want to continue? ähnelt.
        /// </summary>
        public static string ResultExtensions_DoYouStillWantToContinue_ {
            get {
                return ResourceManager.GetString("ResultExtensions_DoYouStillWantToContinue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Failed with error(s) ähnelt.
        /// </summary>
        public static string ResultExtensions_FailedWithErrors_ {
            get {
                return ResourceManager.GetString("ResultExtensions_FailedWithErrors_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please check the following issue(s) reported by the Custom List ähnelt.
        /// </summary>
        public static string ResultExtensions_PleaseCheckTheFollowingIssuesReportedByTheCustomList_ {
            get {
                return ResourceManager.GetString("ResultExtensions_PleaseCheckTheFollowingIssuesReportedByTheCustomList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Succeeded with warning(s) ähnelt.
        /// </summary>
        public static string ResultExtensions_SucceededWithWarnings_ {
            get {
                return ResourceManager.GetString("ResultExtensions_SucceededWithWarnings_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The communication with the Custom List ähnelt.
        /// </summary>
        public static string ResultExtensions_TheCommunicationWithTheCustomList {
            get {
                return ResourceManager.GetString("ResultExtensions_TheCommunicationWithTheCustomList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Character count ähnelt.
        /// </summary>
        public static string RetroFlipperBlockInfo_CharacterCount {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_CharacterCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Flip randomly ähnelt.
        /// </summary>
        public static string RetroFlipperBlockInfo_FlipRandomly {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_FlipRandomly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Flip speed ähnelt.
        /// </summary>
        public static string RetroFlipperBlockInfo_FlipSpeed {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_FlipSpeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Retroflipper block length is very high! ähnelt.
        /// </summary>
        public static string RetroFlipperBlockInfo_RetroFlipperBlockLengthIsVeryHigh_ {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_RetroFlipperBlockLengthIsVeryHigh_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Retroflipper block length must not be a negative value! ähnelt.
        /// </summary>
        public static string RetroFlipperBlockInfo_RetroFlipperBlockLengthMustNotBeANegativeValue_ {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_RetroFlipperBlockLengthMustNotBeANegativeValue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start value must be between 0.1 and 0.9! ähnelt.
        /// </summary>
        public static string RetroFlipperBlockInfo_StartValueMustBeBetween0_1And0_9_ {
            get {
                return ResourceManager.GetString("RetroFlipperBlockInfo_StartValueMustBeBetween0_1And0_9_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Boolean is returned. ähnelt.
        /// </summary>
        public static string ReturnTypeClrToToolTipConverter_BooleanIsReturned_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_BooleanIsReturned_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Color is returned. ähnelt.
        /// </summary>
        public static string ReturnTypeClrToToolTipConverter_ColorIsReturned_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_ColorIsReturned_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lua date is returned. ähnelt.
        /// </summary>
        public static string ReturnTypeClrToToolTipConverter_LuaDateIsReturned_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_LuaDateIsReturned_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No return here. ähnelt.
        /// </summary>
        public static string ReturnTypeClrToToolTipConverter_NoReturnHere_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_NoReturnHere_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Number is returned. ähnelt.
        /// </summary>
        public static string ReturnTypeClrToToolTipConverter_NumberIsReturned_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_NumberIsReturned_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die String is returned. ähnelt.
        /// </summary>
        public static string ReturnTypeClrToToolTipConverter_StringIsReturned_ {
            get {
                return ResourceManager.GetString("ReturnTypeClrToToolTipConverter_StringIsReturned_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resource property must be defined for the rich text viewer! ähnelt.
        /// </summary>
        public static string RichTextInfo_ResourcePropertyMustBeDefinedForTheRichTextViewer_ {
            get {
                return ResourceManager.GetString("RichTextInfo_ResourcePropertyMustBeDefinedForTheRichTextViewer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At least one control name &quot;{0}&quot; is not a valid name! ähnelt.
        /// </summary>
        public static string RootInfo_AtLeastOneControlName_0_IsNotAValidName_ {
            get {
                return ResourceManager.GetString("RootInfo_AtLeastOneControlName_0_IsNotAValidName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At least one name &quot;{0}&quot;  is defined more than once for data elements and controls! ähnelt.
        /// </summary>
        public static string RootInfo_AtLeastOneName_0_IsDefinedMoreThanOnceForDataElementsAndCont {
            get {
                return ResourceManager.GetString("RootInfo_AtLeastOneName_0_IsDefinedMoreThanOnceForDataElementsAndCont", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Background image ähnelt.
        /// </summary>
        public static string RootInfo_BackgroundImage {
            get {
                return ResourceManager.GetString("RootInfo_BackgroundImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Background image opacity ähnelt.
        /// </summary>
        public static string RootInfo_BackgroundImageOpacity {
            get {
                return ResourceManager.GetString("RootInfo_BackgroundImageOpacity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Background image stretch ähnelt.
        /// </summary>
        public static string RootInfo_BackgroundImageStretch {
            get {
                return ResourceManager.GetString("RootInfo_BackgroundImageStretch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please provide an IP address or DNS name! ähnelt.
        /// </summary>
        public static string S7ConnectionInfo_IPEmpty {
            get {
                return ResourceManager.GetString("S7ConnectionInfo_IPEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please specify at least one variable! ähnelt.
        /// </summary>
        public static string S7ListElementInfo_PleaseSpecifyAtLeastOneVariable_ {
            get {
                return ResourceManager.GetString("S7ListElementInfo_PleaseSpecifyAtLeastOneVariable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die An unexpected error occurred: {0} ähnelt.
        /// </summary>
        public static string S7ListElementPrimitiveVariableInfo_AnUnexpectedErrorOccured_0_ {
            get {
                return ResourceManager.GetString("S7ListElementPrimitiveVariableInfo_AnUnexpectedErrorOccured_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please specify an offset! ähnelt.
        /// </summary>
        public static string S7ListElementPrimitiveVariableInfo_PleaseSpecifyAnOffset_ {
            get {
                return ResourceManager.GetString("S7ListElementPrimitiveVariableInfo_PleaseSpecifyAnOffset_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You have to specify a name for the variable! ähnelt.
        /// </summary>
        public static string S7ListElementPrimitiveVariableInfo_YouHaveToSpecifyANameForTheVariable_ {
            get {
                return ResourceManager.GetString("S7ListElementPrimitiveVariableInfo_YouHaveToSpecifyANameForTheVariable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown access type ähnelt.
        /// </summary>
        public static string SapListElementInfoHelper_UnknownAccessType {
            get {
                return ResourceManager.GetString("SapListElementInfoHelper_UnknownAccessType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Activation script ähnelt.
        /// </summary>
        public static string ScreenInfo_ActivationScript {
            get {
                return ResourceManager.GetString("ScreenInfo_ActivationScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please add a title to all screens! ähnelt.
        /// </summary>
        public static string ScreenInfo_PleaseAddATitleToAllScreens_ {
            get {
                return ResourceManager.GetString("ScreenInfo_PleaseAddATitleToAllScreens_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen ähnelt.
        /// </summary>
        public static string ScreenInfo_Screen {
            get {
                return ResourceManager.GetString("ScreenInfo_Screen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen background image opacity must be between 0 and 1! ähnelt.
        /// </summary>
        public static string ScreenInfo_ScreenBackgroundImageOpacityMustBeBetween0And1_ {
            get {
                return ResourceManager.GetString("ScreenInfo_ScreenBackgroundImageOpacityMustBeBetween0And1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen duration (in seconds) ähnelt.
        /// </summary>
        public static string ScreenInfo_ScreenDuration_inSeconds_ {
            get {
                return ResourceManager.GetString("ScreenInfo_ScreenDuration_inSeconds_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen duration must be at least 3 seconds long! ähnelt.
        /// </summary>
        public static string ScreenInfo_ScreenDurationMustBeAtLeast3SecondsLong_ {
            get {
                return ResourceManager.GetString("ScreenInfo_ScreenDurationMustBeAtLeast3SecondsLong_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen duration must not be a negative value! ähnelt.
        /// </summary>
        public static string ScreenInfo_ScreenDurationMustNotBeANegativeValue_ {
            get {
                return ResourceManager.GetString("ScreenInfo_ScreenDurationMustNotBeANegativeValue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen ähnelt.
        /// </summary>
        public static string ScreenInfo_ScreenName {
            get {
                return ResourceManager.GetString("ScreenInfo_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Skip ähnelt.
        /// </summary>
        public static string ScreenInfo_Skip {
            get {
                return ResourceManager.GetString("ScreenInfo_Skip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Transition ähnelt.
        /// </summary>
        public static string ScreenInfo_Transition {
            get {
                return ResourceManager.GetString("ScreenInfo_Transition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At least one screen has to be enabled! ähnelt.
        /// </summary>
        public static string ScreenInfoCollection_AtLeastOneScreenHasToBeEnabled_ {
            get {
                return ResourceManager.GetString("ScreenInfoCollection_AtLeastOneScreenHasToBeEnabled_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The first screen must not define a move-over-effect. It will be replaced by an empty move-over-effect! ähnelt.
        /// </summary>
        public static string ScreenInfoCollection_TheFirstScreenMustNotDefineAMoveOverEffect_ItWillBeReplacedB {
            get {
                return ResourceManager.GetString("ScreenInfoCollection_TheFirstScreenMustNotDefineAMoveOverEffect_ItWillBeReplacedB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The Stitle &quot;{0}&quot; is assigned multiple times! ähnelt.
        /// </summary>
        public static string ScreenInfoCollection_TheStitle_0_IsAssignedMultipleTimes_ {
            get {
                return ResourceManager.GetString("ScreenInfoCollection_TheStitle_0_IsAssignedMultipleTimes_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manage different screens and used controls ähnelt.
        /// </summary>
        public static string ScreenInfoCollectionExtensions_ManageDifferentScreensAndUsedControls {
            get {
                return ResourceManager.GetString("ScreenInfoCollectionExtensions_ManageDifferentScreensAndUsedControls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Direct indexing of screens is not possible! ähnelt.
        /// </summary>
        public static string ScreenListUserData_DirectIndexingOfScreensIsNotPossible_ {
            get {
                return ResourceManager.GetString("ScreenListUserData_DirectIndexingOfScreensIsNotPossible_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The index value is not valid. ähnelt.
        /// </summary>
        public static string ScreenListUserData_IndexValueIsNotValid_ {
            get {
                return ResourceManager.GetString("ScreenListUserData_IndexValueIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The index value is out of range. ähnelt.
        /// </summary>
        public static string ScreenListUserData_IndexValueIsOutOfRange_ {
            get {
                return ResourceManager.GetString("ScreenListUserData_IndexValueIsOutOfRange_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die New screens can not be defined. ähnelt.
        /// </summary>
        public static string ScreenListUserData_NewScreensCannotBeDefined_ {
            get {
                return ResourceManager.GetString("ScreenListUserData_NewScreensCannotBeDefined_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The screen title is not valid. ähnelt.
        /// </summary>
        public static string ScreenListUserData_ScreenTitleIsNotValid_ {
            get {
                return ResourceManager.GetString("ScreenListUserData_ScreenTitleIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die An error occurred while saving the screenshot. ähnelt.
        /// </summary>
        public static string ScreenshotDialog_AnErrorOccurredWhileSavingTheScreenshot_ {
            get {
                return ResourceManager.GetString("ScreenshotDialog_AnErrorOccurredWhileSavingTheScreenshot_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die An error occurred while saving the screenshot. This can happen if the destination file is opened in another application. ähnelt.
        /// </summary>
        public static string ScreenshotDialog_AnErrorOccurredWhileSavingTheScreenshot_ThisCanHappenIfTheDe {
            get {
                return ResourceManager.GetString("ScreenshotDialog_AnErrorOccurredWhileSavingTheScreenshot_ThisCanHappenIfTheDe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screenshot ähnelt.
        /// </summary>
        public static string ScreenshotDialog_Screenshot {
            get {
                return ResourceManager.GetString("ScreenshotDialog_Screenshot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Where do you want to save the screenshot? ähnelt.
        /// </summary>
        public static string ScreenshotDialog_WhereDoYouWantToSaveTheScreenshot_ {
            get {
                return ResourceManager.GetString("ScreenshotDialog_WhereDoYouWantToSaveTheScreenshot_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen size height must be at least {0}! ähnelt.
        /// </summary>
        public static string ScreenSizeInfo_ScreenSizeHeightMustBeAtLeast_0_ {
            get {
                return ResourceManager.GetString("ScreenSizeInfo_ScreenSizeHeightMustBeAtLeast_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen size width must be at least {0}! ähnelt.
        /// </summary>
        public static string ScreenSizeInfo_ScreenSizeWidthMustBeAtLeast_0_ {
            get {
                return ResourceManager.GetString("ScreenSizeInfo_ScreenSizeWidthMustBeAtLeast_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The requested function &apos;{0}&apos; does not exist ähnelt.
        /// </summary>
        public static string ScriptEvaluator_TheRequestedFunction_0_DoesNotExist_ {
            get {
                return ResourceManager.GetString("ScriptEvaluator_TheRequestedFunction_0_DoesNotExist_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Are you sure, you want to remove the script for this event? ähnelt.
        /// </summary>
        public static string ScriptPropertyEditor_AreYouSureYouWantToRemoveScriptForThisEvent_ {
            get {
                return ResourceManager.GetString("ScriptPropertyEditor_AreYouSureYouWantToRemoveScriptForThisEvent_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Define what happens when control gets this event type. ähnelt.
        /// </summary>
        public static string ScriptPropertyEditor_DefineWhatHappensWhenControlGetsThisEventType {
            get {
                return ResourceManager.GetString("ScriptPropertyEditor_DefineWhatHappensWhenControlGetsThisEventType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select chart type ähnelt.
        /// </summary>
        public static string SelectAdvancedChartSeries_SelectChartType {
            get {
                return ResourceManager.GetString("SelectAdvancedChartSeries_SelectChartType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Label column ähnelt.
        /// </summary>
        public static string SelectChartSeriesDialog_LabelColumn {
            get {
                return ResourceManager.GetString("SelectChartSeriesDialog_LabelColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select chart series ähnelt.
        /// </summary>
        public static string SelectChartSeriesDialog_SelectChartSeries {
            get {
                return ResourceManager.GetString("SelectChartSeriesDialog_SelectChartSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select data column dialog ähnelt.
        /// </summary>
        public static string SelectDataColumnDialog_SelectDataColumnDialog {
            get {
                return ResourceManager.GetString("SelectDataColumnDialog_SelectDataColumnDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please first select an object.! ähnelt.
        /// </summary>
        public static string SelectDataDialog_PleaseFirstSelectAnObject_ {
            get {
                return ResourceManager.GetString("SelectDataDialog_PleaseFirstSelectAnObject_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select data ähnelt.
        /// </summary>
        public static string SelectDataDialog_SelectData {
            get {
                return ResourceManager.GetString("SelectDataDialog_SelectData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You need to define a list (tabular) value to bind to selected property! ähnelt.
        /// </summary>
        public static string SelectDataDialog_YouNeedToDefineAList_tabular_ValueToBindToSelectedProperty_ {
            get {
                return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineAList_tabular_ValueToBindToSelectedProperty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You need to define an object value to bind to selected property! ähnelt.
        /// </summary>
        public static string SelectDataDialog_YouNeedToDefineAnObjectValueToBindToSelectedProperty_ {
            get {
                return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineAnObjectValueToBindToSelectedProperty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You need to define a scalar value of type {0} or string to be bound to the selected property! ähnelt.
        /// </summary>
        public static string SelectDataDialog_YouNeedToDefineAScalarValueOfType_0_OrStringToBeBoundToTheSe {
            get {
                return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineAScalarValueOfType_0_OrStringToBeBoundToTheSe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You need to define a single value to bind to selected property! ähnelt.
        /// </summary>
        public static string SelectDataDialog_YouNeedToDefineASingleValueToBindToSelectedProperty_ {
            get {
                return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineASingleValueToBindToSelectedProperty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die &quot;{0}&quot; on the selected box &quot;{1}&quot;. Do you still want to add the box? ähnelt.
        /// </summary>
        public static string SelectDeviceDialog__0_OnTheSelectedBox_1_DoYouStillWantToAddTheBox_ {
            get {
                return ResourceManager.GetString("SelectDeviceDialog__0_OnTheSelectedBox_1_DoYouStillWantToAddTheBox_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Credentials ähnelt.
        /// </summary>
        public static string SelectDeviceDialog_Credentials {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_Credentials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Discovered boxes ähnelt.
        /// </summary>
        public static string SelectDeviceDialog_DiscoveredBoxes {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_DiscoveredBoxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Discovered Edge ähnelt.
        /// </summary>
        public static string SelectDeviceDialog_DiscoveredEdge {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_DiscoveredEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Name or IP address ähnelt.
        /// </summary>
        public static string SelectDeviceDialog_NameOrIPAddress {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_NameOrIPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Obdenix boxes below version 2.0.0.0 are no longer supported! ähnelt.
        /// </summary>
        public static string SelectDeviceDialog_ObdenixBoxesBelowVersion2_0_0_0AreNoLongerSupported_ {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_ObdenixBoxesBelowVersion2_0_0_0AreNoLongerSupported_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select box ähnelt.
        /// </summary>
        public static string SelectDeviceDialog_SelectBox {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_SelectBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select Edge ähnelt.
        /// </summary>
        public static string SelectDeviceDialog_SelectEdge {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_SelectEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The individual password can be found in the packaging of the Obdenix edge. For security, it is advisable to change the password. ähnelt.
        /// </summary>
        public static string SelectDeviceDialog_TheIndividualPasswordCanBeFoundInThePackagingOfTheObdenixE {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_TheIndividualPasswordCanBeFoundInThePackagingOfTheObdenixE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please first select an element for further processing! ähnelt.
        /// </summary>
        public static string SelectElementFromListDialog_PleaseFirstSelectAElementForFurtherProcessing {
            get {
                return ResourceManager.GetString("SelectElementFromListDialog_PleaseFirstSelectAElementForFurtherProcessing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select element ähnelt.
        /// </summary>
        public static string SelectElementFromListDialog_SelectElement {
            get {
                return ResourceManager.GetString("SelectElementFromListDialog_SelectElement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Followed sites ähnelt.
        /// </summary>
        public static string SelectFileDialog_FollowedSites {
            get {
                return ResourceManager.GetString("SelectFileDialog_FollowedSites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Groups ähnelt.
        /// </summary>
        public static string SelectFileDialog_Groups {
            get {
                return ResourceManager.GetString("SelectFileDialog_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No SharePoint drives were found for the current user. ähnelt.
        /// </summary>
        public static string SelectFileDialog_NoSharePointDrivesWereFoundForTheCurrentUser_ {
            get {
                return ResourceManager.GetString("SelectFileDialog_NoSharePointDrivesWereFoundForTheCurrentUser_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please first select a file element for further processing! ähnelt.
        /// </summary>
        public static string SelectFileDialog_PleaseFirstSelectAFileElementForFurtherProcessing_ {
            get {
                return ResourceManager.GetString("SelectFileDialog_PleaseFirstSelectAFileElementForFurtherProcessing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select file ähnelt.
        /// </summary>
        public static string SelectFileDialog_SelectFile {
            get {
                return ResourceManager.GetString("SelectFileDialog_SelectFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Server returned status: {0} - {1} ähnelt.
        /// </summary>
        public static string SelectFileDialog_ServerReturnedStatus_0_1_ {
            get {
                return ResourceManager.GetString("SelectFileDialog_ServerReturnedStatus_0_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shared with you ähnelt.
        /// </summary>
        public static string SelectFileDialog_SharedWithYou {
            get {
                return ResourceManager.GetString("SelectFileDialog_SharedWithYou", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Root ähnelt.
        /// </summary>
        public static string SelectFileDialog_SharePoint_Root {
            get {
                return ResourceManager.GetString("SelectFileDialog_SharePoint_Root", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Categories ähnelt.
        /// </summary>
        public static string SelectIconDialog_Categories {
            get {
                return ResourceManager.GetString("SelectIconDialog_Categories", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die All ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_All {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Arrows ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_Arrows {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Arrows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Business ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_Business {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Business", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Charts and diagrams ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_ChartsAndDiagrams {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_ChartsAndDiagrams", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Devices and hardware ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_DevicesAndHardware {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_DevicesAndHardware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Food and nature ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_FoodAndNature {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_FoodAndNature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Household ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_Household {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Household", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Industry ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_Industry {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Industry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Media and communication ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_MediaAndCommunication {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_MediaAndCommunication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Medical and health ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_MedicalAndHealth {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_MedicalAndHealth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Money ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_Money {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Money", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die People and users ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_PeopleAndUsers {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_PeopleAndUsers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SCADA ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_SCADA {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_SCADA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Software and design ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_SoftwareAndDesign {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_SoftwareAndDesign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Symbols and signs ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_SymbolsAndSigns {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_SymbolsAndSigns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Time ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_Time {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tools ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_Tools {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Tools", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Transportation and logistics ähnelt.
        /// </summary>
        public static string SelectIconDialog_Category_TransportationAndLogistics {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_TransportationAndLogistics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Collection ähnelt.
        /// </summary>
        public static string SelectIconDialog_Collection {
            get {
                return ResourceManager.GetString("SelectIconDialog_Collection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Color1 ähnelt.
        /// </summary>
        public static string SelectIconDialog_Color1 {
            get {
                return ResourceManager.GetString("SelectIconDialog_Color1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Color2 ähnelt.
        /// </summary>
        public static string SelectIconDialog_Color2 {
            get {
                return ResourceManager.GetString("SelectIconDialog_Color2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Icons ähnelt.
        /// </summary>
        public static string SelectIconDialog_Icons {
            get {
                return ResourceManager.GetString("SelectIconDialog_Icons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Loading icon collection... ähnelt.
        /// </summary>
        public static string SelectIconDialog_LoadingIconCollection_ {
            get {
                return ResourceManager.GetString("SelectIconDialog_LoadingIconCollection_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Logistics ähnelt.
        /// </summary>
        public static string SelectIconDialog_Logistics {
            get {
                return ResourceManager.GetString("SelectIconDialog_Logistics", resourceCulture);
            }
        }
    }
}
