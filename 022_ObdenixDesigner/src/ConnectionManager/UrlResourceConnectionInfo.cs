namespace Obdenix.Designer.ConnectionManager
{
    using Views.ConnectionManager;
    using Core;
    using DataModels;
    using System.ComponentModel;

    /// <summary>
    /// Connection to a web resource, given by Host and optional web authentication.
    /// </summary>
    [AssociatedDialog(typeof(EditUrlResourceConnectionInfo)), DisplayNameAttribute("Url Resource"), DisplayIcon("pb_datasource_url")]
    internal class UrlResourceConnectionInfo : ConnectionInfo
    {
        #region private fields
        private WebAuthInfo _authentication;
        private string _host;

        #endregion

        #region public properties
        public WebAuthInfo Authentication
        {
            // Both fields start null, because the constructor sets nothing.
            get { return _authentication; }
            set { SetProperty(value, ref _authentication, nameof(Authentication)); }
        }

        public string Host
        {
            get { return _host; }
            // Unlike most setters here, null is not replaced with an empty string.
            set { SetProperty(value, ref _host, nameof(Host)); }
        }

        #endregion

        #region constructor
        /// <summary>
        /// UrlResourceConnectionInfo constructor
        /// </summary>
        public UrlResourceConnectionInfo()
        {
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Overridden. Makes a deep copy of the instance.
        /// </summary>
        /// <returns>A new instance of the same land as this one.</returns>
        protected override object CloneOverride()
        {
            // Returns a blank instance. The values are copied by CloneProperties.
            return new UrlResourceConnectionInfo();
        }

        /// <summary>
        /// Overridden. Makes a deep copy of the provided instance using a specified implementation strategy.
        /// </summary>
        /// <param name="clone">An instance to be copied.</param>
        /// <returns>A copy of the object that implements the specified way of cloning, or null if duplicating an object 
        /// using this copy strategy is impossible.</returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<UrlResourceConnectionInfo>(c =>
                                                               {
                                                                   // Cloned, so the copy holds its own WebAuthInfo.
                                                                   // Null stays null.
                                                                   c.Authentication = (WebAuthInfo)Authentication?.Clone();
                                                                   c.Host = Host;
                                                               }));
        }
        #endregion
    }
}
