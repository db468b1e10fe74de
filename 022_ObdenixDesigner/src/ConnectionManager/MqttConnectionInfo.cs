/*
 * MQTT broker settings that also drive a live client. CreateClientOptions turns the server, port,
 * credentials, TLS flag, certificate and client id into MQTTnet options, evaluating any script
 * text in the server and the client id. StartListeningAsync creates or reuses an
 * MqttClientConnection, then adds subscriptions, connects and subscribes, in that order;
 * DisconnectAsync and DisposeClientConnection end it. Only the thumbprint is copied on clone, and
 * the certificate object is loaded lazily from the MQTT store in the temporary package folder.
 * ProcessPastedCertificates depends on StoredCertificate having been set by
 * PrepareCopyCertificates.
 */
using Newtonsoft.Json;

using Obdenix.Designer.Core;
using Obdenix.Designer.Core.DataClients.MQTT;
using Obdenix.Designer.Core.X509Certificates;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;
using Obdenix.Designer.Views.ConnectionManager;


using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;


namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("MQTT")]
    [DisplayIcon("pb_datasource_mqtt_broker")]
    [AssociatedDialog(typeof(EditMqttConnectionInfo))]
    internal class MqttConnectionInfo : ConnectionInfo, ICopyPasteCertificates
    {

        public const string DefaultClientId = "return runtime.network.hostname";
        public const string AutoGenComment = "-- Auto generated. Remove this comment on editing.";

        private string _server;
        public string Server
        {
            get => _server;
            set => SetProperty(value, ref _server);
        }

        private int _port;
        public int Port
        {
            get => _port;
            set => SetProperty(value, ref _port);
        }

        private int _keepAlive;
        public int KeepAlive
        {
            get => _keepAlive;
            set => SetProperty(value, ref _keepAlive);
        }

        private bool _cleanSession;
        public bool CleanSession
        {
            get => _cleanSession;
            set => SetProperty(value, ref _cleanSession);
        }

        private string _clientId;
        public string ClientID
        {
            get => _clientId;
            set => SetProperty(value, ref _clientId);
        }

        private bool _useTls;
        public bool UseTls
        {
            get => _useTls;
            set => SetProperty(value, ref _useTls);
        }

        private string _userName;
        public string UserName
        {
            get => _userName;
            set => SetProperty(value ?? string.Empty, ref _userName);
        }

        private string _password;
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get => _password;
            set => SetProperty(value ?? string.Empty, ref _password);
        }

        private string _certificateThumbprint;
        private DirectoryX509Certificate2 _certificate;
        private DirectoryX509Certificate2 _storedCertificate;

        [JsonIgnore]
        public DirectoryX509Certificate2 Certificate
        {
            get
            {
                // Reloads when nothing is cached but a thumbprint exists, or when the cached
                // certificate's thumbprint no longer matches, as after a clone that copied only
                // CertificateThumbprint.
                if ((_certificate == null && !string.IsNullOrEmpty(CertificateThumbprint)) || (_certificate != null && !CertificateThumbprint.Equals(_certificate.Thumbprint)))
                    _certificate = X509CertificateHelper.GetCertificate(CertificateType.MQTT, StoreName.My, MainWindow.Current.ViewModel.TempPackageFolderPath, CertificateThumbprint);
                return _certificate;
            }
            set
            {
                // Assigning a certificate also rewrites the thumbprint, and assigning null clears
                // it, which keeps the two in step for the getter's check.
                SetProperty(value, ref _certificate);
                CertificateThumbprint = _certificate?.Thumbprint;
            }
        }
        public string CertificateThumbprint
        {
            get => _certificateThumbprint;
            set => SetProperty(value, ref _certificateThumbprint);
        }
        public DirectoryX509Certificate2 StoredCertificate
        {
            get => _storedCertificate;
            set => SetProperty(value, ref _storedCertificate);
        }

        [JsonIgnore]
        public MqttClientConnection MqttClient { get; set; }


        /// <summary>
        /// Setting Certificate to null also sets CertificateThumbprint to null. GenerateClientID
        /// runs last and uses the ConnectionId suffix if Name is still empty at that point.
        /// </summary>
        public MqttConnectionInfo() : base()
        {
            Server = string.Empty;
            Port = 1883;
            KeepAlive = 60;
            UseTls = false;
            UserName = string.Empty;
            Password = string.Empty;
            Certificate = null;
            GenerateClientID();
        }

        public MQTTnet.MqttClientOptions CreateClientOptions()
        {
            var builder = new MQTTnet.MqttClientOptionsBuilder();

            // A server given as script is evaluated each time options are built, so the host can
            // differ from one call to the next.
            var host = ScriptHelper.ContainsCode(Server) ? ScriptHelper.EvalText(Server) : Server;
            // A port of 0 or below leaves the port out, so the MQTTnet default applies; Validate
            // accepts 0.
            if (Port <= 0)
            {
                builder.WithTcpServer(host);
            }
            else
            {
                builder.WithTcpServer(host, Port);
            }

            var authenticationType = GetAuthenticationType();

            if (authenticationType == MqttAuthenticationType.Basic ||
                authenticationType == MqttAuthenticationType.BasicCertificate)
            {
                builder.WithCredentials(UserName, Password);
            }

            builder.WithKeepAlivePeriod(TimeSpan.FromSeconds(KeepAlive));
            
            // A certificate on its own is enough to attach TLS options, and the UseTls flag is
            // passed through unchanged.
            if (Certificate != null || UseTls)
            {
                var tlsParameters = new MQTTnet.MqttClientTlsOptionsBuilder().UseTls(UseTls);

                if (Certificate != null)
                {
                    tlsParameters.WithClientCertificates(new List<X509Certificate2>() { Certificate });
                }

                builder.WithTlsOptions(tlsParameters.Build());
            }
            
            // A null ClientID becomes empty before evaluation, and "Designer" is appended:
            // ClientID "plant1" gives "plant1Designer", and a null ClientID gives "Designer".
            var clientId = (ScriptHelper.ContainsCode(ClientID ?? string.Empty) ? ScriptHelper.EvalText(ClientID) : ClientID ?? "");
            clientId += "Designer";
            builder.WithClientId(clientId);
            builder.WithCleanSession(CleanSession);
            // Casting -1 to uint gives 4294967295, the largest interval, so a persistent session gets
            // the maximum expiry and a clean one gets 0.
            builder.WithSessionExpiryInterval((uint)(CleanSession ? 0 : -1));
            return builder.Build();
        }

        /// <summary>
        /// The combined case is tested first because both later tests would also match it. A blank
        /// username or password counts as no credentials, so user "a" with a blank password and a
        /// certificate gives Certificate.
        /// </summary>
        public MqttAuthenticationType GetAuthenticationType()
        {
            if (!UserName.IsNullOrWhiteSpace() && !Password.IsNullOrWhiteSpace() && Certificate != null)
                return MqttAuthenticationType.BasicCertificate;
            if (!UserName.IsNullOrWhiteSpace() && !Password.IsNullOrWhiteSpace())
                return MqttAuthenticationType.Basic;
            if (Certificate != null)
                return MqttAuthenticationType.Certificate;
            return MqttAuthenticationType.None;
        }

        public void GenerateClientID()
        {
            string connectionName = "ConnectionId";
            if (!string.IsNullOrEmpty(Name))
            {
                connectionName = new string(Name.Where(c => char.IsLetterOrDigit(c)).ToArray());
            }

            // Rewrites the id only when it is empty or still contains both markers; once the user
            // removes the comment, later calls leave ClientID alone.
            if (string.IsNullOrEmpty(ClientID) || (ScriptHelper.ContainsCode(ClientID) && ClientID.Contains(DefaultClientId) && ClientID.Contains(AutoGenComment)))
            {
                // The doubled braces produce literal ones, so for Name "Line1A" the result is #{,
                // the comment, a CR LF line break, then the host-name script ending in 'Line1A'}#.
                ClientID = $"#{{{AutoGenComment}\r\n{DefaultClientId} .. '{connectionName}'}}#";
            }
        }

        public async Task StartListeningAsync(MqttListElementInfo listElementInfo, Action<string, List<MqttListElementSubscriptionTopicInfo>> updateItemsSimple, Action<string, List<MqttListElementSubscriptionTopicInfo>, string> updateItemsDynamic, Action<string, string, string> updateItemsAdvanced, System.Threading.CancellationToken cancellationToken)
        {
            // The first call stores the three callbacks in a new client. Later calls keep that
            // client and its original callbacks, ignore the ones passed in, and only clear its
            // subscriptions.
            if (MqttClient == null)
            {
                MqttClient = new MqttClientConnection(updateItemsSimple, updateItemsDynamic, updateItemsAdvanced);
            }
            else
            {
                await MqttClient.ClearSubscriptionsAsync().ConfigureAwait(false);
            }

            // Subscriptions are registered first, then the connection opens with freshly built
            // options, then SubscribeAllAsync runs; because the options are rebuilt on every
            // start, edited settings take effect.
            await MqttClient.AddSubscriptionsForListElementAsync(listElementInfo, cancellationToken).ConfigureAwait(false);
            await MqttClient.ConnectAsync(CreateClientOptions(), cancellationToken).ConfigureAwait(false);
            await MqttClient.SubscribeAllAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Keeps the client object, so a later StartListeningAsync reuses it after clearing its
        /// subscriptions.
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (MqttClient != null)
            {
                await MqttClient.DisconnectAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Nulls the reference after disposal, so the next StartListeningAsync builds a new client
        /// with new callbacks.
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
        /// Holds the loaded certificate object so it can be added back to the store on paste;
        /// nothing is stored when no certificate resolves.
        /// </summary>
        public void PrepareCopyCertificates()
        {
            if (Certificate != null)
            {
                StoredCertificate = Certificate;
            }
        }

        public void ProcessPastedCertificates()
        {
            if (StoredCertificate != null)
            {
                string tempFolderPath = MainWindow.Current.ViewModel.TempPackageFolderPath;
                // Adds the certificate only when its thumbprint is not already found, so a second
                // paste does not add it again.
                if (X509CertificateHelper.GetCertificate(CertificateType.MQTT, StoreName.My, tempFolderPath, StoredCertificate.Thumbprint) == null)
                {
                    X509CertificateHelper.AddCertificate(CertificateType.MQTT, StoreName.My, tempFolderPath, StoredCertificate);
                }
                // Setting Certificate also sets CertificateThumbprint, and clearing
                // StoredCertificate makes a repeated call do nothing.
                Certificate = StoredCertificate;
                StoredCertificate = null;
            }
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            
            if (StringExtensions.IsNullOrWhiteSpace(Server))
                messages.AddError(ResourcesHelper.GetValue("MqttConnectionInfo_ServerMustBeDefinedForMQTTList_"));

            if (Port < 0 || Port > 65535)
                messages.AddError("The defined port has to be within 0 and 65535.");

            // This is the same exclusive test as for mail: an error only when exactly one of
            // username and password is set. Blank credentials together with a certificate pass.
            if (StringExtensions.IsNullOrWhiteSpace(UserName) && !StringExtensions.IsNullOrWhiteSpace(Password) ||
                !StringExtensions.IsNullOrWhiteSpace(UserName) && StringExtensions.IsNullOrWhiteSpace(Password))
                messages.AddError(ResourcesHelper.GetValue("MqttConnectionInfo_UsernameAndPasswordMustBeDefinedForMQTTList_"));
        }

        public override bool Equals(object obj)
        {
            // The list names the live client and both certificate objects; CertificateThumbprint
            // is not in it.
            return Equals(obj, new List<string>() { "MqttClient", nameof(Certificate), nameof(StoredCertificate) });
        }

        protected override object CloneOverride()
        {
            return new MqttConnectionInfo();
        }

        /// <summary>
        /// Only the thumbprint is copied, so the clone loads its certificate on first read, and
        /// neither MqttClient nor StoredCertificate is copied. The ClientID assignment replaces the
        /// id that the clone's constructor generated.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<MqttConnectionInfo>(c =>
            {
                c.Server = Server;
                c.Port = Port;
                c.KeepAlive = KeepAlive;
                c.CleanSession = CleanSession;
                c.ClientID = ClientID;
                c.UseTls = UseTls;
                c.UserName = UserName;
                c.Password = Password;
                c.CertificateThumbprint = CertificateThumbprint;
            }));
        }
    }
}
