using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views.Administration.ManageBoxViews;
using System.Windows.Controls;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    /// <summary>
    /// View model for the phone tab. Each setter records its first non-empty value as the baseline,
    /// so the first load defines what "unchanged" means.
    /// </summary>
    internal class VOIPTabViewModel : ViewModelBase
    {

        private string _userName;
        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                // While the baseline is null or empty, any value becomes the new baseline.
                // Clearing a field and then typing a new value therefore resets the baseline
                // instead of registering a change.
                if (this.OldUserName.IsNullOrEmpty()) { this.OldUserName = value; }
                this._userName = value;
                this.RaisePropertyChanged("UserName");
            }
        }

        private string OldUserName
        {
            get; set;
        }

        private string _password;
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                if (OldPassword.IsNullOrEmpty())
                {
                    OldPassword = value;
                }
                this._password = value;
                this.RaisePropertyChanged("Password");
            }
        }

        private string OldPassword
        {
            get; set;
        }

        private string _voipProvider;
        public string VoipProvider
        {
            get
            {
                return this._voipProvider;
            }
            set
            {
                if (OldVoipProvider.IsNullOrEmpty())
                {
                    OldVoipProvider = value;
                }
                this._voipProvider = value;
                this.RaisePropertyChanged("VoipProvider");
            }
        }

        private string OldVoipProvider
        {
            get; set;
        }

        private string _callerName;
        public string CallerName
        {
            get
            {
                return this._callerName;
            }
            set
            {
                if (OldCallerName.IsNullOrEmpty())
                {
                    OldCallerName = value;
                }
                this._callerName = value;
                this.RaisePropertyChanged("CallerName");
            }
        }

        private string OldCallerName
        {
            get; set;
        }

        private string _sTUNServer;
        public string STUNServer
        {
            get
            {
                return this._sTUNServer;
            }
            set
            {
                if (OldSTUNServer.IsNullOrEmpty())
                {
                    OldSTUNServer = value;
                }
                this._sTUNServer = value;
                this.RaisePropertyChanged("STUNServer");
            }
        }

        private string OldSTUNServer
        {
            get; set;
        }

        /// <summary>
        /// Strings are compared ordinally with ==. A field set only to null or empty leaves its
        /// baseline empty and still matches.
        /// </summary>
        internal bool HasChanges()
        {
            bool hasChanges = this.OldCallerName != this.CallerName ||
                              this.OldUserName != this.UserName ||
                              this.OldPassword != this.Password ||
                              this.OldVoipProvider != this.VoipProvider ||
                              this.OldSTUNServer != this.STUNServer;
            return hasChanges;
        }

        /// <summary>
        /// Makes the current values the new baseline, so HasChanges returns false right after
        /// saving.
        /// </summary>
        public void Save()
        {
            this.OldCallerName = this.CallerName;
            this.OldUserName = this.UserName;
            this.OldPassword = this.Password;
            this.OldVoipProvider = this.VoipProvider;
            this.OldSTUNServer = this.STUNServer;
        }

    }
}
