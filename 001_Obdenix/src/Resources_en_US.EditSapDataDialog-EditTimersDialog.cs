/*
 * Exposes a set of text entries as static, read-only string properties, each of which looks up one
 * named resource through the shared static ResourceManager member, passing the shared static
 * resourceCulture value. No property stores a result. Every read makes a new GetString call with a
 * fixed key, so the text returned always reflects the resource set and culture in effect at the
 * moment of that read. The properties do not depend on one another and need no call order. The
 * only state they share is those two members, so changing resourceCulture changes what every
 * property here returns.
 */
using System.Resources;
using System.Dynamic;
using System.CodeDom.Compiler;

namespace Obdenix
{
    public partial class Resources_en_US
    {
        /// <summary>
        /// The key handed to GetString is a string literal, not nameof, so renaming the property
        /// does not update it. The literal alone decides which resource is read, and it must match
        /// the stored resource name exactly for this entry to be found.
        /// </summary>
        public static string EditSapDataDialog_ExecuteABAPReportWithSimpleSelectionParameters
        {
            get
            {
                // The getter passes on whatever GetString yields, with no fallback text, trimming
                // or null check. Whatever that call returns for an unknown key reaches the caller
                // as is.
                return ResourceManager.GetString("EditSapDataDialog_ExecuteABAPReportWithSimpleSelectionParameters", resourceCulture);
            }
        }

        public static string EditSapDataDialog_ExecuteABAPReportWithVariant
        {
            get
            {
                // resourceCulture is passed on each call rather than left to the lookup's own
                // default. All these properties therefore answer in whatever culture that shared
                // member holds when the property is read. For example, assigning a different
                // culture to it between two reads of this property can give two different strings.
                return ResourceManager.GetString("EditSapDataDialog_ExecuteABAPReportWithVariant", resourceCulture);
            }
        }

