/*
 * A WPF dialog that asks for a certificate file, a certificate type and a certificate store, then
 * loads the file into a DirectoryX509Certificate2. The constructor fills both combo boxes and can
 * preselect values, the browse button writes the chosen path into the path text box, and the OK
 * handler checks the inputs before loading. A load that throws CryptographicException leads to a
 * password prompt and another attempt. On success the dialog closes with DialogResult true, and
 * the caller reads Certificate, Store and Type. Each handler runs its body through TryRun.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.X509Certificates;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    public partial class ImportX509CertificateDialog
    {
        /// <summary>
        /// Assigned only in the OK handler, when a load succeeds.
        /// </summary>
        internal DirectoryX509Certificate2 Certificate { get; private set; }
        /// <summary>
        /// Store and Type are assigned before the load is tried, so they can hold values even when
        /// the dialog stays open after a failed import.
        /// </summary>
        internal StoreName Store { get; private set; }
        internal CertificateType Type { get; private set; }

        /// <summary>
        /// Both arguments default to null, which leaves the matching combo box with no selection;
        /// OK then refuses to continue until the user picks one.
        /// </summary>
        internal ImportX509CertificateDialog(CertificateType? type = null, StoreName? store = null)
        {
            this.InitializeComponent();

            // Adds every CertificateType except All as a parsed enum value rather than as its name
            // string. This lets the preselection at the end of the constructor, and the `is
            // CertificateType` test in the OK handler, match the items.
            foreach (var name in Enum.GetNames(typeof(CertificateType)))
            {
                if (name.Equals(nameof(CertificateType.All)))
                {
                    continue;
                }

                this.CertificateTypeComboBox.Items.Add(Enum.Parse(typeof(CertificateType), name));
            }

            // Only these four stores can be chosen.
            this.CertificateStoreComboBox.Items.Add(StoreName.My);
            this.CertificateStoreComboBox.Items.Add(StoreName.Root);
            this.CertificateStoreComboBox.Items.Add(StoreName.TrustedPeople);
            this.CertificateStoreComboBox.Items.Add(StoreName.Disallowed);

            this.CertificateTypeComboBox.SelectedItem = type;
            this.CertificateStoreComboBox.SelectedItem = store;
        }

        private void OnSelectCertificatePathButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                var fileDialog = new OpenFileDialog
                {
                    InitialDirectory = FileDialogHelper.GetFileDialogPath(),
                    Title = ResourcesHelper.GetValue(nameof(Obdenix.Resources.ImportX509CertificateDialog_OpenClientCertificateFile)),
                    AddExtension = true,
                    RestoreDirectory = true,
                    Filter = "Certificate Files (*.crt;*.cer;*.der;*.pem;*.pfx;*.p12;*.p7b)" +
                             "|*.crt;*.cer;*.der;*.pem;*.pfx;*.p12;*.p7b" +
                             "|All Files (*.*)|*.*",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Multiselect = false,
                    ValidateNames = true
                };

                // ShowDialog returns bool?, so a closed or cancelled dialog (false or null) leaves
                // the current path unchanged.
                if (fileDialog.ShowDialog(this) == true)
                {
                    // Remembers the chosen file's folder through SettingsHelper.
                    SettingsHelper.SaveFileDialogDirectory(Path.GetDirectoryName(fileDialog.FileName));
                    this.CertificatePathTextBox.Text = fileDialog.FileName;
                }

                // Runs whether or not a file was picked. It puts the caret after the last
                // character, so the end of a long path is visible.
                this.CertificatePathTextBox.Focus();
                this.CertificatePathTextBox.Select(this.CertificatePathTextBox.Text.Length, 0);
            });
        }

        /// <summary>
        /// Moves the caret to the end of the path again when focus leaves, for the same reason.
        /// </summary>
        private void OnCertificatePathTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.CertificatePathTextBox.Select(this.CertificatePathTextBox.Text.Length, 0);
            });
        }

        // ReSharper disable once CognitiveComplexity
        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                var path = this.CertificatePathTextBox.Text;

                // Checks run in a fixed order: path, then store, then type. The first failure
                // shows an error and leaves the dialog open.
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                {
                    MessageBoxHelper.ShowError(this,
                        ResourcesHelper.GetValue(nameof(Obdenix.Resources.ImportX509CertificateDialog_NoCertificateCouldBeFoundUnderTheSpecifiedPath_)));

                    return;
                }

                StoreName store;
                var storeObj = this.CertificateStoreComboBox.SelectedItem;
                if (storeObj is StoreName name)
                {
                    store = name;
                }
                else
                {
                    MessageBoxHelper.ShowError(this,
                        ResourcesHelper.GetValue(nameof(Obdenix.Resources
                            .ImportX509CertificateDialog_AStorageLocationMustBeSelected_)));

                    return;
                }

                CertificateType purpose;
                var purposeObj = this.CertificateTypeComboBox.SelectedItem;
                if (purposeObj is CertificateType type)
                {
                    purpose = type;
                }
                else
                {
                    MessageBoxHelper.ShowError(this,
                        ResourcesHelper.GetValue(nameof(Obdenix.Resources
                            .ImportX509CertificateDialog_APurposeMustBeSelected_)));

                    return;
                }

                this.Store = store;
                this.Type = purpose;

                // The first attempt uses an empty password. Example: a protected file fails with
                // the empty password, and since tries is 0 the password dialog opens at once with
                // no confirmation. The user types a password and tries becomes 1. If that password
                // also fails, the user is asked whether to retry, and answering no returns with
                // the dialog still open.
                var password = string.Empty;
                var tries = 0;

                while (true)
                {
                    try
                    {
                        var tempFolder = MainWindow.Current.ViewModel.TempPackageFolderPath;

                        this.Certificate = new DirectoryX509Certificate2(path, password);

                        break;
                    }
                    catch (CryptographicException)
                    {
                        if (tries == 0 || MessageBoxHelper.Confirm(this,
                                ResourcesHelper.GetValue(nameof(Obdenix.Resources
                                    .ImportX509CertificateDialog_PasswordNotValid_DoYouWantToEnterThePasswordAgain_))))
                        {
                            var dialog = new PasswordGetDialog
                            {
                                Owner = this
                            };

                            // If the password dialog is cancelled, the previous password is kept,
                            // so the next attempt repeats it.
                            if (dialog.ShowDialog() == true)
                            {
                                password = dialog.Password;
                            }

                            // Turns a null password from the password dialog into an empty string
                            // before the retry.
                            if (password == null)
                            {
                                password = string.Empty;
                            }

                            tries++;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // Setting DialogResult to true closes the dialog and reports success to the
                // caller.
                if (this.Certificate != null)
                {
                    this.DialogResult = true;
                    return;
                }

                MessageBoxHelper.ShowError(this,
                    ResourcesHelper.GetValue(nameof(Obdenix.Resources
                        .ImportX509CertificateDialog_NoCertificateCouldBeImported_PleaseCheckThePathAndPassword_)));
            });
        }

        /// <summary>
        /// Setting DialogResult to false closes the dialog without an import.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                this.DialogResult = false;
            });
        }
    }
}
