/*
 * Dialog for entering a screen width and height, given and held as strings by its view model; OK
 * closes it with true only when the view model's Validate passes, and otherwise shows the returned
 * message and stays open.
 */
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer;

public partial class EditScreenSizeDialog
{
    #region Constructor

    internal EditScreenSizeDialog(string width, string height)
    {
        InitializeComponent();

        DataContext = new EditScreenSizeDialogViewModel(width, height);
        WidthTextBox.Focus();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Typed access to the DataContext set in the constructor, for reading the entered size.
    /// </summary>
    internal EditScreenSizeDialogViewModel ViewModel => (EditScreenSizeDialogViewModel)DataContext;

    #endregion

    #region Events

    private void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            if (!ViewModel.Validate(out var message))
            {
                MessageBoxHelper.ShowError(this, message);
                return;
            }

            DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    #endregion
}
