/*
 * Receives an OAuth token response. The snake_case write-only properties fill the same values as
 * the PascalCase ones. Setting ExpiresIn also sets Expires to local time plus that many seconds,
 * so Expires reflects when the value arrived.
 */
using System;

namespace Obdenix.Designer.DataModels
{
    public class OAuthJsonToken
    {
        private int _expiresIn;
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        public string Scope { get; set; }

        public int ExpiresIn
        {
            get => _expiresIn;
            set
            {
                _expiresIn = value;
                // Example: ExpiresIn 3600 set at 10:00 local time gives Expires 11:00. Assigning
                // Expires later overrides it.
                Expires = DateTime.Now.AddSeconds(ExpiresIn);
            }
        }
        public DateTime Expires { get; set; }


        // Alternative Property definitions.
        // The new names are needed by the OAuth server

        public string access_token
        {
            set => AccessToken = value;
        }

        public int expires_in
        {
            set => ExpiresIn = value;
        }

        public string refresh_token
        {
            set => RefreshToken = value;
        }

        public string scope
        {
            set => Scope = value;
        }

        public string token_type
        {
            set => TokenType = value;
        }
    }
}