        /// <summary>
        /// Like the properties before it, this one uses its own name as the key. Keeping the two in
        /// step is what lets a reader find the resource from the property name alone, but the
        /// lookup itself only ever sees the literal.
        /// </summary>
        public static string EditSapDataDialog_ExecuteCompexMDXWithBWQuery
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteCompexMDXWithBWQuery", resourceCulture);
            }
        }

        public static string EditSapDataDialog_ExecuteSimpleMDXToAccessABWCube
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteSimpleMDXToAccessABWCube", resourceCulture);
            }
        }

        /// <summary>
        /// Even a long, underscore-heavy key like this one is used verbatim. One differing
        /// character in the resource set makes the lookup resolve to a different entry or to none,
        /// so the literal and the stored name must be edited together.
        /// </summary>
        public static string EditSapDataDialog_Https_help_obdenix_com_data_sources_SAP_10_en_sap_html
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_Https_help_obdenix_com_data_sources_SAP_10_en_sap_html", resourceCulture);
            }
        }

        public static string EditSapDataDialog_LoadingSAPData
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_LoadingSAPData", resourceCulture);
            }
        }

        /// <summary>
        /// Each read of this property calls GetString again. A caller that needs the same text many
        /// times, for instance once per item while filling a list, can keep the returned string in
        /// a local to avoid repeating the lookup.
        /// </summary>
        public static string EditSapDataDialog_MessageServer_LogonGroup_SID
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_MessageServer_LogonGroup_SID", resourceCulture);
            }
        }

        public static string EditSapDataDialog_ProvideAppServerAndSystemNumber
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_ProvideAppServerAndSystemNumber", resourceCulture);
            }
        }

        public static string EditSapDataDialog_ProvideMessageServer_LogonGroupAndSID
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_ProvideMessageServer_LogonGroupAndSID", resourceCulture);
            }
        }

        public static string EditSapDataDialog_QueryWithSelectOptions
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_QueryWithSelectOptions", resourceCulture);
            }
        }

        public static string EditSapDataDialog_QueryWithVariant
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_QueryWithVariant", resourceCulture);
            }
        }

        /// <summary>
        /// The EditSapDataDialog_ entries form one block sorted alphabetically by key. That order
        /// has no effect on lookup, so a new entry can be placed anywhere in the class without
        /// changing behavior. Keeping the sort only helps readers find entries.
        /// </summary>
        public static string EditSapDataDialog_SimpleTableAccess
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_SimpleTableAccess", resourceCulture);
            }
        }

        public static string EditSapDataDialog_SimpleTableAccessWithColumnSelection
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_SimpleTableAccessWithColumnSelection", resourceCulture);
            }
        }

        public static string EditSapDataDialog_SimpleTableAccessWithWHEREClause
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_SimpleTableAccessWithWHEREClause", resourceCulture);
            }
        }

        /// <summary>
        /// The trailing underscore is part of the key literal. The lookup compares the whole
        /// string, so dropping or adding it here without the same change in the resource set breaks
        /// the match.
        /// </summary>
        public static string EditSapDataDialog_TableAccessWithManyColumns_MoreInfoOnHelp_obdenix_com_
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_TableAccessWithManyColumns_MoreInfoOnHelp_obdenix_com_", resourceCulture);
            }
        }

        public static string EditSapDataDialog_TheConnectionInformationForThisDataSourceCouldNotBeLoaded_
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_TheConnectionInformationForThisDataSourceCouldNotBeLoaded_", resourceCulture);
            }
        }

        public static string EditSapDataDialog_ToUseTheDirectRFC_ProvideAnXQLStatement_
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_ToUseTheDirectRFC_ProvideAnXQLStatement_", resourceCulture);
            }
        }

        /// <summary>
        /// Only a string is returned, and the getter takes no arguments. If the stored text is to
        /// be combined with other values, the combining is done by the code that reads this
        /// property, not here.
        /// </summary>
        public static string EditSapDataDialog_UnknownAccessType_0_
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_UnknownAccessType_0_", resourceCulture);
            }
        }

        public static string EditSapDataDialog_XQLStatement
        {
            get
            {
                return ResourceManager.GetString("EditSapDataDialog_XQLStatement", resourceCulture);
            }
        }

        /// <summary>
        /// EditScreenSizeDialog_ and EditScreenSizeDialogViewModel_ are separate key families. Each
        /// getter uses its own full key, so two properties with similar names never share an entry
        /// unless their literals are made equal.
        /// </summary>
        public static string EditScreenSizeDialog_EditScreenResolution
        {
            get
            {
                return ResourceManager.GetString("EditScreenSizeDialog_EditScreenResolution", resourceCulture);
            }
        }

        /// <summary>
        /// However long the message behind this entry is, the property and its key are fixed
        /// identifiers. The full text comes back only from the resource set, and editing that text
        /// needs no change to this code.
        /// </summary>
        public static string EditScreenSizeDialog_IMPORTANT_IfYouChangeTheCurrentScreenSizeToASmallerSizeThanM
        {
            get
            {
                return ResourceManager.GetString("EditScreenSizeDialog_IMPORTANT_IfYouChangeTheCurrentScreenSizeToASmallerSizeThanM", resourceCulture);
            }
        }

        /// <summary>
        /// Like every property here, this one has only a get accessor, so callers cannot replace
        /// the text at run time through it. Different text requires a different resource value or a
        /// different resourceCulture.
        /// </summary>
        public static string EditScreenSizeDialogViewModel_HeightIsMissing_
        {
            get
            {
                return ResourceManager.GetString("EditScreenSizeDialogViewModel_HeightIsMissing_", resourceCulture);
            }
        }

        public static string EditScreenSizeDialogViewModel_HeightMustBeValidValue_greaterThanOrEqual_0_
        {
            get
            {
                return ResourceManager.GetString("EditScreenSizeDialogViewModel_HeightMustBeValidValue_greaterThanOrEqual_0_", resourceCulture);
            }
        }

        public static string EditScreenSizeDialogViewModel_WidthIsMissing_
        {
            get
            {
                return ResourceManager.GetString("EditScreenSizeDialogViewModel_WidthIsMissing_", resourceCulture);
            }
        }

        public static string EditScreenSizeDialogViewModel_WidthMustBeValidValue_greaterThanOrEqual_0_
        {
            get
            {
                return ResourceManager.GetString("EditScreenSizeDialogViewModel_WidthMustBeValidValue_greaterThanOrEqual_0_", resourceCulture);
            }
        }

        /// <summary>
        /// This starts the EditScriptDataUserControl_ block, the largest group in the class with
        /// twenty-six entries. Each follows the same pattern as every other property: one fixed key
        /// per property and one lookup per read.
        /// </summary>
        public static string EditScriptDataUserControl_AddBreakpoint
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_AddBreakpoint", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_CheckBlocks
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_CheckBlocks", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_CommentOutSelectedLines_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_CommentOutSelectedLines_", resourceCulture);
            }
        }

        /// <summary>
        /// For as long as resourceCulture and the resource set stay unchanged, repeated reads
        /// return equal text. Nothing else can vary the result, since the property takes no input.
        /// </summary>
        public static string EditScriptDataUserControl_DoYouReallyWantToDeleteThe_0_Script_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_DoYouReallyWantToDeleteThe_0_Script_", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_DoYouReallyWantToSwitchToBlockMode_AllYourCodeWillBeDeleted_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_DoYouReallyWantToSwitchToBlockMode_AllYourCodeWillBeDeleted_", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_DoYouReallyWantToSwitchToScriptMode_YouWillNotBeAbleToSwitch
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_DoYouReallyWantToSwitchToScriptMode_YouWillNotBeAbleToSwitch", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_ErrorList
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_ErrorList", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_ExecuteOnlyIfDataChanged
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_ExecuteOnlyIfDataChanged", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_ExecuteThisScriptOnlyIfDataChangedAndNotForEveryReloadOfTheD
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_ExecuteThisScriptOnlyIfDataChangedAndNotForEveryReloadOfTheD", resourceCulture);
            }
        }

        /// <summary>
        /// No numeric rule is applied here. This property only supplies text, and any check of an
        /// interval against a limit is made by whatever code decides to show this string.
        /// </summary>
        public static string EditScriptDataUserControl_IntervalIsNotValidAndMustBeAtLeast100ms_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_IntervalIsNotValidAndMustBeAtLeast100ms_", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_JumpToNextBreakpoint
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_JumpToNextBreakpoint", resourceCulture);
            }
        }

        /// <summary>
        /// Several neighboring entries differ only in the middle of their keys (Mock type, Model
        /// instance, Mock handler, Mock instance). Each getter's literal selects exactly one of
        /// them, so copying a getter to make a new entry requires editing both the property name
        /// and the literal.
        /// </summary>
        public static string EditScriptDataUserControl_NoControlMockTypeDefinedForEvent_0_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_NoControlMockTypeDefinedForEvent_0_", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_NoControlModelInstanceDefinedForEvent_0_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_NoControlModelInstanceDefinedForEvent_0_", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_NoMockHandlerInstanceAvailableForEvent_0_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_NoMockHandlerInstanceAvailableForEvent_0_", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_NoMockInstanceCreatedForEvent_0_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_NoMockInstanceCreatedForEvent_0_", resourceCulture);
            }
        }

        /// <summary>
        /// The key contains an underscore between two words, as many keys here do. The getter does
        /// not interpret it, and the whole literal is matched as one name.
        /// </summary>
        public static string EditScriptDataUserControl_Save_Close
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_Save_Close", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_ScriptDataModelIsNotSupportedForValidation_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_ScriptDataModelIsNotSupportedForValidation_", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_Search
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_Search", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_StartDebuggingScriptWithPreview
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_StartDebuggingScriptWithPreview", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_StepIntoFunctionCall
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_StepIntoFunctionCall", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_StepOverFunctionCall
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_StepOverFunctionCall", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_StopDebuggingScript
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_StopDebuggingScript", resourceCulture);
            }
        }

        /// <summary>
        /// Reading this property has no side effect beyond the lookup. Calling it merely to test
        /// whether an entry exists is possible, but the getter itself offers no separate existence
        /// check.
        /// </summary>
        public static string EditScriptDataUserControl_TheBlocksAreAllValid_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_TheBlocksAreAllValid_", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_ThereAreNoSettingsForThisTypeOfScript_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_ThereAreNoSettingsForThisTypeOfScript_", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_TheScriptIsNotValid_0_Message_1_2_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_TheScriptIsNotValid_0_Message_1_2_", resourceCulture);
            }
        }

        public static string EditScriptDataUserControl_UncommentTheSelectedLines_
        {
            get
            {
                return ResourceManager.GetString("EditScriptDataUserControl_UncommentTheSelectedLines_", resourceCulture);
            }
        }

        /// <summary>
        /// The EditSfChart…Dialog blocks (custom colors, series, strip lines, threshold values,
        /// trend lines) are also sorted by key. Each dialog's entries therefore sit together while
        /// the class keeps one alphabetical order.
        /// </summary>
        public static string EditSfChartCustomColorsDialog_DefineCustomColors
        {
            get
            {
                return ResourceManager.GetString("EditSfChartCustomColorsDialog_DefineCustomColors", resourceCulture);
            }
        }

        public static string EditSfChartCustomColorsDialog_EditColors
        {
            get
            {
                return ResourceManager.GetString("EditSfChartCustomColorsDialog_EditColors", resourceCulture);
            }
        }

        public static string EditSfChartSeriesDialog_AddFirstSeries
        {
            get
            {
                return ResourceManager.GetString("EditSfChartSeriesDialog_AddFirstSeries", resourceCulture);
            }
        }

        public static string EditSfChartSeriesDialog_AddSeries
        {
            get
            {
                return ResourceManager.GetString("EditSfChartSeriesDialog_AddSeries", resourceCulture);
            }
        }

        public static string EditSfChartSeriesDialog_CreateDifferentDiagramsAsSeries_WithSeveralSeries_SomeDiagra
        {
            get
            {
                return ResourceManager.GetString("EditSfChartSeriesDialog_CreateDifferentDiagramsAsSeries_WithSeveralSeries_SomeDiagra", resourceCulture);
            }
        }

        public static string EditSfChartSeriesDialog_EditChartSeries
        {
            get
            {
                return ResourceManager.GetString("EditSfChartSeriesDialog_EditChartSeries", resourceCulture);
            }
        }

        /// <summary>
        /// This entry and the strip-line one below it are separate keys with separate getters.
        /// Showing either depends only on which property the caller reads, not on any state kept in
        /// this class.
        /// </summary>
        public static string EditSfChartSeriesDialog_FirstAddAtLeastOneSeriesToTheList_
        {
            get
            {
                return ResourceManager.GetString("EditSfChartSeriesDialog_FirstAddAtLeastOneSeriesToTheList_", resourceCulture);
            }
        }

        public static string EditSfChartStripLinesDialog_AddChartStripline
        {
            get
            {
                return ResourceManager.GetString("EditSfChartStripLinesDialog_AddChartStripline", resourceCulture);
            }
        }

        public static string EditSfChartStripLinesDialog_EditChartStriplines
        {
            get
            {
                return ResourceManager.GetString("EditSfChartStripLinesDialog_EditChartStriplines", resourceCulture);
            }
        }

        public static string EditSfChartStripLinesDialog_PleaseFirstAddAtLeastOneStriplineToTheList_
        {
            get
            {
                return ResourceManager.GetString("EditSfChartStripLinesDialog_PleaseFirstAddAtLeastOneStriplineToTheList_", resourceCulture);
            }
        }

        public static string EditSfChartThresholdValuesDialog_EditThresholdValues
        {
            get
            {
                return ResourceManager.GetString("EditSfChartThresholdValuesDialog_EditThresholdValues", resourceCulture);
            }
        }

        public static string EditSfChartThresholdValuesDialog_MaximumValue
        {
            get
            {
                return ResourceManager.GetString("EditSfChartThresholdValuesDialog_MaximumValue", resourceCulture);
            }
        }

        public static string EditSfChartThresholdValuesDialog_ThresholdValues
        {
            get
            {
                return ResourceManager.GetString("EditSfChartThresholdValuesDialog_ThresholdValues", resourceCulture);
            }
        }

        public static string EditSfChartTrendLinesDialog_AddTrendline
        {
            get
            {
                return ResourceManager.GetString("EditSfChartTrendLinesDialog_AddTrendline", resourceCulture);
            }
        }

        public static string EditSfChartTrendLinesDialog_EditChartTrendlines
        {
            get
            {
                return ResourceManager.GetString("EditSfChartTrendLinesDialog_EditChartTrendlines", resourceCulture);
            }
        }

        /// <summary>
        /// The EditSharepointListDataDialog_ block follows the same one-key, one-lookup pattern.
        /// Its getters share no state beyond ResourceManager and resourceCulture, so reading them
        /// in any order gives the same texts.
        /// </summary>
        public static string EditSharepointListDataDialog_AddSharepointListData
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_AddSharepointListData", resourceCulture);
            }
        }

        public static string EditSharepointListDataDialog_Couldn_tEstablishConnectionToSharepoint_PleaseCheckYourEnter
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_Couldn_tEstablishConnectionToSharepoint_PleaseCheckYourEnter", resourceCulture);
            }
        }

        public static string EditSharepointListDataDialog_E_Mail
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_E_Mail", resourceCulture);
            }
        }

        public static string EditSharepointListDataDialog_EditSharepointList
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_EditSharepointList", resourceCulture);
            }
        }

        public static string EditSharepointListDataDialog_Https_help_obdenix_com_data_sources_en_sharepointlist_html
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_Https_help_obdenix_com_data_sources_en_sharepointlist_html", resourceCulture);
            }
        }

        public static string EditSharepointListDataDialog_LoadingSharepointListData_
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_LoadingSharepointListData_", resourceCulture);
            }
        }

        public static string EditSharepointListDataDialog_PleaseEnterALinkToYourSharepointSite_
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_PleaseEnterALinkToYourSharepointSite_", resourceCulture);
            }
        }

        public static string EditSharepointListDataDialog_PleaseEnterTheEmailAddressOfYourSharepointAccount_
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_PleaseEnterTheEmailAddressOfYourSharepointAccount_", resourceCulture);
            }
        }

        public static string EditSharepointListDataDialog_PleaseEnterTheNameOfYourSharepointList_
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_PleaseEnterTheNameOfYourSharepointList_", resourceCulture);
            }
        }

        /// <summary>
        /// Only a label or message text is fetched here. No account value is read, stored or
        /// checked by this property.
        /// </summary>
        public static string EditSharepointListDataDialog_PleaseEnterThePasswordOfYourSharepointAccount_
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_PleaseEnterThePasswordOfYourSharepointAccount_", resourceCulture);
            }
        }

        public static string EditSharepointListDataDialog_SharepointInstallation
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_SharepointInstallation", resourceCulture);
            }
        }

        public static string EditSharepointListDataDialog_SharepointSite_Collection_
        {
            get
            {
                return ResourceManager.GetString("EditSharepointListDataDialog_SharepointSite_Collection_", resourceCulture);
            }
        }

        /// <summary>
        /// The EditSingleVariableDialog_ block has sixteen entries. As elsewhere, none of them
        /// caches its text, so a culture change takes effect on the very next read of any of them.
        /// </summary>
        public static string EditSingleVariableDialog_Https_help_obdenix_com_scripting_en_variables_html
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_Https_help_obdenix_com_scripting_en_variables_html", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_HubMQTTTopic
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_HubMQTTTopic", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_NotAccessible
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_NotAccessible", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_Properties
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_Properties", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_ReadOnly
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_ReadOnly", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_ReadWrite
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_ReadWrite", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_SaveChanges
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_SaveChanges", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_SetValueOnUpload
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_SetValueOnUpload", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_ShareWithObdenixHub
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_ShareWithObdenixHub", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_TheObdenixAPIProvidesThePossibilityToReadAndWriteTheVariab
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_TheObdenixAPIProvidesThePossibilityToReadAndWriteTheVariab", resourceCulture);
            }
        }

        /// <summary>
        /// Despite the wording of its name, this property performs no type check. It returns text
        /// for callers to show once their own check has failed.
        /// </summary>
        public static string EditSingleVariableDialog_TheValueForTheScalarObjectIsNotOfTypeDouble_
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_TheValueForTheScalarObjectIsNotOfTypeDouble_", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_UnknownDataTypeFound_0_
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_UnknownDataTypeFound_0_", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_UseTheObdenixHubToExchangeTheVariableValueBetweenSystemsAn
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_UseTheObdenixHubToExchangeTheVariableValueBetweenSystemsAn", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_Variable
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_Variable", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_YouNeedToDefineAValueForTheHubMqttTopic
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_YouNeedToDefineAValueForTheHubMqttTopic", resourceCulture);
            }
        }

        public static string EditSingleVariableDialog_YouNeedToDefineAValueForTheScalarDataType_
        {
            get
            {
                return ResourceManager.GetString("EditSingleVariableDialog_YouNeedToDefineAValueForTheScalarDataType_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_InvalidReloadIntervalValueForTheSlackListDataType_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_InvalidReloadIntervalValueForTheSlackListDataType_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_InvalidTokenForTheSlackDataSource_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_InvalidTokenForTheSlackDataSource_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_InvalidValueForMax_RetrievableRowsInTheSlackListDataType_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_InvalidValueForMax_RetrievableRowsInTheSlackListDataType_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_NoChannelsCouldBeFound_TheTokenMayBeInvalid_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_NoChannelsCouldBeFound_TheTokenMayBeInvalid_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_NoDataReceived_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_NoDataReceived_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_ProvideAWebHookUrlOrDisableTheWebHookCommunication_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_ProvideAWebHookUrlOrDisableTheWebHookCommunication_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_TheExistingColumnsWillBeOverwritten_AreYouSure_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_TheExistingColumnsWillBeOverwritten_AreYouSure_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_TheObjectNameIsAlreadyDefined_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_TheObjectNameIsAlreadyDefined_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_TheProvidedTokenIsInvalid_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_TheProvidedTokenIsInvalid_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_ThereIsNoChannelSelected_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_ThereIsNoChannelSelected_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_TokenForWorkspaceAccessIsMissing_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_TokenForWorkspaceAccessIsMissing_", resourceCulture);
            }
        }

        public static string EditSlackDataDialog_TokenToAccessTheSlackInterfaceIsMissing_
        {
            get
            {
                return ResourceManager.GetString("EditSlackDataDialog_TokenToAccessTheSlackInterfaceIsMissing_", resourceCulture);
            }
        }

        /// <summary>
        /// EditSqlServerConnectionInfo_ sorts before EditSqlServerNativeDataDialog_ because
        /// "Connection" precedes "Native" alphabetically. This single entry therefore sits just
        /// ahead of that block.
        /// </summary>
        public static string EditSqlServerConnectionInfo_NoSQLServerConnectionCouldBeFound_
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerConnectionInfo_NoSQLServerConnectionCouldBeFound_", resourceCulture);
            }
        }

        public static string EditSqlServerNativeDataDialog_AddSQLServerData
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_AddSQLServerData", resourceCulture);
            }
        }

        public static string EditSqlServerNativeDataDialog_CheckingConnection_
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_CheckingConnection_", resourceCulture);
            }
        }

        public static string EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_", resourceCulture);
            }
        }

        public static string EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_HostNotReachable_
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_HostNotReachable_", resourceCulture);
            }
        }

        public static string EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_TheCredentialsAreInvalid_
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_TheCredentialsAreInvalid_", resourceCulture);
            }
        }

        public static string EditSqlServerNativeDataDialog_ConnectionOK
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_ConnectionOK", resourceCulture);
            }
        }

        public static string EditSqlServerNativeDataDialog_EditSQLServerData
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_EditSQLServerData", resourceCulture);
            }
        }

        public static string EditSqlServerNativeDataDialog_Host
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_Host", resourceCulture);
            }
        }

        public static string EditSqlServerNativeDataDialog_Https_help_obdenix_com_data_sources_12_5_en_ms_sql_server_
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_Https_help_obdenix_com_data_sources_12_5_en_ms_sql_server_", resourceCulture);
            }
        }

        /// <summary>
        /// The key is a fixed literal regardless of where the package later runs. This property
        /// returns only text and makes no check of the host value itself.
        /// </summary>
        public static string EditSqlServerNativeDataDialog_LocalhostWillNotBeAvailableOnceYouRunYourObdenixPackageInR
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_LocalhostWillNotBeAvailableOnceYouRunYourObdenixPackageInR", resourceCulture);
            }
        }

        public static string EditSqlServerNativeDataDialog_PleaseProvideAnInitialCatalogName_
        {
            get
            {
                return ResourceManager.GetString("EditSqlServerNativeDataDialog_PleaseProvideAnInitialCatalogName_", resourceCulture);
            }
        }

        /// <summary>
        /// The EditTemplateDialog_ entries follow the same pattern. A getter's result depends on
        /// its key, ResourceManager and resourceCulture, and on nothing else in the class.
        /// </summary>
        public static string EditTemplateDialog_DoYouWantToOverrideTheCurrentlyDefinedTemplateWithTheNewTemp
        {
            get
            {
                return ResourceManager.GetString("EditTemplateDialog_DoYouWantToOverrideTheCurrentlyDefinedTemplateWithTheNewTemp", resourceCulture);
            }
        }

        public static string EditTemplateDialog_EditTemplate
        {
            get
            {
                return ResourceManager.GetString("EditTemplateDialog_EditTemplate", resourceCulture);
            }
        }

        public static string EditTemplateDialog_Temprature
        {
            get
            {
                return ResourceManager.GetString("EditTemplateDialog_Temprature", resourceCulture);
            }
        }

        public static string EditTemplateDialog_TheTemplateSizeIsTooSmallToCreateThePredefinedTemplate
        {
            get
            {
                return ResourceManager.GetString("EditTemplateDialog_TheTemplateSizeIsTooSmallToCreateThePredefinedTemplate", resourceCulture);
            }
        }

        /// <summary>
        /// The EditTimeDataDialog_ unit labels are sorted by key, so they appear in the order Days,
        /// Hours, Minutes, Months, Seconds, Years rather than by size. A caller that lists them by
        /// size must order them itself.
        /// </summary>
        public static string EditTimeDataDialog_AddOrSubtractTime
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_AddOrSubtractTime", resourceCulture);
            }
        }

        public static string EditTimeDataDialog_AddTimeData
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_AddTimeData", resourceCulture);
            }
        }

        public static string EditTimeDataDialog_Days
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_Days", resourceCulture);
            }
        }

        public static string EditTimeDataDialog_EditTimeData
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_EditTimeData", resourceCulture);
            }
        }

        public static string EditTimeDataDialog_FormatIsNotValid_
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_FormatIsNotValid_", resourceCulture);
            }
        }

        public static string EditTimeDataDialog_Hours
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_Hours", resourceCulture);
            }
        }

        public static string EditTimeDataDialog_Https_help_obdenix_com_data_sources_02_en_date_and_time_ht
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_Https_help_obdenix_com_data_sources_02_en_date_and_time_ht", resourceCulture);
            }
        }

        public static string EditTimeDataDialog_Minutes
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_Minutes", resourceCulture);
            }
        }

        public static string EditTimeDataDialog_Months
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_Months", resourceCulture);
            }
        }

        public static string EditTimeDataDialog_Seconds
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_Seconds", resourceCulture);
            }
        }

        public static string EditTimeDataDialog_SpecifyFormat
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_SpecifyFormat", resourceCulture);
            }
        }

        /// <summary>
        /// No arithmetic happens here. The sign rule this text describes is applied, if at all, by
        /// the code that reads the label, and this getter only returns the stored text.
        /// </summary>
        public static string EditTimeDataDialog_UseNegativeValuesToSubstractTime_
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_UseNegativeValuesToSubstractTime_", resourceCulture);
            }
        }

        public static string EditTimeDataDialog_Years
        {
            get
            {
                return ResourceManager.GetString("EditTimeDataDialog_Years", resourceCulture);
            }
        }

        /// <summary>
        /// EditTimerScriptScheduleSettingsDialog_ keys come before EditTimersDialog_ keys because,
        /// after the shared prefix "EditTimer", an uppercase S precedes a lowercase s in ordinal
        /// order.
        /// </summary>
        public static string EditTimerScriptScheduleSettingsDialog_PleaseAddAtLeastOneReloadTime_
        {
            get
            {
                return ResourceManager.GetString("EditTimerScriptScheduleSettingsDialog_PleaseAddAtLeastOneReloadTime_", resourceCulture);
            }
        }

        public static string EditTimerScriptScheduleSettingsDialog_PleaseSelectAtLeastOneWeekday_
        {
            get
            {
                return ResourceManager.GetString("EditTimerScriptScheduleSettingsDialog_PleaseSelectAtLeastOneWeekday_", resourceCulture);
            }
        }

        public static string EditTimersDialog_EditTimers
        {
            get
            {
                return ResourceManager.GetString("EditTimersDialog_EditTimers", resourceCulture);
            }
        }

        /// <summary>
        /// This is the last property of the class. A new entry added after it should keep the same
        /// shape, a literal key equal to the property name passed together with resourceCulture, so
        /// that it follows the same culture switch as every other entry.
        /// </summary>
        public static string EditTimersDialog_Timers
        {
            get
            {
                return ResourceManager.GetString("EditTimersDialog_Timers", resourceCulture);
            }
        }
    }
}
