/*
 * Backs the users and roles tab. It exposes the current role and user collections, snapshots of
 * both as loaded, and two commands. The commands do no work themselves; they raise AddRoleExecuted
 * or AddUserExecuted for a subscriber to handle. HasChanges checks roles first and users second
 * against the snapshots, matching entries by ID rather than by position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views.Administration.ManageBoxViews;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    internal class UsersAndRolesTabViewModel : ViewModelBase
    {

        private readonly UsersAndRolesTabView _view;

        private ObservableCollection<UserViewModel> _users;

        private ObservableCollection<Role> _roles;

        public event EventHandler AddRoleExecuted;

        public event EventHandler AddUserExecuted;

        public ObdenixDevice Device { get; }

        public ObservableCollection<UserViewModel> Users
        {
            get
            {
                return this._users;
            }
            set
            {
                this._users = value;
                this.RaisePropertyChanged("Users");
            }
        }

        public ObservableCollection<Role> Roles
        {
            get
            {
                return this._roles;
            }
            set
            {
                this._roles = value;
                this.RaisePropertyChanged("Roles");
            }
        }

        /// <summary>
        /// A null OldRoles makes HasChanges report no change at all. A null OldUsers skips only the
        /// user comparison.
        /// </summary>
        public List<Role> OldRoles { get; internal set; }

        public List<UserViewModel> OldUsers { get; internal set; }

        public ICommand AddRoleCommand { get; }

        public ICommand AddUserCommand { get; }

        public DataTable RolesDataTable { get; set; }

        public UsersAndRolesTabViewModel(UsersAndRolesTabView view, ObdenixDevice device)
        {
            this._view = view;
            Device = device;

            // The event field is read when the command runs, not when it is created, so handlers
            // subscribed after construction are still called.
            this.AddRoleCommand = new RelayCommand(p => RaiseEventHandler(this.AddRoleExecuted));
            this.AddUserCommand = new RelayCommand(p => RaiseEventHandler(this.AddUserExecuted));
        }

        /// <summary>
        /// Reordering roles or users is never a change, because entries are paired by ID. Only
        /// count differences, IDs missing from the snapshot, or differing fields return true.
        /// </summary>
        internal bool HasChanges()
        {
            // Once OldRoles is set, Roles must not be null, because its Count is read next.
            if (OldRoles == null) { return false; }

            if (this.OldRoles.Count != this.Roles.Count)
            {
                return true;
            }


            foreach (var role in Roles)
            {
                // IDs match ignoring case, so "ABC" pairs with "abc". A current role with no match
                // returns true.
                var old = OldRoles.FirstOrDefault((r) => r.ID.Equals(role.ID, StringComparison.InvariantCultureIgnoreCase));
                if (old == null)
                {
                    return true;

                }
                else if (!CheckRoleEquality(role, old))
                {
                    return true;
                }
            }

            if (OldUsers == null) { return false; }

            // Windows admin users are dropped from the current list only; OldUsers is not
            // filtered. With current users [a Windows admin, alice] and old [alice], both counts
            // are 1, but a snapshot that also holds the admin differs in count.
            var uu = this.Users.Where(u => !u.IsWindowsAdminUser).ToList();


            if (this.OldUsers.Count != uu.Count)
            {
                return true;
            }

            foreach (var user in uu)
            {
                var old = this.OldUsers.FirstOrDefault((r) => r.ID.Equals(user.ID, StringComparison.InvariantCultureIgnoreCase));
                if (old == null)
                {
                    return true;

                }
                else if (!CheckUserEquality(user, old))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false at the first differing field: the name, ignoring case, then each
        /// permission flag in turn. IDs are not compared, because the caller already paired the
        /// roles by ID. Renaming "Admin" to "admin" counts as equal.
        /// </summary>
        private bool CheckRoleEquality(Role role, Role oldRole)
        {
            if (!string.Equals(role.Name, oldRole.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (role.CanManageLogs != oldRole.CanManageLogs)
            {
                return false;
            }
            if (role.CanManageUsers != oldRole.CanManageUsers)
            {
                return false;
            }
            if (role.CanManageVisualizations != oldRole.CanManageVisualizations)
            {
                return false;
            }
            if (role.CanReadData != oldRole.CanReadData)
            {
                return false;
            }
            if (role.CanWriteData != oldRole.CanWriteData)
            {
                return false;
            }
            if (role.CanSetProperties != oldRole.CanSetProperties)
            {
                return false;
            }
            if (role.CanSetResources != oldRole.CanSetResources)
            {
                return false;
            }
            if (role.CanSetResolution != oldRole.CanSetResolution)
            {
                return false;
            }
            if (role.CanTakeScreenshot != oldRole.CanTakeScreenshot)
            {
                return false;
            }
            if (role.CanSetSystemSettings != oldRole.CanSetSystemSettings)
            {
                return false;
            }

            if (role.CanUseCloudCommunication != oldRole.CanUseCloudCommunication)
            {
                return false;
            }




            return true;
        }

        /// <summary>
        /// Only the role assignment is compared, ignoring case. A changed username or password
        /// alone does not make HasChanges return true.
        /// </summary>
        private bool CheckUserEquality(UserViewModel user, UserViewModel oldUser)
        {

            if (!string.Equals(user.RoleID, oldUser.RoleID, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }


            return true;
        }

    }
}
