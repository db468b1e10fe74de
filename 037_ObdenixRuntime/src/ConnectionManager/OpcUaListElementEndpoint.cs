/*
 * One OPC UA endpoint choice: URL, security mode, level and policy, transport profile and a user
 * token policy. GetEndpointDescriptionAsync turns these settings into the SDK EndpointDescription
 * for OpcUaConnection, evaluating the URL as script text and mapping empty strings to null.
 * ToString gives a short label of mode, policy and profile.
 */
using Newtonsoft.Json;
using Opc.Ua;
using Obdenix.Common;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.Runtime.ConnectionManager
{
    public class OpcUaListElementEndpoint : DataElement
    {
        /// <summary>
        /// Script ID for evaluating URL, a fresh dash-free GUID for each instance.
        /// </summary>
        private readonly string _endpointUrlId;

        private string _url;
        private MessageSecurityMode _securityMode;
        /// <summary>
        /// Kept as text and parsed to a byte in GetEndpointDescriptionAsync.
        /// </summary>
        private string _securityLevel;
        private string _securityPolicyUri;
        private string _transportProfileUri;
        private OpcUaListElementEndpointUserTokenPolicy _userTokenPolicy;
        public string URL
        {
            get
            {
                return _url;
            }
            set
            {
                SetProperty(value, ref _url, nameof(URL));
            }
        }
        public MessageSecurityMode SecurityMode
        {
            get
            {
                return _securityMode;
            }
            set
            {
                SetProperty(value, ref _securityMode, nameof(SecurityMode));
            }
        }
        public string SecurityLevel
        {
            get
            {
                return _securityLevel;
            }
            set
            {
                SetProperty(value, ref _securityLevel, nameof(SecurityLevel));
            }
        }
        public string SecurityPolicyURI
        {
            get
            {
                return _securityPolicyUri;
            }
            set
            {
                SetProperty(value, ref _securityPolicyUri, nameof(SecurityPolicyURI));
            }
        }
        public string TransportProfileURI
        {
            get
            {
                return _transportProfileUri;
            }
            set
            {
                SetProperty(value, ref _transportProfileUri, nameof(TransportProfileURI));
            }
        }
        public OpcUaListElementEndpointUserTokenPolicy UserTokenPolicy
        {
            get
            {
                return _userTokenPolicy;
            }
            set
            {
                SetProperty(value, ref _userTokenPolicy, nameof(UserTokenPolicy));
            }
        }

        public OpcUaListElementEndpoint()
        {
            UserTokenPolicy = new OpcUaListElementEndpointUserTokenPolicy();
            _endpointUrlId = Guid.NewGuid().ToString().Replace("-", string.Empty);
        }
        /// <summary>
        /// For example, SignAndEncrypt with a policy URI ending '#Basic256Sha256' and a transport
        /// URI whose last path segment is 'uatcp-uasc-uabinary' gives 'SignAndEncrypt :
        /// Basic256Sha256 : uatcp-uasc-uabinary'. A policy without '#' or a null profile shows '-'.
        /// </summary>
        public override string ToString()
        {
            var modeString = SecurityMode.ToString();
            // Takes the text after the first '#'; anything after a second '#' is dropped.
            var policyString = SecurityPolicyURI?.Contains("#") == true
                ? SecurityPolicyURI.Split('#')[1]
                : "-";
            var profileString = TransportProfileURI?.Split('/')?.Last() ?? "-";
            return $"{modeString} : {policyString} : {profileString}";
        }

        public async Task<EndpointDescription> GetEndpointDescriptionAsync()
        {
            var endpointDescription = new EndpointDescription();
            // URL may hold script code, and an empty evaluation result becomes null.
            endpointDescription.EndpointUrl = await ScriptHelper.EvalTextAsync(_endpointUrlId, URL, true).ConfigureAwait(false);
            endpointDescription.EndpointUrl = endpointDescription.EndpointUrl.ToNullIfEmpty();
            endpointDescription.SecurityMode = SecurityMode;
            // Parsed with the invariant culture: '3' gives 3 and null gives 0. Non-numeric text
            // throws FormatException, and values above 255 throw OverflowException.
            endpointDescription.SecurityLevel = Convert.ToByte(SecurityLevel, System.Globalization.CultureInfo.InvariantCulture);
            endpointDescription.SecurityPolicyUri = SecurityPolicyURI.ToNullIfEmpty();
            endpointDescription.TransportProfileUri = TransportProfileURI.ToNullIfEmpty();
            endpointDescription.UserIdentityTokens = GetUserTokenPolicyCollection();
            return endpointDescription;
        }
        /// <summary>
        /// Returns a one-entry collection. TokenType must be an exact UserTokenType member name
        /// such as 'UserName', or a number; otherwise Enum.Parse throws, and a null TokenType
        /// throws ArgumentNullException.
        /// </summary>
        private UserTokenPolicyCollection GetUserTokenPolicyCollection()
        {
            return new UserTokenPolicyCollection()
            {
                new UserTokenPolicy()
                {
                    TokenType = (UserTokenType)Enum.Parse(typeof(UserTokenType), UserTokenPolicy.TokenType),
                    PolicyId = UserTokenPolicy.PolicyID.ToNullIfEmpty(),
                    IssuedTokenType = UserTokenPolicy.IssuedTokenType.ToNullIfEmpty(),
                    IssuerEndpointUrl = UserTokenPolicy.IssuerEndpointURL.ToNullIfEmpty(),
                    SecurityPolicyUri = UserTokenPolicy.SecurityPolicyURI.ToNullIfEmpty()
                }
            };
        }
    }
}
