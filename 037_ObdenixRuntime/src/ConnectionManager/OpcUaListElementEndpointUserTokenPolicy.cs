
/*
 * Plain string settings for one OPC UA user token policy. OpcUaListElementEndpoint converts them
 * into the SDK UserTokenPolicy, where empty strings become null.
 */
namespace Obdenix.Runtime.ConnectionManager
{
    public class OpcUaListElementEndpointUserTokenPolicy : DataElement
    {
        private string _policyId;
        private string _tokenType;
        private string _issuedTokenType;
        private string _issuerEndpointUrl;
        private string _securityPolicyUri;

        /// <summary>
        /// Becomes PolicyId, and an empty value is sent as null.
        /// </summary>
        public string PolicyID
        {
            get
            {
                return _policyId;
            }
            set
            {
                SetProperty(value, ref _policyId, nameof(PolicyID));
            }
        }
        /// <summary>
        /// Must name a UserTokenType member such as 'Anonymous' or 'Certificate', because the
        /// endpoint parses it with Enum.Parse. It starts as null, which makes that parse throw.
        /// </summary>
        public string TokenType
        {
            get
            {
                return _tokenType;
            }
            set
            {
                SetProperty(value, ref _tokenType, nameof(TokenType));
            }
        }
        public string IssuedTokenType
        {
            get
            {
                return _issuedTokenType;
            }
            set
            {
                SetProperty(value, ref _issuedTokenType, nameof(IssuedTokenType));
            }
        }
        public string IssuerEndpointURL
        {
            get
            {
                return _issuerEndpointUrl;
            }
            set
            {
                SetProperty(value, ref _issuerEndpointUrl, nameof(IssuerEndpointURL));
            }
        }
        /// <summary>
        /// Security policy for the user token itself, separate from the SecurityPolicyURI of the
        /// endpoint.
        /// </summary>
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
    }
}
