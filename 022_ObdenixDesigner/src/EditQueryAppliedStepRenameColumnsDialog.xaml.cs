/*
 * Lets the user rename any of a query's columns for one applied step, and stores the result on the
 * step model as two comma-separated lists of old and new names. OnLoaded builds one ColumnBinding
 * per column from the base class's Columns, with each new name starting equal to the old one, and
 * then lays the pairs already saved in the model over them. OnOKButtonClick checks the edited
 * names in a fixed order: empty, invalid, duplicated, none changed, then clashing with an existing
 * column. It stops at the first failure, shows an error and puts focus back on the list; otherwise
 * it writes only the renamed pairs back and closes with a true result.
 */
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepRenameColumnsDialog : AppliedStepDialog<QueryListElementAppliedStepRenameColumnsInfo>
    {
        //---------------------------------------------------------------------------------------
        //
        //  Binding
        //
        //---------------------------------------------------------------------------------------

        #region Binding

        public ObservableCollection<ColumnBinding> ColumnBindings { get; set; }

        #endregion


        //---------------------------------------------------------------------------------------
        //
        //  Construction
        //
        //---------------------------------------------------------------------------------------

        #region Construction

        public EditQueryAppliedStepRenameColumnsDialog(QueryListElementAppliedStepRenameColumnsInfo model, QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();
        }

        #endregion


        //---------------------------------------------------------------------------------------
        //
        //  Event handling
        //
        //---------------------------------------------------------------------------------------

        #region UI event handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                //
                // Validate the number of columns
                //

                if (Columns == null || Columns.Count == 0)
                {
                    // With no columns there is nothing to rename, so the list and OK are disabled
                    // and only Cancel can be used; ColumnBindings stays null in this case.
                    ColumnsListBox.IsEnabled = false;
                    OkButton.IsEnabled = false;
                    CancelButton.Focus();
                }
                else
                {
                    ColumnBindings = new ObservableCollection<ColumnBinding>();
                    foreach (var column in Columns)
                    {
                        // Because NewName starts at Name, rows the user leaves alone count as
                        // unchanged and are left out of the saved lists.
                        ColumnBindings.Add(new ColumnBinding
                        {
                            Name = column.Name,
                            NewName = column.Name
                        });
                    }

                    // The saved lists are paired by position: the i-th old name maps to the i-th
                    // new name.
                    if (!Model.ColumnNames.IsNullOrEmpty())
                    {
                        var oldColumnNames = Model.ColumnNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        var newColumnNames = Model.NewColumnNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        var i = 0;
                        // i advances for every saved old name, even one that is no longer among
                        // the columns, so the pairing stays aligned. For example, saved "A,X,C"
                        // with "A1,X1,C1" and columns A, B, C gives A→A1 and C→C1, and B stays
                        // unchanged.
                        foreach (string oldColumnName in oldColumnNames)
                        {
                            var binding = ColumnBindings.FirstOrDefault(c => c.Name == oldColumnName);
                            if (binding is not null) binding.NewName = newColumnNames[i];
                            i++;
                        }
                    }

                    ColumnsListBox.ItemsSource = ColumnBindings;
                    ColumnsListBox.Focus();
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                OkButton.Focus();

                //
                // Validate the new column names
                //

                if (ColumnBindings.Any(c => c.NewName.IsNullOrEmpty()))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepRenameColumnsDialog_AtLeastOneNewColumnNameIsEmpty_"));
                    ColumnsListBox.Focus();
                    return;
                }

                // This check runs only after the empty check has passed, so every name reaching
                // IsValidName is non-empty.
                if (ColumnBindings.Any(c => !c.NewName.IsValidName()))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                    ColumnsListBox.Focus();
                    return;
                }

                // DuplicateNamesFound compares the edited new names. When it reports duplicates,
                // the out list holds the repeated names, and one message names either the single
                // name or all of them.
                if (ColumnBindings.DuplicateNamesFound(c => c.NewName, out IList<string> duplicateNames))
                {
                    if (duplicateNames.Count == 1)
                    {
                        var duplicateName = duplicateNames[0];
                        MessageBoxHelper.ShowError(this, string.Format(ResourcesHelper.GetValue("EditQueryAppliedStepRenameColumnsDialog_TheColumnName_0_IsUsedSeveralTimes_"), duplicateName));
                    }
                    else
                    {
                        // Worked example for a, b, c: the join gives "'a', 'b', 'c'". LastIndexOf
                        // finds the quote that closes 'b', so the first part keeps "'a', 'b". The
                        // "_General_And2" resource text is inserted after a closing quote, and
                        // Substring(lastCommaIndex + 3) resumes at the quote that opens 'c',
                        // giving "'a', 'b' <and> 'c'".
                        var duplicateUniqueNameString = "'" + string.Join("', '", duplicateNames) + "'";
                        var lastCommaIndex = duplicateUniqueNameString.LastIndexOf("', '");
                        duplicateUniqueNameString = duplicateUniqueNameString.Substring(0, lastCommaIndex) + $"' {ResourcesHelper.GetValue("_General_And2")} " + duplicateUniqueNameString.Substring(lastCommaIndex + 3);

                        MessageBoxHelper.ShowError(this, string.Format(ResourcesHelper.GetValue("EditQueryAppliedStepRenameColumnsDialog_TheColumnNames_0_IsUsedSeveralTimes_"), duplicateUniqueNameString));
                    }

                    ColumnsListBox.Focus();

                    return;
                }

                //
                // Validate the number of columns that should be renamed
                //

                var renamedColumns = ColumnBindings.Where(c => !c.Name.Equals(c.NewName)).ToArray();
                // renamedColumns keeps the rows whose NewName differs from Name under an ordinal,
                // case-sensitive comparison, so a change of letter case alone counts as a rename.
                // If no row differs, there is nothing to save.
                if (renamedColumns.Length == 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepRenameColumnsDialog_AtLeastOneColumnMustBeRenamed_"));
                    ColumnsListBox.Focus();
                    return;
                }

                //
                // Validate the new column names for used colunms names
                //

                var existingNames = new List<string>();
                // A renamed column may not take the original name of any column, renamed or not.
                // For example, renaming A to B while B exists is rejected even if B is also
                // renamed, so two columns cannot swap names in one step.
                ColumnBindings.ForEach((oc) =>
                {
                    if (renamedColumns.Any(rc => rc.NewName == oc.Name))
                    {
                        existingNames.Add(oc.Name);
                    }
                });

                if (existingNames.Count > 0)
                {
                    if (existingNames.Count == 1)
                    {
                        var columnName = existingNames[0];
                        MessageBoxHelper.ShowError(this, string.Format(ResourcesHelper.GetValue("EditQueryAppliedStepRenameColumnsDialog_NewColumnName_0_IsAlreadyDefined"), columnName));
                    }
                    else
                    {
                        // Builds the same "'a', 'b' <and> 'c'" list as the duplicate message
                        // above.
                        var columnNameString = "'" + string.Join("', '", existingNames) + "'";
                        var lastCommaIndex = columnNameString.LastIndexOf("', '");
                        columnNameString = columnNameString.Substring(0, lastCommaIndex) + $"' {ResourcesHelper.GetValue("_General_And2")} " + columnNameString.Substring(lastCommaIndex + 3);

                        MessageBoxHelper.ShowError(this, string.Format(ResourcesHelper.GetValue("EditQueryAppliedStepRenameColumnsDialog_NewColumnNames_0_AlreadyDefined"), columnNameString));
                    }

                    ColumnsListBox.Focus();
                    return;
                }

                //
                // Update the row
                //

                Model.ColumnNames = string.Join(",", renamedColumns.ForEach(c => c.Name));
                // Both lists come from the same renamedColumns array, so position i in ColumnNames
                // pairs with position i in NewColumnNames, which is the layout OnLoaded reads
                // back.
                Model.NewColumnNames = string.Join(",", renamedColumns.ForEach(c => c.NewName));

                // Setting DialogResult closes a window shown with ShowDialog and reports the
                // outcome to the caller. Every failed check above returns before this line, so the
                // dialog stays open.
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Closes without touching Model.
                DialogResult = false;
            });
        }

        #endregion
        
        
        //---------------------------------------------------------------------------------------
        //
        //  Colummn rename binding class
        //
        //---------------------------------------------------------------------------------------

        #region ColumnBinding class

        [System.Diagnostics.DebuggerDisplay("{Name}")]
        public class ColumnBinding : ViewModelBase
        {
            #region Data

            #region Name property

            /// <summary>
            /// Original column name. OK compares it with NewName and writes it to
            /// Model.ColumnNames.
            /// </summary>
            private string _name;
            public string Name
            {
                get => _name;
                set => SetProperty(value, ref _name, nameof(Name));
            }

            #endregion

            #region NewName property

            /// <summary>
            /// Edited name, seeded from Name or from the saved pair. All of OK's checks run against
            /// it.
            /// </summary>
            private string _newName;
            public string NewName
            {
                get => _newName;
                set => SetProperty(value, ref _newName, nameof(NewName));
            }

            #endregion

            #endregion
        }

        #endregion
    }
}
