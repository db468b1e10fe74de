namespace Obdenix.Designer.ConnectionManager
{
    using Views.ConnectionManager;
    using Core;
    using Core.DataClients.OPCUA;
    using Core.X509Certificates;
    using DataModels;
    using Helpers;
    using Json;
    using Newtonsoft.Json;
    using Opc.Ua;
    using Opc.Ua.Configuration;
    using Common.Exceptions;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// Holds the OPC UA session settings and owns a live OpcUaDataClient. The client is created by
    /// InitializeConnectionAsync and released by DisposeClientConnectionAsync. Certificates are
    /// kept across copy and paste through the Stored* properties.
    /// </summary>
    [AssociatedDialog(typeof(EditOpcUaConnectionInfo)), DisplayNameAttribute("OPC UA"), DisplayIcon("pb_datasource_opc_ua")]
    public class OpcUaConnectionInfo : ConnectionInfo, ICopyPasteCertificates
    {
        #region private fields

        /// <summary>
        /// Set on every InitializeConnectionAsync call. The trust list lookups in
        /// CreateApplicationInstanceAsync and OnCertificateValidation read this value.
        /// </summary>
        private string _tempPackageUri;

        private string _sessionName;
        private uint _sessionTimeout;
        private OpcUaListElementEndpointInfo _endpoint;
        private OpcUaListElementEndpointUserTokenInfo _userToken;
        private OpcUaListElementApplicationInstanceInfo _applicationInstance;
        /// <summary>
        /// Runtime state only. It is not serialized and not copied by CloneProperties, so a clone
        /// always starts disconnected.
        /// </summary>
        private OpcUaDataClient _client;

        #endregion
        #region public properties

        public string SessionName
        {
            get { return _sessionName; }
            set { SetProperty(value, ref _sessionName, nameof(SessionName)); }
        }

        public uint SessionTimeout
        {
            get { return _sessionTimeout; }
            set { SetProperty(value, ref _sessionTimeout, nameof(SessionTimeout)); }
        }

        /// <summary>
        /// Gets or sets the endpoint.
        /// </summary>
        /// <value>
        /// The endpoint.
        /// </value>
        public OpcUaListElementEndpointInfo Endpoint
        {
            get { return _endpoint; }
            set { SetProperty(value, ref _endpoint, nameof(Endpoint), true); }
        }

        /// <summary>
        /// Gets or sets the user token.
        /// </summary>
        /// <value>
        /// The user token.
        /// </value>
        public OpcUaListElementEndpointUserTokenInfo UserToken
        {
            get { return _userToken; }
            set { SetProperty(value, ref _userToken, nameof(UserToken), true); }
        }

        /// <summary>
        /// Gets or sets the application instance.
        /// </summary>
        /// <value>
        /// The application instance.
        /// </value>
        public OpcUaListElementApplicationInstanceInfo ApplicationInstance
        {
            get { return _applicationInstance; }
            set { SetProperty(value, ref _applicationInstance, nameof(ApplicationInstance), true); }
        }

        /// <summary>
        /// Gets the OPC UA client.
        /// </summary>
        /// <value>
        /// The client.
        /// </value>
        [JsonIgnore]
        internal OpcUaDataClient Client
        {
            // Null before the first InitializeConnectionAsync call and after
            // DisposeClientConnectionAsync.
            get { return _client; }
        }
        #endregion
        #region constructor

        public OpcUaConnectionInfo()
        {
            // UserToken and ApplicationInstance start non-null. Endpoint stays null until one is
            // loaded, and Validate reports that as an error.
            UserToken = new OpcUaListElementEndpointUserTokenInfo();
            ApplicationInstance = new OpcUaListElementApplicationInstanceInfo();
            // Stored as a script expression. InitializeConnectionAsync evaluates it with
            // ScriptHelper.EvalText on every connect.
            SessionName = "#{return 'PBR:' .. runtime.network.hostname}#";
            // 60000 ms is 60 s, well above the 1000 minimum that Validate warns about.
            SessionTimeout = 60000;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Initializes the connection and establishes an OPC UA session.
        /// </summary>
        /// <param name="tempPackageUri">The temporary package URI.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task</returns>
        public async Task InitializeConnectionAsync(string tempPackageUri, CancellationToken? cancellationToken = null)
        {
            try
            {
                // Must be stored before CreateApplicationInstanceAsync, because the trust lists
                // are resolved from it.
                _tempPackageUri = tempPackageUri;

                // An existing client is reused across calls. A new one is created only after
                // DisposeClientConnectionAsync has cleared the field.
                if (_client == null)
                    _client = new OpcUaDataClient();

                // If the token is already cancelled, Register runs the callback immediately. The
                // callback disposes the client but leaves _client set.
                if (cancellationToken != null)
                    cancellationToken.Value.Register(() =>
                                                     {
                                                         // close/dispose session since connection was cancelled by user
                                                         _client.Dispose();
                                                     });

                // generate session name
                var scriptHelperSessionName = ScriptHelper.EvalText(SessionName, null, true, false, false);

                // create application instance
                var appInstance = await CreateApplicationInstanceAsync()
                                    .ConfigureAwait(false);

                // get endpoint description
                var endpointDescription = Endpoint.GetEndpointDescription();

                // get user identitiy
                var userIdentity = UserToken.GetUserIdentity();

                // establish session
                await _client.InitializeSessionAsync(scriptHelperSessionName, SessionTimeout, appInstance, endpointDescription, userIdentity)
                        .ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                // The same status code is handled in OnCertificateValidation, where the trust
                // lists are checked.
                if (exc is ServiceResultException && ((ServiceResultException)exc).StatusCode == 2149187584)
                    // untrusted certificate status code -> rethrow to keep status code and have it displayed in message
                    throw;

                // Every other failure, including a missing client certificate, is wrapped with the
                // original as the inner exception.
                throw new MessageException(ResourcesHelper.GetValue("_General_CouldNotConnect_"), exc);
            }

            if (_client.IsConnected == false)
                // connection failed without exception but without success (e.g. cancel)
                throw new MessageException(ResourcesHelper.GetValue("_General_CouldNotConnect_"));
        }

        /// <summary>
        /// Closes the OPC UA session.
        /// </summary>
        /// <returns>A boolean value whether or not the OPC UA client instance was successfully closed an its session.</returns>
        public async Task<bool> DisconnectAsync()
        {
            // Closes only the session. The client object stays, so InitializeConnectionAsync can
            // reuse it. Returns false when there is no client.
            if (_client != null)
                await _client.CloseSessionAsync(false).ConfigureAwait(false);

            return _client?.IsConnected ?? false;
        }

        /// <summary>
        /// Starts listening to subscriptions from an OPC UA list element.
        /// </summary>
        /// <param name="listElement">The OPC UA list element that subscripts should be taken from.</param>
        /// <param name="updateItemsSimple">If list element uses simple indexing, this method should be used to update update connection bound list items.</param>
        /// <param name="updateItemsDynamic">If list element uses dynamic indexing, this method should be used to update update connection bound list items.</param>
        /// <param name="updateItemsAdvanced">If list element uses advanced indexing, this method should be used to update update connection bound list items.</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>A task</returns>
        /// <exception cref="System.InvalidOperationException">OPC UA Client not initialized.</exception>
        internal async Task StartListeningAsync(OpcUaListElementInfo listElement, Action<NodeId, object> updateItemsSimple, Action<string, NodeId, object> updateItemsDynamic, Action<string, NodeId, object> updateItemsAdvanced, CancellationToken cancellationToken)
        {
            // InitializeConnectionAsync must have run, and DisposeClientConnectionAsync must not
            // have run since.
            if (_client == null)
                throw new InvalidOperationException("OPC UA Client not initialized.");

            await _client.SubscribeToListElementAsync(listElement, updateItemsSimple, updateItemsDynamic, updateItemsAdvanced, cancellationToken)
                         .ConfigureAwait(false);
        }

        /// <summary>
        /// Stops listening to all subscriptions of an OPC UA list element.
        /// </summary>
        /// <returns>A boolean value whether or not all subscriptions were successfully removed.</returns>
        internal async Task<bool> StopListeningAsync()
        {
            // With no client there is nothing to unsubscribe, so the result is true.
            return _client == null ||
                   await _client.UnsubscribeAllAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Disposes the underlying OPC UA client and resets it's references.
        /// </summary>
        /// <returns></returns>
        public async Task DisposeClientConnectionAsync()
        {
            if (_client != null)
            {
                _client.Dispose();
                // Cleared so that the next InitializeConnectionAsync creates a new client.
                _client = null;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Creates an OPC UA applicaiton instance used to initialize the OPC UA client with.
        /// </summary>
        /// <returns>The OPC UA applicaiton instance</returns>
        private async Task<ApplicationInstance> CreateApplicationInstanceAsync()
        {
            DirectoryX509Certificate2 clientCertifiate = null;

            try
            {
                // If the certificate cannot be read, it is treated like a missing one and fails
                // the null check below.
                clientCertifiate = ApplicationInstance?.ClientCertificate;
            }
            catch (Exception) // Unable to open private key
            {
            }

            if (clientCertifiate == null)
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General_AClientCertificateIsNecessaryForOPCUAList_"));

            // The client cannot sign the session without the private key, so this is rejected
            // before any configuration is built.
            if (clientCertifiate.HasPrivateKey == false)
                throw new InvalidOperationException(ResourcesHelper.GetValue("OpcUaConnectionInfo_TheClientCertificateUsedDoesNotHaveAPrivateKey_PleaseUseACer"));

            // An empty ApplicationURI falls back to the URI inside the client certificate.
            var appUri = string.IsNullOrEmpty(ApplicationInstance.ApplicationURI)
                    ? X509Utils.GetApplicationUriFromCertificate(clientCertifiate)
                    : ApplicationInstance.ApplicationURI;

            // A new configuration is built on each connect. OperationTimeout is fixed at 15000 ms.
            // A SessionTimeout above int.MaxValue (2147483647) makes Convert.ToInt32 throw
            // OverflowException, which the caller wraps.
            var applicationConfig = new ApplicationConfiguration
            {
                ApplicationName = "Obdenix Designer OPCUA Client",
                ApplicationType = ApplicationType.Client,
                ApplicationUri = appUri,
                SecurityConfiguration = new SecurityConfiguration()
                {
                    ApplicationCertificate = new CertificateIdentifier()
                    {
                        Certificate = clientCertifiate,
                    },
                    TrustedPeerCertificates = OpcUaHelper.GetTrustedTrustList(_tempPackageUri),
                    RejectedCertificateStore = OpcUaHelper.GetRejectedTrustList(_tempPackageUri),
                    RejectSHA1SignedCertificates = ApplicationInstance.RejectSHA1SignedCertificates,
                    MinimumCertificateKeySize = ApplicationInstance.MinimumCertificateKeySize,
                    NonceLength = (int)ApplicationInstance.NonceLength,
                    AutoAcceptUntrustedCertificates = ApplicationInstance.AutoAcceptServerCertificates,
                },
                TransportConfigurations = new TransportConfigurationCollection(),
                TransportQuotas = new TransportQuotas() { OperationTimeout = 15000 },
                ClientConfiguration = new ClientConfiguration()
                {
                    DefaultSessionTimeout = Convert.ToInt32(SessionTimeout)
                }
            };

            // validate configuration
            await applicationConfig.Validate(ApplicationType.Client)
                .ConfigureAwait(false);

            // add certificate validation handler
            applicationConfig.CertificateValidator.CertificateValidation += OnCertificateValidation;

            // The handler must be attached after Validate, because Validate sets up
            // CertificateValidator.
            return new ApplicationInstance()
            {
                ApplicationConfiguration = applicationConfig
            };
        }

        /// <summary>
        /// Handles the event that is fired each time the OPC UA client validates a server certificat.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The certificate validation event arguments.</param>
        private void OnCertificateValidation(CertificateValidator sender, CertificateValidationEventArgs e)
        {
            // check if we just trust all server certificates and accept it
            if (ApplicationInstance.TrustAllServerCertificates)
            {
                // AcceptAll also accepts any further errors reported for this certificate.
                // Returning here skips the checks below.
                e.AcceptAll = ApplicationInstance.TrustAllServerCertificates;
                return;
            }

            // Any status other than the two handled below leaves e.Accept unchanged.
            uint statusCode = e.Error.Code;

            if (statusCode == StatusCodes.BadCertificateTimeInvalid)
            {
                var now = DateTime.Now;
                // X509Certificate2 bounds are in local time, which matches DateTime.Now. A
                // certificate exactly at either bound is not accepted.
                e.Accept = DateTime.Compare(e.Certificate.NotBefore, now) < 0
                           && DateTime.Compare(e.Certificate.NotAfter, now) > 0;
            }
            // untrusted certificate, check the trust lists
            else if (statusCode == 2149187584)
            {
                // A missing list counts as no match. Thumbprints are compared case-sensitively.
                var certTrusted = OpcUaHelper.GetTrustedTrustList(_tempPackageUri)?.TrustedCertificates?.Any(t => t.Thumbprint.Equals(e.Certificate.Thumbprint, StringComparison.InvariantCulture)) ?? false;
                var certRejected = OpcUaHelper.GetRejectedTrustList(_tempPackageUri)?.TrustedCertificates?.Any(t => t.Thumbprint.Equals(e.Certificate.Thumbprint, StringComparison.InvariantCulture)) ?? false;

                // A thumbprint listed in both lists is rejected.
                e.Accept = certTrusted && !certRejected;
            }
        }

        /// <summary>
        /// Creates a dialog from the internal OPC UA session.
        /// </summary>
        /// <param name="dialogType">Type of the dialog.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>A window instance that reperesents the desired dialog.</returns>
        public Window CreateDialogFromClientConnection(Type dialogType, params object[] args)
        {
            // The client is passed as the first constructor argument, so dialogType needs a
            // constructor taking OpcUaDataClient followed by args. Otherwise Activator throws
            // MissingMethodException.
            var dialogArgs = new object[args.Length + 1];
            dialogArgs[0] = Client;
            Array.Copy(args, 0, dialogArgs, 1, args.Length);

            // With no connected client, no dialog is created and null is returned.
            if (Client == null || !Client.IsConnected)
                return null;

            var dialog = (Window)Activator.CreateInstance(dialogType, dialogArgs);

            return dialog;
        }

        /// <summary>
        /// Prepares the copy or cut operation of certificates.
        /// </summary>
        public void PrepareCopyCertificates()
        {
            // copy applicaiton instance certificate
            if (ApplicationInstance.ClientCertificate != null)
                ApplicationInstance.StoredClientCertificate = ApplicationInstance.ClientCertificate;


            // copy connection user certificate
            if (UserToken.Certificate != null)
                UserToken.StoredCertificate = UserToken.Certificate;

        }

        /// <summary>
        /// Processes pasted certificates.
        /// </summary>
        public void ProcessPastedCertificates()
        {
            // paste application instance certificate
            if (ApplicationInstance.StoredClientCertificate != null)
            {
                ApplicationInstance.ClientCertificate = ApplicationInstance.StoredClientCertificate;
                // Cleared so the stored certificate is applied only once.
                ApplicationInstance.StoredClientCertificate = null;
            }

            // paste connection user certificate
            if (UserToken.StoredCertificate != null)
            {
                UserToken.Certificate = UserToken.StoredCertificate;
                // Same single-use rule as for the application certificate.
                UserToken.StoredCertificate = null;
            }

        }

        /// <summary>
        /// Validates the specified messages.
        /// </summary>
        /// <param name="messages">The messages.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            // A SessionTimeout below 1000 gives only a warning. A missing Endpoint or
            // ApplicationInstance is an error. UserToken is checked only when present.
            base.Validate(messages);

            // check session timeout value, only a warning if it's too small...
            if (SessionTimeout < 1000)
                messages.AddWarning(ResourcesHelper.GetValue("OpcUaConnectionInfo_SessionTimeoutShouldBeAtLeast1000ForOPCUAList_0_", Name));

            // check endpoint
            if (Endpoint != null)
                Endpoint.Validate(messages);
            else
                messages.Add(new ValidationResult(ValidationResultTypes.Error, "No OPC UA endpoint has been loaded. Please load and select an OPC UA endpoint."));

            // check aplication instance
            if (ApplicationInstance != null)
                ApplicationInstance.Validate(messages);
            else
                messages.Add(new ValidationResult(ValidationResultTypes.Error, "OPC UA application instance is null. Please check your Certificates and Authentication information."));

            // check user token
            UserToken?.Validate(messages);
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Overridden. Makes a deep copy of the instance.
        /// </summary>
        /// <returns>A new instance of the same land as this one.</returns>
        protected override object CloneOverride()
        {
            // Returns a blank instance, including the constructor defaults. CloneProperties
            // overwrites them.
            return new OpcUaConnectionInfo();
        }

        /// <summary>
        /// Overridden. Makes a deep copy of the provided instance using a specified implementation strategy.
        /// </summary>
        /// <param name="clone">An instance to be copied.</param>
        /// <returns>A copy of the object that implements the specified way of cloning, or null if duplicating an object 
        /// using this copy strategy is impossible.</returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<OpcUaConnectionInfo>(c =>
            {
                c.SessionName = SessionName;
                c.SessionTimeout = SessionTimeout;
                // A null Endpoint or ApplicationInstance stays null in the clone.
                c.Endpoint = Endpoint?.Clone() as OpcUaListElementEndpointInfo;
                // UserToken is cloned without a null check.
                c.UserToken = UserToken.Clone() as OpcUaListElementEndpointUserTokenInfo;
                c.ApplicationInstance = ApplicationInstance?.Clone() as OpcUaListElementApplicationInstanceInfo;
            }));
        }

        #endregion
    }
}
