namespace Obdenix.Designer.ConnectionManager
{
    using Json;
    using Newtonsoft.Json;
    using Core;


    /// <summary>
    /// Base for connections that are described by a single connection string, for example
    /// OracleConnectionInfo.
    /// </summary>
    internal abstract class OdbcConnectionInfo : ConnectionInfo
    {
        #region private singnment

        private string _connectionString;

        #endregion

        #region constructor
        /// <summary>
        /// OdbcConnectionInfo constructor
        /// </summary>
        public OdbcConnectionInfo()
        {
            // Assigned through the setter, so ConnectionString is never null from construction on.
            ConnectionString = string.Empty;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the connection string
        /// </summary>
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string ConnectionString
        {
            get { return _connectionString; }
            // Null becomes an empty string. In JSON the value is handled by PasswordJsonConverter,
            // like a password.
            set { SetProperty(value ?? string.Empty, ref _connectionString, nameof(ConnectionString)); }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Validates the specified messages.
        /// </summary>
        /// <param name="messages">The messages.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            // The base runs first, so its messages come before the connection string check.
            base.Validate(messages);

            // A string made only of whitespace counts as missing and produces an error.
            if (string.IsNullOrWhiteSpace(ConnectionString))
                messages.AddError(ResourcesHelper.GetValue("OdbcConnectionInfo_NoConnectionStringSpecified"));
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Overridden. Makes a deep copy of the provided instance using a specified implementation strategy.
        /// </summary>
        /// <param name="clone">An instance to be copied.</param>
        /// <returns>A copy of the object that implements the specified way of cloning, or null if duplicating an object 
        /// using this copy strategy is impossible.</returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<OdbcConnectionInfo>(c =>
                                                             {
                                                                 c.ConnectionString = ConnectionString;
                                                             }));
        }

        #endregion
    }
}
