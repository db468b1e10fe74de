/*
 * Collects a new column name, and optionally an element name and type, through a view model set as
 * the data context. The constructor sets which controls are visible once, from the view model's
 * flags. OK validates the input, normalises the name and closes with true; Cancel closes with
 * false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for NewColumnNameDialog.xaml
    /// </summary>
    public partial class NewColumnNameDialog
    {
        /// <summary>
        /// Casts DataContext, so it can only be used after the constructor has assigned the view
        /// model.
        /// </summary>
        internal NewColumnNameDialogViewModel ViewModel => (NewColumnNameDialogViewModel)DataContext;

        internal NewColumnNameDialog()
        {
            InitializeComponent();

            ElementTypeComboBox.ItemsSource = new[]
            {
                "String",
                "Number",
                "Boolean"
            };

            DataContext = new NewColumnNameDialogViewModel();

            // These flags are read once, here, so later changes to them do not show or hide the
            // controls.
            ElementNameLabel.Visibility = ElementNameTextBox.Visibility =
                ViewModel.ShowElementName ? Visibility.Visible : Visibility.Collapsed;

            ElementTypeLabel.Visibility = ElementTypeComboBox.Visibility =
                ViewModel.ShowElementType ? Visibility.Visible : Visibility.Collapsed;

            DescriptionLabel.Text = ObjectContext.Get<string>("DescriptionLabelText", string.Empty);

            NameTextBox.Focus();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (!ViewModel.Validate(out var errorMessage))
                {
                    // On a failed check the message is shown and the dialog stays open for
                    // correction.
                    MessageBoxHelper.ShowError(this, errorMessage);
                    return;
                }

                // The stored name is replaced by its converted form, so callers read the
                // normalised value rather than the typed one.
                ViewModel.ColumnName = ConvertHelper.ConvertToValidName(ViewModel.ColumnName);
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
