/*
 * Backs the box management dialog. It loads the saved boxes, groups them through a
 * ListCollectionView, and exposes commands for editing groups, uploading the current package,
 * updating, restarting, shutting down and removing boxes. Group membership and display order live
 * in each device's Group and GroupOrder strings; every group command rewrites those strings,
 * refreshes the view and usually rebuilds the group menu. Uploads run from a single-box or bulk
 * command through confirmation and data-mapping dialogs into ConfirmUploadVisualizationsAsync,
 * which zips the package once and deploys it box by box. Updates resolve a branch, get an update
 * archive, extract it under the update path and pass the boxes to DeviceHelper.
 */
using Obdenix.Common.AzureServiceBus.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Helpers;
using Obdenix.Common.Network.Http;
using Obdenix.Common.Data;

using Obdenix;
using Obdenix.Common;
using Obdenix.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.Administration.ManageBoxViews;
using Obdenix.Designer.Views.Data;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data.PBEdge;
using Obdenix.Designer.Views.ViewModels.ManageBox;

using License = Obdenix.Runtime.License;
using Versioning = Obdenix.Designer.Core.Versioning;

namespace Obdenix.Designer.ViewModels.ManageBox
{
    internal class ObdenixBoxManageDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// One problem collected during an upload run. After the upload task finishes, Error
        /// entries are shown as error dialogs and Warning entries as warnings, in the order they
        /// were added.
        /// </summary>
        internal class UploadIssue
        {
            internal enum IssueType
            {
                Error,
                Warning
            }

            internal UploadIssue(IssueType type, string message)
            {
                Type = type;
                Message = message;
            }

            internal IssueType Type { get; set; }
            internal string Message { get; set; }
        }

        #region private fields

        /// <summary>
        /// Cancellation sources supplied by the creator of this view model. Restart and shutdown
        /// look up a token by matching BoxId against the keys, so every box they act on is expected
        /// to have an entry here.
        /// </summary>
        private Dictionary<ObdenixDeviceViewModel, CancellationTokenSource> _cts;
        private readonly ObdenixBoxManageDialog _view;
        private ObdenixDevice _selectedDevice;
        private ManageBoxViewMode _viewMode;
        /// <summary>
        /// Submenu inside the device context menu that lists the groups. CreateGroupsMenuItems
        /// clears and refills this same instance, so the device menu built once keeps showing
        /// current groups.
        /// </summary>
        private MenuItem _groupsMenuItems = new MenuItem();

        #endregion private fields

        #region commands

        public ICommand GroupMoveUpCommand { get; }

        public ICommand GroupMoveDownCommand { get; }

        public ICommand GroupDeleteCommand { get; }

        public ICommand GroupRenameCommand { get; }

        public ICommand GroupCreateCommand { get; }

        public ICommand DeviceDeleteCommand { get; }

        public ICommand DeleteBoxesCommand { get; }

        public ICommand EditDataNameCommand { get; }

        public ICommand UploadVisualizationCommand { get; }

        public ICommand UploadVisualizationsCommand { get; }

        public ICommand UpdateBoxCommand { get; }

        public ICommand UpdateBoxesCommand { get; }

        public ICommand AddBoxesToGroupCommand { get; }

        public ICommand RestartBoxesCommand { get; }

        public ICommand ShutdownBoxesCommand { get; }

        public ICommand UpdateBoxManuallyCommand { get; }

        public ICommand UpdateBoxesManuallyCommand { get; }

        public ICommand DownloadUpdateFileCommand { get; }

        public ICommand UpdateBoxToReleaseCommand { get; }

        public ICommand UpdateBoxesToReleaseCommand { get; }

        public ICommand AddToGroupCommand { get; }

        public ICommand SaveCommand { get; }

        public ICommand LoadDataCommand { get; }

        public object SelectedTab { get; set; }

        /// <summary>
        /// Resolves the content of the selected tab as a settings tab. It is null when no tab is
        /// selected or the tab holds other content; the state notification then does nothing and
        /// save or load have no tab to work on.
        /// </summary>
        private BoxSettingsTabView SelectedTabView => (SelectedTab as TabItem)?.Content as BoxSettingsTabView;

        #endregion commands

        #region public Screen

        public ContextMenu GroupContextMenu { get; set; }

        public ContextMenu AddBoxesToGroupContextMenu { get; set; }

        public ContextMenu DeviceContextMenu { get; set; }

        public ListCollectionView GroupedDevices { get; set; }

        public ObservableCollection<ObdenixDeviceViewModel> Devices { get; set; }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old device to the new one, so only the
        /// selected device drives tab state and release-button visibility.
        /// ShowUpdateToReleaseButton is raised as well because it is computed from this value.
        /// </summary>
        public ObdenixDevice SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                if (_selectedDevice != null)
                {
                    _selectedDevice.PropertyChanged -= OnDevicePropertyChangedAsync;
                }

                _selectedDevice = value;

                if (_selectedDevice != null)
                {
                    _selectedDevice.PropertyChanged += OnDevicePropertyChangedAsync;
                }

