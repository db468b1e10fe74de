/*
 * Dialog that focuses the password box on load, stores the entered text in Password on OK and
 * closes with true; Cancel closes with false.
 */
using Obdenix.Common;
using Obdenix.Designer.Controls;
using System.Windows;

namespace Obdenix.Designer.Views.Administration;

public partial class AskPasswordDialog : ObdenixWindow
{
    internal string Password { get; private set; }

    public AskPasswordDialog()
    {
        InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        PasswordTextBox.Focus();
    }

    private void OnOkButtonClick(object sender, RoutedEventArgs args)
    {
        this.TryRun(() =>
        {
            Password = PasswordTextBox.Password;
            // Set last: assigning DialogResult closes the dialog, so Password must already hold
            // the value.
            DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs args)
    {
        DialogResult = false;
    }
}
