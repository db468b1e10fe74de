using System;
using System.Net.Http;
using Obdenix.Runtime.Json;
using Newtonsoft.Json;
using Common = Obdenix.Common;

namespace Obdenix.Runtime.ConnectionManager
{
    /// <summary>
    /// Connection type for web Services calls with Sap
    /// </summary>
    public class SapGatewayConnection : SapConnection
    {
        /// <summary>
        /// Neither Authentication nor PreparedUri is set by the constructor or coerced from null,
        /// so both can be null.
        /// </summary>
        private WebAuth _authentication;

        /// <summary> Address for the SAP gateway </summary>
        public string Uri
        {
            get { return _uri; }
            // Null is stored as an empty string.
            set { SetProperty(value ?? string.Empty, ref _uri, nameof(Uri)); }
        }
        private string _uri;

        /// <summary> Prepared uri for evaluation</summary>
        public PreparedText PreparedUri
        {
            get { return _preparedUri; }
            set { SetProperty(value, ref _preparedUri, nameof(PreparedUri)); }
        }
        private PreparedText _preparedUri;

        /// <summary> Authentication options for web service connection </summary>
        public WebAuth Authentication
        {
            get { return _authentication; }
            set { SetProperty(value, ref _authentication, nameof(Authentication)); }
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public SapGatewayConnection()
        {
            // Runs after the base constructor has emptied AccessType; "Gateway" marks this
            // subtype.
            AccessType = "Gateway";
        }
    }
}
