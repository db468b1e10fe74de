/*
 * Views and changes a device's Wi-Fi connection. It loads the device's visible networks when the
 * dialog opens and on refresh, and lets the user connect to or disconnect from the selected
 * network. Selecting a row sets SelectedSsid, the button caption and the credential fields shown,
 * and two flags that ConnectAsync reads to choose the operation. After a successful connect the
 * handler tests whether the device can still be reached: if not, it marks the device unloaded and
 * closes the dialog; if so, it reloads the list. Device work runs through TaskRunner with a
 * progress message and resumes on the UI thread.
 */
namespace Obdenix.Designer
{
    using Obdenix.Designer.Core;
    using Obdenix.Designer.DataModels;
    using static Obdenix.Designer.DataModels.Network.WlanNetworkResponse;
    using Obdenix.Designer.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for WifiDialog.xaml
    /// </summary>
    public partial class WifiDialog : Window
    {
        /// <summary>
        /// Defaults to an empty string, which ConnectButton_Click treats as no network chosen.
        /// </summary>
        internal static readonly DependencyProperty SelectedSsidProperty = DependencyProperty.Register(
            "SelectedSsid",
            typeof(string),
            typeof(WifiDialog),
            new PropertyMetadata(string.Empty));
        private readonly ObdenixDevice _device;
        /// <summary>
        /// True while the selected row is the currently connected network; ConnectAsync then
        /// disconnects instead of connecting.
        /// </summary>
        private bool _connectedNetworkSelected;
        /// <summary>
        /// Set from the selected row's security type; it chooses both the enterprise credential
        /// fields and the enterprise connect call.
        /// </summary>
        private bool _isEnterpriseConnection;

        internal WifiDialog(ObdenixDevice device)
        {
            _device = device;
            InitializeComponent();
        }

        internal string SelectedSsid
        {
            get => (string)GetValue(SelectedSsidProperty);
            set => SetValue(SelectedSsidProperty, value);
        }

        /// <summary>
        /// A plain list reused across reloads; it raises no change events, so every reload assigns
        /// it to WifiGrid.ItemsSource again.
        /// </summary>
        internal List<WlanNetwork> Networks { get; } = [];

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A hidden network may be joined without choosing an SSID from the list, so the
                // handler rejects only the case where neither is given.
                if (SelectedSsid.IsNullOrEmpty() && HiddenCheckBox.IsChecked == false)
                {
                    MessageBoxHelper.ShowError(
                        MainWindow.Current,
                        ResourcesHelper.GetValue("_General_PleaseSelectAWifiOrTypeInASSIDForAHiddenWifi"));

                    return;
                }

                // Enterprise connections also send the user and domain from their own fields;
                // plain connections use the single password box.
                var connected = _isEnterpriseConnection
                    ? await ConnectAsync(_device, SelectedSsid, EnterprisePasswordBox.Password, EnterpriseUserTextBox.Text, EnterpriseDomainTextBox.Text)
                        .ConfigureAwait(true)
                    : await ConnectAsync(_device, SelectedSsid, PasswordBox.Password).ConfigureAwait(true);

                // Stops on failure, and also once DialogResult has been set, so a dialog that
                // closed during ConnectAsync ends the handler here.
                if (!connected || DialogResult != null)
                {
                    return;
                }

                // Stays null if the task ends without running its body, and the check below treats
                // null like false.
                bool? available = null;

                // Read on the UI thread before the task starts, so the lambda does not touch the
                // view model.
                ObdenixHubInfo hubInfo = MainWindow.Current.ViewModel.ObdenixHubInfo;

                await TaskRunner.RunAsync(
                        this,
                        ResourcesHelper.GetValue("_General_TestConnection_"),
                        async () =>
                        {
                            bool availability = await DeviceHelper.GetDeviceAvailabilityAsync(_device, hubInfo).ConfigureAwait(false);

                            available = availability;
                        })
                    .ConfigureAwait(true);

                // When the device can no longer be reached after the change, it is marked Unloaded
                // and the dialog closes with true so the caller sees that the connection changed.
                if (available != true)
                {
                    MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("_General_TheConnectionWasUpdated_TheConnectionToTheBoxIsNoLongerPossi"));

                    _device.State = ObdenixDeviceStates.Unloaded;

