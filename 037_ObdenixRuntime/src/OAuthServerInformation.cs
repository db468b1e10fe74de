/*
 * Holds OAuth client settings. Its string properties trim values on set and read back as empty
 * rather than null. GetErrors checks the settings that must be present and returns one message key
 * for each one that is missing, so callers can show or log them.
 */
using System.Collections.Generic;

namespace Obdenix.Runtime
{
    public class OAuthServerInformation
    {
        private string _accessTokenUriString;

        /// <summary>
        /// Stored as a plain int. Nothing ties it to the GrantTypes values, so any integer is
        /// accepted.
        /// </summary>
        private int _grantType;

        private string _scope;

        private string _clientId;

        private string _clientSecret;

        private string _accessType;

        public enum GrantTypes
        {
            AuthorizationCodeFlow = 0,
            PasswortGrant = 1,
            ClientCredentialsGrant = 2,
            OAuth1 = 3,
            ImplicitGrant = 4
        }

        public string Scope
        {
            get
            {
                return _scope ?? string.Empty;
            }
            set
            {
                // Trim is called on the incoming value, so assigning null throws
                // NullReferenceException. Only a property that was never set reads back as empty.
                _scope = value.Trim();
            }
        }

        public string AccessTokenUriString
        {
            get
            {
                if (_accessTokenUriString == null)
                {
                    return string.Empty;
                }

                return _accessTokenUriString;
            }
            set
            {
                _accessTokenUriString = value.Trim();
            }
        }

        public string ClientId
        {
            get
            {
                if (_clientId == null)
                {
                    return string.Empty;
                }

                return _clientId;
            }
            set
            {
                _clientId = value.Trim();
            }
        }

        public string ClientSecret
        {
            get
            {
                if (_clientSecret == null)
                {
                    return string.Empty;
                }

                return _clientSecret;
            }
            set
            {
                _clientSecret = value.Trim();
            }
        }

        public string AccessType
        {
            get
            {
                if (_accessType == null)
                {
                    return string.Empty;
                }

                return _accessType;
            }
            set
            {
                _accessType = value.Trim();
            }
        }

        public int GrantType
        {
            get
            {
                return _grantType;
            }
            set
            {
                _grantType = value;
            }
        }

        public  OAuthServerInformation()
        {
        }

        /// <summary>
        /// Only the access token URI, client id and client secret are checked, always in that
        /// order. Scope, AccessType and GrantType are never validated. An empty list means the
        /// settings passed. Values are trimmed on set, so whitespace counts as missing. For
        /// example, ClientId set to "   " is stored as "" and adds
        /// "OAuthServerInformation_ClientIdMissing".
        /// </summary>
        public  List<string> GetErrors()
        {
            var list = new List<string>();
            var accessTokenUrlMissing = "OAuthServerInformation_AccessTokenUriMissing";
            if (string.IsNullOrEmpty(AccessTokenUriString))
            {
                list.Add(accessTokenUrlMissing);
            }

            if (string.IsNullOrEmpty(ClientId))
            {
                list.Add("OAuthServerInformation_ClientIdMissing");
            }

            if (string.IsNullOrEmpty(ClientSecret))
            {
                list.Add("OAuthServerInformation_ClientSecretMissing");
            }

            return list;
        }
    }
}
