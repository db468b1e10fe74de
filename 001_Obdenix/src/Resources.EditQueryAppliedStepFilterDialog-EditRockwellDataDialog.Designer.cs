namespace Obdenix {
    public partial class Resources {
        
        public static string EditQueryAppliedStepFilterDialog_OneOrAllConditionsAreNotValid_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterDialog_OneOrAllConditionsAreNotValid_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterDialog_TheScriptMustReturnAValueOfTypeBoolean_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterDialog_TheScriptMustReturnAValueOfTypeBoolean_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterDialog_UseFilter {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterDialog_UseFilter", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterDialog_UseScript {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterDialog_UseScript", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFilterDialog_UsingDatasetColumnSyntaxTip {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFilterDialog_UsingDatasetColumnSyntaxTip", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFormatDateTimeDialog_EditFormatForNumber {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFormatDateTimeDialog_EditFormatForNumber", resourceCulture);
            }
        }

        public static string EditQueryAppliedStepFormatDateTimeDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFormatDateTimeDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFormatDateTimeDialog_InvalidDate_timeFormat_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFormatDateTimeDialog_InvalidDate_timeFormat_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFormatNumberDialog_EditFormatForNumber {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFormatNumberDialog_EditFormatForNumber", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFormatNumberDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFormatNumberDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFormatNumberDialog_InvalidNumberFormat_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFormatNumberDialog_InvalidNumberFormat_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepFormatNumberDialog_InvalidNumberOrTimestampFormat_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepFormatNumberDialog_InvalidNumberOrTimestampFormat_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_AtLeastForOneJoinColumnTheKeyDataTypesAreNotMatching_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_AtLeastForOneJoinColumnTheKeyDataTypesAreNotMatching_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_Https_help_obdenix_com_dataflows_40_en_joining_data_html {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_Https_help_obdenix_com_dataflows_40_en_joining_data_html", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_JoinColumns {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_JoinColumns", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_JoinDataSource {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_JoinDataSource", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_JoinSources {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_JoinSources", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_JoinType {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_JoinType", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_NoListAvailableThatMightBeUsedForTheJoinStep_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_NoListAvailableThatMightBeUsedForTheJoinStep_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_SelectColumnsFromJoinedDatasource {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_SelectColumnsFromJoinedDatasource", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_SelectedJoinListIsNotValid_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_SelectedJoinListIsNotValid_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_SpecifyAMaximumOf5JoinColumns_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_SpecifyAMaximumOf5JoinColumns_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_SpecifyJoinColumn_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_SpecifyJoinColumn_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepJoinDialog_SpecifyJoinList_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepJoinDialog_SpecifyJoinList_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromJsonDialog_NoColumnAvailableThatCanContainJsonValues {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromJsonDialog_NoColumnAvailableThatCanContainJsonValue" +
                        "s", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromJsonDialog_NoColumnSelected {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromJsonDialog_NoColumnSelected", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromJsonDialog_PleaseDefineAValidPath {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromJsonDialog_PleaseDefineAValidPath", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromJsonDialog_PleaseDefineAValidRowIndex {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromJsonDialog_PleaseDefineAValidRowIndex", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromJsonDialog_SelectedCellDoesNotContainValidJson {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromJsonDialog_SelectedCellDoesNotContainValidJson", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromXmlDialog_NoColumnAvailableThatCanContainJsonValues {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromXmlDialog_NoColumnAvailableThatCanContainJsonValues", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromXmlDialog_NoColumnSelected {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromXmlDialog_NoColumnSelected", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromXmlDialog_PleaseDefineAValidPath {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromXmlDialog_PleaseDefineAValidPath", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromXmlDialog_PleaseDefineAValidRowIndex {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromXmlDialog_PleaseDefineAValidRowIndex", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepParseTableFromXmlDialog_SelectedCellDoesNotContainValidXml {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromXmlDialog_SelectedCellDoesNotContainValidXml", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRemoveColumnsDialog_DeselectAll {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRemoveColumnsDialog_DeselectAll", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRemoveDuplicatesDialog_AMaximumOfOneColumnCanBeSelected_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRemoveDuplicatesDialog_AMaximumOfOneColumnCanBeSelected_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnDialog_NewColumnName {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnDialog_NewColumnName", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnDialog_NewColumnNameAlreadyExistsInCurrentList_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnDialog_NewColumnNameAlreadyExistsInCurrentList_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnDialog_NewColumnNameIsInvalid_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnDialog_NewColumnNameIsInvalid_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnDialog_NewColumnNameIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnDialog_NewColumnNameIsMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnDialog_RenameColumn {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnDialog_RenameColumn", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnsDialog_AtLeastOneColumnMustBeRenamed_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_AtLeastOneColumnMustBeRenamed_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnsDialog_AtLeastOneNewColumnNameIsEmpty_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_AtLeastOneNewColumnNameIsEmpty_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnsDialog_AtLeastOneNewColumnNameIsNotValid_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_AtLeastOneNewColumnNameIsNotValid_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnsDialog_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_Https_help_obdenix_com_dataflows_10_en_addin" +
                        "g_deleting_cha", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnsDialog_NewColumnName_0_IsAlreadyDefined {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_NewColumnName_0_IsAlreadyDefined", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnsDialog_NewColumnNames_0_AlreadyDefined {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_NewColumnNames_0_AlreadyDefined", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnsDialog_TheColumnName_0_IsUsedSeveralTimes_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_TheColumnName_0_IsUsedSeveralTimes_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnsDialog_TheColumnNames_0_IsUsedSeveralTimes_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_TheColumnNames_0_IsUsedSeveralTimes_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepReorderColumnsDialog_ChangeColumnOrder {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReorderColumnsDialog_ChangeColumnOrder", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepReorderColumnsDialog_NewColumnList {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReorderColumnsDialog_NewColumnList", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepReorderColumnsDialog_NewColumnListIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReorderColumnsDialog_NewColumnListIsMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepReorderColumnsDialog_OrderColumnsByDragAndDrop {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReorderColumnsDialog_OrderColumnsByDragAndDrop", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepReplaceTextDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReplaceTextDialog_Https_help_obdenix_com_dataflows_20_en_changin" +
                        "g_data_conte", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepReplaceTextDialog_NewTextPart {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReplaceTextDialog_NewTextPart", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepReplaceTextDialog_OldTextPart {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReplaceTextDialog_OldTextPart", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepSortColumnDialog_SortOrder {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnDialog_SortOrder", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepSortColumnsDialog_Columns {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnsDialog_Columns", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepSortColumnsDialog_ColumnSortOrder {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnsDialog_ColumnSortOrder", resourceCulture);
            }
        }

        public static string EditQueryAppliedStepSortColumnsDialog_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnsDialog_Https_help_obdenix_com_dataflows_10_en_adding_d" +
                        "eleting_cha", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepSortColumnsDialog_NoColumnsFound {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnsDialog_NoColumnsFound", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepSortColumnsDialog_OrderColumnsByDragAndDrop {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnsDialog_OrderColumnsByDragAndDrop", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepSortColumnsDialog_SelectColumnsBelowForSorting {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnsDialog_SelectColumnsBelowForSorting", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepSortColumnsDialog_SortColumns {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnsDialog_SortColumns", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepTakeRangeDialog_CountValueIsNotValid_MustStartAt1_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTakeRangeDialog_CountValueIsNotValid_MustStartAt1_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepTakeRangeDialog_IndexValueMustStartAt1_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTakeRangeDialog_IndexValueMustStartAt1_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepTakeRowRangeDialog_AmountOfRows {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTakeRowRangeDialog_AmountOfRows", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepTakeRowRangeDialog_SelectRowsFrom {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTakeRowRangeDialog_SelectRowsFrom", resourceCulture);
            }
        }

        public static string EditQueryAppliedStepTakeRowRangeDialog_StartFromRow {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTakeRowRangeDialog_StartFromRow", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepTimeDifferenceDialog_DefaultValueDescription {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTimeDifferenceDialog_DefaultValueDescription", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepTimeDifferenceDialog_ReferenceColumnDescription {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTimeDifferenceDialog_ReferenceColumnDescription", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUnionDialog_Https_help_obdenix_com_dataflows_70_en_union_joins_html {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_Https_help_obdenix_com_dataflows_70_en_union_joins_h" +
                        "tml", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUnionDialog_NoFittingListAvailable_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_NoFittingListAvailable_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUnionDialog_OtherList {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_OtherList", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUnionDialog_OtherListIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_OtherListIsMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUnionDialog_OtherListIsNotValid_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_OtherListIsNotValid_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUnionDialog_TheColumnsWithTheSameNameAndDataTypeAsTheColumnsOfTheSourceW {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_TheColumnsWithTheSameNameAndDataTypeAsTheColumnsOfTheS" +
                        "ourceW", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUpdateColumnDialog_ColumnUpdateScriptisMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUpdateColumnDialog_ColumnUpdateScriptisMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUpdateColumnDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUpdateColumnDialog_Https_help_obdenix_com_dataflows_20_en_changin" +
                        "g_data_conte", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUpdateColumnDialog_TheScriptMustReturnAValueThatMatchesTheSelectedDataType_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUpdateColumnDialog_TheScriptMustReturnAValueThatMatchesTheSelected" +
                        "DataType_", resourceCulture);
            }
        }
        
        public static string EditQueryDialog__AddSource_StepCannotBeDeleted_ {
            get {
                return ResourceManager.GetString("EditQueryDialog__AddSource_StepCannotBeDeleted_", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_AddFirstStep {
            get {
                return ResourceManager.GetString("EditQueryDialog_AddFirstStep", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_AtLeastOneColumnMustBeReturnedByTheDataflow_ {
            get {
                return ResourceManager.GetString("EditQueryDialog_AtLeastOneColumnMustBeReturnedByTheDataflow_", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_BaseDatasource {
            get {
                return ResourceManager.GetString("EditQueryDialog_BaseDatasource", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_BaseDatasourceTip {
            get {
                return ResourceManager.GetString("EditQueryDialog_BaseDatasourceTip", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_DeletingAStepMayCauseErrorsInFollowingStepsDuringProcessing_ {
            get {
                return ResourceManager.GetString("EditQueryDialog_DeletingAStepMayCauseErrorsInFollowingStepsDuringProcessing_", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_Demo {
            get {
                return ResourceManager.GetString("EditQueryDialog_Demo", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_Description {
            get {
                return ResourceManager.GetString("EditQueryDialog_Description", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_DisableStep {
            get {
                return ResourceManager.GetString("EditQueryDialog_DisableStep", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_DisablingAStepMayCauseErrorsInFollowingStepsDuringProcessing_ {
            get {
                return ResourceManager.GetString("EditQueryDialog_DisablingAStepMayCauseErrorsInFollowingStepsDuringProcessing_", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_EditDataflow {
            get {
                return ResourceManager.GetString("EditQueryDialog_EditDataflow", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_EditParameters {
            get {
                return ResourceManager.GetString("EditQueryDialog_EditParameters", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_EmptyStateMessage {
            get {
                return ResourceManager.GetString("EditQueryDialog_EmptyStateMessage", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_EnableStep {
            get {
                return ResourceManager.GetString("EditQueryDialog_EnableStep", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_EnablingAStepMayCauseErrorsInFollowingStepsDuringProcessing_ {
            get {
                return ResourceManager.GetString("EditQueryDialog_EnablingAStepMayCauseErrorsInFollowingStepsDuringProcessing_", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_ExcludeAllRowsWithThisValue {
            get {
                return ResourceManager.GetString("EditQueryDialog_ExcludeAllRowsWithThisValue", resourceCulture);
            }
        }

        public static string EditQueryDialog_IncludeOnlyRowsWithThisValue {
            get {
                return ResourceManager.GetString("EditQueryDialog_IncludeOnlyRowsWithThisValue", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_MoveDown {
            get {
                return ResourceManager.GetString("EditQueryDialog_MoveDown", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_MoveUp {
            get {
                return ResourceManager.GetString("EditQueryDialog_MoveUp", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_Parameters {
            get {
                return ResourceManager.GetString("EditQueryDialog_Parameters", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_PathNeedsToBeSpecified {
            get {
                return ResourceManager.GetString("EditQueryDialog_PathNeedsToBeSpecified", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_PreviewShowData {
            get {
                return ResourceManager.GetString("EditQueryDialog_PreviewShowData", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_ProcessYourDataByUsingPredefinedSteps_ {
            get {
                return ResourceManager.GetString("EditQueryDialog_ProcessYourDataByUsingPredefinedSteps_", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_Rename {
            get {
                return ResourceManager.GetString("EditQueryDialog_Rename", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_ResultUpToTheCurrentStep {
            get {
                return ResourceManager.GetString("EditQueryDialog_ResultUpToTheCurrentStep", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_SelectDataflowStep {
            get {
                return ResourceManager.GetString("EditQueryDialog_SelectDataflowStep", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_Steps {
            get {
                return ResourceManager.GetString("EditQueryDialog_Steps", resourceCulture);
            }
        }

        public static string EditQueryDialog_TheExecutionOfTheCurrentlySelectedStepOrOneBeforeThatIsFaili {
            get {
                return ResourceManager.GetString("EditQueryDialog_TheExecutionOfTheCurrentlySelectedStepOrOneBeforeThatIsFaili", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_TheScriptsContainReferencedDataSourcesThatAreNotUsed_DoYouWa {
            get {
                return ResourceManager.GetString("EditQueryDialog_TheScriptsContainReferencedDataSourcesThatAreNotUsed_DoYouWa", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_TheScriptsContainReferencedDataSourcesThatShouldBeAddedToThe {
            get {
                return ResourceManager.GetString("EditQueryDialog_TheScriptsContainReferencedDataSourcesThatShouldBeAddedToThe", resourceCulture);
            }
        }
        
        public static string EditQueryDialog_ThisDataflowIsReferencingAnotherDataflowThatDirectlyOrIndire {
            get {
                return ResourceManager.GetString("EditQueryDialog_ThisDataflowIsReferencingAnotherDataflowThatDirectlyOrIndire", resourceCulture);
            }
        }
        
        public static string EditQueryParameterDialog_DefaultTriggerCheckBox_Text {
            get {
                return ResourceManager.GetString("EditQueryParameterDialog_DefaultTriggerCheckBox_Text", resourceCulture);
            }
        }
        
        public static string EditQueryParameterDialog_ParameterHeader_Name {
            get {
                return ResourceManager.GetString("EditQueryParameterDialog_ParameterHeader_Name", resourceCulture);
            }
        }
        
        public static string EditQueryParameterDialog_ParameterHeader_Value {
            get {
                return ResourceManager.GetString("EditQueryParameterDialog_ParameterHeader_Value", resourceCulture);
            }
        }
        
        public static string EditQuerySourcesDialog_AddDataflowStep {
            get {
                return ResourceManager.GetString("EditQuerySourcesDialog_AddDataflowStep", resourceCulture);
            }
        }
        
        public static string EditQuerySourcesDialog_EditSources {
            get {
                return ResourceManager.GetString("EditQuerySourcesDialog_EditSources", resourceCulture);
            }
        }
        
        public static string EditQuerySourcesDialog_TheListDefinesAllDataSourcesUsedByTheDataflow_TheListMustCon {
            get {
                return ResourceManager.GetString("EditQuerySourcesDialog_TheListDefinesAllDataSourcesUsedByTheDataflow_TheListMustCon", resourceCulture);
            }
        }
        
        public static string EditRichTextDialog_Bold {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Bold", resourceCulture);
            }
        }
        
        public static string EditRichTextDialog_Centered {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Centered", resourceCulture);
            }
        }
        
        public static string EditRichTextDialog_Italic {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Italic", resourceCulture);
            }
        }
        
        public static string EditRichTextDialog_Numerate {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Numerate", resourceCulture);
            }
        }
        
        public static string EditRichTextDialog_RichTextEditor {
            get {
                return ResourceManager.GetString("EditRichTextDialog_RichTextEditor", resourceCulture);
            }
        }
        
        public static string EditRichTextDialog_Table {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Table", resourceCulture);
            }
        }
        
        public static string EditRichTextDialog_Underline {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Underline", resourceCulture);
            }
        }
        
        public static string EditRockwellDataDialog_BrowseTagsOnThePLC_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_BrowseTagsOnThePLC_", resourceCulture);
            }
        }
        
        public static string EditRockwellDataDialog_EditRockwellDatasource {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_EditRockwellDatasource", resourceCulture);
            }
        }
        
        public static string EditRockwellDataDialog_FetchingProgramNames_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_FetchingProgramNames_", resourceCulture);
            }
        }
        
        public static string EditRockwellDataDialog_ManuallyAddATag_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_ManuallyAddATag_", resourceCulture);
            }
        }
        
        public static string EditRockwellDataDialog_NoVariablesDefined {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_NoVariablesDefined", resourceCulture);
            }
        }
        
        public static string EditRockwellDataDialog_ProgramName {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_ProgramName", resourceCulture);
            }
        }
        
        public static string EditRockwellDataDialog_SearchForAvailableProgramsOnThePLC_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_SearchForAvailableProgramsOnThePLC_", resourceCulture);
            }
        }
        
        public static string EditRockwellDataDialog_TheDataTypeOfTheTag_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheDataTypeOfTheTag_", resourceCulture);
            }
        }
    }
}
