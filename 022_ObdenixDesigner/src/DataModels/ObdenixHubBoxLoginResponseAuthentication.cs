/*
 * Token part of a box login reply, read from JSON by Newtonsoft.Json. It holds an access token and
 * a refresh token, each with its expiry time.
 */
using System;
using Newtonsoft.Json;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    public class ObdenixHubBoxLoginResponseAuthentication
    {
        private string _accessToken;
        /// <summary>
        /// A non-nullable DateTime, so a missing validUntil leaves DateTime.MinValue, while an
        /// explicit JSON null fails to convert.
        /// </summary>
        private DateTime _validUntil;
        private string _refreshToken;
        /// <summary>
        /// Same rule as the access token's expiry: a missing field gives DateTime.MinValue, not
        /// null.
        /// </summary>
        private DateTime _refreshTokenValidUntil;

        [JsonProperty("accessToken")]
        public string AccessToken
        {
            get
            {
                return _accessToken;
            }

            set
            {
                _accessToken = value;
            }
        }

        [JsonProperty("validUntil")]
        public DateTime ValidUntil
        {
            get
            {
                return _validUntil;
            }

            set
            {
                _validUntil = value;
            }
        }

        [JsonProperty("refreshToken")]
        public string RefreshToken
        {
            get
            {
                return _refreshToken;
            }

            set
            {
                _refreshToken = value;
            }
        }

        [JsonProperty("refreshTokenValidUntil")]
        public DateTime RefreshTokenValidUntil
        {
            get
            {
                return _refreshTokenValidUntil;
            }

            set
            {
                _refreshTokenValidUntil = value;
            }
        }
    }
}
