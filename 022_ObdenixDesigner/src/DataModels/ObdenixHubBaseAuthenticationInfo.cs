/*
 * Plain holder for an access token and a refresh token, each with an expiry time that may be null.
 */
using System;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    public class ObdenixHubBaseAuthenticationInfo
    {
        public string AccessToken { get; set; }

        public DateTime? ValidUntil { get; set; }

        public string RefreshToken { get; set; }

        public DateTime? RefreshTokenValidUntil { get; set; }
    }
}
