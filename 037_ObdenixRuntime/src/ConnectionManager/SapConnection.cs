namespace Obdenix.Runtime.ConnectionManager
{
    /// <summary>
    /// Base class for SAP connections including the SAP raw connections, the web services connections and the ERP Connect connections.
    /// </summary>
    public abstract class SapConnection : Connection
    {
        /// <summary>
        /// Unlike the other properties, this one is not coerced from null. The constructor sets it
        /// to empty, and each subclass constructor then replaces it with its own value.
        /// </summary>
        private string _accessType;

        /// <summary> Access type of SAP connection. </summary>
        public string AccessType
        {
            get { return _accessType; }
            set { SetProperty(value, ref _accessType, nameof(AccessType)); }
        }

        /// <summary> Client to be used with the connection. </summary>
        public string Client
        {
            get { return _client; }
            // A null assignment is stored as empty, so Client never reads back as null.
            set { SetProperty(value ?? string.Empty, ref _client, nameof(Client)); }
        }
        private string _client;

        /// <summary>
        /// The language that should be used for the SAP JCO connection in the form defined in ISO 639
        /// </summary>
        /// <see cref="https://en.wikipedia.org/wiki/List_of_ISO_639-1_codes"/>
        public string Language
        {
            get { return _language; }
            set { SetProperty(value ?? string.Empty, ref _language, nameof(Language)); }
        }
        private string _language;

        /// <summary>
        /// Ctor defining profed values
        /// </summary>
        public SapConnection()
        {
            AccessType = string.Empty;
            Client = string.Empty;
            Language = string.Empty;
        }
    }
}
