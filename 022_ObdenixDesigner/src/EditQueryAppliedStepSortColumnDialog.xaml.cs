/*
 * Edits a sort step: the user picks a column, of any data type since no filter is passed, and a
 * sort order. OnLoaded fills both combo boxes through the base class, preselecting the model's
 * current SortOrder. OK validates the column before storing the chosen order and closing with a
 * true result.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views;
using System.Windows;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepSortColumnDialog : AppliedStepDialog<QueryListElementAppliedStepSortColumnInfo>
    {
        //---------------------------------------------------------------------------------------
        //  Construction
        //---------------------------------------------------------------------------------------

        #region Construction

        public EditQueryAppliedStepSortColumnDialog(QueryListElementAppliedStepSortColumnInfo model, QueryListElementInfo query)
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
                // Initialize the columns comboBox
                //

                InitializeColumnsComboBox(ColumnsComboBox, OkButton, CancelButton, true, null);

                //
                // Initialize the sort order comboBox
                //

                InitializeColumnSortOrdersComboBox(ColumnSortOrdersComboBox, Model.SortOrder);
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                //
                // Validate the selected column
                //

                if (!TryValidateColumnsComboBox(ColumnsComboBox))
                {
                    // A failed column check keeps the dialog open and leaves SortOrder unchanged.
                    return;
                }

                //
                // Update the row
                //

                Model.SortOrder = (ListElementColumnInfoSortOrders)ColumnSortOrdersComboBox.SelectedItem;

                // SortOrder has just been read by casting SelectedItem, so the sort-order combo
                // box must hold ListElementColumnInfoSortOrders values.
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Closes without changing Model.
                DialogResult = false;
            });
        }

        #endregion
    }
}