                    DialogResult = true;
                }
                else
                {
                    Networks.Clear();
                    Networks.AddRange(await RefreshAsync().ConfigureAwait(true));
                    // Setting null first forces the grid to rebind, because assigning the same
                    // list instance again would not refresh it.
                    WifiGrid.ItemsSource = null;
                    WifiGrid.ItemsSource = Networks;
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }
        }

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Networks.Clear();
                Networks.AddRange(await RefreshAsync().ConfigureAwait(true));
                WifiGrid.ItemsSource = null;
                WifiGrid.ItemsSource = Networks;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Networks.Clear();
                Networks.AddRange(await RefreshAsync().ConfigureAwait(true));
                WifiGrid.ItemsSource = null;
                WifiGrid.ItemsSource = Networks;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(
                    MainWindow.Current,
                    ResourcesHelper.GetValue("WifiDialog_SomethingFailed_PleaseCheckAWIFIAdapterIsConnectedAndYourBox"),
                    ex);

                // An error while filling the list closes the dialog; a failed scan has already
                // been reported and leaves the list empty.
                DialogResult = false;
            }
        }

        private void WifiGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selection, Connect is disabled, both credential panels are hidden and
                // SelectedSsid is cleared, so connecting is blocked unless Hidden is ticked.
                if (WifiGrid.SelectedItem is not WlanNetwork wlanNetwork)
                {
                    ConnectButton.IsEnabled = false;
                    SelectedSsid = string.Empty;

                    EnterpriseGrid.Visibility = DefaultGrid.Visibility = Visibility.Hidden;

                    return;
                }

                ConnectButton.IsEnabled = true;
                SelectedSsid = wlanNetwork.Ssid;

                // The connected network only offers Disconnect, so no credentials are shown and
                // the SSID box is locked.
                if (wlanNetwork.Connected)
                {
                    _connectedNetworkSelected = true;
                    ConnectButton.Content = ResourcesHelper.GetValue("_General_Disconnect");
                    EnterpriseGrid.Visibility = DefaultGrid.Visibility = Visibility.Hidden;
                    SsidBox.IsEnabled = false;

                    return;
                }

                _connectedNetworkSelected = false;
                ConnectButton.Content = ResourcesHelper.GetValue("_General_Connect");

                // The security value "Rsna" is matched without regard to case and shows the
                // enterprise fields; any other value uses the plain password panel.
                if (wlanNetwork.Security.Equals("Rsna", StringComparison.InvariantCultureIgnoreCase))
                {
                    DefaultGrid.Visibility = Visibility.Hidden;
                    EnterpriseGrid.Visibility = Visibility.Visible;
                    _isEnterpriseConnection = true;
                }
                else
                {
                    DefaultGrid.Visibility = Visibility.Visible;
                    EnterpriseGrid.Visibility = Visibility.Hidden;
                    _isEnterpriseConnection = false;
                }

                // A row named "Hidden Network" ticks the Hidden box and unlocks the SSID box so
                // the user can type the real name.
                if (SelectedSsid.Equals("Hidden Network", StringComparison.InvariantCultureIgnoreCase))
                {
                    HiddenCheckBox.IsChecked = true;
                    SsidBox.IsEnabled = true;
                }
                else
                {
                    HiddenCheckBox.IsChecked = false;
                    SsidBox.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ErrorWhileRefreshingNetworks_"), ex);
            }
        }

        private void SSIDBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Connect stays enabled only while the typed SSID is non-empty.
            ConnectButton.IsEnabled = SsidBox.Text.IsNotNullOrEmpty();
        }

        private async Task<List<WlanNetwork>> RefreshAsync()
        {
            try
            {
                // The task may end without running the body, so the result starts as an empty
                // list; callers pass it to AddRange.
                List<WlanNetwork> networks = new List<WlanNetwork>();

                (await TaskRunner.RunAsync(
                        this,
                        ResourcesHelper.GetValue("WifiDialog_Searching_"),
                        async cancellationToken =>
                        {
                            // A null network list from the device becomes an empty list.
                            List<WlanNetwork>? net = await DeviceHelper.GetAvailableWlanNetworksFromRuntime(_device, cancellationToken).ConfigureAwait(false);
                            networks = net ?? new List<WlanNetwork>();
                        }).ConfigureAwait(true))
                    .Handle(null, true, true, true, false);

                return networks;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(
                    this, ResourcesHelper.GetValue("_General_ErrorWhileGettingTheWIFINetworks_"), ex);
                // Returns an empty list after showing the error, so the callers show no networks.
                return new List<WlanNetwork>();
            }
        }

        private async Task<bool> ConnectAsync(
            ObdenixDevice device,
            string ssid,
            string password,
            string user = "",
            string domain = "")
        {
            try
            {
                TaskRunnerResult result;

                // The flag set on selection decides the operation; the SSID and credential
                // arguments are not used when disconnecting.
                if (_connectedNetworkSelected)
                {
                    result = await TaskRunner.RunAsync(
                            this,
                            ResourcesHelper.GetValue("_General_Disconnecting_"),
                            async cancellationToken => { await DeviceHelper.DisconnectWifiAsync(device, cancellationToken).ConfigureAwait(false); })
                        .ConfigureAwait(true);

                    result.Handle();
                }
                else
                {
                    // Read on the UI thread before the task starts, so the lambda only uses the
                    // captured value.
                    var isHidden = HiddenCheckBox.IsChecked!.Value;

                    result = (await TaskRunner.RunAsync(
                            this,
                            ResourcesHelper.GetValue("_General_Connecting_"),
                            async cancellationToken =>
                            {
                                var connected = _isEnterpriseConnection
                                    ? await DeviceHelper
                                        .ConnectEnterpriseWifiAsync(device, ssid, domain, user, password, isHidden, cancellationToken)
                                        .ConfigureAwait(false)
                                    : await DeviceHelper
                                        .ConnectDefaultWifiAsync(device, ssid, password, isHidden, cancellationToken)
                                        .ConfigureAwait(false);

                                // A refused connection is turned into an exception so it counts as
                                // a failure of the task rather than a normal completion.
                                if (!connected)
                                {
                                    throw new Exception(ResourcesHelper.GetValue("_General_NoConnectionCouldBeEstablished__1"));
                                }
                            },
                            5000)
                        .ConfigureAwait(true));
                }

                // An error is shown and reported as not connected, which makes ConnectButton_Click
                // stop.
                if (result.Error != null)
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, result.Error);

                    return false;
                }

                // Cancellation returns true without closing the dialog, so ConnectButton_Click
                // goes on to the reachability test.
                if (result.IsCanceled)
                {
                    return true;
                }

                result.Handle(() => { DialogResult = true; });

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions raised outside the task are also reported as not connected.
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("WifiDialog_ErrorWhileConnectingToNetwork"), ex);

                return false;
            }
        }
    }
}
