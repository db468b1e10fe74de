/*
 * Shows a WPF dialog that lists X.509 certificates kept as files under the current package's
 * temporary folder, grouped by certificate type (local machine, MQTT, OPC UA) and by store (My,
 * Root, TrustedPeople, Disallowed), and lets the user open, export, trust, revoke, delete, create,
 * import or pick one. The constructor takes the requested type, optional preselected stores and a
 * previously chosen thumbprint and store, and OnLoaded then decides which type items, store
 * toggles and buttons are usable. Each change of type or store toggle, and each change made to the
 * certificates, calls LoadCertificates. LoadCertificates refills the grid from the checked stores
 * through X509CertificateHelper and tries to reselect the remembered certificate. Select ends the
 * dialog with DialogResult true and leaves the chosen certificate in the public properties for the
 * caller, while Close ends it with false.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.X509Certificates;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for ManageX509CertificatesDialog.xaml
    /// </summary>
    public partial class ManageX509CertificatesDialog : ObdenixWindow
    {
        #region Member

        /// <summary>
        /// Serves as both input and output: the constructor may seed it with a previously chosen
        /// certificate, and OnSelectButtonClick overwrites it with the picked certificate, or with
        /// null when the user selects nothing.
        /// </summary>
        internal string Thumbprint { get; private set; }
        /// <summary>
        /// Set only by OnSelectButtonClick, from the distinguished name of the picked certificate,
        /// and cleared to null when nothing is selected.
        /// </summary>
        internal string SubjectName { get; private set; }
        /// <summary>
        /// The picked certificate object, available to the caller after the dialog returns true;
        /// null when nothing was chosen.
        /// </summary>
        internal DirectoryX509Certificate2? Certificate { get; private set; }
        /// <summary>
        /// The type requested by the caller; it never changes and decides which type items stay
        /// enabled and whether the restart warning is checked.
        /// </summary>
        private readonly CertificateType _type;
        private readonly bool _canCreateCertificate;
        private readonly bool _showPreselectedStoresOnly;

        /// <summary>
        /// The type currently chosen in the list box, set by OnTypeSelectionChanged; every load,
        /// delete, create and close check is done against this type, not against _type.
        /// </summary>
        private CertificateType _selectedType;
        private List<StoreName>? _preselectedStores;
        /// <summary>
        /// Store of the remembered certificate, used together with Thumbprint to reselect it after
        /// reloading and as the fallback target store for delete and import.
        /// </summary>
        private StoreName? _selectedStore;

        #endregion

        #region Constructor
        /// <summary>
        /// selectedCertificate pairs a thumbprint with its store so the grid can preselect that
        /// certificate once it loads; canCreateCertificate shows the Create button, and
        /// showPreselectedStoresOnly limits the store toggles to preselectedStores.
        /// </summary>
        internal ManageX509CertificatesDialog(CertificateType type, List<StoreName>? preselectedStores = null, Tuple<string, StoreName>? selectedCertificate = null, bool canCreateCertificate = false, bool showPreselectedStoresOnly = false)
        {
            _type = type;
            _preselectedStores = preselectedStores;
            _canCreateCertificate = canCreateCertificate;
            _showPreselectedStoresOnly = showPreselectedStoresOnly;
            if (selectedCertificate != null)
            {
                Thumbprint = selectedCertificate.Item1;
                _selectedStore = selectedCertificate.Item2;
            }

            InitializeComponent();

            // Gives the grid the current UI culture so that culture-sensitive values shown in its
            // columns, such as validity dates, are formatted for that culture rather than the WPF
            // default.
            CertificatesGrid.Language = XmlLanguage.GetLanguage(Obdenix.Localization.LocalizationManager.CurrentCulture.Name);
        }

        #endregion

        #region Events

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (_canCreateCertificate)
                {
                    CreateButton.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    CreateButton.Visibility = System.Windows.Visibility.Collapsed;
                }

                // In show-only mode every store toggle is first disabled and unchecked; the loop
                // below then enables and checks just the preselected ones, so the user can see
                // only those stores.
                if (_showPreselectedStoresOnly)
                {
                    MyToggleButton.IsEnabled = false;
                    MyToggleButton.IsChecked = false;
                    RootToggleButton.IsEnabled = false;
                    RootToggleButton.IsChecked = false;
                    TrustedPeopleToggleButton.IsEnabled = false;
                    TrustedPeopleToggleButton.IsChecked = false;
                    DisallowedToggleButton.IsEnabled = false;
                    DisallowedToggleButton.IsChecked = false;
                }

                if (_preselectedStores?.Any() == true)
                {
                    foreach (var store in _preselectedStores)
                    {
                        // Preselected stores change the toggles only in show-only mode; otherwise
                        // the toggles keep their default state and the list is ignored here.
                        if (!_showPreselectedStoresOnly)
                        {
                            continue;
                        }

                        switch (store)
                        {
                            case StoreName.My:
                                MyToggleButton.IsEnabled = true;
                                MyToggleButton.IsChecked = true;
                                break;
                            case StoreName.Root:
                                RootToggleButton.IsEnabled = true;
                                RootToggleButton.IsChecked = true;
                                break;
                            case StoreName.TrustedPeople:
                                TrustedPeopleToggleButton.IsEnabled = true;
                                TrustedPeopleToggleButton.IsChecked = true;
                                break;
                            case StoreName.Disallowed:
                                DisallowedToggleButton.IsEnabled = true;
                                DisallowedToggleButton.IsChecked = true;
                                break;
                        }

                    }
                }

                var selectButtonVisibility = System.Windows.Visibility.Collapsed;
#pragma warning disable S2589 // Boolean expressions should not be gratuitous
                // The Select button is offered only when the caller preselected exactly one store
                // and that store is My, e.g. a list holding only My qualifies, but My plus Root
                // does not.
                if (_preselectedStores != null && _preselectedStores.Count == 1 && _preselectedStores.Contains(StoreName.My))
#pragma warning restore S2589 // Boolean expressions should not be gratuitous
                {
                    selectButtonVisibility = System.Windows.Visibility.Visible;
                }
                // Selecting a list box item here is what picks the type shown first; for a
                // specific type the other type items are disabled so the user cannot switch away,
                // while All leaves every type selectable and never offers Select.
                switch (_type)
                {
                    case CertificateType.All:
                        LocalMachineListBoxItem.IsSelected = true;
                        SelectButton.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case CertificateType.MQTT:
                        MqttListBoxItem.IsSelected = true;
                        SelectButton.Visibility = selectButtonVisibility;
                        OpcUaListBoxItem.IsEnabled = false;
                        LocalMachineListBoxItem.IsEnabled = false;
                        break;
                    case CertificateType.OPCUA:
                        OpcUaListBoxItem.IsSelected = true;
                        SelectButton.Visibility = selectButtonVisibility;
                        MqttListBoxItem.IsEnabled = false;
                        LocalMachineListBoxItem.IsEnabled = false;
                        break;
                    case CertificateType.LocalMachine:
                        LocalMachineListBoxItem.IsSelected = true;
                        SelectButton.Visibility = selectButtonVisibility;
                        OpcUaListBoxItem.IsEnabled = false;
                        MqttListBoxItem.IsEnabled = false;
                        break;
                    default:
                        LocalMachineListBoxItem.IsSelected = true;
                        SelectButton.Visibility = System.Windows.Visibility.Collapsed;
                        // Only this branch assigns _selectedType directly; the other branches
                        // leave it to OnTypeSelectionChanged, which maps the selected item to a
                        // type.
                        _selectedType = CertificateType.LocalMachine;
                        break;
                }

                // When the dialog is used to pick a certificate, the Close button reads as Cancel,
                // because leaving that way returns without a choice.
                if (SelectButton.Visibility == System.Windows.Visibility.Visible)
                {
                    CloseButton.Content = ResourcesHelper.GetValue("_General_Cancel");
                }
            });
        }

        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            this.TryRun(() =>
            {
                // Escape clears the grid selection instead of closing the window; marking the key
                // handled stops it from being processed any further.
                if (e.Key == Key.Escape)
                {
                    CertificatesGrid.SelectedIndex = -1;
                    e.Handled = true;
                }
            });
        }

        private void OnCertificateStoreTogleButtonChanged(object sender, System.Windows.RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // Any store toggle being checked or unchecked reloads the grid from the new set of
                // checked stores.
                LoadCertificates();
            });
        }

        private void OnTypeSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            this.TryRun(() =>
            {
                // Maps the selected list box item to a type; an item that matches none of the
                // three raises a MessageException instead of loading anything.
                if (CertificateTypeListBox.SelectedItem.Equals(LocalMachineListBoxItem))
                {
                    _selectedType = CertificateType.LocalMachine;
                }
                else if (CertificateTypeListBox.SelectedItem.Equals(MqttListBoxItem))
                {
                    _selectedType = CertificateType.MQTT;
                }
                else if (CertificateTypeListBox.SelectedItem.Equals(OpcUaListBoxItem))
                {
                    _selectedType = CertificateType.OPCUA;
                }
                else
                {
                    throw new MessageException(ResourcesHelper.GetValue("ManageX509CertificatesDialog_SelectedCertificateStoreNotFound_"));
                }

                LoadCertificates();
            });
        }

        private void OnCertificatesGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Without a remembered thumbprint, Select is usable only while a row is selected;
                // with one, Select stays enabled and its label switches to a select-nothing text
                // when no row is selected, so the user can clear the earlier choice.
                if (string.IsNullOrEmpty(Thumbprint))
                {
                    // The null checks let this run even while SelectButton has not been assigned
                    // yet, in which case nothing is changed.
                    if (SelectButton != null)
                    {
                        SelectButton.IsEnabled = CertificatesGrid.SelectedIndex >= 0;
                    }
                }
                else
                {
                    var isSelected = CertificatesGrid.SelectedIndex >= 0;
                    if (SelectButton != null)
                    {
                        // change text from select to select nothing
                        SelectButton.Content = isSelected ? ResourcesHelper.GetValue("_General_Select") : ResourcesHelper.GetValue("ManageX509CertificatesDialog_SelectNothing");
                        SelectButton.IsEnabled = true;
                    }
                }
            });
        }

        private async void OnOpenButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                var selectedItem = CertificatesGrid.SelectedValue as DirectoryX509Certificate2;
                if (selectedItem != null)
                {
                    // Files already ending in .crt, .cer or .der (case ignored) are opened
                    // directly with the associated shell program.
                    var fileExtensions = new List<string>() { "crt", "cer", "der" };
                    var filePathMatchesExtension = false;
                    foreach (var fileExtension in fileExtensions)
                    {
                        if (selectedItem.FileName.EndsWith($".{fileExtension}", StringComparison.InvariantCultureIgnoreCase))
                        {
                            filePathMatchesExtension = true;
                            break;
                        }
                    }
                    if (filePathMatchesExtension)
                    {
                        ProcessHelper.OpenPath(selectedItem.FileName);
                    }
                    else
                    {
                        // Any other file is exported next to itself under the same base name with
                        // a .crt extension, e.g. certs/client.pfx becomes certs/client.crt, so the
                        // shell can open it as a certificate.
                        var newCertFileName = selectedItem.FileName.Remove(selectedItem.FileName.LastIndexOf(".", StringComparison.InvariantCulture));
                        var certificateFilePath = newCertFileName + ".crt";
                        selectedItem.ExportToCertFile(certificateFilePath);
                        if (certificateFilePath != null && File.Exists(certificateFilePath))
                        {
                            ProcessHelper.OpenPath(certificateFilePath);
                            // Waits one second after opening so the external viewer can read the
                            // temporary .crt file before it is deleted.
                            await Task.Delay(1000).ConfigureAwait(false);
                            File.Delete(certificateFilePath);

                            return;
                        }
                    }
                }

                // Reached when no row is selected or when the exported .crt file cannot be found,
                // so the user gets a warning instead of a viewer.
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("ManageX509CertificatesDialog_UnableToOpenCertificateFile_"));
            }).ConfigureAwait(false);
        }

        private async void OnExportItemClick(object sender, System.Windows.RoutedEventArgs args)
        {
            await this.TryRunAsync(async () =>
            {
                if (CertificatesGrid.SelectedValue is DirectoryX509Certificate2 selectedItem)
                {
                    // The default file name uses the friendly name, or the subject when that is
                    // empty, followed by the thumbprint in brackets, e.g. Server[AB12…].
                    var cn = string.IsNullOrEmpty(selectedItem.FriendlyName) ? selectedItem.Subject : selectedItem.FriendlyName;
                    var dialog = new SaveFileDialog
                    {
                        FileName = $"{cn}[{selectedItem.Thumbprint}]",
                        DefaultExt = ".crt",
                        Filter = string.Format("{0} (*.{1})|*.{1}|{2} (*.{3})|*.{3}|All files (*.*)|*.*",
                            "Certificate File",
                            "crt",
                            "Certificate Archive",
                            "pfx"),
                        InitialDirectory = FileDialogHelper.GetFileDialogPath(),
                        Title = ResourcesHelper.GetValue("_General_WhereDoYouWantToSaveTheFile_"),
                        AddExtension = true,
                        RestoreDirectory = true
                    };
                    if (dialog.ShowDialog(this) == true)
                    {
                        // A .pfx archive carries the private key, so it is saved under a password
                        // the user gives; a cancelled prompt saves nothing.
                        string password = null;
                        // A password is asked for only when the target ends in .pfx and the
                        // certificate holds a private key; in every other case SaveToCertFile
                        // receives a null password.
                        if (dialog.FileName.EndsWith(".pfx", StringComparison.Ordinal) && selectedItem.HasPrivateKey)
                        {
                            var passwordDialog = new PasswordGetDialog { Owner = this };
                            if (passwordDialog.ShowDialog() != true)
                            {
                                return;
                            }
                            password = passwordDialog.Password;
                        }
                        selectedItem.SaveToCertFile(dialog.FileName, password);
                    }
                }
            }).ConfigureAwait(false);
        }

        private void OnTrustItemClick(object sender, System.Windows.RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                var grid = CertificatesGrid;
                var certificate = grid.SelectedValue as DirectoryX509Certificate2;
                if (certificate != null)
                {
                    // The trust operation works on the certificate files in the package's
                    // temporary folder; the grid selection is cleared first and the list is
                    // reloaded afterwards to show the new state.
                    string tempFolder = MainWindow.Current.ViewModel.TempPackageFolderPath;
                    grid.SelectedItem = null;
                    X509CertificateHelper.TrustCertificate(tempFolder, certificate);

                    LoadCertificates();
                }
            });
        }

        private void OnRevokeItemClick(object sender, System.Windows.RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                var grid = CertificatesGrid;
                var certificate = grid.SelectedValue as DirectoryX509Certificate2;
                if (certificate != null)
                {
                    // Revoking follows the same steps as trusting: clear the grid selection, call
                    // the helper on the temporary folder, then reload the grid.
                    string tempFolder = MainWindow.Current.ViewModel.TempPackageFolderPath;
                    grid.SelectedItem = null;
                    X509CertificateHelper.RevokeCertificate(tempFolder, certificate);

                    LoadCertificates();
                }
            });
        }

        private void OnDeleteItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var grid = CertificatesGrid;
                var certificate = grid.SelectedValue as DirectoryX509Certificate2;
                if (certificate != null)
                {
                    if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("ManageX509CertificatesDialog_DoYouReallyWantToDeleteTheCertificate_")))
                    {
                        string tempFolder = MainWindow.Current.ViewModel.TempPackageFolderPath;
                        grid.SelectedItem = null;


                        // The certificate's own saved store wins, then the remembered store; only
                        // when neither is known is the user asked a second time whether to delete
                        // it from every checked store.
                        if ((certificate.SavedStore ?? _selectedStore) is StoreName selectedStore)
                        {
                            X509CertificateHelper.DeleteCertificateFile(_selectedType, selectedStore, tempFolder, certificate.Thumbprint);
                        }
                        else if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("ManageX509CertificatesDialog_NoSingleCertificateStoreSpecified_DeleteTheCertificateFromAl")))
                        {
                            // Each store is tried on its own and failures are ignored, so one
                            // store that lacks the file does not stop deletion from the remaining
                            // stores.
                            foreach (var store in GetSelectedStores())
                            {
                                try
                                {
                                    X509CertificateHelper.DeleteCertificateFile(_selectedType, store, tempFolder, certificate.Thumbprint);
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Reloads after a confirmed delete whichever path was taken; if the user
                        // declines the first prompt nothing is deleted or reloaded.
                        LoadCertificates();
                    }
                }
            });
        }

        private void OnCreateButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var dialog = new NewOpcUaClientCertificateDialog
                {
                    Owner = this
                };
                if (dialog.ShowDialog() == true)
                {
                    // New certificates always go into the My store of the currently chosen type,
                    // and the reload passes the new thumbprint so it is selected when the
                    // remembered store is also known.
                    X509CertificateHelper.AddCertificate(_selectedType, StoreName.My, MainWindow.Current.ViewModel.TempPackageFolderPath, dialog.NewCertificate);
                    LoadCertificates(dialog.NewCertificate.Thumbprint);
                }
            });
        }

        private void OnImportButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The import dialog starts from the current type and remembered store, but the
                // certificate is added to whatever type and store the user chose there.
                var dialog = new ImportX509CertificateDialog(_selectedType, _selectedStore)
                {
                    Owner = this
                };
                if (dialog.ShowDialog() == true)
                {
                    var thumbprint = X509CertificateHelper.AddCertificate(dialog.Type, dialog.Store, MainWindow.Current.ViewModel.TempPackageFolderPath, dialog.Certificate);

                    LoadCertificates(thumbprint);
                }
            });
        }

        private void OnSelectButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // A selected certificate becomes the result; with no row selected, all result
                // properties and the remembered store are reset to null, which is how
                // select-nothing is returned.
                if (CertificatesGrid.SelectedIndex >= 0 && CertificatesGrid.SelectedItem is DirectoryX509Certificate2 directoryX509Certificate)
                {
                    this.Thumbprint = directoryX509Certificate.Thumbprint;
                    this._selectedStore = directoryX509Certificate.SavedStore;
                    this.SubjectName = directoryX509Certificate.SubjectName.Name;
                    this.Certificate = directoryX509Certificate;
                }
                else if (CertificatesGrid.SelectedIndex < 0)
                {
                    this.Thumbprint = null;
                    this._selectedStore = null;
                    this.SubjectName = null;
                    this.Certificate = null;
                }

                // Closes the dialog with a positive result even when both branches above were
                // skipped.
                this.DialogResult = true;
            });
        }

        private void OnCloseButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // If a certificate was remembered but can no longer be found in the My store of
                // the current type, an error is shown and the dialog stays open, so the caller is
                // never handed a thumbprint for a deleted certificate without a warning.
                if (!string.IsNullOrEmpty(Thumbprint) && X509CertificateHelper.GetCertificate(_selectedType, StoreName.My, MainWindow.Current.ViewModel.TempPackageFolderPath, Thumbprint) == null)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("ManageX509CertificatesDialog_ThePreviouslySelectedCertificateWasDeleted_"));
                    return;
                }

                this.DialogResult = false;
            });
        }

        /// <summary>
        /// Combines the certificates of every checked store for the current type into one
        /// collection; with no store checked the result is empty.
        /// </summary>
        private DirectoryX509Certificate2Collection GetCertificates()
        {
            try
            {
                var certificates = new DirectoryX509Certificate2Collection();
                var tempFolder = MainWindow.Current.ViewModel.TempPackageFolderPath;

                foreach (var store in GetSelectedStores())
                {
                    certificates.AddRange(X509CertificateHelper.GetCertificates(_selectedType, store, tempFolder));
                }
                return certificates;
            }
            catch (DirectoryNotFoundException)
            {
                return new DirectoryX509Certificate2Collection();
            }
        }

        /// <summary>
        /// Refills the grid and reselects a certificate: the thumbprint argument wins over the
        /// remembered Thumbprint, and the store argument over _selectedStore, e.g. after an import
        /// the new thumbprint is used with the remembered store.
        /// </summary>
        private void LoadCertificates(string? thumbprint = null, StoreName? store = null)
        {
            CertificatesGrid.ItemsSource = GetCertificates();
            if (CertificatesGrid.Items.Count > 0)
            {
                thumbprint = string.IsNullOrEmpty(thumbprint) ? Thumbprint : thumbprint;
                // Reselection is tried only when some store is known, because a thumbprint alone
                // is not enough to find the entry in the combined list.
                if ((store ?? _selectedStore) is StoreName selectedStore)
                {
                    var selectedIndex = ((DirectoryX509Certificate2Collection)CertificatesGrid.ItemsSource).IndexOf(((DirectoryX509Certificate2Collection)CertificatesGrid.ItemsSource).Find(thumbprint, selectedStore));
                    CertificatesGrid.SelectedIndex = selectedIndex;
                }
            }

            try
            {
                RestartWarningGrid.Visibility = System.Windows.Visibility.Collapsed;
                // The restart warning applies only when local machine certificates can be shown;
                // it checks every StoreName value, not just the checked toggles, and appears once
                // any store holds a certificate.
                if (_type == CertificateType.All || _type == CertificateType.LocalMachine)
                {
                    // Show that in case of local machine certificates, a restart is needed when at least one certificate exists
                    foreach (var storeName in Enum.GetValues(typeof(StoreName)))
                    {
                        if (X509CertificateHelper.GetCertificates(CertificateType.LocalMachine, (StoreName)storeName, MainWindow.Current.ViewModel.TempPackageFolderPath).Count > 0)
                        {
                            RestartWarningGrid.Visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Passes a mouse-wheel event on to the parent of the sending panel or control so the
        /// enclosing element can scroll even when the inner one would otherwise take the wheel.
        /// </summary>
        private void HandoverMouseWheel(object? sender, MouseWheelEventArgs e)
        {
            try
            {
                if (!e.Handled)
                {
                    // The original event is marked handled so the inner element does not also act
                    // on it, and a copy with the same device, timestamp and delta is raised on the
                    // parent instead.
                    e.Handled = true;
                    var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                    {
                        RoutedEvent = MouseWheelEvent,
                        Source = sender
                    };
                    var parent = (sender as Panel)?.Parent as System.Windows.UIElement ?? (sender as Control)?.Parent as System.Windows.UIElement;
                    // When the sender has no parent, this call throws and the catch below ignores
                    // it, so the wheel turn is simply lost.
                    parent.RaiseEvent(eventArg);
                }
            }
            catch
            {
                // if an error occurs ... try ignore, as it does not really matter
            }
        }

        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            this.TryRun(() =>
            {
                // Opens the link target through the shell and marks the navigation handled so the
                // hyperlink itself does not navigate.
                ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
                e.Handled = true;
            });
        }

        /// <summary>
        /// Builds the list of checked stores in the fixed order My, Root, TrustedPeople,
        /// Disallowed; the null-conditional checks let it run while some toggles are not yet
        /// assigned, returning only stores whose toggles exist and are checked.
        /// </summary>
        private List<StoreName> GetSelectedStores()
        {
            var stores = new List<StoreName>();
            if (MyToggleButton?.IsChecked == true)
            {
                stores.Add(StoreName.My);
            }
            if (RootToggleButton?.IsChecked == true)
            {
                stores.Add(StoreName.Root);
            }
            if (TrustedPeopleToggleButton?.IsChecked == true)
            {
                stores.Add(StoreName.TrustedPeople);
            }
            if (DisallowedToggleButton?.IsChecked == true)
            {
                stores.Add(StoreName.Disallowed);
            }

            return stores;
        }

        #endregion
    }
}
