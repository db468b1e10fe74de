/*
 * Lets the user view and edit an edge device's network interfaces and manage its Wi-Fi link from
 * one tab. Loading reads the interface configuration and the Wi-Fi scan in parallel inside
 * TaskRunner, and each result is handed to the shared view model on the UI thread through
 * Dispatcher.Invoke. Saving sends the changed connections, waits, then re-reads the interfaces.
 * Connecting either deletes the Wi-Fi link or joins a network, waits, re-reads the Wi-Fi state to
 * confirm the join, then checks the device's health. _cts is created when the tab is activated or
 * the device runs again, and cancelled on unload or when the device stops.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.Core;
using static Obdenix.Designer.DataModels.Network.WlanNetworkResponse;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageEdge;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    public partial class ConnectionsTabView
    {
        /// <summary>
        /// Created by OnTabActivated and by OnDeviceStateChanged when the device runs again;
        /// cancelled by TabView_Unloaded and when the device stops, where it is also set to null.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// The same instance is the DataContext, so XAML bindings and this code-behind read and
        /// write one shared state.
        /// </summary>
        internal ConnectionsTabViewModel ViewModel { get; }

        public override bool IsSavableTab => true;

        internal ConnectionsTabView()
        {
            this.InitializeComponent();
            Unloaded += TabView_Unloaded;
            ViewModel = new ConnectionsTabViewModel(this);
            // DataContext is assigned only after the view model exists, so bindings resolve
            // against it from the first layout.
            DataContext = ViewModel;

            SetUIPermissions();
        }

        public override async Task LoadDataAsync()
        {
            var result = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"), async (progress, cancellationToken) =>
            {
                // Both loads start before either is awaited, so they run concurrently; WhenAll
                // faults if either one throws, and TaskRunner carries that exception into result.
                var connectionTask = LoadConnectionsAsync(cancellationToken);
                var isConnectedTask = LoadWifiNetworksAsync(cancellationToken);

                await Task.WhenAll(connectionTask, isConnectedTask).ConfigureAwait(false);
            }).ConfigureAwait(true);

            // Socket failures mark the device as failed, show the message and switch to the
            // device's tab; when HandleError returns false, the general Handle deals with the
            // outcome instead.
            if (!result.HandleError<SocketException>(exception =>
            {
                // One specific socket error code selects the localized "not reachable" text; any
                // other code shows the exception's own message.
                string message = exception.ErrorCode == 10065 ? 
                    ResourcesHelper.GetValue("ObdenixEdgeManageDialog_ObdenixEdgeIsNotReachable") : 
                    exception.Message;

                Device.State = ObdenixDeviceStates.Failed;
                Device.Message = message;
                MessageBoxHelper.ShowError(ParentWindow, message);
                ParentWindow.TabsView.SelectTab(Device);
            }))
            {
                result.Handle();
            }
        }

        /// <summary>
        /// Returns true only when the device reports the selected SSID as its connected SSID. Any
        /// exception, cancellation included, is replaced by a MessageException with a localized
        /// text.
        /// </summary>
        private async Task<bool> LoadWifiNetworksAsync(CancellationToken cancellationToken)
        {
            try
            {
                JToken response = await EdgeHelper.GetWifiAsync(Device, cancellationToken).ConfigureAwait(false);

                string country = string.Empty;
                string selectedSsid = string.Empty;
                bool isConnected = false;

                if (response is JObject jo)
                {
                    // The list is replaced only by a non-empty array, so a response without
                    // networks keeps the list from an earlier load.
                    if (jo.ContainsKey("availableNetworks") && jo["availableNetworks"].HasValues)
                    {
                        var availableNetworks = jo.Value<JArray>("availableNetworks").ToObject<List<WlanNetwork>>();
                        // Dropping null entries keeps the Ssid lookup on the UI thread from
                        // dereferencing a null network.
                        availableNetworks.RemoveAll(n => n == null);
                        ViewModel.WifiNetworks = availableNetworks;
                    }

                    if (jo.ContainsKey("country"))
                    {
                        country = jo.Value<string>("country");
                    }

                    if (jo.ContainsKey("selectedSsid"))
                    {
                        selectedSsid = jo.Value<string>("selectedSsid");
                    }

                    if (!string.IsNullOrEmpty(selectedSsid) && jo.ContainsKey("selectedSsid"))
                    {
                        // The comparison is ordinal and case-sensitive: selected "Lab" with
                        // connected "lab" gives false, although the lookup below matches them
                        // case-insensitively. A missing connectedSsid yields null and also false.
                        isConnected = selectedSsid.Equals(jo.Value<string>("connectedSsid"));
                    }
                }

                // This covers a first load where the response was not an object or had no
                // networks, so FirstOrDefault below never runs on null.
                ViewModel.WifiNetworks ??= new List<WlanNetwork>();

                if (string.IsNullOrEmpty(country))
                {
                    // Falls back to the machine's current region code, for example "DE", so the
                    // country box always gets a selection.
                    country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                }

                // This code can continue on a pool thread after ConfigureAwait(false), so the
                // control updates are marshalled synchronously to the UI thread.
                Dispatcher.Invoke(() =>
                {
                    CountryComboBox.SelectedItem = country;
                    WlanNetwork selectedNetwork = ViewModel.WifiNetworks.FirstOrDefault(n => n.Ssid.Equals(selectedSsid, StringComparison.InvariantCultureIgnoreCase));

                    ViewModel.SelectedWifiNetwork = selectedNetwork;
                    
                    // With no matching network, Connect is disabled, the plain password grid is
                    // shown and the password is cleared.
                    if (selectedNetwork == null)
                    {
                        ConnectButton.IsEnabled = false;
                        EnterpriseGrid.Visibility = DefaultGrid.Visibility = Visibility.Collapsed;
                        DefaultGrid.Visibility = Visibility.Visible;
                        PasswordBox.Password = null;
                    }
                });

                return isConnected;
            }
            catch (Exception)
            {
                throw new Common.Exceptions.MessageException(ResourcesHelper.GetValue("ConnectionsTabView_NetworkInformationCouldNotBeLoaded"));
            }
        }

        private async Task LoadConnectionsAsync(CancellationToken cancellationToken)
        {
            var connections = await EdgeHelper.ReadInterfaceConfigAsync(Device, cancellationToken).ConfigureAwait(false);

            Dispatcher.Invoke(() =>
            {
                ViewModel.Connections = connections;
                // Each connection's MemberwiseClone goes into a separate list, so OldConnections
                // holds a copy of every item as it was when loaded.
                ViewModel.OldConnections = connections.Select(c => c.MemberwiseClone()).ToList();
                ViewModel.RefreshConnectionsDataTable(connections);
            });
        }

        public override bool HasChanges()
        {
            return ViewModel.HasChanges();
        }

        public override void OnTabActivated()
        {
            _cts = new CancellationTokenSource();
        }

        private void SetUIPermissions()
        {
        }

        /// <summary>
        /// Runs three TaskRunner steps in order. If the save step fails, the method returns false
        /// before the wait and the re-read.
        /// </summary>
        public override async Task<bool> SaveDataAsync()
        {
            // The changes are collected on the UI thread before the background step starts.
            var changedConnections = ViewModel.GetChangedConnections();

            var saveResult = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_Saving_"), async cancellationToken =>
            {
                if (changedConnections.Count > 0)
                {
                    await EdgeHelper.SaveInterfaceConfigAsync(Device, ParentWindow.UserHubInfo, changedConnections, cancellationToken).ConfigureAwait(false);
                }
            }, millisecondsTimeout: 0).ConfigureAwait(true);

            if (!saveResult.Handle()) return false;

            // The result of this waiting step is not checked, so the method goes on to the re-read
            // whatever happens here.
            await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("ConnectionsTabView_WaitingForReinitialization"), async cancellationToken =>
            {
                await Task.Delay(5).ConfigureAwait(false);
            }).ConfigureAwait(true);

            // The interfaces are re-read only when something was sent. The method's return value
            // reflects only whether this step completed.
            var refreshConnectionResult = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("ConnectionsTabView_ReadingInterfaces"), async cancellationToken =>
            {
                if (changedConnections.Count > 0)
                {
                    await EdgeHelper.ReadInterfaceConfigAsync(Device, cancellationToken).ConfigureAwait(false);
                }
            }, millisecondsTimeout: 0).ConfigureAwait(true);

            return refreshConnectionResult.Handle();

        }

        /// <summary>
        /// Returns true after a completed or cancelled disconnect, or after a connect whose SSID
        /// the device then reports as connected; otherwise it shows an error and returns false.
        /// </summary>
        private async Task<bool> ConnectAsync(string ssid, string password, string country)
        {
            try
            {
                TaskRunnerResult result;

                // When a network is selected, its Connected flag chooses disconnecting. Without a
                // selection, an empty ssid chooses it: null selection with "" disconnects, and
                // null selection with "Office" connects.
                if (ViewModel.SelectedWifiNetwork?.Connected ?? string.IsNullOrEmpty(ssid))
                {
                    result = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_Disconnecting_"), async (cancellationToken) =>
                    {
                        await EdgeHelper.DeleteWifiAsync(Device, cancellationToken).ConfigureAwait(false);
                    }, millisecondsTimeout: 0).ConfigureAwait(true);

                    result.Handle();
                }
                else
                {
                    // The connect call runs with a 10000 millisecond timeout value, while the
                    // disconnect call passes 0.
                    result = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_Connecting_"), async (cancellationToken) =>
                    {
                        if (ViewModel.IsSelectedWifiNetworkEnterprise)
                        {
                            await EdgeHelper.ConnectEnterpriseWifiAsync(Device, ssid, password, country, cancellationToken).ConfigureAwait(false);
                        }
                        else
                        {
                            await EdgeHelper.ConnectWifiAsync(Device, ssid, password, country, cancellationToken).ConfigureAwait(false);
                        }
                    }, millisecondsTimeout: 10000).ConfigureAwait(true);

                    result.Handle();

                    // The three-second pause runs only after a connect that neither failed nor was
                    // cancelled.
                    if (!result.IsFaulted && !result.IsCanceled)
                    {
                        result = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_Connecting_"), async (progress, cancellationToken) =>
                        {
                            await Task.Delay((int)TimeSpan.FromSeconds(3).TotalMilliseconds).ConfigureAwait(false);
                        }).ConfigureAwait(true);

                        result.Handle();
                    }

                    var connected = false;

                    // connected starts false and changes only if the refresh runs, so a failed or
                    // cancelled earlier step ends in the error message below.
                    if (!result.IsFaulted && !result.IsCanceled)
                    {
                        result = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"), async (progress, cancellationToken) =>
                        {
                            // LoadWifiNetworksAsync also refreshes the list and selection on
                            // screen; its return value is the confirmation.
                            var refreshResult = await LoadWifiNetworksAsync(cancellationToken).ConfigureAwait(false);
                            connected = refreshResult;
                        }).ConfigureAwait(true);
                    }

                    if (!connected)
                    {
                        MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("ConnectionsTabView_WifiConnectionFailed"));
                        return false;
                    }

                    // Catch canceling of operation
                    result.Handle();
                }

                // Never show result as cancelled error
                bool wasHandled = result.Handle(showMessageIfCanceled: false);

                // Always return true, when we have cancelled the process (a cancellation is no error) which needs to be acknowledged
                return result.IsCanceled || wasHandled;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("ConnectionsTabView_WifiConnectionFailed"), ex);
                return false;
            }
        }

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            var result = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"), async (progress, cancellationToken) =>
            {
                // The returned connected flag is not needed here; only the refreshed list and
                // selection matter.
                await LoadWifiNetworksAsync(cancellationToken);
            }).ConfigureAwait(true);

            result.Handle();
        }

        /// <summary>
        /// Each selection starts from the connect layout. A connected network shows only
        /// Disconnect, and a security value of "Rsna" (any case) switches to the enterprise
        /// credentials grid.
        /// </summary>
        private void OnWifiNetworksComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                PasswordBox.Password = null;
                // Ssid follows the selection and becomes null when the selection is cleared.
                ViewModel.Ssid = ViewModel.SelectedWifiNetwork?.Ssid;

                if (ViewModel.SelectedWifiNetwork == null)
                {
                    ConnectSection.Visibility = Visibility.Visible;
                    DisconnectButton.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    ConnectSection.Visibility = Visibility.Visible;
                    DisconnectButton.Visibility = Visibility.Collapsed;

                    if (ViewModel.SelectedWifiNetwork.Connected)
                    {
                        ConnectSection.Visibility = Visibility.Collapsed;
                        PasswordBox.Password = null;
                        DisconnectButton.Visibility = Visibility.Visible;
                        return;
                    }

                    if (ViewModel.SelectedWifiNetwork.Security.Equals("Rsna", StringComparison.InvariantCultureIgnoreCase))
                    {
                        DefaultGrid.Visibility = Visibility.Collapsed;
                        EnterpriseGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        DefaultGrid.Visibility = Visibility.Visible;
                        EnterpriseGrid.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("_General_ErrorWhileRefreshingNetworks_"), ex);
            }
        }

        /// <summary>
        /// With no selection or an empty SSID, the user must confirm a disconnect first. After a
        /// successful ConnectAsync, the device's health is checked before the networks are
        /// reloaded.
        /// </summary>
        private async void OnConnectButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var disconnectConfirmWorked = true;

                if (ViewModel.SelectedWifiNetwork == null || StringExtensions.IsNullOrEmpty(ViewModel.SelectedWifiNetwork.Ssid))
                {
                    disconnectConfirmWorked = MessageBoxHelper.Confirm(ParentWindow, ResourcesHelper.GetValue("ConnectionsTabView_AreYouSureYouWantToDisconnectTheCurrentWifi"));
                }

                if (!disconnectConfirmWorked) return;

                // Enterprise networks take their password from the enterprise box and others from
                // the plain box; the country is null if no string is selected.
                bool connected = ViewModel.IsSelectedWifiNetworkEnterprise
                    ? await ConnectAsync(ViewModel.Ssid, EnterprisePasswordBox.Password, CountryComboBox.SelectedItem as string).ConfigureAwait(true)
                    : await ConnectAsync(ViewModel.Ssid, PasswordBox.Password, CountryComboBox.SelectedItem as string).ConfigureAwait(true);

                if (!connected) return;

                // available stays null if the health-check step fails, and
                // GetValueOrDefault(false) treats that the same as a device that is not running.
                bool? available = null;

                await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_TestConnection_"), async (progress, cancellationToken) =>
                {
                    DeviceHealthState state = await EdgeHelper.CheckDeviceConnection(Device, cancellationToken).ConfigureAwait(false);
                    available = state == DeviceHealthState.Running;

                }).ConfigureAwait(true);

                if (!available.GetValueOrDefault(false))
                {
                    MessageBoxHelper.ShowWarning(ParentWindow, ResourcesHelper.GetValue("_General_TheConnectionWasUpdated_TheConnectionToTheBoxIsNoLongerPossi"));
                    // The device is marked Unloaded when the health check does not report Running
                    // after the connection change.
                    Device.State = ObdenixDeviceStates.Unloaded;
                    return;
                }

                var result = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"), async (progress, cancellationToken) =>
                {
                    await LoadWifiNetworksAsync(cancellationToken);
                }).ConfigureAwait(true);

                result.Handle();
            }
            catch (Exception exception)
            {
                // Errors are shown on MainWindow.Current, not on ParentWindow.
                MessageBoxHelper.ShowError(MainWindow.Current, exception);
            }
        }

        private void TabView_Unloaded(object sender, RoutedEventArgs e)
        {
            ParentWindow.TryRun(() =>
            {
                // The null-conditional call allows an unload before OnTabActivated or after the
                // device stopped and set _cts to null.
                _cts?.Cancel();
            });
        }

        /// <summary>
        /// When the device stops, the grid is disabled and the token source is cancelled. A reload
        /// happens only when the grid was disabled, so repeated "running" notifications do not
        /// reload again.
        /// </summary>
        public override async void OnDeviceStateChanged(bool isRunning)
        {
            if (!isRunning)
            {
                MainGrid.IsEnabled = false;

                if (_cts != null)
                {
                    _cts.Cancel();
                    _cts = null;
                }
            }
            else if (!MainGrid.IsEnabled)
            {
                _cts = new CancellationTokenSource();
                MainGrid.IsEnabled = true;
                await LoadDataAsync().ConfigureAwait(false);
            }
        }

        private void SSIDBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Connect is enabled only while the view model's Ssid is non-empty.
            ConnectButton.IsEnabled = ViewModel.Ssid.IsNotNullOrEmpty();
        }

        private void EditConnectionButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The button's DataContext is compared with column names, so each edit button
                // belongs to one column of the connections table.
                var column = ViewModel.ConnectionsDataTable.Columns.Cast<DataColumn>().FirstOrDefault(x => x.ColumnName == (sender as Button)?.DataContext);
                if (column == null) return;
                // The connection is matched by name case-insensitively; with no match, null is
                // passed to the dialog.
                var connection = ViewModel.Connections.FirstOrDefault(p => p.Name.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (!new SetIPv4AddressDialog(Device, connection) { Owner = ParentWindow }.ShowDialog().GetValueOrDefault()) return;
                // The table is rebuilt only when the dialog returns true.
                ViewModel.RefreshConnectionsDataTable(ViewModel.Connections);
            });
        }

        /// <summary>
        /// Each wheel notch scrolls the outer DialogScrollViewer by one line up or down, and
        /// marking the event handled stops the grid from scrolling itself.
        /// </summary>
        private void ConnectionsGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                ScrollBar.LineUpCommand.Execute(null, DialogScrollViewer);
            }
            else
            {
                ScrollBar.LineDownCommand.Execute(null, DialogScrollViewer);
            }

            e.Handled = true;
        }
    }
}
