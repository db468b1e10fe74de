/*
 * Describes a Power BI dashboard read from the API's JSON and fetches its tiles. Each tile request
 * first exchanges the connection's refresh token for an access token through PowerBiViewSession.
 * It then sends a GET to the dashboard's tiles path, either in the user's own workspace or under a
 * given group.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.RestClient;

namespace Obdenix.Designer.DataModels.PowerBI
{
    public class Dashboard
    {
        [JsonProperty("id")]
        public string? Id { get; set; }
        
        [JsonProperty("displayName")]
        public string? DisplayName { get; set; }
        
        [JsonProperty("isReadOnly")]
        public bool IsReadOnly { get; set; }

      
        public string? GroupId { get; set; }

        /// <summary>
        /// Returns the Value list of the response, which can be null.
        /// </summary>
        public async Task<List<Tile>?> GetTilesAsync(MicrosoftPowerBIConnectionInfo microsoftPowerBIConnectionInfo)
        {
            var accessToken = await PowerBiViewSession.Instance.ObtainAccessTokenFromRefreshTokenAsync(microsoftPowerBIConnectionInfo).ConfigureAwait(false);

            var restClient = new RestClient.RestClient("https://api.powerbi.com/v1.0/myorg");
            var tiles = await restClient.GetAsync<TilesModel>("dashboards/" + Id + "/tiles", accessToken);

            return tiles.Value;
        }
        
        public async Task<List<Tile>?> GetTilesAsync(string groupId, MicrosoftPowerBIConnectionInfo microsoftPowerBIConnectionInfo)
        {
            var accessToken = await PowerBiViewSession.Instance.ObtainAccessTokenFromRefreshTokenAsync(microsoftPowerBIConnectionInfo).ConfigureAwait(false);

            var restClient = new RestClient.RestClient("https://api.powerbi.com/v1.0/myorg/");
            var tiles = await restClient.GetAsync<TilesModel>($"/groups/{groupId}/dashboards/{Id}/tiles", accessToken);

            return tiles.Value;
        }

        /// <summary>
        /// Mirrors the response's "value" array, which Json.NET matches to the Value property
        /// without regard to case.
        /// </summary>
        private class TilesModel
        {
            public List<Tile>? Value { get; set; }
        }
    }
}
