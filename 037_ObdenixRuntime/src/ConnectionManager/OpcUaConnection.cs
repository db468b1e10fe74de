/*
 * Manages one OPC UA client session built from an endpoint, a user token and application instance
 * settings. The OpcUaDataClient is created lazily: the first StartListeningAsync or
 * ReadVariablesOnceAsync runs InitializeConnectionAsync. That method evaluates the session name
 * script, builds the application configuration with its certificate checks, resolves the endpoint
 * description and user identity, and then opens the session. A failed initialization clears Client
 * so the next call tries again. Cleanup closes the session if a client exists.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Opc.Ua;
using Opc.Ua.Configuration;

namespace Obdenix.Runtime.ConnectionManager
{
    public class OpcUaConnection : Connection
    {
        /// <summary>
        /// Script ID for evaluating SessionName, a fresh dash-free GUID for each instance.
        /// </summary>
        private readonly string _evalSessionId;

        private string _sessionName;
        private uint _sessionTimeout;
        private OpcUaListElementEndpoint _endpoint;
        private OpcUaListElementEndpointUserToken _userToken;
        private OpcUaListElementApplicationInstance _applicationInstance;

        public string SessionName
        {
            get
            {
                return _sessionName;
            }
            set
            {
                SetProperty(value, ref _sessionName, nameof(SessionName));
            }
        }
        public uint SessionTimeout
        {
            get
            {
                return _sessionTimeout;
            }
            set
            {
                SetProperty(value, ref _sessionTimeout, nameof(SessionTimeout));
            }
        }
        public OpcUaListElementEndpoint Endpoint
        {
            get
            {
                return _endpoint;
            }
            set
            {
                SetProperty(value, ref _endpoint, nameof(Endpoint));
            }
        }
        public OpcUaListElementEndpointUserToken UserToken
        {
            get
            {
                return _userToken;
            }
            set
            {
                SetProperty(value, ref _userToken, nameof(UserToken));
            }
        }
        public OpcUaListElementApplicationInstance ApplicationInstance
        {
            get
            {
                return _applicationInstance;
            }
            set
            {
                SetProperty(value, ref _applicationInstance, nameof(ApplicationInstance));
            }
        }
        /// <summary>
        /// Set by InitializeConnectionAsync and reset to null when it fails. Null means no session
        /// has been attempted or the last attempt failed.
        /// </summary>
        public OpcUaDataClient Client { get; private set; }

        /// <summary>
        /// The default session name is a script expression that is evaluated at connect time.
        /// SessionTimeout defaults to 60000 and is also used as the DefaultSessionTimeout of the
        /// client configuration.
        /// </summary>
        public OpcUaConnection()
        {
            UserToken = new OpcUaListElementEndpointUserToken();
            ApplicationInstance = new OpcUaListElementApplicationInstance();
            SessionName = "#{return 'PBR:' .. runtime.network.hostname}#";
            SessionTimeout = 60000;
            _evalSessionId = Guid.NewGuid().ToString().Replace("-", string.Empty);
        }

        private async Task InitializeConnectionAsync()
        {
            try
            {
                if (Client == null)
                {
                    Client = new OpcUaDataClient();
                }

                // These steps run in order, and any failure aborts before InitializeSessionAsync;
                // examples are a missing client certificate or an unparsable endpoint security
                // level.
                var sessionName = await ScriptHelper.EvalTextAsync(_evalSessionId, SessionName, true).ConfigureAwait(false);
                var applicationInstance = await CreateApplicationInstanceAsync().ConfigureAwait(false);
                var endpointDescription = await Endpoint.GetEndpointDescriptionAsync().ConfigureAwait(false);
                var userIdentity = UserToken.GetUserIdentity();

                await Client.InitializeSessionAsync(sessionName, SessionTimeout, applicationInstance, endpointDescription, userIdentity).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "OPC UA InitializeConnectionAsync failed (endpoint: {0})", Endpoint?.URL ?? "(null)");
                // Clearing Client makes the next StartListeningAsync or ReadVariablesOnceAsync
                // retry initialization instead of using a half-built client.
                Client = null;
                throw new MessageException("Could not connect.", e);
            }
        }
        /// <summary>
        /// Requires Client to be set; CleanupOverrideAsync checks this before calling.
        /// </summary>
        public async Task CloseSessionAsync()
        {
            await Client.CloseSessionAsync(false).ConfigureAwait(false);
        }
        /// <summary>
        /// Initializes the session only when Client is null, so later list elements reuse the same
        /// session.
        /// </summary>
        internal async Task StartListeningAsync(OpcUaListElement listElement)
        {
            if (Client == null)
            {
                await InitializeConnectionAsync().ConfigureAwait(false);
            }
            await Client.SubscribeToListElementAsync(listElement).ConfigureAwait(false);
        }

        internal async Task ReadVariablesOnceAsync(OpcUaListElement listElement)
        {
            if (Client == null)
            {
                await InitializeConnectionAsync().ConfigureAwait(false);
            }
            await Client.ReadVariablesOnceAsync(listElement).ConfigureAwait(false);
        }

        /// <summary>
        /// Does nothing when no client exists.
        /// </summary>
        internal async Task StopListeningAsync(OpcUaListElement listElement)
        {
            if (Client != null)
            {
                await Client.UnsubscribeListElementAsync(listElement).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when no client certificate is found or the certificate
        /// lacks a private key, because it becomes the application certificate of the
        /// configuration.
        /// </summary>
        private async Task<ApplicationInstance> CreateApplicationInstanceAsync()
        {
            var clientCertificate = ApplicationInstance?.ClientCertificate;
            
            if (clientCertificate == null)
            {
                throw new InvalidOperationException("Client certificate not found.");
            }

            if (!clientCertificate.HasPrivateKey)
            {
                throw new InvalidOperationException($"The client certificate used does not have a private key. Please use a certificate with a private key.");
            }

            // An empty ApplicationURI falls back to the URI stored in the certificate. The
            // constructor default 'urn:Obdenix:Runtime' is non-empty, so the fallback applies only
            // after the URI has been cleared.
            var applicationUri = string.IsNullOrEmpty(ApplicationInstance.ApplicationURI)
                ? X509Utils.GetApplicationUriFromCertificate(clientCertificate)
                : ApplicationInstance.ApplicationURI;

            // OperationTimeout is fixed at 15000. Convert.ToInt32 throws OverflowException for a
            // SessionTimeout above int.MaxValue.
            var applicationConfig = new ApplicationConfiguration()
            {
                ApplicationName = "Obdenix Runtime OPCUA Client",
                ApplicationType = ApplicationType.Client,
                ApplicationUri = applicationUri,
                SecurityConfiguration = new SecurityConfiguration()
                {
                    // Application certificate
                    ApplicationCertificate = new CertificateIdentifier { Certificate = clientCertificate },
                    // trusted peer certificates list
                    TrustedPeerCertificates = OpcUaHelper.GetTrustedTrustList(),
                    // Zertifikate, welche nicht genutzt werden können
                    RejectedCertificateStore = (CertificateStoreIdentifier)OpcUaHelper.GetRejectedTrustList(),
                    // whether to accept or decline sha1 signed certificates
                    RejectSHA1SignedCertificates = ApplicationInstance.RejectSHA1SignedCertificates,
                    // the minimum size of server certificates to accept in bit
                    MinimumCertificateKeySize = ApplicationInstance.MinimumCertificateKeySize,
                    // the nonce length to use
                    NonceLength = ApplicationInstance.NonceLength,
                    // whether to automatically accept unknown untrusted certificates
                    AutoAcceptUntrustedCertificates = ApplicationInstance.AutoAcceptServerCertificates,
                },
                TransportConfigurations = new TransportConfigurationCollection(),
                TransportQuotas = new TransportQuotas
                {
                    OperationTimeout = 15000
                },
                ClientConfiguration = new ClientConfiguration
                {
                    DefaultSessionTimeout = Convert.ToInt32(SessionTimeout)
                }
            };

            // Validate settings
            await applicationConfig.Validate(ApplicationType.Client).ConfigureAwait(false);

            // Setup event handler for certificate validation
            applicationConfig.CertificateValidator.CertificateValidation += OnCertificateValidation;

            return new ApplicationInstance { ApplicationConfiguration = applicationConfig };
        }

        /// <summary>
        /// Sets AcceptAll from TrustAllServerCertificates. It then accepts the certificate only if
        /// now lies strictly inside its validity period, its thumbprint is not in the rejected
        /// store and it appears in the trusted list. For example, a certificate valid from
        /// yesterday to next year that is listed as trusted and not rejected gets Accept true; at
        /// exactly its NotBefore time it is refused.
        /// </summary>
        private void OnCertificateValidation(CertificateValidator sender, CertificateValidationEventArgs e)
        {
            e.AcceptAll = ApplicationInstance.TrustAllServerCertificates;
            var now = DateTime.Now;
            var isValid = 
                DateTime.Compare(e.Certificate.NotBefore, now) < 0 &&
                DateTime.Compare(e.Certificate.NotAfter, now) > 0;
            var trustedList = OpcUaHelper.GetTrustedTrustList().TrustedCertificates;
            // A missing rejected list or certificate collection counts as not rejected, and
            // thumbprints are compared case-sensitively.
            var isInRejectedStore = OpcUaHelper.GetRejectedTrustList()?.TrustedCertificates?.Any(t =>
                t.Thumbprint.Equals(e.Certificate.Thumbprint, StringComparison.InvariantCulture)) ?? false;
            e.Accept = isValid && !isInRejectedStore && trustedList.Any(t =>
                           t.Thumbprint.Equals(e.Certificate.Thumbprint, StringComparison.InvariantCulture));
        }
        /// <summary>
        /// Throws InvalidOperationException when Endpoint is null or its URL fails IsNullOrEmpty.
        /// </summary>
        protected void Validate()
        {
            if (Endpoint == null || Endpoint.URL.IsNullOrEmpty())
            {
                throw new InvalidOperationException("Server is not defined for OPC UA data source.");
            }
        }
        protected override async Task CleanupOverrideAsync()
        {
            await base.CleanupOverrideAsync().ConfigureAwait(false);
            // Closes the session only when a client exists, after the base cleanup.
            if (Client != null)
            {
                await CloseSessionAsync().ConfigureAwait(false);
            }
        }
    }
}
