namespace Obdenix.Designer.ConnectionManager
{
    using Json;
    using Newtonsoft.Json;
    using Views.ConnectionManager;
    using Core;
    using System.ComponentModel;

    /// <summary>
    /// The NetworkShareFileDirect connection info
    /// </summary>
    /// <seealso cref="ConnectionInfo" />
    [AssociatedDialog(typeof(EditNetworkShareFileDirectResourceConnectionInfo)), DisplayNameAttribute("Direct Network Resource"), DisplayIcon("pb_datasource_domain")]
    public class NetworkShareFileDirectResourceConnectionInfo : ConnectionInfo
    {
        #region private fields
        /// <summary>
        /// Both fields stay null until first assigned, because the constructor does not set them.
        /// </summary>
        private string _userName;
        private string _password;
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
            // Null is stored as an empty string, so after any assignment the getter never returns
            // null.
            set => SetProperty(value ?? string.Empty, ref _userName, nameof(UserName));
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get => _password;
            // Same null rule as UserName. The value goes to and from JSON through
            // PasswordJsonConverter.
            set => SetProperty(value ?? string.Empty, ref _password, nameof(Password));
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkShareFileDirectResourceConnectionInfo"/> class.
        /// </summary>
        public NetworkShareFileDirectResourceConnectionInfo()
        {
        }

        /// <summary>
        /// Overridden. Makes a deep copy of the instance.
        /// </summary>
        /// <returns>A new instance of the same land as this one.</returns>
        protected override object CloneOverride()
        {
            // Returns a blank instance. UserName and Password are copied in CloneProperties.
            return new NetworkShareFileDirectResourceConnectionInfo();
        }

        /// <summary>
        /// Overridden. Makes a deep copy of the provided instance using a specified implementation strategy.
        /// </summary>
        /// <param name="clone">An instance to be copied.</param>
        /// <returns>A copy of the object that implements the specified way of cloning, or null if duplicating an object 
        /// using this copy strategy is impossible.</returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<NetworkShareFileDirectResourceConnectionInfo>(c =>
                                                                   {
                                                                       // Credentials are copied as plain string values onto
                                                                       // the clone.
                                                                       c.UserName = UserName;
                                                                       c.Password = Password;
                                                                   }));
        }
    }
}
