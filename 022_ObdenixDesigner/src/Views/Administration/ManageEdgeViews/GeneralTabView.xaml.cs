/*
 * Code-behind for a tab that edits one edge device's general settings: its name, restart and
 * shutdown, the cloud connection, the cloud id, the cloud hub address and the data-signing
 * certificate. Loading copies the device name into the view model and renders the certificate
 * text. Saving checks the name as a hostname, sends a changed name to the device inside
 * TaskRunner, and then writes it back to Device. The one CancellationTokenSource is created when
 * the tab is activated, cancelled when the device stops or the view unloads, and recreated when
 * the device runs again; restart and shutdown pass its token. Certificate export, import and
 * creation read or write the store on ObdenixEdgeManageDialog.Current, keyed by EdgeId, and then
 * refresh the text.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageEdge;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    /// <summary>
    /// Interaction logic for GeneralTabView.xaml
    /// </summary>
    public partial class GeneralTabView
    {
        #region variables

        /// <summary>
        /// Token source for restart and shutdown requests. It is replaced on tab activation and
        /// when the device runs again, cancelled and cleared when the device stops, and cancelled
        /// on unload.
        /// </summary>
        private CancellationTokenSource _cts;

        #endregion
        #region properties

        public override bool IsSavableTab => true;

        internal GeneralTabViewModel ViewModel { get; private set; }

        #endregion
        #region constructurs

        internal GeneralTabView()
        {
            InitializeComponent();

            this.Unloaded += GeneralTabView_Unloaded;

            // The view model gets this view and the Device value current at construction, and it
            // becomes the binding source for the XAML.
            this.ViewModel = new GeneralTabViewModel(this, this.Device);
            this.DataContext = this.ViewModel;

            this.SetUIPermissions();
        }

        #endregion
        #region methods

        /// <summary>
        /// Change tracking is left entirely to the view model.
        /// </summary>
        public override bool HasChanges()
        {
            return this.ViewModel.HasChanges();
        }

        /// <summary>
        /// The lambda is async but never awaits, so both steps complete synchronously inside
        /// TryRunAsync.
        /// </summary>
        public override async Task LoadDataAsync()
        {
            await this.TryRunAsync(async () =>
            {
                // Seeds the editable name from the device, so SaveDataAsync starts with no rename
                // pending.
                this.ViewModel.EdgeName = this.Device.Name;
                this.LoadDataCertificateInformation();
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Each activation installs a fresh token source, which restart and shutdown then read
        /// through _cts.Token.
        /// </summary>
        public override void OnTabActivated()
        {
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Disables the whole grid while the device is stopped and cancels any pending restart or
        /// shutdown call. When the device runs again, the grid's disabled state marks a real
        /// stop-to-run change, so repeated running notifications do not reload.
        /// </summary>
        public override async void OnDeviceStateChanged(bool isRunning)
        {
            if (!isRunning)
            {
                this.MainGrid.IsEnabled = false;
                if (_cts != null)
                {
                    _cts.Cancel();
                    // Set to null so that a second stop notification skips the cancel.
                    _cts = null;
                }
            }
            else
            {
                if (!this.MainGrid.IsEnabled)
                {
                    //when edge starts again 
                    _cts = new CancellationTokenSource();
                    this.MainGrid.IsEnabled = true;
                    // Reloads the name and certificate text after the controls are enabled again.
                    await LoadDataAsync().ConfigureAwait(false);
                }
            }
        }

        private void SetUIPermissions()
        {
        }

        private void CloseAllWindows()
        {
            ParentWindow.TryRun(delegate()
            {
                for (int i = Application.Current.Windows.Count - 1; i > 0; i--)
                    Application.Current.Windows[i].Close();
            });
        }

        #endregion


        #region events methods

        /// <summary>
        /// An empty or whitespace name is rejected first, then a name that NetworkIdentifierHelper
        /// does not accept as a hostname. In each case the textbox gets focus and false is returned
        /// before any device call.
        /// </summary>
        public override async Task<bool> SaveDataAsync()
        {
            if (this.EdgeName.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("Edge_GeneralTabView_TheEdgeNameMustNotBeEmpty"));
                this.EdgeName.Focus();
                return false;
            }

            if (NetworkIdentifierHelper.IsValidHostname(this.EdgeName.Text) == false)
            {
                MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("Edge_GeneralTabView_TheEdgeNameIsNotAValidHostname"));
                this.EdgeName.Focus();
                return false;
            }

            var runResult = await TaskRunner.RunAsync(this.ParentWindow, 
                ResourcesHelper.GetValue("_General_Saving_"), async cancellationToken =>
                {
                    // The comparison ignores case, so changing only the letter case, e.g. edge01
                    // to EDGE01, sends nothing to the device.
                    if (string.Equals(this.Device.Name, this.ViewModel.EdgeName, StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        var newName = this.ViewModel.EdgeName;
                        await EdgeHelper.SetDeviceNameAsync(this.Device, newName, cancellationToken).ConfigureAwait(false);
                        // Device.Name is updated only after the device call returns, so a call
                        // that throws leaves the old name in place.
                        this.Device.Name = newName;
                    }
                }).ConfigureAwait(true);

            // Handle's boolean result becomes the save result, and its callback turns the name
            // edit toggle off.
            var ret = runResult.Handle(() =>
            {
                this.edgeNameEditToggleBtn.IsChecked = false;
            });

            return ret;
        }

        #endregion

        private void GeneralTabView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cancels any outstanding restart or shutdown wait when the view unloads; _cts may
            // already be null after a stop.
            this.ParentWindow.TryRun(() => { _cts?.Cancel(); });
        }

        /// <summary>
        /// Asks for confirmation and then awaits the device call with the tab's token. A
        /// cancellation caused by a stop or unload is ignored. Other errors are shown through the
        /// dispatcher because, after ConfigureAwait(false), the continuation may run off the UI
        /// thread.
        /// </summary>
        private async void OnRestartButtonClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBoxHelper.Confirm(this.ParentWindow, ResourcesHelper.GetValue("Edge_GeneralTabView_DoYouReallyWantToRestartTheEdge")))
                {
                    await EdgeHelper.RestartDeviceAsync(Device, _cts.Token).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception ex)
            {
                this.ParentWindow.TryRunWithDispatcher(() =>
                {
                    MessageBoxHelper.ShowError(this.ParentWindow, ex);
                });
            }
        }

        /// <summary>
        /// Same flow as restart, but the confirmation text warns that the designer cannot start the
        /// edge again.
        /// </summary>
        private async void OnShutDownButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBoxHelper.Confirm(this.ParentWindow, ResourcesHelper.GetValue("Edge_GeneralTabView_ItIsNotPossibleToStartTheEdgeFromTheDesignerAgain_DoYouReally")))
                {
                    await EdgeHelper.ShutdownDeviceAsync(Device, _cts.Token).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception ex)
            {
                this.ParentWindow.TryRunWithDispatcher(() =>
                {
                    MessageBoxHelper.ShowError(this.ParentWindow, ex);
                });
            }
        }

        /// <summary>
        /// Opens the button's own context menu just below it on a normal click, instead of waiting
        /// for the usual right-click.
        /// </summary>
        private void OnUpdateButtonClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var ctxMenu = btn.ContextMenu;
            ctxMenu.PlacementTarget = btn;
            ctxMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            ctxMenu.IsOpen = true;
        }

        /// <summary>
        /// Sends the toggled cloud-connection state and then refreshes the cloud info from the
        /// device. Device.CloudConnectionEnabled is assigned only when the refresh succeeds.
        /// </summary>
        private async void CloudConnection_Click(object sender, RoutedEventArgs e)
        {
            await this.ParentWindow.TryRunAsync(async () =>
            {
                // A null IsChecked, which is the indeterminate state of a three-state toggle, does
                // nothing.
                if (sender is System.Windows.Controls.Primitives.ToggleButton cb && cb.IsChecked != null)
                {
                    var isChecked = cb.IsChecked.GetValueOrDefault();
                    
                    var runResult = await TaskRunner.RunAsync(this.ParentWindow, 
                        ResourcesHelper.GetValue("GeneralTabView_SendingInformation"),
                        async cancellationToken =>
                        {
                            await EdgeHelper.SetEdgeCloudConnectionAsync(this.Device, isChecked, cancellationToken).ConfigureAwait(false);
                        }).ConfigureAwait(true);

                    if (runResult.Handle() == false)
                    {
                        // On a failed send the value is flipped back, e.g. checking the box sends
                        // true and a failure stores false.
                        isChecked = isChecked == false;
                        e.Handled = true;
                    }

                    runResult = await TaskRunner.RunAsync(this.ParentWindow,
                        ResourcesHelper.GetValue("_General_LoadingData_"), async cancellationToken =>
                        {
                            await this.Device.RetrieveCloudInfoAsync(cancellationToken).ConfigureAwait(false);
                        }).ConfigureAwait(true);

                    if (runResult.Handle())
                        this.Device.CloudConnectionEnabled = isChecked;
                }
            });
        }

        /// <summary>
        /// Asks for confirmation, requests a new cloud id from the device, and stores it on Device
        /// only when Handle reports success, so a failed call keeps the old id.
        /// </summary>
        private async void RecreateCloudId_Click(object sender, RoutedEventArgs e)
        {
            await this.ParentWindow.TryRunAsync(async () =>
            {
                if (MessageBoxHelper.Confirm(this.ParentWindow, ResourcesHelper.GetValue("GeneralTabView_DoYouReallyWantToRenewTheCloudId")) == false)
                    return;

                string newCloudId = null;
                var runResult = await TaskRunner.RunAsync(this.ParentWindow,
                     ResourcesHelper.GetValue("_General_LoadingData_"), 
                     async cancellationToken =>
                     {
                         newCloudId = await EdgeHelper.RecreateCloudIdAsync(this.Device, cancellationToken);
                     }).ConfigureAwait(true);

                if (runResult.Handle()) 
                    this.Device.CloudId = newCloudId;
            });
        }

        /// <summary>
        /// Copies the current cloud id to the clipboard, with any error routed through TryRun.
        /// </summary>
        private void OnCopyBoxCloudIdButtonClick(object sender, RoutedEventArgs e)
        {
            this.ParentWindow.TryRun(() =>
            {
                ClipboardHelper.SetText(this.Device.CloudId);
            });
        }

        /// <summary>
        /// Switches the device's cloud hub address between two fixed literals: a checked box
        /// selects the first one and an unchecked box the second.
        /// </summary>
        private async void OnCloudHubUrlCheckboxChanged(object sender, RoutedEventArgs e)
        {
            await this.ParentWindow.TryRunAsync(async () =>
            {
                if (sender is CheckBox cb && cb.IsChecked != null)
                {
                    var isChecked = cb.IsChecked.GetValueOrDefault();

                    if (false == MessageBoxHelper.Confirm(this.ParentWindow, 
                        ResourcesHelper.GetValue("GeneralTabView_DoYouReallyWantToChangeTheHubCloudUrl")))
                    {
                        // Reverts the bound flag when the user declines, e.g. a click that checked
                        // the box sets IsCloudHubUrlDev back to false.
                        this.ViewModel.IsCloudHubUrlDev = isChecked == false;
                        e.Handled = true;
                        return;
                    }

                    var runResult = await TaskRunner.RunAsync(this.ParentWindow,
                        ResourcesHelper.GetValue("_General_LoadingData_"),
                        async cancellationToken =>
                        {
                            var value = isChecked ? 
                                 "http://203.0.113.10:16545" : "https://hub.cloudvendor.example";

                            await Device.SetCloudHubUrlAsync(value, cancellationToken).ConfigureAwait(false);

                        }).ConfigureAwait(true);

                    var ret = runResult.Handle();
                    if (ret == false)
                    {
                        // A failed call reverts the flag in the same way, so the box keeps showing
                        // the address the device still has.
                        this.ViewModel.IsCloudHubUrlDev = isChecked == false;
                        e.Handled = true;
                    }
                }
            });
        }


        

        /// <summary>
        /// Writes the stored data-signing certificate for this EdgeId to a .crt file, named with a
        /// fixed prefix plus EdgeId.
        /// </summary>
        private async void OnExportButtonClickAsync(object sender, RoutedEventArgs args)
        {
            await this.ParentWindow.TryRunAsync(async () =>
            {
                var cert = ObdenixEdgeManageDialog.Current.GetEdgeDataSigningCertificate(this.Device.EdgeId);

                var dlg = new SaveFileDialog
                {
                    FileName = $"ObdenixEdgeDataSigning-{ this.Device.EdgeId}",
                    DefaultExt = ".crt",
                    Filter = "{0} (*.{1})|*.{1}|All files (*.*)|*.*".ReplaceWith("Certificate File", "crt"),
                    InitialDirectory = FileDialogHelper.GetFileDialogPath(),
                    Title = ResourcesHelper.GetValue("_General_WhereDoYouWantToSaveTheFile_"),
                    AddExtension = true,
                    RestoreDirectory = true
                };

                if (dlg.ShowDialog(this.ParentWindow).GetValueOrDefault())
                {
                    // X509ContentType.Cert exports only the public certificate, without a private
                    // key.
                    byte[] exportedData = cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert);

                    // FileMode.Create overwrites a file that already has the chosen name.
                    using (FileStream fs = File.Open(dlg.FileName, FileMode.Create))
                    {
                        await fs.WriteAsync(exportedData.AsMemory(0, exportedData.Length)).ConfigureAwait(false);
                        fs.Close();
                    }
                }
            }).ConfigureAwait(true);
        }
        
        /// <summary>
        /// Loads a certificate from the chosen file into the store for this EdgeId. The text is
        /// refreshed even when the dialog is cancelled.
        /// </summary>
        private async void OnImportButtonClickAsync( object sender, RoutedEventArgs args)
        {
            await this.ParentWindow.TryRunAsync(async () =>
            {
                var dlg = new OpenFileDialog
                {
                    InitialDirectory = FileDialogHelper.GetFileDialogPath(),
                    Title = ResourcesHelper.GetValue("ImportX509CertificateDialog_OpenClientCertificateFile"),
                    AddExtension = true,
                    RestoreDirectory = true,
                    Filter = "Certificate Files (*.crt;*.cer;*.der;*.pem;*.pfx;*.p12;*.p7b)|*.crt;*.cer;*.der;*.pem;*.pfx;*.p12;*.p7b|All Files (*.*)|*.*",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Multiselect = false,
                    ValidateNames = true
                };
                
                if (dlg.ShowDialog(this.ParentWindow).GetValueOrDefault())
                {
                    // Existence is checked again after the dialog closes, because the file can
                    // disappear between selection and read.
                    if (false == File.Exists(dlg.FileName))
                    {
                        MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("GeneralTabView_CertificateFileNotFound"));
                        return;
                    }

                    // The constructor is given only the path, so the certificate is read from the
                    // file without a password.
                    var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(dlg.FileName);
                    ObdenixEdgeManageDialog.Current.SetEdgeDataSigningCertificate(this.Device.EdgeId, cert);
                }

                LoadDataCertificateInformation();
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Asks the device to create a new data-signing certificate and stores it only when Handle
        /// reports success. The text is refreshed either way, so it always shows the current store
        /// entry.
        /// </summary>
        private async void OnCreateNewButtonClickAsync(object sender, RoutedEventArgs args)
        {
            await this.ParentWindow.TryRunAsync(async () =>
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;

                var runResult = await TaskRunner.RunAsync(this.ParentWindow, ResourcesHelper.GetValue("GeneralTabView_CreatingNewCertificate"), async cancellationToken =>
                {
                    cert = await EdgeHelper.CreateNewEdgeDataSigningCertificateAsync(this.Device, cancellationToken).ConfigureAwait(false);
                }).ConfigureAwait(true);

                if (runResult.Handle())
                {
                    ObdenixEdgeManageDialog.Current.SetEdgeDataSigningCertificate(this.Device.EdgeId, cert);
                }

                LoadDataCertificateInformation();
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Builds the certificate text. When the dialog is not open or the store has no entry, it
        /// uses the no-certificate resource. Otherwise it uses the first comma-separated part of
        /// the subject and the expiry date, e.g. a subject of CN=edge01, O=Example shows as
        /// CN=edge01.
        /// </summary>
        private void LoadDataCertificateInformation()
        {
            var cert = ObdenixEdgeManageDialog.Current?.GetEdgeDataSigningCertificate(this.Device.EdgeId);
            var certInfo = ResourcesHelper.GetValue("GeneralTabView_NoCertificateAvailable");
            // In the custom format the slash becomes the current culture's date separator, so day
            // 5 of month 3 shows as 05/03 followed by the four-digit year.
            if (cert != null) certInfo =
                ResourcesHelper.GetValue("GeneralTabView_0_ValidUntil_1_",
                    cert.SubjectName.Name.Split(',').First(),
                    cert.NotAfter.ToString("dd/MM/yyyy"));

            this.DataSigningCertificateInformationTextBlock.Text = certInfo;
        }
    }
}
