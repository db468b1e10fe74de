/*
 * Carries one user's account data for the users and roles tab. Only IsNew raises PropertyChanged,
 * and only code in the same assembly may set it. MemberwiseClone exposes a public shallow copy, so
 * the copy keeps its own property values when the original's properties are later reassigned.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    public class UserViewModel : NotifyableObject
    {
        public string ID { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string PasswordHash { get; set; }

        public string RoleID { get; set; }

        public string RoleName { get; set; }

        private bool _isNew;

        public bool IsNew
        {
            get => this._isNew;
            internal set
            {
                _isNew = value;
                this.RaisePropertyChanged("IsNew");
            }
        }

        public bool IsWindowsAdminUser { get; set; }

        public UserViewModel MemberwiseClone()
        {
            return (UserViewModel)base.MemberwiseClone();
        }

    }
}
