/*
 * Runs the dialog in which the user picks or types the address of a box or edge device and then
 * connects to it. Device pings from an IoTDeviceWatcher are added to a discovered list that is
 * shared with the main window's view model. A two-second timer drops entries that have been silent
 * for more than five seconds. SelectShownDevices copies the entries of the current device type
 * into the collection bound to the grid. The OK handler checks the typed text and probes the
 * device. It then runs the credential, version, password, user and timeserver steps before it sets
 * Device or EdgeDevice and DialogResult. OnLoaded must run before the timer and watcher handlers,
 * and OnClosing hands the discovered list back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Obdenix.Common;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Versioning;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.Administration;
using Obdenix.Common.Models;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for SelectDeviceDialog.xaml
    /// </summary>
    public partial class SelectDeviceDialog : ObdenixWindow
    {
        /// <summary>
        /// Created and started in OnLoaded with a two-second interval and stopped in OnClosing;
        /// each tick re-registers the watcher listeners and expires silent devices.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Source of DevicePingReceived events; created in OnLoaded and disposed in OnClosing,
        /// after the timer is stopped.
        /// </summary>
        private IoTDeviceWatcher _watcher;
        /// <summary>
        /// Last grid row the user selected, or null if none; the validation methods ignore it when
        /// the text box no longer equals its Name or IPAddress.
        /// </summary>
        private IoTDevicePing _selectedDevice;
        /// <summary>
        /// Discovered devices of every type, taken from MainWindow's view model on load and written
        /// back on closing so the list carries over to the next time the dialog opens.
        /// </summary>
        private IoTDevicePingCollection _discoveredDevices;
        internal ObdenixDevice Device { get; set; }
        internal ObdenixEdgeDevice EdgeDevice { get; set; }
        /// <summary>
        /// Entries of _discoveredDevices whose Type equals _deviceType; it is the grid's
        /// ItemsSource and SelectShownDevices edits it in place, so the field never needs to point
        /// at another collection after binding.
        /// </summary>
        private readonly IoTDevicePingCollection _shownDevices = new IoTDevicePingCollection();
        /// <summary>
        /// Re-entrancy flag for OnNameOrIPAddressTextBoxChanged; true only while that handler's
        /// body runs.
        /// </summary>
        private bool _ignoreNameOrIPAddressTextBoxEvent;
        /// <summary>
        /// Set once in OnLoaded; it selects which device type the grid shows and which branch of
        /// the OK handler runs.
        /// </summary>
        private IoTDeviceType _deviceType;

        /// <summary>
        /// Runs InitializeComponent through TryRun, the same wrapper most handlers in this class
        /// use.
        /// </summary>
        internal SelectDeviceDialog()
        {
            this.TryRun(() =>
            {
                InitializeComponent();
            });
        }

        /// <summary>
        /// Sets up state in a fixed order: device type first, because SelectShownDevices filters by
        /// it; then the shared list; then the grid binding; and only then the timer and watcher,
        /// whose handlers use both collections.
        /// </summary>
        protected void OnLoaded(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // Permanently set type to ObdenixDevice to create boxes instead of Edges
                _deviceType = IoTDeviceType.ObdenixDevice;

                // The owner is compared by exact runtime type, so a subclass of either edge dialog
                // as owner leaves the type at ObdenixDevice.
                if (this.Owner.GetType() == typeof(EditEdgeDataDialog) || this.Owner.GetType() == typeof(Views.Administration.ManageEdgeViews.ObdenixEdgeManageDialog)) {
                    _deviceType = IoTDeviceType.ObdenixEdgeDevice;
                }

                // Holds the same collection object the view model holds, so pings handled here
                // also change the view model's list.
                _discoveredDevices = MainWindow.Current!.ViewModel!.LastDiscoveredDevices;
                if (_discoveredDevices.Count > 0)
                {
                    // Restored entries are back-dated one second. Against the five-second timeout
                    // in OnTimerTick, they disappear at the first tick more than about four
                    // seconds after loading unless a new ping refreshes their LastPing.
                    var lastPing = DateTime.Now.AddSeconds(-1);
                    _discoveredDevices.ForEach(d => d.LastPing = lastPing);
                }
                // Fills _shownDevices from the restored list before it is bound, so known devices
                // appear at once.
                SelectShownDevices();

                DiscoveredDevicesGrid.ItemsSource = _shownDevices;

                // A DispatcherTimer raises Tick on the dispatcher thread; the two-second interval
                // also sets how often listeners are re-registered.
                _timer = new DispatcherTimer();
                _timer.Interval = new TimeSpan(0, 0, 2);
                _timer.Tick += OnTimerTick;
                _timer.Start();

                // The ping handler is attached before AddListeners is called; the timer calls
                // AddListeners again on every tick.
                _watcher = new IoTDeviceWatcher();
                _watcher.DevicePingReceived += OnDevicePingReceived;
                _watcher.AddListeners();

                NameOrIpAddressTextBox.Focus();

                // In edge mode only the window title and the grid label change, using the resource
                // strings for edges.
                if (_deviceType == IoTDeviceType.ObdenixEdgeDevice)
                {
                    Title = ResourcesHelper.GetValue("SelectDeviceDialog_SelectEdge");
                    DiscoveredDevicesLabel.Text = ResourcesHelper.GetValue("SelectDeviceDialog_DiscoveredEdge");
                }
            });
        }

        /// <summary>
        /// Stops the timer and disposes the watcher before handing the list back, so neither timer
        /// ticks nor pings go on changing it through this dialog.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            this.TryRun(() =>
            {
                base.OnClosing(e);

                _timer.Stop();
                _watcher.Dispose();

                // Whatever is left in the list after expiry is restored the next time OnLoaded
                // runs.
                MainWindow.Current!.ViewModel!.LastDiscoveredDevices = _discoveredDevices;
            });
        }

        /// <summary>
        /// Each ping becomes a new entry stamped with the current time and is passed to
        /// AddOrUpdateLastPingAndType; the shown list is then rebuilt, so a device of another type
        /// is stored but not displayed.
        /// </summary>
        private void OnDevicePingReceived(object sender, IoTDevicePingReceivedEventArgs e)
        {
            this.TryRunWithDispatcherAndIgnoreExceptions(() =>
            {
                _discoveredDevices.AddOrUpdateLastPingAndType(new IoTDevicePing
                    {LastPing = DateTime.Now, Name = e.Name, IPAddress = e.IPAddress, Type = e.Type});
                SelectShownDevices();
            });
        }

        /// <summary>
        /// Every two seconds this re-registers the watcher listeners, removes stale entries and
        /// rebuilds the grid's collection.
        /// </summary>
        private void OnTimerTick(object? sender, EventArgs? e)
        {
            this.TryRunWithDispatcherAndIgnoreExceptions(() =>
            {
                _watcher.AddListeners();

                var now = DateTime.Now;
                // Example: a device last pinged at 10:00:00 survives a tick at 10:00:04 (4 s) but
                // is removed at 10:00:06 (6 s > 5 s).
                var timeout = new TimeSpan(0, 0, 5);
                // ToArray takes a snapshot of the stale entries, because removing items while the
                // Where query is still enumerating the same collection would change it
                // mid-enumeration.
                foreach (
                    var discoveredDevice in
                    _discoveredDevices.Where(d => now - d.LastPing > timeout).ToArray())
                {
                    _discoveredDevices.Remove(discoveredDevice);
                }

                SelectShownDevices();
            });
        }

        /// <summary>
        /// Copies the selected row's name into the text box and remembers the row for the OK
        /// handler.
        /// </summary>
        private void OnDevicesGridSelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                // A negative SelectedIndex means nothing is selected; in that case _selectedDevice
                // keeps its previous value.
                if (DiscoveredDevicesGrid.SelectedIndex >= 0)
                {
                    var device = DiscoveredDevicesGrid.SelectedItem as IoTDevicePing;
                    if (device != null)
                    {
                        // Putting the row's Name into the text box makes the later Name comparison
                        // in ValidateInput match, so the row's IPAddress is used as well.
                        NameOrIpAddressTextBox.Text = device.Name;
                    }

                    // If the selected item is not an IoTDevicePing, the cast yields null and
                    // _selectedDevice is cleared.
                    _selectedDevice = device;
                }
            });
        }

        /// <summary>
        /// The flag makes any text change raised while the body runs return at once instead of
        /// entering the handler again.
        /// </summary>
        private void OnNameOrIPAddressTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            if (_ignoreNameOrIPAddressTextBoxEvent)
            {
                return;
            }

            this.TryRun(() =>
            {
                _ignoreNameOrIPAddressTextBoxEvent = true;

                _ = NameOrIpAddressTextBox.Text;
                _ignoreNameOrIPAddressTextBoxEvent = false;
            });
        }

        /// <summary>
        /// The OK button handler is async void and wraps its body in TryRunAsync. Its box branch
        /// validates and probes the device, then either loops through credential checks or asks for
        /// a first password. Its edge branch asks for credentials and then connects. The dialog
        /// closes only where DialogResult is set to true.
        /// </summary>
        private async void OnOKButtonClickAsync(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                if (_deviceType == IoTDeviceType.ObdenixDevice)
                {
                    // ValidateInput has already shown an error and focused the text box when it
                    // returns false.
                    if (!this.ValidateInput(_selectedDevice, out var obdeNixDevice))
                    {
                        return;
                    }

                    if (_selectedDevice == null && IPAddress.TryParse(obdeNixDevice.Name, out _))
                    {
                        obdeNixDevice.IPAddress = obdeNixDevice.Name;
                        obdeNixDevice.Name = string.Empty;
                    }

                    // Set default username
                    obdeNixDevice.Username = "ObdenixAdmin";
                    obdeNixDevice.Password = string.Empty;

                    // The first probe passes CancellationToken.None and connection type Unknown;
                    // its result is not inspected, and the next steps read only the device's State
                    // and Message.
                    var result =
                        await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_TryingToConnectToObdenixBox_"),
                            async cancellationToken =>
                            {
                                await obdeNixDevice
                                    .RetrieveRuntimeInfoAsync(null, CancellationToken.None, ObdenixDeviceConnectionTypes.Unknown);
                            }).ConfigureAwait(true);

                    // After the probe, Running opens the credentials loop only if empty-password
                    // users are allowed, AccessDenied always opens it, and any other state shows
                    // an error and stops.
                    var showDefaultWarning = false;
                    if (obdeNixDevice.State ==
                        ObdenixDeviceStates.Running) // Server requires login. ObdenixAdmin is a known user.
                    {
                        showDefaultWarning = false;
                        var allowEmptyPasswordToLogin = SettingsHelper.ReadAllowEmptyPasswordUsers();
                        if (allowEmptyPasswordToLogin)
                        {
                            showDefaultWarning = true;
                        }
                    }
                    else if (obdeNixDevice.State == ObdenixDeviceStates.AccessDenied)
                    {
                        showDefaultWarning = true;
                    }
                    else
                    {
                        // The device's own Message is preferred; the generic hint about the IP
                        // address or hostname is used only when Message is null, empty or
                        // whitespace.
                        var message = obdeNixDevice.Message.IsNotNullOrWhiteSpace()
                            ? obdeNixDevice.Message
                            : ResourcesHelper.GetValue("ObdenixEdgeDevice_ConnectionFailedPleaseCheckTheIPAddressOrHostname");
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectDeviceDialog_CouldNotAddBox"), new Exception(message));
                        return;
                    }

                    // Each pass opens the credentials dialog, connects with what the user entered
                    // and checks the outcome; cancelling the dialog leaves the OK handler.
                    if (showDefaultWarning)
                    {
                        var wrongPassword = true;
                        // Only the continue statements after a failed connection or an
                        // AccessDenied state start another pass; every other outcome either
                        // returns or sets wrongPassword to false.
                        while (wrongPassword)
                        {
                            var selectDefaultPasswordDialog =
                                new SelectDeviceCredentialsDialog(obdeNixDevice)
                                {
                                    Owner = this
                                };
                            if (selectDefaultPasswordDialog.ShowDialog() != true) // User canceled
                            {
                                return;
                            }

                            // A device with a Name or an IPAddress connects through IoTHub; only
                            // when both are null or empty is AzureServiceBus used. For example, a
                            // grid row named "box1" gives IoTHub.
                            var connectionType =
                                !string.IsNullOrEmpty(obdeNixDevice.IPAddress) ||
                                !string.IsNullOrEmpty(
                                    obdeNixDevice.Name) //if the device have a name/ipaddress we like to accet it
                                    ? ObdenixDeviceConnectionTypes.IoTHub
                                    : ObdenixDeviceConnectionTypes.AzureServiceBus; //no IOTHub information? so it may the azure device
                            var taskResult =
                                await TaskRunner.RunAsync(this,
                                        ResourcesHelper.GetValue("_General_TryingToConnectToObdenixBox_"),
                                        async cancellationToken =>
                                        {
                                            // Unlike the first probe, this call passes the
                                            // runner's cancellation token and the chosen
                                            // connection type.
                                            await obdeNixDevice
                                                .RetrieveRuntimeInfoAsync(null, cancellationToken, connectionType)
                                                .ConfigureAwait(false);
                                            if (connectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)  //if the connection is over Azure the rest doesn't matter we can ignore.
                                            {
                                                await obdeNixDevice.RetrieveIpAddressAsync()
                                                    .ConfigureAwait(false);
                                                await obdeNixDevice.RetrieveHostnameAsync(cancellationToken)
                                                    .ConfigureAwait(false);
                                            }
                                        })
                                    .ConfigureAwait(true);
                            // When Handle returns false the loop goes back to the credentials
                            // dialog instead of leaving.
                            if (!taskResult.Handle())
                            {
                                continue;
                            }

                            if (obdeNixDevice == null)
                            {
                                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_SomethingWentWrongWhileConnectingTheObdenixBox_errorIsUnkn"));
                                return;
                            }

                            // The result and version are kept for the timeserver check at the end
                            // of the pass, which needs a version greater than 2.7.0.0.
                            var parsed =
                                ProductVersion.TryParse(obdeNixDevice.RuntimeVersion, out var version);

                            //request running, because otherwise we have no idea what the box is or is doing.
                            if (obdeNixDevice.State != ObdenixDeviceStates.Running && obdeNixDevice.State != ObdenixDeviceStates.ResponseAwaited)
                            {
                                // A box without an installed runtime can still be added if the
                                // user confirms; after confirming, the flow continues to the
                                // password and user checks.
                                if (ObdenixDevice.RuntimeNotInstalledMessage.Equals(obdeNixDevice.Message,
                                        StringComparison.OrdinalIgnoreCase))
                                {
                                    if (!MessageBoxHelper.Confirm(this,
                                            ResourcesHelper.GetValue("SelectDeviceDialog__0_OnTheSelectedBox_1_DoYouStillWantToAddTheBox_",
                                                ObdenixDevice.RuntimeNotInstalledMessage, "\n\n")))
                                    {
                                        return;
                                    }
                                }
                                else if (obdeNixDevice.State == ObdenixDeviceStates.AccessDenied)
                                {
                                    // Wrong credentials show an error and go back to the
                                    // credentials dialog for another try.
                                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectDeviceDialog_BadCredentials"));
                                    continue;
                                }
                                else
                                {
                                    // Any other state that is not Running or ResponseAwaited ends
                                    // the flow without adding the box.
                                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_SomethingWentWrongWhileConnectingTheObdenixBox_0_1_"));
                                    return;
                                }
                            }
                            else if (!ProductVersion.TryParse(obdeNixDevice.RuntimeVersion, out var v))
                            {
                                // Continue with no version checking
                                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("_General_TheObdenixBoxIsUpAndRunning_ButTheVersionCannotBeRetrieved"));
                            }
                            else if (v.SmallerThan(new ProductVersion(2, 0, 0, 0, 0)))
                            {
                                MessageBoxHelper.ShowError(this,
                                    ResourcesHelper.GetValue("SelectDeviceDialog_ObdenixBoxesBelowVersion2_0_0_0AreNoLongerSupported_", v,CurrentVersion.Version));
                                return;
                            }
                            else if (CurrentVersion.Version.RuntimeGreaterThan(v))
                            {
                                MessageBoxHelper.ShowWarning(this,
                                    ResourcesHelper.GetValue("_General_TheObdenixBoxIsUpAndRunning_ButItsVersion_0_IsDifferentFro", v,CurrentVersion.Version));
                            }

                            // From here on the loop ends after this pass; later failures return
                            // instead of asking for credentials again.
                            wrongPassword = false;

                            // The flag stays false unless ReadPromptPasswordChangeFlagAsync
                            // completes and returns true.
                            var promptPasswordChange = false;
                            taskResult = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_TryingToConnectToObdenixBox_"),
                                async cancellationToken =>
                                {
                                    promptPasswordChange =
                                        await DeviceHelper.ReadPromptPasswordChangeFlagAsync(obdeNixDevice,
                                            cancellationToken).ConfigureAwait(false);
                                }).ConfigureAwait(true);
                            // The option dictionary maps button text to the index Select returns;
                            // index 0 means Change, and anything else skips the password dialog.
                            if (taskResult.Handle())
                            {
                                if (promptPasswordChange)
                                {
                                    var changePassword = ResourcesHelper.GetValue("General_Change");
                                    var later = ResourcesHelper.GetValue("General_Later");
                                    var options =
                                        new Dictionary<string, int> {{changePassword, 0}, {later, 1}};
                                    if (MessageBoxHelper.Select(this, ResourcesHelper.GetValue("General_DefaultPasswordShouldBeChanged"), options) == 0)
                                    {
                                        var setDevicePasswordDialog =
                                            new SetDevicePasswordDialog(obdeNixDevice, oldPwNecessary: true)
                                            {
                                                Owner = this
                                            };
                                        setDevicePasswordDialog.ShowDialog();
                                    }

                                    // The prompt time is recorded whether the user chose Change or
                                    // Later.
                                    obdeNixDevice.LastPasswordPrompt = DateTime.Now;
                                }
                            }

                            //Check for admin
                            if (!SettingsHelper.ReadAllowEmptyPasswordUsers()) //empty password is not allowed but the box needs passwords behind others....
                            {
                                // Stays null unless GetUsersAsync completes, in which case the
                                // null check below skips every user check.
                                List<User>? users = null;
                                taskResult = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("SelectDeviceDialog_CheckingUsers"),
                                    async cancellationToken =>
                                    {
                                        users = await DeviceHelper.GetUsersAsync(obdeNixDevice, cancellationToken)
                                            .ConfigureAwait(false);
                                    }).ConfigureAwait(true);
                                if (taskResult.Handle(null, true, true, false))
                                {
                                    if (users != null)
                                    {
                                        // The default user is the one whose ID equals Guid.Empty's
                                        // string form, compared ignoring case; users with a null
                                        // or empty ID are skipped.
                                        var userToCheck = users.FirstOrDefault(u =>
                                            !string.IsNullOrEmpty(u.ID) && u.ID.Equals(Guid.Empty.ToString(),
                                                StringComparison.InvariantCultureIgnoreCase));
                                        // The checks below use the version the box was first set
                                        // up with, not its current RuntimeVersion, and test it for
                                        // null before comparing.
                                        ProductVersion.TryParse(obdeNixDevice.InitialRuntimeVersion, out var runtimeVersion);
                                        
                                        if (userToCheck == null && runtimeVersion != null &&
                                            runtimeVersion >= new ProductVersion("3.7.0.0"))
                                        {
                                            if (new ProductVersion(obdeNixDevice.RuntimeVersion) > new ProductVersion("3.10.0.0"))  //only version 3.11.0.0 will support more than ones
                                            {
                                                if (
                                                    MessageBoxHelper.Confirm(this,
                                                        ResourcesHelper.GetValue("SelectDeviceDialog_ThereIsAProblemWithTheUsers")))
                                                {
                                                    // The reset uses CancellationToken.None, and the
                                                    // handler returns without setting DialogResult, so
                                                    // the dialog stays open for a later attempt.
                                                    await DeviceHelper
                                                        .ResetUserAsync(obdeNixDevice, CancellationToken.None)
                                                        .ConfigureAwait(true);
                                                    MessageBoxHelper.Show(this,
                                                        ResourcesHelper.GetValue("SelectDeviceDialog_ObdenixBoxWillBeRestartedTryItAgainInAShortMoment"));
                                                    return;
                                                }
                                            }

                                            MessageBoxHelper.ShowError(this,
                                                ResourcesHelper.GetValue("SelectDeviceDialog_TheObdenixDefaultUserCouldNotBeFoundPleaseContactObdenixSupport"));
                                            return;
                                        }

                                        //any 3.7.x user management can only support one user
                                        if (runtimeVersion != null &&
                                            runtimeVersion >= new ProductVersion("3.7.0.0")) //user management needed!
                                        {
                                            // The name that was just used is compared, ignoring
                                            // case, with every user's name; if it is not found, a
                                            // warning suggests the default user's name instead.
                                            if (!users.Any(u =>
                                                    u.Name.Equals(obdeNixDevice.Username,StringComparison.InvariantCultureIgnoreCase)))  // User does not exist anymore, provide a hint
                                            {
                                                var securityWarning = new YesNoDialogWithCheckbox(
                                                    ResourcesHelper.GetValue("SelectDeviceDialog_ToImproveSecurityPleaseUseAObdenixUserLike_0_WindowsUsersShouldBeUsedForAdministratingPurposesOnly").ReplaceWith(userToCheck.Username),
                                                    ResourcesHelper.GetValue("SelectDeviceDialog_DespiteTheSecurityRisk"),
                                                    ResourcesHelper.GetValue("_General_Continue"), ResourcesHelper.GetValue("_General_Cancel")
                                                )
                                                { Owner = this };
                                                // Cancel stops the import. Continue with the
                                                // checkbox ticked goes on unchanged. Continue
                                                // without it asks for a password when the default
                                                // user has none, or asks for admin credentials when
                                                // it has one.
                                                if (securityWarning.ShowDialog() == true)
                                                {
                                                    // User confirmed, do nothing but continue
                                                    if (securityWarning.CheckBoxValue)
                                                    {
                                                        //User has choosen to ignore the warning and continue
                                                    }
                                                    else
                                                    {
                                                        //user has choosen to continue
                                                        if (!userToCheck.HasPassword)
                                                        {
                                                            //set password for owner
                                                            //Set your own password
                                                            var setNow = ResourcesHelper.GetValue("General_Set");
                                                            var cancel = ResourcesHelper.GetValue("_General_Cancel");
                                                            var options =
                                                                new Dictionary<string, int> {{setNow, 0}, {cancel, 1}};


                                                            // Any choice other than index 0 (Set) stops the
                                                            // import without adding the box.
                                                            if (MessageBoxHelper.Select(this,
                                                                    ResourcesHelper.GetValue("SelectDeviceDialog_CongratsOnYourNewObdenixBoxPleaseSetAPasswordForTheDefaultUser"),
                                                                        options) != 0)
                                                            {
                                                                return;
                                                            }

                                                            // The password dialog gets the object returned by
                                                            // Clone, with the default user's name and an empty
                                                            // password set on it, while obdeNixDevice keeps the
                                                            // Username and Password fields it already has.
                                                            var obdenixDeviceUser =
                                                                (obdeNixDevice.Clone() as ObdenixDevice);
                                                            obdenixDeviceUser.Username = userToCheck.Username;
                                                            obdenixDeviceUser.Password = String.Empty;
                                                            // IsWindowsAdmin is stored as its string form on the
                                                            // device property.
                                                            obdenixDeviceUser.IsWindowsAdminUser =
                                                                userToCheck.IsWindowsAdmin.ToString();
                                                            var setDevicePasswordDialog =
                                                                new SetDevicePasswordDialog(obdenixDeviceUser, false)
                                                                {
                                                                    Owner = this
                                                                };
                                                            if (setDevicePasswordDialog.ShowDialog() != true) // user canceled
                                                            {
                                                                return;
                                                            }
                                                            //fall trough to close this window

                                                        }
                                                        else
                                                        {
                                                            // The admin credentials dialog is opened with the
                                                            // user name "ObdenixAdmin" and works on
                                                            // obdeNixDevice itself.
                                                            var adminCredentialsDialog =
                                                                new SelectDeviceCredentialsDialog(obdeNixDevice,
                                                                    "ObdenixAdmin")
                                                                {
                                                                    Owner = this
                                                                };

                                                            if (adminCredentialsDialog.ShowDialog() != true
                                                            ) // User canceled
                                                            {
                                                                return;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // User canceled the import, do nothing
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (parsed && version.GreaterThan(new ProductVersion(2, 7, 0, 0)))
                            {
                                if (!SettingsHelper.ReadFullyDeny40404())
                                {
                                    DeviceHelper.TimeserverResponse? timeserverResponse = null;
                                    taskResult = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("SelectDeviceDialog_CheckTimeserver"), async () =>
                                    {
                                        // Please do not change this call to an asynchronous method to prevent a mistake and mishmash with SetBoxTimeInformationDialog bug.
                                        timeserverResponse =
                                            DeviceHelper.CheckTimeserverAsync(obdeNixDevice, CancellationToken.None)
                                                .Result;
                                    }).ConfigureAwait(true);
                                    // The time dialog is shown only when the check completed and
                                    // reported a false State; its result does not change whether
                                    // the box is added.
                                    if (taskResult.Handle()
                                        && !timeserverResponse!.State)
                                    {
                                        new SetBoxTimeInformationDialog(obdeNixDevice, timeserverResponse.Timeserver,
                                                timeserverResponse.Timezone)
                                            {Owner = this}
                                            .ShowDialog();
                                    }
                                }
                            }

                            // Every path through the pass that has not returned reaches this
                            // point; setting DialogResult on the modal window closes it, and the
                            // caller reads Device.
                            Device = obdeNixDevice;
                            DialogResult = true;
                        }
                    }
                    else if(!showDefaultWarning && string.IsNullOrEmpty(obdeNixDevice.Password)) //Azure Devices needing a password
                    {
                        // Set maps to 0 and Cancel to 1; any result other than 0 leaves the dialog
                        // open without adding the box.
                        var setNow = ResourcesHelper.GetValue("General_Set");
                        var cancel = ResourcesHelper.GetValue("_General_Cancel");
                        var options =
                            new Dictionary<string, int> { { setNow, 0 }, { cancel, 1 } };

                        //ask user to set a password for this Azure Box admin
                        if (MessageBoxHelper.Select(this,
                                        ResourcesHelper.GetValue("SelectDeviceDialog_CongratsOnYourNewObdenixBoxPleaseSetAPasswordForTheDefaultUser"),
                                            options) != 0)
                        {
                            return;
                        }
                        
                        
                        // oldPwNecessary is false because the box is still using the empty default
                        // password.
                        var setDevicePasswordDialog =
                            new SetDevicePasswordDialog(obdeNixDevice,oldPwNecessary: false)
                            {
                                Owner = this
                            };

                        if (setDevicePasswordDialog.ShowDialog() != true) // User canceled
                        {
                            return; //if the user don't set the password we are not able to go further.
                        }
                        
                        // The box is accepted only after the password dialog returned true.
                        Device = obdeNixDevice;
                        DialogResult = true;
                    }
                }
                else
                {
                    // Edge devices always ask for credentials first, with "Administrator" as the
                    // proposed user, before any connection is attempted.
                    if (_deviceType == IoTDeviceType.ObdenixEdgeDevice)
                    {
                        if (!this.ValidateEdgeInput(_selectedDevice, out var edgeDevice))
                        {
                            return;
                        }
                        var selectEdgeCredentialsDialog = new SelectDeviceCredentialsDialog(edgeDevice, "Administrator") { Owner = this };
                        if (selectEdgeCredentialsDialog.ShowDialog() != true)
                        {
                            return;
                        }

                        // The same rule as for boxes: a Name or IPAddress selects IoTHub,
                        // otherwise AzureServiceBus.
                        var connectionType =
                            !string.IsNullOrEmpty(edgeDevice.IPAddress) ||
                            !string.IsNullOrEmpty(
                                edgeDevice.Name) //if the device have a name/ipaddress we like to accet it
                                ? ObdenixDeviceConnectionTypes.IoTHub
                                : ObdenixDeviceConnectionTypes.AzureServiceBus; //no IOTHub information? so it may the azure device
                        var result =
                            await TaskRunner.RunAsync(this,
                                    ResourcesHelper.GetValue("_General_TryingToConnectToObdenixEdge_"),
                                    async cancellationToken =>
                                    {
                                        await edgeDevice
                                            .RetrieveEdgeInfoAsync(null, cancellationToken, connectionType)
                                            .ConfigureAwait(false);
                                    })
                                .ConfigureAwait(true);

                        // Only a user cancel returns here; other failures fall through to the
                        // state check, which reports edgeDevice.Message.
                        if (result.IsUserCanceled)
                        {
                            return;
                        }

                        if (edgeDevice == null)
                        {
                            MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_SomethingWentWrongWhileConnectingTheObdenixEdge_errorIsUnkn"));
                            return;
                        }

                        // Any state other than Running or ResponseAwaited shows the edge's
                        // message, or a generic one when Message is null, and stops.
                        if (edgeDevice.State != ObdenixDeviceStates.Running && edgeDevice.State != ObdenixDeviceStates.ResponseAwaited)
                        {
                            MessageBoxHelper.Show(this, edgeDevice.Message ?? ResourcesHelper.GetValue("_General_SomethingWentWrongWhileConnectingTheObdenixEdge_errorIsUnkn"));
                            return;
                        }

                        // EdgeDevice and DialogResult are set only inside the callback passed to
                        // Handle.
                        result.Handle(() =>
                        {
                            EdgeDevice = edgeDevice;
                            DialogResult = true;
                        });
                    }
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Clears Device and returns false; EdgeDevice is left as it was.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Device = null;
            DialogResult = false;
        }

        /// <summary>
        /// Checks the typed text, decides whether the selected row still applies, and builds a new
        /// ObdenixDevice in the Unloaded state. It also initialises the shared HTTP client from the
        /// current settings so the connection calls that follow use them. It returns false only
        /// when the text is neither a hostname nor an IP address.
        /// </summary>
        private bool ValidateInput(IoTDevicePing? device, out ObdenixDevice? obdeNixDevice)
        {
            obdeNixDevice = null;
            var address = DeviceHelper.IsHostnameOrIpAddress(NameOrIpAddressTextBox.Text, out var ipAddress);
            if (address == false)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheBoxNameOrIPAddressIsNotValid_"));
                NameOrIpAddressTextBox.Focus();
                return false;
            }

            if (device != null && !device.Name.Equals(NameOrIpAddressTextBox.Text) && !device.IPAddress.Equals(NameOrIpAddressTextBox.Text))
            {
                device = null;
            }

            obdeNixDevice = new ObdenixDevice();

            if (device != null)
            {
                obdeNixDevice.Name = device.Name;
                obdeNixDevice.IPAddress = device.IPAddress;
            }
            else
            {
                obdeNixDevice.Name = ipAddress != null ? null : NameOrIpAddressTextBox.Text;
                obdeNixDevice.IPAddress = ipAddress != null ? ipAddress.ToString() : null;
            }

            obdeNixDevice.State = ObdenixDeviceStates.Unloaded;

            // Runs after every successful validation, so changed HTTP settings take effect on the
            // next OK click.
            HttpClientSingleton.Instance.Init(SettingsHelper.ReadHttpClientSettings());
            return true;
        }

        /// <summary>
        /// Edge counterpart of ValidateInput; it uses EdgeHelper for the address check and sets no
        /// State on the new device.
        /// </summary>
        private bool ValidateEdgeInput(IoTDevicePing? device, out ObdenixEdgeDevice? edgeDevice)
        {
            edgeDevice = null;
            var address = EdgeHelper.IsHostnameOrIpAddress(NameOrIpAddressTextBox.Text, out var ipAddress);
            if (address == false)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheBoxNameOrIPAddressIsNotValid_"));
                NameOrIpAddressTextBox.Focus();
                return false;
            }

            if (device != null && !device.Name.Equals(NameOrIpAddressTextBox.Text) && !device.IPAddress.Equals(NameOrIpAddressTextBox.Text))
            {
                device = null;
            }

            edgeDevice = new ObdenixEdgeDevice();

            if (device != null)
            {
                edgeDevice.Name = device.Name;
                edgeDevice.IPAddress = device.IPAddress;
            }
            else
            {
                edgeDevice.Name = ipAddress != null ? null : NameOrIpAddressTextBox.Text;
                edgeDevice.IPAddress = ipAddress != null ? ipAddress.ToString() : null;
            }

            HttpClientSingleton.Instance.Init(SettingsHelper.ReadHttpClientSettings());
            return true;
        }

        /// <summary>
        /// Rebuilds the bound collection in place in two steps. First it removes shown entries that
        /// no discovered device of the current type matches by both Name and IPAddress. Then it
        /// passes every discovered device of that type to AddOrUpdate. The grid keeps the same
        /// collection object throughout.
        /// </summary>
        private void SelectShownDevices()
        {
            // The comparisons use the invariant culture and are case-sensitive, and ToArray
            // snapshots the entries before any are removed.
            foreach (var shownDevice in _shownDevices.Where(s => !_discoveredDevices.Any(d =>
                         d.Type == _deviceType && 
                         d.Name.Equals(s.Name, StringComparison.InvariantCulture) &&
                         d.IPAddress.Equals(s.IPAddress, StringComparison.InvariantCulture))).ToArray())
            {
                _shownDevices.Remove(shownDevice);
            }

            // Devices of other types stay in _discoveredDevices but are never added to the grid's
            // collection.
            foreach (var discoveredDevice in _discoveredDevices)
            {
                if (discoveredDevice.Type == _deviceType)
                {
                    _shownDevices.AddOrUpdate(discoveredDevice);
                }
            }
        }


    }
}
