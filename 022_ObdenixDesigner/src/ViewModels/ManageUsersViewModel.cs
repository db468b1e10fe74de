using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Obdenix.Designer.Core;
using DataModel = Obdenix.Designer.DataModels;

namespace Obdenix.Designer.ViewModels
{
    /// <summary>
    /// Raises events for each user and role action; the dialog handles the actual work.
    /// </summary>
    class ManageUsersViewModel : ViewModelBase
    {
        public event EventHandler AddUserExecuted;
        public event EventHandler EditUserExecuted;
        public event EventHandler DeleteUserExecuted;
        public event EventHandler AddRoleExecuted;
        public event EventHandler SaveExecuted;

        /// <summary>
        /// The device whose users and roles are being managed.
        /// </summary>
        public ObdenixDevice Device { get; }             // Device configured for

        //The collection of user
        public ObservableCollection<DataModel.User> Users { get; set; }

        //The collection of role
        public ObservableCollection<DataModel.Role> Roles { get; set; }

        /// <summary>
        /// Not set by the constructor; it stays null until assigned from outside.
        /// </summary>
        public System.Data.DataTable RolesDataTable { get; set; }

        // The command to add user
        public ICommand AddUserCommand { get; }

        // The command to edit user
        public ICommand EditUserCommand { get; }

        // The command to delete user
        public ICommand DeleteUserCommand { get; }

        //The command to add role
        public ICommand AddRoleCommand { get; }

        //The command to save
        public ICommand SaveCommand { get; }

        //The Constructor
        public ManageUsersViewModel(ObdenixDevice device, IList<DataModel.User> users, IList<DataModel.Role> roles)
        {
            Device = device;
            // Copies the passed lists, so later adds and removes here do not change the caller's
            // lists.
            Users = new ObservableCollection<DataModel.User>(users);
            Roles = new ObservableCollection<DataModel.Role>(roles);

            // The event handler function for add user command
            this.AddUserCommand = new RelayCommand((p) =>
            {
                RaiseEventHandler(AddUserExecuted);
            });

            // The event handler function for edit user command
            this.EditUserCommand = new RelayCommand((p) =>
            {
                // The can-execute check is read from UserManagerDialog.Current when the
                // constructor runs, so that dialog must already exist.
                RaiseEventHandler(EditUserExecuted);
            }, UserManagerDialog.Current.CanEditUser);

            // The event handler function for delete user command
            this.DeleteUserCommand = new RelayCommand((p) =>
            {
                // Uses the same availability rule as editing.
                RaiseEventHandler(DeleteUserExecuted);
            }, UserManagerDialog.Current.CanEditUser);

            // The event handler function for add role command
            this.AddRoleCommand = new RelayCommand((p) =>
            {
                RaiseEventHandler(AddRoleExecuted);
            });

            // The event handler function for save command
            this.SaveCommand = new RelayCommand((p) =>
            {
                RaiseEventHandler(SaveExecuted);
            });
        }
    }
}