                RaisePropertyChanged(nameof(SelectedDevice));
                RaisePropertyChanged(nameof(ShowUpdateToReleaseButton));
            }
        }

        public ManageBoxViewMode ViewMode
        {
            get
            {
                return _viewMode;
            }
            set
            {
                _viewMode = value;
                RaisePropertyChanged(nameof(ViewMode));
            }
        }

        /// <summary>
        /// Set from outside the class. While it is true, LoadDataCommand stays disabled.
        /// </summary>
        public bool DeviceHasSmallerVersion { get; internal set; }

        /// <summary>
        /// Shows the &quot;Update to Release&quot; entries only for boxes whose effective branch is non-master.
        /// </summary>
        public bool ShowUpdateToReleaseButton => IsBranchBuild(SelectedDevice);

        /// <summary>
        /// True only for a non-null device whose branch name is not blank and is not master,
        /// ignoring case. Examples: "Master" gives false, "feature-x" gives true, an empty or
        /// whitespace name gives false.
        /// </summary>
        private static bool IsBranchBuild(ObdenixDevice device)
        {
            return device != null
                && !string.IsNullOrWhiteSpace(device.EffectiveBranchName)
                && !string.Equals(device.EffectiveBranchName, "master", StringComparison.OrdinalIgnoreCase);
        }

        #endregion public Screen

        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixBoxManageDialogViewModel"/> class.
        /// </summary>
        public ObdenixBoxManageDialogViewModel(ObdenixBoxManageDialog view, Dictionary<ObdenixDeviceViewModel, CancellationTokenSource> cts)
        {
            this._cts = cts;
            this._view = view;
            // Devices start sorted by name. Display order within the view is then decided by
            // ObdenixDeviceGroupComparer, not by this list order.
            var value = new List<ObdenixDeviceViewModel>(ObdenixDeviceCollection.CreateFromUserData().Select((d) =>
            {
                return new ObdenixDeviceViewModel(d);
            }).OrderBy((d) => d.Name));

            // This collection becomes the source of GroupedDevices below, so every later add or
            // remove here also shows up in the grouped view.
            Devices = new ObservableCollection<ObdenixDeviceViewModel>(value);

            // In case there are entries with no correct GroupOrder, change all of them
            if (Devices.Any(a =>
            {
                return a.GroupOrder.IsNullOrEmpty();
            }))
            {
                // Order numbers are given per group in ascending group-name order, so all members
                // of a group share one order string. Example: groups Alpha, Beta and Default get
                // "0", "1" and "2". Every device is renumbered, even if only one had no order.
                int groupOrder = 0;
                foreach (var groupedByName in Devices.GroupBy(a => a.Group).OrderBy(a => a.Key))
                {
                    foreach (var device in groupedByName)
                    {
                        device.GroupOrder = Convert.ToString(groupOrder, CultureInfo.InvariantCulture);
                    }

                    groupOrder++;
                }
            }

            // Subscribed only after the initial fill, so the handler reacts to later adds and
            // removes and not to the loaded set.
            Devices.CollectionChanged += Devices_CollectionChanged;

            GroupedDevices = new ListCollectionView(Devices);
            // Sorting is left to ObdenixDeviceGroupComparer. The move, delete and add-to-group
            // commands find neighbour groups by their index in Groups, so they depend on the group
            // sequence this comparer produces.
            GroupedDevices.CustomSort = new ObdenixDeviceGroupComparer();
            // Groups by the Group property, so each CollectionViewGroup's Name is the group
            // string. The menus and group commands read that name back.
            GroupedDevices.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

            GroupMoveUpCommand = new RelayCommand(OnGroupMoveUpCommandExecuted, OnGroupMoveUpCommandCanExecuted);
            GroupMoveDownCommand = new RelayCommand(OnGroupMoveDownCommandExecuted, OnGroupMoveDownCommandCanExecuted);
            GroupDeleteCommand = new RelayCommand(OnGroupDeleteCommandExecuted, OnGroupDeleteCommandCanExecuted);
            AddToGroupCommand = new RelayCommand(OnAddToGroupCommandExecuted, OnAddToGroupCommandCanExecuted);
            DeviceDeleteCommand = new RelayCommand(OnDeviceDeleteCommandExecuted);
            GroupCreateCommand = new RelayCommand(OnCreateGroupCommandExecuted);
            GroupRenameCommand = new RelayCommand(OnGroupRenameCommandExecuted);
            UploadVisualizationCommand = new RelayCommand(OnUploadVisualizationCommandExecuted, OnUploadVisualizationCommandCanExecuted);
            // Bulk upload turns the role and version filters off. It is enabled when any selected
            // box is running or awaiting a response.
            UploadVisualizationsCommand = new RelayCommand(OnUploadVisualizationsCommandExecuted, (c) => IsDeviceSelectedByParameter(canSetSystemSettings: false, versionCheck: false));
            UpdateBoxCommand = new RelayCommand(OnUpdateBoxCommandExecuted, OnUpdateBoxCommandCanExecuted);
            SaveCommand = new RelayCommand(OnSaveCommandExecuted, OnSaveCommandCanExecuted);
            LoadDataCommand = new RelayCommand(OnLoadDataCommandExecuted, OnLoadDataCommandCanExecuted);

            UpdateBoxManuallyCommand = new RelayCommand(OnUpdateBoxManuallyCommandExecuted, OnUpdateBoxCommandCanExecuted);
            DownloadUpdateFileCommand = new RelayCommand(OnDownloadUpdateFileCommandExecuted);
            UpdateBoxToReleaseCommand = new RelayCommand(OnUpdateBoxToReleaseCommandExecuted, OnUpdateBoxCommandCanExecuted);
            UpdateBoxesToReleaseCommand = new RelayCommand(OnUpdateBoxesToReleaseCommandExecuted, (c) => IsDeviceSelectedByParameter(versionCheck: false));
            // Bulk delete and bulk add-to-group only need at least one selected box, whatever its
            // state.
            DeleteBoxesCommand = new RelayCommand(OnDeleteBoxesCommandExecuted, IsDeviceSelected);
            AddBoxesToGroupCommand = new RelayCommand(OnAddBoxesToGroupCommandExecuted, IsDeviceSelected);
            // Bulk update also needs every selected box to share one branch name; see
            // IsBulkUpdateWithMatchingBranches.
            UpdateBoxesCommand = new RelayCommand(OnUpdateBoxesCommandExecuted, IsBulkUpdateWithMatchingBranches);
            UpdateBoxesManuallyCommand = new RelayCommand(OnUpdateBoxesManuallyCommandExecuted, (c) => IsDeviceSelectedByParameter(versionCheck: false));
            RestartBoxesCommand = new RelayCommand(OnRestartBoxesCommandExecuted, (c) => IsDeviceSelectedByParameter(versionCheck: false));
            // Shutdown keeps every default filter: the box must be selected, running or awaiting a
            // response, allowed to set system settings, and not below the minimum runtime version.
            ShutdownBoxesCommand = new RelayCommand(OnShutdownBoxesCommandExecuted, (c) => IsDeviceSelectedByParameter());

            // The menus are built after the commands are assigned because each menu item captures
            // its command reference when it is created.
            CreateGroupContextMenu();
            CreateDeviceMenuItems();

            AddBoxesToGroupContextMenu = new ContextMenu();

            // Position -1 leaves the view with no current item, so no box starts out as the
            // current one.
            GroupedDevices.MoveCurrentToPosition(-1);
        }

        #region methods

        /// <summary>
        /// Puts a new device into the group chosen by GetDefaultGroup and copies that group's order
        /// from its first item, so it sorts with that group. With no groups yet, the device keeps
        /// its own Group and gets order "0". Adding the wrapper to Devices fires the
        /// collection-changed handler.
        /// </summary>
        internal ObdenixDeviceViewModel AddDevice(ObdenixDevice device)
        {
            var defaultGroup = GetDefaultGroup();
            if (defaultGroup == null)
            {
                device.GroupOrder = "0";
            }
            else
            {
                device.Group = defaultGroup.Name as string;
                device.GroupOrder = (defaultGroup.Items[0] as ObdenixDevice).GroupOrder;
            }

            var viewModelDevice = new ObdenixDeviceViewModel(device);
            Devices.Add(viewModelDevice);
            return viewModelDevice;
        }

        /// <summary>
        /// Switches to the view's dispatcher before it touches the tab or raises notifications. A
        /// State change tells the selected tab whether the box is usable (running or awaiting a
        /// response) and makes WPF re-query every command's can-execute. A branch change
        /// re-evaluates the update-to-release visibility.
        /// </summary>
        private async void OnDevicePropertyChangedAsync(object sender, PropertyChangedEventArgs e)
        {
            await _view.TryRunWithDispatcherAsync(async () =>
            {
                var device = sender as ObdenixDevice;
                if (e.PropertyName == nameof(ObdenixDevice.State))
                {
                    if (device.State != ObdenixDeviceStates.Running && device.State != ObdenixDeviceStates.ResponseAwaited)
                    {
                        SelectedTabView?.OnDeviceStateChanged(false);
                    }
                    else
                    {
                        SelectedTabView?.OnDeviceStateChanged(true);
                    }

                    CommandManager.InvalidateRequerySuggested();
                }
                else if (e.PropertyName == nameof(ObdenixDevice.EffectiveBranchName))
                {
                    RaisePropertyChanged(nameof(ShowUpdateToReleaseButton));
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// If the last box is removed while in select-boxes mode, the view returns to default mode
        /// because nothing is left to select.
        /// </summary>
        private void Devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Devices));
            if (Devices.Count == 0 && ViewMode == ManageBoxViewMode.SelectBoxesMode)
            {
                ViewMode = ManageBoxViewMode.DefaultMode;
            }
        }

        private void OnDownloadUpdateFileCommandExecuted(object obj)
        {
            this.TryRun(() =>
            {
                // Passing null instead of a branch asks for the update package location without a
                // branch.
                ProcessHelper.OpenPath(Constants.GetUpdatePackageUri(null));
            });
        }

        /// <summary>
        /// Menu items pass themselves as CommandParameter, so the target box is the item's
        /// DataContext. With no element the selected device is used. The single box is wrapped in a
        /// list for the shared manual-update path.
        /// </summary>
        private async void OnUpdateBoxManuallyCommandExecuted(object parameter)
        {
            ObdenixDevice device;
            var element = parameter as FrameworkElement;
            if (element != null)
            {
                device = element.DataContext as ObdenixDevice;
            }
            else
            {
                device = SelectedDevice;
            }

            await UpdateMultipleDevicesManuallyAsync(new List<ObdenixDevice> { device }).
                ConfigureAwait(false);
        }

        /// <summary>
        /// Shared by single-box update, manual update and update-to-release. The box must exist, be
        /// running or awaiting a response, and have a user role that may set system settings.
        /// </summary>
        private bool OnUpdateBoxCommandCanExecuted(object parameter)
        {
            ObdenixDevice device;
            var element = parameter as FrameworkElement;
            if (element != null)
            {
                device = element.DataContext as ObdenixDevice;
            }
            else
            {
                device = SelectedDevice;
            }

            if (device == null
                || (device.State != ObdenixDeviceStates.Running && device.State != ObdenixDeviceStates.ResponseAwaited)
                || !device.DeviceUserRole.CanSetSystemSettings)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates the box on its own effective branch. A null device gives a null branch and a
        /// list holding one null entry.
        /// </summary>
        private async void OnUpdateBoxCommandExecuted(object parameter)
        {
            ObdenixDevice device;
            var element = parameter as FrameworkElement;
            if (element != null)
            {
                device = element.DataContext as ObdenixDevice;
            }
            else
            {
                device = SelectedDevice;
            }

            await UpdateMultipleDevicesAsync(new List<ObdenixDevice> { device }, device?.EffectiveBranchName).
                ConfigureAwait(false);
        }

        /// <summary>
        /// Same as the normal update, but the branch is fixed to master, so a box on another branch
        /// is moved to the release line.
        /// </summary>
        private async void OnUpdateBoxToReleaseCommandExecuted(object parameter)
        {
            ObdenixDevice device;
            var element = parameter as FrameworkElement;
            if (element != null)
            {
                device = element.DataContext as ObdenixDevice;
            }
            else
            {
                device = SelectedDevice;
            }

            await UpdateMultipleDevicesAsync(new List<ObdenixDevice> { device }, "master").
                ConfigureAwait(false);
        }

        private async void OnUpdateBoxesToReleaseCommandExecuted(object parameter)
        {
            // Takes all selected boxes whatever their state, role or version.
            // UpdateMultipleDevicesAsync and IsUpdatePossible then decide whether the set can be
            // updated.
            await UpdateMultipleDevicesAsync(GetDevices(isActive: false, canSetSystemSettings: false, versionCheck: false), "master").
                ConfigureAwait(false);
        }

        private async void OnSaveCommandExecuted(object obj)
        {
            // Hands saving to the selected tab view, inside the view's error-handling wrapper.
            _view.TryRunAsync(async () =>
            {
                await SelectedTabView?.SaveDataAsync();
            });
        }

        /// <summary>
        /// Enabled only outside select-boxes mode, on a savable tab that reports changes, while the
        /// selected box is running or awaiting a response.
        /// </summary>
        private bool OnSaveCommandCanExecuted(object obj)
        {
            if (ViewMode == ManageBoxViewMode.SelectBoxesMode)
            {
                return false;
            }

            var tab = this.SelectedTabView;
            if (tab != null && tab.IsSavableTab)
            {
                bool hasChanges = tab.HasChanges();
                bool hasActiveSelectedDevice = IsSelectedDeviceActive();

                if (hasChanges && hasActiveSelectedDevice)
                {
                    return true;
                }
            }

            return false;
        }

        private async void OnLoadDataCommandExecuted(object obj)
        {
            // Hands loading to the selected tab view inside the same wrapper used for saving.
            _view.TryRunAsync(async () =>
            {
                await SelectedTabView?.LoadDataAsync();
            });
        }

        private bool OnLoadDataCommandCanExecuted(object obj)
        {
            // Loading is blocked when nothing is selected, when the selected box is flagged as
            // having an older version, or in select-boxes mode.
            if (SelectedDevice == null || this.DeviceHasSmallerVersion || ViewMode == ManageBoxViewMode.SelectBoxesMode)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Single-box upload. It resolves the box from the menu item or the selection, prepares the
        /// designer's current package (ID, title, validation, data mapping), and then hands off to
        /// ConfirmUploadVisualizationsAsync.
        /// </summary>
        private async void OnUploadVisualizationCommandExecuted(object parameter)
        {
            PackageInfo package = MainWindow.Current.ViewModel.Package;

            ObdenixDevice device;
            var element = parameter as FrameworkElement;
            if (element != null)
            {
                device = element.DataContext as ObdenixDevice;
            }
            else
            {
                device = SelectedDevice;
            }

            bool deleteDatabase = false;
            // True when any data element of the four listed types is marked Save. Only then does
            // the overwrite prompt offer the extra choice that sets deleteDatabase.
            bool hasStoredElements =
                package.Data.Elements.Any(e => e is ObdenixListElementInfo { Save: true }) ||
                package.Data.Elements.Any(e => e is ObdenixStringElementInfo { Save: true }) ||
                package.Data.Elements.Any(e => e is ObdenixBooleanElementInfo { Save: true }) ||
                package.Data.Elements.Any(e => e is ObdenixNumberElementInfo { Save: true });

            // If the box already holds a visualization with this package ID, the user decides
            // whether to overwrite it. Declining gives the package a new GUID, so it no longer
            // matches the existing one.
            if (device.Obdenixs.Any(a => a.ID == package.Manifest.ID))
            {
                if (hasStoredElements)
                {
                    if (MessageBoxHelper.Confirm(_view,
                        ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_"),
                        ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_ResetStoredVariables"),
                        out deleteDatabase) == false)
                    {
                        package.Manifest.ID = Guid.NewGuid().ToString();
                    }
                }
                else
                {
                    if (MessageBoxHelper.Confirm(_view,
                        ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_")) == false)
                    {
                        package.Manifest.ID = Guid.NewGuid().ToString();
                    }
                }
            }

            // Takes the last backslash-separated segment of the package folder path as the title,
            // for example C:\Work\Lobby gives Lobby, and overwrites the manifest title when it
            // differs.
            var suggestedTitle = MainWindow.Current.ViewModel.PackageFolderPath?.Split('\\').Last();
            if (suggestedTitle != null && !package.Manifest.Title.Equals(suggestedTitle))
            {
                package.Manifest.Title = suggestedTitle;
            }

            // Stops the upload when package validation fails. The validation call is given false.
            if (MainWindow.Current.ValidatePackage(false) == false)
            {
                return;
            }

            // The data dialog receives the box only if it is running or awaiting a response. The
            // dialog is shown only when it reports data to map; cancelling it or closing it
            // without a result aborts the upload.
            var uploadedDevices = new ObdenixDevice[] { device };
            var dialog = new SetDataOnUploadDialog(uploadedDevices.Where((device) => device.State == ObdenixDeviceStates.Running  || device.State == ObdenixDeviceStates.ResponseAwaited).ToList(), package)
            {
                Owner = _view,
            };
            if (dialog.IsDataAvailable)
            {
                var result = dialog.ShowDialog();
                if (result == false || result == null)
                {
                    return;
                }
            }

            // ConfigureAwait(true) keeps the continuation on the UI context that started the
            // command.
            await ConfirmUploadVisualizationsAsync(package, uploadedDevices, dialog.BoxDataMapping, deleteDatabase)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Shared by single-box and bulk upload. It copies the temporary package folder path first.
        /// In non-debug builds it warns when a reachable box runs a different runtime version than
        /// the designer. It then runs the VLC check and the upload in one TaskRunner task. Issues
        /// gathered there are shown afterwards through Handle.
        /// </summary>
        public static async Task ConfirmUploadVisualizationsAsync(
            PackageInfo package,
            System.Collections.Generic.IList<ObdenixDevice> devices,
            List<SetDataOnUploadDialog.BoxSpecificDataMapping> boxDataMapping,
            bool deleteDatabase)
        {
            var issues = new List<UploadIssue>();
            var folderPath = string.Copy(MainWindow.Current.ViewModel.TempPackageFolderPath);

            // Check only enabled and valid devices
            var availableDevices = devices.Where((device) => device.State == ObdenixDeviceStates.Running || device.State == ObdenixDeviceStates.ResponseAwaited).ToList();

            var devicesConfirmed = true;
            // The version-mismatch prompt is skipped for debug designer builds. Its text differs
            // between one box and several boxes.
            if (Versioning.CurrentVersion.IsCurrentDebug == false)
            {
                // Show warning if a device has a different version than the designer
                if (availableDevices.Any((d) => new ProductVersion(d.RuntimeVersion).RuntimeEquals((Versioning.CurrentVersion.Version)) == false))
                {
                    // Invoke runs the confirmation on the main window's dispatcher and returns its
                    // answer to this method.
                    devicesConfirmed = MainWindow.Current.Dispatcher.Invoke(() =>
                    MessageBoxHelper.Confirm(
                        MainWindow.Current,
                        ResourcesHelper.GetValue(availableDevices.Count == 1 ? "_General_ThePeakboarBoxHasADifferentVersionThanTheDesigner_ThisCanCaus" : "_General_AtLeastOneBoxHasADifferentVersionThanTheDesigner_ThisCanCaus")));
                }
            }

            if (devicesConfirmed)
            {
                (await TaskRunner.RunAsync(MainWindow.Current, ResourcesHelper.GetValue("_General_UploadingVisualization_"), async (cancellationToken) =>
                {
                    // Both steps receive the full device list, not just the reachable boxes. Each
                    // one filters for running or response-awaited boxes itself, and the upload
                    // step reports the others as unavailable.
                    issues.AddRange(await VerifyVlcPlayerInstallationAsync(package, Enumerable.ToList(devices).AsReadOnly(), cancellationToken).ConfigureAwait(true));

                    issues.AddRange(await UploadVisualizationsAsync(package, folderPath, Enumerable.ToList(devices).AsReadOnly(), boxDataMapping, deleteDatabase, cancellationToken));
                }).ConfigureAwait(true)).Handle(async () =>
                {
                    foreach (var issue in issues)
                    {
                        if (issue.Type == UploadIssue.IssueType.Error)
                        {
                            MessageBoxHelper.ShowError(MainWindow.Current, new Exception(issue.Message));
                        }
                        else
                        {
                            MessageBoxHelper.ShowWarning(MainWindow.Current, issue.Message);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Splits the boxes into reachable (running or awaiting a response) and unreachable ones
        /// and warns about the unreachable ones. It returns early with an error only if no box is
        /// reachable and at least one was given; an empty list goes on with nothing to deploy. The
        /// package is zipped and read into memory once, and the same bytes are deployed to each box
        /// in turn.
        /// </summary>
        private static async Task<List<UploadIssue>> UploadVisualizationsAsync(
            PackageInfo package,
            string tempPackageFolderPath,
            IList<ObdenixDevice> devices,
            List<SetDataOnUploadDialog.BoxSpecificDataMapping> boxDataMapping,
            bool deleteDatabase,
            CancellationToken cancellationToken)
        {
            // Check only enabled and valid devices
            var availableDevices = devices.Where((device) => device.State == ObdenixDeviceStates.Running || device.State == ObdenixDeviceStates.ResponseAwaited).ToList();
            // Contains uses the devices' equality, so a box counts as unavailable when no
            // reachable entry equals it.
            var unavailableDevices = devices.Where((device) => availableDevices.Contains(device) == false).ToList();

            var issues = new List<UploadIssue>();
            if (unavailableDevices.Count > 0)
            {
                var unavailableDevicesName = string.Join(", ", unavailableDevices.Select((d) => d.Name));
                issues.Add(
                    new UploadIssue(
                        UploadIssue.IssueType.Warning,
                        string.Format(CultureInfo.InvariantCulture, ResourcesHelper.GetValue("_General_TheFollowingBoxesAreNotAvailable_0_"), unavailableDevicesName)));
            }

            // Example: two selected boxes that are both stopped give the warning listing both
            // names plus this error, and nothing is deployed.
            if (availableDevices.Count == 0 && unavailableDevices.Count > 0)
            {
                issues.Add(new UploadIssue(UploadIssue.IssueType.Error, ResourcesHelper.GetValue("_General_TheSelectedBoxesAreNotAvailable_")));
                return issues;
            }

            byte[] packageBytes = null;

            // Read package as bytes once
            string zipFilePath = PackageHelper.CreateZipArchiveFromTempFolder(package, tempPackageFolderPath, true, false, false);
            // The whole archive is held in memory and reused for every box instead of being read
            // again per box.
            packageBytes = File.ReadAllBytes(zipFilePath);

            foreach (var device in availableDevices)
            {
                var uploadDefinedData = new JObject();
                // Picks this box's mapping from the dialog result. A null mapping list or no
                // matching Box means the box gets no specific data.
                var dataMapping = boxDataMapping?.FirstOrDefault(m => m.Box?.Equals(device) ?? false);

                // Variables are keyed by the variable's Name. Dictionary.Add throws if two mapped
                // variables share a name.
                if (dataMapping?.VariablesMappingDict != null && dataMapping.VariablesMappingDict.Any())
                {
                    var variablesDictionary = new Dictionary<string, string>();
                    dataMapping.VariablesMappingDict.ForEach(m => variablesDictionary.Add(m.Key.Name, m.Value));
                    uploadDefinedData.Add("Variables", JObject.FromObject(variablesDictionary));
                }

                if (dataMapping?.EdgeMappingDict != null && dataMapping.EdgeMappingDict.Any())
                {
                    var edgeDictionary = new Dictionary<string, ObdenixEdgeMappingInfoObjectCollection>();
                    dataMapping.EdgeMappingDict.ForEach(m => edgeDictionary.Add(m.Key, m.Value));
                    uploadDefinedData.Add("StoredEdge", JObject.FromObject(edgeDictionary));
                }

                // An empty object becomes null, so the deploy call receives no data string rather
                // than "{}".
                if (uploadDefinedData.Count == 0)
                {
                    uploadDefinedData = null;
                }

                // Upload project information
                var (deploySucceeded, licenseOk, error, warning) =
                    await HandleUploadActionAsync(
                        device,
                        package,
                        packageBytes,
                        uploadDefinedData?.ToString(),
                        deleteDatabase,
                        cancellationToken).ConfigureAwait(false);
                // Any exception returned by the deploy is recorded as a warning with its message.
                if (error != null)
                {
                    issues.Add(new UploadIssue(UploadIssue.IssueType.Warning, error.Message));
                }

                // A failed deploy also adds an error naming the device. The exception is
                // ProjectTooLargeForCloudException is the one exception that only produces the
                // warning above.
                if (deploySucceeded == false && !(error is ProjectTooLargeForCloudException))
                {
                    issues.Add(new UploadIssue(UploadIssue.IssueType.Error, $"Device: {device.Name}\nError: {error}"));
                }

                // License problems do not stop the deploy. They appear as warnings carrying the
                // message built in HandleUploadActionAsync.
                if (licenseOk == false)
                {
                    issues.Add(new UploadIssue(UploadIssue.IssueType.Warning, $"Device: {device.Name}\n{warning}"));
                }
            }

            return issues;
        }

        /// <summary>
        /// Runs only when some screen has a video control whose source is not a stream or which has
        /// FullPower set. It checks each reachable box's VLC version one after another. A blank
        /// version marks the box for installation, and a failed check becomes an error issue. It
        /// then asks once for all marked boxes and installs on them in sequence.
        /// </summary>
        private static async Task<List<UploadIssue>> VerifyVlcPlayerInstallationAsync(
            PackageInfo package,
            IEnumerable<ObdenixDevice> devices,
            CancellationToken cancellationToken)
        {
            // VLC Player installation check
            bool hasVideoPlayers = package.Screens.Any(screen => screen.Controls.OfType<VideoInfo>().Any(p => p.SourceType != VideoSourceTypes.Stream || p.FullPower));
            if (!hasVideoPlayers)
            {
                return [];
            }
            
            var issues = new List<UploadIssue>();
            var availableDevices = devices.Where((device) => device.State == ObdenixDeviceStates.Running || device.State == ObdenixDeviceStates.ResponseAwaited).ToList();
            var devicesNeedVlcPlayerToInstall = new List<ObdenixDevice>();
            foreach (var availableDevice in availableDevices)
            {
                try
                {
                    // A box whose check throws is neither marked for installation nor retried;
                    // only its error issue is kept.
                    string vlcPlayerVersion = await DeviceHelper.CheckVlcPlayerVersionAsync(availableDevice, cancellationToken).ConfigureAwait(false);
                    if (string.IsNullOrWhiteSpace(vlcPlayerVersion))
                    {
                        devicesNeedVlcPlayerToInstall.Add(availableDevice);
                    }
                }
                catch (Exception ex)
                {
                    issues.Add(new(UploadIssue.IssueType.Error, $"Device: {availableDevice.Name}\n{ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_VLCPlayerVersionCheckError")}: {ex.Message}"));
                    continue;
                }
            }

            if (devicesNeedVlcPlayerToInstall.Count == 0)
            {
                return issues;
            }

            // Wait 1s to prevent multiple messages at once
            await Task.Delay(1000, cancellationToken);

            // A single prompt covers every box that needs VLC. If the user declines, no box gets
            // VLC and the returned list holds only earlier check errors.
            if (MainWindow.Current.Dispatcher.Invoke(() => MessageBoxHelper.Confirm(
                    MainWindow.Current,
                    ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_DoYouWantToInstallVLCPlayerOnBox"))))
            {
                foreach (var availableDevice in devicesNeedVlcPlayerToInstall)
                {
                    // Only the last box in the install list gets true for the second argument. For
                    // boxes A, B and C, only C passes true.
                    var isVisualizationPackage = devicesNeedVlcPlayerToInstall.Last().Equals(availableDevice);
                    try
                    {
                        await DeviceHelper.InstallVlcPlayerAsync(availableDevice, isVisualizationPackage, cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        issues.Add(new(UploadIssue.IssueType.Error, $"Device: {availableDevice.Name}\nError on VLC player installation: {ex.Message}"));
                        continue;
                    }
                }
            }

            return issues;
        }

        /// <summary>
        /// Can-execute helper. It returns true if any selected box passes the enabled filters:
        /// isActive requires running or awaiting a response, canSetSystemSettings requires the role
        /// flag, and versionCheck rejects runtimes smaller than the fixed version below. Setting a
        /// flag to false skips that filter. Example: a selected stopped box passes with isActive
        /// false but fails with the default.
        /// </summary>
        private bool IsDeviceSelectedByParameter(bool isActive = true, bool canSetSystemSettings = true, bool versionCheck = true)
        {
            return Devices.Any((ObdenixDeviceViewModel d) =>
            {
                if (d.IsSelected)
                {
                    if (isActive == false || (isActive && (d.State == ObdenixDeviceStates.Running || d.State == ObdenixDeviceStates.ResponseAwaited)))
                    {
                        if (canSetSystemSettings == false || (canSetSystemSettings && d.DeviceUserRole.CanSetSystemSettings))
                        {
                            return versionCheck == false || (versionCheck && !new ProductVersion(d.RuntimeVersion).SmallerThan(new("2.12.2.41")));
                        }
                    }
                }

                return false;
            });
        }

        /// <summary>
        /// Applies the same filter as IsDeviceSelectedByParameter but returns the matching boxes,
        /// cast to ObdenixDevice. Both filters must change together, or commands would enable for
        /// boxes their handlers then skip.
        /// </summary>
        private System.Collections.Generic.List<ObdenixDevice> GetDevices(bool isActive = true, bool canSetSystemSettings = true, bool versionCheck = true)
        {
            return Enumerable.ToList(Enumerable.Cast<ObdenixDevice>(Devices.Where((ObdenixDeviceViewModel d) =>
            {
                if (d.IsSelected)
                {
                    if (isActive == false || (isActive && (d.State == ObdenixDeviceStates.Running || d.State == ObdenixDeviceStates.ResponseAwaited)))
                    {
                        if (canSetSystemSettings == false || (canSetSystemSettings && d.DeviceUserRole.CanSetSystemSettings))
                        {
                            return versionCheck == false || (versionCheck && !new ProductVersion(d.RuntimeVersion).SmallerThan(new("2.12.2.41")));
                        }
                    }
                }

                return false;
            })));
        }

        /// <summary>
        /// Ignores its parameter. True as soon as any box is selected, whatever its state.
        /// </summary>
        private bool IsDeviceSelected(object parameter)
        {
            return Devices.Any((ObdenixDeviceViewModel d) => d.IsSelected);
        }

        /// <summary>
        /// Reads BoxID and License from the box's environment, builds a license warning, and then
        /// deploys whatever that check found. Later checks overwrite earlier messages, so only the
        /// last failing check's text is returned as the warning, while licenseOk becomes false on
        /// any failure. The deploy exception is returned separately as the error.
        /// </summary>
        private static async Task<(bool deploySucceeded, bool licenseOk, Exception error, string warning)> HandleUploadActionAsync(
            ObdenixDevice device,
            PackageInfo package,
            byte[] packageFileData,
            string uploadDefinedData,
            bool deleteDatabase,
            CancellationToken cancellationToken)
        {
            bool deploySucceeded = true;
            bool licenseOk = true;

            var error = string.Empty;

            var boxIDValue = await DeviceHelper.ReadPropertyFromEnvironmentVariableAsync(device, "BoxID", cancellationToken).ConfigureAwait(false);
            var licenseValue = await DeviceHelper.ReadPropertyFromEnvironmentVariableAsync(device, "License", cancellationToken).ConfigureAwait(false);

            // When both reads return a non-null second value and either value is empty, the box is
            // reported as not initialized.
            if (boxIDValue.Item2 != null && licenseValue.Item2 != null)
            {
                if (string.IsNullOrEmpty(boxIDValue.Item1) || string.IsNullOrEmpty(licenseValue.Item1))
                {
                    error = string.Format(ResourcesHelper.GetValue("_General_TheBox_0_IsNotInitalized"), device.Name);
                    licenseOk = false;
                }
            }

            // These two checks run whatever the block above found and overwrite its message. When
            // both values are empty, the box-ID message is the one kept.
            if (string.IsNullOrEmpty(licenseValue.Item1))
            {
                error = ResourcesHelper.GetValue("_General_NoLicenseFound_");
                licenseOk = false;
            }
            if (string.IsNullOrEmpty(boxIDValue.Item1))
            {
                error = ResourcesHelper.GetValue("_General_SomethingWentWrongWhenInitializingTheBox");
                licenseOk = false;
            }
            // The license kind is derived from the raw license string read from the box.
            var license = LicenseHelper.GetLicense(device, licenseValue.Item1);

            switch (license)
            {
                case License.BadLicense:
                    error = ResourcesHelper.GetValue("_General_ThisLicenseIsInvalid_PleaseContact_0_", device.Name, "support@vendor.example");
                    licenseOk = false;
                    break;

                // A temporary license with no date, or a date before today, is reported as
                // expired. In every case it is then treated as Enterprise for the element check
                // below.
                case License.Temporary:
                    var tempDate = LicenseHelper.GetTempLicenseDate(licenseValue.Item1);

                    if (tempDate == null || tempDate < DateTime.Today)
                    {
                        error = ResourcesHelper.GetValue("_General_YourLicenseHasExpired_PleaseContact_0_", device.Name, "sales@vendor.example");
                        licenseOk = false;
                    }

                    license = License.Enterprise;
                    break;
            }

            // Fails when any data element's allowed-license list lacks the box's license, and
            // names the first such element. Bad licenses skip this check because they already have
            // a message.
            if (license != License.BadLicense && package.Data.Elements.Any(d => !d.Licenses.Contains(license)))
            {
                var notAllowedElement = package.Data.Elements.First(d => !d.Licenses.Contains(license));
                error = ResourcesHelper.GetValue("ManageDialog_Obdenix_0_IsNotAllowedToUse_1_OfType_2_nIfYouWantToUpgrade", license.ToString(), notAllowedElement.Name, notAllowedElement.ElementTypeName, "sales@vendor.example");
                licenseOk = false;
            }

            (deploySucceeded, _, var uploadError) = await DeviceHelper.DeployPackageAsync(device, packageFileData, cancellationToken, deleteDatabase, uploadDefinedData).ConfigureAwait(false);

            // After a successful deploy, the box is saved as the last selected device and the
            // package ID is activated on it. Exceptions from these two steps are ignored, so the
            // deploy still counts as succeeded.
            if (deploySucceeded)
            {
                try
                {
                    SettingsHelper.SaveLastSelectedDevice(device);
                    await DeviceHelper.ActivateObdenixAsync(device, package.Manifest.ID, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            return (deploySucceeded, licenseOk, uploadError, error);
        }

        /// <summary>
        /// Resolves the box from a menu element or from the selection. True only if the box exists
        /// and is running or awaiting a response.
        /// </summary>
        private bool IsSelectedDeviceActive(object parameter = null)
        {
            ObdenixDevice device;
            var element = parameter as FrameworkElement;
            if (element != null)
            {
                device = element.DataContext as ObdenixDevice;
            }
            else
            {
                device = SelectedDevice;
            }

            if (device == null || (device.State != ObdenixDeviceStates.Running && device.State != ObdenixDeviceStates.ResponseAwaited))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the per-box context menu once. Each item passes itself as CommandParameter, so
        /// handlers read the box from the item's DataContext.
        /// </summary>
        private void CreateDeviceMenuItems()
        {
            DeviceContextMenu = new ContextMenu();

            _groupsMenuItems.Header = "Add to Group";

            CreateGroupsMenuItems();
            DeviceContextMenu.Items.Add(_groupsMenuItems);
            DeviceContextMenu.Items.Add(new Separator());

            MenuItem mi_UploadVisualization = new MenuItem()
            {
                Header = ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_UploadVisualization"),
                Command = UploadVisualizationCommand,
            };
            mi_UploadVisualization.CommandParameter = mi_UploadVisualization;

            // For data-type projects the upload item is disabled here, once, when the menu is
            // built.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                mi_UploadVisualization.IsEnabled = false;
            }

            DeviceContextMenu.Items.Add(mi_UploadVisualization);
            DeviceContextMenu.Items.Add(new Separator());

            var updateRoot = new MenuItem
            {
                Header = ResourcesHelper.GetValue("_General_Update"),
            };

            var miUpdate = new MenuItem
            {
                Header = ResourcesHelper.GetValue("_General_Update"),
                Command = UpdateBoxCommand
            };
            miUpdate.CommandParameter = miUpdate;
            updateRoot.Items.Add(miUpdate);

            var miUpdateToRelease = new MenuItem
            {
                Header = ResourcesHelper.GetValue("MainWindow_UpdateToLatestRelease"),
                Command = UpdateBoxToReleaseCommand
            };
            miUpdateToRelease.CommandParameter = miUpdateToRelease;
            // Visibility is bound to the row's EffectiveBranchName through a converter, so each
            // box decides for itself whether update-to-release shows.
            BindingOperations.SetBinding(miUpdateToRelease, UIElement.VisibilityProperty, new Binding(nameof(ObdenixDevice.EffectiveBranchName))
            {
                Converter = NonMasterBranchToVisibilityConverter.Instance
            });
            updateRoot.Items.Add(miUpdateToRelease);
            updateRoot.Items.Add(new Separator());

            var miUpdateFromFile = new MenuItem
            {
                Header = ResourcesHelper.GetValue("_General_UpdateFromFile"),
                Command = UpdateBoxManuallyCommand,
            };
            miUpdateFromFile.CommandParameter = miUpdateFromFile;
            // One binding object is applied to both the update-from-file item and the separator
            // after it, so both follow the same rule: the box's MainConnectionType, converted with
            // the Azure Service Bus type as parameter.
            var connectionTypePerDefaultToVisibilityConverterBinding = new Binding("MainConnectionType")
            {
                Converter = ConnectionTypeToCollapsedConverter.Instance,
                ConverterParameter = ObdenixDeviceConnectionTypes.AzureServiceBus.ToString(),
            };
            BindingOperations.SetBinding(miUpdateFromFile, UIElement.VisibilityProperty, connectionTypePerDefaultToVisibilityConverterBinding);

            updateRoot.Items.Add(miUpdateFromFile);

            var miSeparator = new Separator();
            BindingOperations.SetBinding(miSeparator, UIElement.VisibilityProperty, connectionTypePerDefaultToVisibilityConverterBinding);
            updateRoot.Items.Add(miSeparator);

            var miDownloadUpdateFile = new MenuItem()
            {
                Header = ResourcesHelper.GetValue("_General_DownloadUpdateFile"),
                Command = DownloadUpdateFileCommand
            };
            miDownloadUpdateFile.CommandParameter = miDownloadUpdateFile;
            updateRoot.Items.Add(miDownloadUpdateFile);

            DeviceContextMenu.Items.Add(updateRoot);
            DeviceContextMenu.Items.Add(new Separator());

            // Delete Box with Device Delete Method
            var miRemove = new MenuItem
            {
                Header = ResourcesHelper.GetValue("_General_Remove"),
                Command = DeviceDeleteCommand,
            };
            miRemove.CommandParameter = miRemove;
            DeviceContextMenu.Items.Add(miRemove);
        }

        /// <summary>
        /// Rebuilds the group submenu from the current groups in view order: one item per group,
        /// tagged with its name, followed by a New Group entry. It is called after every change to
        /// groups or membership so the menu matches GroupedDevices.
        /// </summary>
        public void CreateGroupsMenuItems()
        {
            _groupsMenuItems.Items.Clear();

            // The Tag carries the group name that the add-to-group handlers compare against and
            // assign.
            foreach (CollectionViewGroup item in GroupedDevices.Groups)
            {
                MenuItem mi = new MenuItem
                {
                    Tag = item.Name,
                    Header = item.Name,
                    Command = AddToGroupCommand,
                };
                mi.CommandParameter = mi;

                _groupsMenuItems.Items.Add(mi);
            }

            _groupsMenuItems.Items.Add(new Separator());

            // Create new Group with Box Creation
            MenuItem miNewGroup = new MenuItem
            {
                Header = "New Group",
                Icon = _view.Resources["PlusIconPathObject"],
                Command = GroupCreateCommand
            };
            miNewGroup.CommandParameter = miNewGroup;
            _groupsMenuItems.Items.Add(miNewGroup);
        }

        /// <summary>
        /// Bulk version of the single upload. It takes every selected box whatever its state. The
        /// overwrite prompt appears if any selected box already holds the package ID, and the
        /// deleteDatabase answer then applies to all boxes. Unreachable boxes are left out of the
        /// data dialog but still passed on, so they are reported as unavailable.
        /// </summary>
        private async void OnUploadVisualizationsCommandExecuted(object parameter)
        {
            var devices = Enumerable.ToList(Enumerable.Cast<ObdenixDevice>(Devices.Where((d) => d.IsSelected)));
            PackageInfo package = MainWindow.Current.ViewModel.Package;

            bool deleteDatabase = false;
            bool hasStoredElements =
                package.Data.Elements.Any(e => e is ObdenixListElementInfo { Save: true }) ||
                package.Data.Elements.Any(e => e is ObdenixStringElementInfo { Save: true }) ||
                package.Data.Elements.Any(e => e is ObdenixBooleanElementInfo { Save: true }) ||
                package.Data.Elements.Any(e => e is ObdenixNumberElementInfo { Save: true });

            if (devices.SelectMany(device => device.Obdenixs).Any(a => a.ID == MainWindow.Current.ViewModel.Package.Manifest.ID))
            {
                if (hasStoredElements)
                {
                    if (MessageBoxHelper.Confirm(_view,
                        ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_"),
                        ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_ResetStoredVariables"),
                        out deleteDatabase) == false)
                    {
                        package.Manifest.ID = Guid.NewGuid().ToString();
                    }
                }
                else
                {
                    if (MessageBoxHelper.Confirm(_view,
                        ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_")) == false)
                    {
                        package.Manifest.ID = Guid.NewGuid().ToString();
                    }
                }
            }

            var suggestedTitle = MainWindow.Current.ViewModel.PackageFolderPath?.Split('\\').Last();
            if (suggestedTitle != null && !package.Manifest.Title.Equals(suggestedTitle))
            {
                package.Manifest.Title = suggestedTitle;
            }

            if (MainWindow.Current.ValidatePackage(false) == false)
            {
                return;
            }

            var dialog = new SetDataOnUploadDialog(devices
                .Where((device) => device.State == ObdenixDeviceStates.Running || device.State == ObdenixDeviceStates.ResponseAwaited).ToList(), package)
            {
                // Unlike the single-box upload, this dialog is owned by the main window and not by
                // the management view.
                Owner = MainWindow.Current,
            };
            if (dialog.IsDataAvailable)
            {
                var result = dialog.ShowDialog();
                if (result == false || result == null)
                {
                    return;
                }
            }

            await ConfirmUploadVisualizationsAsync(package, devices, dialog.BoxDataMapping, deleteDatabase)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Prefers a group named default (ignoring case) unless that is the ignored name. Otherwise
        /// it falls back to the first group not named ignoreName, or to the first group when no
        /// name is given. It returns null when there are no groups or when every group has the
        /// ignored name. Example: groups Office and Default with ignoreName Default return Office.
        /// </summary>
        private CollectionViewGroup GetDefaultGroup(string ignoreName = null)
        {
            CollectionViewGroup foundGroup = null;
            if (!(String.Equals(ignoreName, "default", StringComparison.InvariantCultureIgnoreCase)))
            {
                foundGroup = GroupedDevices.Groups.Where(a =>
                String.Equals((a as CollectionViewGroup).Name as string, "default", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() as CollectionViewGroup;
            }

            if (foundGroup == null && GroupedDevices.Groups.Count > 0)
            {
                if (ignoreName.IsNotNullOrEmpty())
                {
                    foundGroup = GroupedDevices.Groups.FirstOrDefault(a =>
                    !String.Equals((a as CollectionViewGroup).Name as string, ignoreName, StringComparison.InvariantCultureIgnoreCase)) as CollectionViewGroup;
                }
                else
                {
                    foundGroup = GroupedDevices.Groups[0] as CollectionViewGroup;
                }
            }

            return foundGroup;
        }

        /// <summary>
        /// Fills the separate bulk add-to-group menu with the same content as
        /// CreateGroupsMenuItems. The group commands in this class do not rebuild this menu, so it
        /// must be refreshed by calling this method again after group changes.
        /// </summary>
        public void Update_AddBoxesToGroupContextMenuItems()
        {
            AddBoxesToGroupContextMenu.Items.Clear();

            foreach (CollectionViewGroup item in GroupedDevices.Groups)
            {
                MenuItem mi = new MenuItem
                {
                    Tag = item.Name,
                    Header = item.Name,
                    Command = AddToGroupCommand,
                };
                mi.CommandParameter = mi;

                AddBoxesToGroupContextMenu.Items.Add(mi);
            }

            AddBoxesToGroupContextMenu.Items.Add(new Separator());

            // Create new Group with Box Creation
            var miNewGroup = new MenuItem
            {
                Header = "New Group",
                Icon = _view.Resources["PlusIconPathObject"],
                Command = GroupCreateCommand
            };
            miNewGroup.CommandParameter = miNewGroup;

            AddBoxesToGroupContextMenu.Items.Add(miNewGroup);
        }

        /// <summary>
        /// Builds the group header menu. Items pass themselves, so handlers read the
        /// CollectionViewGroup from the item's DataContext.
        /// </summary>
        private void CreateGroupContextMenu()
        {
            GroupContextMenu = new ContextMenu();

            var miRename = new MenuItem
            {
                Header = ResourcesHelper.GetValue("CreateDeviceGroupDialog_RenameGroup"),
                Command = GroupRenameCommand
            };
            miRename.CommandParameter = miRename;
            GroupContextMenu.Items.Add(miRename);

            var miDelete = new MenuItem
            {
                Header = "Delete Group",
                Command = GroupDeleteCommand
            };
            miDelete.CommandParameter = miDelete;
            GroupContextMenu.Items.Add(miDelete);

            var miMoveUp = new MenuItem
            {
                Header = ResourcesHelper.GetValue("MainWindow_MoveUp"),
                Command = GroupMoveUpCommand
            };
            miMoveUp.CommandParameter = miMoveUp;
            GroupContextMenu.Items.Add(miMoveUp);

            var miMoveDown = new MenuItem
            {
                Header = ResourcesHelper.GetValue("MainWindow_MoveDown"),
                Command = GroupMoveDownCommand
            };
            miMoveDown.CommandParameter = miMoveDown;
            GroupContextMenu.Items.Add(miMoveDown);
        }

        /// <summary>
        /// Online update. It gets the latest runtime version for the branch and lets
        /// IsUpdatePossible either reject the set or return a branch-mismatch prompt; that prompt
        /// replaces the normal confirmation. It then clears old update files, downloads the package
        /// for the branch, extracts it under the update path, and updates all boxes inside a
        /// progress task.
        /// </summary>
        private async Task<bool> UpdateMultipleDevicesAsync(List<ObdenixDevice> devices, string branch = null)
        {
            return await this.TryRunAsync(async () =>
            {
                // The lifted comparison is false for a null list, so only a non-null empty list
                // returns here.
                if (devices?.Count < 1)
                {
                    return;
                }

                var devicesSb = new StringBuilder();

                foreach (var device in devices)
                {
                    // Builds "A, B, "; the trailing comma and space are trimmed when the prompt
                    // text is formatted.
                    devicesSb.Append(device.Name + ", ");
                }

                var latestRuntimeVersion = await DeviceHelper.GetLatestRuntimeVersionAsync(branch, CancellationToken.None).ConfigureAwait(true);
                if (DeviceHelper.IsUpdatePossible(latestRuntimeVersion, devices, out var updateImpossible, out var differentBranch) == false)
                {
                    MessageBoxHelper.ShowError(_view, updateImpossible);
                    return;
                }

                if (string.IsNullOrEmpty(differentBranch) == false && MessageBoxHelper.Confirm(_view, differentBranch) == false)
                {
                    return;
                }

                if (string.IsNullOrEmpty(differentBranch) && MessageBoxHelper.Confirm(_view, ResourcesHelper.GetValue("_General_DoYouWantToUpdate_0_", devicesSb.ToString().TrimEnd(',', ' '))) == false)
                {
                    return;
                }

                // ZipFile.ExtractToDirectory without an overwrite flag throws if a target file
                // already exists, so files from an earlier update must be cleared before
                // extraction.
                DeviceHelper.ClearManualUpdateFiles();

                await TaskRunner.RunAsync(_view, ResourcesHelper.GetValue("_General_CheckingBox_"), async (progress, cancellationToken) =>
                {
                    var updateUri = Constants.GetUpdatePackageUri(branch);
                    // Download Update-File
                    progress.Report(ResourcesHelper.GetValue("_General_DownloadingUpdateFile_"));
                    // The download goes to a fixed file name in the update folder, which the next
                    // line extracts into the same folder.
                    await HttpClientSingleton.Instance.DownloadFileToDestinationAsync(updateUri, Constants.UpdatePath + "Obdenix.Runtime_Update.pbux", cancellationToken).ConfigureAwait(true);

                    ZipFile.ExtractToDirectory(Constants.UpdatePath + "Obdenix.Runtime_Update.pbux", Constants.UpdatePath);
                    await DeviceHelper.UpdateDevicesAsync(devices, progress, cancellationToken, branch).ConfigureAwait(false);
                });
            });
        }

        /// <summary>
        /// File-based update. The user picks an archive and confirms, and the archive is extracted
        /// to the update path; the version is then read from version.txt in that folder. Unlike the
        /// online path, the normal confirmation comes before the branch check, so a branch mismatch
        /// asks a second time.
        /// </summary>
        private async Task<bool> UpdateMultipleDevicesManuallyAsync(List<ObdenixDevice> devices)
        {
            return await this.TryRunAsync(async () =>
            {
                if (devices?.Count < 1)
                {
                    return;
                }

                // Open dialog to search the file

                var dialog = new OpenFileDialog()
                {
                    Title = ResourcesHelper.GetValue("_General_SelectPackageFile"),
                    AddExtension = true,
                    RestoreDirectory = true
                };

                if (dialog.ShowDialog(_view).GetValueOrDefault() == false)
                {
                    return;
                }

                var deviceSb = new StringBuilder();

                foreach (var device in devices)
                {
                    deviceSb.Append(device.Name + ", ");
                }

                if (MessageBoxHelper.Confirm(_view, ResourcesHelper.GetValue("_General_DoYouWantToUpdate_0_", deviceSb.ToString().TrimEnd(',', ' '))) == false)
                {
                    return;
                }

                DeviceHelper.ClearManualUpdateFiles();

                // Extraction happens before the version check, because the version is read from
                // the extracted version.txt.
                ZipFile.ExtractToDirectory(dialog.FileName, Constants.UpdatePath);

                if (DeviceHelper.IsUpdatePossible(DeviceHelper.GetLatestRuntimeVersionManually(Constants.UpdatePath + "version.txt"),
                    devices,
                    out var updateImpossible,
                    out var differentBranch) == false)
                {
                    MessageBoxHelper.ShowError(_view, updateImpossible);
                    return;
                }

                // This condition amounts to: no branch mismatch, or the user confirms the mismatch
                // message.
                if (string.IsNullOrEmpty(differentBranch) || (string.IsNullOrEmpty(differentBranch) == false && MessageBoxHelper.Confirm(_view, differentBranch)))
                {
                    (await TaskRunner.RunAsync(_view, ResourcesHelper.GetValue("_General_CheckingBox_"), async (progress, cancellationToken) =>
                    {
                        await DeviceHelper.UpdateDevicesAsync(devices, progress, cancellationToken).ConfigureAwait(false);
                    }).ConfigureAwait(true)).Handle();
                }
            });
        }

        /// <summary>
        /// Bulk update needs at least one selected box that is running or awaiting a response and
        /// has the settings role, and all selected boxes, whatever their state, must share one
        /// branch.
        /// </summary>
        private bool IsBulkUpdateWithMatchingBranches(object parameter)
        {
            if (IsDeviceSelectedByParameter(versionCheck: false) == false)
            {
                return false;
            }

            return GetSharedBranchName(GetDevices(isActive: false, canSetSystemSettings: false, versionCheck: false)) != null;
        }

        /// <summary>
        /// Collects the distinct branch names of non-null devices, ignoring case. Exactly one name
        /// returns that name; otherwise null. Examples: master and MASTER give master; master and
        /// dev give null; an empty list gives null; boxes that all have a null branch also give
        /// null.
        /// </summary>
        private static string GetSharedBranchName(System.Collections.Generic.IEnumerable<ObdenixDevice> devices)
        {
            var branches = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(devices, d => d != null), d => d.EffectiveBranchName), StringComparer.OrdinalIgnoreCase));
            return branches.Count == 1 ? branches[0] : null;
        }

        #region Methods

        #region command methods

        private async void OnUpdateBoxesCommandExecuted(object parameter)
        {
            var devices = GetDevices(isActive: false, canSetSystemSettings: false, versionCheck: false);
            // The can-execute check has already made sure a shared branch exists, so all boxes
            // update on their common branch.
            await UpdateMultipleDevicesAsync(devices, GetSharedBranchName(devices)).
                ConfigureAwait(false);
        }

        private async void OnUpdateBoxesManuallyCommandExecuted(object parameter)
        {
            await UpdateMultipleDevicesManuallyAsync(GetDevices(isActive: false, canSetSystemSettings: false, versionCheck: false)).
                ConfigureAwait(false);
        }

        /// <summary>
        /// Shuts down, in parallel, every box that passes all the default filters. Each call gets
        /// the token of the _cts entry whose BoxId matches the box. Cancellation is swallowed;
        /// other failures are shown on the view's dispatcher.
        /// </summary>
        private async void OnShutdownBoxesCommandExecuted(object parameter)
        {
            try
            {
                if (MessageBoxHelper.Confirm(_view, "It is not possible to start the boxes from the designer again, do you really want to shutdown the boxes?"))
                {
                    (await TaskRunner.RunAsync(_view, "Shutting down boxes...", async (cancellationToken) =>
                    {
                        List<Task> tasks = new List<Task>();
                        foreach (var device in GetDevices())
                        {
                            // The lambda is evaluated per box, so each box gets its own entry's
                            // token.
                            tasks.Add(DeviceHelper.ShutdownDeviceAsync(device, _cts.FirstOrDefault((d) => d.Key.BoxId.Equals(device.BoxId)).Value.Token));
                        }

                        await Task.WhenAll(tasks);
                    }).ConfigureAwait(true)).
                        Handle(null, true, true, true, false, string.Empty, string.Empty, null);
                }
            }
            catch (TaskCanceledException) { /* Task cancelled */ }
            catch (Exception ex)
            {
                _view.TryRunWithDispatcher(() =>
                    MessageBoxHelper.ShowError(_view, ex));
            }
        }

        /// <summary>
        /// Restarts the selected boxes in parallel, with the version filter off, using the same
        /// per-box token lookup and error handling as shutdown.
        /// </summary>
        private async void OnRestartBoxesCommandExecuted(object parameter)
        {
            try
            {
                if (MessageBoxHelper.Confirm(_view, ResourcesHelper.GetValue("_General_DoYouReallyWantToRestartTheBox_")))
                {
                    (await TaskRunner.RunAsync(_view, ResourcesHelper.GetValue("_General_Restart"), async (cancellationToken) =>
                    {
                        List<Task> tasks = new List<Task>();
                        foreach (var device in GetDevices(versionCheck: false))
                        {
                            tasks.Add(DeviceHelper.RestartDeviceAsync(device, _cts.FirstOrDefault((d) => d.Key.BoxId.Equals(device.BoxId)).Value.Token));
                        }

                        await Task.WhenAll(tasks);
                    }).ConfigureAwait(true)).
                        Handle(null, true, true, true, false, string.Empty, string.Empty, null);
                }
            }
            catch (TaskCanceledException) { /* Task cancelled */ }
            catch (Exception ex)
            {
                _view.TryRunWithDispatcher(() =>
                    MessageBoxHelper.ShowError(_view, ex));
            }
        }

        private bool OnUploadVisualizationCommandCanExecuted(object parameter)
        {
            return IsSelectedDeviceActive(parameter);
        }

        /// <summary>
        /// From a box row's menu item, only that box moves. Otherwise, for example from the bulk
        /// menu with no box context, all selected boxes move. The new group's order is one more
        /// than the last group's first-item order, so an order of "3" gives "4". Refresh and menu
        /// rebuild run even when the dialog is cancelled.
        /// </summary>
        private void OnCreateGroupCommandExecuted(object parameter)
        {
            var device = (parameter as FrameworkElement).DataContext as ObdenixDevice;

            var devicesToMove = new List<ObdenixDevice>();
            if (device != null)
            {
                devicesToMove.Add(device);
            }
            else
            {
                devicesToMove = Enumerable.ToList(Enumerable.Cast<ObdenixDevice>(Devices.Where((d) => d.IsSelected)));
            }

            CreateDeviceGroupDialog cdgd = new CreateDeviceGroupDialog(null)
            {
                Owner = _view
            };

            if (cdgd.ShowDialog().GetValueOrDefault())
            {
                // Convert.ToInt32 parses the last group's order, so this needs at least one group
                // and order strings made of digits.
                string lastOrder = Convert.ToString((Convert.ToInt32(((GroupedDevices.Groups.Last() as CollectionViewGroup).Items[0] as ObdenixDevice).GroupOrder) + 1));
                foreach (var pbDevice in devicesToMove)
                {
                    pbDevice.Group = cdgd.Group;
                    pbDevice.GroupOrder = lastOrder;
                }
            }

            GroupedDevices.Refresh();
            CreateGroupsMenuItems();
        }

        /// <summary>
        /// Renames by rewriting Group on every member. Order strings stay the same, so the group
        /// keeps its position.
        /// </summary>
        private void OnGroupRenameCommandExecuted(object parameter)
        {
            var collectionGroup = (parameter as FrameworkElement).DataContext as CollectionViewGroup;

            CreateDeviceGroupDialog cdgd = new CreateDeviceGroupDialog((string)collectionGroup.Name)
            {
                Owner = _view,
            };

            if (cdgd.ShowDialog().GetValueOrDefault())
            {
                foreach (var item in collectionGroup.Items)
                {
                    (item as ObdenixDevice).Group = cdgd.Group;
                }
            }

            GroupedDevices.Refresh();
            CreateGroupsMenuItems();
        }

        private bool OnGroupDeleteCommandCanExecuted(object parameter)
        {
            var collectionGroup = (parameter as FrameworkElement).DataContext as CollectionViewGroup;
            if (collectionGroup == null)
            {
                return false;
            }

            // Deleting is allowed only while another group remains to take the boxes.
            return GroupedDevices.Groups.Count > 1;
        }

        /// <summary>
        /// Moves the members into the group returned by GetDefaultGroup, excluding this group's
        /// name, and gives them that group's order, so they merge into it. The emptied group
        /// disappears on refresh.
        /// </summary>
        private void OnGroupDeleteCommandExecuted(object parameter)
        {
            var collectionGroup = (parameter as FrameworkElement).DataContext as CollectionViewGroup;

            // Moving the boxes to the default group
            var defaultGroup = GetDefaultGroup(collectionGroup.Name as string);
            var defaultGroupOrder = (defaultGroup.Items[0] as ObdenixDevice).GroupOrder;

            foreach (var item in collectionGroup.Items)
            {
                var itemDevice = item as ObdenixDevice;
                itemDevice.Group = defaultGroup.Name as string;
                itemDevice.GroupOrder = defaultGroupOrder;
            }

            GroupedDevices.Refresh();
            CreateGroupsMenuItems();
        }

        private bool OnGroupMoveDownCommandCanExecuted(object parameter)
        {
            if (GroupedDevices.Groups.Count == 0)
            {
                return false;
            }

            var deviceGroup = (parameter as FrameworkElement).DataContext as CollectionViewGroup;

            // Disabled for the last group, because there is no group below it to swap with.
            if (GroupedDevices.Groups.Last().Equals(deviceGroup))
            {
                return false;
            }

            return true;
        }

        private bool OnGroupMoveUpCommandCanExecuted(object parameter)
        {
            var deviceGroup = (parameter as FrameworkElement).DataContext as CollectionViewGroup;

            // Disabled for the first group. A group that is not found gives -1 and stays enabled.
            if (GroupedDevices.Groups.IndexOf(deviceGroup) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Swaps order strings between this group and the one above it by giving every member the
        /// other group's first-item order. Example: this group "2" and the group above "1" become
        /// "1" and "2". Refresh then re-sorts the view.
        /// </summary>
        private void OnGroupMoveUpCommandExecuted(object parameter)
        {
            var deviceGroup = (parameter as FrameworkElement).DataContext as CollectionViewGroup;

            int Index = GroupedDevices.Groups.IndexOf(deviceGroup);

            if (Index == 0)
            {
                return;
            }

            // Lower index, because we need to move the group on the top
            var deviceGroupAbove = GroupedDevices.Groups[Index - 1] as CollectionViewGroup;

            var behindGroupOrder = (deviceGroupAbove.Items[0] as ObdenixDeviceViewModel).GroupOrder;
            var currentGroupOrder = (deviceGroup.Items[0] as ObdenixDeviceViewModel).GroupOrder;

            // Swap the order strings
            foreach (ObdenixDeviceViewModel obdenixDevice in deviceGroup.Items)
            {
                obdenixDevice.GroupOrder = behindGroupOrder;
            }

            foreach (ObdenixDeviceViewModel obdenixDevice in deviceGroupAbove.Items)
            {
                obdenixDevice.GroupOrder = currentGroupOrder;
            }

            GroupedDevices.Refresh();
        }

        /// <summary>
        /// Mirror of move up: swaps order strings with the group below, so orders "1" and "2"
        /// become "2" and "1".
        /// </summary>
        private async void OnGroupMoveDownCommandExecuted(object parameter)
        {
            var deviceGroup = (parameter as FrameworkElement).DataContext as CollectionViewGroup;

            int Index = GroupedDevices.Groups.IndexOf(deviceGroup);

            if (Index == GroupedDevices.Groups.Count - 1)
            {
                return;
            }

            // Increase index to swap the lower group order
            var deviceGroupBelow = GroupedDevices.Groups[Index + 1] as CollectionViewGroup;

            var behindGroupOrder = (deviceGroupBelow.Items[0] as ObdenixDeviceViewModel).GroupOrder;
            var currentGroupOrder = (deviceGroup.Items[0] as ObdenixDeviceViewModel).GroupOrder;

            // Swap the order strings
            foreach (ObdenixDeviceViewModel obdenixDevice in deviceGroup.Items)
            {
                obdenixDevice.GroupOrder = behindGroupOrder;
            }

            foreach (ObdenixDeviceViewModel obdenixDevice in deviceGroupBelow.Items)
            {
                obdenixDevice.GroupOrder = currentGroupOrder;
            }

            GroupedDevices.Refresh();
        }

        /// <summary>
        /// Disabled only when the row's box is already in the target group, by an exact,
        /// case-sensitive name match. Without a box context, for example from the bulk menu, the
        /// command stays enabled.
        /// </summary>
        private bool OnAddToGroupCommandCanExecuted(object parameter)
        {
            var element = parameter as FrameworkElement;

            var device = element.DataContext as ObdenixDevice;
            if (device != null)
            {
                var groupName = (string)element.Tag;

                if (device.Group.Equals(groupName))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Looks up the target group by name, ignoring case. If none exists, the order is one more
        /// than the last group's; otherwise the group's existing order is used. The change applies
        /// to the row's box or, without one, to all selected boxes.
        /// </summary>
        private void OnAddToGroupCommandExecuted(object parameter)
        {
            var element = parameter as FrameworkElement;
            var device = element.DataContext as ObdenixDevice;
            var groupName = (string)element.Tag;

            string Order = null;

            var deviceGroup = _view.ViewModel.GroupedDevices.Groups.Where(a =>
            String.Equals((a as CollectionViewGroup).Name as string, groupName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() as CollectionViewGroup;

            if (deviceGroup == null)
            {
                Order = Convert.ToString(Convert.ToInt32(((GroupedDevices.Groups.Last() as CollectionViewGroup).Items[0] as ObdenixDevice).GroupOrder) + 1);
            }
            else
            {
                Order = (deviceGroup.Items[0] as ObdenixDevice).GroupOrder;
            }

            if (device != null)
            {
                device.Group = groupName;
                device.GroupOrder = Order;
            }
            else
            {
                // Bulk path: every selected box joins the group with the same order string, so
                // they sort together.
                foreach (var d in Devices.Where(d => d.IsSelected))
                {
                    d.Group = groupName;
                    d.GroupOrder = Order;
                }
            }

            GroupedDevices.Refresh();
            CreateGroupsMenuItems();
        }

        private void OnDeviceDeleteCommandExecuted(object parameter)
        {
            ObdenixDevice obdenixDevice;
            var element = parameter as FrameworkElement;
            if (element != null)
            {
                obdenixDevice = element.DataContext as ObdenixDevice;
            }
            else
            {
                obdenixDevice = SelectedDevice;
            }

            // Removes the first Devices entry equal to the resolved box. The removal fires the
            // collection-changed handler.
            Devices.Remove(Devices.FirstOrDefault(a =>
            {
                return a.Equals(obdenixDevice);
            }));

            CreateGroupsMenuItems();
        }

        /// <summary>
        /// Removes the given wrappers inside the view's TryRun and then rebuilds the group menu.
        /// Each removal fires Devices_CollectionChanged.
        /// </summary>
        public async Task RemoveObdenixDevicesAsync(List<ObdenixDeviceViewModel> devices)
        {
            _view.TryRun(() =>
            {
                foreach (var obdenixDevice in devices)
                {
                    Devices.Remove(obdenixDevice);
                }

                CreateGroupsMenuItems();
            });
        }

        private async void OnAddBoxesToGroupCommandExecuted(object parameter)
        {
        }

        private async void OnDeleteBoxesCommandExecuted(object parameter)
        {
            // A snapshot list is passed so that removing items does not change the sequence being
            // enumerated.
            RemoveObdenixDevicesAsync(Enumerable.Where(Devices, (d) => d.IsSelected).ToList());
        }

        #endregion command methods

        #endregion Methods

        #endregion methods
    }
}
