/*
 * Describes one OPC UA server endpoint as a cloneable model and converts it to and from the OPC UA
 * stack's EndpointDescription. OpcUaListElementEndpointInfo can be filled from a discovered
 * EndpointDescription, keeping only its first user identity token as a nested
 * OpcUaListElementEndpointUserTokenPolicyInfo. GetEndpointDescription then builds a new
 * description back from the stored strings. OpcUaListElementEndpointUserTokenInfo holds the
 * credentials chosen for a connection and turns them into a UserIdentity, looking up its
 * certificate by thumbprint in a folder taken from the main window's view model. All three classes
 * compare by reflecting over their public properties, and the two token classes write XML elements
 * only for non-empty values.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Opc.Ua;
using Obdenix.Designer.Json;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Keeps endpoint values as strings or plain enums, so SecurityLevel, which the stack holds as
    /// a byte, is stored as invariant-culture text and converted back in GetEndpointDescription.
    /// </summary>
    public class OpcUaListElementEndpointInfo : InfoObject
    {
        #region Private variables

        private string _url;
        private MessageSecurityMode _securityMode;
        private string _securityLevel;
        private string _securityPolicyUri;
        private string _transportProfileUri;
        private OpcUaListElementEndpointUserTokenPolicyInfo _userTokenPolicy;

        #endregion

        #region Propreties

        /// <summary>
        /// URL
        /// </summary>
        public string URL
        {
            get { return _url;}
            set { SetProperty(value, ref _url); }
        }

        /// <summary>
        /// SecurityMode
        /// </summary>
        public MessageSecurityMode SecurityMode
        {
            get { return _securityMode; }
            set { SetProperty(value, ref _securityMode); }
        }

        /// <summary>
        /// SecurityLevel
        /// </summary>
        public string SecurityLevel
        {
            get { return _securityLevel; }
            set { SetProperty(value, ref _securityLevel); }
        }

        /// <summary>
        /// SecurityPolicyURI
        /// </summary>
        public string SecurityPolicyURI
        {
            get { return _securityPolicyUri; }
            set { SetProperty(value, ref _securityPolicyUri); }
        }

        /// <summary>
        /// TransportprofileURI
        /// </summary>
        public string TransportProfileURI
        {
            get { return _transportProfileUri; }
            set { SetProperty(value, ref _transportProfileUri); }
        }

        /// <summary>
        /// UserTokenPolicy
        /// </summary>
        public OpcUaListElementEndpointUserTokenPolicyInfo UserTokenPolicy
        {
            get { return _userTokenPolicy; }
            // Both constructors assign a non-null policy, and GetUserTokenPolicyCollection and
            // CloneProperties dereference it without a check.
            set { SetProperty(value, ref _userTokenPolicy, nameof(UserTokenPolicy), true); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public OpcUaListElementEndpointInfo()
        {
            // URL, SecurityLevel and the URIs stay null here; a null SecurityLevel later becomes
            // byte 0, because Convert.ToByte returns 0 for a null string.
            UserTokenPolicy = new OpcUaListElementEndpointUserTokenPolicyInfo();
            SetUnchanged();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OpcUaListElementEndpointInfo(EndpointDescription endpointDescription)
        {
            LoadFromEndpointDescription(endpointDescription);
            SetUnchanged();
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // Builds three parts joined by " : ": the security mode name, the text after the first
            // '#' of the policy URI, and the last '/'-segment of the transport URI. Example:
            // SignAndEncrypt, a policy ending "#Basic256" and a transport ending "/tcp-binary"
            // give "SignAndEncrypt : Basic256 : tcp-binary".
            string displayText = SecurityMode.ToString();
            // A policy URI without '#' shows as "-"; with several '#', only the part between the
            // first two is used.
            string secPolicy = SecurityPolicyURI != null && SecurityPolicyURI.Contains("#")
                ? SecurityPolicyURI.Split('#')[1]
                : "-";
            // A null URI gives "-", but a URI ending in '/' gives an empty last segment rather
            // than "-".
            string tranPolicy = TransportProfileURI?.Split('/')?.Last() ?? "-";

            return $"{displayText} : {secPolicy} : {tranPolicy}";
        }

        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, then uses reflection to compare every public
            // property the type exposes, inherited ones included.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            foreach (var property in GetType().GetProperties())
            {
                object ownValue = property.GetValue(this);
                object otherValue = property.GetValue(obj);

                // Two nulls count as equal; a null against a value does not.
                if (ownValue == null && otherValue != null)
                {
                    return false;
                }

                // Each non-null value uses its own Equals, so UserTokenPolicy is compared property
                // by property through its reflective override.
                if (ownValue != null && !ownValue.Equals(otherValue))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// LoadFromEndpointDescription
        /// </summary>
        private void LoadFromEndpointDescription(EndpointDescription endpointDescription)
        {
            // Copies the description's values as they are; only SecurityLevel is turned into text,
            // e.g. byte 3 becomes "3".
            URL = endpointDescription.EndpointUrl;
            SecurityMode = endpointDescription.SecurityMode;
            SecurityLevel = endpointDescription.SecurityLevel.ToString(System.Globalization.CultureInfo.InvariantCulture);
            SecurityPolicyURI = endpointDescription.SecurityPolicyUri;
            TransportProfileURI = endpointDescription.TransportProfileUri;

            // Only the first identity token is kept; any further tokens the endpoint offers are
            // not stored.
            UserTokenPolicy policy =
                endpointDescription.UserIdentityTokens?.FirstOrDefault();

            if (policy != null)
            {
                // TokenType is stored as the enum name, which GetUserTokenPolicyCollection parses
                // back with Enum.Parse.
                UserTokenPolicy = new OpcUaListElementEndpointUserTokenPolicyInfo
                {
                    TokenType = policy.TokenType.ToString(),
                    PolicyID = policy.PolicyId,
                    IssuedTokenType = policy.IssuedTokenType,
                    IssuerEndpointURL = policy.IssuerEndpointUrl,
                    SecurityPolicyURI = policy.SecurityPolicyUri,
                };
            }
            else
            {
                // With no tokens, an empty policy is stored so that UserTokenPolicy is not null
                // after loading.
                UserTokenPolicy = new OpcUaListElementEndpointUserTokenPolicyInfo();
            }

        }

        /// <summary>
        /// Returns the settings as the OPC UA EndpointDescription.
        /// </summary>
        /// <returns></returns>
        public EndpointDescription GetEndpointDescription()
        {
            // URL is passed through ScriptHelper.EvalText here, while the stored URL is left as it
            // is. Convert.ToByte throws for an empty, non-numeric or out-of-range SecurityLevel
            // such as "256".
            EndpointDescription endpointsDescription = new EndpointDescription
            {
                EndpointUrl = ScriptHelper.EvalText(URL).ToNullIfEmpty(),
                SecurityMode = SecurityMode,
                SecurityLevel = Convert.ToByte(SecurityLevel, System.Globalization.CultureInfo.InvariantCulture),
                SecurityPolicyUri = SecurityPolicyURI.ToNullIfEmpty(),
                TransportProfileUri = TransportProfileURI.ToNullIfEmpty(),
                UserIdentityTokens = GetUserTokenPolicyCollection()
            };

            return endpointsDescription;
        }

        private UserTokenPolicyCollection GetUserTokenPolicyCollection()
        {
            // The collection holds exactly one policy, built from UserTokenPolicy, which must not
            // be null.
            UserTokenPolicyCollection policies = new UserTokenPolicyCollection();

            policies.Add(new UserTokenPolicy
            {
                TokenType = UserTokenPolicy.TokenType.IsNullOrEmpty()
                    ? default(UserTokenType)
                    : (UserTokenType)Enum.Parse(typeof(UserTokenType), UserTokenPolicy.TokenType),
                PolicyId = UserTokenPolicy.PolicyID.ToNullIfEmpty(),
                IssuedTokenType = UserTokenPolicy.IssuedTokenType.ToNullIfEmpty(),
                IssuerEndpointUrl = UserTokenPolicy.IssuerEndpointURL.ToNullIfEmpty(),
                SecurityPolicyUri = UserTokenPolicy.SecurityPolicyURI.ToNullIfEmpty()
            });

            return policies;
        }

        protected override object CloneOverride()
        {
            // Returns a new default instance, including a fresh empty policy that CloneProperties
            // then replaces.
            return new OpcUaListElementEndpointInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<OpcUaListElementEndpointInfo>(c =>
            {
                c.URL = URL;
                c.SecurityMode = SecurityMode;
                c.SecurityLevel = SecurityLevel;
                c.SecurityPolicyURI = SecurityPolicyURI;
                c.TransportProfileURI = TransportProfileURI;
                // The nested policy goes through its own Clone and a cast instead of sharing the
                // reference with this object.
                c.UserTokenPolicy = UserTokenPolicy.Clone() as OpcUaListElementEndpointUserTokenPolicyInfo;
            }));
        }

        public override void Validate(global::Obdenix.Designer.Core.ValidationResultCollection messages)
        {
            base.Validate(messages);

            // An error is added when URL is blank, or when it is neither an absolute URI nor
            // contains script code, so a script-bearing URL that is not yet a valid URI passes.
            // Example: "server01" without script fails.
            if (string.IsNullOrWhiteSpace(URL) ||
                (!Uri.TryCreate(URL, UriKind.Absolute, out _) &&
                 !ScriptHelper.ContainsCode(URL)))
            {
                messages.Add(new global::Obdenix.Designer.Core.ValidationResult(global::Obdenix.Designer.Core.ValidationResultTypes.Error, "The server url is not valid."));
            }

            // The null-conditional skips the nested checks when the policy was set to null through
            // the property.
            UserTokenPolicy?.Validate(messages);
        }
    }

    /// <summary>
    /// Holds the credentials for one connection: UserName and Password are used only for the
    /// UserName type, and the certificate only for the Certificate type.
    /// </summary>
    public class OpcUaListElementEndpointUserTokenInfo : InfoObject
    {
        #region Private variables

        private OpcUaAuthenticationType _type;
        private string _userName;
        private string _password;
        private string _certificateThumbprint;
        private global::Obdenix.Designer.Core.X509Certificates.DirectoryX509Certificate2 _certificate;
        private global::Obdenix.Designer.Core.X509Certificates.DirectoryX509Certificate2 _storedCertificate;

        #endregion

        #region Propreties

        /// <summary>
        /// Type
        /// </summary>
        public OpcUaAuthenticationType Type
        {
            get { return _type; }
            set { SetProperty(value, ref _type); }
        }

        /// <summary>
        /// UserName
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { SetProperty(value, ref _userName); }
        }

        /// <summary>
        /// Password
        /// </summary>
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            // Serialized to JSON through PasswordJsonConverter, and to XML through
            // CryptoBase.EncryptText in ToXml.
            get { return _password; }
            set { SetProperty(value, ref _password); }
        }

        /// <summary>
        /// CertificateThumbprint
        /// </summary>
        public string CertificateThumbprint
        {
            get { return _certificateThumbprint; }
            set { SetProperty(value, ref _certificateThumbprint); }
        }

        /// <summary>
        /// Certificate
        /// </summary>
        [JsonIgnore]
        public global::Obdenix.Designer.Core.X509Certificates.DirectoryX509Certificate2 Certificate
        {
            // Loads lazily: on the first read with a thumbprint set, the certificate is fetched
            // from the OPC UA My store under the view model's temp package folder and cached. If
            // the lookup returns null, the next read tries again. Once a certificate is cached,
            // later changes to CertificateThumbprint do not refresh it. MainWindow.Current must be
            // set.
            get
            {
                if (_certificate == null &&
                    !string.IsNullOrEmpty(CertificateThumbprint))
                {
                    _certificate = X509CertificateHelper.GetCertificate(
                        CertificateType.OPCUA,
                        System.Security.Cryptography.X509Certificates.StoreName.My,
                        MainWindow.Current.ViewModel.TempPackageFolderPath,
                           CertificateThumbprint);
                }

                return _certificate;
            }
            set
            {
                // The field is assigned first because the checks below read _certificate rather
                // than value.
                SetProperty(value, ref _certificate);

                // Если выбранный сертификат не существует в папке - то добавляем его туда.
                if (value != null)
                {
                    var path = MainWindow.Current.ViewModel.TempPackageFolderPath;
                    var cert = X509CertificateHelper.GetCertificate(
                        CertificateType.OPCUA,
                        System.Security.Cryptography.X509Certificates.StoreName.My,
                        path,
                       _certificate.Thumbprint);

                    if (cert == null)
                    {
                        X509CertificateHelper.AddCertificate(
                            CertificateType.OPCUA,
                            System.Security.Cryptography.X509Certificates.StoreName.My,
                            path,
                            _certificate);
                    }
                }

                // Keeps the thumbprint in step with the certificate, and assigning null clears it.
                // Since Certificate is JsonIgnore, this thumbprint is what persists and what the
                // getter reloads from.
                CertificateThumbprint = _certificate?.Thumbprint;
            }
        }

        /// <summary>
        /// StoredCertificate
        /// </summary>
        public global::Obdenix.Designer.Core.X509Certificates.DirectoryX509Certificate2 StoredCertificate
        {
            get { return _storedCertificate; }
            set { SetProperty(value, ref _storedCertificate); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public OpcUaListElementEndpointUserTokenInfo()
        {
            // Defaults to anonymous access with an empty, non-null user name and password.
            Type = OpcUaAuthenticationType.Anonymous;
            UserName = string.Empty;
            Password = string.Empty;
            SetUnchanged();
        }

        #endregion

        /// <summary>
        /// Returns the settings as the OPC UA UserIdentity.
        /// </summary>
        /// <returns></returns>
        public UserIdentity GetUserIdentity()
        {
            // Maps Type to the stack's UserIdentity; for Certificate it reads the Certificate
            // property, which may run the store lookup and can yield null if nothing matches the
            // thumbprint.
            switch (Type)
            {
                case OpcUaAuthenticationType.Anonymous:
                    return new UserIdentity();

                case OpcUaAuthenticationType.UserName:
                    return new UserIdentity(UserName, Password);

                case OpcUaAuthenticationType.Certificate:
                    return new UserIdentity(Certificate);

                default:
                    // Any Type value other than the three handled above ends here, e.g. an enum
                    // value cast from an undefined integer.
                    throw new InvalidOperationException($"Could not create user identity for type {Type.ToString()}{'.'}");
            }
        }

        protected override object CloneOverride()
        {
            return new OpcUaListElementEndpointUserTokenInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Copies the thumbprint rather than the certificate objects; the clone's Certificate
            // getter resolves it from the store on its first read.
            return base.CloneProperties(clone.As<OpcUaListElementEndpointUserTokenInfo>(c =>
            {
                c.Type = Type;
                c.UserName = UserName;
                c.Password = Password;
                c.CertificateThumbprint = CertificateThumbprint;
            }));
        }

        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(object obj)
        {
            // Same reflective comparison as the endpoint class; reading the Certificate property
            // here can run its store lookup on both objects.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            foreach (var property in GetType().GetProperties())
            {
                object ownValue = property.GetValue(this);
                object otherValue = property.GetValue(obj);

                if (ownValue == null && otherValue != null)
                {
                    return false;
                }

                if (ownValue != null && !ownValue.Equals(otherValue))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds no checks beyond those of the base.
        /// </summary>
        public override void Validate(global::Obdenix.Designer.Core.ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        public void ToXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("UserToken");
            // Type is written as an attribute holding the enum name; the child elements follow in
            // a fixed order, and each is omitted when empty.
            writer.WriteAttributeString("Type", Type.ToString());

            if (!UserName.IsNullOrEmpty())
            {
                writer.WriteElementString("UserName", UserName);
            }
            if (!Password.IsNullOrEmpty())
            {
                // Within this method the password is written only as the output of
                // CryptoBase.EncryptText, not as the plain value.
                writer.WriteElementString("Password", Common.CryptoBase.EncryptText(Password));
            }
            if (!CertificateThumbprint.IsNullOrEmpty())
            {
                writer.WriteElementString("CertificateThumbprint", CertificateThumbprint);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Mirrors one OPC UA UserTokenPolicy as plain strings, with TokenType holding the
    /// UserTokenType enum name.
    /// </summary>
    public class OpcUaListElementEndpointUserTokenPolicyInfo : InfoObject
    {
        #region Private Properties

        private string _policyId;
        private string _tokenType;
        private string _issuedTokenType;
        private string _issuerEndpointUrl;
        private string _securityPolicyUri;

        #endregion

        #region Propreties

        /// <summary>
        /// PolicyID
        /// </summary>
        public string PolicyID
        {
            get { return _policyId; }
            set { SetProperty(value, ref _policyId); }
        }

        /// <summary>
        /// TokenType
        /// </summary>
        public string TokenType
        {
            get { return _tokenType; }
            set { SetProperty(value, ref _tokenType); }
        }

        /// <summary>
        /// IssuedTokenType
        /// </summary>
        public string IssuedTokenType
        {
            get { return _issuedTokenType; }
            set { SetProperty(value, ref _issuedTokenType); }
        }

        /// <summary>
        /// IssuerEndpointURL
        /// </summary>
        public string IssuerEndpointURL
        {
            get { return _issuerEndpointUrl; }
            set { SetProperty(value, ref _issuerEndpointUrl); }
        }

        /// <summary>
        /// SecurityPolicyURI
        /// </summary>
        public string SecurityPolicyURI
        {
            get { return _securityPolicyUri; }
            set { SetProperty(value, ref _securityPolicyUri); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public OpcUaListElementEndpointUserTokenPolicyInfo()
        {
            SetUnchanged();
        }

        #endregion

        protected override object CloneOverride()
        {
            return new OpcUaListElementEndpointUserTokenPolicyInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // All five values are strings, so direct assignment is enough.
            return base.CloneProperties(clone.As<OpcUaListElementEndpointUserTokenPolicyInfo>(c =>
            {
               c.PolicyID = PolicyID;
               c.TokenType = TokenType;
               c.IssuedTokenType = IssuedTokenType;
               c.IssuerEndpointURL = IssuerEndpointURL;
               c.SecurityPolicyURI = SecurityPolicyURI;
            }));
        }
        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            foreach (var property in GetType().GetProperties())
            {
                object ownValue = property.GetValue(this);
                object otherValue = property.GetValue(obj);

                if (ownValue == null && otherValue != null)
                {
                    return false;
                }

                if (ownValue != null && !ownValue.Equals(otherValue))
                {
                    return false;
                }
            }

            return true;
        }

        public override void Validate(global::Obdenix.Designer.Core.ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        public void ToXml(System.Xml.XmlTextWriter writer)
        {
            // Each child element appears only when its value is non-empty, so an all-empty policy
            // yields an empty UserTokenPolicy element.
            writer.WriteStartElement("UserTokenPolicy");

            if (!PolicyID.IsNullOrEmpty())
            {
                writer.WriteElementString("PolicyID", PolicyID);
            }
            if (!TokenType.IsNullOrEmpty())
            {
                writer.WriteElementString("TokenType", TokenType);
            }
            if (!IssuedTokenType.IsNullOrEmpty())
            {
                writer.WriteElementString("IssuedTokenType", IssuedTokenType);
            }
            // This check reads the backing field and writes the element under the name
            // "_issuerEndpointURL", so a reader of this XML must look for that exact name.
            if (!_issuerEndpointUrl.IsNullOrEmpty())
            {
                writer.WriteElementString("_issuerEndpointURL", _issuerEndpointUrl);
            }
            if (!SecurityPolicyURI.IsNullOrEmpty())
            {
                writer.WriteElementString("SecurityPolicyURI", SecurityPolicyURI);
            }

            writer.WriteEndElement();
        }
    }

}
