/*
 * Power BI connection settings: an auth token, a tenant type, client and tenant IDs, and a
 * username and password, plus two public string constants for a tenant ID and a client ID.
 * Validate looks only at the auth token, and cloning copies all six properties.
 */
using Google.Apis.Auth.OAuth2;

using Newtonsoft.Json;

using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;
using Obdenix.Designer.Views.ConnectionManager;

using System;
using System.ComponentModel;

namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("Power BI")]
    [DisplayIcon("pb_control_power_bi_tile")]
    [AssociatedDialog(typeof(EditMicrosoftPowerBIConnectionInfo))]
    public class MicrosoftPowerBIConnectionInfo : ConnectionInfo
    {
        public const string MultiTenantTenantID = "YOUR_TENANT_ID";
        public const string MultiTenantClientID = "YOUR_CLIENT_ID";

        private string _authToken;
        private MicrosoftGraphTenant _tenantType;
        private string _clientID;
        private string _tenantID;
        private string _username;
        private string _password;

        public string AuthToken
        {
            get => _authToken;
            set => SetProperty(value, ref _authToken);
        }

        public MicrosoftGraphTenant TenantType
        {
            get => _tenantType;
            set => SetProperty(value, ref _tenantType);
        }

        public string ClientID
        {
            get => _clientID;
            set => SetProperty(value, ref _clientID);
        }

        public string TenantID
        {
            get => _tenantID;
            set => SetProperty(value, ref _tenantID);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(value, ref _username);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(value, ref _password);
        }

        /// <summary>
        /// Unlike MicrosoftGraphConnectionInfo, no field is set here, so every string starts null
        /// and TenantType starts at its enum zero value.
        /// </summary>
        public MicrosoftPowerBIConnectionInfo() : base()
        {
        }

        public void Validate(ValidationResultCollection messages)
        {
            // A null AuthToken, which a fresh instance has, fails this check in the same way as an
            // empty one.
            if (String.IsNullOrEmpty(AuthToken))
                messages.AddError("AuthToken must not be empty.");
        }

        protected override object CloneOverride()
        {
            return new MicrosoftPowerBIConnectionInfo();
        }

        /// <summary>
        /// Username and Password are copied along with the token fields, and
        /// ConnectionInfo.CloneProperties runs after these six assignments.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<MicrosoftPowerBIConnectionInfo>(c =>
            {
                c.AuthToken = AuthToken;
                c.TenantType = TenantType;
                c.ClientID = ClientID;
                c.TenantID = TenantID;
                c.Username = Username;
                c.Password = Password;
            }));
        }
    }
}
