namespace Obdenix {

    ///<summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    ///</summary>
    public
    partial class Resources_en_US {

        ///<summary>
        /// Looks up a localized string similar to You must be correctly authenticated (0) - please enter the credentails for this specific data source..
        ///</summary>
        public static string EditFeedDataDialog_YouMustBeCorrectlyAuthenticated_0_PleaseEnterTheCredentailsF {
            get {
                return ResourceManager.GetString("EditFeedDataDialog_YouMustBeCorrectlyAuthenticated_0_PleaseEnterTheCredentailsF" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Date/Time.
        ///</summary>
        public static string EditFormatDialog_Date_Time {
            get {
                return ResourceManager.GetString("EditFormatDialog_Date_Time", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit output format.
        ///</summary>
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

        ///<summary>
        /// Looks up a localized string similar to One input format is empty!.
        ///</summary>
        public static string EditFormatDialog_OneInputFormatIsEmpty_ {
            get {
                return ResourceManager.GetString("EditFormatDialog_OneInputFormatIsEmpty_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Output locale.
        ///</summary>
        public static string EditFormatDialog_OutputLocale {
            get {
                return ResourceManager.GetString("EditFormatDialog_OutputLocale", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Select format on the &quot;Date/Time&quot; tab!.
        ///</summary>
        public static string EditFormatDialog_SelectFormatOnThe_Date_Time_Tab_ {
            get {
                return ResourceManager.GetString("EditFormatDialog_SelectFormatOnThe_Date_Time_Tab_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Select format on the &quot;Number&quot; tab!.
        ///</summary>
        public static string EditFormatDialog_SelectFormatOnThe_Number_Tab_ {
            get {
                return ResourceManager.GetString("EditFormatDialog_SelectFormatOnThe_Number_Tab_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The output format is not valid!.
        ///</summary>
        public static string EditFormatDialog_TheOutputFormatIsNotValid_ {
            get {
                return ResourceManager.GetString("EditFormatDialog_TheOutputFormatIsNotValid_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The output locale is not valid!.
        ///</summary>
        public static string EditFormatDialog_TheOutputLocaleIsNotValid_ {
            get {
                return ResourceManager.GetString("EditFormatDialog_TheOutputLocaleIsNotValid_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Max value.
        ///</summary>
        public static string EditFunctionScriptNumberConstraint_MaxValue {
            get {
                return ResourceManager.GetString("EditFunctionScriptNumberConstraint_MaxValue", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Min value.
        ///</summary>
        public static string EditFunctionScriptNumberConstraint_MinValue {
            get {
                return ResourceManager.GetString("EditFunctionScriptNumberConstraint_MinValue", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Tick size.
        ///</summary>
        public static string EditFunctionScriptNumberConstraint_TickSize {
            get {
                return ResourceManager.GetString("EditFunctionScriptNumberConstraint_TickSize", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to A function with the specified name is already defined!.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_AFunctionWithTheSpecifiedNameIsAlreadyDefined_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_AFunctionWithTheSpecifiedNameIsAlreadyDefined_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Allow untyped.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_AllowUntyped {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_AllowUntyped", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to A shared function can be called from external sources, like the WEB interface, automation, or other scripts..
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_ASharedFunctionCanBeCalledFromExternalSources_LikeTheWebInte {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ASharedFunctionCanBeCalledFromExternalSources_LikeTheWebInte" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Cannot use undefined types for shared functions!.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_CannotUseUndefinedTypesForSharedFunctions_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_CannotUseUndefinedTypesForSharedFunctions_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Constraint parameters to certain values.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_ConstraintParametersToCertainValues {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ConstraintParametersToCertainValues", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Constraints are not availabe for the selected parameter type!.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_ConstraintsAreNotAvailableForTheSelectedParameterType_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ConstraintsAreNotAvailableForTheSelectedParameterType_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Define constraints for the parameters if you want to restrict the input of certain values..
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_DefineConstraintsForTheParametersIfYouWantToRestrictTheInput {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_DefineConstraintsForTheParametersIfYouWantToRestrictTheInput" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit function/script settings.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_EditFunctionScriptSettings {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_EditFunctionScriptSettings", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Function is not available as a building block!.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_FunctionIsNotAvailableAsABuildingBlock_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_FunctionIsNotAvailableAsABuildingBlock_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Function name.
        ///</summary>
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
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_Https_help_obdenix_com_scripting_en_script_types_html" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Parameter name.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_ParameterName {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ParameterName", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Parameter type.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_ParameterType {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ParameterType", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Obdenix Web-Access:.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_ObdenixWebAccess_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ObdenixWebAccess_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Returntype.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_ReturnType {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ReturnType", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Select a paramter in the list above to define constraints for this parameter!.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_SelectAParamterInTheListAboveToDefineConstraintsForThisParam {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_SelectAParamterInTheListAboveToDefineConstraintsForThisParam" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Shared function (call from WEB interface, etc.).
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_SharedFunction {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_SharedFunction", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The datatype of the parameter!.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_TheDataTypeOfTheParameter_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheDataTypeOfTheParameter_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The inserted function name is invalid or is empty!.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_TheInsertedFunctionNameIsInvalidOrIsEmpty_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheInsertedFunctionNameIsInvalidOrIsEmpty_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The name of the function (used to call the function).
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_TheNameOfTheFunction_UsedToCallTheFunction_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheNameOfTheFunction_UsedToCallTheFunction_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The name of the parameter (used to access the parameter inside the function)..
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_TheNameOfTheParameter_UsedToAccessTheParameterInsideTheFunct {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheNameOfTheParameter_UsedToAccessTheParameterInsideTheFunct" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The parameter name cannot be empty!.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_TheParameterNameCannotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheParameterNameCannotBeEmpty_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to There are still undefined parameters or an undefined returntype used!.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_ThereAreStillUndefinedParametersOrAnUndefinedReturnTypeUsed_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_ThereAreStillUndefinedParametersOrAnUndefinedReturnTypeUsed_" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The specified name is already used for another parameter!.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_TheSpecifiedNameIsAlreadyUsedForAnotherParameter_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheSpecifiedNameIsAlreadyUsedForAnotherParameter_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The type of the value which is returned by the function or script..
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_TheTypeOfTheValueWhichIsReturnedByTheFunction_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_TheTypeOfTheValueWhichIsReturnedByTheFunction_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Untyped functions are not available as a building block and cannot be shared via WEB interface!.
        ///</summary>
        public static string EditFunctionScriptSettingsDialog_UntypedFunctionsAreNotAvailableAsABuildingBlockAndCannotBeSh {
            get {
                return ResourceManager.GetString("EditFunctionScriptSettingsDialog_UntypedFunctionsAreNotAvailableAsABuildingBlockAndCannotBeSh" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to A line of text which will be available in the selection..
        ///</summary>
        public static string EditFunctionScriptStringConstraint_ALineOfTextWhichWillBeAvailableInTheSelection_ {
            get {
                return ResourceManager.GetString("EditFunctionScriptStringConstraint_ALineOfTextWhichWillBeAvailableInTheSelection_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Are you sure you want to delete this constraint?.
        ///</summary>
        public static string EditFunctionScriptStringConstraint_AreYouSureYouWantToDeleteThisConstraint {
            get {
                return ResourceManager.GetString("EditFunctionScriptStringConstraint_AreYouSureYouWantToDeleteThisConstraint", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Contraint text.
        ///</summary>
        public static string EditFunctionScriptStringConstraint_ConstraintText {
            get {
                return ResourceManager.GetString("EditFunctionScriptStringConstraint_ConstraintText", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to No Google spreadsheet connection could be found!.
        ///</summary>
        public static string EditGoogleSpreadsheetConnectionInfo_NoGoogleSpreadsheetConnectionCouldBeFound_ {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetConnectionInfo_NoGoogleSpreadsheetConnectionCouldBeFound_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Add Google Sheet data.
        ///</summary>
        public static string EditGoogleSpreadsheetDataDialog_AddGoogleSheetData {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_AddGoogleSheetData", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to  Authorization status.
        ///</summary>
        public static string EditGoogleSpreadsheetDataDialog_AuthorizationStatus {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_AuthorizationStatus", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit Google Sheet data.
        ///</summary>
        public static string EditGoogleSpreadsheetDataDialog_EditGoogleSheetData {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_EditGoogleSheetData", resourceCulture);
            }
        }

        public static string EditGoogleSpreadsheetDataDialog_Https_help_obdenix_com_data_sources_30_en_google_spreadshe {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_Https_help_obdenix_com_data_sources_30_en_google_spreadshe" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Loading Columns....
        ///</summary>
        public static string EditGoogleSpreadsheetDataDialog_LoadingColumns_ {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_LoadingColumns_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Loading Google Sheets....
        ///</summary>
        public static string EditGoogleSpreadsheetDataDialog_LoadingGoogleSheets_ {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_LoadingGoogleSheets_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to No worksheet selected.
        ///</summary>
        public static string EditGoogleSpreadsheetDataDialog_NoWorksheetSelected {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_NoWorksheetSelected", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Please authorize and select a file!.
        ///</summary>
        public static string EditGoogleSpreadsheetDataDialog_PleaseAuthorizeAndSelectAFile_ {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_PleaseAuthorizeAndSelectAFile_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The following issues are detected:.
        ///</summary>
        public static string EditGoogleSpreadsheetDataDialog_TheFollowingIssuesAreDetected_ {
            get {
                return ResourceManager.GetString("EditGoogleSpreadsheetDataDialog_TheFollowingIssuesAreDetected_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit HTML code.
        ///</summary>
        public static string EditHTMLCodeDialog_EditHTMLCode {
            get {
                return ResourceManager.GetString("EditHTMLCodeDialog_EditHTMLCode", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Please enter HTML code here....
        ///</summary>
        public static string EditHTMLCodeDialog_PleaseEnterHTMLCodeHere {
            get {
                return ResourceManager.GetString("EditHTMLCodeDialog_PleaseEnterHTMLCodeHere", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Add JSON data.
        ///</summary>
        public static string EditJSonDataDialog_AddJSONData {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_AddJSONData", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit JSON data.
        ///</summary>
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

        ///<summary>
        /// Looks up a localized string similar to This JSon string with this JPath is not an array or an object! Please check the raw data above..
        ///</summary>
        public static string EditJSonDataDialog_ThisJSonStringWithThisJPathIsNotAnArrayOrAnObject_PleaseChec {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_ThisJSonStringWithThisJPathIsNotAnArrayOrAnObject_PleaseChec" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Use full path for the column names!.
        ///</summary>
        public static string EditJSonDataDialog_UseFullPathForColumnNames_ {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_UseFullPathForColumnNames_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to You need to define at least one column for the JSon &quot;List&quot; data type!.
        ///</summary>
        public static string EditJSonDataDialog_YouNeedToDefineAtLeastOneColumnForTheJSonListDataType_ {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_YouNeedToDefineAtLeastOneColumnForTheJSonListDataType_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to You need to define a valid element name for the JSON &quot;List&quot; data type!.
        ///</summary>
        public static string EditJSonDataDialog_YouNeedToDefineAValidElementNameForTheJSONListDataType_ {
            get {
                return ResourceManager.GetString("EditJSonDataDialog_YouNeedToDefineAValidElementNameForTheJSONListDataType_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Add first column.
        ///</summary>
        public static string EditListVariableDialog_AddFirstColumn {
            get {
                return ResourceManager.GetString("EditListVariableDialog_AddFirstColumn", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Are you sure you want to delete this column?.
        ///</summary>
        public static string EditListVariableDialog_AreYouSureYouWantToDeleteThisColumn_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_AreYouSureYouWantToDeleteThisColumn_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Column name.
        ///</summary>
        public static string EditListVariableDialog_Column_Name {
            get {
                return ResourceManager.GetString("EditListVariableDialog_Column_Name", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Could not add column!.
        ///</summary>
        public static string EditListVariableDialog_CouldNotAddColumn_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_CouldNotAddColumn_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Warning: Could not paste variables from the clipboard. Error: Unknown.
        ///</summary>
        public static string EditListVariableDialog_CouldNotPasteVariablesFromClipboard_ErrorUnknown_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_CouldNotPasteVariablesFromClipboard_ErrorUnknown_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Do you want to override existing data?.
        ///</summary>
        public static string EditListVariableDialog_DoYouWantToOverrideExistingData_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_DoYouWantToOverrideExistingData_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit column.
        ///</summary>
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

        ///<summary>
        /// Looks up a localized string similar to Makes the list accessible from outside. This can then be accessed via WEB-API (http://box-hostname)..
        ///</summary>
        public static string EditListVariableDialog_MakesTheListAccessibleFromOutside_ThisCanThenBeAccessedViaWe {
            get {
                return ResourceManager.GetString("EditListVariableDialog_MakesTheListAccessibleFromOutside_ThisCanThenBeAccessedViaWe", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to No columns have been added. Do you want to discard the table?.
        ///</summary>
        public static string EditListVariableDialog_NoColumnsHaveBeenAdded_DoYouWantToDiscardTheTable_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_NoColumnsHaveBeenAdded_DoYouWantToDiscardTheTable_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Not all cells can be converted without loosing information. Continue?.
        ///</summary>
        public static string EditListVariableDialog_NotAllCellsCanBeConvertedWithoutLoosingInformation_ContinueC {
            get {
                return ResourceManager.GetString("EditListVariableDialog_NotAllCellsCanBeConvertedWithoutLoosingInformation_ContinueC", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Paste data from Excel.
        ///</summary>
        public static string EditListVariableDialog_PasteDataFromExcel_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_PasteDataFromExcel_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Press &lt;DEL&gt; key to delete a row.
        ///</summary>
        public static string EditListVariableDialog_PressDel_keyToDeleteARow {
            get {
                return ResourceManager.GetString("EditListVariableDialog_PressDel_keyToDeleteARow", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Store data in tables.\nData can be changed dynamically via a script or via Set() operator in overlays..
        ///</summary>
        public static string EditListVariableDialog_StoreDataInTables_DataCanBeChangedDynamicallyViaAScriptOrVia {
            get {
                return ResourceManager.GetString("EditListVariableDialog_StoreDataInTables_DataCanBeChangedDynamicallyViaAScriptOrVia", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to While running on a Obdenix box - if enabled with the checkbox below:.
        ///</summary>
        public static string EditListVariableDialog_WhileRunningOnAObdenixBox_ifEnabledWithTheCheckboxBelow_ {
            get {
                return ResourceManager.GetString("EditListVariableDialog_WhileRunningOnAObdenixBox_ifEnabledWithTheCheckboxBelow_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit LiveTile box.
        ///</summary>
        public static string EditLiveTileBoxDialog_EditLiveTileBox {
            get {
                return ResourceManager.GetString("EditLiveTileBoxDialog_EditLiveTileBox", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to LiveTiles.
        ///</summary>
        public static string EditLiveTileBoxDialog_LiveTiles {
            get {
                return ResourceManager.GetString("EditLiveTileBoxDialog_LiveTiles", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Transition effect.
        ///</summary>
        public static string EditLiveTileBoxDialog_TransitionEffect {
            get {
                return ResourceManager.GetString("EditLiveTileBoxDialog_TransitionEffect", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Do you want to override the current tile?.
        ///</summary>
        public static string EditLiveTileDialog_DoYouWantToOverrideTheCurrentTile_ {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_DoYouWantToOverrideTheCurrentTile_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit LiveTile.
        ///</summary>
        public static string EditLiveTileDialog_EditLiveTile {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_EditLiveTile", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Number centered with description at bottom.
        ///</summary>
        public static string EditLiveTileDialog_NumberCenteredWithDescriptionAtBottom {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_NumberCenteredWithDescriptionAtBottom", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Structure:.
        ///</summary>
        public static string EditLiveTileDialog_Structure {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_Structure", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Temperature.
        ///</summary>
        public static string EditLiveTileDialog_Temperature {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_Temperature", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The tile is too small to create the tile controls!.
        ///</summary>
        public static string EditLiveTileDialog_TheTileIsTooSmallToCreateTheTileControls_ {
            get {
                return ResourceManager.GetString("EditLiveTileDialog_TheTileIsTooSmallToCreateTheTileControls_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Add Lua script.
        ///</summary>
        public static string EditLuaScriptDataDialog_AddLuaScript {
            get {
                return ResourceManager.GetString("EditLuaScriptDataDialog_AddLuaScript", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit lua script.
        ///</summary>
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

        ///<summary>
        /// Looks up a localized string similar to Script for the LUA-Script list datatype is missing!.
        ///</summary>
        public static string EditLuaScriptDataDialog_ScriptForTheLuaScriptListDataTypeIsMissing_ {
            get {
                return ResourceManager.GetString("EditLuaScriptDataDialog_ScriptForTheLuaScriptListDataTypeIsMissing_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Specify column.
        ///</summary>
        public static string EditLuaScriptDataDialog_SpecifyColumn_ {
            get {
                return ResourceManager.GetString("EditLuaScriptDataDialog_SpecifyColumn_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Unable to retrieve data in the correct JSON format! For given script resource not a valid JSON array of arrays is returned. Please check the raw data tab..
        ///</summary>
        public static string EditLuaScriptDataDialog_UnableToRetrieveDataInTheCorrectJSONFormatForGivenScriptReso {
            get {
                return ResourceManager.GetString("EditLuaScriptDataDialog_UnableToRetrieveDataInTheCorrectJSONFormatForGivenScriptReso" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Add Email Data.
        ///</summary>
        public static string EditMailDataDialog_AddEmailData {
            get {
                return ResourceManager.GetString("EditMailDataDialog_AddEmailData", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Content type:.
        ///</summary>
        public static string EditMailDataDialog_ContentType {
            get {
                return ResourceManager.GetString("EditMailDataDialog_ContentType", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Downloads the entire message..
        ///</summary>
        public static string EditMailDataDialog_DownloadsTheEntireMessage_ {
            get {
                return ResourceManager.GetString("EditMailDataDialog_DownloadsTheEntireMessage_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit Email Data.
        ///</summary>
        public static string EditMailDataDialog_EditEmailData {
            get {
                return ResourceManager.GetString("EditMailDataDialog_EditEmailData", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Whole message.
        ///</summary>
        public static string EditMailDataDialog_EntireMessage {
            get {
                return ResourceManager.GetString("EditMailDataDialog_EntireMessage", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Folder.
        ///</summary>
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

        ///<summary>
        /// Looks up a localized string similar to INBOX.
        ///</summary>
        public static string EditMailDataDialog_INBOX {
            get {
                return ResourceManager.GetString("EditMailDataDialog_INBOX", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to No columns were found..
        ///</summary>
        public static string EditMailDataDialog_NoColumnsWereFound {
            get {
                return ResourceManager.GetString("EditMailDataDialog_NoColumnsWereFound", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Querying Mail service....
        ///</summary>
        public static string EditMailDataDialog_QueryingMailService_ {
            get {
                return ResourceManager.GetString("EditMailDataDialog_QueryingMailService_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Server (SMTP):.
        ///</summary>
        public static string EditMailDataDialog_Server_SMTP_ {
            get {
                return ResourceManager.GetString("EditMailDataDialog_Server_SMTP_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Add a password to encrypt the visualisation. Select an empty password to remove password protection.
        ///</summary>
        public static string EditManifestDialog_AddAPasswordToEncryptTheVisualisation_SelectAnEmptyPasswordT {
            get {
                return ResourceManager.GetString("EditManifestDialog_AddAPasswordToEncryptTheVisualisation_SelectAnEmptyPasswordT", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Change Password of Project.
        ///</summary>
        public static string EditManifestDialog_ChangePasswordOfProject {
            get {
                return ResourceManager.GetString("EditManifestDialog_ChangePasswordOfProject", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Clear Time Information.
        ///</summary>
        public static string EditManifestDialog_ClearTimeInformation {
            get {
                return ResourceManager.GetString("EditManifestDialog_ClearTimeInformation", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Confirm the chosen password:.
        ///</summary>
        public static string EditManifestDialog_ConfirmTheChosenPassword_ {
            get {
                return ResourceManager.GetString("EditManifestDialog_ConfirmTheChosenPassword_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit Project.
        ///</summary>
        public static string EditManifestDialog_EditProject {
            get {
                return ResourceManager.GetString("EditManifestDialog_EditProject", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Enter current password to select a new one:.
        ///</summary>
        public static string EditManifestDialog_EnterCurrentPasswordToSelectANewOne_ {
            get {
                return ResourceManager.GetString("EditManifestDialog_EnterCurrentPasswordToSelectANewOne_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Invalid host name!.
        ///</summary>
        public static string EditManifestDialog_InvalidHostName_ {
            get {
                return ResourceManager.GetString("EditManifestDialog_InvalidHostName_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Protect file with a password.
        ///</summary>
        public static string EditManifestDialog_ProtectFileWithPassword {
            get {
                return ResourceManager.GetString("EditManifestDialog_ProtectFileWithPassword", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Specify time server!.
        ///</summary>
        public static string EditManifestDialog_SpecifyTimeServer_ {
            get {
                return ResourceManager.GetString("EditManifestDialog_SpecifyTimeServer_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Time properties will be cleared.
        ///</summary>
        public static string EditManifestDialog_TimePropertiesWillBeCleared {
            get {
                return ResourceManager.GetString("EditManifestDialog_TimePropertiesWillBeCleared", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Define title!.
        ///</summary>
        public static string EditManifestDialogViewModel_DefineTitle_ {
            get {
                return ResourceManager.GetString("EditManifestDialogViewModel_DefineTitle_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Define version!.
        ///</summary>
        public static string EditManifestDialogViewModel_DefineVersion_ {
            get {
                return ResourceManager.GetString("EditManifestDialogViewModel_DefineVersion_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Invalid version!.
        ///</summary>
        public static string EditManifestDialogViewModel_InvalidVersion_ {
            get {
                return ResourceManager.GetString("EditManifestDialogViewModel_InvalidVersion_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Add calendar data.
        ///</summary>
        public static string EditMicrosoftCalendarDataDialog_AddCalendarData {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_AddCalendarData", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Content as HTML.
        ///</summary>
        public static string EditMicrosoftCalendarDataDialog_ContentAsHTML {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_ContentAsHTML", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Date format:.
        ///</summary>
        public static string EditMicrosoftCalendarDataDialog_DateFormat {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_DateFormat", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit CalendarData.
        ///</summary>
        public static string EditMicrosoftCalendarDataDialog_EditCalendarData {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_EditCalendarData", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to From:.
        ///</summary>
        public static string EditMicrosoftCalendarDataDialog_From {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_From", resourceCulture);
            }
        }

        public static string EditMicrosoftCalendarDataDialog_Https_help_obdenix_com_data_sources_24_en_microsoft_calend {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_Https_help_obdenix_com_data_sources_24_en_microsoft_calend" +
                        "", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Invalid date output format!.
        ///</summary>
        public static string EditMicrosoftCalendarDataDialog_InvalidDateOutputFormat_ {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_InvalidDateOutputFormat_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to The time in &quot;To&quot; has to be after the time in &quot;From&quot;!.
        ///</summary>
        public static string EditMicrosoftCalendarDataDialog_TheTimeIn_To_HasToBeAfterTheTimeIn_From_ {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_TheTimeIn_To_HasToBeAfterTheTimeIn_From_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to To:.
        ///</summary>
        public static string EditMicrosoftCalendarDataDialog_To {
            get {
                return ResourceManager.GetString("EditMicrosoftCalendarDataDialog_To", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Byte order:.
        ///</summary>
        public static string EditModbusDataDialog_ByteOrder {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_ByteOrder", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Data format:.
        ///</summary>
        public static string EditModbusDataDialog_DataFormat {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_DataFormat", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Describes in which order the read data points are interpreted..
        ///</summary>
        public static string EditModbusDataDialog_DescribesInWhichOrderTheReadDataPointsAreInterpreted_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_DescribesInWhichOrderTheReadDataPointsAreInterpreted_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Describes the data format in which the values are to be read..
        ///</summary>
        public static string EditModbusDataDialog_DescribesTheDataFormatInWhichTheValuesAreToBeRead_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_DescribesTheDataFormatInWhichTheValuesAreToBeRead_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Edit Modbus data.
        ///</summary>
        public static string EditModbusDataDialog_EditModbusData {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_EditModbusData", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Function code:.
        ///</summary>
        public static string EditModbusDataDialog_FunctionCode {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_FunctionCode", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Hostname or IP address of the Modbus server (master) which holds the data..
        ///</summary>
        public static string EditModbusDataDialog_HostnameOrIPAddressOfTheModbusServer_master_WhichHoldsTheDat {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_HostnameOrIPAddressOfTheModbusServer_master_WhichHoldsTheDat", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Internal error! Could not save byte order!.
        ///</summary>
        public static string EditModbusDataDialog_InternalError_CouldNotSaveByteOrder_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveByteOrder_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Internal error! Could not save port!.
        ///</summary>
        public static string EditModbusDataDialog_InternalError_CouldNotSavePort_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSavePort_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Internal error! Could not save start address!.
        ///</summary>
        public static string EditModbusDataDialog_InternalError_CouldNotSaveStartAddress_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveStartAddress_", resourceCulture);
            }
        }

        ///<summary>
        /// Looks up a localized string similar to Internal error! Could not save the number of datapoints!.
        ///</summary>
        public static string EditModbusDataDialog_InternalError_CouldNotSaveTheNumberOfDatapoints_ {
            get {
                return ResourceManager.GetString("EditModbusDataDialog_InternalError_CouldNotSaveTheNumberOfDatapoints_", resourceCulture);
            }
        }
    }
}
