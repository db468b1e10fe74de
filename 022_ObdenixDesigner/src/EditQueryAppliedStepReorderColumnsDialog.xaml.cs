/*
 * Lets the user choose the order of a query's columns for one applied step, and stores it on the
 * model as a comma-separated list of names. OnLoaded fills ReorderedColumns from the saved list
 * followed by any remaining columns, or from the current column order when nothing is saved.
 * Per-row move buttons shift one column up or down within that collection. OK writes the whole
 * resulting order back to the model and closes with a true result.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepReorderColumnsDialog : AppliedStepDialog<QueryListElementAppliedStepReorderColumnsInfo>, INotifyPropertyChanged
    {
        //---------------------------------------------------------------------------------------
        //  Binding
        //---------------------------------------------------------------------------------------

        #region Binding

        #region ReorderedColumns property

        private ObservableCollection<ListElementColumnInfo> _reorderedColumns;
        /// <summary>
        /// Replacing the collection raises PropertyChanged so bound views pick up the new instance;
        /// moves inside it are reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ListElementColumnInfo> ReorderedColumns
        {
            get { return _reorderedColumns; }
            set { _reorderedColumns = value; OnPropertyChanged("ReorderedColumns"); }
        }

        #endregion

        #endregion

        //---------------------------------------------------------------------------------------
        //  Construction
        //---------------------------------------------------------------------------------------

        #region Construction

        public EditQueryAppliedStepReorderColumnsDialog(QueryListElementAppliedStepReorderColumnsInfo model, QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();
        }

        #endregion

        //---------------------------------------------------------------------------------------
        //  Event handling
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
                    // With no columns there is nothing to order, so the list and OK are disabled
                    // and only Cancel can be used.
                    ColumnsListView.IsEnabled = false;

                    OkButton.IsEnabled = false;
                    CancelButton.Focus();
                }
                else
                {
                    if (Model.ColumnList.IsNullOrEmpty())
                    {
                        // Nothing is saved yet, so the order starts as the current column order.
                        ReorderedColumns = new ObservableCollection<ListElementColumnInfo>(Columns);
                    }
                    else
                    {
                        ReorderedColumns = new ObservableCollection<ListElementColumnInfo>();
                        // Saved names are looked up in Columns by name, and any that don't resolve
                        // to a column are skipped.
                        foreach (var columnName in Model.ColumnList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            var column = Columns[columnName];
                            if (column is not null)
                            {
                                ReorderedColumns.Add(column);
                            }
                        }

                        // Columns missing from the saved list are added after the saved ones, in
                        // their Columns order. For example, columns A, B, C, D with saved "C,A"
                        // give C, A, B, D.
                        var notOrderedColumns = Columns.Except(ReorderedColumns).ToList();
                        ReorderedColumns.AddRange(notOrderedColumns, false);
                    }

                    ColumnsListView.Focus();
                }
            });
        }

        private void OnColumnsListViewMoveButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The button's Tag selects the direction, "MoveUp" or "MoveDown", and any other
                // tag does nothing. The column is the Content of the ListViewItem that hosts the
                // button.
                var button = sender as Button;
                var type = button.Tag as string;
                var column = ((ListViewItem)button.GetParent<ListViewItem>()).Content as ListElementColumnInfo;
                var index = ReorderedColumns.IndexOf(column);
                if (type == "MoveUp")
                {
                    // The bounds checks make MoveUp on the first row and MoveDown on the last row
                    // do nothing.
                    if (index > 0)
                    {
                        ReorderedColumns.Move(index, index - 1);
                    }
                }
                else if (type == "MoveDown")
                {
                    if (index < ReorderedColumns.Count - 1)
                    {
                        ReorderedColumns.Move(index, index + 1);
                    }
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                //
                // Validate the new columns order
                //

                if (ReorderedColumns.Count == 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepReorderColumnsDialog_NewColumnListIsMissing_"));
                    ColumnsListView.Focus();
                    return;
                }

                //
                // Update the row
                //

                Model.ColumnList = string.Join(",", ReorderedColumns.ForEach(c => c.Name));

                // The saved list holds every column in display order, not only the moved ones, so
                // reopening the step restores the exact order.
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Leaves Model.ColumnList unchanged.
                DialogResult = false;
            });
        }

        #endregion


        //---------------------------------------------------------------------------------------
        //  INotifyPropertyChanged interface implementation
        //---------------------------------------------------------------------------------------

        #region INotifyPropertyChanged interface implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property; with no subscribers, the null-conditional
        /// call does nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
