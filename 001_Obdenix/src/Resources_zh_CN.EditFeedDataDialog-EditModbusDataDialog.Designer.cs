namespace Obdenix {
    public partial class Resources_zh_CN {
        
        public static string EditFeedDataDialog_YouMustBeCorrectlyAuthenticated_0_PleaseEnterTheCredentailsF {
            get {
                return ResourceManager.GetString("EditFeedDataDialog_YouMustBeCorrectlyAuthenticated_0_PleaseEnterTheCredentailsF", resourceCulture);
            }
        }
        
        public static string EditFormatDialog_Date_Time {
            get {
                return ResourceManager.GetString("EditFormatDialog_Date_Time", resourceCulture);
            }
        }
        
        public static string EditFormatDialog_EditFormat {
            get {
                return ResourceManager.GetString("EditFormatDialog_EditFormat", resourceCulture);
            }
        }
        
        public static string EditFormatDialog_Https_help_obdenix_com_misc_en_formating_values_html {
            get {
                return ResourceManager.GetString("EditFormatDialog_Https_help_obdenix_com_misc_en_formating_values_html", resourceCulture);
            }
        }
        
        public static string EditFormatDialog_OneInputFormatIsEmpty_ {
            get {
                return ResourceManager.GetString("EditFormatDialog_OneInputFormatIsEmpty_", resourceCulture);
            }
        }
        
        public static string EditFormatDialog_OutputLocale {
            get {
                return ResourceManager.GetString("EditFormatDialog_OutputLocale", resourceCulture);
            }
        }
        
        public static string EditFormatDialog_SelectFormatOnThe_Date_Time_Tab_ {
            get {
                return ResourceManager.GetString("EditFormatDialog_SelectFormatOnThe_Date_Time_Tab_", resourceCulture);
            }
        }
        
        public static string EditFormatDialog_SelectFormatOnThe_Number_Tab_ {
            get {
                return ResourceManager.GetString("EditFormatDialog_SelectFormatOnThe_Number_Tab_", resourceCulture);
            }
        }
        
        public static string EditFormatDialog_TheOutputFormatIsNotValid_ {
            get {
                return ResourceManager.GetString("EditFormatDialog_TheOutputFormatIsNotValid_", resourceCulture);
            }
        }
        
        public static string EditFormatDialog_TheOutputLocaleIsNotValid_ {
            get {
                return ResourceManager.GetString("EditFormatDialog_TheOutputLocaleIsNotValid_", resourceCulture);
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
        
        public static string EditListVariableDialog_Https_help_obdenix_com_misc_en_API_html {
            get {
                return ResourceManager.GetString("EditListVariableDialog_Https_help_obdenix_com_misc_en_API_html", resourceCulture);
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
        
        public static string EditListVariableDialog_StoreDataInTables_DataCanBeChangedDynamicallyViaAScriptOrVia {
            get {
                return ResourceManager.GetString("EditListVariableDialog_StoreDataInTables_DataCanBeChangedDynamicallyViaAScriptOrVia", resourceCulture);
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
        
        public static string EditManifestDialogViewModel_DefineTitle_ {
            get {
                return ResourceManager.GetString("EditManifestDialogViewModel_DefineTitle_", resourceCulture);
            }
        }
        
        public static string EditManifestDialogViewModel_DefineVersion_ {
            get {
                return ResourceManager.GetString("EditManifestDialogViewModel_DefineVersion_", resourceCulture);
            }
        }
        
        public static string EditManifestDialogViewModel_InvalidVersion_ {
            get {
                return ResourceManager.GetString("EditManifestDialogViewModel_InvalidVersion_", resourceCulture);
            }
        }
        
        public static string EditMicrosoftCalendarDataDialog_AddCalendarData {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_AddCalendarData", resourceCulture);
            }
        }
        
        public static string EditMicrosoftCalendarDataDialog_ContentAsHTML {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_ContentAsHTML", resourceCulture);
            }
        }
        
        public static string EditMicrosoftCalendarDataDialog_DateFormat {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_DateFormat", resourceCulture);
            }
        }
        
        public static string EditMicrosoftCalendarDataDialog_EditCalendarData {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_EditCalendarData", resourceCulture);
            }
        }
        
        public static string EditMicrosoftCalendarDataDialog_From {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_From", resourceCulture);
            }
        }
        
        public static string EditMicrosoftCalendarDataDialog_Https_help_obdenix_com_data_sources_24_en_microsoft_calend {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_Https_help_obdenix_com_data_sources_24_en_microsoft_calend", resourceCulture);
            }
        }
        
        public static string EditMicrosoftCalendarDataDialog_InvalidDateOutputFormat_ {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_InvalidDateOutputFormat_", resourceCulture);
            }
        }
        
        public static string EditMicrosoftCalendarDataDialog_TheTimeIn_To_HasToBeAfterTheTimeIn_From_ {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_TheTimeIn_To_HasToBeAfterTheTimeIn_From_", resourceCulture);
            }
        }
        
        public static string EditMicrosoftCalendarDataDialog_To {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_To", resourceCulture);
            }
        }
        
        public static string EditModbusDataDialog_ByteOrder {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_ByteOrder", resourceCulture);
            }
        }
        
        public static string EditModbusDataDialog_DataFormat {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_DataFormat", resourceCulture);
            }
        }
        
        public static string EditModbusDataDialog_DescribesInWhichOrderTheReadDataPointsAreInterpreted_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_DescribesInWhichOrderTheReadDataPointsAreInterpreted_", resourceCulture);
            }
        }
        
        public static string EditModbusDataDialog_DescribesTheDataFormatInWhichTheValuesAreToBeRead_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_DescribesTheDataFormatInWhichTheValuesAreToBeRead_", resourceCulture);
            }
        }
        
        public static string EditModbusDataDialog_EditModbusData {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_EditModbusData", resourceCulture);
            }
        }
        
        public static string EditModbusDataDialog_FunctionCode {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_FunctionCode", resourceCulture);
            }
        }
        
        public static string EditModbusDataDialog_HostnameOrIPAddressOfTheModbusServer_master_WhichHoldsTheDat {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_HostnameOrIPAddressOfTheModbusServer_master_WhichHoldsTheDat", resourceCulture);
            }
        }
        
        public static string EditModbusDataDialog_InternalError_CouldNotSaveByteOrder_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveByteOrder_", resourceCulture);
            }
        }
        
        public static string EditModbusDataDialog_InternalError_CouldNotSavePort_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSavePort_", resourceCulture);
            }
        }
        
        public static string EditModbusDataDialog_InternalError_CouldNotSaveStartAddress_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveStartAddress_", resourceCulture);
            }
        }
        
        public static string EditModbusDataDialog_InternalError_CouldNotSaveTheNumberOfDatapoints_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveTheNumberOfDatapoints_", resourceCulture);
            }
        }
    }
}
