/*
 * Shows and edits the settings of one box in the box-management window. It reads the box's name,
 * id, display orientation, keyboard layout, license, audio and capture devices, debug flag and
 * cloud and hub state through DeviceHelper, and shows them in GeneralTabViewModel. LoadDataAsync
 * loads the user's role on the box first; through SetUIPermissions that role decides which
 * controls are enabled and whether cloud settings are read at all. It then starts the remaining
 * reads in parallel. Each editable value keeps an Old copy in the view model, and SaveDataAsync
 * sends only values that differ from it. Button handlers manage visualizations, restart, reset or
 * shut down the box, join or leave the hub, toggle cloud options and take screenshots, each
 * wrapped in TaskRunner or TryRun so errors reach the parent window.
 */
using Obdenix.Common.AzureServiceBus.Exceptions;
using Obdenix.Common;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Common.Network;
using Obdenix.Common.Network.Http;
using Obdenix.Common.Types;
using Obdenix.Common.Win32.Enums;
using Obdenix.Common.Win32.Structs;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.ObdenixHUB;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels.ManageBox;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Obdenix.Designer.Views.ViewModels.ManageBox;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
using ObdenixHubBoxJoinState = Obdenix.Designer.DataModels.ObdenixHUB.ObdenixHubBoxJoinState;
using TextBox = System.Windows.Controls.TextBox;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{

    public partial class GeneralTabView : BoxSettingsTabView
    {
        #region Fields

        /// <summary>
        /// Token source for device commands issued outside a TaskRunner. OnTabActivated and the
        /// running branch of OnDeviceStateChanged create it. It is cancelled and set to null when
        /// the device stops, and cancelled when the view unloads. Handlers that read _cts.Token
        /// expect it to be set at that moment.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Permissions of the current user on this box. It starts as a freshly constructed Role and
        /// is replaced by LoadDeviceUserRoleAsync. SetUIPermissions reads it to enable, disable or
        /// hide controls.
        /// </summary>
        private Role _currentBoxUserRole;
        /// <summary>
        /// Marks this tab as one whose changes the surrounding settings window saves through
        /// SaveDataAsync.
        /// </summary>
        public override bool IsSavableTab => true;
        /// <summary>
        /// View model bound as DataContext. It holds both the current and the Old values that
        /// SaveDataAsync compares.
        /// </summary>
        internal GeneralTabViewModel ViewModel { get; }

        /// <summary>
        /// Decides whether cloud connection, cloud id and hub URL are loaded and reloaded.
        /// SetUIPermissions recomputes it from the runtime version and the user's role, so it is
        /// only meaningful after that method has run with the loaded role.
        /// </summary>
        private bool _showCloudSettings = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Wires the Unloaded handler, creates the view model from this view and its Device, and
        /// applies permissions once with the default Role so the controls have a defined state
        /// before any data arrives.
        /// </summary>
        internal GeneralTabView()
        {
            InitializeComponent();
            Unloaded += GeneralTabView_Unloaded;

            ViewModel = new GeneralTabViewModel(this, Device);
            DataContext = ViewModel;

            _currentBoxUserRole = new Role();

            SetUIPermissions();
        }
        /// <summary>
        /// Delegates to the view model, which compares current values against their Old copies.
        /// </summary>
        public override bool HasChanges()
        {
            return ViewModel.HasChanges();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills the visualization list synchronously from Device, then runs the device reads
        /// inside one TaskRunner operation that shows a loading message. The role is awaited before
        /// anything else because SetUIPermissions, called from it, sets _showCloudSettings, which
        /// the cloud branch below reads. On success the two edit toggles are unchecked.
        /// </summary>
        public override async Task LoadDataAsync()
        {
            ViewModel.BoxName = Device.Name;
            ViewModel.BoxId = Device.BoxId;
            // Newest upload first; ties keep the order of Device.Obdenixs.
            ViewModel.Visualizations = new ObservableCollection<VisualizationItemViewModel>(from pb in Device.Obdenixs
                select new VisualizationItemViewModel(pb.Title, pb.ID, pb.UploadTime)
                into a
                orderby a.UploadTime descending
                select a);
            // Preselects the visualization whose id equals Device.DefaultId; if no entry matches,
            // FirstOrDefault leaves the selection null.
            ViewModel.SelectedVisualization =
                (from a in ViewModel.Visualizations where a.ObdenixId == Device.DefaultId select a)
                .FirstOrDefault();

            var loadDataTask = await TaskRunner.RunAsync(
                parentWindow: ParentWindow, 
                text: ResourcesHelper.GetValue("_General_LoadingData_"),
                action: async (progress, cancellationToken) =>
                {
                    await LoadDeviceUserRoleAsync(cancellationToken);

                    List<Task> tasks = [];

                    // Audio output and capture devices are queried only when the runtime version
                    // parses and is greater than 4.0.0.0.0. Otherwise the audio section's
                    // visibility is left as it was and no audio task joins the list.
                    if (ProductVersion.TryParse(Device.RuntimeVersion, out ProductVersion productVersion) && productVersion.GreaterThan(new ProductVersion("4.0.0.0.0")))
                    {
                        Task loadAudioTask = LoadAudioOutputDevicesAsync(cancellationToken);
                        Task loadCaptureTask = LoadCaptureDevicesAsync(cancellationToken);

                        tasks.Add(loadAudioTask);
                        tasks.Add(loadCaptureTask);

                        ViewModel.AudioDevicesVisible = Visibility.Visible;
                    }

                    Task loadDisplayInfoTask = LoadDisplayInformationAsync(cancellationToken);
                    Task loadKeyboardLayoutTask = LoadKeyboardLayoutAsync(cancellationToken);
                    Task loadLicenseNameTask = LoadLicenseNameAsync(cancellationToken);
                    Task loadLicenseKeyTask = LoadLicenseKeyAsync(cancellationToken);
                    Task loadHardwareKeyTask = LoadHardwareKeyAsync(cancellationToken);
                    Task loadPreviewImageTask = LoadPreviewImageAsync(cancellationToken);
                    // These two reads are started but neither awaited nor added to tasks, so
                    // Task.WhenAll below does not wait for them and their exceptions do not reach
                    // the TaskRunner result.
                    _ = LoadObdenixHubBoxJoinStateAsync(cancellationToken);
                    _ = LoadDebugModeTaskAsync(cancellationToken);

                    if (_showCloudSettings)
                    {
                        // When the box is reached over the Azure Service Bus connection, that
                        // connection is itself proof that cloud communication is on, so the id is
                        // taken from Device instead of being queried.
                        if (Device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                        {
                            ViewModel.CloudId = Device.CloudId;
                            ViewModel.IsCloudConnectionEnabled = true;
                        }
                        else
                        {
                            tasks.Add(LoadBoxCloudConnectionInfoAsync(cancellationToken));
                            tasks.Add(LoadBoxCloudIdAsync(cancellationToken));
                        }

                        tasks.Add(LoadCloudHubUrlInfoAsync(cancellationToken));
                    }

                    tasks.AddRange([
                        loadDisplayInfoTask,
                        loadKeyboardLayoutTask,
                        loadLicenseNameTask,
                        loadLicenseKeyTask,
                        loadHardwareKeyTask,
                        loadPreviewImageTask
                    ]);

                    // Waits for all queued reads; a failure in any of them faults the whole load,
                    // and the TaskRunner result then skips the Handle action.
                    await Task.WhenAll(tasks).ConfigureAwait(true);
                }).ConfigureAwait(true);

            loadDataTask.Handle(
                action: () =>
                {
                    boxNameEditToggleBtn.IsChecked = false;
                    licenseKeyEditToggleBtn.IsChecked = false;
                });
        }
        /// <summary>
        /// Reads the current display settings and copies the orientation into both the selected and
        /// the Old index, so an unchanged orientation is not resent on save.
        /// </summary>
        private async Task LoadDisplayInformationAsync(CancellationToken cancellationToken)
        {
            Devmode devMode = await DeviceHelper.GetScreenResolutionAsync(Device, cancellationToken).ConfigureAwait(true);
            ViewModel.OldOrientationIndex = (int)(ViewModel.SelectedOrientationIndex = (int)devMode.dmDisplayOrientation);
        }
        private async Task LoadKeyboardLayoutAsync(CancellationToken cancellationToken)
        {
            KeyboardLayout keyboardLayout = await DeviceHelper.GetKeyboardLayoutAsync(Device, cancellationToken).ConfigureAwait(true);
            // Finds the layout entry whose Item2 equals the device's layout and stores its
            // position as both selected and Old index.
            ViewModel.OldKeyboardLayoutIndex = ViewModel.SelectedKeyboardLayoutIndex = ViewModel.KeyboardLayouts.IndexOf(ViewModel.KeyboardLayouts.FirstOrDefault(k => k.Item2 == keyboardLayout));
        }
        /// <summary>
        /// Reads the "License" environment variable from the box and shows the name of the license
        /// LicenseHelper derives from it. This read is separate from the identical one in
        /// LoadLicenseKeyAsync.
        /// </summary>
        private async Task LoadLicenseNameAsync(CancellationToken cancellationToken)
        {
            string license = (await DeviceHelper.ReadPropertyFromEnvironmentVariableAsync(Device, "License", cancellationToken).ConfigureAwait(false)).Item1;
            License l = LicenseHelper.GetLicense(Device, license);
            ViewModel.LicenseName = l.ToString();
        }
        private async Task LoadLicenseKeyAsync(CancellationToken cancellationToken)
        {
            // Item1 of the returned tuple is the variable's value; it becomes both the edited and
            // the Old license key so SaveDataAsync sends it only after the user changes it.
            string license = (await DeviceHelper.ReadPropertyFromEnvironmentVariableAsync(Device, "License", cancellationToken).ConfigureAwait(false)).Item1;
            ViewModel.OldLicenseKey = ViewModel.LicenseKey = license;
        }
        private async Task LoadHardwareKeyAsync(CancellationToken cancellationToken)
        {
            // The connection list is read with CancellationToken.None, so cancelling the load does
            // not stop this read. LicenseHelper derives the hardware key from the returned IPv4
            // connections.
            List<IPv4Connection> connections = await DeviceHelper.ReadConnectionsAsync(Device, CancellationToken.None).ConfigureAwait(false);
            ViewModel.HardwareKey = LicenseHelper.GetLicenseId(connections);
        }
        /// <summary>
        /// Sets IsDebugMode from the device's JSON answer. A "Debugmode" key, matched
        /// case-insensitively, whose value parses as a boolean gives that value. A missing key, a
        /// non-object answer or, for example, "yes" all give false.
        /// </summary>
        private async Task LoadDebugModeTaskAsync(CancellationToken cancellationToken)
        {
            var debugModeInfoJObject = await DeviceHelper.GetDebugModeAsync(Device, cancellationToken).ConfigureAwait(false) as JObject;

            if (debugModeInfoJObject != null &&
                debugModeInfoJObject.TryGetValue("Debugmode", StringComparison.OrdinalIgnoreCase, out JToken debugMode) &&
                bool.TryParse(debugMode?.ToString(), out bool debugmode))
            {
                ViewModel.IsDebugMode = debugmode;
            }
            else
            {
                ViewModel.IsDebugMode = false;
            }
        }
        /// <summary>
        /// Stores the role and then reapplies permissions. Dispatcher.Invoke is needed because
        /// ConfigureAwait(false) may resume on a pool thread while SetUIPermissions touches
        /// controls.
        /// </summary>
        private async Task LoadDeviceUserRoleAsync(CancellationToken cancellationToken)
        {
            var result = await DeviceHelper.GetDeviceUserRoleAsync(Device, cancellationToken).ConfigureAwait(false);
            _currentBoxUserRole = result;
            Dispatcher.Invoke(SetUIPermissions);
        }
        /// <summary>
        /// Shows the box's cloud id and passes it to SaveBoxCloudIdToUserSettings so the stored
        /// device list follows the box.
        /// </summary>
        private async Task LoadBoxCloudIdAsync(CancellationToken cancellationToken)
        {
            string boxCloudId = await DeviceHelper.LoadBoxCloudIdAsync(Device, cancellationToken).ConfigureAwait(true);
            ViewModel.CloudId = boxCloudId;
            SaveBoxCloudIdToUserSettings(boxCloudId);
        }
        /// <summary>
        /// Replaces the output device list, raises PropertyChanged for it explicitly, and selects
        /// the first entry as both current and Old selection. An empty list leaves both null.
        /// </summary>
        private async Task LoadAudioOutputDevicesAsync(CancellationToken cancellationToken)
        {

            List<string> result = await DeviceHelper.GetAudioOutputDevicesAsync(Device, cancellationToken);

            ViewModel.AudioOutputDevices = result;

            ViewModel.RaisePropertyChanged(nameof(ViewModel.AudioOutputDevices));

            ViewModel.SelectedAudioOutputDeviceItem = result.FirstOrDefault();
            ViewModel.OldSelectedAudioOutputDeviceItem = ViewModel.SelectedAudioOutputDeviceItem;
        }
        /// <summary>
        /// Same pattern as the audio outputs: the first capture device becomes both current and Old
        /// selection, or null when the list is empty.
        /// </summary>
        private async Task LoadCaptureDevicesAsync(CancellationToken cancellationToken)
        {

            List<string> result = await DeviceHelper.GetCaptureDevicesAsync(Device, cancellationToken);

            ViewModel.CaptureDevices = result;

            ViewModel.RaisePropertyChanged(nameof(ViewModel.CaptureDevices));

            ViewModel.SelectedCaptureDeviceItem = result.FirstOrDefault();
            ViewModel.OldSelectedCaptureDeviceItem = ViewModel.SelectedCaptureDeviceItem;
        }

        /// <summary>
        /// Updates Device.CloudId and the matching entry in the stored device collection. It does
        /// nothing when the id already equals Device.CloudId. If no stored entry has the same
        /// BoxId, only the in-memory Device changes and nothing is saved.
        /// </summary>
        private void SaveBoxCloudIdToUserSettings(string boxCloudId)
        {
            if (Device.CloudId == boxCloudId)
            {
                return;
            }

            Device.CloudId = boxCloudId;

            var devices = ObdenixDeviceCollection.CreateFromUserData();
            var device = devices.FirstOrDefault(d => d.BoxId == Device.BoxId);
            if (device != null)
            {
                device.CloudId = boxCloudId;
                devices.Save();
            }
        }

        /// <summary>
        /// Sets IsCloudConnectionEnabled from the device's answer. Only text that bool.TryParse
        /// accepts, such as "True" or "false", counts; anything else, including null, gives false.
        /// </summary>
        private async Task LoadBoxCloudConnectionInfoAsync(CancellationToken cancellationToken)
        {
            if (bool.TryParse(await DeviceHelper.LoadBoxCloudConnectionInfoAsync(Device, cancellationToken).ConfigureAwait(true), out var isBoxCloudConnectionEnabled))
            {
                ViewModel.IsCloudConnectionEnabled = isBoxCloudConnectionEnabled;
            }
            else
            {
                ViewModel.IsCloudConnectionEnabled = false;
            }
        }

        /// <summary>
        /// Derives IsCloudHubUrlDev from the device's hub URL text. With "url;True" the part after
        /// the first ';' parses to true and the flag becomes false; with "url;False" it becomes
        /// true. Text without a usable boolean after ';' is compared whole against
        /// GetCloudHubUrl(true). Empty text gives false.
        /// </summary>
        private async Task LoadCloudHubUrlInfoAsync(CancellationToken cancellationToken)
        {
            string cloudHubUrlInfoText = await DeviceHelper.LoadCloudHubUrlInfoAsync(Device, ParentWindow.UserHubInfo, cancellationToken).ConfigureAwait(false);

            if (!cloudHubUrlInfoText.IsNullOrEmpty() && cloudHubUrlInfoText.Contains(';') && bool.TryParse(cloudHubUrlInfoText.Split(';')[1], out bool isContainsDev))
            {
                ViewModel.IsCloudHubUrlDev = !isContainsDev;
            }
            else if (!string.IsNullOrEmpty(cloudHubUrlInfoText))
            {
                ViewModel.IsCloudHubUrlDev = cloudHubUrlInfoText.Equals(ObdenixHubInfo.GetCloudHubUrl(true));
            }
            else
            {
                ViewModel.IsCloudHubUrlDev = false;
            }
        }

        /// <summary>
        /// Creates a fresh token source each time the tab becomes active, replacing any earlier one
        /// without cancelling it.
        /// </summary>
        public override void OnTabActivated()
        {
            _cts = new CancellationTokenSource();
        }
        /// <summary>
        /// When the device stops, it disables the grid and cancels pending device commands. When
        /// the device runs again and the grid is still disabled, it creates a new token source,
        /// enables the grid and reloads everything. An already enabled grid is not reloaded, so
        /// repeated running notifications trigger no extra loads.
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
            else
            {
                if (!MainGrid.IsEnabled)
                {
                    _cts = new CancellationTokenSource();
                    MainGrid.IsEnabled = true;
                    await LoadDataAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Maps role flags onto controls. CanSetSystemSettings governs the name, restart, shutdown,
        /// reset and orientation controls. CanSetProperties governs the license key, CanManageUsers
        /// the hub join and leave buttons, and CanManageVisualizations swaps between the
        /// visualization block and a no-permission block.
        /// </summary>
        private void SetUIPermissions()
        {
            BoxName.IsReadOnly = !_currentBoxUserRole.CanSetSystemSettings;
            LicenseKeyTextBox.IsReadOnly = !_currentBoxUserRole.CanSetProperties;

            ScreenshotBlock.Visibility = _currentBoxUserRole.CanTakeScreenshot ? Visibility.Visible : Visibility.Collapsed;

            RestartButton.IsEnabled = _currentBoxUserRole.CanSetSystemSettings;
            ShutDownButton.IsEnabled = _currentBoxUserRole.CanSetSystemSettings;
            ResetAlertButton.IsEnabled = _currentBoxUserRole.CanSetSystemSettings;

            OrientationsList.IsEnabled = _currentBoxUserRole.CanSetSystemSettings;

            JoinHubButton.IsEnabled = _currentBoxUserRole.CanManageUsers;
            LeaveHubButton.IsEnabled = _currentBoxUserRole.CanManageUsers;

            // Block
            NoPermissionVisualizationsBlock.Visibility = !_currentBoxUserRole.CanManageVisualizations
                ? Visibility.Visible
                : Visibility.Collapsed;
            VisualizationBlock.Visibility = _currentBoxUserRole.CanManageVisualizations
                ? Visibility.Visible
                : Visibility.Collapsed;

            if (new ProductVersion(Device.RuntimeVersion).SmallerThan(new ProductVersion("3.3.0.0")))
            {
                CloudSettingsSection.Visibility = Visibility.Collapsed;
                _showCloudSettings = false;
            }
            else
            {
                _showCloudSettings = _currentBoxUserRole.CanSetSystemSettings ||
                                     _currentBoxUserRole.CanUseCloudCommunication;
                CloudSettingsSection.Visibility = _showCloudSettings ? Visibility.Visible : Visibility.Collapsed;
            }

            // For packages of type Data the upload button is disabled regardless of the user's
            // role.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                UploadVisualizationButton.IsEnabled = false;
            }

        }
        /// <summary>
        /// Runs on the parent window's dispatcher because the image is assigned to a control. Any
        /// exception from the screenshot call, including cancellation, shows the bundled
        /// placeholder image instead of failing the load.
        /// </summary>
        private async Task LoadPreviewImageAsync(CancellationToken cancellationToken)
        {
            await ParentWindow.TryRunWithDispatcherAsync(async () =>
            {
                try
                {
                    BitmapImage image = await DeviceHelper.TakeScreenshotAsync(Device, cancellationToken).ConfigureAwait(true);
                    PreviewImage.Source = image;
                }
                catch
                {
                    PreviewImage.Source = new BitmapImage(new Uri("/Obdenix.Designer;component/Resources/Images/LoadScreenshot_Large.png", UriKind.Relative));
                }
            });
        }
        /// <summary>
        /// Asks the box for its hub join state using a clone of the main window's hub connection
        /// info, or null when there is none. Any returned exception is discarded. The state is
        /// written on the dispatcher and only if Device is still set.
        /// </summary>
        private async Task LoadObdenixHubBoxJoinStateAsync(CancellationToken cancellationToken)
        {
            if (Device == null)
            {
                return;
            }

            ObdenixHubInfo connectionInfo = (MainWindow.Current.ViewModel.ObdenixHubInfo)?.Clone() as ObdenixHubInfo;

            (ObdenixHubBoxJoinState joinState, Exception _) = await DeviceHelper.CheckJoinObdenixHubAsync(Device, connectionInfo, cancellationToken).ConfigureAwait(true);

            await ParentWindow.TryRunWithDispatcherAsync(async () =>
            {
                if (Device != null)
                {
                    Device.ObdenixHubBoxJoinState = joinState;
                }
            });
        }
        /// <summary>
        /// Closes the application's windows from the last index down to index 1; the window at
        /// index 0 is not closed.
        /// </summary>
        private void CloseAllWindows()
        {
            ParentWindow.TryRun(() =>
            {
                for (int i = System.Windows.Application.Current.Windows.Count - 1; i > 0; i--)
                {
                    System.Windows.Application.Current.Windows[i]?.Close();
                }

            });
        }
        /// <summary>
        /// Validates the name first: empty or whitespace names and names DeviceHelper.IsHostname
        /// rejects stop the save with an error and focus the name box. A changed BoxId is applied
        /// without asking when the old one is empty, otherwise only after confirmation. A declined
        /// confirmation restores the old id and returns false.
        /// </summary>
        public override async Task<bool> SaveDataAsync()
        {
            if (ViewModel.BoxName.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(ParentWindow,
                    ResourcesHelper.GetValue("_General_TheNewBoxNameMustNotBeEmpty_"));
                BoxName.Focus();
                return false;
            }
            if (!DeviceHelper.IsHostname(ViewModel.BoxName))
            {
                MessageBoxHelper.ShowError(ParentWindow,
                    ResourcesHelper.GetValue("_General_TheNewBoxNameIsNotAValidHostname_"));
                BoxName.Focus();
                return false;
            }
            bool modifyObdenixBoxID = false;
            if (!string.Equals(Device.BoxId, ViewModel.BoxId, StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(Device.BoxId))
                {
                    modifyObdenixBoxID = true;
                }
                else if (MessageBoxHelper.Confirm(ParentWindow, ResourcesHelper.GetValue("GeneralTabView_DoYouReallyWantToChangeTheObdenixBoxID")))
                {
                    modifyObdenixBoxID = true;
                }
                else
                {
                    ViewModel.BoxId = Device.BoxId;
                    return false;
                }
            }

            // Set when the box name is sent; after a successful save it marks the device as
            // Querying and tells the user the box restarts.
            bool restartInitiated = false;

            var saveResult = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_Saving_"),
                async cancellationToken =>
                {
                    // Each block runs only when the edited value differs from its Old copy and
                    // updates that copy afterwards, so saving twice sends nothing the second time.
                    // The steps run one after another in this order, and a failing step skips the
                    // later ones.
                    if (ViewModel.SelectedAudioOutputDeviceItem != ViewModel.OldSelectedAudioOutputDeviceItem)
                    {
                        await DeviceHelper.SetAudioOutputDeviceAsync(Device,
                            cancellationToken,
                            index: ViewModel.AudioOutputDevices.IndexOf(ViewModel.SelectedAudioOutputDeviceItem));
                        // Reloads the list after switching so the view shows what the box now
                        // reports. The reload uses _cts.Token rather than the TaskRunner token.
                        await LoadAudioOutputDevicesAsync(_cts.Token);

                        ViewModel.OldSelectedAudioOutputDeviceItem = ViewModel.SelectedAudioOutputDeviceItem;
                    }

                    if (ViewModel.SelectedCaptureDeviceItem != ViewModel.OldSelectedCaptureDeviceItem)
                    {
                        await DeviceHelper.SetCaptureDeviceAsync(Device,
                            cancellationToken,
                            index: ViewModel.CaptureDevices.IndexOf(ViewModel.SelectedCaptureDeviceItem));
                        await LoadCaptureDevicesAsync(_cts.Token);

                        ViewModel.OldSelectedCaptureDeviceItem = ViewModel.SelectedCaptureDeviceItem;
                    }

                    // The license key is compared ordinally, so a change of case alone is saved.
                    if (!string.Equals(ViewModel.LicenseKey, ViewModel.OldLicenseKey, StringComparison.Ordinal))
                    {
                        PropertyInfoCollection propertiesCollection = new PropertyInfoCollection
                        {
                            new PropertyInfo { Name = "License", Value = ViewModel.LicenseKey }
                        };
                        await DeviceHelper.SavePropertiesAsEnvironmentVariableAsync(Device,
                            propertiesCollection,
                            cancellationToken,
                            true);

                        ViewModel.OldLicenseKey = ViewModel.LicenseKey;
                    }

                    if (ViewModel.OldOrientationIndex != ViewModel.SelectedOrientationIndex)
                    {
                        // The two -1 arguments are passed in place of the other display values.
                        // The final argument is true only when the box name is unchanged.
                        await DeviceHelper.SetDisplayInformationAsync(Device, cancellationToken, ViewModel.SelectedOrientationIndex, -1, -1, Device.Name == ViewModel.BoxName).ConfigureAwait(false);
                        ViewModel.OldOrientationIndex = ViewModel.SelectedOrientationIndex;
                    }

                    if (ViewModel.OldKeyboardLayoutIndex != ViewModel.SelectedKeyboardLayoutIndex)
                    {
                        // The selected index picks the layout entry, and its Item2 is the value
                        // sent to the box.
                        await DeviceHelper.SetKeyboardLayoutAsync(Device, cancellationToken, ViewModel.KeyboardLayouts[ViewModel.SelectedKeyboardLayoutIndex].Item2).ConfigureAwait(false);
                        ViewModel.OldKeyboardLayoutIndex = ViewModel.SelectedKeyboardLayoutIndex;
                    }

                    // The name comparison ignores case, so changing only the case of the box name
                    // sends nothing. After sending, the code waits three seconds before continuing
                    // with the BoxID step.
                    if (!string.Equals(Device.Name, ViewModel.BoxName, StringComparison.OrdinalIgnoreCase))
                    {
                        var newName = ViewModel.BoxName;
                        await DeviceHelper.SetDeviceNameAsync(Device, newName, cancellationToken).ConfigureAwait(false);
                        Device.Name = newName;
                        restartInitiated = true;
                        await Task.Delay(3000).ConfigureAwait(false);
                    }

                    // The new BoxID is written as the "BoxID" environment variable, and Device is
                    // updated only after the write succeeds.
                    if (modifyObdenixBoxID)
                    {
                        var newName = ViewModel.BoxId;
                        PropertyInfoCollection propertiesCollection = new PropertyInfoCollection
                        {
                            new PropertyInfo { Name = "BoxID", Value = newName }
                        };
                        await DeviceHelper.SavePropertiesAsEnvironmentVariableAsync(Device, propertiesCollection, cancellationToken, true);
                        Device.BoxId = newName;
                    }

                }).ConfigureAwait(true);

            // Handle unchecks the edit toggles on success and its boolean result becomes the
            // return value, so callers learn whether the save went through.
            bool isSaved = saveResult.Handle(() =>
            {
                licenseKeyEditToggleBtn.IsChecked = false;
                boxNameEditToggleBtn.IsChecked = false;
            });

            if (isSaved && restartInitiated)
            {
                Device.State = ObdenixDeviceStates.Querying;
                MessageBoxHelper.Show(ParentWindow, ResourcesHelper.GetValue("General_ObdenixBoxWillBeRestarted"));
            }

            return isSaved;
        }

        /// <summary>
        /// Downloads the selected visualization package into a temporary file and opens it as a new
        /// package in the main window. Path.GetTempFileName already returns a full path, so
        /// Path.Combine yields that path unchanged. Does nothing when no visualization is selected.
        /// </summary>
        private async Task OpenVisualizationInDesignerAsync()
        {
            if (ViewModel.SelectedVisualization != null)
            {
                // Joins username and password as "user:pass"; the HTTP branch base64-encodes this
                // as a Basic authorization header.
                var credentials = "{0}:{1}".ReplaceWith(Device.Username, Device.Password);
                var obdenixId = ViewModel.SelectedVisualization.ObdenixId;
                var mainWindow = MainWindow.Current.ViewModel;
                string packageZipFilePath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());

                var operationResult = await TaskRunner.RunAsync(ParentWindow,
                    ResourcesHelper.GetValue("_General_OpeningVisualization_"),
                    async cancellationToken =>
                    {
                        // Over the Service Bus the file is fetched with a "GetLocalFile" request
                        // for /obdenixs/<id>.pbmx and arrives as a byte array. Otherwise it is
                        // fetched by HTTP GET from the same path under the device's base URI.
                        if (Device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                        {
                            var parameter = new Dictionary<string, object>
                            {
                                { "path", "/obdenixs/" + obdenixId + ".pbmx" }
                            };
                            byte[] resultBytes = await MessageBrokerService.SendRequestAsync<byte[]>(Device, "GetLocalFile", cancellationToken, parameter).ConfigureAwait(false);

                            using (var packageStream = new MemoryStream(resultBytes))
                            {
                                using var tempFile = new FileStream(packageZipFilePath, FileMode.Create);
                                await packageStream.CopyToAsync(tempFile).ConfigureAwait(false);
                                await tempFile.FlushAsync(cancellationToken).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            string downloadUrl = $"{Device.GetBaseUri()}obdenixs/{obdenixId}.pbmx";
                            using var visualizationDownloadRequest = new HttpRequestMessage(HttpMethod.Get, downloadUrl);

                            visualizationDownloadRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(credentials)));

                            using var visualizationResponseMessage = await HttpClientSingleton.Instance.SendProxyAwareAsync(visualizationDownloadRequest, cancellationToken).ConfigureAwait(false);

                            if (visualizationResponseMessage.IsSuccessStatusCode)
                            {

                                await using var packageStream = await visualizationResponseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);
                                using var tempFile = new FileStream(packageZipFilePath, FileMode.Create);
                                await packageStream.CopyToAsync(tempFile).ConfigureAwait(false);
                                await tempFile.FlushAsync(cancellationToken).ConfigureAwait(false);
                            }
                            else if (visualizationResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                throw new IoTDeviceUnauthorizedException();
                            }
                            else
                            {
                                throw new MessageException(ResourcesHelper.GetValue("_General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", new object[] { visualizationResponseMessage.StatusCode }));
                            }
                        }

                    }).ConfigureAwait(true);

                // Cloud connection errors are shown here, and isFaulted then turns off file
                // logging in Handle below so the same failure is not logged again.
                var isFaulted = operationResult.HandleError<CloudConnectionResultException>(e => MessageBoxHelper.ShowError(ParentWindow, e.Message, e));

                // On success it creates the package from the downloaded file, remembers this
                // device as the last selected one, hides the backstage and closes the other
                // windows.
                operationResult.Handle(async () =>
                {

                    await mainWindow
                        .CreateNewPackageAsync(packageZipFilePath, obdenixId).ConfigureAwait(true);
                    SettingsHelper.SaveLastSelectedDevice(Device);
                    MainWindow.Current.HideBackStage();
                    CloseAllWindows();
                }, closeParentDialog: true, logExceptionToFile: !isFaulted);
            }
        }
        /// <summary>
        /// Switches the box's own cloud connection. It is refused while the Designer itself talks
        /// to the box over the Service Bus. If setting the connection fails, the toggle reverts and
        /// the event is marked handled. The cloud settings are then reloaded either way, and if
        /// that reload fails the toggle is set back to the clicked value.
        /// </summary>
        private async void OnCloudConnectionClick(object sender, RoutedEventArgs e)
        {
            await ParentWindow.TryRunAsync(async () =>
            {
                if (Device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                {
                    MessageBoxHelper.ShowError(ParentWindow,
                        ResourcesHelper.GetValue(
                            "GeneralTabView_CannotChangeCloudSettingsWhileConnectedOverTheCloud"));
                    return;
                }

                var toggleButton = sender as System.Windows.Controls.Primitives.ToggleButton;
                if (toggleButton?.IsChecked != null)
                {
                    var isChecked = toggleButton.IsChecked.GetValueOrDefault();

                    var enableCloudConnection = await TaskRunner.RunAsync(ParentWindow,
                        ResourcesHelper.GetValue("_General_LoadingData_"), async cancellationToken =>
                        {
                            await DeviceHelper.SetBoxCloudConnectionAsync(Device, isChecked, cancellationToken);
                        }).ConfigureAwait(true);

                    if (!enableCloudConnection.Handle(closeParentDialog: true, logExceptionToFile: true))
                    {
                        toggleButton.IsChecked = !isChecked;
                        e.Handled = true;
                    }

                    var reloadCloudSettings = await TaskRunner.RunAsync(ParentWindow,
                        ResourcesHelper.GetValue("_General_LoadingData_"),
                        async cancellationToken =>
                        {
                            var tasks = new List<Task>();
                            if (_showCloudSettings)
                            {
                                tasks.Add(LoadBoxCloudConnectionInfoAsync(cancellationToken));
                                tasks.Add(LoadBoxCloudIdAsync(cancellationToken));
                                tasks.Add(LoadCloudHubUrlInfoAsync(cancellationToken));
                            }

                            if (tasks.Any())
                            {
                                await Task.WhenAll(tasks).ConfigureAwait(false);
                            }
                        }).ConfigureAwait(true);

                    if (!reloadCloudSettings.Handle(closeParentDialog: true, logExceptionToFile: true))
                    {
                        toggleButton.IsChecked = isChecked;
                    }
                }
            });
        }
        /// <summary>
        /// Asks for confirmation and then has the box generate a new cloud id. On success the view
        /// model and the stored device list take the new id. Like the connection toggle, it is
        /// refused while connected over the Service Bus.
        /// </summary>
        private async void OnRecreateCloudIdClick(object sender, RoutedEventArgs e)
        {
            await ParentWindow.TryRunAsync(async () =>
            {
                if (Device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                {
                    MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("GeneralTabView_CannotChangeCloudSettingsWhileConnectedOverTheCloud"));
                    return;
                }

                if (!MessageBoxHelper.Confirm(ParentWindow, ResourcesHelper.GetValue("GeneralTabView_DoYouReallyWantToRecreateTheCloudIdItMustBeManuallyTransferredToObdenixHubOnline")))
                {
                    return;
                }

                string newCloudId = null;

                var recreateCloudId = await TaskRunner.RunAsync(ParentWindow,
                    ResourcesHelper.GetValue("_General_LoadingData_"), async cancellationToken =>
                    {
                        newCloudId = await DeviceHelper.RecreateBoxCloudIdAsync(Device, cancellationToken);
                    }).ConfigureAwait(true);

                recreateCloudId.Handle(async () =>
                {
                    ViewModel.CloudId = newCloudId;
                    SaveBoxCloudIdToUserSettings(newCloudId);
                });
            });
        }
        private void OnCopyBoxCloudIdButtonClick(object sender, RoutedEventArgs e)
        {
            ParentWindow.TryRun(() =>
            {
                ClipboardHelper.SetText(ViewModel.CloudId);
            });
        }
        /// <summary>
        /// Cancels device commands still running on _cts when the view leaves the visual tree.
        /// </summary>
        private void GeneralTabView_Unloaded(object sender, RoutedEventArgs e)
        {
            ParentWindow.TryRun(() =>
            {
                _cts?.Cancel();
            });
        }
        /// <summary>
        /// Any exception escaping the open operation is reported as a generic error on the parent
        /// window's dispatcher, since ConfigureAwait(false) may resume off the UI thread.
        /// </summary>
        private async void OnDownloadDesignerClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                await OpenVisualizationInDesignerAsync().ConfigureAwait(false);
            }
            catch
            {
                ParentWindow.TryRunWithDispatcher(() =>
                {
                    MessageBoxHelper.ShowError(ParentWindow,
                        ResourcesHelper.GetValue("_General_SomethingWentWrongDuringVisualizationOpening_"));
                });
            }
        }
        /// <summary>
        /// Activates the selected visualization on the box. On success it becomes Device.DefaultId
        /// and is the only entry whose played button is visible. The explicit PropertyChanged
        /// refreshes bindings on the selection.
        /// </summary>
        private async void OnVisualizationStartButtonClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel.SelectedVisualization == null)
                {
                    return;
                }

                var restartResult = await TaskRunner.RunAsync(ParentWindow,
                    ResourcesHelper.GetValue("_General_StartingObdenixBox_"),
                    async cancellationToken =>
                    {
                        await DeviceHelper.ActivateObdenixAsync(Device, ViewModel.SelectedVisualization.ObdenixId, cancellationToken).ConfigureAwait(false);
                    }).ConfigureAwait(true);

                restartResult.Handle(() =>
                {
                    Device.DefaultId = ViewModel.SelectedVisualization.ObdenixId;

                    ViewModel.SelectedVisualization.PlayedButtonVisibility = Visibility.Visible;
                    foreach (var visu in ViewModel.Visualizations.Where(pb => pb != ViewModel.SelectedVisualization))
                    {
                        visu.PlayedButtonVisibility = Visibility.Collapsed;
                    }

                    ViewModel.RaisePropertyChanged(nameof(ViewModel.SelectedVisualization));
                });
            }
            catch (Exception)
            {
                MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("_General_SomethingWentWrongDuringVisualizationStarting_"));
            }
        }
        /// <summary>
        /// Deactivates the selected visualization. On success, Device.DefaultId and the selection
        /// switch to the fixed id used in the code below, and that entry's played button is shown.
        /// </summary>
        private async void OnVisualizationStopButtonClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel.SelectedVisualization == null)
                {
                    return;
                }

                var restartResult = await TaskRunner.RunAsync(ParentWindow,
                    ResourcesHelper.GetValue("_General_ApplicationIsBeingClosed_"),
                    async cancellationToken => { await DeviceHelper.DeactivateObdenixAsync(Device, ViewModel.SelectedVisualization.ObdenixId, cancellationToken).ConfigureAwait(false); }).ConfigureAwait(true);

                restartResult.Handle(() =>
                {
                    Device.DefaultId = "b8dbaa27-6044-4569-8902-e621cd9c99ac";

                    ViewModel.SelectedVisualization.PlayedButtonVisibility = Visibility.Collapsed;
                    ViewModel.SelectedVisualization = ViewModel.Visualizations.FirstOrDefault(a => a.ObdenixId.Equals("b8dbaa27-6044-4569-8902-e621cd9c99ac", StringComparison.InvariantCulture));
                    ViewModel.SelectedVisualization.PlayedButtonVisibility = Visibility.Visible;

                    ViewModel.RaisePropertyChanged(nameof(ViewModel.SelectedVisualization));
                });
            }
            catch
            {
                MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("_General_SomethingWentWrongDuringVisualizationStopping_"));
            }
        }
        /// <summary>
        /// After confirmation it deletes the selected visualization on the box. On success it
        /// removes the entry from the list, sets Device.DefaultId to the same fixed id as the stop
        /// handler, and selects the entry with that id, or null if none exists.
        /// </summary>
        private async void OnVisualizationDeleteButtonClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel.SelectedVisualization == null)
                {
                    return;
                }
                if (!MessageBoxHelper.Confirm(ParentWindow, ResourcesHelper.GetValue("_General_DoYouReallyWantToDeleteTheVisualization_0_", ViewModel.SelectedVisualization.ObdenixTitle)))
                {
                    return;
                }

                var deleteResult = await TaskRunner.RunAsync(ParentWindow,
                    ResourcesHelper.GetValue("_General_DeletingVisualization_"),
                    async cancellationToken => { await DeviceHelper.DeleteObdenixAsync(Device, ViewModel.SelectedVisualization.ObdenixId, cancellationToken).ConfigureAwait(false); }).ConfigureAwait(true);

                deleteResult.Handle(() =>
                {
                    ViewModel.Visualizations.Remove(ViewModel.SelectedVisualization);

                    Device.DefaultId = "b8dbaa27-6044-4569-8902-e621cd9c99ac";
                    ViewModel.SelectedVisualization = ViewModel.Visualizations.FirstOrDefault(a => a.ObdenixId.Equals("b8dbaa27-6044-4569-8902-e621cd9c99ac", StringComparison.InvariantCulture));
                });
            }
            catch
            {
                MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("_General_SomethingWentWrongDuringVisualizationDeleting_"));
            }
        }
        /// <summary>
        /// Restarts the box after confirmation using _cts.Token and marks it as Querying.
        /// Cancellation is ignored; other errors are shown on the dispatcher because the await
        /// resumes with ConfigureAwait(false).
        /// </summary>
        private async void OnRestartButtonClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBoxHelper.Confirm(ParentWindow, ResourcesHelper.GetValue("_General_DoYouReallyWantToRestartTheBox_")))
                {
                    await DeviceHelper.RestartDeviceAsync(Device, _cts.Token).ConfigureAwait(false);
                    Device.State = ObdenixDeviceStates.Querying;
                }
            }
            catch (TaskCanceledException)
            {
                //No error occurred, so ignore this exception.
                return;
            }
            catch (Exception ex)
            {
                ParentWindow.TryRunWithDispatcher(() =>
                {
                    MessageBoxHelper.ShowError(ParentWindow, ex);
                });
            }
        }
        /// <summary>
        /// Resets the runtime after confirmation, then removes every device with the same BoxId
        /// from the parent window's list without awaiting that removal.
        /// </summary>
        private async void OnResetButtonClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBoxHelper.Confirm(ParentWindow, ResourcesHelper.GetValue("_General_DoYouReallyWantToResetTheBox_IMPORTANT_ThisWillResetAllRunti")))
                {
                    await DeviceHelper.ResetRuntimeAsync(Device, _cts.Token).ConfigureAwait(true);

                    _ = ParentWindow.ViewModel.RemoveObdenixDevicesAsync(
                          ParentWindow.ViewModel.Devices.Where(d =>
                              d.BoxId.Equals(Device.BoxId)).ToList());
                }
            }
            catch (TaskCanceledException)
            {
                //No error occurred, so ignore this exception.
                return;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ParentWindow, ex);
            }
        }
        /// <summary>
        /// Joins the box to the hub with a clone of the main window's hub info. A faulted result
        /// shows its error; success shows a message and reloads the whole tab so the join state and
        /// settings are current.
        /// </summary>
        private async void OnJoinObdenixHubClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBoxHelper.Confirm(ParentWindow,
                        ResourcesHelper.GetValue("GeneralTabView_JoinObdenixHubConfirm")))
                {
                    var joinResult = await TaskRunner.RunAsync(ParentWindow,
                        ResourcesHelper.GetValue("_General_LoadingData_"),
                        async (progress, cancellationToken) =>
                        {
                            ObdenixHubInfo connectionInfo = MainWindow.Current.ViewModel.ObdenixHubInfo?.Clone() as ObdenixHubInfo;
                            await DeviceHelper
                                .JoinObdenixHubAsync(Device, connectionInfo, cancellationToken).ConfigureAwait(true);
                        });

                    if (joinResult.IsFaulted)
                    {
                        MessageBoxHelper.ShowError(ParentWindow, joinResult.Error);
                    }
                    else
                    {
                        MessageBoxHelper.Show(ParentWindow,
                            ResourcesHelper.GetValue("GeneralTabView_JoinObdenixHubSuccessfully"));
                        await LoadDataAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                //No error occurred, so ignore this exception.
                return;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ParentWindow, ex);
            }
        }
        /// <summary>
        /// Mirror of the join handler for leaving the hub; the leave call uses _cts.Token rather
        /// than the TaskRunner token.
        /// </summary>
        private async void OnLeaveObdenixHubClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBoxHelper.Confirm(ParentWindow,
                        ResourcesHelper.GetValue("GeneralTabView_leaveObdenixHubConfirm")))
                {
                    var leaveResult = await TaskRunner.RunAsync(ParentWindow,
                        ResourcesHelper.GetValue("_General_LoadingData_"),
                        async (progress, cancellationToken) =>
                        {
                            ObdenixHubInfo connectionInfo = MainWindow.Current.ViewModel.ObdenixHubInfo?.Clone() as ObdenixHubInfo;
                            await DeviceHelper
                                .LeaveObdenixHubAsync(Device, connectionInfo, _cts.Token).ConfigureAwait(true);
                        });

                    if (leaveResult.IsFaulted)
                    {
                        MessageBoxHelper.ShowError(ParentWindow, leaveResult.Error);
                    }
                    else
                    {
                        MessageBoxHelper.Show(ParentWindow,
                            ResourcesHelper.GetValue("GeneralTabView_LeftObdenixHubSuccessfully"));
                        await LoadDataAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                //No error occurred, so ignore this exception.
                return;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ParentWindow, ex);
            }
        }
        /// <summary>
        /// Opens the device's base URI, without a trailing slash, with the system's default
        /// handler.
        /// </summary>
        private void OnWebInterfaceButtonClick(object sender, RoutedEventArgs e)
        {
            ParentWindow.TryRun(() =>
            {
                ProcessHelper.OpenPath(Device.GetBaseUri().ToString().TrimEnd('/'));
            });
        }
        /// <summary>
        /// Copies the hardware key loaded by LoadHardwareKeyAsync and confirms the copy to the
        /// user.
        /// </summary>
        private void OnCopyLicenseIdClick(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(ViewModel.HardwareKey);
            MessageBoxHelper.Show(ParentWindow, ResourcesHelper.GetValue("BoxIdMissingDialog_LicenseIDCopied"));
        }
        /// <summary>
        /// Opens the hub URL from the main window's connection info. When the device has a HubDbId,
        /// the path /boxdetails/&lt;HubDbId&gt; is appended to the URL with its trailing slash
        /// trimmed. A missing hub URL only shows a message.
        /// </summary>
        private void OnCloudHubButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRunAsync(async () =>
            {
                ParentWindow.TryRun(() =>
                {
                    var connectionData = MainWindow.Current.ViewModel.ObdenixHubInfo;

                    if (string.IsNullOrEmpty(connectionData?.HubUrl))
                    {
                        MessageBoxHelper.Show(ParentWindow,
                            ResourcesHelper.GetValue("GeneralTabView_ObdenixHubUrlNotFound"));
                        return;
                    }

                    if (string.IsNullOrEmpty(Device.HubDbId))
                    {
                        ProcessHelper.OpenPath(connectionData.HubUrl.TrimEnd('/'));
                    }
                    else
                    {
                        ProcessHelper.OpenPath(connectionData.HubUrl.TrimEnd('/') + "/boxdetails/" + Device.HubDbId);
                    }
                });
            });
        }
        /// <summary>
        /// Appends "swagger" directly to the base URI string.
        /// </summary>
        private void OnSwaggerInterfaceButtonClick(object sender, RoutedEventArgs e)
        {
            ParentWindow.TryRun(() =>
            {
                ProcessHelper.OpenPath(Device.GetBaseUri().ToString() + "swagger");
            });
        }
        /// <summary>
        /// Sends the shutdown command with _cts.Token after confirmation; cancellation is ignored
        /// and other errors are shown on the dispatcher.
        /// </summary>
        private async void OnShutDownButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBoxHelper.Confirm(ParentWindow, ResourcesHelper.GetValue("GeneralTabView_ItIsNotPossibleToStartTheBoxFromTheDesignerAgain_DoYouReally")))
                {
                    await DeviceHelper.ShutdownDeviceAsync(Device, _cts.Token).ConfigureAwait(false);
                }
                Device.State = ObdenixDeviceStates.Querying;
            }
            catch (TaskCanceledException)
            {
                //No error occurred, so ignore this exception.
                return;
            }
            catch (Exception ex)
            {
                ParentWindow.TryRunWithDispatcher(() =>
                {
                    MessageBoxHelper.ShowError(ParentWindow, ex);
                });
            }
        }
        /// <summary>
        /// Takes a screenshot and saves it to disk without showing the dialog.
        /// </summary>
        private async void OnTakeScreenshotButtonClickAsync(object sender, RoutedEventArgs e)
        {
            await LoadNewScreenshotAsync(withPreview: false).ConfigureAwait(false);
        }
        /// <summary>
        /// Takes a screenshot in a TaskRunner operation and puts it in the preview. With
        /// withPreview it shows the screenshot dialog. Otherwise it saves a 960x540 PNG named after
        /// the device in an Obdenix folder under the roaming application data folder. On failure
        /// the placeholder image is restored on the dispatcher.
        /// </summary>
        private async Task LoadNewScreenshotAsync(bool withPreview)
        {
            BitmapImage image = null;
            var takeScreenshotResult = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_TakingScreenshot_"),
                async cancellationToken =>
                {
                    image = await DeviceHelper.TakeScreenshotAsync(Device, cancellationToken).ConfigureAwait(false);
                }).ConfigureAwait(true);
            takeScreenshotResult.Handle(() =>
            {
                PreviewImage.Source = image;
                var screenShotDialog = new ScreenshotDialog(Device.Name)
                {
                    ImgContent = image
                };
                if (withPreview)
                {
                    screenShotDialog.ShowDialog();
                }
                else
                {
                    var fileDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // CreateDirectory does nothing when the folder already exists, so this is
                    // needed only on the first save.
                    Directory.CreateDirectory(fileDir + "\\Obdenix");
                    screenShotDialog.SaveFile(fileDir + "\\Obdenix\\" + Device.Name + ".png", 960, 540, image);
                    screenShotDialog.Close();
                }
            }, closeParentDialog: true, logExceptionToFile: false);

            if (takeScreenshotResult.IsFaulted)
            {
                ParentWindow.TryRunWithDispatcher(() =>
                {
                    PreviewImage.Source =
                        new BitmapImage(new Uri(
                            "/Obdenix.Designer;component/Resources/Images/LoadScreenshot_Large.png",
                            UriKind.Relative));
                });
            }
        }
        /// <summary>
        /// Clicking the preview takes a fresh screenshot and shows it in the dialog.
        /// </summary>
        private async void OnPreviewImagePreviewMouseUpAsync(object sender, MouseButtonEventArgs e)
        {
            await LoadNewScreenshotAsync(true).ConfigureAwait(false);
        }
        /// <summary>
        /// Opens the button's context menu directly below the button on a normal click.
        /// </summary>
        private void OnUpdateButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var contextMenu = button.ContextMenu;
            contextMenu.PlacementTarget = button;
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Asks for confirmation and reverts the view model flag if the user declines. Otherwise it
        /// sends the first of the two fixed hub addresses when checked, the second when unchecked,
        /// together with the negated check state. If the box reports that flag after ';',
        /// LoadCloudHubUrlInfoAsync negates it again, so a checked box reads back as
        /// IsCloudHubUrlDev true. A failed update also reverts the flag.
        /// </summary>
        private async void OnCloudHubUrlCheckboxChanged(object sender, RoutedEventArgs e)
        {
            await ParentWindow.TryRunAsync(async () =>
            {
                if (sender is CheckBox checkBox && checkBox.IsChecked != null)
                {
                    var isChecked = checkBox.IsChecked.GetValueOrDefault();

                    if(!MessageBoxHelper.Confirm(ParentWindow, ResourcesHelper.GetValue("GeneralTabView_DoYouReallyWantToChangeTheCloudHubUrlTheBoxWillOnlyConnectToTheSelectedHubAfterwards")))
                    {
                        // toggle value back and only react to the change if confirmed
                        ViewModel.IsCloudHubUrlDev = !isChecked;
                        e.Handled = true;
                        return;
                    }

                    var aktElement = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"),
                        async cancellationToken =>
                        {
                            await DeviceHelper.SetCloudHubUrlInfoAsync(Device, isChecked ? "http://203.0.113.53:16545" : "https://hub.obdenix.com", !isChecked, cancellationToken);
                        }).ConfigureAwait(true);

                    if (!aktElement.Handle(closeParentDialog: true, logExceptionToFile: true))
                    {
                        ViewModel.IsCloudHubUrlDev = !isChecked;
                        e.Handled = true;
                        return;
                    }
                }
            });
        }

        /// <summary>
        /// Sends the new debug flag to the box; if the update fails, IsDebugMode is set back to the
        /// opposite of the clicked state and the event is marked handled.
        /// </summary>
        private async void OnIsDebugModeChanged(object sender, RoutedEventArgs e)
        {
            await ParentWindow.TryRunAsync(async () =>
            {
                if (sender is CheckBox checkBox && checkBox.IsChecked != null)
                {
                    var isChecked = checkBox.IsChecked.GetValueOrDefault();

                    var aktElement = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"),
                        async cancellationToken =>
                        {
                            await DeviceHelper.SetDebugModeAsync(Device, cancellationToken, isChecked);
                        }).ConfigureAwait(true);

                    if(!aktElement.Handle(closeParentDialog: true, logExceptionToFile: true))
                    {
                        ViewModel.IsDebugMode = !isChecked;
                        e.Handled = true;
                        return;
                    }
                }
            });
        }

        #endregion

    }
}
