/*
 * Data part of a user login reply: access and refresh tokens with expiry times, plus the user
 * groups the login belongs to.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    public class ObdenixHubLoginAuthenticationResponse
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Not nullable, so a missing field leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("validUntil")]
        public DateTime ValidUntil { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("refreshTokenValidUntil")]
        public DateTime RefreshTokenValidUntil { get; set; }

        /// <summary>
        /// Null when the reply has no userGroups field.
        /// </summary>
        [JsonProperty("userGroups")]
        public List<ObdenixHubLoginUserGroupResponse> UserGroups { get; set; }
    }
}
