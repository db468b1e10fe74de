/*
 * A Power BI connection that stores tenant and client identifiers, a tenant type, an auth token
 * and a username and password. No setter turns null into an empty string and the constructor
 * assigns nothing, so every string reads null until set.
 */
namespace Obdenix.Runtime.ConnectionManager
{
    public class MicrosoftPowerBIConnection : Connection
    {
        /// <summary>
        /// Public const values are compiled into every assembly that references them, so changing
        /// them requires rebuilding that code.
        /// </summary>
        public const string MultiTenantTenantID = "<multi-tenant-tenant-id>";
        public const string MultiTenantClientID = "<multi-tenant-client-id>";
        private string _authToken;
        public string AuthToken
        {
            get
            {
                return _authToken;
            }
            set
            {
                SetProperty(value, ref _authToken, nameof(AuthToken));
            }
        }

        /// <summary>
        /// Uses the same MicrosoftGraphTenant enum as MicrosoftGraphConnection.
        /// </summary>
        private MicrosoftGraphTenant _tenantType;
        public MicrosoftGraphTenant TenantType
        {
            get
            {
                return _tenantType;
            }
            set
            {
                SetProperty(value, ref _tenantType, nameof(TenantType));
            }
        }

        private string _clientID;
        public string ClientID
        {
            get
            {
                return _clientID;
            }
            set
            {
                SetProperty(value, ref _clientID, nameof(ClientID));
            }
        }

        private string _tenantID;
        public string TenantID
        {
            get
            {
                return _tenantID;
            }
            set
            {
                SetProperty(value, ref _tenantID, nameof(TenantID));
            }
        }

        private string _username;
        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                SetProperty(value, ref _username, nameof(Username));
            }
        }

        private string _password;
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                SetProperty(value, ref _password, nameof(Password));
            }
        }

        public MicrosoftPowerBIConnection()
        {
        }
    }
}
