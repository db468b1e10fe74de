/*
 * Maps a JSON response for Newtonsoft.Json. The "data" object carries an access token and a list
 * of organization groups, and it is wrapped with an error list, an error flag and an optional
 * status code.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Obdenix.WebServer.Authentication
{
    public class ObdenixHubAuthenticationResponse
    {
        /// <summary>
        /// The JSON key "data" fills the property named Authentication; it stays null when the key
        /// is absent or null.
        /// </summary>
        [JsonProperty("data")]
        public ObdenixHubLoginAuthenticationResponse? Authentication { get; set; }

        [JsonProperty("errors")]
        public List<string>? Errors { get; set; }

        [JsonProperty("hasErrors")]
        public bool HasErrors { get; set; }

        [JsonProperty("statusCode")]
        public int? StatusCode { get; set; }
    }

    public class ObdenixHubLoginAuthenticationResponse
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("userGroups")]
        public List<ObdenixHubLoginUserGroupResponse> UserGroups { get; set; }
    }

    public class ObdenixHubLoginUserGroupResponse
    {
        /// <summary>
        /// Nullable so that a missing or null orgId stays null rather than becoming zero.
        /// </summary>
        [JsonProperty("orgId")]
        public int? OrganizationId { get; set; }

        [JsonProperty("orgName")]
        public string OrganizationName { get; set; }
    }
}
