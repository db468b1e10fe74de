namespace Obdenix.Designer.ConnectionManager
{
    using Core;
    using DataModels;

    /// <summary>
    /// SAP connection through a gateway URI with web authentication.
    /// </summary>
    internal class SapGatewayConnectionInfo : SapConnectionInfo
    {
        #region private fields
        private WebAuthInfo _authentication;
        private string _uri;
        #endregion

        #region public properties
        public string Uri
        {
            get => _uri;
            // Null becomes empty. Uri starts null until first assigned.
            set => SetProperty(value ?? string.Empty, ref _uri, nameof(Uri));
        }

        public WebAuthInfo Authentication
        {
            get => _authentication;
            // Null is kept as is. The constructor does not create a default instance.
            set => SetProperty(value, ref _authentication, nameof(Authentication));
        }
        #endregion

        #region constructor
        public SapGatewayConnectionInfo()
        {
            // Ties this subclass to Gateway for CreateFromAccessType and CloneFromAccessType.
            AccessType = SapAccessType.Gateway;
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Overridden. Makes a deep copy of the instance.
        /// </summary>
        /// <returns>A new instance of the same land as this one.</returns>
        protected override object CloneOverride()
        {
            // Returns a blank instance. Uri and Authentication are filled by CloneProperties.
            return new SapGatewayConnectionInfo();
        }

        /// <summary>
        /// Overridden. Makes a deep copy of the provided instance using a specified implementation strategy.
        /// </summary>
        /// <param name="clone">An instance to be copied.</param>
        /// <returns>A copy of the object that implements the specified way of cloning, or null if duplicating an object 
        /// using this copy strategy is impossible.</returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SapGatewayConnectionInfo>(c =>
                                                                   {
                                                                       c.Uri = Uri;
                                                                       // Assigned without cloning, so the copy and the
                                                                       // source hold the same WebAuthInfo instance.
                                                                       c.Authentication = Authentication;
                                                                   }));
        }
        #endregion
    }
}
