/*
 * Office 365 connection settings: an auth token, a data source type, a tenant type, and a client
 * ID and tenant ID. Validate checks only the auth token, and the clone copies all five values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ConnectionManager;

using System;
using System.ComponentModel;
using System.Net.Http.Headers;

namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("Office 365")]
    [DisplayIcon("pb_icon_microsoft_365")]
    [AssociatedDialog(typeof(EditMicrosoftGraphConnectionInfo))]
    public class MicrosoftGraphConnectionInfo : ConnectionInfo
    {
        /// <summary>
        /// Only _authToken gets a value in the constructor; the two IDs start null and the two
        /// enums start at their zero value.
        /// </summary>
        private string _authToken;
        private MicrosoftGraphDatasourceType _datasourceType;
        private MicrosoftGraphTenant _tenantType;
        private string _clientID;
        private string _tenantID;

        public string AuthToken
        {
            get => _authToken;
            set => SetProperty(value, ref _authToken);
        }

        public MicrosoftGraphDatasourceType DatasourceType
        {
            get => _datasourceType;
            set => SetProperty(value, ref _datasourceType);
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

        public MicrosoftGraphConnectionInfo() : base()
        {
            AuthToken = string.Empty;
        }

        /// <summary>
        /// Chaining to this() first sets AuthToken to empty, so this overload differs from the
        /// plain one only in DatasourceType.
        /// </summary>
        public MicrosoftGraphConnectionInfo(MicrosoftGraphDatasourceType datasourceType) : this()
        {
            DatasourceType = datasourceType;
        }

        public void Validate(ValidationResultCollection messages)
        {
            // A null or empty token adds the one error; a token made only of spaces passes.
            if (String.IsNullOrEmpty(AuthToken))
                messages.AddError("AuthToken must not be empty.");
        }

        protected override object CloneOverride()
        {
            return new MicrosoftGraphConnectionInfo();
        }

        /// <summary>
        /// All five values are strings or enums, so copying them leaves the clone with no shared
        /// mutable state.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<MicrosoftGraphConnectionInfo>(c =>
            {
                c.AuthToken = AuthToken;
                c.DatasourceType = DatasourceType;
                c.TenantType = TenantType;
                c.ClientID = ClientID;
                c.TenantID = TenantID;
            }));
        }
    }
}
