/*
 * A WPF dialog that asks for the designer password and tests it by decrypting the two global
 * connection files with a key derived from it. The password counts as correct if either file reads
 * back as a non-null collection. On success, the caller reads DesignerPassword and SavePassword
 * after a true result. On failure, an error is shown and the dialog stays open.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer;
using Obdenix.Designer.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Views.Administration
{
    public partial class GlobalConnectionsAskPasswordDialog : ObdenixWindow
    {
        /// <summary>
        /// Holds the derived key bytes, not the typed password text.
        /// </summary>
        public byte[] DesignerPassword { get; private set; }
        public bool SavePassword { get; private set; }

        internal GlobalConnectionsAskPasswordDialog()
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
                DesignerPassword = CryptoHelper.DeriveCryptographicKeyFromPassword(PasswordTextBox.Password);
                // An unset (null) checkbox state counts as not saving the password.
                SavePassword = RememberPasswordCheckBox.IsChecked.GetValueOrDefault();

                ConnectionInfoCollection localConnections = ConnectionManagerHelper.ReadDesignerGlobalConnections(DesignerPassword, "LocalCon.pbcx");
                ConnectionInfoCollection hubConnections = ConnectionManagerHelper.ReadDesignerGlobalConnections(DesignerPassword, "HUBLocalCon.pbcx");

                // The password is rejected only when both reads return null.
                if (localConnections != null || hubConnections != null)
                    DialogResult = true;
                else
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("GlobalConnectionsAskPasswordDialog_PasswordWasWrong_CouldNotDecryptPersonalAndHubConnections_"));
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            DialogResult = false;
        }
    }
}
