/*
 * Edits a user name and password. The view model holds the values, and the password box is filled
 * from code with the decrypted password when decryption succeeds, otherwise with the value as
 * given. OK copies the box into the view model, validates, encrypts and closes with true; a failed
 * check shows the message and keeps the dialog open.
 */
using System.Windows;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer
{
    public partial class EditCredentialsDialog : Window
    {
        #region Constructor

        internal EditCredentialsDialog(string userName, string password)
        {
            InitializeComponent();

            // The view model receives the password before decryption; OK later replaces it with
            // the password box's content.
            DataContext = new EditCredentialsDialogViewModel(userName, password);

            // decrypt password
            if (CryptoHelper.TryDecryptText(password, out string decryptedPassword))
            {
                password = decryptedPassword;
            }

            // WPF's PasswordBox.Password cannot be data-bound, so it is set here and read back on
            // OK.
            PasswordTextBox.Password = password;
            UserNameTextBox.Focus();
        }

        #endregion

        #region Helpers

        internal EditCredentialsDialogViewModel ViewModel => (EditCredentialsDialogViewModel)DataContext;

        #endregion

        #region Event Handler

        private void OnClearButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                UserNameTextBox.Text = string.Empty;
                PasswordTextBox.Password = string.Empty;
            });
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                ViewModel.Password = PasswordTextBox.Password;
                if (ViewModel.Validate(out string message))
                {
                    // Encrypting only after validation means the plain text is what gets
                    // validated.
                    ViewModel.EncryptPassword();
                    DialogResult = true;
                }
                else
                {
                    MessageBoxHelper.ShowError(this, message);
                }
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion
    }
}
