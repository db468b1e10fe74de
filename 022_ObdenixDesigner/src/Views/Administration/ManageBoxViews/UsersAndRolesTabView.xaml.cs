/*
 * Edits a device's user accounts and roles: it loads them for the permissions of the signed-in
 * device user, lets them be changed in two grids, and writes them back to this device or to every
 * device in its group. LoadDataAsync first fetches the current user's role, and that role decides
 * which controls are shown and whether users and roles are fetched at all. Roles are shown as a
 * table with one row per permission and one bool column per role, rebuilt from ViewModel.Roles
 * whenever roles change. Cell edits write back into the Role objects by reflection, and
 * SaveDataAsync validates everything before sending it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageBox;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Data.Common;
using System.Windows.Input;
using Syncfusion.Data.Extensions;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    /// <summary>
    /// Interaction logic for UsersAndRolesTabView.xaml
    /// </summary>
    public partial class UsersAndRolesTabView : BoxSettingsTabView
    {
        #region Properties

        public override bool IsSavableTab => true;

        internal UsersAndRolesTabViewModel ViewModel { get; }

        /// <summary>
        /// Column-count limit for star sizing in ResetColumnsSize; above it the roles grid keeps
        /// natural column widths and scrolls horizontally.
        /// </summary>
        private readonly int _columnsNumberForStretch = 6;

        /// <summary>
        /// Starts at 0 and is set to 1 the first time the roles table is rebuilt while the grid
        /// already has a source; it is never reset afterwards.
        /// </summary>
        private int _columnsIndexOffset = 0;

        /// <summary>
        /// Last horizontal scroll position of the roles grid, recorded by
        /// UserRolesGrid_ScrollChanged and restored after a rebuild that the user's own edit
        /// caused.
        /// </summary>
        private double _horizontalOffset = 0.0;

        private ScrollViewer scrollViewer;

        private CancellationTokenSource _cts;
        
        /// <summary>
        /// Role of the user the device is accessed with; it drives SetUIPermissions, what
        /// LoadDataAsync fetches, and which buttons are shown.
        /// </summary>
        private Role _currentBoxUserRole;

        /// <summary>
        /// Names of roles whose ID is the empty GUID; their columns are made read-only in
        /// UserRolesGrid_AutoGeneratingColumn.
        /// </summary>
        private List<string> _defaultRoleNames;

        /// <summary>
        /// Maps Role property names to display labels. A new dictionary is built on every access,
        /// and both the table rows and the cell-edit handler enumerate it in the same way, so row N
        /// always maps to the Nth key. Each key must name a bool property of Role, because values
        /// are read and written by reflection.
        /// </summary>
        private static Dictionary<string,string> Functions => new Dictionary<string, string>
        {
            { "CanManageUsers", ResourcesHelper.GetValue("_General_ManageUsers")},
            { "CanManageLogs",  ResourcesHelper.GetValue("_General_ManageLogs") },
            { "CanManageVisualizations", ResourcesHelper.GetValue("_General_ManageVisualizations") },
            { "CanReadData", ResourcesHelper.GetValue("_General_ReadData") },
            { "CanWriteData",  ResourcesHelper.GetValue("_General_WriteData")},
            { "CanSetProperties", ResourcesHelper.GetValue("_General_SetProperties") },
            { "CanSetResources", ResourcesHelper.GetValue("_General_SetResources") },
            { "CanTakeScreenshot", ResourcesHelper.GetValue("_General_TakeScreenshot") },
            { "CanSetSystemSettings", ResourcesHelper.GetValue("_General_SystemSettings") },
            { "CanUseCloudCommunication", ResourcesHelper.GetValue("_General_AllowCloudCommunication") }
        };

        /// <summary>
        /// Holds the most recently constructed instance; each constructor call overwrites it.
        /// </summary>
        internal static UsersAndRolesTabView Current { get; set; }

        #endregion

        #region Constructor

        internal UsersAndRolesTabView()
        {
            InitializeComponent();

            Current = this;
            Unloaded += TabView_Unloaded;

            // Device is taken from the base class here, so the view model is bound to the device
            // known at construction time.
            ViewModel = new UsersAndRolesTabViewModel(this, Device);

            DataContext = ViewModel;
            ViewModel.AddRoleExecuted += OnAddRoleExecuted;
            ViewModel.AddUserExecuted += OnAddUserExecuted;

            _currentBoxUserRole = new Role();

            // Until LoadDeviceUserRoleAsync replaces the role, the permissions of a freshly
            // constructed Role decide the visible controls.
            SetUIPermissions();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs the fetch through TaskRunner on the calling thread, then applies visibility in the
        /// Handle callback. Users and roles are only fetched when the current role may manage
        /// users; otherwise the list shows only the signed-in user. A Windows admin login also gets
        /// a local pseudo-user at the top that is never sent to the device.
        /// </summary>
        public override async Task LoadDataAsync()
        {
            (await TaskRunner.RunOnCurrentThreadAsync(ParentWindow, ResourcesHelper.GetValue("_General_FetchingUsersFromBox_"), async cancellationToken =>
            {
                // This must finish first, because every branch below reads _currentBoxUserRole.
                await LoadDeviceUserRoleAsync(cancellationToken);

                if (_currentBoxUserRole.CanManageUsers)
                {
                    ViewModel.Users = new ObservableCollection<UserViewModel>(ConvertUsersToViewModel(
                        await DeviceHelper.GetUsersAsync(Device, cancellationToken).ConfigureAwait(true))); 
                    ViewModel.Roles =
                        new ObservableCollection<Role>(await DeviceHelper.GetRolesAsync(Device, cancellationToken).ConfigureAwait(true));

                    // Rebuilt on every load, so renamed or deleted default roles from an earlier
                    // load do not remain; duplicate names are added once.
                    _defaultRoleNames = new List<string>();
                    ViewModel.Roles.ForEach(r =>
                    {
                        if (r.ID.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase)&&
                            !_defaultRoleNames.Contains(r.Name))
                        {
                           _defaultRoleNames.Add( r.Name);
                        }
                    });
                    try
                    {
                        var defaultUser = ViewModel.Users.FirstOrDefault(u => !string.IsNullOrEmpty(u.ID) &&
                                                                              u.ID.Equals(Guid.Empty.ToString(),
                                                                                  StringComparison.InvariantCultureIgnoreCase));
                        if (defaultUser != null)
                        {
                            // At this point the Windows admin pseudo-user has not been inserted
                            // yet, so the count is usually 0 and the default user moves to the
                            // top. The pseudo-user inserted at index 0 below then pushes it to
                            // index 1, for example: admin, default, alice, bob.
                            var currentIndex = ViewModel.Users.Count(u => u.IsWindowsAdminUser);
                            var defaultUserIndex = ViewModel.Users.IndexOf(defaultUser);
                            ViewModel.Users.Move(defaultUserIndex, currentIndex);
                        }

                        var defaultRole = ViewModel.Roles.FirstOrDefault(r =>r.ID.Equals(Guid.Empty.ToString(),StringComparison.InvariantCultureIgnoreCase));
                        if (defaultRole != null)
                        {
                            var defaultRoleIndex = ViewModel.Roles.IndexOf(defaultRole);
                            // The default role goes first; OnAddUserExecuted gives new users
                            // Roles[0], so they start with this role.
                            ViewModel.Roles.Move(defaultRoleIndex, 0);
                        }
                    } catch (Exception) {}
                    
                    // Baseline snapshots are taken after reordering and before RoleName is filled
                    // in, so the order in the snapshot matches the displayed order.
                    ViewModel.OldRoles = ViewModel.Roles.Select(c => c.MemberwiseClone()).ToList();
                    ViewModel.OldUsers = ViewModel.Users.Select(c => c.MemberwiseClone()).ToList();

                    // RoleName is resolved from the loaded roles by exact ID match; a user whose
                    // RoleID matches no role gets null.
                    foreach(var user in ViewModel.Users)
                        user.RoleName = ViewModel.Roles.FirstOrDefault(a => a.ID == user.RoleID)?.Name;
                }
                else
                {
                    ViewModel.Users = new ObservableCollection<UserViewModel>();
                }

                if (Device.IsWindowsAdminUser.AsBoolean())
                {
                    // Local-only entry with no ID or role; ConvertUsersViewModelToUsers skips it
                    // and the role-assignment check in SaveDataAsync exempts it.
                    var defaultUser = new UserViewModel()
                    {
                        Username = Device.Username,
                        RoleName = "Default Administrator",
                        IsWindowsAdminUser = true
                    };

                    ViewModel.Users.Insert(0, defaultUser);
                }
                else if(!_currentBoxUserRole.CanManageUsers)
                {
                    var currentUser = new UserViewModel()
                    {
                        Username = Device.Username
                    };

                    ViewModel.Users.Add(currentUser);
                }
            }).ConfigureAwait(true)).Handle(() =>
            {
                // Runs after the load, where the roles table and the button visibility
                // can be set.
                if (_currentBoxUserRole.CanManageUsers)
                {
                    RefreshRolesDataTable();

                    if (_currentBoxUserRole.CanSetSystemSettings)
                    {
                        var defaultUser = ViewModel.Users.FirstOrDefault(u => !string.IsNullOrEmpty(u.ID) && u.ID.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase));
                        if (defaultUser == null)
                        {
                            AddDefaultUserButton.Visibility = Visibility.Visible;
                        }
                    }
                }
            });

            // RunOnBox counts as true when it is missing or does not parse. With "False" the
            // button stays hidden; with "True" or an empty string it is shown, but only if the
            // current role is the default role, whose ID is the empty GUID.
            if ((!bool.TryParse(Device.RunOnBox, out var runOnBox) || runOnBox) &&
                !string.IsNullOrEmpty(_currentBoxUserRole.ID) &&
                _currentBoxUserRole.ID.Equals(Guid.Empty.ToString(),
                    StringComparison.InvariantCultureIgnoreCase))
            {
                ChangePbAdminPasswordButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// ConfigureAwait(false) lets the code after the await run off the UI thread, so the
        /// control updates in SetUIPermissions are marshalled back through Dispatcher.Invoke.
        /// </summary>
        private async Task LoadDeviceUserRoleAsync(CancellationToken cancellationToken)
        {
            var role = await DeviceHelper
                .GetDeviceUserRoleAsync(Device, cancellationToken).ConfigureAwait(false);
            
            _currentBoxUserRole = role;
            Dispatcher.Invoke(() =>
            {
                SetUIPermissions();
            });
        }

        public override bool HasChanges()
        {
            return ViewModel.HasChanges();
        }

        public override void OnTabActivated()
        {
            // A new source is created on every activation and cancelled on Unloaded or when the
            // device stops running.
            _cts = new CancellationTokenSource();
           
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the layout keeps the space of the hidden controls. Both
        /// branches set every control, so calling this again after the role changes fully replaces
        /// the earlier state.
        /// </summary>
        private void SetUIPermissions()
        {
            if (!_currentBoxUserRole.CanManageUsers)
            {
                AddUsersButton.Visibility = Visibility.Hidden;
                UsersGrid.Columns[2].IsHidden = true;

                RolesSection.Visibility = Visibility.Hidden;
            }
            else
            {
                AddUsersButton.Visibility = Visibility.Visible;
                UsersGrid.Columns[2].IsHidden = false;

                RolesSection.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Validates in a fixed order and stops at the first failure with a message, returning
        /// false. Only new users are checked for name, uniqueness and password. Then all users must
        /// have a role (the Windows admin entry excepted), and role names must be distinct and
        /// non-empty. Only after that is anything sent to a device.
        /// </summary>
        public override async Task<bool> SaveDataAsync()
        {
            foreach (var user in ViewModel.Users.Where(a => a.IsNew))
            {
                if (StringExtensions.IsNullOrEmpty(user.Username))
                {
                    MessageBoxHelper.ShowError(ParentWindow, ResourcesHelper.GetValue("_General_EnterUsername_"));
                    return false;
                }

                // The count includes the user itself, so a value above 1 means a clash; the
                // comparison ignores case, so "Bob" and "bob" conflict.
                if (ViewModel.Users.Count(u =>
                        string.Equals(u.Username, user.Username, StringComparison.InvariantCultureIgnoreCase)) > 1)
                {
                    MessageBoxHelper.ShowError(ParentWindow,
                        ResourcesHelper.GetValue("_General_AUserWithThisUsernameAlreadyExists_"));
                    return false;
                }

                if (StringExtensions.IsNullOrEmpty(user.Password))
                {
                    MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("_General_EnterPassword_"));
                    return false;
                }

                if (!PasswordHelper.ValidateBoxPassword(user.Password, ParentWindow, false, true))
                {
                    return false;
                }
            }

            if (ViewModel.Users.Any(u => StringExtensions.IsNullOrEmpty(u.RoleID) && !u.IsWindowsAdminUser))
            {
                MessageBoxHelper.ShowError(ParentWindow,
                    ResourcesHelper.GetValue("_General_SomeUsersDon_tHaveARoleAssigned"));
                return false;
            }

            // Duplicates are checked before empty names, so two roles with empty names report the
            // duplicate message first.
            if (ViewModel.Roles.GroupBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
                .Any(g => g.Count() > 1))
            {
                MessageBoxHelper.ShowError(ParentWindow,
                    ResourcesHelper.GetValue("_General_SomeRolesHaveDuplicateNames"));
                return false;
            }

            if (ViewModel.Roles.Any(r => StringExtensions.IsNullOrEmpty(r.Name)))
            {
                MessageBoxHelper.ShowError(ParentWindow,
                    ResourcesHelper.GetValue("_General_SomeRolesDon_tHaveANameDefined"));
                return false;
            }

            // Built once, outside the device loop, so every target device receives the same list,
            // without the Windows admin entry and with passwords as entered.
            var currentUsers = ConvertUsersViewModelToUsers(ViewModel.Users);
            var errors = new List<string>();

            // Sends users and then roles to each target. A failure on one device is recorded and
            // the loop continues with the next one. If any device failed, all messages are thrown
            // together as one exception, so the TaskRunner result is faulted, the error is shown,
            // and SaveDataAsync returns false.
            async Task UpdateDevicesAsync(TaskRunnerProgress progress, CancellationToken ct)
            {
                if (ReplicateCheckBox.IsChecked == true)
                {
                    // Targets are the devices from user data whose Group equals this device's
                    // group, so the list can include this device itself.
                    var devices = ObdenixDeviceCollection
                        .CreateFromUserData()
                        .ToList()
                        .Where(b => b.Group.Equals(ViewModel.Device.Group));

                    var roles = ViewModel.Roles.ToList();

                    foreach (var device in devices)
                    {
                        progress.Report(ResourcesHelper.GetValue("_General_CopyingUsersAndRolesTo_0_", device.Name));

                        try
                        {
                            // Users are sent before roles; if the user update throws, that
                            // device's roles are not sent and its error is recorded instead.
                            await DeviceHelper.UpdateUsersAsync(device, currentUsers, ct).ConfigureAwait(false);
                            await DeviceHelper.UpdateRolesAsync(device, roles, ct).ConfigureAwait(false);

                            // Snapshots are refreshed after each successful device, so they
                            // reflect the last success even if a later device fails.
                            ViewModel.OldRoles = ViewModel.Roles.Select(c => c.MemberwiseClone()).ToList();
                            ViewModel.OldUsers = ViewModel.Users.Where(u=>!u.IsWindowsAdminUser)
                                .Select(c => c.MemberwiseClone()).ToList();
                        }
                        catch (Exception e)
                        {
                            if (e is IoTDeviceUnauthorizedException)
                            {
                                errors.Add(device.Name + ": " + ResourcesHelper.GetValue("General_Unauthorized"));
                            }
                            else
                            {
                                errors.Add(device.Name + ": " + e.Message);
                            }
                        }
                    }
                }
                else
                {
                    progress.Report(ResourcesHelper.GetValue("_General_CopyingUsersAndRolesTo_0_", ViewModel.Device.Name));

                    try
                    {
                        await DeviceHelper.UpdateUsersAsync(ViewModel.Device, currentUsers, ct).ConfigureAwait(false);
                        await DeviceHelper.UpdateRolesAsync(ViewModel.Device, ViewModel.Roles.ToList(), ct).ConfigureAwait(false);

                        ViewModel.OldRoles = ViewModel.Roles.Select(c => c.MemberwiseClone()).ToList();
                        ViewModel.OldUsers = ViewModel.Users.Where(u=>!u.IsWindowsAdminUser)
                            .Select(c => c.MemberwiseClone()).ToList();
                    }
                    catch (Exception e)
                    {
                        if (e is IoTDeviceUnauthorizedException)
                        {
                            errors.Add(ViewModel.Device.Name + ": " + ResourcesHelper.GetValue("General_Unauthorized"));
                        }
                        else
                        {
                            errors.Add(ViewModel.Device.Name + ": " + e.Message);
                        }
                    }
                }


                // Reached in both modes. When there are errors, the IsNew flags below stay set, so
                // the next save checks those users again.
                if (errors.Count > 0)
                {
                    // Each message line is followed by an extra newline, which leaves a blank line
                    // between the devices' errors.
                    var stringBuilder = new StringBuilder(ResourcesHelper.GetValue("_General_CompletedWithErrors_"));
                    foreach (var s in errors)
                    {
                        stringBuilder.AppendLine(s + "\n");
                    }
                    throw new Exception(stringBuilder.ToString());
                }

                foreach (var user in ViewModel.Users)
                {
                    user.IsNew = false;
                }

                // Replaces the collection with a new instance holding the same user objects.
                ViewModel.Users = new ObservableCollection<UserViewModel>(ViewModel.Users);
            }

            var result = await TaskRunner.RunOnCurrentThreadAsync(ParentWindow, ResourcesHelper.GetValue("_General_Saving_"), UpdateDevicesAsync);
            if (result.IsFaulted)
            {
                MessageBoxHelper.ShowError(ParentWindow, result.Error);
                return false;
            }
            return true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copies ID, Username, RoleID and RoleName from each device user; the password is not
        /// carried over.
        /// </summary>
        private List<UserViewModel> ConvertUsersToViewModel(List<User> users)
        {
            var usersVm = new List<UserViewModel>();
            foreach (var user in users)
            {
                var userVm = new UserViewModel()
                {
                    ID = user.ID,
                    Username = user.Username,
                    RoleID = user.RoleID,
                    RoleName = user.RoleName
                };
                usersVm.Add(userVm);
            }
            return usersVm;
        }

        /// <summary>
        /// The reverse mapping for sending: Windows admin entries are dropped, Password is
        /// included, and RoleName is left out because the device gets only RoleID.
        /// </summary>
        private static List<User> ConvertUsersViewModelToUsers(IList<UserViewModel> users)
        {
            var usersVm = new List<User>();
            foreach (var user in users)
            {
                if (user.IsWindowsAdminUser) continue;
                var userVm = new User
                {
                    ID = user.ID,
                    Username = user.Username,
                    Password = user.Password,
                    RoleID = user.RoleID
                };
                usersVm.Add(userVm);
            }

            return usersVm;
        }

        /// <summary>
        /// A stop disables the grid and cancels pending work. A start reloads only when the grid
        /// was disabled, so repeated running notifications do not reload twice.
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
        /// Rebuilds the permissions table: a string "Name" column holding the function labels, then
        /// one bool column per role named after the role. Role names therefore serve as column
        /// names and must be distinct for the columns to be added. Cell values come from the Role
        /// property named by each Functions key.
        /// </summary>
        private void RefreshRolesDataTable()
        {
            var dt = new DataTable();

            var roleColumn = new DataColumn("Name", typeof(string));
            dt.Columns.Add(roleColumn);

            foreach (var role in ViewModel.Roles)
            {
                var userColumn = new DataColumn(role.Name, typeof(bool));
                dt.Columns.Add(userColumn);
            }

            foreach (var function in Functions)
            {
                var row = dt.NewRow();
                row[0] = function.Value;

                foreach (var role in ViewModel.Roles)
                {
                    // The null-forgiving operator assumes every Functions key exists as a property
                    // on Role.
                    row[role.Name] = role.GetType().GetProperty(function.Key)!.GetValue(role);
                }
                dt.Rows.Add(row);
            }

            if (UserRolesGrid.ItemsSource != null && _columnsIndexOffset == 0)
            {
                _columnsIndexOffset = 1;
                UserRolesGrid.Tag = 1;
            }
            // Assigning a new table and then calling Refresh makes the grid regenerate its
            // columns, which fires UserRolesGrid_AutoGeneratingColumn again for every column.
            ViewModel.RolesDataTable = dt;
            Refresh();
        }

        private void Refresh()
        {
            // Clearing ItemsSource first makes sure the grid sees a change even when the same
            // table instance is assigned again, as after a rename.
            this.UserRolesGrid.ItemsSource = null;
            this.UserRolesGrid.ItemsSource = ViewModel.RolesDataTable;
            this.ResetColumnsSize();
        }

        /// <summary>
        /// Used as the validator of the rename dialog. A name that already exists as a grid column
        /// is rejected, including the role's own current name, so a rename must change the name.
        /// </summary>
        private bool ValidateColumnName(string columnName)
        {
            if (columnName.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.Show(this.ParentWindow, ResourcesHelper.GetValue("_General_PleaseProvideARoleName_"));
                return false;
            }

            if (this.UserRolesGrid.Columns[columnName] != null)
            {
                MessageBoxHelper.Show(this.ParentWindow,
                    ResourcesHelper.GetValue("_General_ThisRoleNameIsAlreadyInUse") + columnName,
                    ResourcesHelper.GetValue("_General_InvalidName_"));
                return false;
            }

            if (!ValidateColumnNameCharacters(columnName))
            {
                return false;
            }

            return true;
        }

        private bool ValidateColumnNameCharacters(string columnName)
        {
            if (!DataSourceHelper.IsValidColumnName(columnName))
            {
                // Builds the list of forbidden characters shown to the user by joining each
                // character of the literal with " , ".
                var forbidden = string.Join(" , ", "./\\[]%- '".ToArray());
                MessageBoxHelper.Show(this.ParentWindow,
                    ResourcesHelper.GetValue("_General_PleaseAvoidSpecialCharacters_0_"), forbidden);

                return false;
            }

            return true;
        }

        /// <summary>
        /// The clicked header button's DataContext identifies the column. Renaming changes both the
        /// DataColumn and the matching Role, compared without case, then redraws without rebuilding
        /// the table; Caption follows ColumnName because no separate caption is set.
        /// </summary>
        private void RenameColumnButtonClick(object sender, RoutedEventArgs e)
        {
            this.ParentWindow.TryRun(() =>
            {
                var column = ViewModel.RolesDataTable.Columns.Cast<DataColumn>()
                    .FirstOrDefault(x => x.Caption == (sender as Button).DataContext);

                if (column == null)
                {
                    return;
                }

                var dialog = new GeneralTextInputDialog(
                    ResourcesHelper.GetValue("_General_RenameRoleDialog"),
                    column.ColumnName,
                    ResourcesHelper.GetValue("_General_RoleName"),
                    ValidateColumnName, false) { Owner = ParentWindow };

                if (dialog.ShowDialog() == true)
                {
                    var roleToChange = ViewModel.Roles.FirstOrDefault(p => p.Name.Equals(column.Caption, StringComparison.OrdinalIgnoreCase));
                    column.ColumnName = dialog.NewValue;
                    roleToChange.Name = dialog.NewValue;
                    Refresh();
                }
            });
        }

        /// <summary>
        /// Confirmation comes first; after it, default roles (empty GUID ID) and roles still
        /// assigned to any user are refused. Only an unused custom role is removed, and the table
        /// is then rebuilt from the remaining roles.
        /// </summary>
        private void RemoveColumnButtonClick(object sender, RoutedEventArgs e)
        {
            if (!MessageBoxHelper.Confirm(ParentWindow,
                ResourcesHelper.GetValue("_General_AreYouSureYouWantToDeleteThisRole_"), MessageBoxButton.YesNo))
            {
                return;
            }

            var column = ViewModel.RolesDataTable.Columns.Cast<DataColumn>()
                .FirstOrDefault(x => x.Caption == (sender as Button).DataContext);

            if (column == null)
            {
                return;
            }

            var selectedRole = ViewModel.Roles.FirstOrDefault(p => p.Name.Equals(column.Caption, StringComparison.OrdinalIgnoreCase));

            if (selectedRole.ID.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                MessageBoxHelper.ShowWarning(ParentWindow,
                    ResourcesHelper.GetValue("UsersAndRolesTabView_DefaultRoleCannotBeDeleted"));
                return;
            }

            if (ViewModel.Users.Any(u =>
                    string.Equals(u.RoleID, selectedRole.ID, StringComparison.InvariantCultureIgnoreCase)))
            {
                MessageBoxHelper.ShowError(ParentWindow,
                    ResourcesHelper.GetValue(
                        "_General_Can_tDeleteThisRole_ItIsStillAssignedToSomeUsers_"));
                return;
            }

            ViewModel.Roles.Remove(selectedRole);
            RefreshRolesDataTable();
        }

        /// <summary>
        /// After confirmation and a password dialog, asks the device to create the default account
        /// and role. An error is shown when Handle() returns true while the call reported false.
        /// LoadDataAsync runs afterwards in every case, even when the user declines or cancels.
        /// </summary>
        private async void OnAddDefaultUserButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                if (MessageBoxHelper.Confirm(ParentWindow,
                        ResourcesHelper.GetValue(
                            "UsersAndRolesTabView_AreYouSureToContinueAddingTheDefaultUserCannotBeUndone")))
                {
                    var passwordDialog = new SelectNewPasswordDialog()
                        { Owner = ParentWindow };
                    var dialogResult = passwordDialog.ShowDialog();
                    if (!(dialogResult.HasValue && dialogResult.GetValueOrDefault())) return;
                    var userAdded = false;
                    if ((await TaskRunner.RunAsync(ParentWindow,
                            ResourcesHelper.GetValue("UsersAndRolesTabView_AdjustUsers"),
                            async cancellationToken =>
                            {
                                var result = await DeviceHelper.AddDefaultObdenixAdminAccountAndRoleAsync(
                                    Device, passwordDialog.Password, cancellationToken).ConfigureAwait(false);
                                userAdded = result;
                            })).Handle() && !userAdded)
                    {
                        MessageBoxHelper.ShowError(ParentWindow,
                            ResourcesHelper.GetValue("UsersAndRolesTabView_TheDefaultUserCouldNotBeAdded"));
                    }
                }

                await LoadDataAsync().ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Example: with _columnsNumberForStretch 6 and the multiplier 1, the Name column plus 5
        /// roles gives 6 columns and star sizing; with 6 roles it gives 7 columns, so sizing is off
        /// and the grid scrolls horizontally.
        /// </summary>
        private void ResetColumnsSize()
        {
            var rowHeaderWidthColumns = 1;
            this.UserRolesGrid.ColumnSizer =
                (UserRolesGrid.Columns.Count <= (this._columnsNumberForStretch * rowHeaderWidthColumns))
                    ? GridLengthUnitType.Star
                    : GridLengthUnitType.None;

            // Column sizes are only recomputed while the grid is visible; UserRolesGrid_Loaded
            // calls this again once it is shown.
            if (this.UserRolesGrid.IsVisible == true)
                this.UserRolesGrid.GridColumnSizer.Refresh();
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found, the
        /// start element included, or null if there is none.
        /// </summary>
        private ScrollViewer FindScrollViewer(DependencyObject d)
        {
            if (d is ScrollViewer)
            {
                return d as ScrollViewer;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var o = FindScrollViewer(VisualTreeHelper.GetChild(d, i));
                if (o is ScrollViewer)
                {
                    return o;
                }
            }

            return null;
        }

        #endregion

        #region Event handlers

        private void TabView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ParentWindow.TryRun(() =>
            {
                this._cts?.Cancel();
            });
        }

        /// <summary>
        /// Sends each wheel event to DialogScrollViewer as one line up or down, whatever the size
        /// of Delta, and marks the event handled so the inner grids do not scroll themselves.
        /// </summary>
        private void Grid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.ParentWindow.TryRun(() =>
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
            });
        }

        /// <summary>
        /// Maps the edited cell back to a Role property: the row index selects the Functions key,
        /// and the grid column header selects the role. Write permission implies read: setting
        /// CanWriteData sets CanReadData, and clearing CanReadData clears CanWriteData. Those cases
        /// rebuild the table so the coupled box updates, then restore the scroll position that the
        /// rebuild lost.
        /// </summary>
        private void UserRolesGrid_CurrentCellValueChanged(object sender, CurrentCellValueChangedEventArgs e)
        {
            this.ParentWindow.TryRun(() =>
            {
                if (e.Column == null)
                {
                    return;
                }

                var rowIndex = GridIndexResolver.ResolveToRecordIndex(this.UserRolesGrid, e.RowColumnIndex.RowIndex);
                var columnIndex = GridIndexResolver.ResolveToGridVisibleColumnIndex(this.UserRolesGrid, e.RowColumnIndex.ColumnIndex);

                var functionName = Functions.Keys.ElementAt(rowIndex);

                if (!(this.UserRolesGrid.View.Records[rowIndex].Data is DataRowView rowView))
                {
                    return;
                }

                // Reads the cell at the grid's visible column index, which relies on grid columns
                // keeping the DataTable column order, with Name at 0.
                var value = (bool)rowView.Row[columnIndex];
                var roleName = e.Column.HeaderText;

                var roleToChange = ViewModel.Roles.FirstOrDefault(p => p.Name.Equals(roleName, StringComparison.OrdinalIgnoreCase));
                if (roleToChange == null)
                {
                    return;
                }

                var propInfo = roleToChange.GetType().GetProperty(functionName);
                propInfo?.SetValue(roleToChange, value);

                if (value && functionName == "CanWriteData")
                {
                    roleToChange.CanReadData = true;
                    this.RefreshRolesDataTable();

                    scrollViewer?.ScrollToHorizontalOffset(this._horizontalOffset);
                }

                if (!value && functionName == "CanReadData")
                {
                    roleToChange.CanWriteData = false;
                    this.RefreshRolesDataTable();

                    scrollViewer?.ScrollToHorizontalOffset(this._horizontalOffset);
                }

            });
        }

        /// <summary>
        /// Runs for each column generated by Refresh. Default-role columns become read-only with
        /// their own header template, other bool columns become two-state checkboxes, and the
        /// remaining column, the Name labels, is read-only.
        /// </summary>
        private void UserRolesGrid_AutoGeneratingColumn(object sender, AutoGeneratingColumnArgs e)
        {
            this.ParentWindow.TryRun(() =>
            {
                e.Column.HeaderText = this.ViewModel.RolesDataTable.Columns[e.Column.HeaderText].Caption;

                if (_defaultRoleNames.Contains(e.Column.HeaderText))
                {
                    e.Column.AllowEditing = false;
                    e.Column.IsReadOnly = true;
                    e.Column.HeaderTemplate = Resources["SfDataGridReadonlyHeaderTemplate"] as DataTemplate;
                }
                else if (e.Column is GridCheckBoxColumn checkBock)
                {
                    checkBock.AllowEditing = true;
                    checkBock.IsReadOnly = false;
                    checkBock.IsThreeState = false;
                }
                else
                {
                    e.Column.AllowEditing = false;
                    e.Column.IsReadOnly = true;
                }
            });
        }

        /// <summary>
        /// Hooks ScrollChanged once the grid's template exists, so _horizontalOffset tracks the
        /// user's scrolling.
        /// </summary>
        private void UserRolesGrid_Loaded(object sender, RoutedEventArgs e)
        {
            this.ParentWindow.TryRun(() =>
            {
                this.ResetColumnsSize();
                scrollViewer = FindScrollViewer(this.UserRolesGrid);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollChanged += UserRolesGrid_ScrollChanged;
                }
            });
        }

        private void UserRolesGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.ParentWindow.TryRun(() =>
            {
                var scrollView = (ScrollViewer)sender;
                _horizontalOffset = scrollView.HorizontalOffset;
            });
        }

        /// <summary>
        /// A row's Tag holds its user; with no user, the dialog edits the device login instead.
        /// After OK, the user is removed and reinserted at the same index so the collection raises
        /// change notifications and the row redraws; for the device case IndexOf returns -1 and the
        /// list is untouched.
        /// </summary>
        private void OnUserPasswordChangeButtonClick(object sender, MouseButtonEventArgs e)
        {
            var user = (sender as FrameworkElement).Tag as UserViewModel;

            this.ParentWindow.TryRun(() =>
            {
                SetDevicePasswordDialog pwdDialog;
                if (user != null)
                {
                    pwdDialog = new SetDevicePasswordDialog(user, ViewModel.Users) { Owner = ParentWindow };
                }
                else
                {
                    pwdDialog = new SetDevicePasswordDialog(Device,true) { Owner = ParentWindow };
                }
                pwdDialog.ShowDialog();

                if (pwdDialog.DialogResult.GetValueOrDefault())
                {
                    var listIndex = ViewModel.Users.IndexOf(user);
                    if (listIndex >= 0)
                    {
                        ViewModel.Users.RemoveAt(listIndex);
                        ViewModel.Users.Insert(listIndex, user);
                    }
                }
            });
        }

        /// <summary>
        /// The user comes from the clicked element's DataContext; the default user (empty GUID ID)
        /// is protected, and other users are removed only locally until SaveDataAsync runs.
        /// </summary>
        private void OnDeleteUserButtonClick(object sender, MouseButtonEventArgs e)
        {
            this.ParentWindow.TryRun(() =>
            {
                var user = (e.OriginalSource as FrameworkElement).DataContext as UserViewModel;

                if (string.Equals(user.ID, Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    MessageBoxHelper.ShowWarning(ParentWindow,
                        ResourcesHelper.GetValue("UsersAndRolesTabView_TheDefaultUserCannotBeDeleted"));
                    return;
                }

                ViewModel.Users.Remove(user);
            });
        }

        /// <summary>
        /// The dialog gets the current list to check names against; the new user is then given
        /// Roles[0], which after a load is the default role when one exists.
        /// </summary>
        private void OnAddUserExecuted(object sender, EventArgs e)
        {
            this.ParentWindow.TryRun(() =>
            {
                var dlgEnterData = new AddUserDialog(ViewModel.Users) { Owner = ParentWindow };
                if (dlgEnterData.ShowDialog() == true)
                {
                    dlgEnterData.User.RoleID = ViewModel.Roles[0].ID;
                    ViewModel.Users.Add(dlgEnterData.User);
                }
            });
        }

        /// <summary>
        /// Adds a role with a name made unique against existing roles, from "New Role", then
        /// scrolls toward the new last column. For example, with three roles after the add, it
        /// scrolls to column index 4.
        /// </summary>
        private void OnAddRoleExecuted(object sender, EventArgs e)
        {
            this.ParentWindow.TryRun(() =>
            {
                var newName = NameHelper.CreateUniqueName("New Role", ViewModel.Roles.Select(p => p.Name).ToArray());
                ViewModel.Roles.Add(new Role(newName));

                RefreshRolesDataTable();
                this.UserRolesGrid.ScrollInView(new RowColumnIndex(0, ViewModel.Roles.Count+1));
            });
        }

        /// <summary>
        /// Removes whichever user is selected in UsersGrid.
        /// </summary>
        private void OnDeleteUserExecuted(object sender, EventArgs e)
        {
            var user = (UserViewModel)UsersGrid.SelectedItem;
            ViewModel.Users.Remove(user);
        }

        /// <summary>
        /// Uses a clone marked as a Windows admin with blank credentials, so the password dialog
        /// opens in that mode without changing ViewModel.Device.
        /// </summary>
        private  async void OnChangePbAdminPasswordButtonClick(object sender, RoutedEventArgs args)
        {
            await this.TryRunAsync(async () =>
            {
                var clonedDevice = ViewModel.Device.Clone() as ObdenixDevice;
                clonedDevice.IsWindowsAdminUser = true.ToString();
                clonedDevice.Username = string.Empty;
                clonedDevice.Password = string.Empty;

                var dialog = new SetDevicePasswordDialog(clonedDevice, true)
                    { Owner = this.ParentWindow };
                dialog.ShowDialog();
            });
        }

        #endregion
    }
}
