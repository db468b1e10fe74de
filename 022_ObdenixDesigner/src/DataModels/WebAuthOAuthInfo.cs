/*
 * Holds an OAuth access token with its type, lifetime, refresh token and secret, plus the
 * OAuthServerInformation used to obtain it, and turns the token into an Authorization header.
 * GetAuthHeader reuses the stored token while AccessTokenNotNullAndValid is true. Otherwise it
 * blocks on OAuthHelper.GetAccessToken and merges the answer with Update. FromJsonToken merges a
 * raw token response instead. The XML writers add expiry, lifetime and the refresh token (passed
 * through CryptoBase.EncryptText), then the server settings. Cloning gives the copy its own server
 * information object.
 */
using System;
using System.Globalization;
using System.Net.Http.Headers;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;

namespace Obdenix.Designer.DataModels
{
    class WebAuthOAuthInfo : HeaderBasedWebAuthInfo
    {
        /// <summary>
        /// AccessTokenNotNullAndValid also caps this margin at half of ExpiresIn, so short-lived
        /// tokens do not count as expired as soon as they arrive.
        /// </summary>
        private const int AccessTokenValidationBuffer = 180; //tokens count as expired up to 3 minutes early

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string AccessToken { get; set; }

        public string TokenType { get; set; }

        public int ExpiresIn { get; set; }
        public DateTime Expires { get; set; }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string RefreshToken { get; set; }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string TokenSecret { get; set; }

        public OAuthServerInformation ServerInformation { get; set; }

        /// <summary>
        /// Starts without a token, with Bearer as the type. Expires at DateTime.MinValue makes the
        /// XML writers leave Expires out.
        /// </summary>
        public WebAuthOAuthInfo()
        {
            TokenType = "Bearer";
            AccessToken = null;
            Expires = DateTime.MinValue;
            ExpiresIn = 0;
            RefreshToken = null;
            TokenSecret = null;
            ServerInformation = new OAuthServerInformation();
        }

        /// <summary>
        /// Keeps the given server information by reference. A null argument makes
        /// ServerInformationNullOrEmpty and both XML writers throw NullReferenceException.
        /// </summary>
        public WebAuthOAuthInfo(OAuthServerInformation serverInformation)
        {
            TokenType = "Bearer";
            AccessToken = null;
            Expires = DateTime.MinValue;
            ExpiresIn = 0;
            RefreshToken = null;
            TokenSecret = null;
            ServerInformation = serverInformation;
        }

        /// <summary>
        /// Takes token, type and both lifetime values as given, even when empty. The old refresh
        /// token stays unless the new one is non-empty. The old secret stays only when the new one
        /// is null, so an empty secret does replace it.
        /// </summary>
        public void Update(WebAuthOAuthInfo newValues)
        {
            AccessToken = newValues.AccessToken;
            TokenType = newValues.TokenType;
            ExpiresIn = newValues.ExpiresIn;
            Expires = newValues.Expires;
            RefreshToken = !string.IsNullOrEmpty(newValues.RefreshToken) ? newValues.RefreshToken : RefreshToken; // don't want empty refresh tokens
            TokenSecret = (newValues.TokenSecret != null) ? newValues.TokenSecret : TokenSecret;
        }

        /// <summary>
        ///  Updates properties of the instance only if new value is valid
        /// </summary>
        public void FromJsonToken(OAuthJsonToken jsonTok)
        {
            // Token and lifetime change together, and only when a token arrives. A response
            // carrying just a refresh token therefore keeps the current access token and expiry.
            if (!string.IsNullOrEmpty(jsonTok.AccessToken))
            {
                AccessToken = jsonTok.AccessToken;
                ExpiresIn = jsonTok.ExpiresIn;
                Expires = jsonTok.Expires;
            }
            RefreshToken = !string.IsNullOrEmpty(jsonTok.RefreshToken) ? jsonTok.RefreshToken : RefreshToken; // don't want empty refresh tokens
            // An empty token type keeps the current one, so the Bearer default survives responses
            // without token_type.
            TokenType = !string.IsNullOrEmpty(jsonTok.TokenType) ? jsonTok.TokenType : TokenType;
        }


