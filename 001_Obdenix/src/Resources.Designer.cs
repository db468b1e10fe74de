namespace Obdenix {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    public partial class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obdenix.Localization.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string __General_CameraResolution {
            get {
                return ResourceManager.GetString("__General_CameraResolution", resourceCulture);
            }
        }
        
        public static string _General__0_Error_1_ {
            get {
                return ResourceManager.GetString("_General__0_Error_1_", resourceCulture);
            }
        }
        
        public static string _General__0_IsAlreadyOnTheLatestVersion_ {
            get {
                return ResourceManager.GetString("_General__0_IsAlreadyOnTheLatestVersion_", resourceCulture);
            }
        }
        
        public static string _General__0_IsNotReady_ {
            get {
                return ResourceManager.GetString("_General__0_IsNotReady_", resourceCulture);
            }
        }
        
        public static string _General__0_IsNULL_ {
            get {
                return ResourceManager.GetString("_General__0_IsNULL_", resourceCulture);
            }
        }
        
        public static string _General__0_PB7000_VersionCheckOnUpdateError {
            get {
                return ResourceManager.GetString("_General__0_PB7000_VersionCheckOnUpdateError", resourceCulture);
            }
        }
        
        public static string _General__0_PB7000_VersionCheckOnUpdateErrorUpTo310 {
            get {
                return ResourceManager.GetString("_General__0_PB7000_VersionCheckOnUpdateErrorUpTo310", resourceCulture);
            }
        }
        
        public static string _General__0_StillInstallVersion {
            get {
                return ResourceManager.GetString("_General__0_StillInstallVersion", resourceCulture);
            }
        }
        
        public static string _General__0_StillInstallVersion2 {
            get {
                return ResourceManager.GetString("_General__0_StillInstallVersion2", resourceCulture);
            }
        }
        
        public static string _General__0_UserNeedsSystemSettingsPermission {
            get {
                return ResourceManager.GetString("_General__0_UserNeedsSystemSettingsPermission", resourceCulture);
            }
        }
        
        public static string _General__AccumulatedScriptsOfAllPreviousSubscriptions_ {
            get {
                return ResourceManager.GetString("_General__AccumulatedScriptsOfAllPreviousSubscriptions_", resourceCulture);
            }
        }
        
        public static string _General__calledIfAMessageWasReceived_ {
            get {
                return ResourceManager.GetString("_General__calledIfAMessageWasReceived_", resourceCulture);
            }
        }
        
        public static string _General__chooseLater_ {
            get {
                return ResourceManager.GetString("_General__chooseLater_", resourceCulture);
            }
        }
        
        public static string _General__defaultPortIs_0_ {
            get {
                return ResourceManager.GetString("_General__defaultPortIs_0_", resourceCulture);
            }
        }
        
        public static string _General__input_ {
            get {
                return ResourceManager.GetString("_General__input_", resourceCulture);
            }
        }
        
        public static string _General__invalidType_ {
            get {
                return ResourceManager.GetString("_General__invalidType_", resourceCulture);
            }
        }
        
        public static string _General__n_a_ {
            get {
                return ResourceManager.GetString("_General__n_a_", resourceCulture);
            }
        }
        
        public static string _General__numberOfLastAvailableMessages_ {
            get {
                return ResourceManager.GetString("_General__numberOfLastAvailableMessages_", resourceCulture);
            }
        }
        
        public static string _General_AccessibleViaAPI {
            get {
                return ResourceManager.GetString("_General_AccessibleViaAPI", resourceCulture);
            }
        }
        
        public static string _General_Accumulate {
            get {
                return ResourceManager.GetString("_General_Accumulate", resourceCulture);
            }
        }
        
        public static string _General_AClientCertificateIsNecessaryForOPCUAList_ {
            get {
                return ResourceManager.GetString("_General_AClientCertificateIsNecessaryForOPCUAList_", resourceCulture);
            }
        }
        
        public static string _General_Action {
            get {
                return ResourceManager.GetString("_General_Action", resourceCulture);
            }
        }
        
        public static string _General_Actions {
            get {
                return ResourceManager.GetString("_General_Actions", resourceCulture);
            }
        }
        
        public static string _General_Activate {
            get {
                return ResourceManager.GetString("_General_Activate", resourceCulture);
            }
        }
        
        public static string _General_Active {
            get {
                return ResourceManager.GetString("_General_Active", resourceCulture);
            }
        }
        
        public static string _General_Add {
            get {
                return ResourceManager.GetString("_General_Add", resourceCulture);
            }
        }
        
        public static string _General_Add_Comment {
            get {
                return ResourceManager.GetString("_General_Add_Comment", resourceCulture);
            }
        }
        
        public static string _General_AddAConditionThatHasToBeMatched {
            get {
                return ResourceManager.GetString("_General_AddAConditionThatHasToBeMatched", resourceCulture);
            }
        }
        
        public static string _General_AddANDCondition {
            get {
                return ResourceManager.GetString("_General_AddANDCondition", resourceCulture);
            }
        }
        
        public static string _General_AddANumberToNumberAndReturnTheFinalValue_ {
            get {
                return ResourceManager.GetString("_General_AddANumberToNumberAndReturnTheFinalValue_", resourceCulture);
            }
        }
        
        public static string _General_AddANumberToVariable_ {
            get {
                return ResourceManager.GetString("_General_AddANumberToVariable_", resourceCulture);
            }
        }
        
        public static string _General_AddBoxestoGroup {
            get {
                return ResourceManager.GetString("_General_AddBoxestoGroup", resourceCulture);
            }
        }
        
        public static string _General_AddColumn {
            get {
                return ResourceManager.GetString("_General_AddColumn", resourceCulture);
            }
        }
        
        public static string _General_AddCondition {
            get {
                return ResourceManager.GetString("_General_AddCondition", resourceCulture);
            }
        }
        
        public static string _General_AddDataflow {
            get {
                return ResourceManager.GetString("_General_AddDataflow", resourceCulture);
            }
        }
        
        public static string _General_AddDropboxResource {
            get {
                return ResourceManager.GetString("_General_AddDropboxResource", resourceCulture);
            }
        }
        
        public static string _General_AddExtension {
            get {
                return ResourceManager.GetString("_General_AddExtension", resourceCulture);
            }
        }
        
        public static string _General_AddFlow {
            get {
                return ResourceManager.GetString("_General_AddFlow", resourceCulture);
            }
        }
        
        public static string _General_AddFlowFailureFunction {
            get {
                return ResourceManager.GetString("_General_AddFlowFailureFunction", resourceCulture);
            }
        }
        
        public static string _General_AddFolder {
            get {
                return ResourceManager.GetString("_General_AddFolder", resourceCulture);
            }
        }
        
        public static string _General_AddFormatting {
            get {
                return ResourceManager.GetString("_General_AddFormatting", resourceCulture);
            }
        }
        
        public static string _General_AddGoogleDriveResource {
            get {
                return ResourceManager.GetString("_General_AddGoogleDriveResource", resourceCulture);
            }
        }
        
        public static string _General_AddHubflow {
            get {
                return ResourceManager.GetString("_General_AddHubflow", resourceCulture);
            }
        }
        
        public static string _General_AddingASecondItemWithTheSameTitleIsNotPossible_ {
            get {
                return ResourceManager.GetString("_General_AddingASecondItemWithTheSameTitleIsNotPossible_", resourceCulture);
            }
        }
        
        public static string _General_AddItem {
            get {
                return ResourceManager.GetString("_General_AddItem", resourceCulture);
            }
        }
        
        public static string _General_AddItemInList {
            get {
                return ResourceManager.GetString("_General_AddItemInList", resourceCulture);
            }
        }
        
        public static string _General_AddItemToList_ {
            get {
                return ResourceManager.GetString("_General_AddItemToList_", resourceCulture);
            }
        }
        
        public static string _General_AddItemToSelectedList_ {
            get {
                return ResourceManager.GetString("_General_AddItemToSelectedList_", resourceCulture);
            }
        }
        
        public static string _General_AddList {
            get {
                return ResourceManager.GetString("_General_AddList", resourceCulture);
            }
        }
        
        public static string _General_AddListToObdenixHub {
            get {
                return ResourceManager.GetString("_General_AddListToObdenixHub", resourceCulture);
            }
        }
        
        public static string _General_AddListToVariableList_ {
            get {
                return ResourceManager.GetString("_General_AddListToVariableList_", resourceCulture);
            }
        }
        
        public static string _General_AddLocalResource {
            get {
                return ResourceManager.GetString("_General_AddLocalResource", resourceCulture);
            }
        }
        
        public static string _General_AddLookupColumn {
            get {
                return ResourceManager.GetString("_General_AddLookupColumn", resourceCulture);
            }
        }
        
        public static string _General_AddNetworkShareResource {
            get {
                return ResourceManager.GetString("_General_AddNetworkShareResource", resourceCulture);
            }
        }
        
        public static string _General_AddNewInputForTheJoinFunction {
            get {
                return ResourceManager.GetString("_General_AddNewInputForTheJoinFunction", resourceCulture);
            }
        }
        
        public static string _General_AddOneDriveResource {
            get {
                return ResourceManager.GetString("_General_AddOneDriveResource", resourceCulture);
            }
        }
        
        public static string _General_AddORBlock {
            get {
                return ResourceManager.GetString("_General_AddORBlock", resourceCulture);
            }
        }
        
        public static string _General_AddReloadFlow {
            get {
                return ResourceManager.GetString("_General_AddReloadFlow", resourceCulture);
            }
        }
        
        public static string _General_AddResource {
            get {
                return ResourceManager.GetString("_General_AddResource", resourceCulture);
            }
        }
        
        public static string _General_Address {
            get {
                return ResourceManager.GetString("_General_Address", resourceCulture);
            }
        }
        
        public static string _General_AddRow {
            get {
                return ResourceManager.GetString("_General_AddRow", resourceCulture);
            }
        }
        
        public static string _General_AddRowAtEnd {
            get {
                return ResourceManager.GetString("_General_AddRowAtEnd", resourceCulture);
            }
        }
        
        public static string _General_AddRowAtIndex {
            get {
                return ResourceManager.GetString("_General_AddRowAtIndex", resourceCulture);
            }
        }
        
        public static string _General_AddScreen {
            get {
                return ResourceManager.GetString("_General_AddScreen", resourceCulture);
            }
        }
        
        public static string _General_AddSharePointResource {
            get {
                return ResourceManager.GetString("_General_AddSharePointResource", resourceCulture);
            }
        }
        
        public static string _General_AddsItemToSelectedList_ {
            get {
                return ResourceManager.GetString("_General_AddsItemToSelectedList_", resourceCulture);
            }
        }
        
        public static string _General_AddStep {
            get {
                return ResourceManager.GetString("_General_AddStep", resourceCulture);
            }
        }
        
        public static string _General_AddTheServerCertificateToTheTrustedCertificates_ {
            get {
                return ResourceManager.GetString("_General_AddTheServerCertificateToTheTrustedCertificates_", resourceCulture);
            }
        }
        
        public static string _General_AddVariable {
            get {
                return ResourceManager.GetString("_General_AddVariable", resourceCulture);
            }
        }
        
        public static string _General_AddVariable_1_2_3 {
            get {
                return ResourceManager.GetString("_General_AddVariable_1_2_3", resourceCulture);
            }
        }
        
        public static string _General_AddVariableList {
            get {
                return ResourceManager.GetString("_General_AddVariableList", resourceCulture);
            }
        }
        
        public static string _General_AddVariableListToHubList_ {
            get {
                return ResourceManager.GetString("_General_AddVariableListToHubList_", resourceCulture);
            }
        }
        
        public static string _General_AddWebResource {
            get {
                return ResourceManager.GetString("_General_AddWebResource", resourceCulture);
            }
        }
        
        public static string _General_Advanced {
            get {
                return ResourceManager.GetString("_General_Advanced", resourceCulture);
            }
        }
        
        public static string _General_AFileWithTheName_0_AlreadyExists_DoYouWantToReplaceIt_ {
            get {
                return ResourceManager.GetString("_General_AFileWithTheName_0_AlreadyExists_DoYouWantToReplaceIt_", resourceCulture);
            }
        }
        
        public static string _General_Aggregate {
            get {
                return ResourceManager.GetString("_General_Aggregate", resourceCulture);
            }
        }
        
        public static string _General_AIConsent_Message {
            get {
                return ResourceManager.GetString("_General_AIConsent_Message", resourceCulture);
            }
        }
        
        public static string _General_AIConsent_YesDontAskAgain {
            get {
                return ResourceManager.GetString("_General_AIConsent_YesDontAskAgain", resourceCulture);
            }
        }
        
        public static string _General_AlarmtMitDemInhalt {
            get {
                return ResourceManager.GetString("_General_AlarmtMitDemInhalt", resourceCulture);
            }
        }
        
        public static string _General_ALetter_Word_OrLineOfText_ {
            get {
                return ResourceManager.GetString("_General_ALetter_Word_OrLineOfText_", resourceCulture);
            }
        }
        
        public static string _General_ALetter_Word_OrLineOfText_WithPlaceholders {
            get {
                return ResourceManager.GetString("_General_ALetter_Word_OrLineOfText_WithPlaceholders", resourceCulture);
            }
        }
        
        public static string _General_AlignHorizontal {
            get {
                return ResourceManager.GetString("_General_AlignHorizontal", resourceCulture);
            }
        }
        
        public static string _General_AlignVertical {
            get {
                return ResourceManager.GetString("_General_AlignVertical", resourceCulture);
            }
        }
        
        public static string _General_All {
            get {
                return ResourceManager.GetString("_General_All", resourceCulture);
            }
        }
        
        public static string _General_AllHubflowsAreUsedInScripts {
            get {
                return ResourceManager.GetString("_General_AllHubflowsAreUsedInScripts", resourceCulture);
            }
        }
        
        public static string _General_AllMessages_Advanced_ {
            get {
                return ResourceManager.GetString("_General_AllMessages_Advanced_", resourceCulture);
            }
        }
        
        public static string _General_AllowAllCertificates {
            get {
                return ResourceManager.GetString("_General_AllowAllCertificates", resourceCulture);
            }
        }
        
        public static string _General_AllowAllCertificatesIsSetGloballyForAllElements_ThisHasNoEff {
            get {
                return ResourceManager.GetString("_General_AllowAllCertificatesIsSetGloballyForAllElements_ThisHasNoEff", resourceCulture);
            }
        }
        
        public static string _General_AllowCloudCommunication {
            get {
                return ResourceManager.GetString("_General_AllowCloudCommunication", resourceCulture);
            }
        }
        
        public static string _General_AllowCrossPlatformUsage {
            get {
                return ResourceManager.GetString("_General_AllowCrossPlatformUsage", resourceCulture);
            }
        }
        
        public static string _General_AllowCrossPlatformUsageIsSetGloballyForAllElements_ThisHasNoEff {
            get {
                return ResourceManager.GetString("_General_AllowCrossPlatformUsageIsSetGloballyForAllElements_ThisHasNoEff", resourceCulture);
            }
        }
        
        public static string _General_AllowEmptyValues {
            get {
                return ResourceManager.GetString("_General_AllowEmptyValues", resourceCulture);
            }
        }
        
        public static string _General_AllTileControls {
            get {
                return ResourceManager.GetString("_General_AllTileControls", resourceCulture);
            }
        }
        
        public static string _General_AlternateDNS {
            get {
                return ResourceManager.GetString("_General_AlternateDNS", resourceCulture);
            }
        }
        
        public static string _General_AND {
            get {
                return ResourceManager.GetString("_General_AND", resourceCulture);
            }
        }
        
        public static string _General_And2 {
            get {
                return ResourceManager.GetString("_General_And2", resourceCulture);
            }
        }
        
        public static string _General_AndContent {
            get {
                return ResourceManager.GetString("_General_AndContent", resourceCulture);
            }
        }
        
        public static string _General_AndCreate {
            get {
                return ResourceManager.GetString("_General_AndCreate", resourceCulture);
            }
        }
        
        public static string _General_AnDerAdresse {
            get {
                return ResourceManager.GetString("_General_AnDerAdresse", resourceCulture);
            }
        }
        
        public static string _General_AndMessage {
            get {
                return ResourceManager.GetString("_General_AndMessage", resourceCulture);
            }
        }
        
        public static string _General_AndRepeatBehaviour {
            get {
                return ResourceManager.GetString("_General_AndRepeatBehaviour", resourceCulture);
            }
        }
        
        public static string _General_AndReturnParameters {
            get {
                return ResourceManager.GetString("_General_AndReturnParameters", resourceCulture);
            }
        }
        
        public static string _General_AndValueOfType {
            get {
                return ResourceManager.GetString("_General_AndValueOfType", resourceCulture);
            }
        }
        
        public static string _General_AnErrorOccurredDuringExecutingTheRequestedOperation_0_1_ {
            get {
                return ResourceManager.GetString("_General_AnErrorOccurredDuringExecutingTheRequestedOperation_0_1_", resourceCulture);
            }
        }
        
        public static string _General_AnErrorOccurredDuringExecutingTheRequestedOperationForTheCustomList {
            get {
                return ResourceManager.GetString("_General_AnErrorOccurredDuringExecutingTheRequestedOperationForTheCustomList", resourceCulture);
            }
        }
        
        public static string _General_AnErrorOccurredWhenAdjustingTheConnectionInformationOfTheVis {
            get {
                return ResourceManager.GetString("_General_AnErrorOccurredWhenAdjustingTheConnectionInformationOfTheVis", resourceCulture);
            }
        }
        
        public static string _General_AnErrorOccurredWhenRequestingTheToken_TheServerRespondedWith {
            get {
                return ResourceManager.GetString("_General_AnErrorOccurredWhenRequestingTheToken_TheServerRespondedWith", resourceCulture);
            }
        }
        
        public static string _General_AnErrorOccurredWhileSaving_ {
            get {
                return ResourceManager.GetString("_General_AnErrorOccurredWhileSaving_", resourceCulture);
            }
        }
        
        public static string _General_Animate {
            get {
                return ResourceManager.GetString("_General_Animate", resourceCulture);
            }
        }
        
        public static string _General_AnimateControl {
            get {
                return ResourceManager.GetString("_General_AnimateControl", resourceCulture);
            }
        }
        
        public static string _General_AnimateTheGivenControl_ {
            get {
                return ResourceManager.GetString("_General_AnimateTheGivenControl_", resourceCulture);
            }
        }
        
        public static string _General_Animation {
            get {
                return ResourceManager.GetString("_General_Animation", resourceCulture);
            }
        }
        
        public static string _General_AnimationSteps {
            get {
                return ResourceManager.GetString("_General_AnimationSteps", resourceCulture);
            }
        }
        
        public static string _General_Answer_1 {
            get {
                return ResourceManager.GetString("_General_Answer_1", resourceCulture);
            }
        }
        
        public static string _General_Answer_2_1 {
            get {
                return ResourceManager.GetString("_General_Answer_2_1", resourceCulture);
            }
        }
        
        public static string _General_ANumber_ {
            get {
                return ResourceManager.GetString("_General_ANumber_", resourceCulture);
            }
        }
        
        public static string _General_ANumberBetween0And255_ {
            get {
                return ResourceManager.GetString("_General_ANumberBetween0And255_", resourceCulture);
            }
        }
        
        public static string _General_API {
            get {
                return ResourceManager.GetString("_General_API", resourceCulture);
            }
        }
        
        public static string _General_Appearance {
            get {
                return ResourceManager.GetString("_General_Appearance", resourceCulture);
            }
        }
        
        public static string _General_AppendEntry {
            get {
                return ResourceManager.GetString("_General_AppendEntry", resourceCulture);
            }
        }
        
        public static string _General_AppendEntryToHubList_ {
            get {
                return ResourceManager.GetString("_General_AppendEntryToHubList_", resourceCulture);
            }
        }
        
        public static string _General_AppendSomeTextToVariable_ {
            get {
                return ResourceManager.GetString("_General_AppendSomeTextToVariable_", resourceCulture);
            }
        }
        
        public static string _General_AppendsTheProvidedDataSetToTheTable_ {
            get {
                return ResourceManager.GetString("_General_AppendsTheProvidedDataSetToTheTable_", resourceCulture);
            }
        }
        
        public static string _General_AppendText {
            get {
                return ResourceManager.GetString("_General_AppendText", resourceCulture);
            }
        }
        
        public static string _General_ApplicationIsBeingClosed_ {
            get {
                return ResourceManager.GetString("_General_ApplicationIsBeingClosed_", resourceCulture);
            }
        }
        
        public static string _General_ApplyToAll {
            get {
                return ResourceManager.GetString("_General_ApplyToAll", resourceCulture);
            }
        }
        
        public static string _General_AreaChart {
            get {
                return ResourceManager.GetString("_General_AreaChart", resourceCulture);
            }
        }
        
        public static string _General_AreaRange {
            get {
                return ResourceManager.GetString("_General_AreaRange", resourceCulture);
            }
        }
        
        public static string _General_AreYouSureYouWantToClearAllConstraints {
            get {
                return ResourceManager.GetString("_General_AreYouSureYouWantToClearAllConstraints", resourceCulture);
            }
        }
        
        public static string _General_AreYouSureYouWantToDeleteThisConstraint_ {
            get {
                return ResourceManager.GetString("_General_AreYouSureYouWantToDeleteThisConstraint_", resourceCulture);
            }
        }
        
        public static string _General_AreYouSureYouWantToDeleteThisParameter_ {
            get {
                return ResourceManager.GetString("_General_AreYouSureYouWantToDeleteThisParameter_", resourceCulture);
            }
        }
        
        public static string _General_AreYouSureYouWantToDeleteThisObdenixEdge_ {
            get {
                return ResourceManager.GetString("_General_AreYouSureYouWantToDeleteThisObdenixEdge_", resourceCulture);
            }
        }
        
        public static string _General_AreYouSureYouWantToDeleteThisRole_ {
            get {
                return ResourceManager.GetString("_General_AreYouSureYouWantToDeleteThisRole_", resourceCulture);
            }
        }
        
        public static string _General_AreYouSureYouWantToDeleteThisSubscription_ {
            get {
                return ResourceManager.GetString("_General_AreYouSureYouWantToDeleteThisSubscription_", resourceCulture);
            }
        }
        
        public static string _General_AreYouSureYouWantToExitTheObdenixDesigner_AllChangesWillBe {
            get {
                return ResourceManager.GetString("_General_AreYouSureYouWantToExitTheObdenixDesigner_AllChangesWillBe", resourceCulture);
            }
        }
        
        public static string _General_ArgumentMustBeOfTypeTable_ {
            get {
                return ResourceManager.GetString("_General_ArgumentMustBeOfTypeTable_", resourceCulture);
            }
        }
        
        public static string _General_As {
            get {
                return ResourceManager.GetString("_General_As", resourceCulture);
            }
        }
        
        public static string _General_Ascending {
            get {
                return ResourceManager.GetString("_General_Ascending", resourceCulture);
            }
        }
        
        public static string _General_ATextToDefineAColour_ {
            get {
                return ResourceManager.GetString("_General_ATextToDefineAColour_", resourceCulture);
            }
        }
        
        public static string _General_AtIndex {
            get {
                return ResourceManager.GetString("_General_AtIndex", resourceCulture);
            }
        }
        
        public static string _General_AtLeastOneBoxHasADifferentVersionThanTheDesigner_ThisCanCaus {
            get {
                return ResourceManager.GetString("_General_AtLeastOneBoxHasADifferentVersionThanTheDesigner_ThisCanCaus", resourceCulture);
            }
        }
        
        public static string _General_AtLeastOneColumnMustBeSelected_ {
            get {
                return ResourceManager.GetString("_General_AtLeastOneColumnMustBeSelected_", resourceCulture);
            }
        }
        
        public static string _General_AtOffset {
            get {
                return ResourceManager.GetString("_General_AtOffset", resourceCulture);
            }
        }
        
        public static string _General_AUserWithThisUsernameAlreadyExists_ {
            get {
                return ResourceManager.GetString("_General_AUserWithThisUsernameAlreadyExists_", resourceCulture);
            }
        }
        
        public static string _General_Authentication {
            get {
                return ResourceManager.GetString("_General_Authentication", resourceCulture);
            }
        }
        
        public static string _General_AuthorisationState {
            get {
                return ResourceManager.GetString("_General_AuthorisationState", resourceCulture);
            }
        }
        
        public static string _General_Authorize {
            get {
                return ResourceManager.GetString("_General_Authorize", resourceCulture);
            }
        }
        
        public static string _General_Authorized_UpdateToken {
            get {
                return ResourceManager.GetString("_General_Authorized_UpdateToken", resourceCulture);
            }
        }
        
        public static string _General_Auto {
            get {
                return ResourceManager.GetString("_General_Auto", resourceCulture);
            }
        }
        
        public static string _General_Background {
            get {
                return ResourceManager.GetString("_General_Background", resourceCulture);
            }
        }
        
        public static string _General_BackgroundColor {
            get {
                return ResourceManager.GetString("_General_BackgroundColor", resourceCulture);
            }
        }
        
        public static string _General_Balloon {
            get {
                return ResourceManager.GetString("_General_Balloon", resourceCulture);
            }
        }
        
        public static string _General_BarBorderBrush {
            get {
                return ResourceManager.GetString("_General_BarBorderBrush", resourceCulture);
            }
        }
        
        public static string _General_BarBorderCornerRadius {
            get {
                return ResourceManager.GetString("_General_BarBorderCornerRadius", resourceCulture);
            }
        }
        
        public static string _General_BarBorderThickness {
            get {
                return ResourceManager.GetString("_General_BarBorderThickness", resourceCulture);
            }
        }
        
        public static string _General_BarChart {
            get {
                return ResourceManager.GetString("_General_BarChart", resourceCulture);
            }
        }
        
        public static string _General_BarThreshold {
            get {
                return ResourceManager.GetString("_General_BarThreshold", resourceCulture);
            }
        }
        
        public static string _General_BarWidth {
            get {
                return ResourceManager.GetString("_General_BarWidth", resourceCulture);
            }
        }
        
        public static string _General_BarWidthMustNotBeNegative_ {
            get {
                return ResourceManager.GetString("_General_BarWidthMustNotBeNegative_", resourceCulture);
            }
        }
        
        public static string _General_Base64 {
            get {
                return ResourceManager.GetString("_General_Base64", resourceCulture);
            }
        }
        
        public static string _General_Base64Document {
            get {
                return ResourceManager.GetString("_General_Base64Document", resourceCulture);
            }
        }
        
        public static string _General_Base64Image {
            get {
                return ResourceManager.GetString("_General_Base64Image", resourceCulture);
            }
        }
        
        public static string _General_BASICS {
            get {
                return ResourceManager.GetString("_General_BASICS", resourceCulture);
            }
        }
        
        public static string _General_Blink {
            get {
                return ResourceManager.GetString("_General_Blink", resourceCulture);
            }
        }
        
        public static string _General_Blocks {
            get {
                return ResourceManager.GetString("_General_Blocks", resourceCulture);
            }
        }
        
        public static string _General_BlocksForVariable_ {
            get {
                return ResourceManager.GetString("_General_BlocksForVariable_", resourceCulture);
            }
        }
        
        public static string _General_Blue {
            get {
                return ResourceManager.GetString("_General_Blue", resourceCulture);
            }
        }
        
        public static string _General_Boolean {
            get {
                return ResourceManager.GetString("_General_Boolean", resourceCulture);
            }
        }
        
        public static string _General_BooleanVariable {
            get {
                return ResourceManager.GetString("_General_BooleanVariable", resourceCulture);
            }
        }
        
        public static string _General_BorderColor {
            get {
                return ResourceManager.GetString("_General_BorderColor", resourceCulture);
            }
        }
        
        public static string _General_BorderSize {
            get {
                return ResourceManager.GetString("_General_BorderSize", resourceCulture);
            }
        }
        
        public static string _General_Bottom {
            get {
                return ResourceManager.GetString("_General_Bottom", resourceCulture);
            }
        }
        
        public static string _General_BottomLeft {
            get {
                return ResourceManager.GetString("_General_BottomLeft", resourceCulture);
            }
        }
        
        public static string _General_BottomRight {
            get {
                return ResourceManager.GetString("_General_BottomRight", resourceCulture);
            }
        }
        
        public static string _General_BoxID {
            get {
                return ResourceManager.GetString("_General_BoxID", resourceCulture);
            }
        }
        
        public static string _General_BoxIP {
            get {
                return ResourceManager.GetString("_General_BoxIP", resourceCulture);
            }
        }
        
        public static string _General_BoxIsUpAndRunning {
            get {
                return ResourceManager.GetString("_General_BoxIsUpAndRunning", resourceCulture);
            }
        }
        
        public static string _General_BoxName {
            get {
                return ResourceManager.GetString("_General_BoxName", resourceCulture);
            }
        }
        
        public static string _General_BoxNotCompatibleWithMobilePackage {
            get {
                return ResourceManager.GetString("_General_BoxNotCompatibleWithMobilePackage", resourceCulture);
            }
        }
        
        public static string _General_BringForward {
            get {
                return ResourceManager.GetString("_General_BringForward", resourceCulture);
            }
        }
        
        public static string _General_BringToBack {
            get {
                return ResourceManager.GetString("_General_BringToBack", resourceCulture);
            }
        }
        
        public static string _General_BringToFront {
            get {
                return ResourceManager.GetString("_General_BringToFront", resourceCulture);
            }
        }
        
        public static string _General_BubbleChart {
            get {
                return ResourceManager.GetString("_General_BubbleChart", resourceCulture);
            }
        }
        
        public static string _General_Button {
            get {
                return ResourceManager.GetString("_General_Button", resourceCulture);
            }
        }
        
        public static string _General_By {
            get {
                return ResourceManager.GetString("_General_By", resourceCulture);
            }
        }
        
        public static string _General_BypassList {
            get {
                return ResourceManager.GetString("_General_BypassList", resourceCulture);
            }
        }
        
        public static string _General_ByRowNumber {
            get {
                return ResourceManager.GetString("_General_ByRowNumber", resourceCulture);
            }
        }
        
        public static string _General_ByRowNumber_Get {
            get {
                return ResourceManager.GetString("_General_ByRowNumber_Get", resourceCulture);
            }
        }
        
        public static string _General_ByRowNumber_Set {
            get {
                return ResourceManager.GetString("_General_ByRowNumber_Set", resourceCulture);
            }
        }
        
        public static string _General_CallAnAggregateFunctionOnTheListAndReturnValue_ {
            get {
                return ResourceManager.GetString("_General_CallAnAggregateFunctionOnTheListAndReturnValue_", resourceCulture);
            }
        }
        
        public static string _General_CallMethod_ {
            get {
                return ResourceManager.GetString("_General_CallMethod_", resourceCulture);
            }
        }
        
        public static string _General_CallMethodForTheList_ {
            get {
                return ResourceManager.GetString("_General_CallMethodForTheList_", resourceCulture);
            }
        }
        
        public static string _General_CallMethodInOpcUaWithParameters_ {
            get {
                return ResourceManager.GetString("_General_CallMethodInOpcUaWithParameters_", resourceCulture);
            }
        }
        
        public static string _General_CameraResolution {
            get {
                return ResourceManager.GetString("_General_CameraResolution", resourceCulture);
            }
        }
        
        public static string _General_Can_tDeleteThisRole_ItIsStillAssignedToSomeUsers_ {
            get {
                return ResourceManager.GetString("_General_Can_tDeleteThisRole_ItIsStillAssignedToSomeUsers_", resourceCulture);
            }
        }
        
        public static string _General_Cancel {
            get {
                return ResourceManager.GetString("_General_Cancel", resourceCulture);
            }
        }
        
        public static string _General_CanContentScroll {
            get {
                return ResourceManager.GetString("_General_CanContentScroll", resourceCulture);
            }
        }
        
        public static string _General_CandleChart {
            get {
                return ResourceManager.GetString("_General_CandleChart", resourceCulture);
            }
        }
        
        public static string _General_CannotConnectTo_0_PleaseCheckTheURI_ {
            get {
                return ResourceManager.GetString("_General_CannotConnectTo_0_PleaseCheckTheURI_", resourceCulture);
            }
        }
        
        public static string _General_CannotCreateSAPConnectionFor_0_ {
            get {
                return ResourceManager.GetString("_General_CannotCreateSAPConnectionFor_0_", resourceCulture);
            }
        }
    }
}
