/*
 * Modal window for choosing a new password: on OK, a non-empty first box must equal the repeat box
 * before Password is stored and the dialog closes with a true DialogResult. An empty first box
 * sets Password to string.Empty without looking at the repeat box, so a blank password can be
 * confirmed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for PasswordSetDialog.xaml
    /// </summary>
    public partial class PasswordSetDialog : System.Windows.Window
    {
        internal string Password { get; private set; }

        internal PasswordSetDialog()
        {
            InitializeComponent();
            PasswordTextBox.Focus();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (!PasswordTextBox.Password.IsNullOrEmpty())
                {
                    // string.Equals here is ordinal and case-sensitive, so "abc" against "ABC"
                    // shows the error.
                    if (!PasswordRepeatTextBox.Password.Equals(PasswordTextBox.Password))
                    {
                        MessageBoxHelper.ShowError(this, "PasswordSetDialog_PasswordsDoNotMatch_".GetValue());
                        // Returning keeps the window open with DialogResult unset, so the user can
                        // correct either box.
                        return;
                    }
                    this.Password = PasswordTextBox.Password;
                }
                else
                {
                    this.Password = string.Empty;
                }
                DialogResult = true;
            });
        }
    }

}