        public override AuthenticationHeaderValue GetAuthHeader()
        {
            if (AccessTokenNotNullAndValid())
            {
                return new AuthenticationHeaderValue(TokenType, AccessToken);
            }

            // Blocks on the asynchronous fetch through Result, so a failure surfaces here wrapped
            // in an AggregateException. After Update, the header uses the new token and type.
            Update(OAuthHelper.GetAccessToken(this).Result);
            return new AuthenticationHeaderValue(TokenType, AccessToken);
        }

        public override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);
            // MinValue means no expiry is known, so Expires is left out; otherwise it is written
            // as Unix seconds. new DateTimeOffset applies the local offset when Expires has Local
            // or Unspecified kind, as DateTime.Now-based values do.
            if (Expires > DateTime.MinValue)
            {
                var dateTimeOffset = new DateTimeOffset(Expires);
                var unixDateTime = dateTimeOffset.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
                writer.WriteElementString("Expires", unixDateTime);
            }
            writer.WriteElementString("ExpiresIn", ExpiresIn.ToString(CultureInfo.InvariantCulture));
            // The refresh token is written even when null or empty.
            writer.WriteElementString("RefreshToken", CryptoBase.EncryptText(RefreshToken));

            // The server settings are written after the token values, at the same level.
            ServerInformation.WriteXmlElements(writer);
        }

        public override void WriteXmlAttributes(XmlTextWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if (Expires > DateTime.MinValue)
            {
                var dateTimeOffset = new DateTimeOffset(Expires);
                var unixDateTime = dateTimeOffset.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
                writer.WriteAttributeString("Expires", unixDateTime);
            }
            writer.WriteAttributeString("ExpiresIn", ExpiresIn.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("RefreshToken", CryptoBase.EncryptText(RefreshToken));

            ServerInformation.WriteXmlAttributes(writer);
        }

        public bool AccessTokenNotNullAndValid()
        {
            // The margin is the smaller of half the lifetime and 180 seconds. ExpiresIn 3600 gives
            // 180. ExpiresIn 200 gives 100, and integer division makes 201 give 100 too.
            var accessTokenValidationBuffer = (ExpiresIn / 2 < AccessTokenValidationBuffer) ? ExpiresIn / 2 : AccessTokenValidationBuffer;

            if (string.IsNullOrEmpty(AccessToken)) 
                return false;

            // ExpiresIn 0 means no known lifetime, so any non-empty token counts as valid.
            // Otherwise the token is valid while now plus the margin is before Expires; Expires
            // 11:00 with a 180-second margin stops being valid at 10:57.
            return ExpiresIn == 0 || DateTime.Compare(DateTime.Now.AddSeconds(accessTokenValidationBuffer), Expires) < 0;
        }

        /// <summary>
        /// True when any of authorization URL, access-token URL, client id or client secret is
        /// empty. Scope and grant type are not checked.
        /// </summary>
        public bool ServerInformationNullOrEmpty()
        {
            if (string.IsNullOrEmpty(ServerInformation.AuthUriString)) return true;
            if (string.IsNullOrEmpty(ServerInformation.AccessTokenUriString)) return true;
            if (string.IsNullOrEmpty(ServerInformation.ClientId)) return true;
            if (string.IsNullOrEmpty(ServerInformation.ClientSecret)) return true;
            return false;
        }

        protected override object CloneOverride()
        {
            return new WebAuthOAuthInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<WebAuthOAuthInfo>(c =>
            {
                // The server information is cloned rather than shared, so editing the clone's
                // settings leaves this instance's settings unchanged.
                c.ServerInformation = ServerInformation.Clone();
                c.AccessToken = AccessToken;
                c.Expires = Expires;
                c.ExpiresIn = ExpiresIn;
                c.RefreshToken = RefreshToken;
                c.TokenSecret = TokenSecret;
                c.TokenType = TokenType;
            }));
        }
    }
}
