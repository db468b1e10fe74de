namespace Obdenix {
    public partial class Resources_zh_CN {

        public static string SnippetsCollection_TheNewValueOfOUT0_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfOUT0_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }

        public static string SnippetsCollection_TheNewValueOfOUT1_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfOUT1_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }

        public static string SnippetsCollection_TheNewValueOfOUT2_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfOUT2_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }

        public static string SnippetsCollection_TheNewValueOfOUT3_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfOUT3_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }

        public static string SnippetsCollection_TheNewValueOfText_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfText_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }

        public static string SnippetsCollection_TheValuesOfTheCurrentRow_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheValuesOfTheCurrentRow_", resourceCulture);
            }
        }

        public static string SnippetsCollection_TheVariableListToExport {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheVariableListToExport", resourceCulture);
            }
        }

        public static string SnippetsCollection_ThisDataflow {
            get {
                return ResourceManager.GetString("SnippetsCollection_ThisDataflow", resourceCulture);
            }
        }

        public static string SnippetsCollection_ThisEvent {
            get {
                return ResourceManager.GetString("SnippetsCollection_ThisEvent", resourceCulture);
            }
        }

        public static string SnippetsCollection_TopicOfTheLastMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TopicOfTheLastMessage_", resourceCulture);
            }
        }

        public static string SnippetsCollection_TopicOfTheLastMessage_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_TopicOfTheLastMessage_1", resourceCulture);
            }
        }

        public static string SnippetsCollection_TrimWhitespaces {
            get {
                return ResourceManager.GetString("SnippetsCollection_TrimWhitespaces", resourceCulture);
            }
        }

        public static string SnippetsCollection_TrueIfConnected_FalseOtherwise_CanBeNilIfDataAndNotTheConnec {
            get {
                return ResourceManager.GetString("SnippetsCollection_TrueIfConnected_FalseOtherwise_CanBeNilIfDataAndNotTheConnec", resourceCulture);
            }
        }

        public static string SnippetsCollection_TrueIfTheObdenixEdgeBox {
            get {
                return ResourceManager.GetString("SnippetsCollection_TrueIfTheObdenixEdgeBox", resourceCulture);
            }
        }

        public static string SnippetsCollection_TrueIfTheScriptIsCurrentlyRunning_FalseOtherwise_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TrueIfTheScriptIsCurrentlyRunning_FalseOtherwise_", resourceCulture);
            }
        }

        public static string SnippetsCollection_TypeOfTheLastNotification_OpcUAMessageTypes_DataValue_Event_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TypeOfTheLastNotification_OpcUAMessageTypes_DataValue_Event_", resourceCulture);
            }
        }

        public static string SnippetsCollection_TypeOfVirtualKeyPressedAsString_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TypeOfVirtualKeyPressedAsString_", resourceCulture);
            }
        }

        public static string SnippetsCollection_UnsubscribeFromNode {
            get {
                return ResourceManager.GetString("SnippetsCollection_UnsubscribeFromNode", resourceCulture);
            }
        }

        public static string SnippetsCollection_UnsubscribeFromTopic {
            get {
                return ResourceManager.GetString("SnippetsCollection_UnsubscribeFromTopic", resourceCulture);
            }
        }

        public static string SnippetsCollection_UnsubscribesFromAnOPCUANode_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_UnsubscribesFromAnOPCUANode_", resourceCulture);
            }
        }

        public static string SnippetsCollection_Update_Insert_Delete {
            get {
                return ResourceManager.GetString("SnippetsCollection_Update_Insert_Delete", resourceCulture);
            }
        }

        public static string SnippetsCollection_ValueOfTheLastMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ValueOfTheLastMessage_", resourceCulture);
            }
        }

        public static string SnippetsCollection_Values {
            get {
                return ResourceManager.GetString("SnippetsCollection_Values", resourceCulture);
            }
        }

        public static string SnippetsCollection_VariableLists {
            get {
                return ResourceManager.GetString("SnippetsCollection_VariableLists", resourceCulture);
            }
        }

        public static string SnippetsCollection_VariableListsCSVExport {
            get {
                return ResourceManager.GetString("SnippetsCollection_VariableListsCSVExport", resourceCulture);
            }
        }

        public static string SnippetsCollection_VerticalShake {
            get {
                return ResourceManager.GetString("SnippetsCollection_VerticalShake", resourceCulture);
            }
        }

        public static string SnippetsCollection_Visible_Collapsed {
            get {
                return ResourceManager.GetString("SnippetsCollection_Visible_Collapsed", resourceCulture);
            }
        }

        public static string SnippetsCollection_Voltage {
            get {
                return ResourceManager.GetString("SnippetsCollection_Voltage", resourceCulture);
            }
        }

        public static string SnippetsCollection_WasRefreshed {
            get {
                return ResourceManager.GetString("SnippetsCollection_WasRefreshed", resourceCulture);
            }
        }

        public static string SnippetsCollection_WasValueRefreshed {
            get {
                return ResourceManager.GetString("SnippetsCollection_WasValueRefreshed", resourceCulture);
            }
        }

        public static string SnippetsCollection_While {
            get {
                return ResourceManager.GetString("SnippetsCollection_While", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteASingleBooleanValueToASpecifiedAddressOnTheModbusServer {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteASingleBooleanValueToASpecifiedAddressOnTheModbusServer", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteASingleRegisterValueToASpecifiedAddressOnTheModbusServe {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteASingleRegisterValueToASpecifiedAddressOnTheModbusServe", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteAValueToADatablockVariable_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteAValueToADatablockVariable_", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteAValueToAnInput_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteAValueToAnInput_", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteAValueToAnOutput_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteAValueToAnOutput_", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteAValueToMemory_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteAValueToMemory_", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteMultipleBooleanValuesToTheModbusServer_StartingAtASpeci {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleBooleanValuesToTheModbusServer_StartingAtASpeci", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteMultipleCoils {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleCoils", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteMultipleFloatingPointRegisters {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleFloatingPointRegisters", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteMultipleFloatingPointValuesToRegistersOfTheModbusServer {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleFloatingPointValuesToRegistersOfTheModbusServer", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteMultipleRegisters {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleRegisters", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteMultipleRegisterValuesToTheModbusServer_StartingAtASpec {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleRegisterValuesToTheModbusServer_StartingAtASpec", resourceCulture);
            }
        }

        public static string SnippetsCollection_WritesATextIntoTheLogFile_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WritesATextIntoTheLogFile_", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteTagValueToPlc_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteTagValueToPlc_", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteTheValueToANodeOfTheOPCUAServer_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteTheValueToANodeOfTheOPCUAServer_", resourceCulture);
            }
        }

        public static string SnippetsCollection_WriteToPLC {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteToPLC", resourceCulture);
            }
        }

        public static string SnippetsCollection_ZigzagBounce {
            get {
                return ResourceManager.GetString("SnippetsCollection_ZigzagBounce", resourceCulture);
            }
        }

        public static string SnippetsCollections_CallsFunction {
            get {
                return ResourceManager.GetString("SnippetsCollections_CallsFunction", resourceCulture);
            }
        }

        public static string SpecifyJsonControl_NoJsonDataCouldBeLoaded {
            get {
                return ResourceManager.GetString("SpecifyJsonControl_NoJsonDataCouldBeLoaded", resourceCulture);
            }
        }

        public static string SpecifyXmlControl_NoXmlDataCouldBeLoaded {
            get {
                return ResourceManager.GetString("SpecifyXmlControl_NoXmlDataCouldBeLoaded", resourceCulture);
            }
        }

        public static string SqlModule_WrongNumberOfArgumentsTo_executeStoredProcedure_ {
            get {
                return ResourceManager.GetString("SqlModule_WrongNumberOfArgumentsTo_executeStoredProcedure_", resourceCulture);
            }
        }

        public static string StringChangeCaseBlock_ChangeTo {
            get {
                return ResourceManager.GetString("StringChangeCaseBlock_ChangeTo", resourceCulture);
            }
        }

        public static string StringChangeCaseBlock_LowerCase {
            get {
                return ResourceManager.GetString("StringChangeCaseBlock_LowerCase", resourceCulture);
            }
        }

        public static string StringChangeCaseBlock_UpperCase {
            get {
                return ResourceManager.GetString("StringChangeCaseBlock_UpperCase", resourceCulture);
            }
        }

        public static string StringCharAtBlock_FirstLetter {
            get {
                return ResourceManager.GetString("StringCharAtBlock_FirstLetter", resourceCulture);
            }
        }

        public static string StringCharAtBlock_FromEnd {
            get {
                return ResourceManager.GetString("StringCharAtBlock_FromEnd", resourceCulture);
            }
        }

        public static string StringCharAtBlock_FromStart {
            get {
                return ResourceManager.GetString("StringCharAtBlock_FromStart", resourceCulture);
            }
        }

        public static string StringCharAtBlock_LastLetter {
            get {
                return ResourceManager.GetString("StringCharAtBlock_LastLetter", resourceCulture);
            }
        }

        public static string StringCharAtBlock_RandomLetter {
            get {
                return ResourceManager.GetString("StringCharAtBlock_RandomLetter", resourceCulture);
            }
        }

        public static string StringConvertBlock_QuickAdd_AddSimpleNumberBlock {
            get {
                return ResourceManager.GetString("StringConvertBlock_QuickAdd_AddSimpleNumberBlock", resourceCulture);
            }
        }

        public static string StringIndexOfBlock_First {
            get {
                return ResourceManager.GetString("StringIndexOfBlock_First", resourceCulture);
            }
        }

        public static string StringIndexOfBlock_Last {
            get {
                return ResourceManager.GetString("StringIndexOfBlock_Last", resourceCulture);
            }
        }

        public static string StringStartsOrEndsWithBlock_Ends {
            get {
                return ResourceManager.GetString("StringStartsOrEndsWithBlock_Ends", resourceCulture);
            }
        }

        public static string StringStartsOrEndsWithBlock_Starts {
            get {
                return ResourceManager.GetString("StringStartsOrEndsWithBlock_Starts", resourceCulture);
            }
        }

        public static string StringTrimBlock_BothSides {
            get {
                return ResourceManager.GetString("StringTrimBlock_BothSides", resourceCulture);
            }
        }

        public static string StringTrimBlock_LeftSide {
            get {
                return ResourceManager.GetString("StringTrimBlock_LeftSide", resourceCulture);
            }
        }

        public static string StringTrimBlock_RightSide {
            get {
                return ResourceManager.GetString("StringTrimBlock_RightSide", resourceCulture);
            }
        }

        public static string SyncfusionComponents_CloseCurrentTab {
            get {
                return ResourceManager.GetString("SyncfusionComponents_CloseCurrentTab", resourceCulture);
            }
        }

        public static string SyncfusionComponents_FirstTab {
            get {
                return ResourceManager.GetString("SyncfusionComponents_FirstTab", resourceCulture);
            }
        }

        public static string SyncfusionComponents_GetSomeHelpInOurHelpCenter {
            get {
                return ResourceManager.GetString("SyncfusionComponents_GetSomeHelpInOurHelpCenter", resourceCulture);
            }
        }

        public static string SyncfusionComponents_LastTab {
            get {
                return ResourceManager.GetString("SyncfusionComponents_LastTab", resourceCulture);
            }
        }

        public static string SyncfusionComponents_Maximize {
            get {
                return ResourceManager.GetString("SyncfusionComponents_Maximize", resourceCulture);
            }
        }

        public static string SyncfusionComponents_Minimize {
            get {
                return ResourceManager.GetString("SyncfusionComponents_Minimize", resourceCulture);
            }
        }

        public static string SyncfusionComponents_NextPage {
            get {
                return ResourceManager.GetString("SyncfusionComponents_NextPage", resourceCulture);
            }
        }

        public static string SyncfusionComponents_NextTab {
            get {
                return ResourceManager.GetString("SyncfusionComponents_NextTab", resourceCulture);
            }
        }

        public static string SyncfusionComponents_OpenContextMenu {
            get {
                return ResourceManager.GetString("SyncfusionComponents_OpenContextMenu", resourceCulture);
            }
        }

        public static string SyncfusionComponents_PreviousPage {
            get {
                return ResourceManager.GetString("SyncfusionComponents_PreviousPage", resourceCulture);
            }
        }

        public static string SyncfusionComponents_PreviousTab {
            get {
                return ResourceManager.GetString("SyncfusionComponents_PreviousTab", resourceCulture);
            }
        }

        public static string SyncfusionComponents_Restore {
            get {
                return ResourceManager.GetString("SyncfusionComponents_Restore", resourceCulture);
            }
        }

        public static string SyntaxEditorChangeScriptWarningDialog_DoYouWantToSaveTheScript_ {
            get {
                return ResourceManager.GetString("SyntaxEditorChangeScriptWarningDialog_DoYouWantToSaveTheScript_", resourceCulture);
            }
        }

        public static string SyntaxEditorSearchViewDialog_AllDocuments {
            get {
                return ResourceManager.GetString("SyntaxEditorSearchViewDialog_AllDocuments", resourceCulture);
            }
        }

        public static string SyntaxEditorSearchViewDialog_Occurrence_s_Replaced_ {
            get {
                return ResourceManager.GetString("SyntaxEditorSearchViewDialog_Occurrence_s_Replaced_", resourceCulture);
            }
        }

        public static string SyntaxEditorSearchViewDialog_TheFollowingSpecifiedTextWasNotFound_ {
            get {
                return ResourceManager.GetString("SyntaxEditorSearchViewDialog_TheFollowingSpecifiedTextWasNotFound_", resourceCulture);
            }
        }

        public static string SyntaxEditorSearchViewStyle_FindAll {
            get {
                return ResourceManager.GetString("SyntaxEditorSearchViewStyle_FindAll", resourceCulture);
            }
        }

        public static string TableGrid_AnErrorOccurred_0_ {
            get {
                return ResourceManager.GetString("TableGrid_AnErrorOccurred_0_", resourceCulture);
            }
        }

        public static string TableGrid_ControlType_0_Unknown {
            get {
                return ResourceManager.GetString("TableGrid_ControlType_0_Unknown", resourceCulture);
            }
        }

        public static string TableGrid_ThereIsNoDataAvailable {
            get {
                return ResourceManager.GetString("TableGrid_ThereIsNoDataAvailable", resourceCulture);
            }
        }

        public static string TableGridColumnsModelDialog_Alignment {
            get {
                return ResourceManager.GetString("TableGridColumnsModelDialog_Alignment", resourceCulture);
            }
        }

        public static string TableGridColumnsModelDialog_Caption {
            get {
                return ResourceManager.GetString("TableGridColumnsModelDialog_Caption", resourceCulture);
            }
        }

        public static string TableGridColumnsModelDialog_DataElementName {
            get {
                return ResourceManager.GetString("TableGridColumnsModelDialog_DataElementName", resourceCulture);
            }
        }

        public static string TableGridColumnsModelDialog_Hint_YouCanChangeOrderOfColumnsViaDragAndDrop_ {
            get {
                return ResourceManager.GetString("TableGridColumnsModelDialog_Hint_YouCanChangeOrderOfColumnsViaDragAndDrop_", resourceCulture);
            }
        }

        public static string TableGridColumnsModelDialog_SpecificFont {
            get {
                return ResourceManager.GetString("TableGridColumnsModelDialog_SpecificFont", resourceCulture);
            }
        }

        public static string TableGridColumnsPropertyEditor_DoYouReallyWantToResetTheColumns_ {
            get {
                return ResourceManager.GetString("TableGridColumnsPropertyEditor_DoYouReallyWantToResetTheColumns_", resourceCulture);
            }
        }

        public static string TableGridColumnsPropertyEditor_ResetColumnChanges {
            get {
                return ResourceManager.GetString("TableGridColumnsPropertyEditor_ResetColumnChanges", resourceCulture);
            }
        }

        public static string TableGridInfo_ActiveCellColor {
            get {
                return ResourceManager.GetString("TableGridInfo_ActiveCellColor", resourceCulture);
            }
        }

        public static string TableGridInfo_ActiveRowColor {
            get {
                return ResourceManager.GetString("TableGridInfo_ActiveRowColor", resourceCulture);
            }
        }

        public static string TableGridInfo_BodyBackground {
            get {
                return ResourceManager.GetString("TableGridInfo_BodyBackground", resourceCulture);
            }
        }

        public static string TableGridInfo_BodyFont {
            get {
                return ResourceManager.GetString("TableGridInfo_BodyFont", resourceCulture);
            }
        }

        public static string TableGridInfo_BorderBrushPropertyIsNotValid_ {
            get {
                return ResourceManager.GetString("TableGridInfo_BorderBrushPropertyIsNotValid_", resourceCulture);
            }
        }

        public static string TableGridInfo_BorderSizePropertyMustNotBeNegative_ {
            get {
                return ResourceManager.GetString("TableGridInfo_BorderSizePropertyMustNotBeNegative_", resourceCulture);
            }
        }

        public static string TableGridInfo_HeaderBackground {
            get {
                return ResourceManager.GetString("TableGridInfo_HeaderBackground", resourceCulture);
            }
        }

        public static string TableGridInfo_MaxRows {
            get {
                return ResourceManager.GetString("TableGridInfo_MaxRows", resourceCulture);
            }
        }

        public static string TableGridInfo_ShowBorder {
            get {
                return ResourceManager.GetString("TableGridInfo_ShowBorder", resourceCulture);
            }
        }

        public static string TableGridInfo_ShowHeader {
            get {
                return ResourceManager.GetString("TableGridInfo_ShowHeader", resourceCulture);
            }
        }

        public static string TableGridInfo_ShowHorizontalLines {
            get {
                return ResourceManager.GetString("TableGridInfo_ShowHorizontalLines", resourceCulture);
            }
        }

        public static string TableGridInfo_ShowVerticalLines {
            get {
                return ResourceManager.GetString("TableGridInfo_ShowVerticalLines", resourceCulture);
            }
        }

        public static string TableGridInfo_SourcePropertyMustBeDefinedForTableGrid_ {
            get {
                return ResourceManager.GetString("TableGridInfo_SourcePropertyMustBeDefinedForTableGrid_", resourceCulture);
            }
        }

        public static string TabsView_BoxCheck {
            get {
                return ResourceManager.GetString("TabsView_BoxCheck", resourceCulture);
            }
        }

        public static string TabsView_ThereAreSomeChangesOnTheCurrentTab_DoYouWantToSave_ {
            get {
                return ResourceManager.GetString("TabsView_ThereAreSomeChangesOnTheCurrentTab_DoYouWantToSave_", resourceCulture);
            }
        }

        public static string TabsView_TheSelectedObdenixBoxRunsOnAnOldversionThatIsNoLongerSuppo {
            get {
                return ResourceManager.GetString("TabsView_TheSelectedObdenixBoxRunsOnAnOldversionThatIsNoLongerSuppo", resourceCulture);
            }
        }

        public static string TabsView_You_reNotAuthorisedToAccessThisSection_ForAccessRights_AskYo {
            get {
                return ResourceManager.GetString("TabsView_You_reNotAuthorisedToAccessThisSection_ForAccessRights_AskYo", resourceCulture);
            }
        }

        public static string TaskRunnerProgressDialog_PleaseWaitWhileProcessWillBeCanceled_ {
            get {
                return ResourceManager.GetString("TaskRunnerProgressDialog_PleaseWaitWhileProcessWillBeCanceled_", resourceCulture);
            }
        }

        public static string TaskRunnerResult_RequestGotCanceledOrTimedOut_ {
            get {
                return ResourceManager.GetString("TaskRunnerResult_RequestGotCanceledOrTimedOut_", resourceCulture);
            }
        }

        public static string TaskRunnerResult_RequestHasNotBeenCompleted_ {
            get {
                return ResourceManager.GetString("TaskRunnerResult_RequestHasNotBeenCompleted_", resourceCulture);
            }
        }

        public static string TemplateDesignerPropertyEditor_DoYouReallyWantToDeleteTheTemplate_ {
            get {
                return ResourceManager.GetString("TemplateDesignerPropertyEditor_DoYouReallyWantToDeleteTheTemplate_", resourceCulture);
            }
        }

        public static string TextBoxInfoEditor_DateDE_0 {
            get {
                return ResourceManager.GetString("TextBoxInfoEditor_DateDE_0", resourceCulture);
            }
        }

        public static string TextBoxInfoEditor_DateEN_0 {
            get {
                return ResourceManager.GetString("TextBoxInfoEditor_DateEN_0", resourceCulture);
            }
        }

        public static string TextBoxInfoEditor_Email_0 {
            get {
                return ResourceManager.GetString("TextBoxInfoEditor_Email_0", resourceCulture);
            }
        }

        public static string TextBoxInfoEditor_EndsWithDot_0 {
            get {
                return ResourceManager.GetString("TextBoxInfoEditor_EndsWithDot_0", resourceCulture);
            }
        }

        public static string TextBoxInfoEditor_InternationalPhoneNumber_0 {
            get {
                return ResourceManager.GetString("TextBoxInfoEditor_InternationalPhoneNumber_0", resourceCulture);
            }
        }

        public static string TextBoxInfoEditor_Max6Chars_0 {
            get {
                return ResourceManager.GetString("TextBoxInfoEditor_Max6Chars_0", resourceCulture);
            }
        }

        public static string TextBoxInfoEditor_NoNumbers_0 {
            get {
                return ResourceManager.GetString("TextBoxInfoEditor_NoNumbers_0", resourceCulture);
            }
        }

        public static string TextBoxInfoEditor_StartsWithNumber_0 {
            get {
                return ResourceManager.GetString("TextBoxInfoEditor_StartsWithNumber_0", resourceCulture);
            }
        }

        public static string TextBoxInfoEditor_TextUnderlineText_0 {
            get {
                return ResourceManager.GetString("TextBoxInfoEditor_TextUnderlineText_0", resourceCulture);
            }
        }

        public static string TextBoxInfoEditor_Time_0 {
            get {
                return ResourceManager.GetString("TextBoxInfoEditor_Time_0", resourceCulture);
            }
        }

        public static string TextBoxlnfo_BackgroundInside {
            get {
                return ResourceManager.GetString("TextBoxlnfo_BackgroundInside", resourceCulture);
            }
        }

        public static string TextBoxlnfo_Multiline {
            get {
                return ResourceManager.GetString("TextBoxlnfo_Multiline", resourceCulture);
            }
        }

        public static string TextBoxlnfo_TextsMayOverwriteTheCornersOfTheTextBoxIfTheBackgroundColorI {
            get {
                return ResourceManager.GetString("TextBoxlnfo_TextsMayOverwriteTheCornersOfTheTextBoxIfTheBackgroundColorI", resourceCulture);
            }
        }

        public static string TextBoxMock_BackgroundInside {
            get {
                return ResourceManager.GetString("TextBoxMock_BackgroundInside", resourceCulture);
            }
        }

        public static string TextBoxMock_BackgroundOfTextbox_ {
            get {
                return ResourceManager.GetString("TextBoxMock_BackgroundOfTextbox_", resourceCulture);
            }
        }

        public static string TextBoxMock_IsValid {
            get {
                return ResourceManager.GetString("TextBoxMock_IsValid", resourceCulture);
            }
        }

        public static string TextBoxMock_TextIsValid_ {
            get {
                return ResourceManager.GetString("TextBoxMock_TextIsValid_", resourceCulture);
            }
        }

        public static string TextTickerlnfo_Direction {
            get {
                return ResourceManager.GetString("TextTickerlnfo_Direction", resourceCulture);
            }
        }

        public static string TextTickerlnfo_RatePropertyMustBeGreaterThan0_ {
            get {
                return ResourceManager.GetString("TextTickerlnfo_RatePropertyMustBeGreaterThan0_", resourceCulture);
            }
        }

        public static string TextTickerlnfo_SpecifyText_ {
            get {
                return ResourceManager.GetString("TextTickerlnfo_SpecifyText_", resourceCulture);
            }
        }

        public static string TextTickerlnfo_TickerSpeed {
            get {
                return ResourceManager.GetString("TextTickerlnfo_TickerSpeed", resourceCulture);
            }
        }

        public static string TileInfo_DatasourceIndex {
            get {
                return ResourceManager.GetString("TileInfo_DatasourceIndex", resourceCulture);
            }
        }

        public static string TileView2Info_ColumnGap {
            get {
                return ResourceManager.GetString("TileView2Info_ColumnGap", resourceCulture);
            }
        }

        public static string TileView2Info_RowGap {
            get {
                return ResourceManager.GetString("TileView2Info_RowGap", resourceCulture);
            }
        }

        public static string TimelineGridInfo_CaptionColumnName {
            get {
                return ResourceManager.GetString("TimelineGridInfo_CaptionColumnName", resourceCulture);
            }
        }

        public static string TimelineGridInfo_CaptionFont {
            get {
                return ResourceManager.GetString("TimelineGridInfo_CaptionFont", resourceCulture);
            }
        }

        public static string TimelineGridInfo_ColorColumnName {
            get {
                return ResourceManager.GetString("TimelineGridInfo_ColorColumnName", resourceCulture);
            }
        }

        public static string TimelineGridInfo_DurationColumnName {
            get {
                return ResourceManager.GetString("TimelineGridInfo_DurationColumnName", resourceCulture);
            }
        }

        public static string TimelineGridInfo_Mapping {
            get {
                return ResourceManager.GetString("TimelineGridInfo_Mapping", resourceCulture);
            }
        }

        public static string TimelineGridInfo_SourcePropertyMustBeDefinedForTimelineGrid_ {
            get {
                return ResourceManager.GetString("TimelineGridInfo_SourcePropertyMustBeDefinedForTimelineGrid_", resourceCulture);
            }
        }

        public static string TimelineGridModelDialog_Datavalue {
            get {
                return ResourceManager.GetString("TimelineGridModelDialog_Datavalue", resourceCulture);
            }
        }

        public static string TimelineGridModelDialog_NoSourceIsBoundToThisObject_PleaseChooseASource_ {
            get {
                return ResourceManager.GetString("TimelineGridModelDialog_NoSourceIsBoundToThisObject_PleaseChooseASource_", resourceCulture);
            }
        }

        public static string TimelineGridValueToColorMappingPropertyEditor_PleaseSelectASourceBeforeDefiningAMapping_ {
            get {
                return ResourceManager.GetString("TimelineGridValueToColorMappingPropertyEditor_PleaseSelectASourceBeforeDefiningAMapping_", resourceCulture);
            }
        }

        public static string TimerScriptInfo_TimerInterval_0_MustBeAtLeast100ms_ {
            get {
                return ResourceManager.GetString("TimerScriptInfo_TimerInterval_0_MustBeAtLeast100ms_", resourceCulture);
            }
        }

        public static string TimerScriptInfo_TimerName_0_IsAlreadyDefined_ {
            get {
                return ResourceManager.GetString("TimerScriptInfo_TimerName_0_IsAlreadyDefined_", resourceCulture);
            }
        }

        public static string TimerScriptInfo_TimerNameIsNotValid_ {
            get {
                return ResourceManager.GetString("TimerScriptInfo_TimerNameIsNotValid_", resourceCulture);
            }
        }

        public static string TimerScriptInfo_TimerScript_0_MustBeDefined_ {
            get {
                return ResourceManager.GetString("TimerScriptInfo_TimerScript_0_MustBeDefined_", resourceCulture);
            }
        }

        public static string TimeServerInfo_TimeServerIsNotValid_ {
            get {
                return ResourceManager.GetString("TimeServerInfo_TimeServerIsNotValid_", resourceCulture);
            }
        }

        public static string ToggleSwitchInfo_ActiveColor {
            get {
                return ResourceManager.GetString("ToggleSwitchInfo_ActiveColor", resourceCulture);
            }
        }

        public static string ToggleSwitchInfo_DotColor {
            get {
                return ResourceManager.GetString("ToggleSwitchInfo_DotColor", resourceCulture);
            }
        }

        public static string ToggleSwitchInfo_InacticeColor {
            get {
                return ResourceManager.GetString("ToggleSwitchInfo_InacticeColor", resourceCulture);
            }
        }

        public static string ToggleSwitchInfo_Radius {
            get {
                return ResourceManager.GetString("ToggleSwitchInfo_Radius", resourceCulture);
            }
        }
    }
}
