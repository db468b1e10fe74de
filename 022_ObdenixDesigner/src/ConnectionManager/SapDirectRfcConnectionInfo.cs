namespace Obdenix.Designer.ConnectionManager
{
    using ERPConnect;
    using Json;
    using Newtonsoft.Json;
    using DataModels;
    using System;

    /// <summary>
    /// SAP connection over direct RFC. It connects either to one application server or through a
    /// message server with load balancing.
    /// </summary>
    internal class SapDirectRfcConnectionInfo : SapConnectionInfo
    {
        #region private fields
        private string _userName;
        private string _password;
        private string _appServer;
        private string _systemNumber;
        private string _messageServer;
        private string _logonGroup;
        private string _sid;
        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName
        {
            get => _userName;
            set => SetProperty(value ?? string.Empty, ref _userName, nameof(UserName));
        }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get => _password;
            set => SetProperty(value ?? string.Empty, ref _password, nameof(Password));
        }

        public string AppServer
        {
            get => _appServer;
            set => SetProperty(value ?? string.Empty, ref _appServer, nameof(AppServer));
        }
        public string SystemNumber
        {
            get => _systemNumber;
            set => SetProperty(value ?? string.Empty, ref _systemNumber, nameof(SystemNumber));
        }

        public string MessageServer
        {
            get => _messageServer;
            set => SetProperty(value ?? string.Empty, ref _messageServer, nameof(MessageServer));
        }

        public string LogonGroup
        {
            get => _logonGroup;
            set => SetProperty(value ?? string.Empty, ref _logonGroup, nameof(LogonGroup));
        }

        public string Sid
        {
            get => _sid;
            set => SetProperty(value ?? string.Empty, ref _sid, nameof(Sid));
        }
        #endregion

        #region constructor
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SapDirectRfcConnectionInfo"/> class.
        /// </summary>
        public SapDirectRfcConnectionInfo()
        {
            // Ties this subclass to DirectRfc for CreateFromAccessType and CloneFromAccessType.
            AccessType = SapAccessType.DirectRfc;
            // Every string starts empty, so GenerateSapConnection can call Trim on each one
            // without null checks.
            UserName = string.Empty;
            Password = string.Empty;
            AppServer = string.Empty;
            SystemNumber = string.Empty;
            MessageServer = string.Empty;
            LogonGroup = string.Empty;
            Sid = string.Empty;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Generates a SAP connection instance using the currently specified connection info.
        /// </summary>
        /// <returns>A SAP R3Connection instance.</returns>
        public R3Connection GenerateSapConnection()
        {
            // Builds a new R3Connection on every call. Nothing is cached on this instance.
            var conn = new R3Connection();

            conn.Language = Language.Trim();
            conn.Client = Client.Trim();
            conn.UserName = UserName.Trim();
            // The password is trimmed too, so leading or trailing spaces in it are dropped.
            conn.Password = Password.Trim();
            
            // A MessageServer that is empty or only whitespace selects a direct application
            // server. Otherwise load balancing is used. The fields of the mode not chosen are
            // ignored.
            if (string.IsNullOrWhiteSpace(MessageServer))
            {
                conn.Host = AppServer.Trim();
                // SystemNumber must parse as an integer. "00" gives 0, while an empty string
                // throws FormatException.
                conn.SystemNumber = Convert.ToInt32(SystemNumber.Trim());
            }
            else
            {
                // Host and SystemNumber are not set in this branch.
                conn.UsesLoadBalancing = true;
                conn.MessageServer = MessageServer.Trim();
                conn.LogonGroup = LogonGroup.Trim();
                conn.SID = Sid.Trim();
            }

            return conn;
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Overridden. Makes a deep copy of the instance.
        /// </summary>
        /// <returns>A new instance of the same land as this one.</returns>
        protected override object CloneOverride()
        {
            // Returns a blank instance with AccessType already DirectRfc. The values are copied by
            // CloneProperties.
            return new SapDirectRfcConnectionInfo();
        }

        /// <summary>
        /// Overridden. Makes a deep copy of the provided instance using a specified implementation strategy.
        /// </summary>
        /// <param name="clone">An instance to be copied.</param>
        /// <returns>A copy of the object that implements the specified way of cloning, or null if duplicating an object 
        /// using this copy strategy is impossible.</returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SapDirectRfcConnectionInfo>(c =>
                                                                     {
                                                                         // The base override copies AccessType, Client and
                                                                         // Language.
                                                                         c.UserName = UserName;
                                                                         c.Password = Password;
                                                                         c.AppServer = AppServer;
                                                                         c.SystemNumber = SystemNumber;
                                                                         c.MessageServer = MessageServer;
                                                                         c.LogonGroup = LogonGroup;
                                                                         c.Sid = Sid;
                                                                     }));
        }
        #endregion
    }
}
