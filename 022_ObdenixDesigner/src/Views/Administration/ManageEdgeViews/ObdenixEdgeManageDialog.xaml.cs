/*
 * Runs the window for managing edge devices. The window publishes itself through a static Current,
 * binds a view model that holds the device list, and polls each device for its status on a
 * background timer. Selecting a device in the list shows a fresh tabs view and checks that
 * device's cloud data signing certificate against a cache keyed by EdgeId, which is loaded from
 * app data on Loaded. The user is asked before a new or unverifiable certificate is trusted.
 * Closing saves the devices and certificates, disposes the certificates, then cancels the shared
 * token and stops the timer.
 */
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageEdge;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    public partial class ObdenixEdgeManageDialog : ObdenixWindow
    {
        /// <summary>
        /// Set to the most recently constructed dialog, so other code can reach the open window,
        /// its certificate cache and its message box helpers.
        /// </summary>
        public static ObdenixEdgeManageDialog Current { get; private set; }

        internal ObdenixEdgeManageDialogViewModel ViewModel { get; private set; }

        public TabsView TabsView { get; private set; }


        /// <summary>
        /// One token for the whole dialog. It is shared with the view model, the status polling and
        /// the certificate fetch, and is cancelled in OnClosing.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set when this handler itself moves the selection back in select mode, so the
        /// SelectionChanged event that move raises is ignored once.
        /// </summary>
        private bool _selectionChanged;

        /// <summary>
        /// A System.Threading.Timer, so its ticks run on a thread-pool thread, not the UI thread.
        /// </summary>
        private Timer _updateDevicesTimer;

        /// <summary>
        /// Certificates for verifying cloud data, keyed by EdgeId. The field is null until OnLoaded
        /// fills it, and the dialog owns and disposes every certificate it holds.
        /// </summary>
        private Dictionary<string, X509Certificate2> _edgeDataCertificates;

        public ObdenixHubInfo UserHubInfo { get; }


        public ObdenixEdgeManageDialog()
        {
            // Published before anything else in the constructor, so Current points at this window
            // while it is being built.
            Current = this;

            _cts = new CancellationTokenSource();
            UserHubInfo = MainWindow.Current.ViewModel.ObdenixHubInfo;

            InitializeComponent();

            // Built after InitializeComponent, so the view model can use the dialog's named
            // elements.
            ViewModel = new ObdenixEdgeManageDialogViewModel(this, _cts);
            DataContext = ViewModel;

            // First tick after 100 ms, then one every 5000 ms until the timer is disposed in
            // OnClosing.
            _updateDevicesTimer = new Timer(OnUpdateDevicesTimerTick, null, 100, 5000);
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // Until this runs, GetEdgeDataSigningCertificate and SetEdgeDataSigningCertificate
                // throw, because the cache is still null.
                _edgeDataCertificates = AppdataHelper.LoadObdenixEdgeDataCertificates();
            });
        }

        private void OnUpdateDevicesTimerTick(object state)
        {
            try
            {
                foreach (var device in ViewModel.Devices)
                {
                    // Each retrieval is started but not awaited, so one slow device doesn't hold
                    // up the others or the next tick.
                    device.StartRetrieveEdgeInfoAsync(UserHubInfo, _cts.Token);
                }
            }
            catch
            {
                //Nothing to do here
            }
        }

        private void OnMenuButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                var button = sender as Button;
                var menu = button.ContextMenu;
                // Opens the button's own context menu on a left click, placed to the left of the
                // button.
                menu.PlacementTarget = button;
                menu.Placement = PlacementMode.Left;
                menu.IsOpen = true;
            });
        }

        private void MenuButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the mouse-down handled, so it travels no further in WPF routing.
            e.Handled = true;
        }

        private async void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await WindowExtensions.TryRunAsync(this, async () =>
            {
                // Swallows the one event raised by the selection being moved back below.
                if (_selectionChanged)
                {
                    _selectionChanged = false;
                    return;
                }

                if (e.AddedItems.Count == 0)
                    return;

                // In select mode the single-selection list must not change, so the previous device
                // is put back. Example: moving from A to B gives AddedItems [B] and RemovedItems
                // [A], so SelectedDevice is set back to A. The event that causes is skipped by the
                // flag. If no item was removed, the selection is cleared instead.
                if (ViewModel.ViewMode == ManageEdgeViewMode.SelectEdgeMode)
                {
                    _selectionChanged = true;

                    ViewModel.SelectedDevice = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as ObdenixEdgeDevice : null;
                }
                else
                {
                    // Clear tab selections to prevent stale tab context issues when switching devices or returning to the page
                    ViewModel.SelectedTab = null;

                    // A new TabsView per selection, so no state from the previous device's tabs
                    // carries over.
                    this.TabsView = new TabsView();
                    mainContent.Content = TabsView;

                    // Runs on the UI thread, because the check may show confirmation dialogs over
                    // this window.
                    await CheckDataSigningCertificate(ViewModel.SelectedDevice).ConfigureAwait(true);
                }
            });
        }
        private async void OnCancelButtonClickAsync(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window, which runs OnClosing.
            DialogResult = false;
        }

        private async void OnClosing(object sender, CancelEventArgs e)
        {
            await WindowExtensions.TryRunAsync(this, async () =>
            {
                await MessageBrokerService.DisconnectAllAsync().ConfigureAwait(false);

                ViewModel.SelectedDevice = null;

                // Copies the devices into a new collection so they are saved as a whole.
                var deviceCollection = new ObdenixEdgeDeviceCollection();

                foreach (var d in ViewModel.Devices)
                {
                    deviceCollection.Add(d);
                }
                
                deviceCollection.Save();

                // Save all data signing certificates (even ones that haven't been used in this session)
                AppdataHelper.SaveObdenixEdgeDataCertificates(_edgeDataCertificates);

                if (_edgeDataCertificates != null)
                {
                    foreach (var certificate in _edgeDataCertificates)
                    {
                        certificate.Value.Dispose();
                    }
                }

                // Cancelled last, after the devices and certificates are saved. This stops pending
                // retrievals, and disposing the timer stops further polling.
                _cts.Cancel();
                _updateDevicesTimer.Dispose();
            });
        }

        private async void OnAddEdgeClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new SelectDeviceDialog { Owner = this };

                // A closed or cancelled sub-dialog returns null or false, and nothing changes.
                if (!(dialog.ShowDialog() ?? false)) return;

                // Devices are matched by exact, case-sensitive name. A name that is already listed
                // updates that device instead of adding a duplicate.
                var existingDevice =
                    ViewModel.Devices.FirstOrDefault(d =>
                        d.Name.Equals(dialog.EdgeDevice.Name, StringComparison.InvariantCulture));

                ObdenixEdgeDevice addedOrEditedDevice;
                // The existing object is updated field by field rather than replaced, so the list
                // and any bindings keep the same instance.
                if (existingDevice != null)
                {
                    existingDevice.IPAddress = dialog.EdgeDevice.IPAddress;
                    existingDevice.Message = dialog.EdgeDevice.Message;
                    existingDevice.Password = dialog.EdgeDevice.Password;

                    existingDevice.EdgeServiceVersion = dialog.EdgeDevice.EdgeServiceVersion;
                    existingDevice.ManagementServiceVersion = dialog.EdgeDevice.ManagementServiceVersion;
                    existingDevice.WebServiceVersion = dialog.EdgeDevice.WebServiceVersion;
                    existingDevice.EdgeType = dialog.EdgeDevice.EdgeType;
                    existingDevice.State = dialog.EdgeDevice.State;
                    existingDevice.Name = dialog.EdgeDevice.Name;
                    existingDevice.Port = dialog.EdgeDevice.Port;
                    existingDevice.EdgeId = dialog.EdgeDevice.EdgeId;
                    existingDevice.Group = dialog.EdgeDevice.Group;
                    existingDevice.GroupOrder = dialog.EdgeDevice.GroupOrder;
                    existingDevice.UseIpAddress = dialog.EdgeDevice.UseIpAddress;
                    existingDevice.Username = dialog.EdgeDevice.Username;

                    addedOrEditedDevice = existingDevice;
                }
                else
                {
                    ViewModel.AddDevice(dialog.EdgeDevice);
                    addedOrEditedDevice = dialog.EdgeDevice;
                }

                // The grouped view and the group menus are rebuilt, because the device's Group or
                // GroupOrder may have changed.
                ViewModel.GroupedDevices.Refresh();
                ViewModel.CreateGroupsMenuItems();

                if (addedOrEditedDevice == null) return;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, "ObdenixEdgeManageDialog_SomethingWentWrongWhenInitializingObdenixEdge", ex);
            }
        }

        private void UpdateButton_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Cancels the right-click opening of the update menu, so it opens only through
            // OnUpdateButtonClick.
            e.Handled = true;
        }


        private void OnSelectMultEdgeMenuItemClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ViewMode = ManageEdgeViewMode.SelectEdgeMode;
        }


        private void OnCancelSelectMultEdgeModeButtonClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ViewMode = ManageEdgeViewMode.DefaultMode;
        }



        private void OnAddMultEdgeToGroupButtonClick(object sender, RoutedEventArgs e)
        {
            // The group menu items are rebuilt before the menu opens, so they match the current
            // groups.
            ViewModel.Update_AddMultEdgeToGroupContextMenuItems();

            var button = sender as Button;
            var menu = button.ContextMenu;
            menu.PlacementTarget = button;
            menu.Placement = PlacementMode.Bottom;
            menu.IsOpen = true;
        }


        private void OnUpdateButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var menu = button.ContextMenu;
            menu.PlacementTarget = button;
            menu.Placement = PlacementMode.Bottom;
            menu.IsOpen = true;
        }


        /// <summary>
        /// Refreshes the cached signing certificate for one device. The outcome depends on what the
        /// device returns and what is cached. Nothing returned: the cached certificate is
        /// validated. Nothing cached: the user is asked to trust the new one. Same certificate: the
        /// cached one is kept. Different certificate: it replaces the old one without asking if the
        /// old key signed it, otherwise only if the user agrees. In every case that reaches the
        /// end, the user is warned when no certificate remains or when it is no longer valid, and
        /// the cache is saved.
        /// </summary>
        private async Task CheckDataSigningCertificate(ObdenixEdgeDevice pbEdge)
        {

            // Edge1 should never have any certificates. Do nothing incase a device in the list is inconsistent
            if (pbEdge == null || pbEdge.EdgeType == ObdenixEdgeType.Edge1) return;

            if (pbEdge == null || !pbEdge.CloudConnectionEnabled)
                return;

            // The signature is over the new certificate and is checked with the old certificate,
            // which lets a key rollover be accepted without asking the user.
            var (newCertificate, signature) = await EdgeHelper.GetEdgeDataSigningCertificateAsync(pbEdge, _cts.Token).ConfigureAwait(true);

            var oldSigningCertificate = _edgeDataCertificates.ContainsKey(pbEdge.EdgeId) ? _edgeDataCertificates[pbEdge.EdgeId] : null;

            if (newCertificate != null)
            {
                // Validate and if needed update the locally cached certificate for verifying cloud access data
                if (oldSigningCertificate == null)
                {
                    // First time we connected to this edge - Ask if we should trust the new certificate and add it to the dictionary if we get agreement
                    if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("ObdenixEdgeManageDialog_ReceivedANewCertificateForCloudDataVerification") +
                                                        ResourcesHelper.GetValue("ObdenixEdgeManageDialog_DoYouWantToTrustTheCertificate_0_", newCertificate.Subject)))
                    {
                        _edgeDataCertificates.Add(pbEdge.EdgeId, newCertificate);
                    }
                }
                else if (!oldSigningCertificate.Equals(newCertificate))
                {
                    // We have a new certificate, new should replace the old and update the signature over the new public key with the private key of the old
                    if (EdgeHelper.CheckDataSigningCertificateUpdateSignature(newCertificate, oldSigningCertificate, signature))
                    {
                        // The old certificate is disposed once the cache no longer refers to it.
                        // Setting the local to null makes the lookup below read the replacement
                        // back.
                        _edgeDataCertificates[pbEdge.EdgeId] = newCertificate;
                        oldSigningCertificate.Dispose();
                        oldSigningCertificate = null;
                    }
                    else // The new certificate was not signed by the old certificate, so we need to verify what to do with the new certificate
                    {
                        if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("ObdenixEdgeManageDialog_TheNewCloudSigningDataCertificateCouldNotBeVerified") + 
                                                            ResourcesHelper.GetValue("ObdenixEdgeManageDialog_DoYouWantToTrustTheCertificate_0_", newCertificate.Subject)))
                        {
                            _edgeDataCertificates[pbEdge.EdgeId] = newCertificate;
                            oldSigningCertificate.Dispose();
                            oldSigningCertificate = null;
                        }
                    }
                }
            }
            
            // Null here means one of three things: the certificate was replaced, the user was
            // asked about a first certificate, or nothing was cached. The cache is read again so
            // the checks below see its current content.
            if (oldSigningCertificate == null)
            {
                // Even if we need to replace the certificate in case or a user not trusting a new certificate, to display errors, when nothing has changed - we need to fetch the same one again
                oldSigningCertificate = _edgeDataCertificates.ContainsKey(pbEdge.EdgeId) ? _edgeDataCertificates[pbEdge.EdgeId] : null;
            }

            // Reached, for example, when a first certificate was declined, or when the device
            // returned none and none was cached.
            if (oldSigningCertificate == null)
            {
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("ObdenixEdgeManageDialog_CertificateForSigningTheCloudDataNotAvailable"));
            }
            else if (!EdgeHelper.ValidateEdgeDataSigningCertificate(oldSigningCertificate))
            {
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("ObdenixEdgeManagDialog_CertificateForSigningTheCloudDataNotValidAnymore"));
            }

            // Save the certificates to Appdata
            AppdataHelper.SaveObdenixEdgeDataCertificates(_edgeDataCertificates);
        }


        /// <summary>
        /// Returns the cached data signing certificate for an Edge device, or null if there is none
        /// </summary>
        public X509Certificate2 GetEdgeDataSigningCertificate(string edgeId)
        {
            // An empty id gives null rather than a lookup.
            if (string.IsNullOrEmpty(edgeId))
            {
                return null;
            }

            if (_edgeDataCertificates == null)
            {
                // Thrown when this is called before OnLoaded has filled the cache.
                throw new NullReferenceException(nameof(_edgeDataCertificates));
            }

            if (!_edgeDataCertificates.ContainsKey(edgeId)) return null;

            // The dialog still owns the certificate it returns. It is disposed when replaced
            // through SetEdgeDataSigningCertificate or when the dialog closes.
            return _edgeDataCertificates[edgeId];
        }


        /// <summary>
        /// Overrides the cached data signing certificate for an Edge device and saves the certificates to Appdata
        /// </summary>
        public void SetEdgeDataSigningCertificate(string edgeId, X509Certificate2 certificate)
        {
            // An empty id is ignored, and nothing is saved.
            if (string.IsNullOrEmpty(edgeId))
            {
                return;
            }

            if (_edgeDataCertificates == null)
            {
                throw new NullReferenceException(nameof(_edgeDataCertificates));
            }

            if (_edgeDataCertificates.ContainsKey(edgeId))
            {
                var old = _edgeDataCertificates[edgeId];
                _edgeDataCertificates[edgeId] = certificate;
                // The replaced certificate is disposed, so callers must not keep using a reference
                // they got earlier. The dialog takes ownership of the new one.
                old.Dispose();
            }
            else
            {
                _edgeDataCertificates.Add(edgeId, certificate);
            }

            AppdataHelper.SaveObdenixEdgeDataCertificates(_edgeDataCertificates);
        }

        /// <summary>Asks the user a yes/no question over this dialog; true for yes.</summary>
        public bool Confirm(string text) => MessageBoxHelper.Confirm(this, text);

        /// <summary>Shows a message over this dialog.</summary>
        public void Show(string text) => MessageBoxHelper.Show(this, text);

        /// <summary>Shows the error over this dialog.</summary>
        public void ShowError(Exception error) => MessageBoxHelper.ShowError(this, error);

    }
}
