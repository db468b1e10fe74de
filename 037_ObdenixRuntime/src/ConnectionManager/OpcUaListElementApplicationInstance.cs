/*
 * Application-level OPC UA client settings that OpcUaConnection reads when it builds the
 * application configuration. They cover the application URI, certificate acceptance flags, minimum
 * key size, nonce length and the client certificate. The certificate is looked up by thumbprint on
 * first read and cached.
 */
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Runtime.Helpers;

namespace Obdenix.Runtime.ConnectionManager
{
    public class OpcUaListElementApplicationInstance : DataElement
    {
        /// <summary>
        /// Used as the ApplicationUri of the configuration; when it is empty, OpcUaConnection takes
        /// the URI from the client certificate.
        /// </summary>
        private string _applicationUri;
        /// <summary>
        /// Passed as AutoAcceptUntrustedCertificates to the security configuration.
        /// </summary>
        private bool _autoAcceptServerCertificates;
        /// <summary>
        /// Copied to AcceptAll in the certificate validation handler of OpcUaConnection.
        /// </summary>
        private bool _trustAllServerCertificates;
        private bool _rejectSha1SignedCertificates;
        /// <summary>
        /// Passed as MinimumCertificateKeySize in bits, with 0 by default.
        /// </summary>
        private ushort _minimumCertificateKeySize;
        private ushort _nonceLength;
        private string _clientCertificateThumbprint;
        private X509Certificate2 _clientCertificate;

        public string ApplicationURI
        {
            get
            {
                return _applicationUri;
            }
            set
            {
                SetProperty(value, ref _applicationUri, nameof(ApplicationURI));
            }
        }
        public bool AutoAcceptServerCertificates
        {
            get
            {
                return _autoAcceptServerCertificates;
            }
            set
            {
                SetProperty(value, ref _autoAcceptServerCertificates, nameof(AutoAcceptServerCertificates));
            }
        }
        public bool TrustAllServerCertificates
        {
            get
            {
                return _trustAllServerCertificates;
            }
            set
            {
                SetProperty(value, ref _trustAllServerCertificates, nameof(TrustAllServerCertificates));
            }
        }
        public bool RejectSHA1SignedCertificates
        {
            get
            {
                return _rejectSha1SignedCertificates;
            }
            set
            {
                SetProperty(value, ref _rejectSha1SignedCertificates, nameof(RejectSHA1SignedCertificates));
            }
        }
        public ushort MinimumCertificateKeySize
        {
            get
            {
                return _minimumCertificateKeySize;
            }
            set
            {
                SetProperty(value, ref _minimumCertificateKeySize, nameof(MinimumCertificateKeySize));
            }
        }
        public ushort NonceLength
        {
            get
            {
                return _nonceLength;
            }
            set
            {
                SetProperty(value, ref _nonceLength, nameof(NonceLength));
            }
        }
        public string ClientCertificateThumbprint
        {
            get
            {
                return _clientCertificateThumbprint;
            }
            set
            {
                SetProperty(value, ref _clientCertificateThumbprint, nameof(ClientCertificateThumbprint));
            }
        }

        public X509Certificate2 ClientCertificate
        {
            get
            {
                // Loads from the personal (My) store with type OPCUA on first access and caches
                // the result. Later thumbprint changes do not reload it, and null is returned
                // while no thumbprint is set. OpcUaConnection refuses a null certificate or one
                // without a private key.
                if (_clientCertificate == null && !string.IsNullOrEmpty(ClientCertificateThumbprint))
                {
                    _clientCertificate = X509CertificateHelper.GetCertificate(CertificateType.OPCUA, StoreName.My, ClientCertificateThumbprint);
                }
                return _clientCertificate;
            }
        }

        /// <summary>
        /// By default, unknown server certificates are accepted automatically, SHA1-signed ones are
        /// kept, no minimum key size is set and the nonce length is 32. TrustAllServerCertificates
        /// stays off.
        /// </summary>
        public OpcUaListElementApplicationInstance()
        {
            ApplicationURI = "urn:Obdenix:Runtime";
            AutoAcceptServerCertificates = true;
            TrustAllServerCertificates = false;
            RejectSHA1SignedCertificates = false;
            MinimumCertificateKeySize = 0;
            NonceLength = 32;
        }
    }
}
