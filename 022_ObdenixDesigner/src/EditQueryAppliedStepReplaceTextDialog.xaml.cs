/*
 * Edits a replace-text step: the user picks a string-typed column and enters the text to find and
 * its replacement, both stored on the step model. OnLoaded fills the column list through the base
 * class and loads the two saved texts into their boxes. OK checks the column choice first, and
 * only then copies the texts back and closes with a true result.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views;
using System;
using System.Windows;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepReplaceTextDialog : AppliedStepDialog<QueryListElementAppliedStepReplaceTextInfo>
    {
        //---------------------------------------------------------------------------------------
        //  Construction
        //---------------------------------------------------------------------------------------

        #region Construction

        public EditQueryAppliedStepReplaceTextDialog(QueryListElementAppliedStepReplaceTextInfo model, QueryListElementInfo query)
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
            // The filter given to InitializeColumnsComboBox admits only columns whose DataType is
            // String, so only text columns can be chosen for replacement.
            this.TryRun(() =>
            {
                //
                // Initialize the columns comboBox
                //

                InitializeColumnsComboBox(ColumnsComboBox, OkButton, CancelButton, true, c => c.DataType == DataElementInfoTypes.String);

                //
                // Update the GUI with the values of the model
                //

                OldTextPartTextBox.Text = Model.OldTextPart;
                NewTextPartTextBox.Text = Model.NewTextPart;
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
                    // A failed column check keeps the dialog open and leaves Model unchanged.
                    return;
                }

                //
                // Update the row
                //

                Model.OldTextPart = OldTextPartTextBox.Text;
                // The text box contents are copied as entered, with no trimming and no check for
                // empty text.
                Model.NewTextPart = NewTextPartTextBox.Text;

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
