/*
 * Holds the settings of one MQTT broker connection and owns the MqttClientConnection wrapper that
 * talks to it. Setup connects and then subscribes through the wrapper. ConnectAsync builds the
 * client options on demand and evaluates Server and ClientID as scripts when they contain code or
 * parameters. The wrapper is created lazily by whichever method needs it first, so list elements
 * can register subscriptions before any connect. Cleanup disposes the wrapper after the base
 * cleanup.
 */
using MQTTnet;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Core.DataClients.MQTT;
using Obdenix.Runtime.Helpers;
using Obdenix.Runtime.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Obdenix.Runtime.ConnectionManager
{
    public class MqttConnection : Connection
    {
        /// <summary>
        /// Script ID used when ClientID is evaluated as script text. It is a fresh 32-character
        /// GUID string for each instance and is never serialized.
        /// </summary>
        [JsonIgnore]
        public string ClientIDScriptID { get; }

        private string _server;
        private int _port;
        private int _keepAlive;
        private bool _cleanSession;
        private string _clientId;
        private bool _useTls;
        private string _userName;
        private string _password;
        /// <summary>
        /// Cache behind the Certificate getter, filled from CertificateThumbprint.
        /// </summary>
        private X509Certificate2 _certificate;
        private string _certificateThumbprint;

        public string Server {
            get {
                return _server;
            }
            set {
                SetProperty(value, ref _server, nameof(Server));
            }
        }
        public int Port {
            get {
                return _port;
            }
            set {
                SetProperty(value, ref _port, nameof(Port));
            }
        }
        public int KeepAlive {
            get {
                return _keepAlive;
            }
            set {
                SetProperty(value, ref _keepAlive, nameof(KeepAlive));
            }
        }
        public bool CleanSession {
            get {
                return _cleanSession;
            }
            set {
                SetProperty(value, ref _cleanSession, nameof(CleanSession));
            }
        }
        public string ClientID {
            get {
                return _clientId;
            }
            set {
                SetProperty(value, ref _clientId, nameof(ClientID));
            }
        }
        public bool UseTls {
            get {
                return _useTls;
            }
            set {
                SetProperty(value, ref _useTls, nameof(UseTls));
            }
        }
        public string UserName {
            get {
                return _userName;
            }
            set {
                // Null is stored as an empty string, so CreateClientOptions can call
                // IsNullOrWhiteSpace on UserName and Password without a null check.
                SetProperty(value ?? string.Empty, ref _userName, nameof(UserName));
            }
        }
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password {
            get {
                return _password;
            }
            set {
                SetProperty(value ?? string.Empty, ref _password, nameof(Password));
            }
        }
        [JsonIgnore]
        public X509Certificate2 Certificate {
            get {
                // Loads the certificate from the personal (My) store by thumbprint on first access
                // and caches it. Once it is loaded, a changed CertificateThumbprint does not
                // reload it. While no thumbprint is set, the getter returns null.
                if (_certificate == null && !string.IsNullOrEmpty(CertificateThumbprint)) {
                    _certificate = X509CertificateHelper.GetCertificate(CertificateType.MQTT, StoreName.My, CertificateThumbprint);
                }
                return _certificate;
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
        [JsonIgnore]
        public MqttClientConnection MqttClient { get; set; }

        /// <summary>
        /// Defaults are no server, port 1883, a 60-second keep-alive and empty credentials.
        /// </summary>
        public MqttConnection() {
            Server = string.Empty;
            Port = 1883;
            KeepAlive = 60;
            UserName = string.Empty;
            Password = string.Empty;
            ClientIDScriptID = Guid.NewGuid().ToString().Replace("-", string.Empty);
        }
        /// <summary>
        /// Connects only when there is no underlying client or it is not connected. An already
        /// connected client yields a result with IsSessionPresent set instead of a new connect, so
        /// repeated calls do not reconnect.
        /// </summary>
        public async Task<MqttClientConnectResult> ConnectAsync()
        {
            if (MqttClient == null)
            {
                MqttClient = new MqttClientConnection();
            }

            if (MqttClient?.Client == null || !MqttClient.Client.IsConnected)
            {
                return await MqttClient.ConnectAsync(await CreateClientOptions().ConfigureAwait(false)).ConfigureAwait(false);
            }
            return new MqttClientConnectResult() { IsSessionPresent = true };
        }
        public async Task<bool> DisconnectAsync()
        {
            try
            {
                if (MqttClient != null)
                {
                    await MqttClient.DisconnectAsync().ConfigureAwait(false);
                }
                // Reports the client's IsConnected state after the disconnect. The result is true
                // when no wrapper or client exists and false when the disconnect throws.
                return MqttClient?.Client?.IsConnected ?? true;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }
        /// <summary>
        /// Creates the wrapper if needed without connecting, so subscriptions can be registered
        /// before StartListeningAsync subscribes them.
        /// </summary>
        public async Task AddSubscriptionsForListElementAsync(MqttListElement listElement)
        {
            if (MqttClient == null)
            {
                MqttClient = new MqttClientConnection();
            }

            await MqttClient.AddSubscriptionsForListElementAsync(listElement).ConfigureAwait(false);
        }
        public async Task RemoveSubscriptionsForListElementAsync(MqttListElement listElement)
        {
            if (MqttClient != null)
            {
                await MqttClient.RemoveSubscriptionsForListElementAsync(listElement).ConfigureAwait(false);
            }
        }
        public async Task StartListeningAsync()
        {
            // ConnectAsync must run first because it creates MqttClient when it is missing, and
            // SubscribeAllAsync below needs it.
            await ConnectAsync().ConfigureAwait(false);
            await MqttClient.SubscribeAllAsync().ConfigureAwait(false);
        }
        /// <summary>
        /// Disposes the wrapper and clears the reference, so the next ConnectAsync or
        /// AddSubscriptionsForListElementAsync builds a fresh one.
        /// </summary>
        public void DisposeClientConnection()
        {
            if (MqttClient != null)
            {
                MqttClient.Dispose();
                MqttClient = null;
            }
        }
        /// <summary>
        /// Any exception, including one raised when MqttClient is null, is logged and turns into a
        /// null result.
        /// </summary>
        public async Task<MqttClientPublishResult> PublishAsync(string topic, string message, bool retainFlag) {
            try {
                return await MqttClient.PublishAsync(topic, message, retainFlag).ConfigureAwait(false);
            }
            catch (Exception e) {
                Log.Error(e);
            }

            return null;
        }
        private async Task<MqttClientOptions> CreateClientOptions()
        {
            var clientOptionsBuilder = new MqttClientOptionsBuilder();

            // Server is evaluated as script text under this connection's Id when it contains code
            // or parameters; otherwise it is used literally.
            var server = ScriptHelper.ContainsCodeOrParameter(Server)
                ? await ScriptHelper.EvalTextAsync(Id, Server, false).ConfigureAwait(false)
                : Server;

            // Tcp server address and port
            if (Port <= 0)
            {
                // default port depends on framework
                clientOptionsBuilder.WithTcpServer(server);
            }
            else
            {
                clientOptionsBuilder.WithTcpServer(server, Port);
            }

            // Credentials are sent only when both user name and password are non-blank, so a user
            // name alone is ignored.
            if (!UserName.IsNullOrWhiteSpace() && !Password.IsNullOrWhiteSpace())
            {
                clientOptionsBuilder.WithCredentials(UserName, Password);
            }

            // Keep alive time intervall
            clientOptionsBuilder.WithKeepAlivePeriod(TimeSpan.FromSeconds(KeepAlive));

            // Check whether TLS security shall be used
            if (Certificate != null || UseTls)
            {
                // This branch is entered when a certificate is set or UseTls is true. The builder
                // receives UseTls as it is, so a certificate combined with UseTls false still
                // attaches the client certificate.
                var tlsOptions = new MqttClientTlsOptionsBuilder().UseTls(UseTls);
                if (Certificate != null)
                {
                    tlsOptions.WithClientCertificates(new List<X509Certificate2>() { Certificate });
                }
                clientOptionsBuilder.WithTlsOptions(tlsOptions.Build());
            }

            // ClientID als Text oder SkriptObjekt
            var clientIdString = ClientID != null && ScriptHelper.ContainsCodeOrParameter(ClientID)
                ? await ScriptHelper.EvalTextAsync(ClientIDScriptID, ClientID, false).ConfigureAwait(false)
                : ClientID ?? "";
            // ClientID text with code or parameters is evaluated under ClientIDScriptID, and a
            // null ClientID becomes an empty string.
            clientOptionsBuilder.WithClientId(clientIdString);

            // Verbindungsaufbau steuern
            clientOptionsBuilder.WithCleanSession(CleanSession);
            // Clean sessions expire at once (0). Persistent sessions get uint.MaxValue (4294967295
            // seconds), which MQTT 5 treats as never expiring, so broker state is kept between
            // connects.
            clientOptionsBuilder.WithSessionExpiryInterval((uint) (CleanSession ? 0 : uint.MaxValue));
            return clientOptionsBuilder.Build();
        }
        /// <summary>
        /// Setup is StartListeningAsync: connect, then SubscribeAllAsync.
        /// </summary>
        protected override async Task SetupOverrideAsync()
        {
            await StartListeningAsync().ConfigureAwait(false);
        }
        protected override async Task CleanupOverrideAsync()
        {
            // Base cleanup runs before the client wrapper is disposed.
            await base.CleanupOverrideAsync().ConfigureAwait(false);

            // client connection cleanup
            MqttClient?.Dispose();
        }
    }
}
