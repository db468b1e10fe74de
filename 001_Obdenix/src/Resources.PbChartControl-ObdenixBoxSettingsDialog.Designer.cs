namespace Obdenix {
    public partial class Resources {
        
        public static string PbChartControl_TextboxWatermark {
            get {
                return ResourceManager.GetString("PbChartControl_TextboxWatermark", resourceCulture);
            }
        }
        
        public static string PbChatControl_EditWithAIExample1 {
            get {
                return ResourceManager.GetString("PbChatControl_EditWithAIExample1", resourceCulture);
            }
        }
        
        public static string PbChatControl_EditWithAIExample2 {
            get {
                return ResourceManager.GetString("PbChatControl_EditWithAIExample2", resourceCulture);
            }
        }
        
        public static string PbChatControl_EditWithAIExample3 {
            get {
                return ResourceManager.GetString("PbChatControl_EditWithAIExample3", resourceCulture);
            }
        }

        public static string PbChatControl_IAgree {
            get {
                return ResourceManager.GetString("PbChatControl_IAgree", resourceCulture);
            }
        }
        
        public static string PbChatControl_IWillWorkOnIt {
            get {
                return ResourceManager.GetString("PbChatControl_IWillWorkOnIt", resourceCulture);
            }
        }

        public static string PbChatControl_ScriptExample1 {
            get {
                return ResourceManager.GetString("PbChatControl_ScriptExample1", resourceCulture);
            }
        }
        
        public static string PbChatControl_ScriptExample2 {
            get {
                return ResourceManager.GetString("PbChatControl_ScriptExample2", resourceCulture);
            }
        }
        
        public static string PbChatControl_ScriptExample3 {
            get {
                return ResourceManager.GetString("PbChatControl_ScriptExample3", resourceCulture);
            }
        }
        
        public static string PbChatControl_ShowMeWhatYouCanDo {
            get {
                return ResourceManager.GetString("PbChatControl_ShowMeWhatYouCanDo", resourceCulture);
            }
        }
        
        public static string PbCheckRuntimeHubConnectionBlock_CheckHubConnection {
            get {
                return ResourceManager.GetString("PbCheckRuntimeHubConnectionBlock_CheckHubConnection", resourceCulture);
            }
        }
        
        public static string PbCheckRuntimeHubConnectionBlock_CheckHubConnectionToolTip {
            get {
                return ResourceManager.GetString("PbCheckRuntimeHubConnectionBlock_CheckHubConnectionToolTip", resourceCulture);
            }
        }
        
        public static string PBCloudConnectionGetIdBlock_GetCloudConnectionId {
            get {
                return ResourceManager.GetString("PBCloudConnectionGetIdBlock_GetCloudConnectionId", resourceCulture);
            }
        }
        
        public static string PBCloudConnectionGetIdBlock_ToolTip {
            get {
                return ResourceManager.GetString("PBCloudConnectionGetIdBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string PBCloudConnectionGetStateBlock_GetCloudConnectionState {
            get {
                return ResourceManager.GetString("PBCloudConnectionGetStateBlock_GetCloudConnectionState", resourceCulture);
            }
        }
        
        public static string PBCloudConnectionGetStateBlock_ToolTip {
            get {
                return ResourceManager.GetString("PBCloudConnectionGetStateBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string PBCloudConnectionRecreateIdBlock_RecreateTheCloudIdOfTheObdenixBox {
            get {
                return ResourceManager.GetString("PBCloudConnectionRecreateIdBlock_RecreateTheCloudIdOfTheObdenixBox", resourceCulture);
            }
        }
        
        public static string PBCloudConnectionRecreateIdBlock_ToolTip {
            get {
                return ResourceManager.GetString("PBCloudConnectionRecreateIdBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string PBCloudConnectionSetStateBlock_EnableDisableCloudConnectionOnTheBox {
            get {
                return ResourceManager.GetString("PBCloudConnectionSetStateBlock_EnableDisableCloudConnectionOnTheBox", resourceCulture);
            }
        }
        
        public static string PBCloudConnectionSetStateBlock_ToolTip {
            get {
                return ResourceManager.GetString("PBCloudConnectionSetStateBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string PbDataGrid_AtLeastOneValueCouldNotBeConverted_ {
            get {
                return ResourceManager.GetString("PbDataGrid_AtLeastOneValueCouldNotBeConverted_", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_ChangeType {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_ChangeType", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_CopyToClipboard {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_CopyToClipboard", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_Count {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_Count", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_Filter {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_Filter", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_FilterFalse {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_FilterFalse", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_FilterForRowsContaining {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_FilterForRowsContaining", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_FilterForRowsNotContaining {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_FilterForRowsNotContaining", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_FilterTrue {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_FilterTrue", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_FromSelectedToBottom {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_FromSelectedToBottom", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_FromTopToSelected {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_FromTopToSelected", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_RangeSelected {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_RangeSelected", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_RenameColumn {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_RenameColumn", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_SortAsc {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_SortAsc", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_SortDesc {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_SortDesc", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_Sum {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_Sum", resourceCulture);
            }
        }
        
        public static string PbDataGrid_ContextMenu_UpdateColumn {
            get {
                return ResourceManager.GetString("PbDataGrid_ContextMenu_UpdateColumn", resourceCulture);
            }
        }
        
        public static string PbDataGrid_DisabledContextMenuHeader {
            get {
                return ResourceManager.GetString("PbDataGrid_DisabledContextMenuHeader", resourceCulture);
            }
        }
        
        public static string PBDataRowLoadedEventIndexBlock_RowIndex {
            get {
                return ResourceManager.GetString("PBDataRowLoadedEventIndexBlock_RowIndex", resourceCulture);
            }
        }
        
        public static string PBDataRowLoadedEventIndexBlock_RowIndexToolTip {
            get {
                return ResourceManager.GetString("PBDataRowLoadedEventIndexBlock_RowIndexToolTip", resourceCulture);
            }
        }
        
        public static string PBDataRowLoadedEventRowValueBlock_GetValueOfColumn {
            get {
                return ResourceManager.GetString("PBDataRowLoadedEventRowValueBlock_GetValueOfColumn", resourceCulture);
            }
        }
        
        public static string PBDataRowLoadedEventRowValueBlock_GetValueOfColumnTip {
            get {
                return ResourceManager.GetString("PBDataRowLoadedEventRowValueBlock_GetValueOfColumnTip", resourceCulture);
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
        
        public static string PBEmptySpaceTappedEventStartTimeBlock_StartTime {
            get {
                return ResourceManager.GetString("PBEmptySpaceTappedEventStartTimeBlock_StartTime", resourceCulture);
            }
        }
        
        public static string PBEmptySpaceTappedEventStartTimeBlock_StartTimeToolTip {
            get {
                return ResourceManager.GetString("PBEmptySpaceTappedEventStartTimeBlock_StartTimeToolTip", resourceCulture);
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
        
        public static string PBGetHubUserBlock_GetHubUser {
            get {
                return ResourceManager.GetString("PBGetHubUserBlock_GetHubUser", resourceCulture);
            }
        }
        
        public static string PBGetHubUserBlock_ToolTip {
            get {
                return ResourceManager.GetString("PBGetHubUserBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string PBGetListViewColumnBlock_GetTypeOfColumn {
            get {
                return ResourceManager.GetString("PBGetListViewColumnBlock_GetTypeOfColumn", resourceCulture);
            }
        }
        
        public static string PBGetRefreshedScriptColumnBlock_GetTypeOfColumnInRow {
            get {
                return ResourceManager.GetString("PBGetRefreshedScriptColumnBlock_GetTypeOfColumnInRow", resourceCulture);
            }
        }
        
        public static string PBGetRuntimeHubUrlBlock_GetHubUrl {
            get {
                return ResourceManager.GetString("PBGetRuntimeHubUrlBlock_GetHubUrl", resourceCulture);
            }
        }
        
        public static string PBGetRuntimeHubUrlBlock_ToolTip {
            get {
                return ResourceManager.GetString("PBGetRuntimeHubUrlBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string PBHideNotificationBlock_HideNotification {
            get {
                return ResourceManager.GetString("PBHideNotificationBlock_HideNotification", resourceCulture);
            }
        }
        
        public static string PBHideNotificationBlock_HideNotificationToolTip {
            get {
                return ResourceManager.GetString("PBHideNotificationBlock_HideNotificationToolTip", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_AddNewHeaderInput {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_AddNewHeaderInput", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_AndErrorTo {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_AndErrorTo", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_AndHeaderWithName {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_AndHeaderWithName", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_AndValue {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_AndValue", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_DELETE {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_DELETE", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_GET {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_GET", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_GetContentWith {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_GetContentWith", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_NOCON {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_NOCON", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_PATCH {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_PATCH", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_POST {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_POST", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_PUT {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_PUT", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_RequestToConnection {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_RequestToConnection", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_SaveStatusCodeTo {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_SaveStatusCodeTo", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_ToEndpoint {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_ToEndpoint", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_Tooltip {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_Tooltip", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_ToURL {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_ToURL", resourceCulture);
            }
        }
        
        public static string PBHttpCallBlock_WithBody {
            get {
                return ResourceManager.GetString("PBHttpCallBlock_WithBody", resourceCulture);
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
        
        public static string PBNetworkShareWriteBase64Block_WriteBase64ToNetworkShare {
            get {
                return ResourceManager.GetString("PBNetworkShareWriteBase64Block_WriteBase64ToNetworkShare", resourceCulture);
            }
        }
        
        public static string PBNetworkShareWriteBase64Block_WritesABase64StringAsBytesToTheNetworkShareFile_ {
            get {
                return ResourceManager.GetString("PBNetworkShareWriteBase64Block_WritesABase64StringAsBytesToTheNetworkShareFile_", resourceCulture);
            }
        }
        
        public static string PBPrintScreenControlGroupBlock_OnDefaultPrinter {
            get {
                return ResourceManager.GetString("PBPrintScreenControlGroupBlock_OnDefaultPrinter", resourceCulture);
            }
        }
        
        public static string PBResourceReadBase64Block_ReadBase64FromResource {
            get {
                return ResourceManager.GetString("PBResourceReadBase64Block_ReadBase64FromResource", resourceCulture);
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
        
        public static string PbRunRemoteFunctionBlock_AndPassword {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_AndPassword", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_CallFunction {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_CallFunction", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_CouldNotLoadFunctionTryFetchingTheFunctionsFromRemoteAgain {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_CouldNotLoadFunctionTryFetchingTheFunctionsFromRemoteAgain", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_CouldNotReadFunctionsFromObdenixBoxHttpStatus_0_ {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_CouldNotReadFunctionsFromObdenixBoxHttpStatus_0_", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_InvalidCredentials {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_InvalidCredentials", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_MethodNotFoundPleaseUpdateTheRemoteObdenixBox {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_MethodNotFoundPleaseUpdateTheRemoteObdenixBox", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_NoDeviceSelected {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_NoDeviceSelected", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_OnObdenixBox {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_OnObdenixBox", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_RunTheSelectedRemoteFunctionToolTip {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_RunTheSelectedRemoteFunctionToolTip", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_Select {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_Select", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_TheBlockLacksTheDevice {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_TheBlockLacksTheDevice", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_TheBlockLacksTheFunction {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_TheBlockLacksTheFunction", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_TheBoxAddressAndCredentialsMustBeGiven {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_TheBoxAddressAndCredentialsMustBeGiven", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_UpdateFunctionsList {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_UpdateFunctionsList", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_WithParameter_0_ {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_WithParameter_0_", resourceCulture);
            }
        }
        
        public static string PbRunRemoteFunctionBlock_WithUsername {
            get {
                return ResourceManager.GetString("PbRunRemoteFunctionBlock_WithUsername", resourceCulture);
            }
        }
        
        public static string PBSendScreenControlGroupEmailBlock_Content {
            get {
                return ResourceManager.GetString("PBSendScreenControlGroupEmailBlock_Content", resourceCulture);
            }
        }
        
        public static string PBSendScreenControlGroupEmailBlock_SendScreenshotOf {
            get {
                return ResourceManager.GetString("PBSendScreenControlGroupEmailBlock_SendScreenshotOf", resourceCulture);
            }
        }
        
        public static string PBSendScreenControlGroupEmailBlock_ToReceiver {
            get {
                return ResourceManager.GetString("PBSendScreenControlGroupEmailBlock_ToReceiver", resourceCulture);
            }
        }
        
        public static string PBSendScreenControlGroupEmailBlock_Via {
            get {
                return ResourceManager.GetString("PBSendScreenControlGroupEmailBlock_Via", resourceCulture);
            }
        }
        
        public static string PBSetRuntimeHubGroupKeyBlock_SetGroupKey {
            get {
                return ResourceManager.GetString("PBSetRuntimeHubGroupKeyBlock_SetGroupKey", resourceCulture);
            }
        }
        
        public static string PBSetRuntimeHubGroupKeyBlock_ToolTip {
            get {
                return ResourceManager.GetString("PBSetRuntimeHubGroupKeyBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string PBSetRuntimeHubUrlBlock_SetHubUrl {
            get {
                return ResourceManager.GetString("PBSetRuntimeHubUrlBlock_SetHubUrl", resourceCulture);
            }
        }
        
        public static string PBSetRuntimeHubUrlBlock_ToolTip {
            get {
                return ResourceManager.GetString("PBSetRuntimeHubUrlBlock_ToolTip", resourceCulture);
            }
        }
        
        public static string PBShowNotificationBlock_Error {
            get {
                return ResourceManager.GetString("PBShowNotificationBlock_Error", resourceCulture);
            }
        }
        
        public static string PBShowNotificationBlock_Ever {
            get {
                return ResourceManager.GetString("PBShowNotificationBlock_Ever", resourceCulture);
            }
        }
        
        public static string PBShowNotificationBlock_For {
            get {
                return ResourceManager.GetString("PBShowNotificationBlock_For", resourceCulture);
            }
        }
        
        public static string PBShowNotificationBlock_Info {
            get {
                return ResourceManager.GetString("PBShowNotificationBlock_Info", resourceCulture);
            }
        }
        
        public static string PBShowNotificationBlock_Seconds {
            get {
                return ResourceManager.GetString("PBShowNotificationBlock_Seconds", resourceCulture);
            }
        }
        
        public static string PBStoreScreenControlGroupInHubBlock_StoreScreenshotOf {
            get {
                return ResourceManager.GetString("PBStoreScreenControlGroupInHubBlock_StoreScreenshotOf", resourceCulture);
            }
        }
        
        public static string PBStoreScreenControlGroupInHubBlock_ToFfolder {
            get {
                return ResourceManager.GetString("PBStoreScreenControlGroupInHubBlock_ToFfolder", resourceCulture);
            }
        }
        
        public static string PBStoreScreenControlGroupInHubBlock_WitheFilename {
            get {
                return ResourceManager.GetString("PBStoreScreenControlGroupInHubBlock_WitheFilename", resourceCulture);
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
        
        public static string ObdenixBoxManageDialog_Synchronize {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialog_Synchronize", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialogViewModel_DoYouWantToInstallVLCPlayerOnBox {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialogViewModel_DoYouWantToInstallVLCPlayerOnBox", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_ {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialogViewModel_ResetStoredVariables {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialogViewModel_ResetStoredVariables", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialogViewModel_UploadVisualization {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialogViewModel_UploadVisualization", resourceCulture);
            }
        }
        
        public static string ObdenixBoxManageDialogViewModel_VLCPlayerVersionCheckError {
            get {
                return ResourceManager.GetString("ObdenixBoxManageDialogViewModel_VLCPlayerVersionCheckError", resourceCulture);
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
    }
}
