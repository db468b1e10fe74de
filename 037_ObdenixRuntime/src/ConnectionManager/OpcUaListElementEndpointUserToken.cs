/*
 * Describes how the OPC UA client authenticates: anonymously, with a user name and password, or
 * with a certificate from the personal store. GetUserIdentity, which OpcUaConnection calls during
 * session setup, turns the chosen Type into an SDK UserIdentity. Only the fields for the chosen
 * type are read.
 */
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Opc.Ua;
using Obdenix.Common;
using Obdenix.Runtime.Helpers;
using Obdenix.Runtime.Json;
using System;

namespace Obdenix.Runtime.ConnectionManager
{
    public class OpcUaListElementEndpointUserToken : DataElement
    {
        private OpcUaAuthenticationType _type;
        private string _userName;
        private string _password;
        private string _certificateThumbprint;
        private X509Certificate2 _certificate;

        public OpcUaAuthenticationType Type
        {
            get
            {
                return _type;
            }
            set
            {
                SetProperty(value, ref _type, nameof(Type));
            }
        }
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                SetProperty(value, ref _userName, nameof(UserName));
            }
        }
        /// <summary>
        /// Password is serialized through PasswordJsonConverter, unlike UserName.
        /// </summary>
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                SetProperty(value, ref _password, nameof(Password));
            }
        }
        public string CertificateThumbprint {
            get {
                return _certificateThumbprint;
            }
            set {
                SetProperty(value, ref _certificateThumbprint, nameof(CertificateThumbprint));
            }
        }
        /// <summary>
        /// Looked up by thumbprint with type OPCUA on first access and cached; the getter returns
        /// null while no thumbprint is set.
        /// </summary>
        public X509Certificate2 Certificate {
            get {
                if (_certificate == null && !string.IsNullOrEmpty(CertificateThumbprint)) {
                    _certificate = X509CertificateHelper.GetCertificate(CertificateType.OPCUA, StoreName.My, CertificateThumbprint);
                }
                return _certificate;
            }
        }

        public OpcUaListElementEndpointUserToken()
        {
            Type = OpcUaAuthenticationType.Anonymous;
        }
        /// <summary>
        /// For example, Type UserName builds the identity from UserName and Password as they are
        /// stored, without null checks. Any Type outside the three handled values throws
        /// InvalidOperationException.
        /// </summary>
        public UserIdentity GetUserIdentity()
        {
            switch (Type)
            {
                case OpcUaAuthenticationType.Anonymous:
                    {
                        return new UserIdentity();
                    }
                case OpcUaAuthenticationType.UserName:
                    {
                        return new UserIdentity(UserName, Password);
                    }
                case OpcUaAuthenticationType.Certificate:
                    {
                        // Goes through the Certificate getter, so the certificate is loaded here
                        // if it was not read before.
                        return new UserIdentity(Certificate);
                    }
                default:
                    {
                        throw new InvalidOperationException($"Could not create user identity for type {Type}.");
                    }
            }
        }
    }
}
