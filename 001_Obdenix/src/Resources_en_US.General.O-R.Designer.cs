namespace Obdenix {
    public partial class Resources_en_US {
        
        public static string _General_ObdenixBoxesAreLoadedFromTheObdenixHub_ {
            get {
                return ResourceManager.GetString("_General_ObdenixBoxesAreLoadedFromTheObdenixHub_", resourceCulture);
            }
        }
        
        public static string _General_ObdenixBoxHasBeenSuccessfullyUpdated_ {
            get {
                return ResourceManager.GetString("_General_ObdenixBoxHasBeenSuccessfullyUpdated_", resourceCulture);
            }
        }
        
        public static string _General_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge {
            get {
                return ResourceManager.GetString("_General_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge", resourceCulture);
            }
        }
        
        public static string _General_ObdenixConnectionsFile {
            get {
                return ResourceManager.GetString("_General_ObdenixConnectionsFile", resourceCulture);
            }
        }
        
        public static string _General_ObdenixDesigner {
            get {
                return ResourceManager.GetString("_General_ObdenixDesigner", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdge {
            get {
                return ResourceManager.GetString("_General_ObdenixEdge", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeConnectionState {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeConnectionState", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeConnectionState_ToolTip {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeConnectionState_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeID {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeID", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeID_ToolTip {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeID_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeName {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeName", resourceCulture);
            }
        }
        
        public static string _General_ObdenixEdgeName_ToolTip {
            get {
                return ResourceManager.GetString("_General_ObdenixEdgeName_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_ObdenixHub {
            get {
                return ResourceManager.GetString("_General_ObdenixHub", resourceCulture);
            }
        }
        
        public static string _General_ObdenixHubIsNotReachable {
            get {
                return ResourceManager.GetString("_General_ObdenixHubIsNotReachable", resourceCulture);
            }
        }
        
        public static string _General_Pentagon {
            get {
                return ResourceManager.GetString("_General_Pentagon", resourceCulture);
            }
        }
        
        public static string _General_PieChart {
            get {
                return ResourceManager.GetString("_General_PieChart", resourceCulture);
            }
        }
        
        public static string _General_PlayDefinedSoundOnTheEdgeBox_ {
            get {
                return ResourceManager.GetString("_General_PlayDefinedSoundOnTheEdgeBox_", resourceCulture);
            }
        }
        
        public static string _General_PlaySound {
            get {
                return ResourceManager.GetString("_General_PlaySound", resourceCulture);
            }
        }
        
        public static string _General_PlaySound_1 {
            get {
                return ResourceManager.GetString("_General_PlaySound_1", resourceCulture);
            }
        }
        
        public static string _General_PlaySound_2 {
            get {
                return ResourceManager.GetString("_General_PlaySound_2", resourceCulture);
            }
        }
        
        public static string _General_PLCIPAddress {
            get {
                return ResourceManager.GetString("_General_PLCIPAddress", resourceCulture);
            }
        }
        
        public static string _General_PLCType {
            get {
                return ResourceManager.GetString("_General_PLCType", resourceCulture);
            }
        }
        
        public static string _General_PleaseAuthorizeFirst {
            get {
                return ResourceManager.GetString("_General_PleaseAuthorizeFirst", resourceCulture);
            }
        }
        
        public static string _General_PleaseAvoidSpecialCharacters_0_ {
            get {
                return ResourceManager.GetString("_General_PleaseAvoidSpecialCharacters_0_", resourceCulture);
            }
        }
        
        public static string _General_PleaseCheckYourRange_AValidRangeCouldBeE_g_A1_C3_FormattedAs {
            get {
                return ResourceManager.GetString("_General_PleaseCheckYourRange_AValidRangeCouldBeE_g_A1_C3_FormattedAs", resourceCulture);
            }
        }
        
        public static string _General_PleaseEnterAValidFilePath_UNC_ {
            get {
                return ResourceManager.GetString("_General_PleaseEnterAValidFilePath_UNC_", resourceCulture);
            }
        }
        
        public static string _General_PleaseFirstSelectAValidDataSource_ {
            get {
                return ResourceManager.GetString("_General_PleaseFirstSelectAValidDataSource_", resourceCulture);
            }
        }
        
        public static string _General_PleaseProvideARoleName_ {
            get {
                return ResourceManager.GetString("_General_PleaseProvideARoleName_", resourceCulture);
            }
        }
        
        public static string _General_PleaseProvideUserNameOrHashtagOrQuery {
            get {
                return ResourceManager.GetString("_General_PleaseProvideUserNameOrHashtagOrQuery", resourceCulture);
            }
        }
        
        public static string _General_PleaseRestartTheObdenixDesignerForTheChangesToTakeEffect_ {
            get {
                return ResourceManager.GetString("_General_PleaseRestartTheObdenixDesignerForTheChangesToTakeEffect_", resourceCulture);
            }
        }
        
        public static string _General_PleaseSelectAColumn_ {
            get {
                return ResourceManager.GetString("_General_PleaseSelectAColumn_", resourceCulture);
            }
        }
        
        public static string _General_PleaseSelectADataSource {
            get {
                return ResourceManager.GetString("_General_PleaseSelectADataSource", resourceCulture);
            }
        }
        
        public static string _General_PleaseSelectAFile_ {
            get {
                return ResourceManager.GetString("_General_PleaseSelectAFile_", resourceCulture);
            }
        }
        
        public static string _General_PleaseSelectAFileFirst_ {
            get {
                return ResourceManager.GetString("_General_PleaseSelectAFileFirst_", resourceCulture);
            }
        }
        
        public static string _General_PleaseSelectAValidDataSourceFirst_ {
            get {
                return ResourceManager.GetString("_General_PleaseSelectAValidDataSourceFirst_", resourceCulture);
            }
        }
        
        public static string _General_PleaseSelectAWifiOrTypeInASSIDForAHiddenWifi {
            get {
                return ResourceManager.GetString("_General_PleaseSelectAWifiOrTypeInASSIDForAHiddenWifi", resourceCulture);
            }
        }
        
        public static string _General_Port {
            get {
                return ResourceManager.GetString("_General_Port", resourceCulture);
            }
        }
        
        public static string _General_Portrait {
            get {
                return ResourceManager.GetString("_General_Portrait", resourceCulture);
            }
        }
        
        public static string _General_Portrait_flipped_ {
            get {
                return ResourceManager.GetString("_General_Portrait_flipped_", resourceCulture);
            }
        }
        
        public static string _General_PowerBITile {
            get {
                return ResourceManager.GetString("_General_PowerBITile", resourceCulture);
            }
        }
        
        public static string _General_PreferredDNS {
            get {
                return ResourceManager.GetString("_General_PreferredDNS", resourceCulture);
            }
        }
        
        public static string _General_PressedKey {
            get {
                return ResourceManager.GetString("_General_PressedKey", resourceCulture);
            }
        }
        
        public static string _General_Preview {
            get {
                return ResourceManager.GetString("_General_Preview", resourceCulture);
            }
        }
        
        public static string _General_PreviewImageWasNotLoaded_ {
            get {
                return ResourceManager.GetString("_General_PreviewImageWasNotLoaded_", resourceCulture);
            }
        }
        
        public static string _General_PreviewIsLimitedTo50Rows {
            get {
                return ResourceManager.GetString("_General_PreviewIsLimitedTo50Rows", resourceCulture);
            }
        }
        
        public static string _General_PrimaryAxis {
            get {
                return ResourceManager.GetString("_General_PrimaryAxis", resourceCulture);
            }
        }
        
        public static string _General_PrimaryAxisLabelFont {
            get {
                return ResourceManager.GetString("_General_PrimaryAxisLabelFont", resourceCulture);
            }
        }
        
        public static string _General_PrimaryColor {
            get {
                return ResourceManager.GetString("_General_PrimaryColor", resourceCulture);
            }
        }
        
        public static string _General_Print {
            get {
                return ResourceManager.GetString("_General_Print", resourceCulture);
            }
        }
        
        public static string _General_PrintBlock {
            get {
                return ResourceManager.GetString("_General_PrintBlock", resourceCulture);
            }
        }
        
        public static string _General_Printing {
            get {
                return ResourceManager.GetString("_General_Printing", resourceCulture);
            }
        }
        
        public static string _General_PrintWithPrintObject1 {
            get {
                return ResourceManager.GetString("_General_PrintWithPrintObject1", resourceCulture);
            }
        }
        
        public static string _General_PrintWithPrintObject2 {
            get {
                return ResourceManager.GetString("_General_PrintWithPrintObject2", resourceCulture);
            }
        }
        
        public static string _General_Properties {
            get {
                return ResourceManager.GetString("_General_Properties", resourceCulture);
            }
        }
        
        public static string _General_ProvidedDuringTheRegistrationProcess_ {
            get {
                return ResourceManager.GetString("_General_ProvidedDuringTheRegistrationProcess_", resourceCulture);
            }
        }
        
        public static string _General_ProxyServer {
            get {
                return ResourceManager.GetString("_General_ProxyServer", resourceCulture);
            }
        }
        
        public static string _General_Publish {
            get {
                return ResourceManager.GetString("_General_Publish", resourceCulture);
            }
        }
        
        public static string _General_Publish_1 {
            get {
                return ResourceManager.GetString("_General_Publish_1", resourceCulture);
            }
        }
        
        public static string _General_Publish_2 {
            get {
                return ResourceManager.GetString("_General_Publish_2", resourceCulture);
            }
        }
        
        public static string _General_PublishMessageOnTheMQTTBroker_ {
            get {
                return ResourceManager.GetString("_General_PublishMessageOnTheMQTTBroker_", resourceCulture);
            }
        }
        
        public static string _General_Pyramid {
            get {
                return ResourceManager.GetString("_General_Pyramid", resourceCulture);
            }
        }
        
        public static string _General_Query {
            get {
                return ResourceManager.GetString("_General_Query", resourceCulture);
            }
        }
        
        public static string _General_QueryingData {
            get {
                return ResourceManager.GetString("_General_QueryingData", resourceCulture);
            }
        }
        
        public static string _General_QueryingService_ {
            get {
                return ResourceManager.GetString("_General_QueryingService_", resourceCulture);
            }
        }
        
        public static string _General_QueueSize {
            get {
                return ResourceManager.GetString("_General_QueueSize", resourceCulture);
            }
        }
        
        public static string _General_QuickAdd {
            get {
                return ResourceManager.GetString("_General_QuickAdd", resourceCulture);
            }
        }
        
        public static string _General_QuickAdd_AddCompareBlock {
            get {
                return ResourceManager.GetString("_General_QuickAdd_AddCompareBlock", resourceCulture);
            }
        }
        
        public static string _General_RandomColour {
            get {
                return ResourceManager.GetString("_General_RandomColour", resourceCulture);
            }
        }
        
        public static string _General_RandomFraction {
            get {
                return ResourceManager.GetString("_General_RandomFraction", resourceCulture);
            }
        }
        
        public static string _General_RandomIntegerFrom {
            get {
                return ResourceManager.GetString("_General_RandomIntegerFrom", resourceCulture);
            }
        }
        
        public static string _General_RandomIntegerNumber {
            get {
                return ResourceManager.GetString("_General_RandomIntegerNumber", resourceCulture);
            }
        }
        
        public static string _General_Range_e_g_A1_C5_ {
            get {
                return ResourceManager.GetString("_General_Range_e_g_A1_C5_", resourceCulture);
            }
        }
        
        public static string _General_ReadData {
            get {
                return ResourceManager.GetString("_General_ReadData", resourceCulture);
            }
        }
        
        public static string _General_ReadingConnections_ {
            get {
                return ResourceManager.GetString("_General_ReadingConnections_", resourceCulture);
            }
        }
        
        public static string _General_ReadingLogData_ {
            get {
                return ResourceManager.GetString("_General_ReadingLogData_", resourceCulture);
            }
        }
        
        public static string _General_ReadMemberValueForTheList_ {
            get {
                return ResourceManager.GetString("_General_ReadMemberValueForTheList_", resourceCulture);
            }
        }
        
        public static string _General_Real {
            get {
                return ResourceManager.GetString("_General_Real", resourceCulture);
            }
        }
        
        public static string _General_Rectangle {
            get {
                return ResourceManager.GetString("_General_Rectangle", resourceCulture);
            }
        }
        
        public static string _General_Refresh {
            get {
                return ResourceManager.GetString("_General_Refresh", resourceCulture);
            }
        }
        
        public static string _General_RefreshsTheSourceOfTheControl_ {
            get {
                return ResourceManager.GetString("_General_RefreshsTheSourceOfTheControl_", resourceCulture);
            }
        }
        
        public static string _General_RefreshTime {
            get {
                return ResourceManager.GetString("_General_RefreshTime", resourceCulture);
            }
        }
        
        public static string _General_RegexPattern {
            get {
                return ResourceManager.GetString("_General_RegexPattern", resourceCulture);
            }
        }
        
        public static string _General_RegexPatternToolTip {
            get {
                return ResourceManager.GetString("_General_RegexPatternToolTip", resourceCulture);
            }
        }
        
        public static string _General_RegexPatternWatermark {
            get {
                return ResourceManager.GetString("_General_RegexPatternWatermark", resourceCulture);
            }
        }
        
        public static string _General_RegexTemplatesToolTip {
            get {
                return ResourceManager.GetString("_General_RegexTemplatesToolTip", resourceCulture);
            }
        }
        
        public static string _General_RegisterwertSchreiben_ {
            get {
                return ResourceManager.GetString("_General_RegisterwertSchreiben_", resourceCulture);
            }
        }
        
        public static string _General_Reload {
            get {
                return ResourceManager.GetString("_General_Reload", resourceCulture);
            }
        }
        
        public static string _General_ReloadFlowElementsTriggeredByThisDataSourceAreLoadedOnlyWhen {
            get {
                return ResourceManager.GetString("_General_ReloadFlowElementsTriggeredByThisDataSourceAreLoadedOnlyWhen", resourceCulture);
            }
        }
        
        public static string _General_ReloadFlows {
            get {
                return ResourceManager.GetString("_General_ReloadFlows", resourceCulture);
            }
        }
        
        public static string _General_ReloadInterval {
            get {
                return ResourceManager.GetString("_General_ReloadInterval", resourceCulture);
            }
        }
        
        public static string _General_ReloadInterval_inSeconds_ {
            get {
                return ResourceManager.GetString("_General_ReloadInterval_inSeconds_", resourceCulture);
            }
        }
        
        public static string _General_ReloadIntervalIsNotValid_ {
            get {
                return ResourceManager.GetString("_General_ReloadIntervalIsNotValid_", resourceCulture);
            }
        }
        
        public static string _General_ReloadIntervalMustNotBeLessThan2Seconds_ {
            get {
                return ResourceManager.GetString("_General_ReloadIntervalMustNotBeLessThan2Seconds_", resourceCulture);
            }
        }
        
        public static string _General_ReloadReloadFlow {
            get {
                return ResourceManager.GetString("_General_ReloadReloadFlow", resourceCulture);
            }
        }
        
        public static string _General_ReloadTheSelectedReloadFlow_ {
            get {
                return ResourceManager.GetString("_General_ReloadTheSelectedReloadFlow_", resourceCulture);
            }
        }
        
        public static string _General_RemainderOf {
            get {
                return ResourceManager.GetString("_General_RemainderOf", resourceCulture);
            }
        }
        
        public static string _General_RememberPassword {
            get {
                return ResourceManager.GetString("_General_RememberPassword", resourceCulture);
            }
        }
        
        public static string _General_Remove {
            get {
                return ResourceManager.GetString("_General_Remove", resourceCulture);
            }
        }
        
        public static string _General_RemoveAllItems {
            get {
                return ResourceManager.GetString("_General_RemoveAllItems", resourceCulture);
            }
        }
        
        public static string _General_RemoveAllItemsFromList_ {
            get {
                return ResourceManager.GetString("_General_RemoveAllItemsFromList_", resourceCulture);
            }
        }
        
        public static string _General_RemoveAllItemsFromList_1 {
            get {
                return ResourceManager.GetString("_General_RemoveAllItemsFromList_1", resourceCulture);
            }
        }
        
        public static string _General_RemoveAllItemsFromSelectedList_ {
            get {
                return ResourceManager.GetString("_General_RemoveAllItemsFromSelectedList_", resourceCulture);
            }
        }
        
        public static string _General_RemoveBoxes {
            get {
                return ResourceManager.GetString("_General_RemoveBoxes", resourceCulture);
            }
        }
        
        public static string _General_RemoveColumn {
            get {
                return ResourceManager.GetString("_General_RemoveColumn", resourceCulture);
            }
        }
        
        public static string _General_RemoveColumns {
            get {
                return ResourceManager.GetString("_General_RemoveColumns", resourceCulture);
            }
        }
        
        public static string _General_RemoveEntryFromHubList_ {
            get {
                return ResourceManager.GetString("_General_RemoveEntryFromHubList_", resourceCulture);
            }
        }
        
        public static string _General_RemoveEntryWithID {
            get {
                return ResourceManager.GetString("_General_RemoveEntryWithID", resourceCulture);
            }
        }
        
        public static string _General_RemoveItem_ {
            get {
                return ResourceManager.GetString("_General_RemoveItem_", resourceCulture);
            }
        }
        
        public static string _General_RemoveItemAtIndex {
            get {
                return ResourceManager.GetString("_General_RemoveItemAtIndex", resourceCulture);
            }
        }
        
        public static string _General_RemoveItemFromList_0_AtGivenIndex_ {
            get {
                return ResourceManager.GetString("_General_RemoveItemFromList_0_AtGivenIndex_", resourceCulture);
            }
        }
        
        public static string _General_RemoveItemFromListAtGivenIndex_ {
            get {
                return ResourceManager.GetString("_General_RemoveItemFromListAtGivenIndex_", resourceCulture);
            }
        }
        
        public static string _General_RemoveItemFromSelectedListAtGivenIndex_ {
            get {
                return ResourceManager.GetString("_General_RemoveItemFromSelectedListAtGivenIndex_", resourceCulture);
            }
        }
        
        public static string _General_RemoveRole {
            get {
                return ResourceManager.GetString("_General_RemoveRole", resourceCulture);
            }
        }
        
        public static string _General_RemoveRow {
            get {
                return ResourceManager.GetString("_General_RemoveRow", resourceCulture);
            }
        }
        
        public static string _General_RemovesAllItemsFromTheTable_ {
            get {
                return ResourceManager.GetString("_General_RemovesAllItemsFromTheTable_", resourceCulture);
            }
        }
        
        public static string _General_RemoveSelectedItemsFromList_ {
            get {
                return ResourceManager.GetString("_General_RemoveSelectedItemsFromList_", resourceCulture);
            }
        }
        
        public static string _General_RemovesTheItemAtTheProvidedIndexFromTheTable_ {
            get {
                return ResourceManager.GetString("_General_RemovesTheItemAtTheProvidedIndexFromTheTable_", resourceCulture);
            }
        }
        
        public static string _General_Rename {
            get {
                return ResourceManager.GetString("_General_Rename", resourceCulture);
            }
        }
        
        public static string _General_RenameColumns {
            get {
                return ResourceManager.GetString("_General_RenameColumns", resourceCulture);
            }
        }
        
        public static string _General_RenameGroup {
            get {
                return ResourceManager.GetString("_General_RenameGroup", resourceCulture);
            }
        }
        
        public static string _General_RenameRoleDialog {
            get {
                return ResourceManager.GetString("_General_RenameRoleDialog", resourceCulture);
            }
        }
        
        public static string _General_ReorderColumns {
            get {
                return ResourceManager.GetString("_General_ReorderColumns", resourceCulture);
            }
        }
        
        public static string _General_Repeat {
            get {
                return ResourceManager.GetString("_General_Repeat", resourceCulture);
            }
        }
        
        public static string _General_Repeat_1 {
            get {
                return ResourceManager.GetString("_General_Repeat_1", resourceCulture);
            }
        }
        
        public static string _General_Repeat_RunFiveTimes {
            get {
                return ResourceManager.GetString("_General_Repeat_RunFiveTimes", resourceCulture);
            }
        }
        
        public static string _General_Repeat_RunFourTimes {
            get {
                return ResourceManager.GetString("_General_Repeat_RunFourTimes", resourceCulture);
            }
        }
        
        public static string _General_Repeat_RunInfinite {
            get {
                return ResourceManager.GetString("_General_Repeat_RunInfinite", resourceCulture);
            }
        }
        
        public static string _General_Repeat_RunOnce {
            get {
                return ResourceManager.GetString("_General_Repeat_RunOnce", resourceCulture);
            }
        }
        
        public static string _General_Repeat_RunThreeTimes {
            get {
                return ResourceManager.GetString("_General_Repeat_RunThreeTimes", resourceCulture);
            }
        }
        
        public static string _General_Repeat_RunTwice {
            get {
                return ResourceManager.GetString("_General_Repeat_RunTwice", resourceCulture);
            }
        }
        
        public static string _General_Replace {
            get {
                return ResourceManager.GetString("_General_Replace", resourceCulture);
            }
        }
        
        public static string _General_Replace_1 {
            get {
                return ResourceManager.GetString("_General_Replace_1", resourceCulture);
            }
        }
        
        public static string _General_ReplaceAll {
            get {
                return ResourceManager.GetString("_General_ReplaceAll", resourceCulture);
            }
        }
        
        public static string _General_ReplaceAllOccurancesOfSomeTextWithinSomeOtherText_ {
            get {
                return ResourceManager.GetString("_General_ReplaceAllOccurancesOfSomeTextWithinSomeOtherText_", resourceCulture);
            }
        }
        
        public static string _General_ReplaceColumnText {
            get {
                return ResourceManager.GetString("_General_ReplaceColumnText", resourceCulture);
            }
        }
        
        public static string _General_ReplaceWith {
            get {
                return ResourceManager.GetString("_General_ReplaceWith", resourceCulture);
            }
        }
        
        public static string _General_ReplicateUsersAndRolesToOtherBoxesInGroup_0_ {
            get {
                return ResourceManager.GetString("_General_ReplicateUsersAndRolesToOtherBoxesInGroup_0_", resourceCulture);
            }
        }
        
        public static string _General_ReportPage {
            get {
                return ResourceManager.GetString("_General_ReportPage", resourceCulture);
            }
        }
        
        public static string _General_ReportSettings {
            get {
                return ResourceManager.GetString("_General_ReportSettings", resourceCulture);
            }
        }
        
        public static string _General_RequestError {
            get {
                return ResourceManager.GetString("_General_RequestError", resourceCulture);
            }
        }
        
        public static string _General_RequestNewToken {
            get {
                return ResourceManager.GetString("_General_RequestNewToken", resourceCulture);
            }
        }
        
        public static string _General_Reset {
            get {
                return ResourceManager.GetString("_General_Reset", resourceCulture);
            }
        }
        
        public static string _General_Resource {
            get {
                return ResourceManager.GetString("_General_Resource", resourceCulture);
            }
        }
        
        public static string _General_Restart {
            get {
                return ResourceManager.GetString("_General_Restart", resourceCulture);
            }
        }
        
        public static string _General_RestartBoxes {
            get {
                return ResourceManager.GetString("_General_RestartBoxes", resourceCulture);
            }
        }
        
        public static string _General_RestartIn {
            get {
                return ResourceManager.GetString("_General_RestartIn", resourceCulture);
            }
        }
        
        public static string _General_RestartObdenixBox {
            get {
                return ResourceManager.GetString("_General_RestartObdenixBox", resourceCulture);
            }
        }
        
        public static string _General_RestartTheObdenixBox_ {
            get {
                return ResourceManager.GetString("_General_RestartTheObdenixBox_", resourceCulture);
            }
        }
        
        public static string _General_Result {
            get {
                return ResourceManager.GetString("_General_Result", resourceCulture);
            }
        }
        
        public static string _General_Retain {
            get {
                return ResourceManager.GetString("_General_Retain", resourceCulture);
            }
        }
        
        public static string _General_RetrieveInputOrOutputPinAtTheEdgeBox_ {
            get {
                return ResourceManager.GetString("_General_RetrieveInputOrOutputPinAtTheEdgeBox_", resourceCulture);
            }
        }
        
        public static string _General_RetrieveListElementInTheSpecifiedListAtIndex_ {
            get {
                return ResourceManager.GetString("_General_RetrieveListElementInTheSpecifiedListAtIndex_", resourceCulture);
            }
        }
        
        public static string _General_RetrievePortValueAtTheEdge {
            get {
                return ResourceManager.GetString("_General_RetrievePortValueAtTheEdge", resourceCulture);
            }
        }
        
        public static string _General_Return {
            get {
                return ResourceManager.GetString("_General_Return", resourceCulture);
            }
        }
        
        public static string _General_Return_1 {
            get {
                return ResourceManager.GetString("_General_Return_1", resourceCulture);
            }
        }
        
        public static string _General_ReturnACopyOfTheTextInADifferentCase_ {
            get {
                return ResourceManager.GetString("_General_ReturnACopyOfTheTextInADifferentCase_", resourceCulture);
            }
        }
        
        public static string _General_ReturnACopyOfTheTextWithSpacesRemovedFromOneOrBothEnds_ {
            get {
                return ResourceManager.GetString("_General_ReturnACopyOfTheTextWithSpacesRemovedFromOneOrBothEnds_", resourceCulture);
            }
        }
        
        public static string _General_ReturnARandomFractionBetween0_0And1_0_ {
            get {
                return ResourceManager.GetString("_General_ReturnARandomFractionBetween0_0And1_0_", resourceCulture);
            }
        }
        
        public static string _General_ReturnARandomIntegerBetweenTheTwoSpecifiedLimits_Inclusive_ {
            get {
                return ResourceManager.GetString("_General_ReturnARandomIntegerBetweenTheTwoSpecifiedLimits_Inclusive_", resourceCulture);
            }
        }
        
        public static string _General_ReturnEventArgs_ {
            get {
                return ResourceManager.GetString("_General_ReturnEventArgs_", resourceCulture);
            }
        }
        
        public static string _General_ReturnParameterPressedKey_ {
            get {
                return ResourceManager.GetString("_General_ReturnParameterPressedKey_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsABooleanValueIfTheFirstTextIsContainedWithinTheSecond {
            get {
                return ResourceManager.GetString("_General_ReturnsABooleanValueIfTheFirstTextIsContainedWithinTheSecond", resourceCulture);
            }
        }
        
        public static string _General_ReturnsABooleanValueIfTheFirstTextStartsOrEndsWithinTheSecon {
            get {
                return ResourceManager.GetString("_General_ReturnsABooleanValueIfTheFirstTextStartsOrEndsWithinTheSecon", resourceCulture);
            }
        }
        
        public static string _General_ReturnsASpecifiedPortionOfTheText_ {
            get {
                return ResourceManager.GetString("_General_ReturnsASpecifiedPortionOfTheText_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsBooleanParameter_0_ {
            get {
                return ResourceManager.GetString("_General_ReturnsBooleanParameter_0_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsEitherTrueOrFalse_ {
            get {
                return ResourceManager.GetString("_General_ReturnsEitherTrueOrFalse_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsNumberParameter_0_ {
            get {
                return ResourceManager.GetString("_General_ReturnsNumberParameter_0_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsParameterIndex_number_ {
            get {
                return ResourceManager.GetString("_General_ReturnsParameterIndex_number_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsParameterItem_ {
            get {
                return ResourceManager.GetString("_General_ReturnsParameterItem_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsRuntimeSpecificPropertyValue_ {
            get {
                return ResourceManager.GetString("_General_ReturnsRuntimeSpecificPropertyValue_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsStringParameter_0_ {
            get {
                return ResourceManager.GetString("_General_ReturnsStringParameter_0_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheActiveIPAddressOfTheObdenixBox_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTheActiveIPAddressOfTheObdenixBox_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheDefaultPrinter {
            get {
                return ResourceManager.GetString("_General_ReturnsTheDefaultPrinter", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheIndexOfTheCurrentScreen_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTheIndexOfTheCurrentScreen_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheIndexOfTheFirstOrLastOccurrenceOfTheFirstTextInThe {
            get {
                return ResourceManager.GetString("_General_ReturnsTheIndexOfTheFirstOrLastOccurrenceOfTheFirstTextInThe", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheIPAddressOfTheEthernetConnection_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTheIPAddressOfTheEthernetConnection_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheIPAddressOfTheWiFiConnection_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTheIPAddressOfTheWiFiConnection_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheLetterAtTheSpecifiedPosition_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTheLetterAtTheSpecifiedPosition_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheNameOfTheCurrentScreen_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTheNameOfTheCurrentScreen_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheNameOfTheObdenixBox_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTheNameOfTheObdenixBox_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheNumberOfDefinedScreens_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTheNumberOfDefinedScreens_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheNumberOfLetters_includingSpaces_InTheProvidedText_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTheNumberOfLetters_includingSpaces_InTheProvidedText_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheValueOfTheArimetricFunctionOfTheTwoNumbers_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTheValueOfTheArimetricFunctionOfTheTwoNumbers_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTheValueOfThisVariable_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTheValueOfThisVariable_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTrueIfTheEquationIsSatisfied_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTrueIfTheEquationIsSatisfied_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTrueIfTheInputIsFalse_ReturnsFalseIfTheInputIsTrue_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTrueIfTheInputIsFalse_ReturnsFalseIfTheInputIsTrue_", resourceCulture);
            }
        }
        
        public static string _General_ReturnsTrueIfTheProvidedTextIsEmpty_ {
            get {
                return ResourceManager.GetString("_General_ReturnsTrueIfTheProvidedTextIsEmpty_", resourceCulture);
            }
        }
    }
}
