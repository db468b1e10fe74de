namespace Obdenix {
    public partial class Resources {
        
        public static string EditFormatDialog_TimeSpanInputSeconds {
            get {
                return ResourceManager.GetString("EditFormatDialog_TimeSpanInputSeconds", resourceCulture);
            }
        }
        
        public static string EditFormatDialog_TimeSpanOutputFormat {
            get {
                return ResourceManager.GetString("EditFormatDialog_TimeSpanOutputFormat", resourceCulture);
            }
        }
        
        public static string EditFormatDialog_UnableToConvertCustomFormatToNew {
            get {
                return ResourceManager.GetString("EditFormatDialog_UnableToConvertCustomFormatToNew", resourceCulture);
            }
        }
        
        public static string EditFormatForNumber_DescriptionInfo {
            get {
                return ResourceManager.GetString("EditFormatForNumber_DescriptionInfo", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptNumberConstraint_MaxValue {
            get {
                return ResourceManager.GetString("EditFunctionScriptNumberConstraint_MaxValue", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptNumberConstraint_MinValue {
            get {
                return ResourceManager.GetString("EditFunctionScriptNumberConstraint_MinValue", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptNumberConstraint_TickSize {
            get {
                return ResourceManager.GetString("EditFunctionScriptNumberConstraint_TickSize", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_AddNewParameter {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_AddNewParameter", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_AFunctionWithTheSpecifiedNameIsAlreadyDefined_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_AFunctionWithTheSpecifiedNameIsAlreadyDefined_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_AllowUntyped {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_AllowUntyped", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_ApiCall {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ApiCall", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_ASharedFunctionCanBeCalledFromExternalSources_LikeTheWebInte {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ASharedFunctionCanBeCalledFromExternalSources_LikeTheWebInte", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_CannotUseUndefinedTypesForSharedFunctions_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_CannotUseUndefinedTypesForSharedFunctions_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_Constraint {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_Constraint", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_ConstraintParametersToCertainValues {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ConstraintParametersToCertainValues", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_ConstraintsAreNotAvailableForTheSelectedParameterType_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ConstraintsAreNotAvailableForTheSelectedParameterType_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_DefineConstraintsForTheParametersIfYouWantToRestrictTheInput {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_DefineConstraintsForTheParametersIfYouWantToRestrictTheInput", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_Description {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_Description", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_DescriptionToolTip {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_DescriptionToolTip", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_EditFunctionScriptSettings {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_EditFunctionScriptSettings", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_FunctionIsNotAvailableAsABuildingBlock_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_FunctionIsNotAvailableAsABuildingBlock_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_FunctionName {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_FunctionName", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_FunctionNameDescription {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_FunctionNameDescription", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_Https_help_obdenix_com_misc_en_web_html {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_Https_help_obdenix_com_misc_en_web_html", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_Https_help_obdenix_com_scripting_en_script_types_html {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_Https_help_obdenix_com_scripting_en_script_types_html", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_ParameterName {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ParameterName", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_ParameterNameDescription {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ParameterNameDescription", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_ParameterNameToolTip {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ParameterNameToolTip", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_Parameters {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_Parameters", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_ParameterType {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ParameterType", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_ObdenixWebAccess_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ObdenixWebAccess_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_ReturnType {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ReturnType", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_SelectAParamterInTheListAboveToDefineConstraintsForThisParam {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_SelectAParamterInTheListAboveToDefineConstraintsForThisParam", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_Settings {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_Settings", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_SharedFunction {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_SharedFunction", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_TheDataTypeOfTheParameter_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheDataTypeOfTheParameter_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_TheInsertedFunctionNameIsInvalidOrIsEmpty_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheInsertedFunctionNameIsInvalidOrIsEmpty_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_TheInsertedFunctionNameIsReserved_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheInsertedFunctionNameIsReserved_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_TheNameOfTheFunction_UsedToCallTheFunction_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheNameOfTheFunction_UsedToCallTheFunction_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_TheNameOfTheParameter_UsedToAccessTheParameterInsideTheFunct {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheNameOfTheParameter_UsedToAccessTheParameterInsideTheFunct", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_TheParameterNameCannotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheParameterNameCannotBeEmpty_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_ThereAreStillUndefinedParametersOrAnUndefinedReturnTypeUsed_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ThereAreStillUndefinedParametersOrAnUndefinedReturnTypeUsed_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_TheSpecifiedNameIsAlreadyUsedForAnotherParameter_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheSpecifiedNameIsAlreadyUsedForAnotherParameter_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_TheTypeOfTheValueWhichIsReturnedByTheFunction_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheTypeOfTheValueWhichIsReturnedByTheFunction_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_UntypedFunctionsAreNotAvailableAsABuildingBlockAndCannotBeSh {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_UntypedFunctionsAreNotAvailableAsABuildingBlockAndCannotBeSh", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptSettingsDialog_UseInChatBot {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_UseInChatBot", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptStringConstraint_ALineOfTextWhichWillBeAvailableInTheSelection_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptStringConstraint_ALineOfTextWhichWillBeAvailableInTheSelection_", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptStringConstraint_AreYouSureYouWantToDeleteThisConstraint {
            get {
                return ResourceManager.GetString("EditFunctionScriptStringConstraint_AreYouSureYouWantToDeleteThisConstraint", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptStringConstraint_ConstraintText {
            get {
                return ResourceManager.GetString("EditFunctionScriptStringConstraint_ConstraintText", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptValidationParametersDialog_Heading {
            get {
                return ResourceManager.GetString("EditFunctionScriptValidationParametersDialog_Heading", resourceCulture);
            }
        }
        
        public static string EditFunctionScriptValidationParametersDialog_Title {
            get {
                return ResourceManager.GetString("EditFunctionScriptValidationParametersDialog_Title", resourceCulture);
            }
        }
        
        public static string EditGoogleDriveResourceDialog_EditGoogleDriveResource {
            get {
                return ResourceManager.GetString("EditGoogleDriveResourceDialog_EditGoogleDriveResource", resourceCulture);
            }
        }
        
        public static string EditGoogleSpreadsheetConnectionInfo_NoGoogleSpreadsheetConnectionCouldBeFound_ {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetConnectionInfo_NoGoogleSpreadsheetConnectionCouldBeFound_", resourceCulture);
            }
        }
        
        public static string EditGoogleSpreadsheetDataDialog_AddGoogleSheetData {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_AddGoogleSheetData", resourceCulture);
            }
        }
        
        public static string EditGoogleSpreadsheetDataDialog_AuthorizationStatus {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_AuthorizationStatus", resourceCulture);
            }
        }
        
        public static string EditGoogleSpreadsheetDataDialog_EditGoogleSheetData {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_EditGoogleSheetData", resourceCulture);
            }
        }
        
        public static string EditGoogleSpreadsheetDataDialog_Https_help_obdenix_com_data_sources_30_en_google_spreadshe {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_Https_help_obdenix_com_data_sources_30_en_google_spreadshe", resourceCulture);
            }
        }
        
        public static string EditGoogleSpreadsheetDataDialog_LoadingColumns_ {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_LoadingColumns_", resourceCulture);
            }
        }
        
        public static string EditGoogleSpreadsheetDataDialog_LoadingGoogleSheets_ {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_LoadingGoogleSheets_", resourceCulture);
            }
        }
        
        public static string EditGoogleSpreadsheetDataDialog_NoWorksheetSelected {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_NoWorksheetSelected", resourceCulture);
            }
        }
        
        public static string EditGoogleSpreadsheetDataDialog_PleaseAuthorizeAndSelectAFile_ {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_PleaseAuthorizeAndSelectAFile_", resourceCulture);
            }
        }
        
        public static string EditGoogleSpreadsheetDataDialog_TheFollowingIssuesAreDetected_ {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_TheFollowingIssuesAreDetected_", resourceCulture);
            }
        }
        
        public static string EditHTMLCodeDialog_EditHTMLCode {
            get {
                return ResourceManager.GetString("EditHTMLCodeDialog_EditHTMLCode", resourceCulture);
            }
        }
        
        public static string EditHTMLCodeDialog_PleaseEnterHTMLCodeHere {
            get {
                return ResourceManager.GetString("EditHTMLCodeDialog_PleaseEnterHTMLCodeHere", resourceCulture);
            }
        }
        
        public static string EditJSonDataDialog_AddJSONData {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_AddJSONData", resourceCulture);
            }
        }
        
        public static string EditJSonDataDialog_EditJSONData {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_EditJSONData", resourceCulture);
            }
        }
        
        public static string EditJSonDataDialog_Https_help_obdenix_com_data_sources_06_en_json_html {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_Https_help_obdenix_com_data_sources_06_en_json_html", resourceCulture);
            }
        }
        
        public static string EditJSonDataDialog_ThisJSonStringWithThisJPathIsNotAnArrayOrAnObject_PleaseChec {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_ThisJSonStringWithThisJPathIsNotAnArrayOrAnObject_PleaseChec", resourceCulture);
            }
        }
        
        public static string EditJSonDataDialog_UseFullPathForColumnNames_ {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_UseFullPathForColumnNames_", resourceCulture);
            }
        }
        
        public static string EditJSonDataDialog_YouNeedToDefineAtLeastOneColumnForTheJSonListDataType_ {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_YouNeedToDefineAtLeastOneColumnForTheJSonListDataType_", resourceCulture);
            }
        }
        
        public static string EditJSonDataDialog_YouNeedToDefineAValidElementNameForTheJSONListDataType_ {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_YouNeedToDefineAValidElementNameForTheJSONListDataType_", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_AddFirstColumn {
            get {
                return ResourceManager.GetString("EditListVariableDialog_AddFirstColumn", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_AreYouSureYouWantToDeleteThisColumn_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_AreYouSureYouWantToDeleteThisColumn_", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_Column_Name {
            get {
                return ResourceManager.GetString("EditListVariableDialog_Column_Name", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_CouldNotAddColumn_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_CouldNotAddColumn_", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_CouldNotPasteVariablesFromClipboard_ErrorUnknown_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_CouldNotPasteVariablesFromClipboard_ErrorUnknown_", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_DoYouWantToOverrideExistingData_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_DoYouWantToOverrideExistingData_", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_EditColumn {
            get {
                return ResourceManager.GetString("EditListVariableDialog_EditColumn", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_EditTableColumns {
            get {
                return ResourceManager.GetString("EditListVariableDialog_EditTableColumns", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_Https_help_obdenix_com_misc_en_API_html {
            get {
                return ResourceManager.GetString("EditListVariableDialog_Https_help_obdenix_com_misc_en_API_html", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_InsertTable {
            get {
                return ResourceManager.GetString("EditListVariableDialog_InsertTable", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_MakesTheListAccessibleFromOutside_ThisCanThenBeAccessedViaWe {
            get {
                return ResourceManager.GetString("EditListVariableDialog_MakesTheListAccessibleFromOutside_ThisCanThenBeAccessedViaWe", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_NoColumnsHaveBeenAdded_DoYouWantToDiscardTheTable_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_NoColumnsHaveBeenAdded_DoYouWantToDiscardTheTable_", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_NotAllCellsCanBeConvertedWithoutLoosingInformation_ContinueC {
            get {
                return ResourceManager.GetString("EditListVariableDialog_NotAllCellsCanBeConvertedWithoutLoosingInformation_ContinueC", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_PasteAndReplaceRows_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_PasteAndReplaceRows_", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_PasteAndReplaceTable_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_PasteAndReplaceTable_", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_PasteDataFromExcel_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_PasteDataFromExcel_", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_PressDel_keyToDeleteARow {
            get {
                return ResourceManager.GetString("EditListVariableDialog_PressDel_keyToDeleteARow", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_PressDelToRemoveARow_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_PressDelToRemoveARow_", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_SaveChanges {
            get {
                return ResourceManager.GetString("EditListVariableDialog_SaveChanges", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_StoreDataInTables_DataCanBeChangedDynamicallyViaAScriptOrVia {
            get {
                return ResourceManager.GetString("EditListVariableDialog_StoreDataInTables_DataCanBeChangedDynamicallyViaAScriptOrVia", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_TableColumnHeader_ColumnName {
            get {
                return ResourceManager.GetString("EditListVariableDialog_TableColumnHeader_ColumnName", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_TableColumnHeader_Constraints {
            get {
                return ResourceManager.GetString("EditListVariableDialog_TableColumnHeader_Constraints", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_TableColumnHeader_DataType {
            get {
                return ResourceManager.GetString("EditListVariableDialog_TableColumnHeader_DataType", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_TableColumnHeader_DefaultValue {
            get {
                return ResourceManager.GetString("EditListVariableDialog_TableColumnHeader_DefaultValue", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_ThisListDoesNotContainAnyRows_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_ThisListDoesNotContainAnyRows_", resourceCulture);
            }
        }
        
        public static string EditListVariableDialog_WhileRunningOnAObdenixBox_ifEnabledWithTheCheckboxBelow_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_WhileRunningOnAObdenixBox_ifEnabledWithTheCheckboxBelow_", resourceCulture);
            }
        }
        
        public static string EditLiveTileBoxDialog_EditLiveTileBox {
            get {
                return ResourceManager.GetString("EditLiveTileBoxDialog_EditLiveTileBox", resourceCulture);
            }
        }
        
        public static string EditLiveTileBoxDialog_LiveTiles {
            get {
                return ResourceManager.GetString("EditLiveTileBoxDialog_LiveTiles", resourceCulture);
            }
        }
        
        public static string EditLiveTileBoxDialog_TransitionEffect {
            get {
                return ResourceManager.GetString("EditLiveTileBoxDialog_TransitionEffect", resourceCulture);
            }
        }
        
        public static string EditLiveTileDialog_DoYouWantToOverrideTheCurrentTile_ {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_DoYouWantToOverrideTheCurrentTile_", resourceCulture);
            }
        }
        
        public static string EditLiveTileDialog_EditLiveTile {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_EditLiveTile", resourceCulture);
            }
        }
        
        public static string EditLiveTileDialog_NumberCenteredWithDescriptionAtBottom {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_NumberCenteredWithDescriptionAtBottom", resourceCulture);
            }
        }
        
        public static string EditLiveTileDialog_Structure {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_Structure", resourceCulture);
            }
        }
        
        public static string EditLiveTileDialog_Temperature {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_Temperature", resourceCulture);
            }
        }
        
        public static string EditLiveTileDialog_TheTileIsTooSmallToCreateTheTileControls_ {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_TheTileIsTooSmallToCreateTheTileControls_", resourceCulture);
            }
        }
        
        public static string EditLuaScriptDataDialog_AddLuaScript {
            get {
                return ResourceManager.GetString("EditLuaScriptDataDialog_AddLuaScript", resourceCulture);
            }
        }
        
        public static string EditLuaScriptDataDialog_EditLuaScript {
            get {
                return ResourceManager.GetString("EditLuaScriptDataDialog_EditLuaScript", resourceCulture);
            }
        }
        
        public static string EditLuaScriptDataDialog_Https_help_obdenix_com_data_sources_03_en_lua_script_table {
            get {
                return ResourceManager.GetString("EditLuaScriptDataDialog_Https_help_obdenix_com_data_sources_03_en_lua_script_table", resourceCulture);
            }
        }
        
        public static string EditLuaScriptDataDialog_ScriptForTheLuaScriptListDataTypeIsMissing_ {
            get {
                return ResourceManager.GetString("EditLuaScriptDataDialog_ScriptForTheLuaScriptListDataTypeIsMissing_", resourceCulture);
            }
        }
        
        public static string EditLuaScriptDataDialog_SpecifyColumn_ {
            get {
                return ResourceManager.GetString("EditLuaScriptDataDialog_SpecifyColumn_", resourceCulture);
            }
        }
        
        public static string EditLuaScriptDataDialog_UnableToRetrieveDataInTheCorrectJSONFormatForGivenScriptReso {
            get {
                return ResourceManager.GetString("EditLuaScriptDataDialog_UnableToRetrieveDataInTheCorrectJSONFormatForGivenScriptReso", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_AddEmailData {
            get {
                return ResourceManager.GetString("EditMailDataDialog_AddEmailData", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_ContentType {
            get {
                return ResourceManager.GetString("EditMailDataDialog_ContentType", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_DownloadsTheEntireMessage_ {
            get {
                return ResourceManager.GetString("EditMailDataDialog_DownloadsTheEntireMessage_", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_EditEmailData {
            get {
                return ResourceManager.GetString("EditMailDataDialog_EditEmailData", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_EntireMessage {
            get {
                return ResourceManager.GetString("EditMailDataDialog_EntireMessage", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_Folder {
            get {
                return ResourceManager.GetString("EditMailDataDialog_Folder", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_Https_help_obdenix_com_data_sources_en_mail_html {
            get {
                return ResourceManager.GetString("EditMailDataDialog_Https_help_obdenix_com_data_sources_en_mail_html", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_INBOX {
            get {
                return ResourceManager.GetString("EditMailDataDialog_INBOX", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_InvalidImapPort {
            get {
                return ResourceManager.GetString("EditMailDataDialog_InvalidImapPort", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_InvalidImapServer {
            get {
                return ResourceManager.GetString("EditMailDataDialog_InvalidImapServer", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_InvalidSmtpPort {
            get {
                return ResourceManager.GetString("EditMailDataDialog_InvalidSmtpPort", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_InvalidSmtpServer {
            get {
                return ResourceManager.GetString("EditMailDataDialog_InvalidSmtpServer", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_NoColumnsWereFound {
            get {
                return ResourceManager.GetString("EditMailDataDialog_NoColumnsWereFound", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_QueryingMailService_ {
            get {
                return ResourceManager.GetString("EditMailDataDialog_QueryingMailService_", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_SecureSocketOption {
            get {
                return ResourceManager.GetString("EditMailDataDialog_SecureSocketOption", resourceCulture);
            }
        }
        
        public static string EditMailDataDialog_Server_SMTP_ {
            get {
                return ResourceManager.GetString("EditMailDataDialog_Server_SMTP_", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_AddAPasswordToEncryptTheVisualisation_SelectAnEmptyPasswordT {
            get {
                return ResourceManager.GetString("EditManifestDialog_AddAPasswordToEncryptTheVisualisation_SelectAnEmptyPasswordT", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_ChangePasswordOfProject {
            get {
                return ResourceManager.GetString("EditManifestDialog_ChangePasswordOfProject", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_ClearTimeInformation {
            get {
                return ResourceManager.GetString("EditManifestDialog_ClearTimeInformation", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_ConfirmTheChosenPassword_ {
            get {
                return ResourceManager.GetString("EditManifestDialog_ConfirmTheChosenPassword_", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_EditProject {
            get {
                return ResourceManager.GetString("EditManifestDialog_EditProject", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_EnterCurrentPasswordToSelectANewOne_ {
            get {
                return ResourceManager.GetString("EditManifestDialog_EnterCurrentPasswordToSelectANewOne_", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_FileProtection {
            get {
                return ResourceManager.GetString("EditManifestDialog_FileProtection", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_InvalidHostName_ {
            get {
                return ResourceManager.GetString("EditManifestDialog_InvalidHostName_", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_ProtectFileWithPassword {
            get {
                return ResourceManager.GetString("EditManifestDialog_ProtectFileWithPassword", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_SpecifyTimeServer_ {
            get {
                return ResourceManager.GetString("EditManifestDialog_SpecifyTimeServer_", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_TimePropertiesWillBeCleared {
            get {
                return ResourceManager.GetString("EditManifestDialog_TimePropertiesWillBeCleared", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_ViewerMode {
            get {
                return ResourceManager.GetString("EditManifestDialog_ViewerMode", resourceCulture);
            }
        }
        
        public static string EditManifestDialog_ViewerModeMulti {
            get {
                return ResourceManager.GetString("EditManifestDialog_ViewerModeMulti", resourceCulture);
            }
        }
    }
}
