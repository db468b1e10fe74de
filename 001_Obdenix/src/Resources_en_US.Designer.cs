namespace Obdenix {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class Resources_en_US {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources_en_US() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obdenix.Localization.Properties.Resources.en-US", typeof(Resources_en_US).Assembly);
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
        
        public static string _General_Add {
            get {
                return ResourceManager.GetString("_General_Add", resourceCulture);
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
        
        public static string _General_ATextToDefineAColour_ {
            get {
                return ResourceManager.GetString("_General_ATextToDefineAColour_", resourceCulture);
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
        
        public static string _General_CannotFindCurrentMQTTPreviewData_DataTableOfLastPreviewDataI {
            get {
                return ResourceManager.GetString("_General_CannotFindCurrentMQTTPreviewData_DataTableOfLastPreviewDataI", resourceCulture);
            }
        }
        
        public static string _General_CannotFindDataTableForPreviewData {
            get {
                return ResourceManager.GetString("_General_CannotFindDataTableForPreviewData", resourceCulture);
            }
        }
        
        public static string _General_CellPadding {
            get {
                return ResourceManager.GetString("_General_CellPadding", resourceCulture);
            }
        }
        
        public static string _General_Certificate {
            get {
                return ResourceManager.GetString("_General_Certificate", resourceCulture);
            }
        }
        
        public static string _General_Change {
            get {
                return ResourceManager.GetString("_General_Change", resourceCulture);
            }
        }
        
        public static string _General_Change_2 {
            get {
                return ResourceManager.GetString("_General_Change_2", resourceCulture);
            }
        }
        
        public static string _General_ChangeColumnDataType {
            get {
                return ResourceManager.GetString("_General_ChangeColumnDataType", resourceCulture);
            }
        }
        
        public static string _General_ChangeNumberVariable {
            get {
                return ResourceManager.GetString("_General_ChangeNumberVariable", resourceCulture);
            }
        }
        
        public static string _General_ChangePassword {
            get {
                return ResourceManager.GetString("_General_ChangePassword", resourceCulture);
            }
        }
        
        public static string _General_ChangeProxyAuthentication {
            get {
                return ResourceManager.GetString("_General_ChangeProxyAuthentication", resourceCulture);
            }
        }
        
        public static string _General_ChangeScreen {
            get {
                return ResourceManager.GetString("_General_ChangeScreen", resourceCulture);
            }
        }
        
        public static string _General_Char {
            get {
                return ResourceManager.GetString("_General_Char", resourceCulture);
            }
        }
        
        public static string _General_Chart {
            get {
                return ResourceManager.GetString("_General_Chart", resourceCulture);
            }
        }
        
        public static string _General_CheckBox {
            get {
                return ResourceManager.GetString("_General_CheckBox", resourceCulture);
            }
        }
        
        public static string _General_CheckIfANumberIsAnEven_Odd_Whole_Positive_OrNegativeNumber_R {
            get {
                return ResourceManager.GetString("_General_CheckIfANumberIsAnEven_Odd_Whole_Positive_OrNegativeNumber_R", resourceCulture);
            }
        }
        
        public static string _General_CheckingBox_ {
            get {
                return ResourceManager.GetString("_General_CheckingBox_", resourceCulture);
            }
        }
        
        public static string _General_CheckPressedKey {
            get {
                return ResourceManager.GetString("_General_CheckPressedKey", resourceCulture);
            }
        }
        
        public static string _General_ChooseAColourAtRandom_ {
            get {
                return ResourceManager.GetString("_General_ChooseAColourAtRandom_", resourceCulture);
            }
        }
        
        public static string _General_ChooseADate_ {
            get {
                return ResourceManager.GetString("_General_ChooseADate_", resourceCulture);
            }
        }
        
        public static string _General_CircularGauge {
            get {
                return ResourceManager.GetString("_General_CircularGauge", resourceCulture);
            }
        }
        
        public static string _General_CleaningUpTemporaryFiles_ {
            get {
                return ResourceManager.GetString("_General_CleaningUpTemporaryFiles_", resourceCulture);
            }
        }
        
        public static string _General_Clear {
            get {
                return ResourceManager.GetString("_General_Clear", resourceCulture);
            }
        }
        
        public static string _General_ClearAllItems {
            get {
                return ResourceManager.GetString("_General_ClearAllItems", resourceCulture);
            }
        }
        
        public static string _General_ClearAllRows {
            get {
                return ResourceManager.GetString("_General_ClearAllRows", resourceCulture);
            }
        }
        
        public static string _General_ClickToCopyTheLink {
            get {
                return ResourceManager.GetString("_General_ClickToCopyTheLink", resourceCulture);
            }
        }
        
        public static string _General_Client {
            get {
                return ResourceManager.GetString("_General_Client", resourceCulture);
            }
        }
        
        public static string _General_ClientID {
            get {
                return ResourceManager.GetString("_General_ClientID", resourceCulture);
            }
        }
        
        public static string _General_ClipboardEmpty_ {
            get {
                return ResourceManager.GetString("_General_ClipboardEmpty_", resourceCulture);
            }
        }
        
        public static string _General_Close {
            get {
                return ResourceManager.GetString("_General_Close", resourceCulture);
            }
        }
        
        public static string _General_CloseConnection {
            get {
                return ResourceManager.GetString("_General_CloseConnection", resourceCulture);
            }
        }
        
        public static string _General_Cloud {
            get {
                return ResourceManager.GetString("_General_Cloud", resourceCulture);
            }
        }
        
        public static string _General_Code {
            get {
                return ResourceManager.GetString("_General_Code", resourceCulture);
            }
        }
        
        public static string _General_Color {
            get {
                return ResourceManager.GetString("_General_Color", resourceCulture);
            }
        }
        
        public static string _General_Color_1 {
            get {
                return ResourceManager.GetString("_General_Color_1", resourceCulture);
            }
        }
        
        public static string _General_ColorFromHexValue {
            get {
                return ResourceManager.GetString("_General_ColorFromHexValue", resourceCulture);
            }
        }
        
        public static string _General_ColorRowBackground_ {
            get {
                return ResourceManager.GetString("_General_ColorRowBackground_", resourceCulture);
            }
        }
        
        public static string _General_ColorRowBackground_1 {
            get {
                return ResourceManager.GetString("_General_ColorRowBackground_1", resourceCulture);
            }
        }
        
        public static string _General_ColorRowBackgroundWithColor {
            get {
                return ResourceManager.GetString("_General_ColorRowBackgroundWithColor", resourceCulture);
            }
        }
        
        public static string _General_ColorRowText_ {
            get {
                return ResourceManager.GetString("_General_ColorRowText_", resourceCulture);
            }
        }
        
        public static string _General_ColorRowText_1 {
            get {
                return ResourceManager.GetString("_General_ColorRowText_1", resourceCulture);
            }
        }
        
        public static string _General_ColorRowTextWithColor {
            get {
                return ResourceManager.GetString("_General_ColorRowTextWithColor", resourceCulture);
            }
        }
        
        public static string _General_Colors {
            get {
                return ResourceManager.GetString("_General_Colors", resourceCulture);
            }
        }
        
        public static string _General_ColourWithRed {
            get {
                return ResourceManager.GetString("_General_ColourWithRed", resourceCulture);
            }
        }
        
        public static string _General_Column {
            get {
                return ResourceManager.GetString("_General_Column", resourceCulture);
            }
        }
        
        public static string _General_ColumnChart {
            get {
                return ResourceManager.GetString("_General_ColumnChart", resourceCulture);
            }
        }
        
        public static string _General_ColumnDataTypeIsNotValidForStep_0_OfDataflowElement_1_ {
            get {
                return ResourceManager.GetString("_General_ColumnDataTypeIsNotValidForStep_0_OfDataflowElement_1_", resourceCulture);
            }
        }
    }
}
