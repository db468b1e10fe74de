/*
 * Loads the stored edge devices into view models, gives every device a group order, and shows them
 * through a grouped, custom-sorted collection view that the dialog's tabs and context menus bind
 * to. Group and device commands change the Group and GroupOrder strings on devices, call Refresh
 * on the grouped view, and then rebuild the "Add to Group" submenu so it lists the current groups.
 * Menu items pass themselves as the command parameter, so handlers read the target device or group
 * from the item's DataContext and the target group name from its Tag. Only the selected device's
 * PropertyChanged events are watched; state and connection changes go to the active settings tab,
 * and a state change also makes WPF re-query every command's CanExecute. Update, restart and
 * shutdown first ask the user to confirm and then run through TaskRunner.
 */
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.Core.Versioning;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Obdenix.Designer.Views.ViewModels.ManageEdge
{
    /// <summary>
    /// Defines the <see cref="ObdenixEdgeManageDialogViewModel" />
    /// </summary>
    internal class ObdenixEdgeManageDialogViewModel : ViewModelBase
    {
        #region Members
        /// <summary>
        /// Defines the cts
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Defines the _groupsMenuItems
        /// </summary>
        private MenuItem? _groupsMenuItems = new MenuItem();
        /// <summary>
        /// Defines the _view
        /// </summary>
        private readonly ObdenixEdgeManageDialog _view;
        /// <summary>
        /// Defines the _selectedDevice
        /// </summary>
        private ObdenixEdgeDevice _selectedDevice;
        /// <summary>
        /// Defines the _viewMode
        /// </summary>
        private ManageEdgeViewMode _viewMode;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixEdgeManageDialogViewModel"/> class.
        /// </summary>
        /// <param name="view">The view<see cref="ObdenixEdgeManageDialog"/></param>
        /// <param name="cts">The cts<see cref="CancellationTokenSource"/></param>
        public ObdenixEdgeManageDialogViewModel(ObdenixEdgeManageDialog view, CancellationTokenSource cts)
        {
            // The token source is kept for the restart and shutdown operations. Each device call
            // there is given this source's token, not the token that TaskRunner passes to their
            // lambdas.
            _cts = cts;
            // The dialog owns the child dialogs, shows confirmations and error messages, runs
            // device-event work on its dispatcher and supplies the plus icon resource used by the
            // group menus.
            _view = view;

            // First, create all boxes as a list and orde lexicographically by the name
            List<ObdenixEdgeDeviceViewModel> devices = new List<ObdenixEdgeDeviceViewModel>(ObdenixEdgeDeviceCollection.CreateFromUserData().Select(d => new ObdenixEdgeDeviceViewModel(d)).OrderBy(d => d.Name));
            // Convert the list into an observable collection
            Devices = new ObservableCollection<ObdenixEdgeDeviceViewModel>(devices);

            // Check if GroupOrder has empty values. 
            if (Devices.Any(a => a.GroupOrder.IsNullOrEmpty()))
            {
                // iterate groups  and enumerate values
                var devicesInGroups = Devices.GroupBy(a => a.Group).OrderBy(a => a.Key);
                // This block runs only when at least one loaded device has no GroupOrder, and it
                // then renumbers every device, overwriting any existing values. Groups are taken
                // in ascending key order, and each member gets its group's index as an
                // invariant-culture string. Example: groups "alpha", "beta" and "default" give all
                // their devices "0", "1" and "2".
                int groupIndex = 0;
                foreach (var group in devicesInGroups)
                {
                    foreach (var item in group)
                    {
                        item.GroupOrder = Convert.ToString(groupIndex, CultureInfo.InvariantCulture);
                    }
                    // The index moves on only once per group, so all devices that share a Group
                    // name end up with the same GroupOrder. The group move commands rely on this
                    // when they read a group's order from its first item.
                    groupIndex++;
                }
            }

            //// register for change the if Devices changed
            Devices.CollectionChanged += OnDevicesCollectionChanged;

            // The view is created after the GroupOrder values are filled in, so its first sort and
            // grouping already see them. Because it wraps the observable collection, devices added
            // to or removed from Devices appear in or leave the view without extra calls.
            GroupedDevices = new ListCollectionView(Devices);

            // The custom comparer decides the order of items in the view. The Refresh calls in the
            // group commands re-apply it after Group or GroupOrder values change.
            GroupedDevices.CustomSort = new ObdenixEdgeDeviceGroupComparer();
            // Groups are formed from each device's Group property. The view's Groups collection is
            // what the group commands, GetDefaultGroup and the menu builders read, and a group
            // appears there only while at least one device carries its name.
            GroupedDevices.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

            // build commands
            GroupMoveUpCommand = new RelayCommand(OnGroupMoveUpCommandExecuted, OnGroupMoveUpCommandCanExecuted);
            GroupMoveDownCommand = new RelayCommand(OnGroupMoveDownCommandExecuted, OnGroupMoveDownCommandCanExecuted);
            GroupDeleteCommand = new RelayCommand(OnGroupDeleteCommandExecuted, OnGroupDeleteCommandCanExecuted);
            AddToGroupCommand = new RelayCommand(OnAddToGroupCommandExecuted, OnAddToGroupCommandCanExecuted);
            // The remaining single-device and group-creation commands below are built without a
            // CanExecute delegate.
            DeviceDeleteCommand = new RelayCommand(OnDeviceDeleteCommandExecuted);
            GroupCreateCommand = new RelayCommand(OnCreateGroupCommandExecuted);
            GroupRenameCommand = new RelayCommand(OnGroupRenameCommandExecuted);
            UpdateEdgeCommand = new RelayCommand(OnUpdateEdgeCommandExecuted, OnUpdateEdgeCommandCanExecuted);
            SaveCommand = new RelayCommand(OnSaveCommandExecuted, OnSaveCommandCanExecuted);
            LoadDataCommand = new RelayCommand(OnLoadDataCommandExecuted, OnLoadDataCommandCanExecuted);
            UpdateEdgeManuallyCommand = new RelayCommand(OnUpdateEdgeManuallyCommandExecuted, OnUpdateEdgeCommandCanExecuted);
            DownloadUpdateFileCommand = new RelayCommand(OnDownloadUpdateFileCommandExecuted);
            // Delete and add-to-group for the multi-selection need any selected device, in any
            // state and at any version.
            DeleteMultEdgeCommand = new RelayCommand(OnDeleteMultEdgeCommandExecuted, IsDeviceSelected);
            AddMultEdgeToGroupCommand = new RelayCommand(OnAddMultEdgeToGroupCommandExecuted, IsDeviceSelected);
            // Update, manual update and restart check selection with the running-state filter and
            // no version filter. This is the same filter their handlers pass to GetDevices, so
            // each is enabled exactly when the list it would act on is non-empty.
            UpdateMultEdgeCommand = new RelayCommand(OnUpdateMultEdgeCommandExecuted, c => IsDeviceSelectedByParameter(true, false));
            UpdateMultEdgeManuallyCommand = new RelayCommand(OnUpdateMultEdgeManuallyCommandExecuted, c => IsDeviceSelectedByParameter(true, false));
            RestartMultEdgeCommand = new RelayCommand(OnRestartMultEdgeCommandExecuted, c => IsDeviceSelectedByParameter(true, false));
            // Shutdown is the only multi-device command that also applies the version filter,
            // matching the GetDevices(true, true) call in its handler.
            ShutdownMultEdgeCommand = new RelayCommand(OnShutdownMultEdgeCommandExecuted, c => IsDeviceSelectedByParameter(true, true));

            // This must come after the commands are built, because each menu item stores the
            // command property's value at the moment it is created.
            CreateGroupContextMenu();
            // This also fills the "Add to Group" submenu through CreateGroupsMenuItems, which
            // reads GroupedDevices.Groups, AddToGroupCommand and the dialog's resources. It
            // therefore needs the grouped view, the commands and _view to be set above.
            CreateDeviceMenuItems();

            // The menu is only created empty here. Update_AddMultEdgeToGroupContextMenuItems fills
            // it later and dereferences it, so it depends on this line having run.
            AddBoxesToGroupContextMenu = new ContextMenu();
            // Clear the current position of the grouped devices view
            GroupedDevices.MoveCurrentToPosition(-1);
        }
        #endregion

        #region Commands

        // group
        /// <summary>
        /// Gets the GroupMoveUpCommand
        /// </summary>
        public ICommand GroupMoveUpCommand { get; }
        /// <summary>
        /// Gets the GroupMoveDownCommand
        /// </summary>
        public ICommand GroupMoveDownCommand { get; }
        /// <summary>
        /// Gets the GroupDeleteCommand
        /// </summary>
        public ICommand GroupDeleteCommand { get; }
        /// <summary>
        /// Gets the GroupRenameCommand
        /// </summary>
        public ICommand GroupRenameCommand { get; }
        /// <summary>
        /// Gets the GroupCreateCommand
        /// </summary>
        public ICommand GroupCreateCommand { get; }

        // device
        /// <summary>
        /// Gets the DeviceDeleteCommand
        /// </summary>
        public ICommand DeviceDeleteCommand { get; }
        /// <summary>
        /// Gets the DeleteMultEdgeCommand
        /// </summary>
        public ICommand DeleteMultEdgeCommand { get; }
        /// <summary>
        /// Gets the UpdateEdgeCommand
        /// </summary>
        public ICommand UpdateEdgeCommand { get; }
        /// <summary>
        /// Gets the UpdateMultEdgeCommand
        /// </summary>
        public ICommand UpdateMultEdgeCommand { get; }
        /// <summary>
        /// Gets the AddMultEdgeToGroupCommand
        /// </summary>
        public ICommand AddMultEdgeToGroupCommand { get; }
        /// <summary>
        /// Gets the RestartMultEdgeCommand
        /// </summary>
        public ICommand RestartMultEdgeCommand { get; }
        /// <summary>
        /// Gets the ShutdownMultEdgeCommand
        /// </summary>
        public ICommand ShutdownMultEdgeCommand { get; }
        /// <summary>
        /// Gets the UpdateEdgeManuallyCommand
        /// </summary>
        public ICommand UpdateEdgeManuallyCommand { get; }
        /// <summary>
        /// Gets the UpdateMultEdgeManuallyCommand
        /// </summary>
        public ICommand UpdateMultEdgeManuallyCommand { get; }
        /// <summary>
        /// Gets the DownloadUpdateFileCommand
        /// </summary>
        public ICommand DownloadUpdateFileCommand { get; }

        /// <summary>
        /// Gets the AddToGroupCommand
        /// </summary>
        public ICommand AddToGroupCommand { get; }
        /// <summary>
        /// Gets the SaveCommand
        /// </summary>
        public ICommand SaveCommand { get; }
        /// <summary>
        /// Gets the LoadDataCommand
        /// </summary>
        public ICommand LoadDataCommand { get; }

        #endregion

        #region PublicProperties
        /// <summary>
        /// Gets or sets the SelectedTab
        /// </summary>
        public object? SelectedTab
        {
            // The bound tab control sets this property. The setter raises no change notification,
            // so assigning it in code only changes what SelectedTabView resolves to.
            get;
            set;
        }

        /// <summary>
        /// This resolves the settings view inside the selected Syncfusion tab item. It yields null
        /// when no tab is selected, the tab is another type, or its content is not an
        /// EdgeSettingsTabView; callers that use ?. then do nothing.
        /// </summary>
        private Administration.ManageEdgeViews.EdgeSettingsTabView? SelectedTabView => (SelectedTab as Syncfusion.Windows.Tools.Controls.TabItemExt)?.Content as EdgeSettingsTabView;
        /// <summary>
        /// CreateGroupContextMenu builds this menu once; after that only its items' enabled states
        /// change through their commands' CanExecute.
        /// </summary>
        public ContextMenu? GroupContextMenu { get; set; }
        /// <summary>
        /// Update_AddMultEdgeToGroupContextMenuItems fills this menu on demand with one entry per
        /// current group, followed by a "New Group" entry.
        /// </summary>
        public ContextMenu? AddBoxesToGroupContextMenu { get; set; }
        /// <summary>
        /// CreateDeviceMenuItems builds this menu. It holds the shared "Add to Group" submenu, the
        /// update options and the remove entry.
        /// </summary>
        public ContextMenu? DeviceContextMenu { get; set; }


        /// <summary>
        /// Gets or sets the GroupedDevices
        /// </summary>
        public ListCollectionView GroupedDevices { get; set; }
        /// <summary>
        /// Gets or sets the Devices
        /// </summary>
        public ObservableCollection<ObdenixEdgeDeviceViewModel> Devices { get; set; }

        /// <summary>
        /// Gets or sets the SelectedDevice
        /// </summary>
        public ObdenixEdgeDevice SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                // Unsubscribing from the previous device first keeps only one device's
                // PropertyChanged wired to this view model. State changes of devices that are no
                // longer selected then no longer reach the settings tab.
                if (_selectedDevice != null)
                    _selectedDevice.PropertyChanged -= OnDevicePropertyChangedAsync;

                _selectedDevice = value;

                // A null value clears the selection without subscribing to anything.
                if (_selectedDevice != null)
                    _selectedDevice.PropertyChanged += OnDevicePropertyChangedAsync;

                RaisePropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// Gets or sets the ViewMode
        /// </summary>
        public ManageEdgeViewMode ViewMode
        {
            get
            {
                return _viewMode;
            }
            set
            {
                _viewMode = value;
                // The setter has no equality check, so every assignment raises the change
                // notification, even when the value is the same.
                RaisePropertyChanged("ViewMode");
            }
        }

        /// <summary>
        /// Gets the DeviceHasSmallerVersion
        /// </summary>
        public bool DeviceHasSmallerVersion
        {
            // Only code in this assembly can set this value. While it is true, LoadDataCommand
            // stays disabled.
            get;
            internal set;
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// The OnDevicePropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        private async void OnDevicePropertyChangedAsync(object? sender, PropertyChangedEventArgs e)
        {
            // The handler's work runs through the dialog's dispatcher helper, so the tab view and
            // CommandManager are accessed from the dispatcher. The handler is async void, so its
            // completion is not awaited by whoever raised the event.
            await _view.TryRunWithDispatcherAsync(async () =>
            {
                // The sender is the device subscribed in the SelectedDevice setter.
                var device = sender as ObdenixEdgeDevice;
                if (e.PropertyName == "State")
                {
                    // Running and ResponseAwaited count as active, the same rule used by
                    // IsSelectedDeviceActive and OnUpdateEdgeCommandCanExecuted. Any other state
                    // tells the tab that the device is inactive.
                    if (device.State != ObdenixDeviceStates.Running && device.State != ObdenixDeviceStates.ResponseAwaited)
                    {
                        SelectedTabView?.OnDeviceStateChanged(false);
                    }
                    else
                    {
                        SelectedTabView?.OnDeviceStateChanged(true);
                    }

                    // A state change affects the Save, update and power commands' CanExecute
                    // results, so WPF is asked to re-query the CanExecute of all commands.
                    CommandManager.InvalidateRequerySuggested();
                }
                else if (e.PropertyName == nameof(ObdenixEdgeDevice.MainConnectionType))
                {
                    // Connection type changes are passed on as they are. Property names other than
                    // State and MainConnectionType are ignored.
                    SelectedTabView?.OnDeviceConnectionTypeChanged(device.MainConnectionType);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The OnDevicesCollectionChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/></param>
        private void OnDevicesCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // This is raised for every add, remove or other change, so bindings on the Devices
            // property re-evaluate. The grouped view follows the collection on its own.
            RaisePropertyChanged("Devices");
        }

        #endregion

        #region CommandMethods

        /// <summary>
        /// The OnDownloadUpdateFileCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private void OnDownloadUpdateFileCommandExecuted(object? parameter)
        {
            this.TryRun(() =>
            {
                // The selected device is the fallback. A FrameworkElement parameter, such as the
                // context-menu item, replaces it with that element's DataContext, which is null
                // when that context is not a device.
                var device = SelectedDevice;
                if (parameter is FrameworkElement element)
                {
                    device = element.DataContext as ObdenixEdgeDevice;
                }

                // Without a device, the enum's default value is used, and the branch below is
                // chosen as it would be for that value.
                var type = device?.EdgeType ?? default(ObdenixEdgeType);
                string uri = string.Empty;

                // Edge1 gets one of two fixed download addresses, picked by whether CurrentVersion
                // reports a debug build; a null value counts as not debug. Every other type asks
                // Constants for the package address.
                if (type == ObdenixEdgeType.Edge1)
                {
                    uri = CurrentVersion.IsCurrentDebug.GetValueOrDefault() ? @"https://downloads.example/download/debug/edge/EdgeRuntime_Update.pbux" :
                            "https://downloads.example/download/edge/EdgeRuntime_Update.pbux";
                }
                else
                {
                    uri = Constants.GetUpdateEdgePackageUri(null);
                }

                // Nothing is opened when the address is empty.
                if (!string.IsNullOrEmpty(uri))
                {
                    Obdenix.Common.Helpers.ProcessHelper.OpenPath(uri);
                }
            });
        }

        /// <summary>
        /// The OnUpdateEdgeManuallyCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private async void OnUpdateEdgeManuallyCommandExecuted(object? parameter)
        {
            ObdenixEdgeDevice? device;
            // Device resolution is the same as in the other single-device commands. The device is
            // then wrapped in a one-item list, so single and multiple manual updates share
            // UpdateMultipleDevicesManuallyAsync with its file dialog and confirmation.
            if (parameter is FrameworkElement element)
            {
                device = element.DataContext as ObdenixEdgeDevice;
            }
            else
            {
                device = SelectedDevice;
            }

            await UpdateMultipleDevicesManuallyAsync(new List<ObdenixEdgeDevice>() { device }).ConfigureAwait(false);
        }

        /// <summary>
        /// The OnUpdateEdgeCommandCanExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool OnUpdateEdgeCommandCanExecuted(object? parameter)
        {
            ObdenixEdgeDevice? device;
            if (parameter is FrameworkElement element)
            {
                device = element.DataContext as ObdenixEdgeDevice;
            }
            else
            {
                device = SelectedDevice;
            }

            // The command is disabled when there is no device or when the state is neither Running
            // nor ResponseAwaited. This predicate also gates UpdateEdgeManuallyCommand, so both
            // update entries in the device menu are enabled or disabled together.
            if (device == null || device.State != ObdenixDeviceStates.Running && device.State != ObdenixDeviceStates.ResponseAwaited)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The OnUpdateEdgeCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private async void OnUpdateEdgeCommandExecuted(object? parameter)
        {
            // check if parameter is ObdenixEdgeDevice (via update from contextmenu) otherwise get current selected device (updating by headeroption)
            ObdenixEdgeDevice? device;
            if (parameter is FrameworkElement element)
            {
                device = element.DataContext as ObdenixEdgeDevice;
            }
            else
            {
                device = SelectedDevice;
            }

            // This reuses the multi-device path with a one-item list, so the user still confirms a
            // message that names the device.
            await UpdateMultipleDevicesAsync(new List<ObdenixEdgeDevice>() { device }).ConfigureAwait(false);
        }

        /// <summary>
        /// The OnSaveCommandExecuted
        /// </summary>
        /// <param name="obj">The obj<see cref="object"/></param>
        private async void OnSaveCommandExecuted(object? obj)
        {
            // Saving is handed to whichever settings tab is selected, run through the dialog's
            // TryRunAsync helper.
            _view.TryRunAsync(async () =>
            {
                await SelectedTabView?.SaveDataAsync();
            });
        }

        /// <summary>
        /// The OnSaveCommandCanExecute
        /// </summary>
        /// <param name="obj">The obj<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool OnSaveCommandCanExecuted(object? obj)
        {
            // Saving is never allowed while the dialog is in SelectEdgeMode, whatever the tab
            // reports.
            if (ViewMode == ManageEdgeViewMode.SelectEdgeMode)
            {
                return false;
            }

            var tabView = SelectedTabView;
            // All four conditions must hold: a settings tab is shown, it is savable, it reports
            // changes, and the selected device is Running or ResponseAwaited.
            if (tabView != null && tabView.IsSavableTab && tabView.HasChanges() && IsSelectedDeviceActive())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The OnLoadDataCommandExecuted
        /// </summary>
        /// <param name="obj">The obj<see cref="object"/></param>
        private async void OnLoadDataCommandExecuted(object? obj)
        {
            // Loading is handed to the selected settings tab, in the same way as saving.
            _view.TryRunAsync(async () =>
            {
                await SelectedTabView?.LoadDataAsync();
            });
        }

        /// <summary>
        /// The OnLoadDataCommandCanExecute
        /// </summary>
        /// <param name="obj">The obj<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool OnLoadDataCommandCanExecuted(object? obj)
        {
            // Loading needs a selected device and is blocked while DeviceHasSmallerVersion is set
            // or the dialog is in SelectEdgeMode. Unlike saving, it does not check the device
            // state.
            if (SelectedDevice == null || DeviceHasSmallerVersion || ViewMode == ManageEdgeViewMode.SelectEdgeMode)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The OnDeleteMultBoxCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private async void OnDeleteMultEdgeCommandExecuted(object? parameter)
        {
            _view.TryRun(() =>
            {
                // The selection is copied into a list first, because removing items from Devices
                // while enumerating it would throw. Each removal raises CollectionChanged and also
                // updates the grouped view.
                var devicesList = Devices.Where(d => d.IsSelected).ToList();
                foreach (var d in devicesList)
                {
                    Devices.Remove(d);
                }
                // Removing the last device of a group drops that group from the view, so the
                // submenu is rebuilt to match the remaining groups.
                CreateGroupsMenuItems();
            });
        }

        /// <summary>
        /// The OnAddMultBoxToGroupCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private async void OnAddMultEdgeToGroupCommandExecuted(object? parameter)
        {
        }

        /// <summary>
        /// The OnUpdateMultBoxesCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private async void OnUpdateMultEdgeCommandExecuted(object? parameter)
        {
            // Only selected devices that are Running or ResponseAwaited are updated, and the
            // version filter is off. Inactive selected devices are left out silently.
            await UpdateMultipleDevicesAsync(GetDevices(true, false)).ConfigureAwait(false);
        }

        /// <summary>
        /// The OnUpdateMultBoxesManuallyCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private async void OnUpdateMultEdgeManuallyCommandExecuted(object? parameter)
        {
            // This uses the same device filter as the online update, but the user picks an update
            // file before confirming.
            await UpdateMultipleDevicesManuallyAsync(GetDevices(true, false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Handle shutting down multiple devices
        /// </summary>
        /// <param name="parameter"></param>
        private async void OnShutdownMultEdgeCommandExecuted(object? parameter)
        {
            try
            {
                // Nothing runs unless the user confirms. The message is a fixed literal, while the
                // restart command uses a resource string.
                if (_view.Confirm("It is not possible to start the boxes from the designer again, do you really want to shutdown the boxes?"))
                {
                    (await TaskRunner.RunAsync(_view, "Shutting down boxes...", async cancellationToken =>
                   {
                       // One shutdown task is started per selected device that is active and meets
                       // the version filter. Task.WhenAll finishes only after every task
                       // completes, and then rethrows if any of them failed.
                       var tasks = new List<Task>();
                       foreach (var device in GetDevices(true, true))
                       {
                           // Each call gets the dialog's token source token, not the
                           // cancellationToken that TaskRunner passes in.
                           tasks.Add(device.ShutdownDeviceAsync(_cts.Token));
                       }

                       await Task.WhenAll(tasks);
                   }).ConfigureAwait(true)).Handle();
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception ex)
            {
                // Other exceptions are shown as an error on the dialog's dispatcher, while task
                // cancellations are swallowed by the catch above.
                _view.TryRunWithDispatcher(() =>
                {
                    _view.ShowError(ex);
                });
            }
        }

        /// <summary>
        /// Handle restarting multiple devices
        /// </summary>
        /// <param name="parameter"></param>
        private async void OnRestartMultEdgeCommandExecuted(object? parameter)
        {
            try
            {
                // Restart follows the same steps as shutdown: a confirmation from a resource
                // string, then parallel calls for the selected active devices, but without the
                // version filter.
                if (_view.Confirm(ResourcesHelper.GetValue("_General_DoYouReallyWantToRestartTheBox_")))
                {
                    (await TaskRunner.RunAsync(_view, ResourcesHelper.GetValue("_General_Restart"), async cancellationToken =>
                   {
                       var tasks = new List<Task>();
                       foreach (var device in GetDevices(true, false))
                       {
                           // Each restart call also uses the dialog's own token source rather than
                           // TaskRunner's token.
                           tasks.Add(device.RestartDeviceAsync(_cts.Token));
                       }

                       await Task.WhenAll(tasks);
                   }).ConfigureAwait(true)).Handle();
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception ex)
            {
                // Failures from the restart run are shown on the dispatcher. A
                // TaskCanceledException ends the command without a message.
                _view.TryRunWithDispatcher(() =>
                {
                    _view.ShowError(ex);
                });
            }
        }

        /// <summary>
        /// The OnCreateGroupCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private void OnCreateGroupCommandExecuted(object? parameter)
        {
            // A device DataContext on the clicked menu item means the per-device submenu was used,
            // so only that device moves. Otherwise every selected device joins the new group.
            ObdenixEdgeDevice? device = (parameter as FrameworkElement).DataContext as ObdenixEdgeDevice;
            List<ObdenixEdgeDevice?> devicesList = device != null ? new List<ObdenixEdgeDevice?>() { device } : Devices.Where(d => d.IsSelected).Cast<ObdenixEdgeDevice>().ToList();

            var dialog = new CreateDeviceGroupDialog() { Owner = _view };
            // Group and order values change only when the dialog is confirmed.
            if (dialog.ShowDialog() == true)
            {
                // The new group's order is one above the last group's order, read from that
                // group's first device and parsed as an integer. Example: if the last group's
                // devices hold "3", every moved device gets the dialog's group name and GroupOrder
                // "4", which places the new group after all others.
                string groupOrder = ((GroupedDevices.Groups.Last() as CollectionViewGroup).Items[0] as ObdenixEdgeDevice).GroupOrder;
                int newOrder = Convert.ToInt32(groupOrder) + 1;
                string order = Convert.ToString(newOrder);

                foreach (var item in devicesList)
                {
                    item.Group = dialog.Group;
                    item.GroupOrder = order;
                }
            }
            // Refresh and the menu rebuild run even when the dialog was cancelled. Refresh comes
            // first so that the rebuilt menu lists the regrouped names.
            GroupedDevices.Refresh();
            CreateGroupsMenuItems();
        }

        /// <summary>
        /// The OnRenameGroupCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private void OnGroupRenameCommandExecuted(object? parameter)
        {
            // For the group context menu, the item's DataContext is the CollectionViewGroup whose
            // header was clicked.
            CollectionViewGroup? group = (parameter as FrameworkElement).DataContext as CollectionViewGroup;

            // The dialog starts with the current group name. On confirmation, every device in the
            // group gets the new name and keeps its GroupOrder, so the group keeps its position.
            var dialog = new CreateDeviceGroupDialog((string)group.Name) { Owner = _view };
            if (dialog.ShowDialog() == true)
            {
                foreach (var item in group.Items)
                {
                    (item as ObdenixEdgeDevice).Group = dialog.Group;
                }
            }
            // The view is regrouped first, and the submenu is then rebuilt from the renamed
            // groups.
            GroupedDevices.Refresh();
            CreateGroupsMenuItems();
        }

        /// <summary>
        /// The OnGroupDeleteCommandCanExecute
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool OnGroupDeleteCommandCanExecuted(object? parameter)
        {
            // The command is enabled only for a group context, and only when another group exists
            // to take its devices.
            if (!((parameter as FrameworkElement).DataContext is CollectionViewGroup))
                return false;
            return GroupedDevices.Groups.Count > 1;
        }

        /// <summary>
        /// The OnDeleteGroupCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private void OnGroupDeleteCommandExecuted(object? parameter)
        {
            // Deleting a group moves its devices instead of removing them. GetDefaultGroup is
            // asked for a target other than this group, and every device takes that group's name
            // and its first device's GroupOrder. Example: deleting "lab" when "default" also
            // exists moves all "lab" devices into "default"; deleting "default" moves its devices
            // into the first other group.
            CollectionViewGroup? group = (parameter as FrameworkElement).DataContext as CollectionViewGroup;
            CollectionViewGroup? defaultGroup = GetDefaultGroup(group.Name as string);
            ObdenixEdgeDevice? defaultItem = defaultGroup.Items[0] as ObdenixEdgeDevice;
            foreach (var item in group.Items)
            {
                ObdenixEdgeDevice? device = item as ObdenixEdgeDevice;
                device.Group = defaultGroup.Name as string;
                device.GroupOrder = defaultItem.GroupOrder;
            }
            // Once all its devices have moved, the deleted group no longer appears after Refresh,
            // and the rebuilt submenu drops it.
            GroupedDevices.Refresh();
            CreateGroupsMenuItems();
        }

        /// <summary>
        /// The OnMoveDownGroupCommandCanExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool OnGroupMoveDownCommandCanExecuted(object? parameter)
        {
            // With no groups there is nothing to move.
            if (GroupedDevices.Groups.Count == 0)
            {
                return false;
            }

            CollectionViewGroup? group = (parameter as FrameworkElement).DataContext as CollectionViewGroup;
            // The command is disabled for the last group in the view, because there is no lower
            // group to swap with.
            return !GroupedDevices.Groups.Last().Equals(group);
        }

        /// <summary>
        /// The OnMoveUpGroupCommandCanExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool OnGroupMoveUpCommandCanExecuted(object? parameter)
        {
            // Only the first group in the view cannot move up.
            CollectionViewGroup? group = (parameter as FrameworkElement).DataContext as CollectionViewGroup;
            int index = GroupedDevices.Groups.IndexOf(group);

            if (index == 0)
                return false;
            return true;
        }

        /// <summary>
        /// The OnGroupMoveUpCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private void OnGroupMoveUpCommandExecuted(object? parameter)
        {
            // Moving up swaps the GroupOrder values of this group and the group above it, then
            // refreshes so the view sorts again.
            CollectionViewGroup? group = (parameter as FrameworkElement).DataContext as CollectionViewGroup;

            // This repeats the CanExecute guard, so the method does nothing for the first group
            // even when called directly.
            int index = GroupedDevices.Groups.IndexOf(group);
            if (index == 0)
                return;

            CollectionViewGroup? upperGroup = (GroupedDevices.Groups[index - 1] as CollectionViewGroup);

            // Each group's order is read from its first item. Every group command here assigns
            // GroupOrder to a whole group, so all members carry the same value.
            string upperOrder = (upperGroup.Items[0] as ObdenixEdgeDeviceViewModel).GroupOrder;
            string selectedOrder = (group.Items[0] as ObdenixEdgeDeviceViewModel).GroupOrder;



            // Example: with groups ordered "0", "1" and "2", moving the third group up gives its
            // devices "1" and the middle group's devices "2".
            foreach (ObdenixEdgeDeviceViewModel device in group.Items)
            {

                device.GroupOrder = upperOrder;
            }

            foreach (ObdenixEdgeDeviceViewModel device in upperGroup.Items)
            {
                device.GroupOrder = selectedOrder;
            }
            // Group names do not change here, so the group submenus need no rebuild.
            GroupedDevices.Refresh();
        }

        /// <summary>
        /// The OnGroupMoveDownCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private async void OnGroupMoveDownCommandExecuted(object? parameter)
        {
            // This is the mirror of move up: it swaps GroupOrder with the group below.
            CollectionViewGroup? group = (parameter as FrameworkElement).DataContext as CollectionViewGroup;

            int index = GroupedDevices.Groups.IndexOf(group);
            // The last group cannot move down, which repeats the CanExecute rule.
            if (index == GroupedDevices.Groups.Count - 1)
                return;

            CollectionViewGroup? lowerGroup = (GroupedDevices.Groups[index + 1] as CollectionViewGroup);

            string lowerOrder = (lowerGroup.Items[0] as ObdenixEdgeDeviceViewModel).GroupOrder;
            string selectedOrder = (group.Items[0] as ObdenixEdgeDeviceViewModel).GroupOrder;

            // Example: with groups "0" and "1", moving the first group down gives its devices "1"
            // and the lower group's devices "0".
            foreach (ObdenixEdgeDeviceViewModel device in group.Items)
            {
                device.GroupOrder = lowerOrder;
            }

            foreach (ObdenixEdgeDeviceViewModel device in lowerGroup.Items)
            {
                device.GroupOrder = selectedOrder;
            }
            // Refresh applies the custom sort again with the swapped values.
            GroupedDevices.Refresh();
        }

        /// <summary>
        /// The OnAddToGroupCommandCanExecute
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool OnAddToGroupCommandCanExecuted(object? parameter)
        {
            // The item's DataContext is a device in the per-device submenu, and its Tag holds the
            // target group name set by the menu builders.
            FrameworkElement? element = parameter as FrameworkElement;
            ObdenixEdgeDevice? device = element.DataContext as ObdenixEdgeDevice;

            if (device != null)
            {
                string groupName = (string)element.Tag;
                // A device's own group is not offered as a target, and this name comparison is
                // case-sensitive. When the DataContext is not a device, the entry is always
                // enabled.
                if (device.Group.Equals(groupName))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The OnAddToGroupCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private void OnAddToGroupCommandExecuted(object? parameter)
        {
            // The device, if any, comes from the menu item's DataContext, and the target group
            // name comes from the Tag that the menu builders set.
            FrameworkElement? element = parameter as FrameworkElement;
            ObdenixEdgeDevice? obdenixDevice = element.DataContext as ObdenixEdgeDevice;
            string groupName = (string)element.Tag;
            string? groupOrder = null;

            // Get the group.
            var group = (GroupedDevices.Groups.Where(a => string.Equals(((CollectionViewGroup)a).Name as string, groupName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() as CollectionViewGroup);

            // Calculate the groupOrder. if no group found, get the order of the last and add + 1... 

            ObdenixEdgeDevice? obdenixEdgeDevice = group?.Items[0] as ObdenixEdgeDevice;
            // An existing group's order is reused, so moved devices join that group without
            // changing its position; the lookup ignores case. A name that matches no group falls
            // back to one above the last group's order. Example: target "lab" holding "1" gives
            // "1"; an unknown name after a last group at "2" gives "3".
            groupOrder = obdenixEdgeDevice == null ? Convert.ToString(Convert.ToInt32(((GroupedDevices.Groups.Last() as CollectionViewGroup).Items[0] as ObdenixEdgeDevice).GroupOrder) + 1) : obdenixEdgeDevice.GroupOrder;

            // check if only a single device should be moved.
            if (obdenixDevice != null)
            {
                // A device DataContext moves just that device.
                obdenixDevice.Group = groupName;
                obdenixDevice.GroupOrder = groupOrder;
            }
            else // all selected devices in box tab shoild be moved
            {
                // Otherwise every selected device in Devices is moved, whatever its state.
                foreach (var item in Devices.Where(d => d.IsSelected))
                {
                    item.Group = groupName;
                    item.GroupOrder = groupOrder;
                }
            }

            // The view is regrouped and then the submenu is rebuilt, because the move can empty a
            // group or create a new one.
            GroupedDevices.Refresh();
            CreateGroupsMenuItems();
        }

        /// <summary>
        /// The OnDeleteDeviceCommandExecuted
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private void OnDeviceDeleteCommandExecuted(object? parameter)
        {
            ObdenixEdgeDevice? obdenixDevice;

            // A FrameworkElement parameter supplies the device from its DataContext; any other
            // parameter falls back to SelectedDevice.
            if (parameter is FrameworkElement element)
            {
                obdenixDevice = element.DataContext as ObdenixEdgeDevice;
            }
            else
            {
                obdenixDevice = SelectedDevice;
            }

            // The device is matched with Equals. When nothing matches, FirstOrDefault yields null
            // and Remove leaves the collection unchanged.
            Devices.Remove(Devices.FirstOrDefault(d => d.Equals(obdenixDevice)));
            // The submenu is rebuilt, because removing a group's last device removes that group.
            CreateGroupsMenuItems();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a device to the default group
        /// </summary>
        /// <param name="device">The device<see cref="ObdenixEdgeDevice"/></param>
        internal void AddDevice(ObdenixEdgeDevice device)
        {
            // New devices join the "default" group, or the first group when none is named
            // "default", and copy its GroupOrder so they appear inside that group.
            CollectionViewGroup? defaultGroup = GetDefaultGroup();
            if (defaultGroup == null)
            {
                // When there are no groups at all, the device keeps its own Group value and gets
                // order "0".
                device.GroupOrder = "0";
            }
            else
            {
                device.Group = defaultGroup.Name as string;
                device.GroupOrder = (defaultGroup.Items[0] as ObdenixEdgeDevice).GroupOrder;
            }

            // The device is wrapped in a view model before it is added. CollectionChanged then
            // raises the Devices notification, and the grouped view picks the item up.
            Devices.Add(new ObdenixEdgeDeviceViewModel(device));
        }

        /// <summary>
        /// The GetDefaultGroup
        /// </summary>
        /// <returns>The <see cref="CollectionViewGroup"/></returns>
        private CollectionViewGroup? GetDefaultGroup(string? ignoreName = null)
        {
            // try to find an always present group with the name "default" that should not be changed or removed.
            CollectionViewGroup? defaultGroup = null;

            // A group named "default" is preferred, matched without regard to case, unless it is
            // the group to be ignored.
            if (!string.Equals(ignoreName, "default", StringComparison.InvariantCultureIgnoreCase))
            {
                defaultGroup = GroupedDevices.Groups.Where(a => string.Equals(((CollectionViewGroup)a).Name as string, "default", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() as CollectionViewGroup;
            }

            // When there is no such group and at least one group exists, a fallback is chosen.
            // When there are no groups at all, the result is null.
            if (defaultGroup == null && GroupedDevices.Groups.Count > 0)
            {
                // first try to find a group that does not inherits the ignoreName as his group name
                if (ignoreName.IsNotNullOrEmpty())
                {
                    // With a name to ignore, the first group in the view whose name differs is
                    // taken. This is null when only that group exists, a case that
                    // OnGroupDeleteCommandCanExecuted rules out by requiring more than one group.
                    defaultGroup = GroupedDevices.Groups.Where(a => !string.Equals(((CollectionViewGroup)a).Name as string, ignoreName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() as CollectionViewGroup;
                }
                else
                {
                    // Without a name to ignore, the first group in the view is used, as AddDevice
                    // does when no "default" group exists.
                    defaultGroup = GroupedDevices.Groups[0] as CollectionViewGroup;
                }
            }

            return defaultGroup;
        }

        // Update submenu items
        public void Update_AddMultEdgeToGroupContextMenuItems()
        {
            // The menu is rebuilt from scratch each time, so its entries match the current groups.
            // Each entry carries its group name in Tag and passes itself as the parameter to
            // AddToGroupCommand.
            AddBoxesToGroupContextMenu.Items.Clear();
            foreach (CollectionViewGroup item in GroupedDevices.Groups)
            {
                MenuItem? m = new MenuItem();
                m.Tag = item.Name;
                m.Header = item.Name;
                m.CommandParameter = m;
                m.Command = AddToGroupCommand;
                AddBoxesToGroupContextMenu.Items.Add(m);
            }
            // A separator and a "New Group" entry follow the group entries. That entry runs
            // GroupCreateCommand, with the item itself as the parameter.
            AddBoxesToGroupContextMenu.Items.Add(new Separator());
            MenuItem? newGroupItem = new MenuItem();
            newGroupItem.Header = "New Group";
            newGroupItem.Icon = _view.Resources["PlusIconPathObject"];
            newGroupItem.CommandParameter = newGroupItem;
            newGroupItem.Command = GroupCreateCommand;

            AddBoxesToGroupContextMenu.Items.Add(newGroupItem);
        }

        private void CreateGroupContextMenu()
        {
            // The four entries are rename, delete, move up and move down. Each passes itself as
            // CommandParameter, so the handlers read the group from its DataContext.
            GroupContextMenu = new ContextMenu();
            MenuItem? rename = new MenuItem();
            rename.Header = "Rename Group";
            rename.CommandParameter = rename;
            rename.Command = GroupRenameCommand;
            GroupContextMenu.Items.Add(rename);

            MenuItem? delete = new MenuItem();
            delete.Header = "Delete Group";
            delete.CommandParameter = delete;
            delete.Command = GroupDeleteCommand;
            GroupContextMenu.Items.Add(delete);

            MenuItem? moveUp = new MenuItem();
            moveUp.Header = "Move Up";
            moveUp.CommandParameter = moveUp;
            moveUp.Command = GroupMoveUpCommand;
            GroupContextMenu.Items.Add(moveUp);

            MenuItem? moveDown = new MenuItem();
            moveDown.Header = "Move Down";
            moveDown.CommandParameter = moveDown;
            moveDown.Command = GroupMoveDownCommand;
            GroupContextMenu.Items.Add(moveDown);
        }

        /// <summary>
        /// The UpdateMultipleDevicesAsync
        /// </summary>
        /// <param name="devices">The devices<see cref="List{ObdenixEdgeDevice}"/></param>
        /// <returns>The <see cref="Task{bool}"/></returns>
        private Task<bool> UpdateMultipleDevicesAsync(List<ObdenixEdgeDevice>? devices)
        {
            return this.TryRunAsync(async () =>
            {
                // An empty list ends the operation before any prompt.
                if (devices?.Count < 1)
                {
                    return;
                }

                var sb = new System.Text.StringBuilder();
                foreach (var d in devices)
                {
                    // Names are joined with ", " and the trailing separator is trimmed. Example:
                    // "north" and "south" give "north, south".
                    sb.Append(d.Name + ", ");
                }

                // The update runs only after the user confirms the message listing all the
                // devices.
                if (_view.Confirm(ResourcesHelper.GetValue("_General_DoYouWantToUpdate_0_", sb.ToString().TrimEnd(new char[] { ',', ' ' }))))
                {
                    await ExecuteDeviceUpdateOperationAsync(devices).ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// The UpdateMultipleDevicesManuallyAsync with a dialog to navigate to the update file
        /// </summary>
        /// <param name="devices">The devices<see cref="List{ObdenixEdgeDevice}"/></param>
        /// <returns>The <see cref="Task{bool}"/></returns>
        private Task<bool> UpdateMultipleDevicesManuallyAsync(List<ObdenixEdgeDevice>? devices)
        {
            // This follows the same steps as the online update, but a file dialog comes first.
            // Cancelling the file dialog ends the operation without any confirmation.
            return this.TryRunAsync(async () =>
            {
                if (devices?.Count < 1)
                {
                    return;
                }

                OpenFileDialog? openFileDialog = new OpenFileDialog
                {
                    Title = ResourcesHelper.GetValue("ObdenixEdgeManageDialog_SelectUpdateFile"),
                    AddExtension = true,
                    RestoreDirectory = true
                };

                if (openFileDialog.ShowDialog(_view) == true)
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (var d in devices)
                    {
                        sb.Append(d.Name + ", ");
                    }

                    if (_view.Confirm(ResourcesHelper.GetValue("_General_DoYouWantToUpdate_0_", sb.ToString().TrimEnd(new char[] { ',', ' ' }))))
                    {
                        // The chosen file path is passed on. The online update passes no path and
                        // uses the empty default.
                        await ExecuteDeviceUpdateOperationAsync(devices, openFileDialog.FileName).ConfigureAwait(false);
                    }
                }
            });
        }

        /// <summary>
        /// The ExecuteDeviceUpdateOperationAsync
        /// </summary>
        /// <param name="devices">The devices<see cref="List{ObdenixEdgeDevice}"/></param>
        /// <param name="filePath">The filePath<see cref="string"/></param>
        /// <returns>The <see cref="Task"/></returns>
        private async Task ExecuteDeviceUpdateOperationAsync(List<ObdenixEdgeDevice> devices, string filePath = "")
        {
            (await TaskRunner.RunAsync(_view, ResourcesHelper.GetValue("ObdenixEdgeManageDialog_CheckingEdge"), async (progress, cancellationToken) =>
            {
                // A 200 ms pause runs before the progress text changes and the update starts, and
                // this pause honours cancellation.
                await Task.Delay(200, cancellationToken).ConfigureAwait(false);
                progress.Report(ResourcesHelper.GetValue("ObdenixEdgeManageDialog_InitializingUpdate"));
                // EdgeHelper receives every device, the progress reporter, TaskRunner's
                // cancellation token and the file path, which is empty for online updates.
                await EdgeHelper.UpdateDevicesAsync(devices, progress, cancellationToken, filePath).ConfigureAwait(false);
            }).ConfigureAwait(true)).Handle(() =>
            {
                // The completion message depends only on the first device's type. Edge1 gets the
                // plain success text. Any other type gets the restarting text, and the selected
                // tab is then cleared so SelectedTabView becomes null.
                if (devices.FirstOrDefault()?.EdgeType == ObdenixEdgeType.Edge1)
                {
                    _view.Show(ResourcesHelper.GetValue("ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdated"));
                }
                else
                {
                    _view.Show(ResourcesHelper.GetValue("ObdenixEdgeManageDialog_ObdenixEdgeHasBeenSuccessfullyUpdatedRestartingNow"));
                    SelectedTab = null;
                }
            });
        }

        /// <summary>
        /// The IsDeviceSelectedByParameter
        /// </summary>
        /// <param name="isActive">The isActive<see cref="bool"/></param>
        /// <param name="versionCheck">The versionCheck<see cref="bool"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool IsDeviceSelectedByParameter(bool isActive = true, bool versionCheck = true)
        {
            // This returns true at the first selected device that passes both optional filters,
            // using the same predicate as GetDevices. A CanExecute built on it with the same flags
            // is therefore true exactly when GetDevices would return a non-empty list.
            bool select = false;
            foreach (var ede in Devices)
            {
                // isActive requires Running or ResponseAwaited, and versionCheck requires an
                // EdgeServiceVersion that is not smaller than the fixed version literal. A false
                // flag turns its filter off.
                if (ede.IsSelected && ((isActive && (ede.State == ObdenixDeviceStates.Running || ede.State == ObdenixDeviceStates.ResponseAwaited)) || !isActive) && ((versionCheck && !new ProductVersion(ede.EdgeServiceVersion).SmallerThan(new ProductVersion("2.12.2.41"))) || !versionCheck))
                {
                    select = true;
                    break;
                }
            }
            return select;
        }

        /// <summary>
        /// The GetSelectedDevices
        /// </summary>
        /// <param name="isActive">The isActive<see cref="bool"/></param>
        /// <param name="versionCheck">The versionCheck<see cref="bool"/></param>
        /// <returns>The <see cref="List{ObdenixEdgeDevice}"/></returns>
        private List<ObdenixEdgeDevice> GetDevices(bool isActive = true, bool versionCheck = true)
        {
            // This keeps the selected devices that pass the filters and casts each view model to
            // the device type used by the update and power operations.
            return Devices
                .Where(d => d.IsSelected && ((isActive && (d.State == ObdenixDeviceStates.Running || d.State == ObdenixDeviceStates.ResponseAwaited)) || !isActive) && ((versionCheck && !new ProductVersion(d.EdgeServiceVersion).SmallerThan(new ProductVersion("2.12.2.41"))) || !versionCheck))
                .Cast<ObdenixEdgeDevice>()
                .ToList();
        }

        /// <summary>
        /// The IsBoxSelected
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool IsDeviceSelected(object? parameter)
        {
            // The parameter is ignored. The result is true when any device is selected, whatever
            // its state or version.
            return Devices.Any(d => d.IsSelected == true);
        }

        /// <summary>
        /// The IsSelectedBoxActive
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool IsSelectedDeviceActive(object? parameter = null)
        {
            ObdenixEdgeDevice? device;

            // The device is resolved in the same way as in the single-device commands.
            // OnSaveCommandCanExecuted calls this without a parameter, so there it checks
            // SelectedDevice.
            if (parameter is FrameworkElement element)
            {
                device = element.DataContext as ObdenixEdgeDevice;
            }
            else
            {
                device = SelectedDevice;
            }

            // A device counts as active only in Running or ResponseAwaited. A missing device
            // counts as inactive.
            if (device == null || device.State != ObdenixDeviceStates.Running && device.State != ObdenixDeviceStates.ResponseAwaited)
            {
                return false;
            }

            return true;
        }

        private void CreateDeviceMenuItems()
        {
            // Context menu 
            DeviceContextMenu = new ContextMenu();

            // The "Add to Group" submenu is the field instance, so later calls to
            // CreateGroupsMenuItems refill the same object already placed in this menu.
            _groupsMenuItems.Header = "Add to Group";
            CreateGroupsMenuItems();
            DeviceContextMenu.Items.Add(_groupsMenuItems);
            DeviceContextMenu.Items.Add(new Separator());
            // Device update options
            MenuItem? updateItem = new MenuItem();
            // Update is a parent item whose children are online update, update from file and
            // download of the update file, with separators between them.
            updateItem.Header = ResourcesHelper.GetValue("_General_Update");

            // Update
            MenuItem? updateItemFromOnline = new MenuItem();
            updateItemFromOnline.Header = ResourcesHelper.GetValue("_General_Update");
            // Each child passes itself as the parameter, so the commands take the device from the
            // item's DataContext.
            updateItemFromOnline.CommandParameter = updateItemFromOnline;
            updateItemFromOnline.Command = UpdateEdgeCommand;
            updateItem.Items.Add(updateItemFromOnline);

            updateItem.Items.Add(new Separator());

            // UpdateFromFile
            MenuItem? updateItemFromFile = new MenuItem();
            updateItemFromFile.Header = ResourcesHelper.GetValue("_General_UpdateFromFile");
            updateItemFromFile.CommandParameter = updateItemFromFile;
            updateItemFromFile.Command = UpdateEdgeManuallyCommand;
            updateItem.Items.Add(updateItemFromFile);

            updateItem.Items.Add(new Separator());

            // Download Update File
            MenuItem? downloadUpdateFile = new MenuItem();
            downloadUpdateFile.Header = ResourcesHelper.GetValue("_General_DownloadUpdateFile");
            downloadUpdateFile.CommandParameter = downloadUpdateFile;
            downloadUpdateFile.Command = DownloadUpdateFileCommand;
            updateItem.Items.Add(downloadUpdateFile);

            DeviceContextMenu.Items.Add(updateItem);

            DeviceContextMenu.Items.Add(new Separator());

            // Remove
            MenuItem? deleteItem = new MenuItem();
            // Remove only takes the device out of this dialog's list through DeviceDeleteCommand
            // and sends nothing to the device.
            deleteItem.Header = ResourcesHelper.GetValue("_General_Remove");
            deleteItem.CommandParameter = deleteItem;
            deleteItem.Command = DeviceDeleteCommand;
            DeviceContextMenu.Items.Add(deleteItem);
        }

        public void CreateGroupsMenuItems()
        {
            // The submenu is cleared and refilled on each call, so it can follow any group change.
            // Because it reads GroupedDevices.Groups, a Refresh must come first for the entries to
            // match.
            _groupsMenuItems.Items.Clear();
            foreach (CollectionViewGroup item in GroupedDevices.Groups)
            {
                MenuItem? m = new MenuItem();
                // Tag carries the group name that OnAddToGroupCommandExecuted and its CanExecute
                // read. The header shows the same name.
                m.Tag = item.Name;
                m.Header = item.Name;
                m.CommandParameter = m;
                m.Command = AddToGroupCommand;
                _groupsMenuItems.Items.Add(m);
            }
            // A separator and a "New Group" entry close the list. That entry runs
            // GroupCreateCommand, which creates the group with the order after the last one.
            _groupsMenuItems.Items.Add(new Separator());
            MenuItem? newGroupItem = new MenuItem();
            newGroupItem.Header = "New Group";
            newGroupItem.Icon = _view.Resources["PlusIconPathObject"];
            newGroupItem.CommandParameter = newGroupItem;
            newGroupItem.Command = GroupCreateCommand;
            _groupsMenuItems.Items.Add(newGroupItem);
        }

        #endregion
    }
}
