/*
 * Holds the endpoint and client settings of one OAuth server: URLs, scope, client id and secret,
 * access type, grant type and optional user credentials. The string properties other than Name
 * trim what they are given, and their getters turn an unset field into empty. The constructors
 * fill the settings that each grant type uses. The Get…Errors methods throw an exception with a
 * localized message for the first missing setting. Update merges non-empty values from another
 * entry, Clone copies the fields, and the two XML writers emit the grant type plus only the
 * non-empty settings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Xml;
using Obdenix.Common;

namespace Obdenix.Designer.DataModels
{
    internal class OAuthServerInformation
    {
        private string _initUriString;
        private string _authUriString;
        private string _accessTokenUriString;
        private string _scope;
        private string _clientId;
        private string _clientSecret;
        private string _accessType;
        private int _grantType;
        private string _username;
        private string _password;

        public string Name { get; set; }

        public string Scope
        {
            get
            {
                if (_scope == null)
                    return string.Empty;
                return _scope;
            }
            // This and the other trimming setters need a non-null value, because null makes Trim
            // throw NullReferenceException. Surrounding spaces are dropped, so " openid " is
            // stored as "openid".
            set => _scope = value.Trim();
        }

        public string AuthUriString
        {
            get
            {
                if (_authUriString == null)
                    return string.Empty;
                return _authUriString;
            }
            set => _authUriString = value.Trim();
        }

        public string AccessTokenUriString
        {
            get { return _accessTokenUriString ?? string.Empty; }
            set => _accessTokenUriString = value.Trim();
        }

        public string InitUriString
        {
            get
            {
                if (_initUriString == null) return string.Empty;
                return _initUriString;
            }
            set => _initUriString = value.Trim();
        }

        public string ClientId
        {
            get
            {
                if (_clientId == null)
                    return string.Empty;
                return _clientId;
            }
            set => _clientId = value.Trim();
        }

        public string ClientSecret
        {
            get
            {
                if (_clientSecret == null)
                    return string.Empty;
                return _clientSecret;
            }
            set => _clientSecret = value.Trim();
        }

        public string AccessType
        {
            get
            {
                if (_accessType == null)
                    return string.Empty;
                return _accessType;
            }
            set => _accessType = value.Trim();
        }

        /// <summary>
        /// Kept as an int holding a GrantTypes value. AuthorizationCodeFlow is 0, PasswordGrant 1,
        /// ClientCredentialsGrant 2, OAuth1 3 and ImplicitGrant 4, and the XML writers emit this
        /// number.
        /// </summary>
        public int GrantType
        {
            get => _grantType;
            set => _grantType = value;
        }

        public string UserName
        {
            get
            {
                if (_username == null)
                    return string.Empty;
                return _username;
            }
            set => _username = value.Trim();
        }

        public string Password
        {
            get
            {
                if (_password == null)
                    return string.Empty;
                return _password;
            }
            set => _password = value.Trim();
        }

        /// <summary>
        /// Leaves every field unset, so the string getters return empty and GrantType is 0, which
        /// is AuthorizationCodeFlow.
        /// </summary>
        public OAuthServerInformation()
        {
        }

        /// <summary>
        /// Sets only the name, both URLs, access type and grant type. Scope, client id and secret
        /// stay empty.
        /// </summary>
        public OAuthServerInformation(string name, string authUriString, string accessTokenUriString, GrantTypes grantType = GrantTypes.AuthorizationCodeFlow, string accessType = "")
        {
            Name = name;
            AuthUriString = authUriString;
            AccessTokenUriString = accessTokenUriString;
            AccessType = accessType;
            GrantType = (int)grantType;
        }

        public OAuthServerInformation(string name, string authUriString, string accessTokenUriString, string scope, string clientId, string clientSecret, GrantTypes grantType = GrantTypes.AuthorizationCodeFlow, string accessType = "")
        {
            Name = name;
            AuthUriString = authUriString;
            AccessTokenUriString = accessTokenUriString;
            Scope = scope;
            ClientId = clientId;
            ClientSecret = clientSecret;
            AccessType = accessType;
            GrantType = (int)grantType;
        }

        /// <summary>
        /// No authorization URL is set here. GetErrors would throw for such an entry, while
        /// GetPasswordErrors, which does not check that URL, can pass.
        /// </summary>
        public OAuthServerInformation(string name, string accessTokenUriString, string scope, string clientId, string clientSecret, GrantTypes grantType = GrantTypes.PasswordGrant)
        {
            Name = name;
            AccessTokenUriString = accessTokenUriString;
            Scope = scope;
            ClientId = clientId;
            ClientSecret = clientSecret;
            GrantType = (int)grantType;
        }

        /// <summary>
        /// initUriString goes straight into the field, so it is not trimmed and may be null; the
        /// getter then returns empty. The other strings pass through the trimming setters.
        /// </summary>
        public OAuthServerInformation(string name, string initUriString, string authUriString, string accessTokenUriString, string scope, string clientId, string clientSecret, GrantTypes grantType = GrantTypes.OAuth1)
        {
            Name = name;
            AuthUriString = authUriString;
            AccessTokenUriString = accessTokenUriString;
            Scope = scope;
            ClientId = clientId;
            ClientSecret = clientSecret;
            GrantType = (int)grantType;
            _initUriString = initUriString;
        }


        /// <summary>
        /// Compares every public property read by reflection, each with its own Equals, so
        /// GrantType compares by number. The getters turn null into empty, so an unset field equals
        /// an empty one. Name is the exception: null and "" differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;

            var properties = GetType().GetProperties();
            foreach (var property in properties)
            {
                var o1 = property.GetValue(this);
                var o2 = property.GetValue(obj);

                if (o1 == null && o2 != null) return false;
                if (o1 != null && !o1.Equals(o2)) return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the backing fields instead of using the setters, so null stays null and nothing
        /// is trimmed or null-checked.
        /// </summary>
        public OAuthServerInformation Clone()
        {
            return new OAuthServerInformation
            {
                Name = Name,
                _initUriString = _initUriString,
                _authUriString = _authUriString,
                _accessTokenUriString = _accessTokenUriString,
                _scope = _scope,
                _clientId = _clientId,
                _clientSecret = _clientSecret,
                _accessType = _accessType,
                _grantType = _grantType,
                _username = _username,
                _password = _password
            };
        }

        /// <summary>
        /// Each string is taken only when the new value is non-empty, so Update can never clear an
        /// existing setting. GrantType is always overwritten, so merging a blank entry resets it to
        /// 0.
        /// </summary>
        public void Update(OAuthServerInformation newValues)
        {
            if (!string.IsNullOrEmpty(newValues.Name))
                Name = newValues.Name;
            if (!string.IsNullOrEmpty(newValues.AuthUriString))
                AuthUriString = newValues.AuthUriString;
            if (!string.IsNullOrEmpty(newValues.AccessTokenUriString))
                AccessTokenUriString = newValues.AccessTokenUriString;
            if (!string.IsNullOrEmpty(newValues.Scope))
                Scope = newValues.Scope;
            if (!string.IsNullOrEmpty(newValues.ClientId))
                ClientId = newValues.ClientId;
            if (!string.IsNullOrEmpty(newValues.ClientSecret))
                ClientSecret = newValues.ClientSecret;
            if (!string.IsNullOrEmpty(newValues.AccessType))
                AccessType = newValues.AccessType;
            if (!string.IsNullOrEmpty(newValues.UserName))
                UserName = newValues.UserName;
            if (!string.IsNullOrEmpty(newValues.Password))
                Password = newValues.Password;
            if (!string.IsNullOrEmpty(newValues.InitUriString))
                InitUriString = newValues.InitUriString;

            GrantType = newValues.GrantType;
        }

        /// <summary>
        /// Checks in order: access-token URL, then client id (both skipped for the implicit grant),
        /// then authorization URL. The first one missing throws; returning normally means all
        /// checks passed.
        /// </summary>
        public void GetErrors()
        {
            if (GrantType != (int)GrantTypes.ImplicitGrant)
            {
                GetClientCredentialsErrors();
            }

            if (string.IsNullOrEmpty(AuthUriString))
            {
                throw new Exception(ResourcesHelper.GetValue("OAuthServerInformation_TheAuthorisationURLIsMissing_"));
            }
        }

        /// <summary>
        /// The password grant needs the access-token URL and client id, then user name, then
        /// password, in that order. The authorization URL is not required.
        /// </summary>
        public void GetPasswordErrors()
        {
            GetClientCredentialsErrors();
            if (string.IsNullOrEmpty(UserName))
            {
                throw new Exception(ResourcesHelper.GetValue("OAuthServerInformation_AnMailaddressMustBeSpecified_"));
            }

            if (string.IsNullOrEmpty(Password))
            {
                throw new Exception(ResourcesHelper.GetValue("OAuthServerInformation_AnPasswordMustBeSpecified_"));
            }
        }

        /// <summary>
        /// Runs the GetErrors checks first, so a missing initial-request URL is reported only once
        /// the token URL, client id and authorization URL are present.
        /// </summary>
        public void GetOAuth1Errors()
        {
            GetErrors();

            if (string.IsNullOrEmpty(InitUriString))
            {
                throw new Exception(ResourcesHelper.GetValue("OAuthServerInformation_ForTheInitialRequestAnURLHasToBeSpecified_"));
            }
        }

        /// <summary>
        /// Shared by the other checks. ClientSecret is not required here.
        /// </summary>
        public void GetClientCredentialsErrors()
        {
            if (string.IsNullOrEmpty(AccessTokenUriString))
            {
                throw new Exception(ResourcesHelper.GetValue("OAuthServerInformation_TheAccessTokenURLIsMissing_"));
            }

            if (string.IsNullOrEmpty(ClientId))
            {
                throw new Exception(ResourcesHelper.GetValue("OAuthServerInformation_TheClientIDIsMissing_"));
            }
        }

        /// <summary>
        /// GrantType is always written. The other settings are written only when non-empty. Name,
        /// authorization URL, initial URL, user name and password are never written.
        /// </summary>
        public void WriteXmlElements(XmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(AccessTokenUriString))
                writer.WriteElementString("AccessTokenUri", AccessTokenUriString);
            writer.WriteElementString("GrantType", GrantType.ToString());
            if (!string.IsNullOrEmpty(Scope))
                writer.WriteElementString("Scope", Scope);
            if (!string.IsNullOrEmpty(ClientId))
                writer.WriteElementString("ClientId", ClientId);
            if (!string.IsNullOrEmpty(ClientSecret))
                writer.WriteElementString("ClientSecret", ClientSecret);
            if (!string.IsNullOrEmpty(AccessType))
                writer.WriteElementString("AccessType", AccessType);
        }

        /// <summary>
        /// The attribute form names the access-token URL RefreshUri, while the element form uses
        /// AccessTokenUri, so a reader must expect the name that matches the form.
        /// </summary>
        public void WriteXmlAttributes(XmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(AccessTokenUriString))
                writer.WriteAttributeString("RefreshUri", AccessTokenUriString);

            writer.WriteAttributeString("GrantType", GrantType.ToString());
            if (!string.IsNullOrEmpty(Scope))
                writer.WriteAttributeString("Scope", Scope);
            if (!string.IsNullOrEmpty(ClientId))
                writer.WriteAttributeString("ClientId", ClientId);
            if (!string.IsNullOrEmpty(ClientSecret))
                writer.WriteAttributeString("ClientSecret", ClientSecret);
            if (!string.IsNullOrEmpty(AccessType))
                writer.WriteAttributeString("AccessType", AccessType);
        }

        /// <summary>
        /// Members take the numbers 0 to 4 in declaration order, and GrantType and the written XML
        /// hold those numbers. Reordering the members changes what existing values mean.
        /// </summary>
        public enum GrantTypes
        {
            [Display(Name = "OAuthServerInformation_OAuth2_AuthorizationCodeFlow")]
            AuthorizationCodeFlow,
            [Display(Name = "OAuthServerInformation_OAuth2_PasswordGrant")]
            PasswordGrant,
            [Display(Name = "OAuthServerInformation_OAuth2_ClientCredentialsGrant")]
            ClientCredentialsGrant,
            [Display(Name = "OAuthServerInformation_OAuth1")]
            OAuth1,
            [Display(Name = "OAuthServerInformation_OAuth2_ImplicitGrant")]
            ImplicitGrant,
        }

        public const string RedirectUri = "https://www.redirect.example/oauth2-callback/";
    }
}
