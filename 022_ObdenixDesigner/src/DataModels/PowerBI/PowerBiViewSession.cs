/*
 * Talks to the Microsoft login token endpoint and the Power BI REST API through one shared
 * instance. ObtainRefreshTokenAsync trades the connection's username and password for a refresh
 * token. Every other call reads a refresh token from the connection's AuthToken, trades it for an
 * access token, and then lists dashboards, reports or groups, either for the signed-in user or
 * under a group ID. Multitenant connections use fixed tenant and client values; others use the
 * connection's own TenantID and ClientID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.RestClient;
using Obdenix.Designer.RestClient.Models;

namespace Obdenix.Designer.DataModels.PowerBI
{
    public class PowerBiViewSession
    {
        /// <summary>
        /// Sent as the resource parameter, naming the API the tokens are issued for.
        /// </summary>
        private const string PowerBiApiUrl = "https://analysis.windows.net/powerbi/api";
        private static PowerBiViewSession? _instance;

        private PowerBiViewSession()
        {
            // singleton 
        }

        /// <summary>
        /// Created on first read and reused afterwards; the object holds no state, so each call
        /// depends only on its arguments.
        /// </summary>
        public static PowerBiViewSession Instance => _instance ?? (_instance = new PowerBiViewSession());

        /// <summary>
        /// Uses the OAuth2 password grant, so Username and Password must be set on the connection.
        /// </summary>
        public async Task<string> ObtainRefreshTokenAsync(MicrosoftPowerBIConnectionInfo microsoftPowerBIConnectionInfo)
        {
            var tenantId = microsoftPowerBIConnectionInfo.TenantType == Obdenix.Designer.Helpers.MicrosoftGraphTenant.Multitenant ? "<TENANT_ID>" : microsoftPowerBIConnectionInfo.TenantID;
            var clientId = microsoftPowerBIConnectionInfo.TenantType == Obdenix.Designer.Helpers.MicrosoftGraphTenant.Multitenant ? "<CLIENT_ID>" : microsoftPowerBIConnectionInfo.ClientID;

            var restClient = new RestClient.RestClient("https://login.windows.net");
            var parameterList = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("scope", "openid"),
                new KeyValuePair<string, string>("resource", PowerBiApiUrl),
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("username", microsoftPowerBIConnectionInfo.Username!),
                new KeyValuePair<string, string>("password", microsoftPowerBIConnectionInfo.Password!)
            };

            // The token path is the tenant followed by /oauth2/token, relative to the login host.
            var ret = await restClient.PostAsync<RestPowerBiResponse>(tenantId + "/oauth2/token", parameterList);

            // A non-blank Error field becomes a RestClientException whose message is the error and
            // its description on two lines.
            if (!ret.Error.IsNullOrWhiteSpace())
            {
                throw new RestClientException(ret.Error + "\n" + ret.ErrorDescription);
            }

            return ret.RefreshToken!;
        }

        /// <summary>
        /// Sends the same request as ObtainRefreshTokenAsync but with the refresh_token grant,
        /// passing AuthToken as the refresh token and returning the access token.
        /// </summary>
        public async Task<string> ObtainAccessTokenFromRefreshTokenAsync(MicrosoftPowerBIConnectionInfo microsoftPowerBIConnectionInfo)
        {
            var tenantId = microsoftPowerBIConnectionInfo.TenantType == Obdenix.Designer.Helpers.MicrosoftGraphTenant.Multitenant ? "<TENANT_ID>" : microsoftPowerBIConnectionInfo.TenantID;
            var clientId = microsoftPowerBIConnectionInfo.TenantType == Obdenix.Designer.Helpers.MicrosoftGraphTenant.Multitenant ? "<CLIENT_ID>" : microsoftPowerBIConnectionInfo.ClientID;

            var restClient = new RestClient.RestClient("https://login.windows.net");
            var parameterList = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("scope", "openid"),
                new KeyValuePair<string, string>("resource", PowerBiApiUrl),
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("refresh_token", microsoftPowerBIConnectionInfo.AuthToken)
            };
            var ret = await restClient.PostAsync<RestPowerBiResponse>(tenantId + "/oauth2/token", parameterList);

            if (!ret.Error.IsNullOrWhiteSpace())
            {
                throw new RestClientException(ret.Error + "\n" + ret.ErrorDescription);
            }

            return ret.AccessToken!;
        }
        
        /// <summary>
        /// Fetches a new access token on every call, so each listing costs one token request before
        /// the API request.
        /// </summary>
        public async Task<List<Dashboard>?> GetDashboardsAsync(MicrosoftPowerBIConnectionInfo microsoftPowerBIConnectionInfo)
        {
            var accessToken = await ObtainAccessTokenFromRefreshTokenAsync(microsoftPowerBIConnectionInfo).ConfigureAwait(false);
            
            var restClient = new RestClient.RestClient("https://api.powerbi.com/v1.0/myorg");
            var dashboards = await restClient.GetAsync<DashboardsModel>("dashboards", accessToken);
            return dashboards.Value;
        }
        
        public async Task<List<Group>?> GetGroupsAsync(MicrosoftPowerBIConnectionInfo microsoftPowerBIConnectionInfo)
        {
            var accessToken = await ObtainAccessTokenFromRefreshTokenAsync(microsoftPowerBIConnectionInfo).ConfigureAwait(false);
            
            var restClient = new RestClient.RestClient("https://api.powerbi.com/v1.0/myorg");
            var groups = await restClient.GetAsync<GroupModel>("groups", accessToken);
            return groups.Value;
        }
        
        /// <summary>
        /// The group ID is appended to the base URL, with dashboards as the relative path.
        /// </summary>
        public async Task<List<Dashboard>?> GetDashboardsAsync(string? groupId, MicrosoftPowerBIConnectionInfo microsoftPowerBIConnectionInfo)
        {
            var accessToken = await ObtainAccessTokenFromRefreshTokenAsync(microsoftPowerBIConnectionInfo).ConfigureAwait(false);
            
            var restClient = new RestClient.RestClient("https://api.powerbi.com/v1.0/myorg/groups/" + groupId);
            var dashboards = await restClient.GetAsync<DashboardsModel>("dashboards", accessToken);
            return dashboards.Value;
        }

        public async Task<List<Report>?> GetReportsAsync(MicrosoftPowerBIConnectionInfo microsoftPowerBIConnectionInfo)
        {
            var accessToken = await ObtainAccessTokenFromRefreshTokenAsync(microsoftPowerBIConnectionInfo).ConfigureAwait(false);
            
            var restClient = new RestClient.RestClient("https://api.powerbi.com/v1.0/myorg");
            var reports = await restClient.GetAsync<ReportsModel>("reports", accessToken);
            return reports.Value;
        }
        
        /// <summary>
        /// Follows the same pattern as the group dashboards overload, with reports as the relative
        /// path.
        /// </summary>
        public async Task<List<Report>?> GetReportsAsync(string? groupId,MicrosoftPowerBIConnectionInfo microsoftPowerBIConnectionInfo)
        {
            var accessToken = await ObtainAccessTokenFromRefreshTokenAsync(microsoftPowerBIConnectionInfo).ConfigureAwait(false);
            
            var restClient = new RestClient.RestClient("https://api.powerbi.com/v1.0/myorg/groups/" + groupId);
            var reports = await restClient.GetAsync<ReportsModel>("reports", accessToken);
            return reports.Value;
        }

        /// <summary>
        /// These wrapper classes match the response's "value" array, and each method returns that
        /// list, which may be null.
        /// </summary>
        private class DashboardsModel
        {
            public List<Dashboard>? Value { get; set; }
        }

        private class ReportsModel
        {
            public List<Report>? Value { get; set; }
        }
        
        private class GroupModel
        {
            public List<Group>? Value { get; set; }
        }
    }
}
