/*
 * Keeps the phone settings for the VOIP tab, with a baseline for each value, and reports whether
 * any value has moved away from its baseline. Every setter raises PropertyChanged after the
 * baseline check. HasChanges compares all five value and baseline pairs. Save copies the current
 * values into the baselines, so HasChanges reports false again until the next edit.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views.Administration.ManageBoxViews;
using System.Windows.Controls;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    /// <summary>
    /// View model for the phone tab. Each setter records its first value, even an empty one, as the
    /// baseline, so the first load defines what "unchanged" means.
    /// </summary>
    internal class VOIPTabViewModel : ViewModelBase
    {

        private string _userName;
        /// <summary>
        /// Set by the first assignment to UserName and never cleared. Later assignments do not move
        /// the baseline; only Save does.
        /// </summary>
        private bool _userNameLoaded;
        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                // Only the first value becomes the baseline, so a value typed after an empty one
                // was loaded registers as a change.
                if (!this._userNameLoaded) { this.OldUserName = value; this._userNameLoaded = true; }
                this._userName = value;
                this.RaisePropertyChanged("UserName");
            }
        }

        /// <summary>
        /// The baselines are private. They are written only by each setter's first call and by
        /// Save.
        /// </summary>
        private string OldUserName
        {
            get; set;
        }

        private string _password;
        private bool _passwordLoaded;
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                // Example: loading "" and then typing "secret" leaves OldPassword as "" and makes
                // HasChanges true. After Save, both hold "secret".
                if (!_passwordLoaded)
                {
                    OldPassword = value;
                    _passwordLoaded = true;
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
        private bool _voipProviderLoaded;
        public string VoipProvider
        {
            get
            {
                return this._voipProvider;
            }
            set
            {
                // Same first-assignment rule as UserName; the three setters below follow it too.
                if (!_voipProviderLoaded)
                {
                    OldVoipProvider = value;
                    _voipProviderLoaded = true;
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
        private bool _callerNameLoaded;
        public string CallerName
        {
            get
            {
                return this._callerName;
            }
            set
            {
                if (!_callerNameLoaded)
                {
                    OldCallerName = value;
                    _callerNameLoaded = true;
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
        private bool _sTUNServerLoaded;
        public string STUNServer
        {
            get
            {
                return this._sTUNServer;
            }
            set
            {
                if (!_sTUNServerLoaded)
                {
                    OldSTUNServer = value;
                    _sTUNServerLoaded = true;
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
        /// String != compares by value and case-sensitively. A property never assigned keeps null
        /// on both sides, so it never counts as a change. Assigning null first and "" afterwards
        /// does count.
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
        /// Save leaves the loaded flags set. Later setter calls therefore keep comparing against
        /// these copied values instead of taking a new baseline.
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
