/*
 * A device settings tab that loads the proxy, the IPv4 connections, the visible WLAN networks, the
 * user's role and the certificate alternative names, then lets the user edit and save them or join
 * and leave a WLAN. LoadDataAsync runs all five loads at once on pool threads, and each load moves
 * its UI work onto the dispatcher. SaveDataAsync checks the proxy fields first and then, in one
 * TaskRunner call, sends only the parts that differ from the stored "old" state, afterwards
 * resetting that state so HasChanges reports false. _cts is created when the tab is activated or
 * the device starts running, and is cancelled on unload or when the device stops.
 */
using Obdenix.Common.Types;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using static Obdenix.Designer.DataModels.Network.WlanNetworkResponse;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageBox;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
	public partial class ConnectionsTabView : BoxSettingsTabView
	{
		/// <summary>
		/// Created in OnTabActivated and OnDeviceStateChanged; cancelled by TabView_Unloaded and
		/// OnDeviceStateChanged, which also sets it to null.
		/// </summary>
		private CancellationTokenSource _cts = null;

		/// <summary>
		/// Starts as a default Role, so the SetUIPermissions call in the constructor uses its
		/// default CanSetSystemSettings until LoadDeviceUserRoleAsync replaces it with the device's
		/// role.
		/// </summary>
		private Role _currentBoxUserRole;

		public override bool IsSavableTab => true;

		internal ConnectionsTabViewModel ViewModel { get; }

		//====================================================================
		internal ConnectionsTabView()
			: base()
		{
			InitializeComponent();
			Unloaded += TabView_Unloaded;

			ViewModel = new ConnectionsTabViewModel(this);
			DataContext = ViewModel;

			// Each grid record gets a context menu with a single Copy entry, handled by
			// CopyItem_Click.
			ConnectionDataGrid.RecordContextMenu = new ContextMenu();
			var copyItem = new MenuItem() { Header = ResourcesHelper.GetValue("_General_Copy") };
			copyItem.Click += CopyItem_Click;
			ConnectionDataGrid.RecordContextMenu.Items.Add(copyItem);

			_currentBoxUserRole = new Role();
			SetUIPermissions();
		}

		public override async Task LoadDataAsync()
		{
			// The five loads run in parallel, and the ConfigureAwait(false) inside them means
			// their continuations run off the UI thread, which is why each load marshals control
			// access through Dispatcher.Invoke; the TaskRunner result goes to Handle and is then
			// discarded.
			_ = (await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"), async (progress, cancellationToken) => await Task.WhenAll(
				LoadProxyData(cancellationToken),
				LoadConnectionsAsync(cancellationToken),
				LoadWifiNetworksAsync(cancellationToken),
				LoadDeviceUserRoleAsync(cancellationToken),
				LoadCertificateNamesAsync(cancellationToken)
			).ConfigureAwait(false)).ConfigureAwait(true)).Handle();
		}

		private async Task LoadWifiNetworksAsync(CancellationToken cancellationToken)
		{
			try
			{
				// The network list is assigned before the dispatcher block, and the block then
				// selects the entry marked Connected, or null when none is.
				ViewModel.WifiNetworks = await DeviceHelper.GetAvailableWlanNetworksFromRuntime(Device, cancellationToken).ConfigureAwait(false);

				Dispatcher.Invoke(() =>
				{
					var connectedNetwork = ViewModel.WifiNetworks.FirstOrDefault(n => n.Connected);
					ViewModel.SelectedWifiNetwork = connectedNetwork;

					if (connectedNetwork == null)
					{
						ConnectButton.IsEnabled = false;
						EnterpriseGrid.Visibility = DefaultGrid.Visibility = Visibility.Hidden;
						SsidBoxSection.IsEnabled = false;
						DefaultGrid.Visibility = Visibility.Visible;
						PasswordBox.Password = null;
						HiddenCheckBox.IsChecked = false;
					}
				});
			}
			catch
			{
				// Errors that follow a cancellation are swallowed; any other failure is rethrown
				// as a new exception carrying a localized message.
				if (!cancellationToken.IsCancellationRequested)
					throw new Exception(ResourcesHelper.GetValue("_General_ErrorWhileGettingTheWIFINetworks_"));
			}
		}

		private async Task LoadConnectionsAsync(CancellationToken cancellationToken)
		{
			var connections = await DeviceHelper.ReadConnectionsAsync(Device, cancellationToken).ConfigureAwait(false);

			Dispatcher.Invoke(() =>
			{
				ViewModel.Connections = connections;
				// OldConnections gets a separate list built from MemberwiseClone of each entry,
				// and serves as the baseline snapshot for later change detection, while
				// Connections keeps the loaded objects.
				ViewModel.OldConnections = connections.Select(c => c.MemberwiseClone()).ToList();
				ViewModel.RefreshConnectionsDataTable(connections);
			});
		}

		private async Task LoadDeviceUserRoleAsync(CancellationToken cancellationToken)
		{
			_currentBoxUserRole = await DeviceHelper.GetDeviceUserRoleAsync(Device, cancellationToken).ConfigureAwait(false);
			Dispatcher.Invoke(SetUIPermissions);
		}

		private async Task LoadCertificateNamesAsync(CancellationToken cancellationToken)
		{
			var certificateNames = await DeviceHelper.DownloadCertificateNamesAsync(Device, cancellationToken).ConfigureAwait(false);
			// The downloaded value has the form "type=names" and is split at the first '='; for
			// "A=b=c", type is "A" and names is "b=c". A null string makes posOfConcat null, and a
			// string without '=' gives -1; in both cases no certificate fields are set.
			var posOfConcat = certificateNames?.IndexOf('=');
			if (posOfConcat != null && posOfConcat != -1)
			{
				var type = certificateNames.Substring(0, posOfConcat.Value);
				var names = certificateNames.Substring(posOfConcat.Value + 1);
				ViewModel.CertificateAlternativeType = type;
				ViewModel.CertificateAlternativeNames = names;
				// The Old copies hold the loaded values, and SaveDataAsync resets them after
				// sending a certificate change.
				ViewModel.CertificateAlternativeTypeOld = type;
				ViewModel.CertificateAlternativeNamesOld = names;
			}
		}

		private async Task LoadProxyData(CancellationToken cancellationToken)
		{
			try
			{
				var proxy = await DeviceHelper.GetDeviceProxyAsync(Device, cancellationToken).ConfigureAwait(false);

				Dispatcher.Invoke(() =>
				{
					// A null proxy is handled the same as an empty one: the proxy is unchecked and
					// its fields are disabled.
					if (proxy?.IsEmpty ?? true)
					{
						EnableCheckBox.IsChecked = false;
						AddressTextBox.IsEnabled = false;
						BypassListTextBox.IsEnabled = false;
						BypassProxyOnLocalCheckBox.IsEnabled = false;
						EnableCheckBox.Focus();
					}
					else
					{
						EnableCheckBox.IsChecked = true;
						AddressTextBox.Text = proxy.Address;
						// The bypass entries are joined with ';', the same separator SaveDataAsync
						// splits on.
						BypassListTextBox.Text = string.Join(";", proxy.BypassList);
						BypassProxyOnLocalCheckBox.IsChecked = proxy.BypassProxyOnLocal;
						AddressTextBox.Focus();
					}

					// The snapshot is read back from the controls after they are filled, so it
					// matches exactly what the user sees; the view model presumably compares
					// against it to set ProxyHasChanges.
					ViewModel.ProxyChangesState = new ProxyChangesState
					{
						Address = AddressTextBox.Text,
						BypassList = BypassListTextBox.Text,
						BypassProxyOnLocalCheckEnabled = BypassProxyOnLocalCheckBox.IsEnabled,
						ProxyChecked = EnableCheckBox.IsChecked.GetValueOrDefault()
					};
				});
			}
			catch (TaskCanceledException) { }
			catch (IoTDeviceUnauthorizedException)
			{
				MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("_General_TheObdenixBoxCredentialsAreNotValidOrYouAreNotAuthorizedTo"));
			}
		}

		public override bool HasChanges() => ViewModel.HasChanges();

		/// <summary>
		/// Each activation creates a fresh token source, replacing any previous one without
		/// cancelling it.
		/// </summary>
		public override void OnTabActivated() { _cts = new CancellationTokenSource(); }

		/// <summary>
		/// Sets the permissions of the UI
		/// </summary>
		private void SetUIPermissions()
		{
			MainGrid.IsEnabled = _currentBoxUserRole.CanSetSystemSettings;
		}

		public override async Task<bool> SaveDataAsync()
		{
			Proxy proxy = null;
			if (EnableCheckBox.IsChecked.GetValueOrDefault())
			{
				// Both checks run only when the proxy is enabled; on failure the method returns
				// false before anything is sent and puts focus back on the address field.
				if (AddressTextBox.Text.IsNullOrWhiteSpace())
				{
					MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("_General_TheProxyServerAddressIsNotDefined_"));
					AddressTextBox.Focus();
					return false;
				}

				if (!Uri.TryCreate(AddressTextBox.Text, UriKind.RelativeOrAbsolute, out _))
				{
					MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("_General_TheProxyServerAddressIsNotValid_"));
					AddressTextBox.Focus();
					return false;
				}

				// Splitting drops empty entries, so "a;;b;" becomes ["a", "b"]. When the proxy is
				// unchecked, proxy stays null and a null value is what gets sent.
				proxy = new Proxy(
					AddressTextBox.Text,
					BypassProxyOnLocalCheckBox.IsChecked.GetValueOrDefault(),
					BypassListTextBox.Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				);
			}

			// The changed connections are collected on the UI thread before the background save
			// starts.
			var changedConnections = ViewModel.GetChangedConnections();
			List<IPv4Connection> updatedIPv4Connections = null;

			var success = (await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_Saving_"), async (cancellationToken) =>
			{
				// Each of the three parts is sent only if it has changes. Its change flag and
				// baseline are reset right after its own call succeeds, so if a later part fails,
				// the parts already saved are no longer reported as changed.
				if (ViewModel.ProxyHasChanges)
				{
					await DeviceHelper.SetDeviceProxyAsync(Device, proxy, cancellationToken).ConfigureAwait(false);
					ViewModel.ProxyHasChanges = false;

					Dispatcher.Invoke(() =>
						{
							ViewModel.ProxyChangesState = new ProxyChangesState
							{
								Address = AddressTextBox.Text,
								BypassList = BypassListTextBox.Text,
								BypassProxyOnLocalCheckEnabled = BypassProxyOnLocalCheckBox.IsEnabled,
								ProxyChecked = EnableCheckBox.IsChecked.GetValueOrDefault()
							};
						});
				}

				if (changedConnections.Count > 0)
				{
					var updatedConnections = await DeviceHelper.SaveConnectionsAsync(Device, changedConnections, cancellationToken).ConfigureAwait(false);
					// Captured by the lambda, so the returned connections can be applied to the UI
					// after TaskRunner finishes.
					updatedIPv4Connections = updatedConnections;
				}

				if (ViewModel.CertificateHasChanges)
				{
					var certificates = ViewModel.CertificateAlternativeType + "=" + ViewModel.CertificateAlternativeNames;
					await DeviceHelper.SetCertificateNamesAsync(Device, certificates, cancellationToken).ConfigureAwait(false);
					ViewModel.CertificateHasChanges = false;

					Dispatcher.Invoke(() =>
						{
							ViewModel.CertificateAlternativeNamesOld = ViewModel.CertificateAlternativeNames;
							ViewModel.CertificateAlternativeTypeOld = ViewModel.CertificateAlternativeType;
						});
				}
			}, 0).ConfigureAwait(true)).Handle();

			// The grid is rebuilt from the server's returned connections only if the whole save
			// succeeded and connections were actually sent.
			if (success && updatedIPv4Connections != null)
			{
				Dispatcher.Invoke(() =>
				{
					ViewModel.Connections = updatedIPv4Connections;
					ViewModel.OldConnections = updatedIPv4Connections.Select(c => c.MemberwiseClone()).ToList();
					ViewModel.RefreshConnectionsDataTable(ViewModel.Connections);
				});
			}

			return success;
		}

		private async Task<bool> ConnectAsync(string ssid, string password, string user = "", string domain = "")
		{
			try
			{
				TaskRunnerResult callResult;
				//Disconnect current wifi if the selected wifi is already connected
				if (ViewModel.SelectedWifiNetwork.Connected)
				{
					callResult = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_Disconnecting_"), async (cancellationToken) =>
					{
						await DeviceHelper.DisconnectWifiAsync(Device, cancellationToken).ConfigureAwait(false);
					}).ConfigureAwait(true);

					_ = callResult.Handle();
				}
				else
				{
					// Read on the UI thread before the lambda runs on a worker thread.
					var isHidden = HiddenCheckBox.IsChecked.Value;
					//Attempt to connect to the wifi
					callResult = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_Connecting_"), async (cancellationToken) =>
					{
						var isConnected = false;
						if (ViewModel.IsSelectedWifiNetworkEnterprise)
						{
							isConnected = await DeviceHelper.ConnectEnterpriseWifiAsync(Device, ssid, domain, user, password, isHidden, cancellationToken).ConfigureAwait(false);
						}
						else
						{
							isConnected = await DeviceHelper.ConnectDefaultWifiAsync(Device, ssid, password, isHidden, cancellationToken).ConfigureAwait(false);
						}
						// A false result from the device is turned into an exception, so
						// TaskRunner reports it as a failure with the localized message.
						if(!isConnected)
						{
							throw new Exception(ResourcesHelper.GetValue("_General_NoConnectionCouldBeEstablished__1"));
						}
					}, 5 * 1000).ConfigureAwait(true);
				}

				var success = callResult.Handle(null, true, false);
				// A cancelled run counts as success, so the caller still goes on to test
				// availability and reload the list.
				if (callResult.IsCanceled)
					return true;

				return success;
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowError(ParentWindow, "WifiDialog_ErrorWhileConnectingToNetwork", ex);
				return false;
			}
		}

		private void CopyItem_Click(object sender, RoutedEventArgs e)
		{
			// The copied cell is the grid's current column within the right-clicked record; it is
			// looked up by the column's MappingName in the DataRowView, and null or empty values
			// leave the clipboard unchanged.
			if ((sender as MenuItem)?.DataContext is Syncfusion.UI.Xaml.Grid.GridRecordContextMenuInfo gridinfo)
			{
				if (gridinfo.Record is DataRowView dr)
				{
					var columnIndex = ConnectionDataGrid.SelectionController.CurrentCellManager.CurrentRowColumnIndex.ColumnIndex;
					var columnName = ConnectionDataGrid.Columns[columnIndex].MappingName;
					var valueAtCurrentIndex = dr.Row[columnName]?.ToString();
					if (!string.IsNullOrEmpty(valueAtCurrentIndex))
					{
						Clipboard.SetText(valueAtCurrentIndex);
					}
				}
			}
		}

		private async void RefreshButton_Click(object sender, RoutedEventArgs e)
		{
			// Only the WLAN list is reloaded here; the proxy, connections and certificates are
			// left as they are.
			_ = (await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"),
				async (progress, cancellationToken) => { await LoadWifiNetworksAsync(cancellationToken); }).ConfigureAwait(true)).Handle();
		}

		private void WifiNetworksComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// The inputs are reset on every selection change, so a password typed for one
				// network never carries over to another.
				PasswordBox.Password = null;
				ViewModel.Ssid = ViewModel.SelectedWifiNetwork?.Ssid;
				SsidBoxSection.IsEnabled = false;
				HiddenCheckBox.IsChecked = false;

				if (ViewModel.SelectedWifiNetwork == null)
				{
					ConnectSection.Visibility = Visibility.Hidden;
					return;
				}

				ConnectSection.Visibility = Visibility.Visible;
				DisconnectButton.Visibility = Visibility.Hidden;

				// For the connected network, only the Disconnect button is shown.
				if (ViewModel.SelectedWifiNetwork.Connected)
				{
					ConnectSection.Visibility = Visibility.Hidden;
					PasswordBox.Password = null;

					DisconnectButton.Visibility = Visibility.Visible;

					return;
				}

				// Networks with "Rsna" security, compared case-insensitively, get the enterprise
				// grid with user and domain fields; every other security value gets the plain
				// password grid.
				if (ViewModel.SelectedWifiNetwork.Security.Equals("Rsna", StringComparison.InvariantCultureIgnoreCase))
				{
					DefaultGrid.Visibility = Visibility.Hidden;
					EnterpriseGrid.Visibility = Visibility.Visible;
				}
				else
				{
					DefaultGrid.Visibility = Visibility.Visible;
					EnterpriseGrid.Visibility = Visibility.Hidden;
				}
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("_General_ErrorWhileRefreshingNetworks_"), ex);
			}
		}

		private async void ConnectButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var hubInfo = MainWindow.Current.ViewModel.ObdenixHubInfo;

				// Connecting requires a selected network with an SSID, unless the hidden-network
				// box is checked, in which case the typed SSID is used.
				if (ViewModel.SelectedWifiNetwork is null || (
					ViewModel.SelectedWifiNetwork.Ssid.IsNullOrEmpty() &&
					!HiddenCheckBox.IsChecked.Value))
				{
					MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("_General_PleaseSelectAWifiOrTypeInASSIDForAHiddenWifi"));
					return;
				}
				bool success;
				if (ViewModel.IsSelectedWifiNetworkEnterprise)
				{
					success = await ConnectAsync(ViewModel.Ssid, EnterprisePasswordBox.Password, EnterpriseUserTextBox.Text, EnterpriseDomainTextBox.Text)
						.ConfigureAwait(true);
				}
				else
				{
					success = await ConnectAsync(ViewModel.Ssid, PasswordBox.Password).ConfigureAwait(true);
				}
				if (!success)
					return;

				// Stays null if the availability check never assigns it, and the test below treats
				// null the same as false.
				bool? available = default;
				await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_TestConnection_"), async () =>
				{
					var isAvailable = await DeviceHelper.GetDeviceAvailabilityAsync(Device, hubInfo).ConfigureAwait(false);
					available = isAvailable;
				}).ConfigureAwait(true);

				// After a WLAN change the device may become unreachable; in that case the user is
				// warned and the device state is set to Unloaded instead of reloading the list.
				if (!available ?? true)
				{
					MessageBoxHelper.ShowWarning(ParentWindow, ResourcesHelper.GetValue("_General_TheConnectionWasUpdated_TheConnectionToTheBoxIsNoLongerPossi"));
					Device.State = ObdenixDeviceStates.Unloaded;
					return;
				}

				_ = (await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"),
				async (progress, cancellationToken) =>
				{
					await LoadWifiNetworksAsync(cancellationToken);
				}).ConfigureAwait(true)).Handle();
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowError(MainWindow.Current, ex);
			}
		}

		private void TabView_Unloaded(object sender, RoutedEventArgs e)
		{
			ParentWindow.TryRun(() =>
			   {
				   _cts?.Cancel();
			   });
		}

		/// <summary>
		/// Stopping disables the grid and drops the token source. Starting reloads everything only
		/// when the grid is disabled, which also happens after SetUIPermissions has disabled it for
		/// a role without system-settings rights; in that case the reload applies the role again.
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
			// Connect is enabled only while the bound SSID is non-empty.
			ConnectButton.IsEnabled = !ViewModel.Ssid.IsNullOrEmpty();
		}

		private void EditConnectionButtonClick(object sender, RoutedEventArgs e)
		{
			_ = this.TryRun(() =>
			 {
				 // The button's DataContext is compared by reference with each column name, so it
				 // must be the same string instance as a column's name for a match to be found.
				 var column = ViewModel.ConnectionsDataTable.Columns.Cast<DataColumn>().FirstOrDefault(x =>
				 (object)x.ColumnName == (sender as Button).DataContext);

				 if (column == null)
				 {
					 return;
				 }

				 // The connection is matched to the column name case-insensitively; the table is
				 // rebuilt only when the dialog returns true.
				 var connection = ViewModel.Connections.FirstOrDefault(p => p.Name.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase));
				 var setIpAddressDialog = new SetIPv4AddressDialog(Device, connection) { Owner = ParentWindow };
				 var dialogResult = setIpAddressDialog.ShowDialog();
				 if (!dialogResult.GetValueOrDefault())
				 {
					 return;
				 }

				 ViewModel.RefreshConnectionsDataTable(ViewModel.Connections);
			 });
		}



		private void ConnectionsGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Wheel events over the grid are redirected to the outer scroll viewer, one line per
			// event, and marking them handled stops the grid from scrolling itself.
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

		private void OnEnableCheckBoxUnChecked(object sender, RoutedEventArgs e)
		{
			// Despite its name, this handler covers both states: checking enables the proxy fields
			// and moves focus to the address, while unchecking disables them and keeps focus on
			// the checkbox.
			_ = this.TryRun(() =>
			{
				if (EnableCheckBox.IsChecked.GetValueOrDefault())
				{
					AddressTextBox.IsEnabled = true;
					BypassListTextBox.IsEnabled = true;
					BypassProxyOnLocalCheckBox.IsEnabled = true;
					AddressTextBox.BringIntoView();
					AddressTextBox.Focus();
					_ = Keyboard.Focus(AddressTextBox);
				}
				else
				{
					AddressTextBox.IsEnabled = false;
					BypassListTextBox.IsEnabled = false;
					BypassProxyOnLocalCheckBox.IsEnabled = false;
					EnableCheckBox.Focus();
					_ = Keyboard.Focus(EnableCheckBox);
				}
			});
		}

		private void HiddenCheckBox_Click(object sender, RoutedEventArgs e)
		{
			if (HiddenCheckBox.IsChecked.HasValue)
			{
				// The SSID box can be edited only while the hidden-network box is checked; a
				// selection change locks it again.
				SsidBoxSection.IsEnabled = HiddenCheckBox.IsChecked.Value;
			}

		}
	}
}
