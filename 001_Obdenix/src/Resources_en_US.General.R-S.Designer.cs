namespace Obdenix {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Nachschlagen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    public partial class Resources_en_US {

        public static string _General_ReturnTheRemainderFromDividingTheTwoNumbers_ {
            get {
                return ResourceManager.GetString("_General_ReturnTheRemainderFromDividingTheTwoNumbers_", resourceCulture);
            }
        }
        
        public static string _General_ReturnTheSpecificValueOfANumber_ {
            get {
                return ResourceManager.GetString("_General_ReturnTheSpecificValueOfANumber_", resourceCulture);
            }
        }
        
        public static string _General_ReuseConnection {
            get {
                return ResourceManager.GetString("_General_ReuseConnection", resourceCulture);
            }
        }
        
        public static string _General_ReuseExistingConnection {
            get {
                return ResourceManager.GetString("_General_ReuseExistingConnection", resourceCulture);
            }
        }
        
        public static string _General_Reverse {
            get {
                return ResourceManager.GetString("_General_Reverse", resourceCulture);
            }
        }
        
        public static string _General_ReversesTheOrderOfTheCharactersInTheText_ {
            get {
                return ResourceManager.GetString("_General_ReversesTheOrderOfTheCharactersInTheText_", resourceCulture);
            }
        }
        
        public static string _General_Right {
            get {
                return ResourceManager.GetString("_General_Right", resourceCulture);
            }
        }
        
        public static string _General_Role {
            get {
                return ResourceManager.GetString("_General_Role", resourceCulture);
            }
        }
        
        public static string _General_RoleName {
            get {
                return ResourceManager.GetString("_General_RoleName", resourceCulture);
            }
        }
        
        public static string _General_Roles {
            get {
                return ResourceManager.GetString("_General_Roles", resourceCulture);
            }
        }
        
        public static string _General_Rotate {
            get {
                return ResourceManager.GetString("_General_Rotate", resourceCulture);
            }
        }
        
        public static string _General_Round {
            get {
                return ResourceManager.GetString("_General_Round", resourceCulture);
            }
        }
        
        public static string _General_RoundANumberUpOrDown_ {
            get {
                return ResourceManager.GetString("_General_RoundANumberUpOrDown_", resourceCulture);
            }
        }
        
        public static string _General_RoundANumberWithDecimals_ {
            get {
                return ResourceManager.GetString("_General_RoundANumberWithDecimals_", resourceCulture);
            }
        }
        
        public static string _General_RoundWithDecimals {
            get {
                return ResourceManager.GetString("_General_RoundWithDecimals", resourceCulture);
            }
        }
        
        public static string _General_Row {
            get {
                return ResourceManager.GetString("_General_Row", resourceCulture);
            }
        }
        
        public static string _General_RowNumber {
            get {
                return ResourceManager.GetString("_General_RowNumber", resourceCulture);
            }
        }
        
        public static string _General_Rules {
            get {
                return ResourceManager.GetString("_General_Rules", resourceCulture);
            }
        }
        
        public static string _General_Run {
            get {
                return ResourceManager.GetString("_General_Run", resourceCulture);
            }
        }
        
        public static string _General_Run_0_ {
            get {
                return ResourceManager.GetString("_General_Run_0_", resourceCulture);
            }
        }
        
        public static string _General_RunASQLQuery_ {
            get {
                return ResourceManager.GetString("_General_RunASQLQuery_", resourceCulture);
            }
        }
        
        public static string _General_RunCustomFunction_0_ {
            get {
                return ResourceManager.GetString("_General_RunCustomFunction_0_", resourceCulture);
            }
        }
        
        public static string _General_RunFunction {
            get {
                return ResourceManager.GetString("_General_RunFunction", resourceCulture);
            }
        }
        
        public static string _General_RunSQLQuery {
            get {
                return ResourceManager.GetString("_General_RunSQLQuery", resourceCulture);
            }
        }
        
        public static string _General_RunSQLQuery_1 {
            get {
                return ResourceManager.GetString("_General_RunSQLQuery_1", resourceCulture);
            }
        }
        
        public static string _General_RunTheSelectedFunction_ {
            get {
                return ResourceManager.GetString("_General_RunTheSelectedFunction_", resourceCulture);
            }
        }
        
        public static string _General_Runtime {
            get {
                return ResourceManager.GetString("_General_Runtime", resourceCulture);
            }
        }
        
        public static string _General_Save {
            get {
                return ResourceManager.GetString("_General_Save", resourceCulture);
            }
        }
        
        public static string _General_SaveBlock {
            get {
                return ResourceManager.GetString("_General_SaveBlock", resourceCulture);
            }
        }
        
        public static string _General_SaveChangesOnObdenixBox {
            get {
                return ResourceManager.GetString("_General_SaveChangesOnObdenixBox", resourceCulture);
            }
        }
        
        public static string _General_Saving_ {
            get {
                return ResourceManager.GetString("_General_Saving_", resourceCulture);
            }
        }
        
        public static string _General_ScatterChart {
            get {
                return ResourceManager.GetString("_General_ScatterChart", resourceCulture);
            }
        }
        
        public static string _General_SchreibeCoil {
            get {
                return ResourceManager.GetString("_General_SchreibeCoil", resourceCulture);
            }
        }
        
        public static string _General_SchreibeDenWertDesTagsAufDerSPS_ {
            get {
                return ResourceManager.GetString("_General_SchreibeDenWertDesTagsAufDerSPS_", resourceCulture);
            }
        }
        
        public static string _General_SchreibeRegister {
            get {
                return ResourceManager.GetString("_General_SchreibeRegister", resourceCulture);
            }
        }
        
        public static string _General_SchreibeTag {
            get {
                return ResourceManager.GetString("_General_SchreibeTag", resourceCulture);
            }
        }
        
        public static string _General_Screen0 {
            get {
                return ResourceManager.GetString("_General_Screen0", resourceCulture);
            }
        }
        
        public static string _General_ScreenCount {
            get {
                return ResourceManager.GetString("_General_ScreenCount", resourceCulture);
            }
        }
        
        public static string _General_ScreenNext {
            get {
                return ResourceManager.GetString("_General_ScreenNext", resourceCulture);
            }
        }
        
        public static string _General_ScreenPrevious {
            get {
                return ResourceManager.GetString("_General_ScreenPrevious", resourceCulture);
            }
        }
        
        public static string _General_Screens {
            get {
                return ResourceManager.GetString("_General_Screens", resourceCulture);
            }
        }
        
        public static string _General_ScreenTitle {
            get {
                return ResourceManager.GetString("_General_ScreenTitle", resourceCulture);
            }
        }
        
        public static string _General_ScreenWithTitle {
            get {
                return ResourceManager.GetString("_General_ScreenWithTitle", resourceCulture);
            }
        }
        
        public static string _General_Script {
            get {
                return ResourceManager.GetString("_General_Script", resourceCulture);
            }
        }
        
        public static string _General_ScriptEditor {
            get {
                return ResourceManager.GetString("_General_ScriptEditor", resourceCulture);
            }
        }
        
        public static string _General_Scrollable {
            get {
                return ResourceManager.GetString("_General_Scrollable", resourceCulture);
            }
        }
        
        public static string _General_SearchType {
            get {
                return ResourceManager.GetString("_General_SearchType", resourceCulture);
            }
        }
        
        public static string _General_SearchUp {
            get {
                return ResourceManager.GetString("_General_SearchUp", resourceCulture);
            }
        }
        
        public static string _General_SecondaryAxis {
            get {
                return ResourceManager.GetString("_General_SecondaryAxis", resourceCulture);
            }
        }
        
        public static string _General_SecondaryAxisLabelFont {
            get {
                return ResourceManager.GetString("_General_SecondaryAxisLabelFont", resourceCulture);
            }
        }
        
        public static string _General_SecondaryColor {
            get {
                return ResourceManager.GetString("_General_SecondaryColor", resourceCulture);
            }
        }
        
        public static string _General_Seconds {
            get {
                return ResourceManager.GetString("_General_Seconds", resourceCulture);
            }
        }
        
        public static string _General_Security {
            get {
                return ResourceManager.GetString("_General_Security", resourceCulture);
            }
        }
        
        public static string _General_Select {
            get {
                return ResourceManager.GetString("_General_Select", resourceCulture);
            }
        }
        
        public static string _General_SelectADataSource {
            get {
                return ResourceManager.GetString("_General_SelectADataSource", resourceCulture);
            }
        }
        
        public static string _General_SelectAll {
            get {
                return ResourceManager.GetString("_General_SelectAll", resourceCulture);
            }
        }
        
        public static string _General_SelectIcon {
            get {
                return ResourceManager.GetString("_General_SelectIcon", resourceCulture);
            }
        }
        
        public static string _General_Selection {
            get {
                return ResourceManager.GetString("_General_Selection", resourceCulture);
            }
        }
        
        public static string _General_SelectLastRow {
            get {
                return ResourceManager.GetString("_General_SelectLastRow", resourceCulture);
            }
        }
        
        public static string _General_SelectPackageFile {
            get {
                return ResourceManager.GetString("_General_SelectPackageFile", resourceCulture);
            }
        }
        
        public static string _General_SelectRange {
            get {
                return ResourceManager.GetString("_General_SelectRange", resourceCulture);
            }
        }
        
        public static string _General_SelectTheDataSourceBeforeEditingTheColumns {
            get {
                return ResourceManager.GetString("_General_SelectTheDataSourceBeforeEditingTheColumns", resourceCulture);
            }
        }
        
        public static string _General_SelectTheDesiredDataSourceAndDefineWhichRangeYouWantToUse_Yo {
            get {
                return ResourceManager.GetString("_General_SelectTheDesiredDataSourceAndDefineWhichRangeYouWantToUse_Yo", resourceCulture);
            }
        }
        
        public static string _General_SelectTop {
            get {
                return ResourceManager.GetString("_General_SelectTop", resourceCulture);
            }
        }
        
        public static string _General_SendAlert {
            get {
                return ResourceManager.GetString("_General_SendAlert", resourceCulture);
            }
        }
        
        public static string _General_SendBackward {
            get {
                return ResourceManager.GetString("_General_SendBackward", resourceCulture);
            }
        }
        
        public static string _General_SendEmail {
            get {
                return ResourceManager.GetString("_General_SendEmail", resourceCulture);
            }
        }
        
        public static string _General_SendEmail_1 {
            get {
                return ResourceManager.GetString("_General_SendEmail_1", resourceCulture);
            }
        }
        
        public static string _General_SendEmailWithScreenshot {
            get {
                return ResourceManager.GetString("_General_SendEmailWithScreenshot", resourceCulture);
            }
        }
        
        public static string _General_SendEmailWithScreenshot_1 {
            get {
                return ResourceManager.GetString("_General_SendEmailWithScreenshot_1", resourceCulture);
            }
        }
        
        public static string _General_SendeObdenixHub {
            get {
                return ResourceManager.GetString("_General_SendeObdenixHub", resourceCulture);
            }
        }
        
        public static string _General_SendeObdenixHubAlarm {
            get {
                return ResourceManager.GetString("_General_SendeObdenixHubAlarm", resourceCulture);
            }
        }
        
        public static string _General_SendMailToRecipient {
            get {
                return ResourceManager.GetString("_General_SendMailToRecipient", resourceCulture);
            }
        }
        
        public static string _General_SendMailWithScreenshotToRecipient {
            get {
                return ResourceManager.GetString("_General_SendMailWithScreenshotToRecipient", resourceCulture);
            }
        }
        
        public static string _General_SendsAnEmailWithoutUserAuthentication_ {
            get {
                return ResourceManager.GetString("_General_SendsAnEmailWithoutUserAuthentication_", resourceCulture);
            }
        }
        
        public static string _General_SendsEmailViaCustomSMTP {
            get {
                return ResourceManager.GetString("_General_SendsEmailViaCustomSMTP", resourceCulture);
            }
        }
        
        public static string _General_SendToBack {
            get {
                return ResourceManager.GetString("_General_SendToBack", resourceCulture);
            }
        }
        
        public static string _General_Series {
            get {
                return ResourceManager.GetString("_General_Series", resourceCulture);
            }
        }
        
        public static string _General_Server {
            get {
                return ResourceManager.GetString("_General_Server", resourceCulture);
            }
        }
        
        public static string _General_Server_IMAP_ {
            get {
                return ResourceManager.GetString("_General_Server_IMAP_", resourceCulture);
            }
        }
        
        public static string _General_Server_SMTP_ {
            get {
                return ResourceManager.GetString("_General_Server_SMTP_", resourceCulture);
            }
        }
        
        public static string _General_ServerReturned_0_ {
            get {
                return ResourceManager.GetString("_General_ServerReturned_0_", resourceCulture);
            }
        }
        
        public static string _General_Set {
            get {
                return ResourceManager.GetString("_General_Set", resourceCulture);
            }
        }
        
        public static string _General_Set_0_variable {
            get {
                return ResourceManager.GetString("_General_Set_0_variable", resourceCulture);
            }
        }
        
        public static string _General_Set_1_2 {
            get {
                return ResourceManager.GetString("_General_Set_1_2", resourceCulture);
            }
        }
        
        public static string _General_Set2 {
            get {
                return ResourceManager.GetString("_General_Set2", resourceCulture);
            }
        }
        
        public static string _General_SetBooleanColumnAtGivenIndex_ {
            get {
                return ResourceManager.GetString("_General_SetBooleanColumnAtGivenIndex_", resourceCulture);
            }
        }
        
        public static string _General_SetBooleanColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_SetBooleanColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        public static string _General_SetBooleanValue {
            get {
                return ResourceManager.GetString("_General_SetBooleanValue", resourceCulture);
            }
        }
        
        public static string _General_SetBooleanVariable {
            get {
                return ResourceManager.GetString("_General_SetBooleanVariable", resourceCulture);
            }
        }
        
        public static string _General_SetBooleanVariable__1 {
            get {
                return ResourceManager.GetString("_General_SetBooleanVariable__1", resourceCulture);
            }
        }
        
        public static string _General_SetByRowNumber {
            get {
                return ResourceManager.GetString("_General_SetByRowNumber", resourceCulture);
            }
        }
        
        public static string _General_SetCellText {
            get {
                return ResourceManager.GetString("_General_SetCellText", resourceCulture);
            }
        }
        
        public static string _General_SetColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_SetColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        public static string _General_SetEntryInHubList_ {
            get {
                return ResourceManager.GetString("_General_SetEntryInHubList_", resourceCulture);
            }
        }
        
        public static string _General_SetEntryWithID {
            get {
                return ResourceManager.GetString("_General_SetEntryWithID", resourceCulture);
            }
        }
        
        public static string _General_SetItemAtIndex {
            get {
                return ResourceManager.GetString("_General_SetItemAtIndex", resourceCulture);
            }
        }
        
        public static string _General_SetItemInSelectedList_ {
            get {
                return ResourceManager.GetString("_General_SetItemInSelectedList_", resourceCulture);
            }
        }
        
        public static string _General_SetNumberColumnAtGivenIndex_ {
            get {
                return ResourceManager.GetString("_General_SetNumberColumnAtGivenIndex_", resourceCulture);
            }
        }
        
        public static string _General_SetNumberColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_SetNumberColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        public static string _General_SetNumberValue {
            get {
                return ResourceManager.GetString("_General_SetNumberValue", resourceCulture);
            }
        }
        
        public static string _General_SetNumberVariable {
            get {
                return ResourceManager.GetString("_General_SetNumberVariable", resourceCulture);
            }
        }
        
        public static string _General_SetNumberVariable__1 {
            get {
                return ResourceManager.GetString("_General_SetNumberVariable__1", resourceCulture);
            }
        }
        
        public static string _General_SetOutputPIN {
            get {
                return ResourceManager.GetString("_General_SetOutputPIN", resourceCulture);
            }
        }
        
        public static string _General_SetProperties {
            get {
                return ResourceManager.GetString("_General_SetProperties", resourceCulture);
            }
        }
        
        public static string _General_SetResources {
            get {
                return ResourceManager.GetString("_General_SetResources", resourceCulture);
            }
        }
        
        public static string _General_SetRow_ {
            get {
                return ResourceManager.GetString("_General_SetRow_", resourceCulture);
            }
        }
        
        public static string _General_SetsTheDataSourceValueToTheProvidedValue_ {
            get {
                return ResourceManager.GetString("_General_SetsTheDataSourceValueToTheProvidedValue_", resourceCulture);
            }
        }
        
        public static string _General_SetsTheEntryAtIndexToTheProvidedDataSet_ {
            get {
                return ResourceManager.GetString("_General_SetsTheEntryAtIndexToTheProvidedDataSet_", resourceCulture);
            }
        }
        
        public static string _General_SetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree {
            get {
                return ResourceManager.GetString("_General_SetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree", resourceCulture);
            }
        }
        
        public static string _General_SetsThisVariableToBeEqualToTheInput_ {
            get {
                return ResourceManager.GetString("_General_SetsThisVariableToBeEqualToTheInput_", resourceCulture);
            }
        }
        
        public static string _General_SetStringColumnAtGivenIndex_ {
            get {
                return ResourceManager.GetString("_General_SetStringColumnAtGivenIndex_", resourceCulture);
            }
        }
        
        public static string _General_SetStringColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_SetStringColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        public static string _General_SetStringValue {
            get {
                return ResourceManager.GetString("_General_SetStringValue", resourceCulture);
            }
        }
        
        public static string _General_SetStringVariable {
            get {
                return ResourceManager.GetString("_General_SetStringVariable", resourceCulture);
            }
        }
        
        public static string _General_SetStringVariable__1 {
            get {
                return ResourceManager.GetString("_General_SetStringVariable__1", resourceCulture);
            }
        }
        
        public static string _General_SetTableCellText_ {
            get {
                return ResourceManager.GetString("_General_SetTableCellText_", resourceCulture);
            }
        }
        
        public static string _General_SetTableCellTextForColumnIndex {
            get {
                return ResourceManager.GetString("_General_SetTableCellTextForColumnIndex", resourceCulture);
            }
        }
        
        public static string _General_SetTheSpecifiedOutputPinOnTheEdgeBox_ {
            get {
                return ResourceManager.GetString("_General_SetTheSpecifiedOutputPinOnTheEdgeBox_", resourceCulture);
            }
        }
        
        public static string _General_SetTheVariableValueOnTheS7_ {
            get {
                return ResourceManager.GetString("_General_SetTheVariableValueOnTheS7_", resourceCulture);
            }
        }
        
        public static string _General_Settings {
            get {
                return ResourceManager.GetString("_General_Settings", resourceCulture);
            }
        }
        
        public static string _General_SetValue {
            get {
                return ResourceManager.GetString("_General_SetValue", resourceCulture);
            }
        }
        
        public static string _General_SetVariable {
            get {
                return ResourceManager.GetString("_General_SetVariable", resourceCulture);
            }
        }
        
        public static string _General_SetVariable_1 {
            get {
                return ResourceManager.GetString("_General_SetVariable_1", resourceCulture);
            }
        }
        
        public static string _General_SetVariableBlock {
            get {
                return ResourceManager.GetString("_General_SetVariableBlock", resourceCulture);
            }
        }
        
        public static string _General_Shape {
            get {
                return ResourceManager.GetString("_General_Shape", resourceCulture);
            }
        }
        
        public static string _General_ShouldTheTagReallyBeRemoved_ {
            get {
                return ResourceManager.GetString("_General_ShouldTheTagReallyBeRemoved_", resourceCulture);
            }
        }
        
        public static string _General_Show {
            get {
                return ResourceManager.GetString("_General_Show", resourceCulture);
            }
        }
        
        public static string _General_ShowAllReferences {
            get {
                return ResourceManager.GetString("_General_ShowAllReferences", resourceCulture);
            }
        }
        
        public static string _General_ShowDialogWith {
            get {
                return ResourceManager.GetString("_General_ShowDialogWith", resourceCulture);
            }
        }
        
        public static string _General_ShowLabel {
            get {
                return ResourceManager.GetString("_General_ShowLabel", resourceCulture);
            }
        }
        
        public static string _General_ShowLoadingScreen {
            get {
                return ResourceManager.GetString("_General_ShowLoadingScreen", resourceCulture);
            }
        }
        
        public static string _General_ShowNotification {
            get {
                return ResourceManager.GetString("_General_ShowNotification", resourceCulture);
            }
        }
        
        public static string _General_ShowScreen {
            get {
                return ResourceManager.GetString("_General_ShowScreen", resourceCulture);
            }
        }
        
        public static string _General_ShowsTheDefinedTile_ {
            get {
                return ResourceManager.GetString("_General_ShowsTheDefinedTile_", resourceCulture);
            }
        }
        
        public static string _General_ShowThresholdLine {
            get {
                return ResourceManager.GetString("_General_ShowThresholdLine", resourceCulture);
            }
        }
        
        public static string _General_ShowValue {
            get {
                return ResourceManager.GetString("_General_ShowValue", resourceCulture);
            }
        }
        
        public static string _General_ShutDown {
            get {
                return ResourceManager.GetString("_General_ShutDown", resourceCulture);
            }
        }
        
        public static string _General_ShutDownBoxes {
            get {
                return ResourceManager.GetString("_General_ShutDownBoxes", resourceCulture);
            }
        }
        
        public static string _General_ShutdownIn {
            get {
                return ResourceManager.GetString("_General_ShutdownIn", resourceCulture);
            }
        }
        
        public static string _General_ShutdownObdenixBox {
            get {
                return ResourceManager.GetString("_General_ShutdownObdenixBox", resourceCulture);
            }
        }
        
        public static string _General_ShutdownTheObdenixBox_ {
            get {
                return ResourceManager.GetString("_General_ShutdownTheObdenixBox_", resourceCulture);
            }
        }
        
        public static string _General_SID {
            get {
                return ResourceManager.GetString("_General_SID", resourceCulture);
            }
        }
        
        public static string _General_Signal {
            get {
                return ResourceManager.GetString("_General_Signal", resourceCulture);
            }
        }
        
        public static string _General_SignalBlock {
            get {
                return ResourceManager.GetString("_General_SignalBlock", resourceCulture);
            }
        }
        
        public static string _General_SignOut {
            get {
                return ResourceManager.GetString("_General_SignOut", resourceCulture);
            }
        }
        
        public static string _General_SimulateDarkBackground {
            get {
                return ResourceManager.GetString("_General_SimulateDarkBackground", resourceCulture);
            }
        }
        
        public static string _General_SingleApplicationServer {
            get {
                return ResourceManager.GetString("_General_SingleApplicationServer", resourceCulture);
            }
        }
        
        public static string _General_Size {
            get {
                return ResourceManager.GetString("_General_Size", resourceCulture);
            }
        }
        
        public static string _General_Slider {
            get {
                return ResourceManager.GetString("_General_Slider", resourceCulture);
            }
        }
        
        public static string _General_Slot {
            get {
                return ResourceManager.GetString("_General_Slot", resourceCulture);
            }
        }
        
        public static string _General_SomeRolesDon_tHaveANameDefined {
            get {
                return ResourceManager.GetString("_General_SomeRolesDon_tHaveANameDefined", resourceCulture);
            }
        }
        
        public static string _General_SomeRolesHaveDuplicateNames {
            get {
                return ResourceManager.GetString("_General_SomeRolesHaveDuplicateNames", resourceCulture);
            }
        }
        
        public static string _General_SomethingWentWrongDuringVisualizationDeleting_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongDuringVisualizationDeleting_", resourceCulture);
            }
        }
        
        public static string _General_SomethingWentWrongDuringVisualizationOpening_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongDuringVisualizationOpening_", resourceCulture);
            }
        }
        
        public static string _General_SomethingWentWrongDuringVisualizationStarting_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongDuringVisualizationStarting_", resourceCulture);
            }
        }
        
        public static string _General_SomethingWentWrongDuringVisualizationStopping_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongDuringVisualizationStopping_", resourceCulture);
            }
        }
        
        public static string _General_SomethingWentWrongWhenCheckingTheBoxVersion_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongWhenCheckingTheBoxVersion_", resourceCulture);
            }
        }
        
        public static string _General_SomethingWentWrongWhenInitializingTheBox {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongWhenInitializingTheBox", resourceCulture);
            }
        }
        
        public static string _General_SomethingWentWrongWhenSelectingTheIcon_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongWhenSelectingTheIcon_", resourceCulture);
            }
        }
        
        public static string _General_SomethingWentWrongWhileConnectingTheObdenixBox {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongWhileConnectingTheObdenixBox", resourceCulture);
            }
        }
        
        public static string _General_SomethingWentWrongWhileConnectingTheObdenixBox_errorIsUnkn {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongWhileConnectingTheObdenixBox_errorIsUnkn", resourceCulture);
            }
        }
        
        public static string _General_SomeUsersDon_tHaveARoleAssigned {
            get {
                return ResourceManager.GetString("_General_SomeUsersDon_tHaveARoleAssigned", resourceCulture);
            }
        }
        
        public static string _General_Sort {
            get {
                return ResourceManager.GetString("_General_Sort", resourceCulture);
            }
        }
        
        public static string _General_Sort_1 {
            get {
                return ResourceManager.GetString("_General_Sort_1", resourceCulture);
            }
        }
        
        public static string _General_SortAscending {
            get {
                return ResourceManager.GetString("_General_SortAscending", resourceCulture);
            }
        }
        
        public static string _General_SortByColumn {
            get {
                return ResourceManager.GetString("_General_SortByColumn", resourceCulture);
            }
        }
        
        public static string _General_SortDescending {
            get {
                return ResourceManager.GetString("_General_SortDescending", resourceCulture);
            }
        }
        
        public static string _General_SortTheList_ {
            get {
                return ResourceManager.GetString("_General_SortTheList_", resourceCulture);
            }
        }
        
        public static string _General_Source {
            get {
                return ResourceManager.GetString("_General_Source", resourceCulture);
            }
        }
        
        public static string _General_SourceRow {
            get {
                return ResourceManager.GetString("_General_SourceRow", resourceCulture);
            }
        }
        
        public static string _General_Sources {
            get {
                return ResourceManager.GetString("_General_Sources", resourceCulture);
            }
        }
        
        public static string _General_SourceType {
            get {
                return ResourceManager.GetString("_General_SourceType", resourceCulture);
            }
        }
        
        public static string _General_Specify {
            get {
                return ResourceManager.GetString("_General_Specify", resourceCulture);
            }
        }
        
        public static string _General_SpecifyNamespaceURI_ {
            get {
                return ResourceManager.GetString("_General_SpecifyNamespaceURI_", resourceCulture);
            }
        }
        
        public static string _General_SpecifyPassword_ {
            get {
                return ResourceManager.GetString("_General_SpecifyPassword_", resourceCulture);
            }
        }
        
        public static string _General_SpecifyProxyPassword_ {
            get {
                return ResourceManager.GetString("_General_SpecifyProxyPassword_", resourceCulture);
            }
        }
        
        public static string _General_SpecifyProxyUsername_ {
            get {
                return ResourceManager.GetString("_General_SpecifyProxyUsername_", resourceCulture);
            }
        }
        
        public static string _General_SpecifyUsername_ {
            get {
                return ResourceManager.GetString("_General_SpecifyUsername_", resourceCulture);
            }
        }
        
        public static string _General_SplineAreaChart {
            get {
                return ResourceManager.GetString("_General_SplineAreaChart", resourceCulture);
            }
        }
        
        public static string _General_SplineChart {
            get {
                return ResourceManager.GetString("_General_SplineChart", resourceCulture);
            }
        }
        
        public static string _General_SSID {
            get {
                return ResourceManager.GetString("_General_SSID", resourceCulture);
            }
        }
        
        public static string _General_StackingArea {
            get {
                return ResourceManager.GetString("_General_StackingArea", resourceCulture);
            }
        }
        
        public static string _General_StackingArea100 {
            get {
                return ResourceManager.GetString("_General_StackingArea100", resourceCulture);
            }
        }
        
        public static string _General_StackingBar {
            get {
                return ResourceManager.GetString("_General_StackingBar", resourceCulture);
            }
        }
        
        public static string _General_StackingBar100 {
            get {
                return ResourceManager.GetString("_General_StackingBar100", resourceCulture);
            }
        }
        
        public static string _General_StackingColumn100 {
            get {
                return ResourceManager.GetString("_General_StackingColumn100", resourceCulture);
            }
        }
        
        public static string _General_StackingColumnChart {
            get {
                return ResourceManager.GetString("_General_StackingColumnChart", resourceCulture);
            }
        }
        
        public static string _General_Start {
            get {
                return ResourceManager.GetString("_General_Start", resourceCulture);
            }
        }
        
        public static string _General_StartingObdenixBox_ {
            get {
                return ResourceManager.GetString("_General_StartingObdenixBox_", resourceCulture);
            }
        }
        
        public static string _General_StartTimer {
            get {
                return ResourceManager.GetString("_General_StartTimer", resourceCulture);
            }
        }
        
        public static string _General_Statement {
            get {
                return ResourceManager.GetString("_General_Statement", resourceCulture);
            }
        }
        
        public static string _General_Statement_1 {
            get {
                return ResourceManager.GetString("_General_Statement_1", resourceCulture);
            }
        }
        
        public static string _General_StepArea {
            get {
                return ResourceManager.GetString("_General_StepArea", resourceCulture);
            }
        }
        
        public static string _General_Stop {
            get {
                return ResourceManager.GetString("_General_Stop", resourceCulture);
            }
        }
        
        public static string _General_StopLoadingScreen {
            get {
                return ResourceManager.GetString("_General_StopLoadingScreen", resourceCulture);
            }
        }
        
        public static string _General_StopTimer {
            get {
                return ResourceManager.GetString("_General_StopTimer", resourceCulture);
            }
        }
        
        public static string _General_StoredProcedure {
            get {
                return ResourceManager.GetString("_General_StoredProcedure", resourceCulture);
            }
        }
        
        public static string _General_String {
            get {
                return ResourceManager.GetString("_General_String", resourceCulture);
            }
        }
        
        public static string _General_StringColumn {
            get {
                return ResourceManager.GetString("_General_StringColumn", resourceCulture);
            }
        }
        
        public static string _General_StringVariable {
            get {
                return ResourceManager.GetString("_General_StringVariable", resourceCulture);
            }
        }
        
        public static string _General_Striplines {
            get {
                return ResourceManager.GetString("_General_Striplines", resourceCulture);
            }
        }
        
        public static string _General_StrokeColor {
            get {
                return ResourceManager.GetString("_General_StrokeColor", resourceCulture);
            }
        }
        
        public static string _General_StrokeThickness {
            get {
                return ResourceManager.GetString("_General_StrokeThickness", resourceCulture);
            }
        }
        
        public static string _General_Subscriptions {
            get {
                return ResourceManager.GetString("_General_Subscriptions", resourceCulture);
            }
        }
        
        public static string _General_Sum {
            get {
                return ResourceManager.GetString("_General_Sum", resourceCulture);
            }
        }
        
        public static string _General_Support {
            get {
                return ResourceManager.GetString("_General_Support", resourceCulture);
            }
        }
        
        public static string _General_SwitchColour {
            get {
                return ResourceManager.GetString("_General_SwitchColour", resourceCulture);
            }
        }
        
        public static string _General_SwitchesToTheSpecifiedScreen_ {
            get {
                return ResourceManager.GetString("_General_SwitchesToTheSpecifiedScreen_", resourceCulture);
            }
        }
        
        public static string _General_SwitchRowsAndColumns {
            get {
                return ResourceManager.GetString("_General_SwitchRowsAndColumns", resourceCulture);
            }
        }
        
        public static string _General_SystemSettings {
            get {
                return ResourceManager.GetString("_General_SystemSettings", resourceCulture);
            }
        }
    }
}
