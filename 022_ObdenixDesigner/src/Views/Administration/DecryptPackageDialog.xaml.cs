/*
 * A WPF dialog that unlocks an encrypted package by checking a typed password against the
 * manifest's stored salted hash. The caller passes the manifest to the constructor and may set
 * Connections before showing the dialog. On load, a null manifest shows an error and closes the
 * dialog with a false result. A correct password decrypts any assigned connections, stores the
 * password as the manifest key and returns true. A wrong one clears the field for another try.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer;
using Obdenix.Designer.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Views.Administration
{
    public partial class DecryptPackageDialog : ObdenixWindow
    {
        public ConnectionInfoCollection Connections { get; set; }
        public ManifestInfo Manifest { get; private set; }

        public DecryptPackageDialog(ManifestInfo manifest)
        {
            InitializeComponent();

            Manifest = manifest;
            // Connections stay unset unless the caller assigns them after construction, in which
            // case the OK handler decrypts them.
            Connections = null;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            PasswordTextBox.Focus();

            if (Manifest == null)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("DecryptPackageDialog_TheManifestNecessaryForDecryptionCouldNotBeFound_"));
                DialogResult = false;
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // The password is checked before anything is decrypted, so a wrong entry leaves
                // the connections and Manifest.Key unchanged.
                if (CryptoHelper.ValidateBase64SaltedPassword(PasswordTextBox.Password, Manifest.HashedKey))
                {
                    if (Connections != null)
                        Connections.DecryptConnections(PasswordTextBox.Password);

                    Manifest.Key = PasswordTextBox.Password;
                    DialogResult = true;
                }
                else
                {
                    MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("DecryptPackageDialog_TheProvidedPasswordWasWrong_ThePackageCouldNotBeDecrypted_"));
                    // Clearing the field keeps the dialog open for another attempt.
                    PasswordTextBox.Password = string.Empty;
                }
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            // Cancelling always reports that the package stays encrypted before returning false.
            MessageBoxHelper.Show(this, ResourcesHelper.GetValue("DecryptPackageDialog_ThePackageCouldNotBeDecrypted_"));

            DialogResult = false;
        }
    }
}
