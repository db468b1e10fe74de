namespace Obdenix {
    using System;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder daraus zu entfernen, bearbeiten Sie die .ResX-Datei und führen dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    public partial class Resources_en_US {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The column to be used as desired value is missing in at least one dataset ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepParseTableFromXmlDialog_NoColumnSelected {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromXmlDialog_NoColumnSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please define a valid row index ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepParseTableFromXmlDialog_PleaseDefineAValidRowIndex {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromXmlDialog_PleaseDefineAValidRowIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Selected cell does not contain valid XML ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepParseTableFromXmlDialog_SelectedCellDoesNotContainValidXml {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepParseTableFromXmlDialog_SelectedCellDoesNotContainValidXml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Deselect all ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepRemoveColumnsDialog_DeselectAll {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRemoveColumnsDialog_DeselectAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die A maximum of one column can be selected! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepRemoveDuplicatesDialog_AMaximumOfOneColumnCanBeSelected_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRemoveDuplicatesDialog_AMaximumOfOneColumnCanBeSelected_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die New Column Name ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepRenameColumnDialog_NewColumnName {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnDialog_NewColumnName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The new column name already exists in the current list! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepRenameColumnDialog_NewColumnNameAlreadyExistsInCurrentList_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnDialog_NewColumnNameAlreadyExistsInCurrentList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The new column name is invalid! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepRenameColumnDialog_NewColumnNameIsInvalid_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnDialog_NewColumnNameIsInvalid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The new column name is missing! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepRenameColumnDialog_NewColumnNameIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnDialog_NewColumnNameIsMissing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rename Column ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepRenameColumnDialog_RenameColumn {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnDialog_RenameColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At least one column must be renamed! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepRenameColumnsDialog_AtLeastOneColumnMustBeRenamed_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_AtLeastOneColumnMustBeRenamed_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At least one new column name is empty! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepRenameColumnsDialog_AtLeastOneNewColumnNameIsEmpty_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_AtLeastOneNewColumnNameIsEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At least one new column name is not valid! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepRenameColumnsDialog_AtLeastOneNewColumnNameIsNotValid_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_AtLeastOneNewColumnNameIsNotValid_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepRenameColumnsDialog_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The column name &apos;{0}&apos; is used several times! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepRenameColumnsDialog_TheColumnName_0_IsUsedSeveralTimes_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepRenameColumnsDialog_TheColumnName_0_IsUsedSeveralTimes_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die New column list ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepReorderColumnsDialog_NewColumnList {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReorderColumnsDialog_NewColumnList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The new column list is missing! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepReorderColumnsDialog_NewColumnListIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReorderColumnsDialog_NewColumnListIsMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepReplaceTextDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReplaceTextDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die New text part ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepReplaceTextDialog_NewTextPart {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReplaceTextDialog_NewTextPart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Old text part ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepReplaceTextDialog_OldTextPart {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepReplaceTextDialog_OldTextPart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sort Order ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepSortColumnDialog_SortOrder {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnDialog_SortOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Column sort order ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepSortColumnsDialog_ColumnSortOrder {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnsDialog_ColumnSortOrder", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepSortColumnsDialog_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnsDialog_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sort columns ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepSortColumnsDialog_SortColumns {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepSortColumnsDialog_SortColumns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Last ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepTakeLastDialog_Last {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTakeLastDialog_Last", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The &apos;Last&apos; value is not valid! Must be greater or equal to 1! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepTakeLastDialog_LastValueIsNotValid_MustStartAt1_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTakeLastDialog_LastValueIsNotValid_MustStartAt1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The &apos;Count&apos; value is not valid! Must be greater than 0! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepTakeRangeDialog_CountValueIsNotValid_MustStartAt1_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTakeRangeDialog_CountValueIsNotValid_MustStartAt1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The &apos;Index&apos; value is not valid! Must be greater or equal to 0! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepTakeRangeDialog_IndexValueMustStartAt1_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTakeRangeDialog_IndexValueMustStartAt1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The first row of the dataflow result is the row 0! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepTakeTopDialog_TopRowMustStartAt1_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepTakeTopDialog_TopRowMustStartAt1_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUnionDialog_Https_help_obdenix_com_dataflows_70_en_union_joins_html {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_Https_help_obdenix_com_dataflows_70_en_union_joins_html", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die There is no other List that can be unionized! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepUnionDialog_NoFittingListAvailable_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_NoFittingListAvailable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Other List ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepUnionDialog_OtherList {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_OtherList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The &apos;Other List&apos; is missing! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepUnionDialog_OtherListIsMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_OtherListIsMissing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The &apos;Other List&apos; is not valid! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepUnionDialog_OtherListIsNotValid_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_OtherListIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The columns with the same name and data type as the columns of the source will be merged and the other columns will be transferred to the union. ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepUnionDialog_TheColumnsWithTheSameNameAndDataTypeAsTheColumnsOfTheSourceW {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUnionDialog_TheColumnsWithTheSameNameAndDataTypeAsTheColumnsOfTheSourceW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The &apos;Expression&apos; for the update is missing! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepUpdateColumnDialog_ColumnUpdateScriptisMissing_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUpdateColumnDialog_ColumnUpdateScriptisMissing_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUpdateColumnDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUpdateColumnDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The script must return a value that matches the selected data type! ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepUpdateColumnDialog_TheScriptMustReturnAValueThatMatchesTheSelectedDataType_ {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUpdateColumnDialog_TheScriptMustReturnAValueThatMatchesTheSelectedDataType_", resourceCulture);
            }
        }
        
        public static string EditQueryAppliedStepUppercaseDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUppercaseDialog_Https_help_obdenix_com_dataflows_20_en_changing_data_conte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Uppercase ähnelt.
        /// </summary>
        public static string EditQueryAppliedStepUppercaseDialog_Uppercase {
            get {
                return ResourceManager.GetString("EditQueryAppliedStepUppercaseDialog_Uppercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Source-Step cannot be deleted! ähnelt.
        /// </summary>
        public static string EditQueryDialog__AddSource_StepCannotBeDeleted_ {
            get {
                return ResourceManager.GetString("EditQueryDialog__AddSource_StepCannotBeDeleted_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add first step ähnelt.
        /// </summary>
        public static string EditQueryDialog_AddFirstStep {
            get {
                return ResourceManager.GetString("EditQueryDialog_AddFirstStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At least one column must be returned by the dataflow! ähnelt.
        /// </summary>
        public static string EditQueryDialog_AtLeastOneColumnMustBeReturnedByTheDataflow_ {
            get {
                return ResourceManager.GetString("EditQueryDialog_AtLeastOneColumnMustBeReturnedByTheDataflow_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Deleting a step may cause errors in following steps during processing! ähnelt.
        /// </summary>
        public static string EditQueryDialog_DeletingAStepMayCauseErrorsInFollowingStepsDuringProcessing_ {
            get {
                return ResourceManager.GetString("EditQueryDialog_DeletingAStepMayCauseErrorsInFollowingStepsDuringProcessing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Demo ähnelt.
        /// </summary>
        public static string EditQueryDialog_Demo {
            get {
                return ResourceManager.GetString("EditQueryDialog_Demo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Description ähnelt.
        /// </summary>
        public static string EditQueryDialog_Description {
            get {
                return ResourceManager.GetString("EditQueryDialog_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit Dataflow ähnelt.
        /// </summary>
        public static string EditQueryDialog_EditDataflow {
            get {
                return ResourceManager.GetString("EditQueryDialog_EditDataflow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Exclude all rows with this value ähnelt.
        /// </summary>
        public static string EditQueryDialog_ExcludeAllRowsWithThisValue {
            get {
                return ResourceManager.GetString("EditQueryDialog_ExcludeAllRowsWithThisValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Include only rows with this value ähnelt.
        /// </summary>
        public static string EditQueryDialog_IncludeOnlyRowsWithThisValue {
            get {
                return ResourceManager.GetString("EditQueryDialog_IncludeOnlyRowsWithThisValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Process your data by using predefined steps! ähnelt.
        /// </summary>
        public static string EditQueryDialog_ProcessYourDataByUsingPredefinedSteps_ {
            get {
                return ResourceManager.GetString("EditQueryDialog_ProcessYourDataByUsingPredefinedSteps_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Result up to the current step ähnelt.
        /// </summary>
        public static string EditQueryDialog_ResultUpToTheCurrentStep {
            get {
                return ResourceManager.GetString("EditQueryDialog_ResultUpToTheCurrentStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select dataflow step ähnelt.
        /// </summary>
        public static string EditQueryDialog_SelectDataflowStep {
            get {
                return ResourceManager.GetString("EditQueryDialog_SelectDataflowStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Steps ähnelt.
        /// </summary>
        public static string EditQueryDialog_Steps {
            get {
                return ResourceManager.GetString("EditQueryDialog_Steps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The execution of the currently selected step or one before that is failing due to an issue or to a dependency to a previous step. ähnelt.
        /// </summary>
        public static string EditQueryDialog_TheExecutionOfTheCurrentlySelectedStepOrOneBeforeThatIsFaili {
            get {
                return ResourceManager.GetString("EditQueryDialog_TheExecutionOfTheCurrentlySelectedStepOrOneBeforeThatIsFaili", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The scripts contain referenced data sources that are not used. Do you want to remove the unused sources? ähnelt.
        /// </summary>
        public static string EditQueryDialog_TheScriptsContainReferencedDataSourcesThatAreNotUsed_DoYouWa {
            get {
                return ResourceManager.GetString("EditQueryDialog_TheScriptsContainReferencedDataSourcesThatAreNotUsed_DoYouWa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The scripts contain references to data sources that should be added to the source list. Do you want to add the sources? ähnelt.
        /// </summary>
        public static string EditQueryDialog_TheScriptsContainReferencedDataSourcesThatShouldBeAddedToThe {
            get {
                return ResourceManager.GetString("EditQueryDialog_TheScriptsContainReferencedDataSourcesThatShouldBeAddedToThe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This dataflow is referencing another dataflow that directly or indirectly references the current one. This would result in a circular reference. ähnelt.
        /// </summary>
        public static string EditQueryDialog_ThisDataflowIsReferencingAnotherDataflowThatDirectlyOrIndire {
            get {
                return ResourceManager.GetString("EditQueryDialog_ThisDataflowIsReferencingAnotherDataflowThatDirectlyOrIndire", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add dataflow step ähnelt.
        /// </summary>
        public static string EditQuerySourcesDialog_AddDataflowStep {
            get {
                return ResourceManager.GetString("EditQuerySourcesDialog_AddDataflowStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit sources ähnelt.
        /// </summary>
        public static string EditQuerySourcesDialog_EditSources {
            get {
                return ResourceManager.GetString("EditQuerySourcesDialog_EditSources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The list defines all data sources used by the dataflow. The list must contain at least one data source, that is providing data in a list or queue. Live-Data-Sources are not representing a sheet or view and therefore cannot be used solely in a dataflow. ähnelt.
        /// </summary>
        public static string EditQuerySourcesDialog_TheListDefinesAllDataSourcesUsedByTheDataflow_TheListMustCon {
            get {
                return ResourceManager.GetString("EditQuerySourcesDialog_TheListDefinesAllDataSourcesUsedByTheDataflow_TheListMustCon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bold ähnelt.
        /// </summary>
        public static string EditRichTextDialog_Bold {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Bold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Centered ähnelt.
        /// </summary>
        public static string EditRichTextDialog_Centered {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Centered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Italic ähnelt.
        /// </summary>
        public static string EditRichTextDialog_Italic {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Italic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Numerate ähnelt.
        /// </summary>
        public static string EditRichTextDialog_Numerate {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Numerate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rich Text Editor ähnelt.
        /// </summary>
        public static string EditRichTextDialog_RichTextEditor {
            get {
                return ResourceManager.GetString("EditRichTextDialog_RichTextEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Table ähnelt.
        /// </summary>
        public static string EditRichTextDialog_Table {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Table", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Underline ähnelt.
        /// </summary>
        public static string EditRichTextDialog_Underline {
            get {
                return ResourceManager.GetString("EditRichTextDialog_Underline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Browse tags on the PLC! ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_BrowseTagsOnThePLC_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_BrowseTagsOnThePLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit Rockwell Datasource ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_EditRockwellDatasource {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_EditRockwellDatasource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fetching program names! ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_FetchingProgramNames_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_FetchingProgramNames_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manually add a tag! ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_ManuallyAddATag_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_ManuallyAddATag_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Program Name ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_ProgramName {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_ProgramName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Search for available programs on the PLC! ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_SearchForAvailableProgramsOnThePLC_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_SearchForAvailableProgramsOnThePLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The data type of the tag! ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheDataTypeOfTheTag_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheDataTypeOfTheTag_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The IP Address of the Rockwell PLC! ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheIPAddressOfTheRockwellPLC_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheIPAddressOfTheRockwellPLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The name of the program from which tags are to be loaded. Without a program, only tags in the main program can be used. ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheNameOfTheProgramFromWhichTagsAreToBeLoaded_WithoutAProgra {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheNameOfTheProgramFromWhichTagsAreToBeLoaded_WithoutAProgra", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The slot of the Rockwell PLC (Mostly 0)! ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheSlotOfTheRockwellPLC_Mostly0_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheSlotOfTheRockwellPLC_Mostly0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The tag name! ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheTagName_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheTagName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The tag name must not be empty! ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheTagNameMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheTagNameMustNotBeEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The tag with the given name is already in use! ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheTagWithTheGivenNameIsAlreadyInUse_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheTagWithTheGivenNameIsAlreadyInUse_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The type of the connected Rockwell PLC! ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheTypeOfTheConnectedRockwellPLC_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheTypeOfTheConnectedRockwellPLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At least one template has not defined any rules! ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesDialog_AtLeastOneTemplateHasNotDefinedAnyRules_ {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesDialog_AtLeastOneTemplateHasNotDefinedAnyRules_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit rule based templates ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesDialog_EditRuleBasedTemplates {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesDialog_EditRuleBasedTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Templates ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesDialog_Templates {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesDialog_Templates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At least one rule has not defined a value! ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesRulesDialog_AtLeastOneRuleHasNotDefinedAValue_ {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesRulesDialog_AtLeastOneRuleHasNotDefinedAValue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit template rules ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesRulesDialog_EditTemplateRules {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesRulesDialog_EditTemplateRules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die For string and boolean columns you can only use EQ or NE operators! ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesRulesDialog_ForStringAndBooleanColumnsYouCanOnlyUseEQOrNEOperators_ {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesRulesDialog_ForStringAndBooleanColumnsYouCanOnlyUseEQOrNEOperators_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You need to define at least one rule! ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesRulesDialog_YouNeedToDefineAtLeastOneRule_ {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesRulesDialog_YouNeedToDefineAtLeastOneRule_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add a new variable! ähnelt.
        /// </summary>
        public static string EditS7DataDialog_AddANewVariable_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_AddANewVariable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add Siemens S7 Data ähnelt.
        /// </summary>
        public static string EditS7DataDialog_AddSiemensS7Data {
            get {
                return ResourceManager.GetString("EditS7DataDialog_AddSiemensS7Data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Byte Offset ähnelt.
        /// </summary>
        public static string EditS7DataDialog_ByteOffset {
            get {
                return ResourceManager.GetString("EditS7DataDialog_ByteOffset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Could not paste variables from clipboard. ErrorUnknown: Please make sure that your clipboard content matches the data structure of the TIA-Portal. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_CouldNotPasteVariablesFromClipboard_ErrorUnknown_PleaseMakeS {
            get {
                return ResourceManager.GetString("EditS7DataDialog_CouldNotPasteVariablesFromClipboard_ErrorUnknown_PleaseMakeS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Defaulted to &apos;Int&apos;. Could not parse the datatype &apos;{0}&apos;. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_DefaultedTo_Int_CouldNotParseTheDataType_0_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_DefaultedTo_Int_CouldNotParseTheDataType_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Encountered issues. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_EncounteredIssues_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_EncounteredIssues_", resourceCulture);
            }
        }
        
        public static string EditS7DataDialog_Https_help_obdenix_com_data_sources_en_siemens_s7_html {
            get {
                return ResourceManager.GetString("EditS7DataDialog_Https_help_obdenix_com_data_sources_en_siemens_s7_html", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die IP Address ähnelt.
        /// </summary>
        public static string EditS7DataDialog_IPAddress {
            get {
                return ResourceManager.GetString("EditS7DataDialog_IPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The name already is in use. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_NameAlreadyInUse_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_NameAlreadyInUse_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Offset malformed. It is only possible to paste data from the unoptimized data view. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_OffsetMalformed_ItIsOnlyPossibleToPasteDataFromUnoptimizedDa {
            get {
                return ResourceManager.GetString("EditS7DataDialog_OffsetMalformed_ItIsOnlyPossibleToPasteDataFromUnoptimizedDa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Paste variables from the TIA Portal! ähnelt.
        /// </summary>
        public static string EditS7DataDialog_PasteVariablesFromTheTIAPortal_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_PasteVariablesFromTheTIAPortal_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rack ähnelt.
        /// </summary>
        public static string EditS7DataDialog_Rack {
            get {
                return ResourceManager.GetString("EditS7DataDialog_Rack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rack must be a number between 0 and 32767! ähnelt.
        /// </summary>
        public static string EditS7DataDialog_RackMustBeANumberBetween0And32767_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_RackMustBeANumberBetween0And32767_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Skipped row: Data not in expected format. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_SkippedRow_DataNotInExpectedFormat_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_SkippedRow_DataNotInExpectedFormat_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Slot must be a number between 0 and 32767! ähnelt.
        /// </summary>
        public static string EditS7DataDialog_SlotMustBeANumberBetween0And32767_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_SlotMustBeANumberBetween0And32767_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The data block of the variable! ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheDataBlockOfTheVariable_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheDataBlockOfTheVariable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The data type of the variable! ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheDataTypeOfTheVariable_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheDataTypeOfTheVariable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The default data block for new variables. (0 is a valid value!) ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheDefaultDataBlockForNewVariables_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheDefaultDataBlockForNewVariables_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The IP Address of the Siemens S7 PLC! ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheIPAddressOfTheSiemensS7PLC_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheIPAddressOfTheSiemensS7PLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The name must contain only letters, numbers and underscores, should not start with a number and should not be empty. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheNameMustContainOnlyLetters_NumbersAndUnderscores_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheNameMustContainOnlyLetters_NumbersAndUnderscores_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The name of the variable, will be used for the corresponding data column. Please use only letters. Variable names must not have more than 30 characters. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheNameOfTheVariable_WillBeUsedForTheCorrespondingDataColumn {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheNameOfTheVariable_WillBeUsedForTheCorrespondingDataColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The rack of the Siemens S7 PLC! ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheRackOfTheSiemensS7PLC_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheRackOfTheSiemensS7PLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die There is already a variable with the desired name. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_ThereIsAlreadyAVariableWithTheDesiredName_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_ThereIsAlreadyAVariableWithTheDesiredName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The slot of the Siemens S7 PLC! ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheSlotOfTheSiemensS7PLC_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheSlotOfTheSiemensS7PLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The start of the variable in Byte.Bit! ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheStartOfTheVariableIn_Byte_Bit_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheStartOfTheVariableIn_Byte_Bit_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The type of the variable! ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheTypeOfTheVariable_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheTypeOfTheVariable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The variable name must not be empty. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheVariableNameMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheVariableNameMustNotBeEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Access Type ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_AccessType {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_AccessType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Application Server ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_App_Server {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_App_Server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Direct RFC Connection ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_DirectRFC {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_DirectRFC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Logon Group ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_LogonGroup {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_LogonGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Message Server ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_MessageServer {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_MessageServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No SAP Connection could be found. ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_NoSAPConnectionCouldBeFound_ {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_NoSAPConnectionCouldBeFound_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die RFC Type ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_RFC_Type {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_RFC_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die System Number ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_SystemNo {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_SystemNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add SAP Data ähnelt.
        /// </summary>
        public static string EditSapDataDialog_AddSAPData {
            get {
                return ResourceManager.GetString("EditSapDataDialog_AddSAPData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die App Server / System No ähnelt.
        /// </summary>
        public static string EditSapDataDialog_AppServer_SystemNo_ {
            get {
                return ResourceManager.GetString("EditSapDataDialog_AppServer_SystemNo_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a function module with complex structure parameter ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallAFunctionModuleWithComplexStructureParameter {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallAFunctionModuleWithComplexStructureParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a function module with complex table parameter ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallAFunctionModuleWithComplexTableParameter {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallAFunctionModuleWithComplexTableParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a function module with complex table/structure parameter ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallAFunctionModuleWithComplexTableStructureParameter {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallAFunctionModuleWithComplexTableStructureParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a function module with import parameter ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallAFunctionModuleWithImportParameter {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallAFunctionModuleWithImportParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a function module with table like parameter ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallAFunctionModuleWithTableLikeParameter {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallAFunctionModuleWithTableLikeParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a simple function module ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallASimpleFunctionModule {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallASimpleFunctionModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit SAP Data ähnelt.
        /// </summary>
        public static string EditSapDataDialog_EditSAPData {
            get {
                return ResourceManager.GetString("EditSapDataDialog_EditSAPData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute an ABAP report in the background ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ExecuteABAPReportInBackground {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteABAPReportInBackground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute an ABAP report with complex selection parameters ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ExecuteABAPReportWithComplexSelectionParameters {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteABAPReportWithComplexSelectionParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute an ABAP report with custom function ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ExecuteABAPReportWithCustomFunction {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteABAPReportWithCustomFunction", resourceCulture);
            }
        }
    }
}
