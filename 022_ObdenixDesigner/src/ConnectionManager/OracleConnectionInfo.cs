namespace Obdenix.Designer.ConnectionManager
{
    using Views.ConnectionManager;
    using Core;
    using System.ComponentModel;


    /// <summary>
    /// ODBC-based Oracle connection that adds the IsCustomConnection flag to the inherited
    /// connection string.
    /// </summary>
    [AssociatedDialog(typeof(EditOracleConnectionInfo)), DisplayNameAttribute("Oracle Server"), DisplayIcon("pb_datasource_oracle_server")]
    internal class OracleConnectionInfo : OdbcConnectionInfo
    {
        #region private fields

        private bool _isCustomConnection;
        #endregion
        #region constructor
        /// <summary>
        /// OracleConnectionInfo Constructor
        /// </summary>
        public OracleConnectionInfo()
        {
            // Set explicitly, so new instances always start as non-custom.
            IsCustomConnection = false;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets a value indicating whether the connection is a Obdenix custom connection (e.g. prerequisite library is Obdenix.Oracle.DataProvider.dll).
        /// </summary>
        public bool IsCustomConnection
        {
            get { return _isCustomConnection; }
            // Plain flag. It is copied by CloneProperties and checked nowhere in this class.
            set { SetProperty(value, ref _isCustomConnection, nameof(IsCustomConnection)); }
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Overridden. Makes a deep copy of the instance.
        /// </summary>
        /// <returns>A new instance of the same land as this one.</returns>
        protected override object CloneOverride()
        {
            // Returns a blank instance. ConnectionString and IsCustomConnection are copied by the
            // CloneProperties chain.
            return new OracleConnectionInfo();
        }

        /// <summary>
        /// Overridden. Makes a deep copy of the provided instance using a specified implementation strategy.
        /// </summary>
        /// <param name="clone">An instance to be copied.</param>
        /// <returns>A copy of the object that implements the specified way of cloning, or null if duplicating an object 
        /// using this copy strategy is impossible.</returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<OracleConnectionInfo>(c =>
                                                               {
                                                                   // Only the flag is copied here. ConnectionString is
                                                                   // copied by the OdbcConnectionInfo override.
                                                                   c.IsCustomConnection = IsCustomConnection;
                                                               }));
        }
        #endregion
    }
}
